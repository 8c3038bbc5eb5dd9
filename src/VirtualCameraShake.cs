/*
 * Applies shake by setting a Cinemachine virtual camera's Perlin noise gains. In play mode it then
 * eases those gains back toward the values captured at first use on every frame.
 */
using UnityEngine;
using Cinemachine;
/**
 * A behaviour that can be attached to a CinemachineVirtualCamera to have its noise components automatically added and removed as if they were automatically calculated.
 */
public class VirtualCameraShake : MonoBehaviour
{
    public CinemachineVirtualCamera vcam;
    private CinemachineBasicMultiChannelPerlin noiseModule;
    public float amplitude;
    public float frequency;
    public float decayRate;
    private float originalAmplitude;
    private float originalFrequency;
    private bool initialized;

    /// <summary>
    /// Runs once. It falls back to a virtual camera on the same object and records the starting
    /// gains. When no Perlin module exists, Update and Shake then do nothing.
    /// </summary>
    private void CheckInitialization()
    {
        if (initialized)
        {
            return;
        }
        // Set before the lookup, so a missing noise module is not searched for again.
        initialized = true;
        if (vcam == null)
        {
            vcam = GetComponent<CinemachineVirtualCamera>();
        }
        noiseModule = vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        if (noiseModule != null)
        {
            originalAmplitude = noiseModule.m_AmplitudeGain;
            originalFrequency = noiseModule.m_FrequencyGain;
        }
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        CheckInitialization();
        if (noiseModule != null)
        {
            // Only gains above the original plus 0.01 decay, each frame moving decayRate of the
            // remaining gap. With decayRate 0.1, amplitude 5 over an original 1 becomes 4.6.
            if (noiseModule.m_FrequencyGain > (originalFrequency + 0.01f))
            {
                noiseModule.m_FrequencyGain = Mathf.Lerp(noiseModule.m_FrequencyGain, originalFrequency, decayRate);
            }
            if (noiseModule.m_AmplitudeGain > (originalAmplitude + 0.01f))
            {
                noiseModule.m_AmplitudeGain = Mathf.Lerp(noiseModule.m_AmplitudeGain, originalAmplitude, decayRate);
            }
        }
    }

    public void Shake()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        CheckInitialization();
        if (noiseModule == null)
        {
            return;
        }
        // Replaces the current gains instead of adding to them, so repeated calls restart from the
        // same strength.
        noiseModule.m_AmplitudeGain = amplitude;
        noiseModule.m_FrequencyGain = frequency;
    }
}
