/*
 * Drives the attached light's intensity from a curve over a set length. The curve restarts each
 * time the component is enabled, and at the end it either repeats or stops.
 */
using UnityEngine;

public class LightAnimation : MonoBehaviour
{
    public AnimationCurve intensityCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
    public float intensityMultiplier = 1f;
    public float length = 1.0f;
    public bool loop = true;

    bool canUpdate = false;
    float startTime = 0;
    Light lightSource;

    void Awake()
    {
        lightSource = GetComponent<Light>();
        // The starting value uses the curve at zero without the multiplier.
        lightSource.intensity = intensityCurve.Evaluate(0.0f);
    }

    void OnEnable()
    {
        startTime = Time.time;
        canUpdate = true;
    }

    void Update()
    {
        var timePassed = Time.time - startTime;

        if (canUpdate)
        {
            float intensity = intensityCurve.Evaluate(timePassed / length) * intensityMultiplier;
            lightSource.intensity = intensity;
        }

        if (timePassed >= length)
        {
            if (!loop)
            {
                canUpdate = false;
            }
            else
            {
                // Restarting from the current time drops any overshoot past length, so each cycle
                // can run up to a frame long.
                startTime = Time.time;
            }
        }
    }
}
