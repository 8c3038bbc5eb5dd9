/*
 * Extension methods that move a value toward a target by a fraction of the remaining gap on each
 * call, with the fraction scaled by frame time, which gives an ease-out. Every overload follows
 * the same steps. It picks unscaled or scaled frame time and floors it at 0.01. It returns the
 * target when easingTime is about zero or the value is within snapThreshold. Otherwise it steps by
 * the remaining distance divided by easingTime over frame time, a divisor that is never less than
 * 2. The Transform overload applies the Vector3 version to the local or world position.
 */
using UnityEngine;

public static class UtilityEasing
{
    public static Vector4 SmoothOverTime(this Vector4 current, Vector4 target, float easingTime = 0.1f, float snapThreshold = 1.0f, bool unscaled = true)
    {
        float deltaTime = ( unscaled == true ) ? TimeCustom.unscaledDeltaTime : Time.deltaTime;
        // The floor caps the divisor, so with easingTime 0.1 even a zero frame time moves at least
        // a tenth of the way.
        if ( deltaTime <= 0.01f ) { deltaTime = 0.01f; }

        // For vectors, the threshold is compared with the squared distance, so a threshold of 4
        // means a distance under 2.
        if ( UtilityMath.RoughlyEqual(easingTime, 0.0f) == true || ( current - target ).sqrMagnitude < snapThreshold )
        {
            return target;
        }

        // Example: easingTime 0.1 and frame time 0.02 give 5, moving 20% of the gap. A frame time
        // of 0.1 gives 1, which is raised to 2, so one step never covers more than half the gap.
        float fps = Mathf.Max(( easingTime / deltaTime ), 2.0f);

        return current + ( target - current ) / fps;
    }
    public static Vector3 SmoothOverTime(this Vector3 current, Vector3 target, float easingTime = 0.1f, float snapThreshold = 1.0f, bool unscaled = true)
    {
        float deltaTime = ( unscaled == true ) ? TimeCustom.unscaledDeltaTime : Time.deltaTime;
        if ( deltaTime <= 0.01f ) { deltaTime = 0.01f; }

        if ( UtilityMath.RoughlyEqual(easingTime, 0.0f) == true || ( current - target ).sqrMagnitude < snapThreshold )
        {
            return target;
        }

        float fps = Mathf.Max(( easingTime / deltaTime ), 2.0f);

        return current + ( target - current ) / fps;
    }
    public static Vector2 SmoothOverTime(this Vector2 current, Vector2 target, float easingTime = 0.1f, float snapThreshold = 1.0f, bool unscaled = true)
    {
        float deltaTime = ( unscaled == true ) ? TimeCustom.unscaledDeltaTime : Time.deltaTime;
        if ( deltaTime <= 0.01f ) { deltaTime = 0.01f; }

        if ( UtilityMath.RoughlyEqual(easingTime, 0.0f) == true || ( current - target ).sqrMagnitude < snapThreshold )
        {
            return target;
        }

        float fps = Mathf.Max(( easingTime / deltaTime ), 2.0f);

        return current + ( target - current ) / fps;
    }

    public static float SmoothOverTime(this float current, float target, float easingTime = 0.1f, float snapThreshold = 1.0f, bool unscaled = true)
    {
        float deltaTime = ( unscaled == true ) ? TimeCustom.unscaledDeltaTime : Time.deltaTime;
        if ( deltaTime <= 0.01f ) { deltaTime = 0.01f; }

        // Floats compare the plain absolute difference with the threshold.
        if ( UtilityMath.RoughlyEqual(easingTime, 0.0f) == true || Mathf.Abs(current - target) < snapThreshold )
        {
            return target;
        }

        float fps = Mathf.Max(( easingTime / deltaTime ), 2.0f);

        return current + ( target - current ) / fps;
    }
    public static void SmoothOverTime(this Transform t, Vector3 target, float easingTime = 0.1f, float snapThreshold = 1.0f, bool unscaled = true, bool local = true)
    {
        if ( local == true )
        {
            Vector3 current = t.localPosition;
            // Equal positions return before anything is written to the transform.
            if ( current == target ) { return; }

            Vector3 output = SmoothOverTime(current, target, easingTime, snapThreshold, unscaled);
            t.localPosition = output;
        }
        else
        {
            Vector3 current = t.position;
            if ( current == target ) { return; }

            Vector3 output = SmoothOverTime(current, target, easingTime, snapThreshold, unscaled);
            t.position = output;
        }
    }
}
