using UnityEngine;

/// <summary>
/// Drives an effect along a single progress value from 0 to 1, such as a projectile fading in,
/// falling off with range or dissolving.
/// </summary>
public class FXTween : MonoBehaviour
{
    [System.NonSerialized] public float progress;

    /// <summary>
    /// Moves the effect to the given progress. Without force, a value equal to the current one
    /// is skipped.
    /// </summary>
    public void Animate(float value, bool force)
    {
        value = Mathf.Clamp01(value);
        if (!force && Mathf.Approximately(value, progress))
            return;
        progress = value;
    }
}
