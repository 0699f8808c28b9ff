/*
 * Plays the vote feedback over the map. showVoteAnimation takes the vote force from WebProtocol
 * and the selected pin and candidate, picks one of four finger prefabs and passes them to
 * showAnimation. showAnimation starts showAnimationLoop at once or, when this object is inactive,
 * sets waitEnable so that OnEnable starts it. The loop centres OnlineMaps on the pin and spawns
 * one finger per vote point every 0.2 seconds. It may also flash the pin info value through
 * showAnimationPinInfoLoop, and at the end it may show messageToVibes for ten seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapUIController : MonoBehaviour
{
    /// <summary>
    /// It is assigned in Start, so it is null until this component has started.
    /// </summary>
    public static MapUIController instance;
    Vector2 savedMapPosition;

    /// <summary>
    /// Coroutines cannot start on an inactive object, so a request made while inactive is held here
    /// until OnEnable.
    /// </summary>
    bool waitEnable;

    PinAnimatorController selectedPin;
    int fingerPrefabIndex = 0;

    public Text freeVoteText;
    public GameObject freeVoteOnject;

    /// <summary>
    /// The enum value is cast to an index into fingerPrefabs, so the array must follow this order.
    /// </summary>
    public enum FingerType
    {
        DONALD_BOO,
        DONALD_CHEER,
        HILLARY_BOO,
        HILLARY_CHEER
    }

    public GameObject[]    fingerPrefabs;

    [Header("PinInfo Animation")]
    public Text    placeNameUI;
    public ShakeController shakeController;
    public CustomSlider messageToVibes;
    public SliderPowerController sliderVibes;

    private int totalAnimationCicles = 10;

    void Start()
    {
        instance = this;
    }

    public void showVoteAnimation()
    {
        PinManager pinManager = PinManager.instance;
        int votePower = WebProtocol.instance.votedForce;

        if (PinManager.instance.selectedPin != null)
        {
            // x holds longitude and y latitude, matching the SetPosition(x, y) call in
            // showAnimationLoop; both are narrowed to float.
            this.savedMapPosition = new Vector2((float)pinManager.selectedPin.pinTransform.lng, (float)pinManager.selectedPin.pinTransform.lat);

            FingerType fingerIndex = FingerType.DONALD_CHEER;

            if (CandidatesManager.instance.selectedCandidate != null)
            {
                // Names containing "donald" in any case use the DONALD_ values and any other name
                // uses the HILLARY_ ones; a force of zero or below picks the BOO variant.
                if (CandidatesManager.instance.selectedCandidate.name.ToLower().Contains("donald"))
                {
                    if (votePower > 0)
                        fingerIndex = FingerType.DONALD_CHEER;
                    else
                        fingerIndex = FingerType.DONALD_BOO;
                }
                else
                {
                    if (votePower > 0)
                        fingerIndex = FingerType.HILLARY_CHEER;
                    else
                        fingerIndex = FingerType.HILLARY_BOO;
                }
            }

            showAnimation(votePower, fingerIndex, PinManager.instance.selectedPin);
        }
    }

    public void showAnimation(int votePower, FingerType fingerType, PinAnimatorController selectedPin)
    {
        this.selectedPin = selectedPin;
        // The sign is dropped, so forces of −3 and 3 both spawn three fingers.
        totalAnimationCicles = Mathf.Abs(votePower);
        fingerPrefabIndex = (int)fingerType;

        if (!this.gameObject.activeInHierarchy)
        {
            waitEnable = true;
        }
        else 
        { 
            // StopCoroutine with a name only stops coroutines started under that same name, so
            // restarting this way leaves a single loop running.
            StopCoroutine("showAnimationLoop");
            StartCoroutine("showAnimationLoop");
        }
    }

    public float minVibesPowerToDisplayMessage = 3;
    void OnEnable()
    {
        if(waitEnable)
        {
            waitEnable = false;

            StopCoroutine("showAnimationLoop");
            StartCoroutine("showAnimationLoop");
        }

        updateFreeVoteUI();
    }

    public void updateFreeVoteUI()
    {
        if (WebProtocol.freeVotes > 0)
        {
            freeVoteOnject.SetActive(true);
            // The suffix is added only for exactly one: 1 gives "1st try…", while 2 gives "2
            // try…".
            freeVoteText.text = WebProtocol.freeVotes.ToString() + (WebProtocol.freeVotes == 1 ? "st" : string.Empty) + " try is just\nfor practice";
        }
        else
        {
            freeVoteOnject.SetActive(false);
            freeVoteText.text = WebProtocol.freeVotes.ToString() + (WebProtocol.freeVotes == 1 ? "st" : string.Empty) + " try is just\nfor practice";
        }
    }

    public IEnumerator showAnimationLoop()
    {
        while (OnlineMaps.instance == null)
        {
            yield return null;
        }

        OnlineMaps.instance.SetPosition(savedMapPosition.x, savedMapPosition.y);

        yield return new WaitForSeconds(1);

        Animator animator = null;
        if(selectedPin != null)
        {
            animator = selectedPin.GetComponent<Animator>();
        }

        var audio = GetComponent<AudioSource>();
        if (audio != null)
        {
            audio.Play();
        }

        string placeName = this.placeNameUI.text;

        // The pin info flashing runs only when its panel is open, there are fingers to spawn and
        // the panel shows the same place name as placeNameUI.
        if (PinManager.instance.pinInfo.gameObject.activeSelf && totalAnimationCicles > 0 && PinManager.instance.pinInfoName.text == placeName)
        {
            StopCoroutine("showAnimationPinInfoLoop");
            StartCoroutine("showAnimationPinInfoLoop");
        }
        
        while (true)
        {
            if (totalAnimationCicles > 0)
            {
                GameObject finger = Instantiate(fingerPrefabs[fingerPrefabIndex]);
                VoteFingerController fingerController = finger.GetComponent<VoteFingerController>();
                if (fingerController != null)
                {
                    fingerController.animationName = "PinVote";
                    fingerController.animator = animator;
                }

                
                RectTransform fingetTransform = finger.GetComponent<RectTransform>();

                fingetTransform.SetParent(transform, false);
                // Sibling index 4 fixes where the finger draws among this object's children; its
                // position is a fixed anchored offset.
                fingetTransform.SetSiblingIndex(4);
                fingetTransform.anchoredPosition = new Vector2(244, 564);
                fingetTransform.localScale = Vector2.one;
                fingetTransform.localRotation = Quaternion.identity;

            }
            else
            {
                // After the last finger, a slider value that floors to at most
                // minVibesPowerToDisplayMessage shows the message: with the default of 3, a value
                // of 3.8 does and 4.0 does not.
                if(sliderVibes != null && Mathf.Floor(sliderVibes.slider.value) <= minVibesPowerToDisplayMessage && messageToVibes != null)
                {
                    yield return new WaitForSeconds(2);

                    messageToVibes.show();

                    yield return new WaitForSeconds(10);

                    messageToVibes.hide();
                }
                yield break;
            }

            totalAnimationCicles--;
            yield return new WaitForSeconds(0.2f);
            
        }
    }

    public IEnumerator showAnimationPinInfoLoop()
    {
        // Ten 0.3-second steps alternate between the last vibe delta and 0, starting with the
        // delta, so the tenth and final update leaves 0 shown.
        bool displayDelta = true;
        int totalCicles = 10;
        while (totalCicles > 0)
        {
            if (displayDelta)
            {
                if (PinManager.instance.lastShakedPin != null)
                    PinManager.instance.lastShakedPin.updateInfo(PinManager.instance.lastDeltaVibes, shakeController.trump);
            }
            else
            {
                if (PinManager.instance.lastShakedPin != null)
                    PinManager.instance.lastShakedPin.updateInfo(0, shakeController.trump);
            }

            displayDelta = !displayDelta;

            totalCicles--;
            yield return new WaitForSeconds(0.3f);
        }
    }
}
