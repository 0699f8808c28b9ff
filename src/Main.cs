/*
 * On first launch, shows the intro and records a PlayerPrefs flag; on later launches, brings up
 * the map UI and the pin manager after half a second. takeScreenshot renders the main camera's
 * view through a second, lazily created camera into a texture at least 2048 pixels high, shows it
 * in a RawImage and encodes it as JPEG. The path is stored in the static savedScreenshotPath on
 * every platform, but the file is written and added to the gallery only on Android;
 * shareLastScreenshot hands that path to NativeShare.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Main : MonoBehaviour
{
    public CustomSlider intro;
    public GameObject mapUI;
    public PinManager pinManager;
    public Camera mainCamera;
    Camera screenshotCamera;
    public RawImage screenshotRawImage;
    void Start()
    {
        // Only the key's presence is tested, so the intro shows once until the prefs are cleared.
        if(!PlayerPrefs.HasKey("onboarding"))
        {
            PlayerPrefs.SetInt("onboarding", 0);
            intro.show();
        }
        else
        {
            // init is called by name, so this string must match the method name.
            Invoke("init", 0.5f);
        }
    }

    public void init()
    {
        mapUI.SetActive(true);
        pinManager.gameObject.SetActive(true);
        pinManager.hittestNewRequest(true);
    }

    public static string savedScreenshotPath = string.Empty;

    public void takeScreenshot()
    {
        if (screenshotCamera == null)
        {
            GameObject newObj = new GameObject("screenshotCamera");
            screenshotCamera = newObj.AddComponent<Camera>();
        }

        // Settings are copied on every call so the capture follows the main camera's current
        // position and setup; the copy would also take the main camera's target texture, so the
        // capture texture is put back.
        RenderTexture keptTexture = screenshotCamera.targetTexture;
        screenshotCamera.CopyFrom(mainCamera);
        screenshotCamera.targetTexture = keptTexture;
        RenderTexture rTex;
        // The render texture is created on the first capture only and reused afterwards, so its
        // size follows the screen as it was then.
        if (screenshotCamera.targetTexture == null)
        {
            float scale = 1f;
            int w = Screen.width;
            int h = Screen.height;
            // Short screens are scaled up to 2048 high, keeping the aspect ratio: 1080×1920 gives
            // scale ≈ 1.067, w = 1152, h = 2048; taller screens keep their native size.
            if (Screen.height < 2048)
            {
                scale = 2048.0f / Screen.height;
                w = (int)(Screen.width * scale);
                h = 2048;
            }
            rTex = new RenderTexture(w, h, 24);
            rTex.antiAliasing = 8;
            rTex.Create();
            screenshotCamera.targetTexture = rTex;

        }
        else
        {
            rTex = screenshotCamera.targetTexture;
        }


        screenshotCamera.Render();
        // ReadPixels copies from whatever render texture is active, so the capture target is made
        // active for the read and the previous one is restored afterwards.
        RenderTexture savedActive = RenderTexture.active;
        RenderTexture.active = screenshotCamera.targetTexture;
        Texture2D currentScreenshotTexture = new Texture2D(screenshotCamera.targetTexture.width, screenshotCamera.targetTexture.height);
        currentScreenshotTexture.ReadPixels(new Rect(0, 0, screenshotCamera.targetTexture.width, screenshotCamera.targetTexture.height), 0, 0);
        currentScreenshotTexture.Apply();
        RenderTexture.active = savedActive;
        // The RawImage shows the render texture itself, not the Texture2D, which is destroyed once
        // it has been encoded.
        screenshotRawImage.texture = screenshotCamera.targetTexture;

        // Deactivating the capture camera keeps it from rendering into the texture on its own
        // every frame.
        screenshotCamera.gameObject.SetActive(false);

        byte[] bytes = currentScreenshotTexture.EncodeToJPG(100);
        Destroy(currentScreenshotTexture);

        // The name has one-second resolution, so two captures in the same second share a path.
        string filename = Application.persistentDataPath + "/vzlom_screenshot_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".jpg";
        savedScreenshotPath = filename;
        Debug.Log(filename);
        if (Application.platform == RuntimePlatform.Android)
        {
            System.IO.File.WriteAllBytes(filename, bytes);
            addImageToAndroidGallery(filename);
        }
    }

    public void addImageToAndroidGallery(string fullFilePath)
    {
        // The gallery entry carries the capture time in milliseconds since the Unix epoch, the
        // MIME type and, in the _data column, the file's absolute path.
        long dateTaken = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        AndroidJavaObject _image = new AndroidJavaObject("android.content.ContentValues");
        _image.Call("put", new AndroidJavaObject("java.lang.String", new object[] { "datetaken" }), new AndroidJavaObject("java.lang.Long", new object[] { dateTaken }));
        _image.Call("put", new AndroidJavaObject("java.lang.String", new object[] { "mime_type" }), new AndroidJavaObject("java.lang.String", new object[] { "image/jpeg" }));
        _image.Call("put", new AndroidJavaObject("java.lang.String", new object[] { "_data" }), new AndroidJavaObject("java.lang.String", new object[] { fullFilePath }));
        AndroidJavaClass _player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject _activity = _player.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject _contentResolver = _activity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass _images = new AndroidJavaClass("android.provider.MediaStore$Images$Media");
        AndroidJavaObject _externalContentUri = _images.GetStatic<AndroidJavaObject>("EXTERNAL_CONTENT_URI");
        // insert returns the new entry's Uri or null; the wrappers held in locals are disposed
        // afterwards to release their Java references.
        AndroidJavaObject photo = _contentResolver.Call<AndroidJavaObject>("insert", _externalContentUri, _image);
        _image.Dispose();
        _player.Dispose();
        _activity.Dispose();
        _contentResolver.Dispose();
        _images.Dispose();
        _externalContentUri.Dispose();
        if (photo != null)
            photo.Dispose();
    }

    /// <summary>
    /// Follows the same steps as addImageToAndroidGallery, but with an MP4 MIME type and the video
    /// media table.
    /// </summary>
    public void addVideoToAndroidGallery(string fullFilePath)
    {
        long dateTaken = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        AndroidJavaObject _video = new AndroidJavaObject("android.content.ContentValues");
        _video.Call("put", new AndroidJavaObject("java.lang.String", new object[] { "datetaken" }), new AndroidJavaObject("java.lang.Long", new object[] { dateTaken }));
        _video.Call("put", new AndroidJavaObject("java.lang.String", new object[] { "mime_type" }), new AndroidJavaObject("java.lang.String", new object[] { "video/mp4" }));
        _video.Call("put", new AndroidJavaObject("java.lang.String", new object[] { "_data" }), new AndroidJavaObject("java.lang.String", new object[] { fullFilePath }));
        AndroidJavaClass _player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject _activity = _player.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject _contentResolver = _activity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass _videos = new AndroidJavaClass("android.provider.MediaStore$Video$Media");
        AndroidJavaObject _externalContentUri = _videos.GetStatic<AndroidJavaObject>("EXTERNAL_CONTENT_URI");
        AndroidJavaObject video = _contentResolver.Call<AndroidJavaObject>("insert", _externalContentUri, _video);
        _video.Dispose();
        _player.Dispose();
        _activity.Dispose();
        _contentResolver.Dispose();
        _videos.Dispose();
        _externalContentUri.Dispose();
        if (video != null)
            video.Dispose();
    }

    public void shareLastScreenshot()
    {
        string msg = string.Empty;
        // The path is empty until takeScreenshot has run in this session; the message, subject and
        // title are passed as empty strings.
        string path = savedScreenshotPath;
        string subject = string.Empty;
        string title = string.Empty;
        NativeShare.Share(msg,path,subject,title,title);

        
    }

    public void openUrl(string url)
    {
        Application.OpenURL(url);
    }
}
