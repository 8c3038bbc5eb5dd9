using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts and stops particle systems only when their state has to change, so calling every
/// frame does not restart an effect that is already playing.
/// </summary>
public static class UtilityParticles
{
    /// <summary>
    /// Plays or stops the system. Stopping lets live particles finish unless clear is set,
    /// which removes them at once.
    /// </summary>
    public static void SetSystemPlaying(ParticleSystem system, bool playing, bool withChildren = true, bool clear = false)
    {
        if (system == null)
            return;

        if (playing)
        {
            if (!system.isPlaying)
                system.Play(withChildren);
        }
        else
        {
            if (system.isPlaying)
                system.Stop(withChildren);
            if (clear)
                system.Clear(withChildren);
        }
    }

    public static void SetSystemsPlaying(IEnumerable<ParticleSystem> systems, bool playing, bool withChildren = true, bool clear = false)
    {
        if (systems == null)
            return;
        foreach (var system in systems)
            SetSystemPlaying(system, playing, withChildren, clear);
    }
}
