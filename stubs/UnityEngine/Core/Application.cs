// Stand-in for the Unity engine (UnityEngine): Application, Time, Screen, SystemInfo, QualitySettings,
// TouchScreenKeyboard, Camera and the analytics switch — settings come from environment variables with plain defaults.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16,
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        internal static string Setting(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }
        static RuntimePlatform? _platform;

        public static string persistentDataPath => Dir(Setting("UNITY_PERSISTENT_DATA_PATH",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/selsatix/persistent")));
        public static string temporaryCachePath => Dir(Setting("UNITY_TEMPORARY_CACHE_PATH", "/tmp/selsatix-cache"));
        public static string streamingAssetsPath => Setting("UNITY_STREAMING_ASSETS_PATH", Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
        static string Dir(string p) { Directory.CreateDirectory(p); return p; }

        // Stand-in only: the setter lets a host or test choose the platform (default from UNITY_PLATFORM).
        public static RuntimePlatform platform
        {
            get => _platform ??= Enum.Parse<RuntimePlatform>(Setting("UNITY_PLATFORM", nameof(RuntimePlatform.LinuxPlayer)), true);
            set => _platform = value;
        }
        public static bool isEditor => false;
        public static string identifier => Setting("UNITY_IDENTIFIER", "com.selsatix.train");
        public static string productName => "selsatix";
        public static string version => Setting("UNITY_VERSION", "1.0.0");
        public static string buildGUID => Setting("UNITY_BUILD_GUID", "0000000000000000000000000000000a");
        /// <summary>
        /// A fixed value here, unlike Unity, which reports the device's current connection and can
        /// give NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This only prints the URL, unlike Unity, which hands it to the system browser or to the
        /// app registered for its scheme.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            // The process keeps running here until the host acts on QuitRequested, unlike a Unity
            // player, which shuts itself down.
            EngineHost.QuitRequested = true;
        }

        // No camera or microphone permission dialog: every request is granted at once.
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
    }

    public static class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        internal static double Clock => _clock.Elapsed.TotalSeconds;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        const float MaximumDeltaTime = 1f / 3f;
        public static float realtimeSinceStartup => (float)Clock;

        internal static void Advance(float realDt)
        {
            frameCount++;
            unscaledDeltaTime = realDt;
            deltaTime = Math.Min(realDt, MaximumDeltaTime) * timeScale;
            time += deltaTime;
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        static int _w, _h;
        static void Read()
        {
            if (_w > 0) return;
            var parts = Application.Setting("UNITY_SCREEN", "1080x1920").Split('x', 'X');
            _w = int.Parse(parts[0]); _h = int.Parse(parts[1]);
        }
        static bool Landscape => orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
        // The device turns with the orientation: landscape reports the long side as width.
        public static int width { get { Read(); return Landscape ? Math.Max(_w, _h) : Math.Min(_w, _h); } }
        public static int height { get { Read(); return Landscape ? Math.Min(_w, _h) : Math.Max(_w, _h); } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public static class SystemInfo
    {
        static string _id;
        // A stable id for this machine and user.
        public static string deviceUniqueIdentifier => _id ??= Convert.ToHexString(
            System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public class TouchScreenKeyboard
    {
        // No on-screen keyboard: it is never shown.
        public static bool hideInput { get; set; }
        public static bool visible => false;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Any Camera that is found counts here, unlike Unity, where Camera.main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }
}

namespace UnityEngine.Analytics
{
    public static class PerformanceReporting
    {
        public static bool enabled { get; set; } = true;
    }
}
