using UnityEngine;

/// <summary>
/// Reveals a projectile's body as it travels: the mask opens over the first revealDistance
/// metres of flight.
/// </summary>
public class ProjectileVisualsController : MonoBehaviour
{
    public float revealDistance = 10f;

    [System.NonSerialized] public float maskReveal;

    public void UpdateMaskReveal(float travelDistance)
    {
        maskReveal = revealDistance > 0f ? Mathf.Clamp01(travelDistance / revealDistance) : 1f;
    }
}
