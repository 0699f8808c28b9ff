// Stands in for Unity's device side: Input (touches, keys, mouse, location, compass, gyro,
// accelerometer), SystemInfo, Screen, Application, PlayerPrefs and Debug. The phone's state lives
// in EngineHost, where the host (the example and the tests) sets it and these classes read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Input
        public static readonly List<Touch> touches = new List<Touch>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool mouseButton0;
        public static Vector3 mousePosition;
        // Location: the user's switch, the service's status and the last fix.
        public static bool locationEnabledByUser;
        public static LocationServiceStatus locationStatus;
        public static float latitude, longitude;
        // Sensors. The defaults are a phone held upright in portrait, facing north.
        public static bool supportsGyroscope, supportsAccelerometer;
        public static Vector3 compassRawVector;
        public static Quaternion gyroAttitude;
        public static Vector3 acceleration;
        // Device
        public static string deviceUniqueIdentifier;
        public static string operatingSystem;
        public static int screenWidth, screenHeight;
        public static RuntimePlatform platform;
        public static bool isEditor;
        public static string persistentDataPath;
        // Cameras: names and facing, the frame size they deliver and how the picture is turned.
        public static readonly List<WebCamDevice> webCamDevices = new List<WebCamDevice>();
        public static int webCamFrameWidth, webCamFrameHeight;
        public static int webCamRotationAngle;
        public static bool webCamVerticallyMirrored;

        internal static readonly bool phoneSet = SetPhoneDefaults();

        static partial void ResetPhone()
        {
            SetPhoneDefaults();
            Camera.ResetAll();
            RenderTexture.active = null;
        }

        static bool SetPhoneDefaults()
        {
            touches.Clear();
            keysDown.Clear();
            mouseButton0 = false;
            mousePosition = Vector3.zero;
            locationEnabledByUser = true;
            locationStatus = LocationServiceStatus.Stopped;
            latitude = 0; longitude = 0;
            supportsGyroscope = true; supportsAccelerometer = true;
            compassRawVector = new Vector3(0, -50, -15);
            gyroAttitude = Quaternion.Euler(90, 0, 0);
            acceleration = new Vector3(0, -1, 0);
            deviceUniqueIdentifier = "5f1c2a9e7b3d4c6f8a0e1b2c3d4e5f60";
            operatingSystem = "Android OS 7.0 / API-24 (NRD90M)";
            screenWidth = 1080; screenHeight = 1920;
            platform = RuntimePlatform.Android;
            isEditor = false;
            persistentDataPath = Path.Combine(Path.GetTempPath(), "pollmap", "files");
            webCamDevices.Clear();
            webCamDevices.Add(new WebCamDevice("Camera 0", false));
            webCamDevices.Add(new WebCamDevice("Camera 1", true));
            webCamFrameWidth = 1280; webCamFrameHeight = 720;
            webCamRotationAngle = 90;
            webCamVerticallyMirrored = false;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            return true;
        }

        static partial void EndFramePhone()
        {
            keysDown.Clear();
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }

        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId; this.position = position; this.phase = phase;
        }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude { get; set; }
        public float longitude { get; set; }
    }

    public class LocationService
    {
        public bool isEnabledByUser { get { return EngineHost.locationEnabledByUser; } }
        public LocationServiceStatus status { get { return EngineHost.locationStatus; } }
        public LocationInfo lastData
        {
            get { return new LocationInfo { latitude = EngineHost.latitude, longitude = EngineHost.longitude }; }
        }

        public void Start()
        {
            // Goes straight to Running, or to Failed when the user switch is off, within this one
            // call. Unity's location service passes through Initializing first.
            EngineHost.locationStatus = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
        }

        public void Stop() { EngineHost.locationStatus = LocationServiceStatus.Stopped; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public Vector3 rawVector { get { return EngineHost.compassRawVector; } }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get { return EngineHost.gyroAttitude; } }
    }

    public static class Input
    {
        public static readonly LocationService location = new LocationService();
        public static readonly Compass compass = new Compass();
        public static readonly Gyroscope gyro = new Gyroscope();

        public static int touchCount { get { return EngineHost.touches.Count; } }
        public static Touch GetTouch(int index) { return EngineHost.touches[index]; }
        public static bool GetKeyDown(KeyCode key) { return EngineHost.keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 can read as pressed. Unity also reports the right and middle buttons, 1
        /// and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && EngineHost.mouseButton0; }
        public static Vector3 mousePosition { get { return EngineHost.mousePosition; } }
        public static Vector3 acceleration { get { return EngineHost.acceleration; } }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return EngineHost.deviceUniqueIdentifier; } }
        public static string operatingSystem { get { return EngineHost.operatingSystem; } }
        public static bool supportsGyroscope { get { return EngineHost.supportsGyroscope; } }
        public static bool supportsAccelerometer { get { return EngineHost.supportsAccelerometer; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return EngineHost.screenWidth; } }
        public static int height { get { return EngineHost.screenHeight; } }
        public static int sleepTimeout { get; set; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return EngineHost.platform; } }
        public static bool isEditor { get { return EngineHost.isEditor; } }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.persistentDataPath);
                return EngineHost.persistentDataPath;
            }
        }

        /// <summary>
        /// Only logs the address, where Unity hands it to the system to open, for example in a
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    // Values are kept as "i:", "f:" or "s:" plus the text, in persistentDataPath/playerprefs.json,
    // written on every change.
    public static class PlayerPrefs
    {
        static readonly object sync = new object();
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
            if (values == null || loadedFrom != file)
            {
                values = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
                loadedFrom = file;
            }
            return values;
        }

        static string Get(string key, string type)
        {
            lock (sync)
            {
                string v;
                return Values().TryGetValue(key, out v) && v.StartsWith(type) ? v.Substring(2) : null;
            }
        }

        static void Set(string key, string value)
        {
            lock (sync)
            {
                if (value == null) Values().Remove(key); else Values()[key] = value;
                // Writes the whole file on every change. Unity keeps changes in memory and writes
                // them at Save or when the application quits.
                Save();
            }
        }

        public static bool HasKey(string key) { lock (sync) return Values().ContainsKey(key); }
        public static void DeleteKey(string key) { Set(key, null); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, "i:");
            return v == null ? defaultValue : int.Parse(v);
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            string v = Get(key, "f:");
            return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, "s:") ?? defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, "i:" + value); }
        public static void SetFloat(string key, float value) { Set(key, "f:" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s:" + value); }

        public static void Save()
        {
            lock (sync)
            {
                string json = JsonSerializer.Serialize(Values());
                File.WriteAllText(loadedFrom, json);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Log("Warning: " + message); }
        public static void LogError(object message) { Log("Error: " + message); }
    }
}
