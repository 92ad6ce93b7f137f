// Stand-in for Unity (Application, RuntimePlatform, SystemLanguage): Unity can't run here, so the game's scripts run on this plain version.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event LowMemoryCallback lowMemory;
        public static event Action<bool> focusChanged;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action unloading;

        internal static void CallLogCallback(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        static string Sub(string name) { var p = Path.Combine(Engine.DataRoot, name); Directory.CreateDirectory(p); return p.Replace('\\', '/'); }
        public static string persistentDataPath => Sub("persistent");
        public static string temporaryCachePath => Sub("cache");
        public static string streamingAssetsPath => Sub("StreamingAssets");
        public static string dataPath => Sub("Data");
        public static string consoleLogPath => Path.Combine(Engine.DataRoot, "Player.log");

        /// <summary>
        /// Always WindowsPlayer whatever the host OS, where Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        /// <summary>
        /// Always true here, where Unity gives true only when the player was started with
        /// -batchmode.
        /// </summary>
        public static bool isBatchMode => true;
        public static bool isFocused => true;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static string version { get; internal set; } = "1.0.0";
        public static string unityVersion => "2021.3.0f1";
        public static string identifier => "com.galvarex.client";
        public static string productName => "Galvarex";
        public static string companyName => "Galvarex";
        public static string buildGUID => "00000000000000000000000000000000";
        public static string cloudProjectId => "";
        public static string absoluteURL => "";
        public static ApplicationInstallMode installMode => ApplicationInstallMode.DeveloperBuild;
        /// <summary>
        /// Fixed to Japanese, where Unity reads the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.Japanese;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static StackTraceLogType GetStackTraceLogType(LogType logType) { return StackTraceLogType.ScriptOnly; }
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.TryGetSceneComponent(levelName, out _); }
        /// <summary>
        /// Only logs the URL, where Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() { Quit(0); }
        /// <summary>
        /// exitCode is ignored here, where Unity uses it as the process exit code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            Engine.Quit();
            quitting?.Invoke();
        }
        public static bool HasUserAuthorization(UserAuthorization mode) { return true; }
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation(); }
    }

    public enum StackTraceLogType { None, ScriptOnly, Full }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
