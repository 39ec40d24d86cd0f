// Stand-in for UnityEngine.Time, Debug/ILogger, Application, Screen, SleepTimeout, SystemInfo and their enums.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>Simulated: each StandIn.Frame advances by 1/30 s (scaled by timeScale). realtimeSinceStartup is the
    /// unscaled simulated time too, so runs repeat.</summary>
    public static class Time
    {
        const float Step = 1f / 30f;
        static double s_Time, s_Unscaled;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        public static float deltaTime { get; private set; } = Step;
        public static float unscaledDeltaTime => Step;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time;
        internal static void Advance()
        {
            frameCount++;
            deltaTime = Step * timeScale;
            s_Time += 1.0 / 30 * timeScale;
            s_Unscaled += 1.0 / 30;
        }
        internal static void Reset() { s_Time = s_Unscaled = 0; frameCount = 0; timeScale = 1; deltaTime = Step; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    /// <summary>Writes through StandIn.Log; logEnabled = false silences Debug output, but exceptions always print
    /// (the stand-in's host should see what broke).</summary>
    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(LogType logType, object message)
        {
            if (!logEnabled) return;
            string text = message is null ? "Null" : message.ToString();
            StandIn.Log?.Invoke(logType switch { LogType.Warning => "Warning: " + text, LogType.Error or LogType.Assert or LogType.Exception => "Error: " + text, _ => text });
        }
        public void Log(object message) => Log(LogType.Log, message);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + message);
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + message);
        public void LogException(Exception exception) => StandIn.LogException(exception);
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger();
        [Obsolete] public static ILogger logger => s_Logger;
        public static ILogger unityLogger => s_Logger;
        public static bool isDebugBuild => false;
        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => s_Logger.LogException(exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Application
    {
        /// <summary>The app runs as its Android build.</summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isMobilePlatform => true;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static string productName => "TileWorld";
        public static string companyName => "DefaultCompany";
        public static string identifier => "com.standin.app";
        public static string unityVersion => "5.6.0f3";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => StandIn.InternetReachability;
        public static string persistentDataPath => StandIn.DataDir("persistent");
        public static string temporaryCachePath => StandIn.DataDir("cache");
        public static string dataPath => StandIn.DataDir("data");
        public static string streamingAssetsPath => StandIn.DataDir("streaming");
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = 30;

        public static void OpenURL(string url)
        {
            StandIn.OpenedUrls.Add(url);
            StandIn.Log?.Invoke("[Application.OpenURL] " + url);
        }
        public static void Quit()
        {
            StandIn.QuitRequested = true;
            StandIn.Log?.Invoke("[Application.Quit]");
        }
    }

    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 320f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (!string.IsNullOrEmpty(StandIn.DeviceId)) return StandIn.DeviceId;
                var hash = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
        public static string deviceModel => "StandIn Phone";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => "Android OS 7.0 / API-24";
    }
}
