using UnityEngine;

/// <summary>
/// Real-time clock for UI and effects that keep running while game time is paused or slowed.
/// </summary>
public static class TimeCustom
{
    /// <summary>
    /// Real seconds since the previous frame, ignoring the time scale.
    /// </summary>
    public static float unscaledDeltaTime => Time.unscaledDeltaTime;

    /// <summary>
    /// Real seconds since start, ignoring the time scale.
    /// </summary>
    public static float unscaledTime => Time.unscaledTime;
}
