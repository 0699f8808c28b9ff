/*
 * Tracks one selected candidate, and booing or cheering flips that candidate between happy and
 * poor. The static instance is set in Start.
 */
using UnityEngine;

public class CandidatesManager : MonoBehaviour {
    public static CandidatesManager instance;
    public CandidateEmotionController[] candidates;
    public CandidateEmotionController selectedCandidate;
    // Use this for initialization
    void Start () {
        instance = this;
    }

    public void setBoo()
    {
        // Only a HAPPY candidate becomes POOR; STANDARD or POOR is left as is, and with no
        // selection nothing happens.
        if (selectedCandidate != null && selectedCandidate.emotion == CandidateEmotionController.Emotions.HAPPY)
        {
            selectedCandidate.setEmotion(CandidateEmotionController.Emotions.POOR);
        }
    }
    public void setCheer()
    {
        if (selectedCandidate != null && selectedCandidate.emotion == CandidateEmotionController.Emotions.POOR)
        {
            selectedCandidate.setEmotion(CandidateEmotionController.Emotions.HAPPY);
        }
    }

    public void selectCandidate(CandidateEmotionController candidate)
    {
        selectedCandidate = candidate;
    }

    public void clearSelection()
    {
        selectedCandidate = null;
    }
}
