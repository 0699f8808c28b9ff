/*
 * Shows a vote value as its absolute value over 10, for example −3 as "3/10". A negative value
 * flips the finger vertically, and the bool picks one of two background colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelfyLogoController : MonoBehaviour
{
    public Image background;
    public Color hillaryColor;
    public Color trumpColor;
    public Text valueText;
    public RectTransform finger;
    public void setValue(int votePower, bool trump)
    {
        finger.localScale = votePower < 0 ? new Vector3(1, -1, 1) : Vector3.one;
        valueText.text = Mathf.Abs(votePower).ToString() + "/10";
        if (trump)
        {
            background.color = trumpColor;
        }
        else
        {
            background.color = hillaryColor;
        }
    }
}
