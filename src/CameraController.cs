/*
 * Shows a live device camera feed on a RawImage, picking the backend by WebProtocol.ANDROID_API:
 * below 24 the NatCam plugin drives the preview, otherwise a WebCamTexture does. show prepares a
 * device through initCameraDevice, starts playback and runs waitWebcamTextureSize. That coroutine
 * polls each frame until the backend has a usable frame, then plays the TV "on" animation, fits
 * the picture with updateUV and unlocks the next-camera button. nextCamera plays "off", waits, and
 * calls show with the next device index, wrapping to zero. OnEnable and OnDisable tie playback to
 * the component's active state.
 */
using NatCamU;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraController : MonoBehaviour {
    
    private CanvasGroup canvasGroup;
    public RawImage cameraRawImage;
    [HideInInspector]
    public WebCamTexture webCamTexture;
    public RectTransform canvas;
    public RectTransform pinContainer;
    public Animator animatorTV;

    /// <summary>
    /// Guards init so the device name list is built on the first show call and not again.
    /// </summary>
    private bool inited = false;
	/// <summary>
	/// Holds the raw tilt reading from the previous updatePinContainer call, which the next call
	/// blends from.
	/// </summary>
	private float previewAngleUp;
    
    public Button nextCameraButton;
    public bool natCameraReady = false;
    /// <summary>
    /// In updateUV, when the video reports no rotation, the device at this index is mirrored
    /// horizontally.
    /// </summary>
    public int selfieCameraIndex = 1; //for iOs
    /// <summary>
    /// On the NatCam path 0 selects the rear camera and any other value the front camera; on the
    /// WebCamTexture path it indexes devices after clamping.
    /// </summary>
    public int deviceIndex = 0;
    string[] devices;

    //debug
    public bool bedugMode = false;
    public GameObject debugMessage;
    public Text debugText;

    // Use this for initialization
    void Start () {
        
    }
    
    void init()
    {
        // Device names are captured once because init runs once, so devices connected later are
        // not in this list.
        devices = new string[WebCamTexture.devices.Length];
        for (int i = 0; i < devices.Length; i++)
        {
            devices[i] = WebCamTexture.devices[i].name;
        }

        // On the NatCam path a screen-sized 30 fps WebCamTexture is created here; on API 24 and
        // above the texture is instead created in initCameraDevice with a device name.
        if(WebProtocol.ANDROID_API < 24)
        {
			Texture.anisotropicFiltering = AnisotropicFiltering.Disable; //для четкости
			webCamTexture = new WebCamTexture(Screen.width, Screen.height, 30);
            Debug.Log("--init-- CameraController " + webCamTexture.width + "x" + webCamTexture.height);
		}

        // Falls back to a RawImage on the same GameObject when none is assigned.
        if (cameraRawImage == null) cameraRawImage = GetComponent<RawImage>();
        inited = true;
    }
	/// <summary>
	/// Rotates pinContainer about Z to follow the device's sideways tilt in AR mode and resets it
	/// otherwise; without a pinContainer it does nothing.
	/// </summary>
	public void updatePinContainer(bool armode){
		if(pinContainer == null)return;

		if(armode){
			// Asin of the normalized x acceleration times Rad2Deg gives degrees, from -90 to 90.
			// Lying flat gives 0, on its right edge about 90.
			float currentUp = Mathf.Asin (Input.acceleration.normalized.x) * Mathf.Rad2Deg;
			// Lerp at 0.15 moves 15% from the previous reading to the current one, e.g. previous 0
			// and current 40 gives 6 degrees. previewAngleUp then stores the raw reading, not the
			// blended angle, so the blend only spans the last two samples.
			pinContainer.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Lerp(previewAngleUp, currentUp, 0.15f)));
			previewAngleUp = currentUp;
		}else{
			pinContainer.localRotation = Quaternion.identity;
		}
	}

    void OnEnable()
    {
        show();
    }

    void OnDisable()
    {
        // Stops or releases the camera fully, and re-enables the button so it is not left locked
        // if disabled during a camera switch.
        hide();
		unlockCameraButton ();
    }
    
    public void show()
    {
        show(deviceIndex);
    }
    
    public void setCameraIndex(int cameraIndex)
    {
        deviceIndex = cameraIndex;
    }

    public void lockCameraButton()
    {
        if(nextCameraButton != null)
        {
            nextCameraButton.interactable = false;
        }
    }
    public void unlockCameraButton()
    {
        if (nextCameraButton != null)
        {
            nextCameraButton.interactable = true;
        }
    }
    
    [ContextMenu("show")]
    public void show(int devIndex)
    {
        if (!inited) init();

        initCameraDevice(devIndex);

        if (WebProtocol.ANDROID_API < 24) {
            if (NatCam.IsInitialized) {

                if (!NatCam.IsPlaying) {
                    // The preview-start callback sets natCameraReady, which waitWebcamTextureSize
                    // waits for on this path.
                    NatCam.Play((NatCamU.DeviceCamera) devIndex);
                    NatCam.ExecuteOnPreviewStart(OnNatCameraStartPreview);
                }

                // Stopping by name before starting keeps a single polling coroutine running when
                // show is called again before the first one finishes.
                StopCoroutine("waitWebcamTextureSize");
                StartCoroutine("waitWebcamTextureSize");
            }
        }


        // The null check matters when no camera devices exist: initCameraDevice then returns
        // before creating a texture, so nothing is played.
        if (WebProtocol.ANDROID_API >= 24 && webCamTexture != null)
        {
            if (!webCamTexture.isPlaying)
            {
                webCamTexture.Play();
            }

            StopCoroutine("waitWebcamTextureSize");
            StartCoroutine("waitWebcamTextureSize");
        }
    }
    public void OnNatCameraStartPreview()
    {
        Debug.Log("OnNatCameraStartPreview");
        natCameraReady = true;
    }

    public IEnumerator waitWebcamTextureSize()
    {
        // Drops the previous device's texture so its last frame is not shown while waiting.
        cameraRawImage.texture = null;

        cameraRawImage.rectTransform.sizeDelta = new Vector2(canvas.sizeDelta.x, canvas.sizeDelta.y);

        // There is no timeout: if the NatCam preview never starts or frames never arrive, this
        // loops until the coroutine is stopped.
        while (true)
        {
            if(WebProtocol.ANDROID_API < 24)
            {
                if (natCameraReady)
                {
                    break;
                }
            }
            if (WebProtocol.ANDROID_API >= 24)
            {
                // Before a camera delivers frames, a WebCamTexture reports a small placeholder
                // size. Requiring both sides above 256 and a fresh frame waits for real dimensions
                // that updateUV can use.
                if (webCamTexture.width > 256 && webCamTexture.height > 256 && webCamTexture.didUpdateThisFrame)
                {
                    break;
                }
            }
            yield return null;
        }
        
        tvOn();
        updateUV();

        // The next-camera button stays locked for two more seconds after the feed appears.
        yield return new WaitForSeconds(2f);
        unlockCameraButton();
    }
    public void tvOn()
    {
        if (animatorTV != null)
        {
            animatorTV.Play("on");
        }
    }
    public void tvOff()
    {
        if (animatorTV != null)
        {
            animatorTV.Play("off");
        }
    }

    public void hide()
    {
        hide(true);
    }

    /// <summary>
    /// With stop true NatCam is released or the texture stopped; with false both are only paused.
    /// The NatCam branch acts only while it is playing.
    /// </summary>
    public void hide(bool stop)
    {
        if (WebProtocol.ANDROID_API < 24 && NatCam.IsInitialized)
        {
            if (NatCam.IsPlaying)
            {
                if (stop)
                {
                    NatCam.Release();
                }
                else
                {
                    NatCam.Pause();
                }
            }
        }

        if (WebProtocol.ANDROID_API >= 24 && webCamTexture != null)
        {
            if (stop)
            {
                webCamTexture.Stop();

            }
            else
            {
                webCamTexture.Pause();
            }
        }

        if (bedugMode)
        {
            debugText.text = string.Empty;
        }
    }

    public void nextCamera()
    {
        Debug.Log("NextCamera");
        // Restarting rather than adding a coroutine means rapid presses do not queue several
        // switches.
        StopCoroutine("nextCameraLoop");
        StartCoroutine("nextCameraLoop");
    }

    /// <summary>
    /// Prepares a device without starting playback. On the NatCam path the plugin is released and
    /// reinitialized on every call, even for the current index.
    /// </summary>
    void initCameraDevice(int index)
    {
        Debug.Log("initCameraDevice ("+index+")");

        lockCameraButton();
        if (nextCameraButton != null)
        {
            nextCameraButton.interactable = false;
        }

        if(WebProtocol.ANDROID_API < 24)
        {
            if ( NatCam.IsInitialized )
            {
                if(deviceIndex == index)
                {
                    Debug.Log("deviceIndex == index ("+index+")");
                }

				Debug.Log("NatCam.Release()");
                NatCam.Release();
            }

            NatCam.Initialize(NatCamInterface.NativeInterface, PreviewType.NonReadable, Switch.Off);

            // Any index other than 0 maps to the front camera, e.g. 2 gives FrontCamera.
            NatCam.ActiveCamera = index == 0 ? DeviceCamera.RearCamera : DeviceCamera.FrontCamera;
            if( NatCam.ActiveCamera == null)
            {
                Debug.Log("ActiveCamera is null");
                // Returning here leaves deviceIndex at its previous value and natCameraReady
                // unchanged.
                return;
            }

            NatCam.ActiveCamera.FlashMode = FlashMode.Off;

            if (NatCam.ActiveCamera == DeviceCamera.FrontCamera)
            {
                NatCam.ActiveCamera.SetResolution(ResolutionPreset.HD);
				NatCam.ActiveCamera.SetFramerate(FrameratePreset.Default);
            }
            else
            {
                NatCam.ActiveCamera.SetResolution(ResolutionPreset.HD);
				NatCam.ActiveCamera.SetFramerate(FrameratePreset.Default);
            }
            NatCam.ActiveCamera.FocusMode = FocusMode.AutoFocus;

            
            // Reset so waitWebcamTextureSize waits for the new preview's start callback instead of
            // the old one's.
            natCameraReady = false;
        }

        deviceIndex = index;


        if (WebProtocol.ANDROID_API >= 24)
        {
            if (webCamTexture != null && webCamTexture.isPlaying)
            {
                webCamTexture.Stop();
            }
            deviceIndex = index;

            // With no devices this returns before a texture is assigned.
            if (devices.Length == 0) return;
            // Only the lookup is clamped; deviceIndex keeps the raw value. For example, 5 with two
            // devices opens devices[1] while deviceIndex stays 5, and nextCameraLoop then wraps 6
            // to 0.
            index = Mathf.Clamp(index, 0, devices.Length - 1);
            

            if (webCamTexture == null)
            {
                webCamTexture = new WebCamTexture(devices[index], Screen.width, Screen.height, 30);
            }
            else
            {
                // Reuses the existing texture object, stopped above, by switching its device.
                webCamTexture.deviceName = devices[index];
            }
        }
    }
    
    /// <summary>
    /// Waits 0.4 s for the "off" animation only when an animator exists, otherwise one frame. The
    /// index then wraps, e.g. with two devices 1 becomes 2 and then 0.
    /// </summary>
    public IEnumerator nextCameraLoop()
    {
        tvOff();

        if (animatorTV != null)
        {
            yield return new WaitForSeconds(0.4f);
        }
        else
        {
            yield return null;
        }

        int index = deviceIndex + 1;

        if (index >= devices.Length)
        {
            index = 0;
        }

        show(index);
    }

    
    /// <summary>
    /// On the NatCam path scaling is handed to a NatCamPreviewScaler in FillScreen mode, added if
    /// missing. On the WebCamTexture path the uvRect is cropped so the picture fills the canvas
    /// without stretching, then rotated and mirrored.
    /// </summary>
    public void updateUV()
    {
        if (WebProtocol.ANDROID_API < 24)
        {
            Debug.Log("updateUV");
            if (cameraRawImage.texture != NatCam.Preview)
            {
                
                cameraRawImage.texture = NatCam.Preview;

                NatCamPreviewScaler scaler = cameraRawImage.GetComponent<NatCamPreviewScaler>();

                if (scaler == null)
                {
                    scaler = cameraRawImage.gameObject.AddComponent<NatCamPreviewScaler>();
                }

                scaler.scaleMode = ScaleMode.FillScreen;
            }
        }
        
        if (WebProtocol.ANDROID_API >= 24)
        {
            if (cameraRawImage.texture != webCamTexture)
            {
                cameraRawImage.texture = webCamTexture;
            }

            var screenSize = new Vector2(canvas.sizeDelta.x, canvas.sizeDelta.y);
            var textureSize = new Vector2(webCamTexture.width, webCamTexture.height);

            // Both ratios are height over width, e.g. a 1080x1920 canvas gives 1.778 and a 640x480
            // texture gives 0.75.
            var screenR = screenSize.y / screenSize.x;
            var textureR = textureSize.y / textureSize.x;

            var cameraAngle = webCamTexture.videoRotationAngle;

            bool flipX;
            bool flipY;

            flipX = false;
            flipY = false;
            var bufU = 1f;
            var bufV = 0f;

            // At 90 or 270 degrees the texture's axes swap on screen, so its ratio is inverted
            // (0.75 becomes 1.333), and only 270 flips Y. Unrotated video is mirrored in X for the
            // selfie index and in Y when the driver reports vertical mirroring.
            if (cameraAngle != 0)
            {
                flipX = false;
                flipY = cameraAngle == 270;
                textureR = 1f / textureR;
            }else
            {
                flipX = deviceIndex == selfieCameraIndex;
                flipY = webCamTexture.videoVerticallyMirrored;
            }

            //screenR > textureR ( y / x > y / x )
            if (screenR > textureR)
            {
                //Экран выше чем текстура (края тексутры будут обрезанны по ширине)
                if (cameraAngle != 0)
                {
                    // Canvas 1080x1920 with a rotated 640x480 texture: bufU =
                    // (1080*640)/(1920*480) = 0.75 and bufV = 0.125, so the middle 75% of the
                    // texture's V axis is shown, which after rotation runs across the screen.
                    bufU = (screenSize.x * textureSize.x) / (screenSize.y * textureSize.y);
                    bufV = 0.5f * (1f - bufU);

                    cameraRawImage.uvRect = new Rect(0f, bufV, 1f, bufU);


                    if (bedugMode)
                    {
                        log("-ar- 1.1.1  Экран уже чем текстура и rotation = " + cameraAngle +
                                "\nscreenRes = ( " + screenSize.x.ToString("F0") + "x" + screenSize.y.ToString("F0") + " )" +
                                "\ntextureRes = ( " + textureSize.x.ToString("F0") + "x" + textureSize.y.ToString("F0") + " )" +
                                "\nuvRect = ( x" + cameraRawImage.uvRect.x.ToString("F2") + " y" + cameraRawImage.uvRect.y.ToString("F2") + " w" + cameraRawImage.uvRect.width.ToString("F2") + " h" + cameraRawImage.uvRect.height.ToString("F2") + " )");
                    }

                }
                else
                {
                    // Canvas 1080x1920 with an unrotated 1280x960 texture: bufU =
                    // (1080*960)/(1920*1280) ≈ 0.42 and bufV ≈ 0.29, keeping the middle 42% of the
                    // width.
                    bufU = (screenSize.x * textureSize.y) / (screenSize.y * textureSize.x);
                    bufV = 0.5f * (1f - bufU);

                    cameraRawImage.uvRect = new Rect(bufV, 0f, bufU, 1f);
                    
                    if (bedugMode)
                    {
                        log("-ar- 1.1.2  Экран уже чем текстура и rotation = " + cameraAngle +
                                "\nscreenRes = ( " + screenSize.x.ToString("F0") + "x" + screenSize.y.ToString("F0") + " )" +
                                "\ntextureRes = ( " + textureSize.x.ToString("F0") + "x" + textureSize.y.ToString("F0") + " )" +
                                "\nuvRect = ( x" + cameraRawImage.uvRect.x.ToString("F2") + " y" + cameraRawImage.uvRect.y.ToString("F2") + " w" + cameraRawImage.uvRect.width.ToString("F2") + " h" + cameraRawImage.uvRect.height.ToString("F2") + " )");
                    }

                }
            }
            else
            {
                // Экран шире чем текстура (края тексутры будут обрезанны по высоте)
                if (cameraAngle != 0)
                {
                    // Canvas 1920x1080 with a rotated 640x480 texture: bufU =
                    // (1080*480)/(1920*640) ≈ 0.42, cropping along the texture's U axis, which
                    // after rotation runs up the screen.
                    bufU = (screenSize.y * textureSize.y) / (screenSize.x * textureSize.x);
                    bufV = 0.5f * (1f - bufU);

                    cameraRawImage.uvRect = new Rect(bufV, 0f, bufU, 1f);
                    
                    if (bedugMode)
                    {
                        log("-ar- 1.2.1  Экран шире чем текстура  и rotation = " + cameraAngle +
                                "\nscreenRes = ( " + screenSize.x.ToString("F0") + "x" + screenSize.y.ToString("F0") + " )" +
                                "\ntextureRes = ( " + textureSize.x.ToString("F0") + "x" + textureSize.y.ToString("F0") + " )" +
                                "\nuvRect = ( x" + cameraRawImage.uvRect.x.ToString("F2") + " y" + cameraRawImage.uvRect.y.ToString("F2") + " w" + cameraRawImage.uvRect.width.ToString("F2") + " h" + cameraRawImage.uvRect.height.ToString("F2") + " )");
                    }
                }
                else
                {
                    // Canvas 1920x1080 with an unrotated 640x480 texture: bufU =
                    // (1080*640)/(1920*480) = 0.75 and bufV = 0.125, trimming the top and bottom.
                    bufU = (screenSize.y * textureSize.x) / (screenSize.x * textureSize.y);
                    bufV = 0.5f * (1f - bufU);

                    cameraRawImage.uvRect = new Rect(0f, bufV, 1f, bufU);
                    
                    if (bedugMode)
                    {
                        log("-ar- 1.2.2  Экран шире чем текстура  и rotation = " + cameraAngle +
                                "\nscreenRes = ( " + screenSize.x.ToString("F0") + "x" + screenSize.y.ToString("F0") + " )" +
                                "\ntextureRes = ( " + textureSize.x.ToString("F0") + "x" + textureSize.y.ToString("F0") + " )" +
                                "\nuvRect = ( x" + cameraRawImage.uvRect.x.ToString("F2") + " y" + cameraRawImage.uvRect.y.ToString("F2") + " w" + cameraRawImage.uvRect.width.ToString("F2") + " h" + cameraRawImage.uvRect.height.ToString("F2") + " )");
                    }
                }
            }

            if (cameraAngle != 0)
            {
                // Width and height are swapped so that, after the rotation below, the image covers
                // the canvas.
                cameraRawImage.rectTransform.sizeDelta = new Vector2(canvas.sizeDelta.y, canvas.sizeDelta.x);

            }else{
                cameraRawImage.rectTransform.sizeDelta = new Vector2(canvas.sizeDelta.x, canvas.sizeDelta.y);

            }


            // The negative angle counter-rotates the clockwise rotation reported by
            // videoRotationAngle, and negative scale applies the mirroring while keeping z.
            cameraRawImage.rectTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, -cameraAngle));
            cameraRawImage.rectTransform.localScale = new Vector3(flipX ? -1 : 1, flipY ? -1 : 1, cameraRawImage.rectTransform.localScale.z);

        }

    }
    
    public void setDebugMode(bool debugValue)
    {
        bedugMode = debugValue;
    }

    public void log(string txt)
    {
        log(txt, false);
    }
    /// <summary>
    /// With clear the text is replaced; otherwise it is appended, with a newline only when text
    /// already exists. Nothing happens unless both debug references are set.
    /// </summary>
    public void log(string txt, bool clear)
    {
        if (debugMessage != null && debugText != null)
        {
            if (clear)
            {
                debugText.text = txt;
            }
            else
            {
                debugText.text += ((debugText.text.Length > 0)? "\n" : string.Empty) + txt;
            }
            if (!debugMessage.activeSelf)
            {
                debugMessage.SetActive(true);
            }
        }
    }
}
