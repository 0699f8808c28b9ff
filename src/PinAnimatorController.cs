/*
 * Drives one map pin's look from its vote data. initData turns the two vote counts into ring fill
 * fractions, chooses face sprites, which icon shows and a color scheme, then moves the pin through
 * PinTransform. init links the PinTransform to the manager's map and self pin once, from Start or
 * lazily from the first initData call, so initData may run before Start. OnClick and updateInfo
 * fill the manager's shared info panel from the stored data, and initData refreshes that panel
 * when it already shows this pin's name. The stop and play methods freeze or resume the three
 * animators.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinAnimatorController : MonoBehaviour {

	public PinManager manager;
	public PinTransform pinTransform;

	public Animator hillaryAnimator;
	public Animator donaldAnimator;
	public Animator bethefirstAnimator;

	public Image backgroundImage;
	public Image hillaryIcon;
	public Image donaldIcon;
	public Image legDot2;
	public Image legDot1;
	public Image leg;
	public Image hillaryVotesRing;
	public Image donaldVotesRing;
	public Text bethefirstText;	
	public Color bethefirstColor;
	public Color bethefirstIconColor;
	public Color bethefirstDot2Color;

	public Sprite[] emotions = new Sprite[4];

	public Color donaldBackgroundColor = Color.red;
	public Color donaldBackgroundIconColor = new Color(1.0f, 0.0f, 0.0f, 0.8f);
	public Color donaldDot2Color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
	public Color hillaryBackgroundColor = new Color(0.0f, 0.34117648f, 0.72156864f, 1);
	public Color hillaryBackgroundIconColor = new Color(0.0f, 0.34117648f, 0.72156864f, 0.8f);
	public Color hillaryDot2Color = new Color(0.0f, 0.34117648f, 0.72156864f, 0.3f);	

	/// <summary>
	/// Guards init so that whichever of Start or initData runs first does the setup and the other
	/// skips it.
	/// </summary>
	private bool inited = false;
	/// <summary>
	/// Last data passed to initData. OnClick and updateInfo read it, and updateData re-applies it.
	/// init may overwrite its coordinates with the PinTransform's.
	/// </summary>
	public PinManager.PinData data;
	
	void Start () {
		if (!inited) init();
	}

	/// <summary>
	/// Each enabled, active animator is sent to the start of the "DonaldIdle" state on layer 0 and
	/// evaluated at once through Update, so that pose is applied before the animator is disabled
	/// and stays frozen there until playClosestPinAnimation.
	/// </summary>
	public void stopClosestPinAnimation() {
		if (hillaryAnimator.enabled && hillaryAnimator.gameObject.activeSelf) {
			hillaryAnimator.Play("DonaldIdle",0,0);
			hillaryAnimator.Update(-1f);
			hillaryAnimator.enabled = false;
		}
		if (donaldAnimator.enabled && donaldAnimator.gameObject.activeSelf) {
			donaldAnimator.Play("DonaldIdle",0,0);
			donaldAnimator.Update(-1f);
			donaldAnimator.enabled = false;
		}
		if (bethefirstAnimator.enabled && bethefirstAnimator.gameObject.activeSelf) {
			bethefirstAnimator.Play("DonaldIdle",0,0);
			bethefirstAnimator.Update(-1f);
			bethefirstAnimator.enabled = false;
		}
	}

	/// <summary>
	/// Only re-enables the animators; playback resumes from whatever state they were left in.
	/// </summary>
	public void playClosestPinAnimation() {
		hillaryAnimator.enabled = true;
		donaldAnimator.enabled = true;
		bethefirstAnimator.enabled = true;
	}

	void init() {
		// Setup runs only when no PinTransform was assigned in the inspector; an assigned one
		// keeps its existing map and self pin.
		if (pinTransform == null) {
			pinTransform = GetComponent<PinTransform> ();
			pinTransform.map = manager.onlineMaps;
			pinTransform.selfPin = manager.selfPin;

			// The PinTransform's coordinates win over those in data, so data follows where the pin
			// component already sits.
			if (data.lng != pinTransform.lng || data.lat != pinTransform.lat) {
				data.lng = pinTransform.lng;
				data.lat = pinTransform.lat;
			}

			if (pinTransform == null) {
				Debug.Log (name + " does not have PinTransform component");
			}			
		}
		inited = true;
	}

	/// <summary>
	/// Lists updateData in the component's context menu so the stored data can be re-applied by
	/// hand in the editor.
	/// </summary>
	[ContextMenu("updateData")]
	public void updateData() {
		if (data != null) initData(data);
	}

	public void initData(PinManager.PinData data) {
		if (!inited) init();

		// Both rings default to half a ring, which is what stays when there are no votes.
		float donadlFillAmount = 0.5f;
		float hillaryFillAmount = 0.5f;
		if (data.totalVotes > 0) {
			// Sum of absolute counts, floored at 1 so the divisions below never divide by zero.
			// Example: hillary 6, donald -2 gives total 8 and fractions 0.75 and 0.25.
			float total = Mathf.Max(1.0f, Mathf.Abs(data.hillaryVotes) + Mathf.Abs(data.donaldVotes));
			hillaryFillAmount = Mathf.Abs(data.hillaryVotes / total);
			donadlFillAmount = Mathf.Abs(data.donaldVotes / total);

			// Same signs: a side holding at least 60% of the total gets the winning face and the
			// other a losing face. For 7 and 3 the total is 10 and hillary's 0.7 qualifies.
			// Between 40% and 60% the sprites stay as they were.
			if ((data.hillaryVotes >= 0 && data.donaldVotes >= 0) || (data.hillaryVotes < 0 && data.donaldVotes < 0)) {
				if (hillaryFillAmount >= 0.6f) {
					hillaryIcon.sprite = emotions[2];
					donaldIcon.sprite = emotions[4];
				} else if (donadlFillAmount >= 0.6f) {
					donaldIcon.sprite = emotions[5];
					hillaryIcon.sprite = emotions[1];
				} else {
				}
			} else {
				// Opposite signs: the non-negative side fills its whole ring and the other's ring
				// empties. Hillary 6, donald -2 becomes 1.0 and 0.0, replacing 0.75 and 0.25.
				if (data.hillaryVotes >= 0 && data.donaldVotes <= 0) {
					hillaryIcon.sprite = emotions[2];
					donaldIcon.sprite = emotions[3];
					donadlFillAmount = 0.0f;
					hillaryFillAmount = 1.0f;
				} else if (data.hillaryVotes <= 0 && data.donaldVotes >= 0) {
					hillaryIcon.sprite = emotions[0];
					donaldIcon.sprite = emotions[5];
					hillaryFillAmount = 0.0f;
					donadlFillAmount = 1.0f;
				}
			}
		}

		// With no votes, the icons hide, the "be the first" text shows with its own colors, and
		// the rings reset to half.
		if (data.totalVotes == 0 || (data.hillaryVotes == 0 && data.donaldVotes == 0)) {
			donadlFillAmount = 0.5f;
			hillaryFillAmount = 0.5f;
			hillaryIcon.gameObject.SetActive(false);
			donaldIcon.gameObject.SetActive(false);
			bethefirstText.gameObject.SetActive(true);

			backgroundImage.color = bethefirstIconColor;
			legDot1.color = bethefirstColor;
			legDot2.color = bethefirstDot2Color;
			leg.color = bethefirstColor;
			hillaryVotesRing.color = bethefirstColor;
			donaldVotesRing.color = bethefirstColor;
		} else if ((data.donaldVotes < 0 && data.hillaryVotes > 0) || (data.donaldVotes > 0 && data.hillaryVotes < 0)) {
			bethefirstText.gameObject.SetActive(false);
			//different signs

			if (data.donaldVotes < 0) {
				// Donald's look wins only when his magnitude exceeds twice hillary's. Donald -5
				// against hillary 2 gives 2.5, so donald. Donald -3 against hillary 2 gives 1.5,
				// so hillary. Hillary is positive here, so the division is safe.
				if (Mathf.Abs(data.donaldVotes / data.hillaryVotes) > 2.0f) {
					hillaryIcon.gameObject.SetActive(false);
					donaldIcon.gameObject.SetActive(true);

					backgroundImage.color = donaldBackgroundIconColor;
					legDot1.color = donaldBackgroundColor;
					legDot2.color = donaldDot2Color;
					leg.color = donaldBackgroundColor;
					hillaryVotesRing.color = hillaryBackgroundColor;
					donaldVotesRing.color = donaldBackgroundColor;
				} else {
					hillaryIcon.gameObject.SetActive(true);
					donaldIcon.gameObject.SetActive(false);

					backgroundImage.color = hillaryBackgroundColor;
					legDot1.color = hillaryBackgroundColor;
					legDot2.color = hillaryDot2Color;
					leg.color = hillaryBackgroundColor;
					hillaryVotesRing.color = hillaryBackgroundColor;
					donaldVotesRing.color = donaldBackgroundColor;
				}
			} else if (data.hillaryVotes < 0) {
				// Mirror case: hillary's look wins only when her magnitude exceeds twice donald's;
				// otherwise donald's look shows.
				if (Mathf.Abs(data.hillaryVotes / data.donaldVotes) > 2.0f) {
					hillaryIcon.gameObject.SetActive(true);
					donaldIcon.gameObject.SetActive(false);

					backgroundImage.color = hillaryBackgroundColor;
					legDot1.color = hillaryBackgroundColor;
					legDot2.color = hillaryDot2Color;
					leg.color = hillaryBackgroundColor;
					hillaryVotesRing.color = hillaryBackgroundColor;
					donaldVotesRing.color = donaldBackgroundColor;
				} else {
					hillaryIcon.gameObject.SetActive(false);
					donaldIcon.gameObject.SetActive(true);

					backgroundImage.color = donaldBackgroundIconColor;
					legDot1.color = donaldBackgroundColor;
					legDot2.color = donaldDot2Color;
					leg.color = donaldBackgroundColor;
					hillaryVotesRing.color = hillaryBackgroundColor;
					donaldVotesRing.color = donaldBackgroundColor;
				}
			}

		} else if ((data.donaldVotes <= 0 && data.hillaryVotes <= 0) || (data.donaldVotes >= 0 && data.hillaryVotes >= 0)) {
			// Same signs: the larger magnitude decides, and a tie goes to hillary. In this branch
			// hillary's background uses the 0.8-alpha icon color rather than the full color.
			if (Mathf.Abs(data.donaldVotes) > Mathf.Abs(data.hillaryVotes)) {
				bethefirstText.gameObject.SetActive(false);
				hillaryIcon.gameObject.SetActive(false);
				donaldIcon.gameObject.SetActive(true);

				backgroundImage.color = donaldBackgroundIconColor;
				legDot1.color = donaldBackgroundColor;
				legDot2.color = donaldDot2Color;
				leg.color = donaldBackgroundColor;
				hillaryVotesRing.color = hillaryBackgroundColor;
				donaldVotesRing.color = donaldBackgroundColor;
			} else {
				bethefirstText.gameObject.SetActive(false);
				hillaryIcon.gameObject.SetActive(true);
				donaldIcon.gameObject.SetActive(false);

				backgroundImage.color = hillaryBackgroundIconColor;
				legDot1.color = hillaryBackgroundColor;
				legDot2.color = hillaryDot2Color;
				leg.color = hillaryBackgroundColor;
				hillaryVotesRing.color = hillaryBackgroundColor;
				donaldVotesRing.color = donaldBackgroundColor;
			}
		}

		hillaryVotesRing.fillAmount = hillaryFillAmount;
		donaldVotesRing.fillAmount = donadlFillAmount;

		// Puts the pin at data's coordinates for the map's current zoom.
		if (pinTransform != null) {
			pinTransform.updatePosition(data.lng, data.lat, manager.onlineMaps.zoom);
			pinTransform.drag();
		}
		
		// Stored before updateInfo below, which reads this.data.
		this.data = data;

		// Refreshes the panel only if it is open and already showing a pin with the same name.
		if (manager.pinInfo.gameObject.activeSelf && manager.pinInfoName.text == data.name) {
			updateInfo();
		}
	}

	public void OnClick() {
		manager.pinInfo.show();
		
		manager.pinInfoName.text = data.name;

		// A quarter of the slider maximum is a floor, and three quarters of the count is added to
		// it. With total 8 and donald 4 the value is 2 + 3 = 5 of 8. With donald -2 it is max(2,
		// 0.5) = 2, so negative counts never drop the bar below a quarter.
		manager.pinInfoDonald.value = Mathf.Max(0.25f * Mathf.Max(data.totalVotes,1.0f),0.25f * Mathf.Max(data.totalVotes,1.0f) + 0.75f *  data.donaldVotes);
		manager.pinInfoDonald.maxValue = Mathf.Max(data.totalVotes, 1);
		manager.pinInfoDonaldText.text = data.donaldVotes.ToString();
		
		manager.pinInfoHillary.value = Mathf.Max(0.25f * Mathf.Max(data.totalVotes,1.0f),0.25f * Mathf.Max(data.totalVotes,1.0f) + 0.75f *  data.hillaryVotes);
		manager.pinInfoHillary.maxValue = Mathf.Max(data.totalVotes, 1);
		manager.pinInfoHillaryText.text = data.hillaryVotes.ToString();

		// updateInfo runs 0.1 seconds later. It repeats these values and also sets the text pivots
		// and the description.
		Invoke("updateInfo", 0.1f);
	}

	public void updateInfo() {
		updateInfo(0.0f, false);
	}

	/// <summary>
	/// When deltaVibes is nonzero, it is subtracted from donald's count if trump is true and from
	/// hillary's count otherwise, in both the slider and the text.
	/// </summary>
	public void updateInfo(float deltaVibes, bool trump) {
		manager.pinInfoName.text = data.name;
		
		manager.pinInfoDonald.value = Mathf.Max(0.25f * Mathf.Max(data.totalVotes,1.0f),0.25f * Mathf.Max(data.totalVotes,1.0f) + 0.75f * (trump && deltaVibes != 0 ? data.donaldVotes - deltaVibes : data.donaldVotes));
		manager.pinInfoDonald.maxValue = Mathf.Max(data.totalVotes, 1);
		manager.pinInfoDonaldText.text = (trump && deltaVibes != 0 ? data.donaldVotes - deltaVibes : data.donaldVotes).ToString();
		// Negative counts pivot the label at bottom-left and others at bottom-right.
		if (data.donaldVotes < 0) {
			manager.pinInfoDonaldText.rectTransform.pivot = Vector2.zero;
		} else {
			manager.pinInfoDonaldText.rectTransform.pivot = new Vector2(1,0);
		}
		
		manager.pinInfoHillary.value = Mathf.Max(0.25f * Mathf.Max(data.totalVotes,1.0f),0.25f * Mathf.Max(data.totalVotes,1.0f) + 0.75f * (!trump && deltaVibes != 0 ? data.hillaryVotes - deltaVibes : data.hillaryVotes));
		manager.pinInfoHillary.maxValue = Mathf.Max(data.totalVotes, 1);
		manager.pinInfoHillaryText.text = (!trump && deltaVibes != 0 ? data.hillaryVotes - deltaVibes : data.hillaryVotes).ToString();
		if (data.hillaryVotes < 0) {
			manager.pinInfoHillaryText.rectTransform.pivot = Vector2.zero;
		} else {
			manager.pinInfoHillaryText.rectTransform.pivot = new Vector2(1,0);
		}		
		
		// The hint appears only for a pin other than manager.selectedPin with no votes on either
		// side. Both other branches clear the text.
		if (this != manager.selectedPin && data.hillaryVotes == 0 && data.donaldVotes == 0) {
			manager.pinInfoDescription.text = "to send vibes go to the nearest booth";
		} else if (data.distance > manager.activatePinRadius){
			manager.pinInfoDescription.text = string.Empty;
		} else {
			manager.pinInfoDescription.text = string.Empty;
		}
	}
}
