using UnityEngine;

/// <summary>
/// Keeps the visual state of a projectile effect: how far along its range falloff it is, how far
/// its destruction has gone, its engine thrust and whether it is primed. Each value is clamped to
/// the range its effect reads.
/// </summary>
public class FXHelperProjectile : MonoBehaviour
{
    /// <summary>
    /// Set when the projectile is destroyed where it stands, so its fade follows time alone.
    /// </summary>
    public bool destructionInPlace;

    [System.NonSerialized] public float range = 1f;
    [System.NonSerialized] public float destruction;
    [System.NonSerialized] public float thrust;
    [System.NonSerialized] public bool primed;

    /// <summary>
    /// Range ratio from -1 to 1, as the damage falloff gives it.
    /// </summary>
    public void SetRange(float value)
    {
        range = Mathf.Clamp(value, -1f, 1f);
    }

    public void SetDestruction(float value)
    {
        destruction = Mathf.Clamp01(value);
    }

    public void SetThrust(float value)
    {
        thrust = Mathf.Clamp01(value);
    }

    public void OnPrimed(bool value)
    {
        primed = value;
    }

    /// <summary>
    /// Sets range, destruction and thrust to the same value.
    /// </summary>
    public void SetAll(float value)
    {
        SetRange(value);
        SetDestruction(value);
        SetThrust(value);
    }
}
