/*
 * Scales a particle system's emission rate by the weather manager's precipitation intensity.
 * updateOn chooses whether this is applied once at Start, on every enable, or every frame.
 */
using UnityEngine;

public class FXParticleRainIntensity : MonoBehaviour
{
    public enum UpdateOn
    {
        Start, OnEnable, Update
    }

    public UpdateOn updateOn;
    public ParticleSystem ps;

    float originalMultiplier;

    void Awake()
    {
        var emissionModule = ps.emission;
        // The unscaled multiplier is captured in Awake so each application scales from the base
        // instead of compounding: a base of 10 at intensity 0.5 gives 5 every time.
        originalMultiplier = emissionModule.rateOverTimeMultiplier;
    }
    void Start()
    {
        if (updateOn == UpdateOn.Start)
        {
            var emissionModule = ps.emission;
            emissionModule.rateOverTimeMultiplier = originalMultiplier * WeatherManager.instance.GetPrecipitationIntensity();
        }
    }
    void OnEnable()
    {
        if (updateOn == UpdateOn.OnEnable)
        {
            var emissionModule = ps.emission;
            // The scale is applied here each time the object is enabled.
            emissionModule.rateOverTimeMultiplier = originalMultiplier * WeatherManager.instance.GetPrecipitationIntensity();
        }
    }
    void Update()
    {
        if (updateOn == UpdateOn.Update)
        {
            var emissionModule = ps.emission;
            emissionModule.rateOverTimeMultiplier = originalMultiplier * WeatherManager.instance.GetPrecipitationIntensity();
        }
    }
}
