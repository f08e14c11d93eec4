// Stand-in for the Unity engine: Time (advanced by Engine.Frame; game time is simulated, so runs are repeatable).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaledTime, s_fixedTime, s_realtime;
        internal static float s_deltaTime, s_unscaledDeltaTime, s_smoothDeltaTime = 1f / 60f;
        internal static int s_frameCount;
        internal static bool s_inFixedStep;
        static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f, s_maximumDeltaTime = 1f / 3f;

        public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float smoothDeltaTime => s_smoothDeltaTime;
        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
        public static double timeAsDouble => s_inFixedStep ? s_fixedTime : s_time;
        public static float unscaledTime => (float)s_unscaledTime;
        public static double realtimeSinceStartupAsDouble => s_realtime;
        public static int frameCount => s_frameCount;
        public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0f ? 0f : value; }
        public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value < 0.0001f ? 0.0001f : value; }
        public static float maximumDeltaTime { get => s_maximumDeltaTime; set => s_maximumDeltaTime = value; }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = s_realtime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f; s_smoothDeltaTime = 1f / 60f;
            s_frameCount = 0; s_inFixedStep = false;
            s_timeScale = 1f; s_fixedDeltaTime = 0.02f; s_maximumDeltaTime = 1f / 3f;
        }
    }
}
