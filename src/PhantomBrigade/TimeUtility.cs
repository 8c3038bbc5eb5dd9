/*
 * Time helpers for sync timestamps, action progress and range tests.
 */
using UnityEngine;

namespace PhantomBrigade
{
    public static class TimeUtility
    {
        public const long tickToSecondFactor = 10000000;

        public static long GetSyncTimestamp()
        {
            // Ticks are 100 ns each, so this yields whole UTC seconds since DateTime's zero point.
            return System.DateTime.UtcNow.Ticks / tickToSecondFactor;
        }

        /// <summary>
        /// Clamped to 0-1.
        /// </summary>
        public static float GetNormalizedTime(float currentTime, float duration, float startTime)
        {
            // Example: start 2, now 5 and duration 6 give 0.5; a duration of 0 gives 0.
            return Mathf.InverseLerp(0f, duration, TimeUtility.GetRelativeTime(currentTime, startTime));
        }

        /// <summary>
        /// Not clamped to action duration, but never negative.
        /// </summary>
        public static float GetRelativeTime(float currentTime, float startTime)
        {
            return Mathf.Max(0f, currentTime - startTime);
        }

        public static bool ContainsTime(this float currentTime, float startTime, float duration)
        {
            // Inclusive at both ends: start 4 with duration 2 contains both 4 and 6.
            return currentTime >= startTime && currentTime <= startTime + duration;
        }
    }
}
