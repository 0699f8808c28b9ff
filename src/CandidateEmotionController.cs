/*
 * Shows a candidate's mood as one of three sprites and can swap it between its happy and poor
 * states.
 */
using UnityEngine;
using UnityEngine.UI;

public class CandidateEmotionController : MonoBehaviour {
    public Image image;
    public Sprite[] emotions;
    public Emotions emotion = Emotions.STANDARD;



    // Use this for initialization
    void Start () {
	}
    
	/// <summary>
	/// The int is cast straight to the enum, so -1, 0 and 1 map to POOR, STANDARD and HAPPY.
	/// </summary>
	public void setEmation(int value){
		setEmotion ((Emotions)value);
	}

    public void setEmotion(Emotions value)
    {
        emotion = value;
        // Offset by one: POOR maps to 0, STANDARD to 1 and HAPPY to 2, so emotions needs three
        // sprites in that order.
        image.sprite = emotions[((int)value) + 1];
    }
    
    public void invertImotion()
    {
        if(emotion == Emotions.HAPPY)
        {
            setEmotion(Emotions.POOR);
        }else if(emotion == Emotions.POOR)
        {
            setEmotion(Emotions.HAPPY);
        }
    }

    public enum Emotions{ STANDARD= 0, POOR= -1, HAPPY = 1};
}
