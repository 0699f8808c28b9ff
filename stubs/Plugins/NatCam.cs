// Stands in for the NatCamU camera plugin (NatCam, DeviceCamera, NatCamPreviewScaler and their
// enums) as CameraController calls it: no camera, each call logs what the device would do, and
// the preview is a blank texture of the camera's size.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NatCamU
{
    public enum NatCamInterface { NativeInterface, FallbackInterface }
    public enum PreviewType { NonReadable, Readable }
    public enum Switch { Off, On }
    public enum FlashMode { Auto, On, Off }
    public enum FocusMode { AutoFocus, TapToFocus, HybridFocus, Off }
    public enum ResolutionPreset { FullHD, HD, MediumResolution, LowestResolution, HighestResolution }
    public enum FrameratePreset { Default, Smooth, Highest, Lowest }
    public enum ScaleMode { None, FillView, FillScreen, FitScreen }

    public static class NatCam
    {
        static readonly List<Action> onPreviewStart = new List<Action>();

        public static bool IsInitialized { get; private set; }
        public static bool IsPlaying { get; private set; }
        public static DeviceCamera ActiveCamera { get; set; }
        public static Texture Preview { get; private set; }

        public static void Initialize(NatCamInterface natInterface, PreviewType previewType, Switch metadataDetection)
        {
            Debug.Log("NatCam: Initialize(" + natInterface + ", " + previewType + ", " + metadataDetection + ")");
            IsInitialized = true;
        }

        public static void Release()
        {
            Debug.Log("NatCam: Release");
            IsInitialized = false;
            IsPlaying = false;
            ActiveCamera = null;
            Preview = null;
            onPreviewStart.Clear();
        }

        public static void Pause()
        {
            Debug.Log("NatCam: Pause");
            IsPlaying = false;
        }

        /// <summary>Starts the preview of that camera and runs the callbacks waiting for it.</summary>
        public static void Play(DeviceCamera camera)
        {
            Debug.Log("NatCam: Play " + camera);
            ActiveCamera = camera;
            int width = camera.Width, height = camera.Height;
            if (Preview == null || Preview.width != width || Preview.height != height)
            {
                Preview = new Texture2D(width, height);
            }
            IsPlaying = true;
            Action[] callbacks = onPreviewStart.ToArray();
            onPreviewStart.Clear();
            foreach (Action callback in callbacks) callback();
        }

        /// <summary>Runs the callback once the preview has started: at once if it is playing.</summary>
        public static void ExecuteOnPreviewStart(Action callback)
        {
            if (callback == null) return;
            if (IsPlaying) callback();
            else onPreviewStart.Add(callback);
        }
    }

    public class DeviceCamera
    {
        public static readonly DeviceCamera RearCamera = new DeviceCamera(0, "rear");
        public static readonly DeviceCamera FrontCamera = new DeviceCamera(1, "front");

        readonly int index;
        readonly string name;
        FlashMode flashMode = FlashMode.Auto;
        FocusMode focusMode = FocusMode.AutoFocus;

        internal int Width { get; private set; }
        internal int Height { get; private set; }

        DeviceCamera(int index, string name)
        {
            this.index = index;
            this.name = name;
            Width = 1280;
            Height = 720;
        }

        /// <summary>0 is the rear camera, any other index the front one.</summary>
        public static explicit operator DeviceCamera(int index)
        {
            return index == 0 ? RearCamera : FrontCamera;
        }

        public FlashMode FlashMode
        {
            get { return flashMode; }
            set { flashMode = value; Debug.Log("NatCam: " + this + " FlashMode = " + value); }
        }

        public FocusMode FocusMode
        {
            get { return focusMode; }
            set { focusMode = value; Debug.Log("NatCam: " + this + " FocusMode = " + value); }
        }

        public void SetResolution(ResolutionPreset preset)
        {
            switch (preset)
            {
                case ResolutionPreset.FullHD: case ResolutionPreset.HighestResolution: Width = 1920; Height = 1080; break;
                case ResolutionPreset.MediumResolution: Width = 640; Height = 480; break;
                case ResolutionPreset.LowestResolution: Width = 320; Height = 240; break;
                default: Width = 1280; Height = 720; break;
            }
            Debug.Log("NatCam: " + this + " SetResolution(" + preset + ") -> " + Width + "x" + Height);
        }

        /// <summary>
        /// The preset is only logged: no frame rate is stored and Width and Height stay as they
        /// are, whereas the plugin's SetFramerate asks the device camera to run at that frame rate.
        /// </summary>
        public void SetFramerate(FrameratePreset preset)
        {
            Debug.Log("NatCam: " + this + " SetFramerate(" + preset + ")");
        }

        public override string ToString()
        {
            return "camera " + index + " (" + name + ")";
        }
    }

    /// <summary>Scales the RawImage showing the preview; here it only keeps the mode.</summary>
    public class NatCamPreviewScaler : MonoBehaviour
    {
        public ScaleMode scaleMode = ScaleMode.None;
    }
}
