/*
 * Extension methods that switch a particle system's emission on or off and read or write its rate
 * through the rate curve's constant maximum.
 */
using UnityEngine;

public static class ParticleSystemExtensions
{
    public static void SetEmissionEnabled (this ParticleSystem particleSystem, bool enabled)
    {
        var emission = particleSystem.emission;
        emission.enabled = enabled;
    }

    public static float GetEmissionRate (this ParticleSystem particleSystem)
    {
        return particleSystem.emission.rate.constantMax;
    }

    public static void SetEmissionRate (this ParticleSystem particleSystem, float emissionRate)
    {
        var emission = particleSystem.emission;
        // MinMaxCurve is a struct, so the edited copy has to be assigned back to emission.rate.
        ParticleSystem.MinMaxCurve curve = emission.rate;
        curve.constantMax = emissionRate;
        emission.rate = curve;
    }
}
