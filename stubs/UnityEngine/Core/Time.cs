// Stand-in for UnityEngine.Time: one frame is 1/60 s of game time, scaled by timeScale; fixed steps of 0.02 s.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        static float s_TimeScale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => s_TimeScale > 0f ? fixedDeltaTime / s_TimeScale : fixedDeltaTime;
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep { get; internal set; }

        public static float timeScale
        {
            get => s_TimeScale;
            // A negative value is quietly stored as 0 in this stub, while Unity reports a time
            // scale below 0 as out of range.
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = fixedUnscaledTime = 0f;
            fixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            frameCount = 0;
            inFixedTimeStep = false;
        }
    }
}
