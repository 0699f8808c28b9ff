using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The vote power slider and its vote button: the button works when a booth is in reach or a free
/// practice vote is left, and a click sends the slider's power for the selected candidate.
/// </summary>
public class SliderPowerController : MonoBehaviour
{
    public Slider slider;
    public Button voteButton;
    public ShakeController shakeController;
    public SelfyLogoController selfyLogo;

    public void updateInteractableOfVoteButton()
    {
        voteButton.interactable = WebProtocol.instance.pinManager.selfPin.doesTheButtonEnabled() || WebProtocol.freeVotes > 0;
    }

    /// <summary>
    /// No selected candidate counts as Donald, as in MapUIController.showVoteAnimation; a POOR
    /// (boo) face makes the power negative.
    /// </summary>
    public void vote()
    {
        CandidateEmotionController candidate = CandidatesManager.instance.selectedCandidate;
        bool trump = candidate == null || candidate.name.ToLower().Contains("donald");
        int power = Mathf.FloorToInt(slider.value);
        if (candidate != null && candidate.emotion == CandidateEmotionController.Emotions.POOR)
        {
            power = -power;
        }

        WebProtocol webProtocol = WebProtocol.instance;
        webProtocol.votedForce = power;
        PinAnimatorController pin = PinManager.instance.selectedPin;
        if (pin != null)
        {
            webProtocol.interactionId = (trump ? pin.data.donaldInteractionId : pin.data.hillaryInteractionId).ToString();
            webProtocol.setCurrentGeoPointId((int)pin.data.id);
        }

        shakeController.trump = trump;
        selfyLogo.setValue(power, trump);
        webProtocol.connectWebSocket();
    }
}
