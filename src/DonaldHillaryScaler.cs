/*
 * Animates two RectTransforms, donald and hillary, as a pair from a vote value between 0 and 1.
 * Each frame updateVote eases their scales, places them side by side and orders them so the larger
 * is drawn on top. When PinManager.instance has a selected pin, that pin's vote counts tilt the
 * scales slightly and fill the text labels. setCandidate stores a choice that applyCandidate later
 * copies into vote.
 */
using UnityEngine;
using UnityEngine.UI;

public class DonaldHillaryScaler : MonoBehaviour
{
	public RectTransform donald;
	public RectTransform hillary;

	public Text hillaryVotesTextValue;
	public Text donaldVotesTextValue;

	[Range(0,1)]
	public float useYMoving = 0;

	[Range(0,1)]
	public float vote = .5f;
	public float candidate = .5f;

	public float smoothing = .25f;



	void Start ()
	{

	}

	void Update () 
	{
		updateVote();
	}

	public void setCandidate(int value)
	{
		candidate = value;
	}

	public void applyCandidate()
	{
		vote = candidate;
	}

	public void setVote(float vote)
	{
		this.vote = vote;
	}

	public void displayTextVotes(bool value)
	{
		if(hillaryVotesTextValue != null)
			hillaryVotesTextValue.rectTransform.parent.gameObject.SetActive(value);
		if(donaldVotesTextValue != null)
			donaldVotesTextValue.rectTransform.parent.gameObject.SetActive(value);
	}

	public void updateVote()
	{
		float donaldVotes = 1;
		float hillaryVotes = 1;

		if(PinManager.instance != null)
		{
			if(PinManager.instance.selectedPin != null)
			{
				donaldVotes = Mathf.Max(PinManager.instance.selectedPin.data.donaldVotes, 1);
				hillaryVotes = Mathf.Max(PinManager.instance.selectedPin.data.hillaryVotes, 1);

				if(hillaryVotesTextValue != null)
					hillaryVotesTextValue.text = PinManager.instance.selectedPin.data.hillaryVotes.ToString("F0");
				if(donaldVotesTextValue != null)
					donaldVotesTextValue.text = PinManager.instance.selectedPin.data.donaldVotes.ToString("F0");
			}
		}

		// Counts below 1 are raised to 1, which also avoids division by zero. The ratio is clamped
		// to 0.95–1.05, so counts change sizes by at most 5%.
		float votesRatio = Mathf.Clamp( donaldVotes/hillaryVotes, .95f, 1.05f);

		// Vote 0 makes donald's target 1.2 times the ratio and hillary's 0. Vote 0.5 gives both
		// about 0.6.
		donald.localScale = Vector3.Lerp( donald.localScale, 1.2f * Vector3.one * votesRatio * (1-vote), smoothing );
		donald.anchoredPosition = new Vector2( -125 * hillary.localScale.x, - 145 + -donald.sizeDelta.y * (1-vote) * .1f  * useYMoving);
		// At vote 0.8, donald gets sibling index 0 and hillary then gets 1, so hillary is drawn
		// above.
		donald.transform.SetSiblingIndex( Mathf.RoundToInt(1-vote) );

		hillary.localScale = Vector3.Lerp( hillary.localScale, 1.2f * Vector3.one * 1/votesRatio * vote, smoothing );
		hillary.anchoredPosition = new Vector2( 125 * donald.localScale.x, - 145 + -hillary.sizeDelta.y * vote * .1f * useYMoving);
		hillary.transform.SetSiblingIndex( Mathf.RoundToInt(vote) );
	}
}	// CLASS
