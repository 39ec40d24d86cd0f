// Stand-in for UnityEngine.Time, Debug/ILogger, Application, Screen, SleepTimeout, SystemInfo and their enums.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>Simulated: each StandIn.Frame advances by 1/30 s, so runs repeat.</summary>
    public static class Time
    {
        static double s_Time;
        public static float time => (float)s_Time;
        /// <summary>
        /// Fixed at 1/30 s, unlike Unity, where deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 30f;
        public static int frameCount { get; private set; }
        internal static void Advance()
        {
            frameCount++;
            s_Time += 1.0 / 30;
        }
        internal static void Reset() { s_Time = 0; frameCount = 0; }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    /// <summary>Writes through StandIn.Log; logEnabled = false silences Debug output, but exceptions always print
    /// (the stand-in's host should see what broke).</summary>
    sealed class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        internal void Write(string prefix, object message)
        {
            if (logEnabled) StandIn.Log?.Invoke(prefix + (message is null ? "Null" : message.ToString()));
        }
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger();
        [Obsolete] public static ILogger logger => s_Logger;
        public static void Log(object message) => s_Logger.Write("", message);
        public static void LogWarning(object message) => s_Logger.Write("Warning: ", message);
        public static void LogError(object message) => s_Logger.Write("Error: ", message);
        public static void LogException(Exception exception) => StandIn.LogException(exception);
    }

    public enum RuntimePlatform { Android = 11 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        /// <summary>The app runs as its Android build.</summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static NetworkReachability internetReachability => StandIn.InternetReachability;
        public static string persistentDataPath => StandIn.DataDir("persistent");
        public static string temporaryCachePath => StandIn.DataDir("cache");
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only records and logs the URL and opens nothing, unlike Unity, which hands the URL to
        /// the device to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            StandIn.OpenedUrls.Add(url);
            StandIn.Log?.Invoke("[Application.OpenURL] " + url);
        }
        /// <summary>
        /// Only sets a flag and logs, so the app keeps running, unlike Unity, which shuts the
        /// player down.
        /// </summary>
        public static void Quit()
        {
            StandIn.QuitRequested = true;
            StandIn.Log?.Invoke("[Application.Quit]");
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are fixed at 1920x1080, unlike Unity, which reports the current screen
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        /// <summary>A stable hash of the machine name.</summary>
        public static string deviceUniqueIdentifier => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }
}
