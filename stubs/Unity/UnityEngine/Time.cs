// Stand-in for Unity (Time): Unity can't run here, so the game's scripts run on this plain version.
namespace UnityEngine
{
    // Game time: each frame advances by 1/Application.targetFrameRate (1/30 s by default), so runs repeat.
    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_timeSinceLevelLoad;
        internal static float s_delta, s_unscaledDelta;
        internal static int s_frameCount;
        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static float unscaledTime => (float)s_unscaledTime;
        public static double unscaledTimeAsDouble => s_unscaledTime;
        public static float deltaTime => s_delta;
        public static float unscaledDeltaTime => s_unscaledDelta;
        /// <summary>
        /// Equals deltaTime here, with no smoothing over recent frames as in Unity.
        /// </summary>
        public static float smoothDeltaTime => s_delta;
        public static float fixedTime => (float)s_time;
        public static float fixedUnscaledTime => (float)s_unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_frameCount;
        /// <summary>
        /// Counts the frames' unscaled game time, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static double realtimeSinceStartupAsDouble => s_unscaledTime;
        public static float timeSinceLevelLoad => (float)s_timeSinceLevelLoad;
        internal static void LevelLoaded() { s_timeSinceLevelLoad = 0; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => false;

        internal static void Advance()
        {
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            double d = 1.0 / fps;
            s_unscaledDelta = (float)d;
            s_delta = (float)(d * timeScale);
            s_unscaledTime += d;
            s_time += d * timeScale;
            s_timeSinceLevelLoad += d * timeScale;
            s_frameCount++;
        }
        internal static void Reset() { s_time = s_unscaledTime = s_timeSinceLevelLoad = 0; s_delta = s_unscaledDelta = 0; s_frameCount = 0; timeScale = 1f; }
    }
}
