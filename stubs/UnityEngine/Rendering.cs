// Stands in for Unity's Animator, AudioSource, Camera, textures (Texture, RenderTexture,
// Texture2D) and the camera device (WebCamTexture, WebCamDevice). Nothing is animated, heard or
// drawn: Animator records the state asked for, a camera fills its target with one colour, and
// Texture2D encodes its pixels as real JPEG bytes.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // The state that Play or CrossFadeInFixedTime asked for last, null before any.
        public string currentState { get; private set; }

        public void Play(string stateName) { currentState = stateName; }
        /// <summary>
        /// Layer and normalizedTime are ignored here; Unity plays the state on that layer from that
        /// point in it.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }
        /// <summary>
        /// The state changes at once here; Unity blends into it over the given number of seconds.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { currentState = stateName; }
        /// <summary>
        /// Empty here, so time never moves the state on; Unity's Animator.Update advances the
        /// animation by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public class AudioSource : Behaviour
    {
        public int playCount { get; private set; }
        public void Play() { playCount++; }
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        static Camera _main;

        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public RenderTexture targetTexture { get; set; }

        public Camera() { all.Add(this); }

        // The one set, else the first enabled camera on an active object.
        public static Camera main
        {
            // Unity's Camera.main has no setter and only returns a camera tagged MainCamera; this
            // stub ignores tags.
            get
            {
                if (_main != null) return _main;
                foreach (Camera c in all)
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy) return c;
                return null;
            }
            set { _main = value; }
        }

        internal static void ResetAll() { all.Clear(); _main = null; }

        // Copies the settings, targetTexture among them, and the transform's position and rotation.
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public void Render()
        {
            if (targetTexture != null) targetTexture.Fill(49, 77, 121);
        }

        // Perspective: screen (0,0) is bottom-left, z the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width;
            float h = targetTexture != null ? targetTexture.height : Screen.height;
            float halfH = position.z * (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180);
            float halfW = halfH * w / h;
            var local = new Vector3((position.x / w * 2 - 1) * halfW, (position.y / h * 2 - 1) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public class Texture : Object
    {
        protected int _width, _height;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public virtual int width { get { return _width; } }
        public virtual int height { get { return _height; } }
    }

    // Pixels are RGB, 3 bytes each, rows from the bottom up as in Unity.
    public class RenderTexture : Texture
    {
        internal byte[] pixels;
        public static RenderTexture active { get; set; }
        public int depth { get; private set; }
        public int antiAliasing { get; set; } = 1;

        public RenderTexture(int width, int height, int depth)
        {
            _width = width; _height = height; this.depth = depth;
        }

        public bool Create()
        {
            if (pixels == null) pixels = new byte[_width * _height * 3];
            return true;
        }

        internal void Fill(byte r, byte g, byte b)
        {
            Create();
            for (int i = 0; i < pixels.Length; i += 3) { pixels[i] = r; pixels[i + 1] = g; pixels[i + 2] = b; }
        }
    }

    public class Texture2D : Texture
    {
        readonly byte[] pixels;

        public Texture2D(int width, int height)
        {
            _width = width; _height = height;
            pixels = new byte[width * height * 3];
        }

        // Copies the source rectangle of RenderTexture.active to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            // Unity reads from the screen when no RenderTexture is active; this stub logs an error
            // and copies nothing.
            if (rt == null) { Debug.LogError("ReadPixels: no active RenderTexture"); return; }
            rt.Create();
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                int ry = sy + y, ty = destY + y;
                if (ry < 0 || ry >= rt.height || ty < 0 || ty >= _height) continue;
                for (int x = 0; x < (int)source.width; x++)
                {
                    int rx = sx + x, tx = destX + x;
                    if (rx < 0 || rx >= rt.width || tx < 0 || tx >= _width) continue;
                    Array.Copy(rt.pixels, (ry * rt.width + rx) * 3, pixels, (ty * _width + tx) * 3, 3);
                }
            }
        }

        /// <summary>
        /// Empty here because the pixel array is the only copy and EncodeToJPG reads it directly;
        /// in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToJPG(int quality)
        {
            // The writer takes rows from the top down.
            var topDown = new byte[pixels.Length];
            int row = _width * 3;
            for (int y = 0; y < _height; y++) Array.Copy(pixels, y * row, topDown, (_height - 1 - y) * row, row);
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(topDown, _width, _height, ColorComponents.RedGreenBlue, stream, quality);
                return stream.ToArray();
            }
        }
    }

    public struct WebCamDevice
    {
        public string name { get; private set; }
        public bool isFrontFacing { get; private set; }

        public WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
    }

    // Each Play delivers frames from the second host frame after it; until the first frame ever the
    // size is 16x16.
    public class WebCamTexture : Texture
    {
        int deliverFrom;
        bool hadFrame;

        public static WebCamDevice[] devices { get { return EngineHost.webCamDevices.ToArray(); } }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }

        public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS)
            : this(EngineHost.webCamDevices.Count > 0 ? EngineHost.webCamDevices[0].name : "", requestedWidth, requestedHeight, requestedFPS) { }

        /// <summary>
        /// The requested size and frame rate are ignored here; Unity treats them as hints for the
        /// device, while this stub reports the EngineHost frame size.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
        }

        bool delivering { get { return isPlaying && Time.frameCount >= deliverFrom; } }

        public override int width { get { return hadFrame || delivering ? EngineHost.webCamFrameWidth : 16; } }
        public override int height { get { return hadFrame || delivering ? EngineHost.webCamFrameHeight : 16; } }
        public bool didUpdateThisFrame { get { return delivering; } }
        public int videoRotationAngle { get { return EngineHost.webCamRotationAngle; } }
        public bool videoVerticallyMirrored { get { return EngineHost.webCamVerticallyMirrored; } }

        public void Play()
        {
            if (isPlaying) return;
            isPlaying = true;
            deliverFrom = Time.frameCount + 2;
        }

        public void Pause() { Halt(); }
        public void Stop() { Halt(); }

        void Halt()
        {
            hadFrame |= delivering;
            isPlaying = false;
        }
    }
}
