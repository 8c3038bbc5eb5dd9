using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small numeric helpers shared by the game's systems and views.
/// </summary>
public static class UtilityMath
{
    public const float roughThreshold = 0.0001f;

    public static bool RoughlyEqual(this float a, float b, float threshold = roughThreshold)
    {
        return Mathf.Abs(a - b) <= threshold;
    }

    /// <summary>
    /// False for a null collection or an index outside it.
    /// </summary>
    public static bool IsValidIndex(this int index, ICollection collection)
    {
        return collection != null && index >= 0 && index < collection.Count;
    }

    public static bool IsValidIndex<T>(int index, List<T> list)
    {
        return list != null && index >= 0 && index < list.Count;
    }

    /// <summary>
    /// Where value falls between min (0) and max (1), unclamped: 1.5 lies halfway past max. An
    /// empty range gives 0.
    /// </summary>
    public static float RemapTo01(float value, float min, float max)
    {
        if (Mathf.Approximately(min, max))
            return 0f;
        return (value - min) / (max - min);
    }

    /// <summary>
    /// True when time lies within the span that starts at start and lasts duration, ends included.
    /// </summary>
    public static bool ContainsTime(this float time, float start, float duration)
    {
        return time >= start && time <= start + duration;
    }

    /// <summary>
    /// Maps value linearly from [fromMin, fromMax] to [toMin, toMax]; values outside the input
    /// range are not clamped. An empty input range gives toMin.
    /// </summary>
    public static float RemapToRange(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        if (Mathf.Approximately(fromMin, fromMax))
            return toMin;
        return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
    }

    /// <summary>
    /// Steps index by one, forward or back, wrapping within [min, max].
    /// </summary>
    public static int OffsetAndWrap(int index, bool forward, int min, int max)
    {
        index += forward ? 1 : -1;
        if (index > max)
            return min;
        if (index < min)
            return max;
        return index;
    }

    public static int OffsetAndWrap(int index, bool forward, int max)
    {
        return OffsetAndWrap(index, forward, 0, max);
    }

    /// <summary>
    /// Steps an index into the collection by one, wrapping at both ends.
    /// </summary>
    public static int OffsetAndWrap(int index, bool forward, ICollection collection)
    {
        return OffsetAndWrap(index, forward, 0, collection != null ? collection.Count - 1 : 0);
    }

    /// <summary>
    /// Rounds value to the nearest multiple of step; a step of zero or less leaves it as it is.
    /// </summary>
    public static float SnapTo(float value, float step)
    {
        if (step <= 0f)
            return value;
        return Mathf.Round(value / step) * step;
    }

    /// <summary>
    /// Cuts value down to the given number of decimal digits, without rounding.
    /// </summary>
    public static float Truncate(float value, int digits)
    {
        float factor = Mathf.Pow(10f, digits);
        return (int)(value * factor) / factor;
    }

    /// <summary>
    /// Wraps an angle in degrees into (-180, 180].
    /// </summary>
    public static float WrapAngle(float angle)
    {
        angle %= 360f;
        if (angle > 180f)
            return angle - 360f;
        if (angle <= -180f)
            return angle + 360f;
        return angle;
    }

    /// <summary>
    /// Goes from 0 to 1 and back over every 2 units of t.
    /// </summary>
    public static float PingPong(float t)
    {
        return Mathf.PingPong(t, 1f);
    }

    public static float EaseInSine(float t, float start = 0f, float end = 1f)
    {
        return Mathf.LerpUnclamped(start, end, 1f - Mathf.Cos(t * Mathf.PI * 0.5f));
    }

    public static float EaseOutSine(float t, float start = 0f, float end = 1f)
    {
        return Mathf.LerpUnclamped(start, end, Mathf.Sin(t * Mathf.PI * 0.5f));
    }

    public static float EaseInOutSine(float t, float start = 0f, float end = 1f)
    {
        return Mathf.LerpUnclamped(start, end, -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f);
    }

    /// <summary>
    /// Distance covered after time by a body starting at velocity and slowed by exponential damping.
    /// </summary>
    public static float GetDampedTravelDistance(float velocity, float damping, float time)
    {
        if (damping <= 0f)
            return velocity * time;
        return velocity * (1f - Mathf.Exp(-damping * time)) / damping;
    }

    /// <summary>
    /// Perlin noise summed over several octaves: each octave scales frequency by frequencyStep and
    /// amplitude by persistence. The sum is normalized back to [0, 1].
    /// </summary>
    public static float OctavePerlin(float x, float y, int octaves, float persistence, float frequencyStep)
    {
        float total = 0f;
        float frequency = 1f;
        float amplitude = 1f;
        float amplitudeSum = 0f;
        for (int i = 0; i < octaves; i++)
        {
            total += Mathf.PerlinNoise(x * frequency, y * frequency) * amplitude;
            amplitudeSum += amplitude;
            amplitude *= persistence;
            frequency *= frequencyStep;
        }
        return amplitudeSum > 0f ? total / amplitudeSum : 0f;
    }
}
