/*
 * Runs four independent countdowns on SwitchedTime.deltaTime. When one expires, it is reset to a
 * random duration inside its limits and its switch method is called. SwitchGlitch re-rolls the
 * glitch intensity and three analog interference values, each inside its own range.
 */
using UnityEngine;
using Kino;

public class RandomInterferenceAdjustment : MonoBehaviour
{
    public Vector2 postprocessScionAberrationLimits = new Vector2 (0, 20);
    public Vector2 postprocessScionGrainLimits = new Vector2 (0, 0.4f);
    public Vector2 postprocessScionBlendLimits = new Vector2 (0, 1);

    public Vector2 postprocessGlitchIntensityLimits = new Vector2 (0.0f, 1.0f);

    public Vector2 postprocessInterferenceIntensityLimitsScanline = new Vector2 (0.0f, 0.5f);
    public Vector2 postprocessInterferenceIntensityLimitsShaking = new Vector2 (0.0f, 0.25f);
    public Vector2 postprocessInterferenceIntensityLimitsColor = new Vector2 (0.0f, 0.5f);

    public Vector2 countdownLimitsToSwitchAberration = new Vector2 (0.5f, 2.0f);
    public Vector2 countdownLimitsToSwitchGrain = new Vector2 (0.5f, 2.0f);
    public Vector2 countdownLimitsToSwitchBlend = new Vector2 (0.5f, 2.0f);
    public Vector2 countdownLimitsToSwitchGlitch = new Vector2 (0.5f, 2.0f);

    public GlitchEffect postprocessGlitch;
    public AnalogGlitch postprocessInterference;

    /// <summary>
    /// Because every countdown starts at 0, the first Update fires all four switches at once.
    /// </summary>
    private float countdownToSwitchAberration = 0.0f;
    private float countdownToSwitchGrain = 0.0f;
    private float countdownToSwitchBlend = 0.0f;
    private float countdownToSwitchGlitch = 0.0f;

    public void Update()
    {
        UpdateCountdown(ref countdownToSwitchAberration, countdownLimitsToSwitchAberration, SwitchAberration);
        UpdateCountdown(ref countdownToSwitchGrain, countdownLimitsToSwitchGrain, SwitchGrain);
        UpdateCountdown(ref countdownToSwitchBlend, countdownLimitsToSwitchBlend, SwitchBlend);
        UpdateCountdown(ref countdownToSwitchGlitch, countdownLimitsToSwitchGlitch, SwitchGlitch);
    }

    /// <summary>
    /// Any overshoot below zero is dropped rather than carried over. With limits (0.5, 2) the next
    /// switch comes between 0.5 and 2 seconds later.
    /// </summary>
    public void UpdateCountdown(ref float countdown, Vector2 limits, System.Action onFinish)
    {
        countdown -= SwitchedTime.deltaTime;
        if (countdown <= 0.0f)
        {
            countdown = Random.Range(limits.x, limits.y);
            // The null check lets a caller pass no callback and still get the countdown reset.
            onFinish?.Invoke();
        }
    }

    public void SwitchAberration()
    {
    }

    public void SwitchGrain()
    {
    }

    public void SwitchBlend()
    {
    }

    public void SwitchGlitch()
    {
        // Each effect is optional; one that is not assigned is skipped without error.
        if (postprocessGlitch != null)
        {
            postprocessGlitch.intensity = Random.Range(postprocessGlitchIntensityLimits.x, postprocessGlitchIntensityLimits.y);
        }

        if (postprocessInterference != null)
        {
            postprocessInterference.scanLineJitter = Random.Range(postprocessInterferenceIntensityLimitsScanline.x, postprocessInterferenceIntensityLimitsScanline.y);
            postprocessInterference.horizontalShake = Random.Range(postprocessInterferenceIntensityLimitsShaking.x, postprocessInterferenceIntensityLimitsShaking.y);
            postprocessInterference.colorDrift = Random.Range(postprocessInterferenceIntensityLimitsColor.x, postprocessInterferenceIntensityLimitsColor.y);
        }
    }
}
