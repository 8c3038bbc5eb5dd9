// Stand-in for the engine's Time: the clocks, advanced one frame at a time by the stand-in's player loop.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static bool s_InFixedStep;
        internal static int s_FixedStepCount;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;
        static float s_DeltaTime, s_UnscaledDeltaTime, s_SmoothDeltaTime;
        static double s_Time, s_UnscaledTime, s_FixedTime;

        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float smoothDeltaTime => s_SmoothDeltaTime;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int captureFramerate { get; set; }
        public static float captureDeltaTime
        {
            get => captureFramerate > 0 ? 1f / captureFramerate : 0f;
            // Rounded to a whole frame rate in this stub, unlike Unity, which keeps the exact
            // step. Setting 0.3 gives a captureFramerate of 3, so frames step by about 0.333 s.
            set => captureFramerate = value > 0f ? Mathf.RoundToInt(1f / value) : 0;
        }
        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }
        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value;
        }

        // Starts a frame that lasted realSeconds of real time.
        internal static void BeginFrame(float realSeconds)
        {
            if (captureFramerate > 0) realSeconds = 1f / captureFramerate;
            frameCount++;
            s_UnscaledDeltaTime = realSeconds;
            s_UnscaledTime += realSeconds;
            s_DeltaTime = System.Math.Min(realSeconds, maximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = frameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        // Takes the next fixed step if simulation time has reached it.
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 0.000001) return false;
            s_FixedTime += s_FixedDeltaTime;
            s_FixedStepCount++;
            return true;
        }
    }
}
