// Stand-in for UnityEngine.Time (Unity engine), written from the game's calls.
using System.Diagnostics;

namespace UnityEngine
{
    // Driven by StandInPlayer.Frame with real elapsed time.
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double clockStart;
        private static float s_TimeScale = 1f;
        private static float s_Time;
        private static float s_DeltaTime;
        private static float s_UnscaledTime;
        private static float s_UnscaledDeltaTime;
        private static int s_FrameCount;

        public static float time => s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static int frameCount => s_FrameCount;
        public static float realtimeSinceStartup => (float)(clock.Elapsed.TotalSeconds - clockStart);
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || float.IsNaN(value))
                {
                    Debug.LogError("Time.timeScale is out of range. The value cannot be less than 0.0f.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        internal static double Now => clock.Elapsed.TotalSeconds;

        internal static void Advance(float unscaledDelta)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void ResetAll()
        {
            // Restarts realtimeSinceStartup at zero, whereas in Unity it keeps counting from
            // launch and is never reset.
            clockStart = clock.Elapsed.TotalSeconds;
            s_TimeScale = 1f;
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_UnscaledTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }
}
