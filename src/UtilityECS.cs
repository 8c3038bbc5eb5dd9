using Unity.Entities;
using UnityEngine;

/// <summary>
/// Access to the entity world used by the area tools.
/// </summary>
public static class UtilityECS
{
    /// <summary>
    /// The frame of the last update request; the world's systems run on the next frame of the
    /// player loop after it.
    /// </summary>
    public static int updateRequestFrame { get; private set; } = -1;

    /// <summary>
    /// The default world, created on first use.
    /// </summary>
    public static World GetOrCreateWorld()
    {
        return World.DefaultGameObjectInjectionWorld;
    }

    public static void ScheduleUpdate()
    {
        updateRequestFrame = Time.frameCount;
    }

    public static bool IsApplicationNotPlaying()
    {
        return !Application.isPlaying;
    }
}
