/*
 * Drives a unit's VFX lights from simulation time: faction colours, night and scan lights gated by
 * visibility, a short reaction flash, and per-socket weapon flashes. The On* entry points record
 * timestamps or flags, and OnTimeChange later turns those timestamps into light intensities and
 * glow scales. SetVisible, OnLightActive and OnScanLight share the last-seen flags, so a hidden
 * unit keeps its requested night and scan state and restores it when shown again. Weapon lights
 * are found by socket through a lookup that Initialize builds once and that OnEnable and the ping
 * and weapon entry points build on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One weapon flash light bound to a socket; OnWeaponLight writes its timing fields and
/// OnTimeChange reads them each tick.
/// </summary>
[Serializable]
public class UnitVFXLight
{
    public string socket;
    public Light light;

    /// <summary>
    /// Simulation time the current flash began; durationStable is counted from here, so it includes
    /// the buildup.
    /// </summary>
    public float timeStart;
    public float durationStable;
    public float durationBuildup;
    public float durationFade;
    public float intensityTarget;
    public Color colorTarget;
}

public class UnitLightManager : MonoBehaviour
{
    public GameObject headHolder;

    public GameObject nightHolder;
    public Light nightSpot;
    public UL_FastLight nightAmbient;
    public MeshRenderer nightGlow;
    public Material nightGlowMaterialFriendly;
    public Material nightGlowMaterialEnemy;
    public Color nightAmbientColorFriendly;
    public Color nightAmbientColorEnemy;

    public GameObject reactionHolder;
    public UL_FastLight reactionAmbient;
    public MeshRenderer reactionGlow;
    public Material reactionGlowMaterialFriendly;
    public Material reactionGlowMaterialEnemy;
    public Color reactionAmbientColorFriendly;
    public Color reactionAmbientColorEnemy;
    /// <summary>
    /// Reaction glow shapes over progress 0..1: X scales glow width, Y scales glow height and
    /// ambient intensity; the defaults rise to 1 at 0.5 and fall back to 0.
    /// </summary>
    public AnimationCurve reactionIntensityCurveX = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
    public AnimationCurve reactionIntensityCurveY = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
    public Vector2 reactionGlowSize = new Vector2(5f, 1.5f);
    public float reactionDuration = 0.1f;
    public float reactionAmbientIntensity = 3f;

    public List<UnitVFXLight> weaponLights;
    /// <summary>
    /// Holds the same UnitVFXLight instances as weaponLights, so timing written through it is what
    /// OnTimeChange reads.
    /// </summary>
    private Dictionary<string, UnitVFXLight> weaponLightsLookup;

    public GameObject holderTargetLight;
    public GameObject holderScanLight;

    private bool initialized;
    private float reactionProgress;

    /// <summary>
    /// Starts negative so OnTimeChange, which needs a value above zero, plays no reaction until a
    /// ping arrives.
    /// </summary>
    private float reactionTimeLast = -100f;
    private bool nightLightActiveLast;
    private bool scanLightEnabledLast;
    /// <summary>
    /// Starts false, so night and scan holders stay off until SetVisible(true) is called.
    /// </summary>
    private bool visibleLast;

    void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
        }
    }

    public void Initialize()
    {
        if (initialized)
        {
            return;
        }

        weaponLightsLookup = new Dictionary<string, UnitVFXLight>();

        if (weaponLights != null)
        {
            foreach(UnitVFXLight weaponLight in weaponLights)
            {
                // When two entries share a socket only the first is reachable by OnWeaponLight;
                // the others are still ticked by OnTimeChange with their own timing.
                if (weaponLightsLookup.ContainsKey(weaponLight.socket))
                {
                    continue;
                }

                weaponLightsLookup.Add(weaponLight.socket, weaponLight);
            }
        }

        initialized = true;
    }

    /// <summary>
    /// Each part is optional and skipped when unassigned.
    /// </summary>
    public void OnFaction(bool friendly)
    {
        if (nightSpot != null)
        {
            nightSpot.color = friendly ? nightAmbientColorFriendly : nightAmbientColorEnemy;
        }

        if (nightAmbient != null)
        {
            nightAmbient.color = friendly ? nightAmbientColorFriendly : nightAmbientColorEnemy;
            // The night ambient is also moved to local height 6 with range 20, whatever the
            // faction.
            Vector3 position = nightAmbient.transform.localPosition;
            nightAmbient.transform.localPosition = new Vector3(position.x, 6f, position.z);
            nightAmbient.range = 20f;
        }

        if (nightGlow != null)
        {
            nightGlow.sharedMaterial = friendly ? nightGlowMaterialFriendly : nightGlowMaterialEnemy;
        }

        if (reactionAmbient != null)
        {
            reactionAmbient.color = friendly ? reactionAmbientColorFriendly : reactionAmbientColorEnemy;
        }

        if (reactionGlow != null)
        {
            reactionGlow.sharedMaterial = friendly ? reactionGlowMaterialFriendly : reactionGlowMaterialEnemy;
        }
    }

    public void OnLightActive(bool nightLightActive)
    {
        // Stored even while hidden so SetVisible can restore the night light later.
        nightLightActiveLast = nightLightActive;

        if (nightHolder != null)
        {
            nightHolder.SetActive(visibleLast && nightLightActive);
        }
    }

    public void OnTimeChange(float timeCurrent)
    {
        // For a ping at 10.0 with reactionDuration 0.1, time 10.05 gives progress 0.5, which with
        // the default curves means full ambient intensity and glow size (5, 1.5).
        if (reactionTimeLast > 0f && reactionDuration > 0f && reactionHolder != null)
        {
            float reactionProgress = (timeCurrent - reactionTimeLast) / reactionDuration;
            OnReactionAnimation(reactionProgress);
        }

        if (weaponLights != null)
        {
            foreach (UnitVFXLight vfxLight in weaponLights)
            {
                Light light = vfxLight.light;

                if (light == null)
                {
                    continue;
                }

                float timeElapsed = timeCurrent - vfxLight.timeStart;
                float intensity = 0f;

                // With intensityTarget 2, buildup 0.1, stable 0.5 and fade 0.2: elapsed 0.05 gives
                // 1, 0.3 gives 2, 0.6 is 0.1 into the fade giving 1, and from 0.7 on it is 0.
                if (timeElapsed > 0f)
                {
                    if (timeElapsed < vfxLight.durationStable)
                    {
                        intensity = vfxLight.intensityTarget * Mathf.Clamp01(timeElapsed / vfxLight.durationBuildup);
                    }
                    else
                    {
                        timeElapsed -= vfxLight.durationStable;
                        intensity = vfxLight.intensityTarget * (1f - Mathf.Clamp01(timeElapsed / vfxLight.durationFade));
                    }
                }

                // Near-zero flashes switch the light off instead of leaving it at a tiny
                // intensity; intensity is only written while enabled.
                bool lightEnabledNew = intensity > 0.05f;

                if (lightEnabledNew != light.enabled)
                {
                    light.enabled = lightEnabledNew;
                }

                if (lightEnabledNew)
                {
                    light.intensity = intensity;
                }
            }
        }
    }

    public void OnReactionAnimation(float value)
    {
        // Progress outside the open range (0, 1) hides the reaction holder, so the flash ends by
        // itself once a tick passes reactionDuration.
        bool reactionJustActive = value > 0f && value < 1f;

        if (reactionJustActive != reactionHolder.activeSelf)
        {
            reactionHolder.SetActive(reactionJustActive);
        }

        if (reactionJustActive)
        {
            reactionProgress = value;
            float valueX = reactionIntensityCurveX.Evaluate(value);
            float valueY = reactionIntensityCurveY.Evaluate(value);
            reactionAmbient.intensity = reactionAmbientIntensity * valueY;
            reactionGlow.transform.localScale = new Vector3(reactionGlowSize.x * valueX, reactionGlowSize.y * valueY, 1f);
        }
    }

    public void OnTargetLight(bool targetLightEnabled)
    {
        if (holderTargetLight != null)
        {
            holderTargetLight.SetActive(targetLightEnabled);
        }
    }

    public void OnScanLight(bool scanLightEnabled, Vector3 direction = default(Vector3))
    {
        if (holderScanLight != null)
        {
            // The flag is recorded only when a scan holder exists.
            scanLightEnabledLast = scanLightEnabled;

            bool active = visibleLast && scanLightEnabled;

            if (holderScanLight.activeSelf != active)
            {
                holderScanLight.SetActive(active);
            }

            if (scanLightEnabled)
            {
                // A zero direction, the default, keeps the scan light's current orientation.
                if (direction != default(Vector3))
                {
                    holderScanLight.transform.forward = direction;
                }
            }
        }
    }

    /// <summary>
    /// Weapon light objects follow visibility directly, while scan and night holders combine it
    /// with their stored flags.
    /// </summary>
    public void SetVisible(bool visible)
    {
        visibleLast = visible;

        foreach (UnitVFXLight vfxLight in weaponLights)
        {
            if (vfxLight.light != null)
            {
                vfxLight.light.gameObject.SetActive(visible);
            }
        }

        if (headHolder != null)
        {
            headHolder.SetActive(visible);
        }

        if (holderScanLight != null)
        {
            holderScanLight.SetActive(visible && scanLightEnabledLast);
        }

        if (nightHolder != null)
        {
            nightHolder.SetActive(visible && nightLightActiveLast);
        }
    }

    public void OnReactionPing()
    {
        // Stamps the ping with the current simulation time from CombatUtilities.
        float time = PhantomBrigade.CombatUtilities.GetSimulationTime();
        OnReactionPing(time);
    }

    public void OnReactionPing(float time)
    {
        if (!initialized)
        {
            Initialize();
        }

        // Only the start time is recorded; OnTimeChange does the animation.
        reactionTimeLast = time;
    }

    public void OnWeaponLight(Transform firingTransform, string socket, Color color, float intensity, float durationBuildup, float durationStable, float durationFade, float positionOffset)
    {
        float time = PhantomBrigade.CombatUtilities.GetSimulationTime();
        OnWeaponLight(time, firingTransform, socket, color, intensity, durationBuildup, durationStable, durationFade, positionOffset);
    }

    public void OnWeaponLight(float time, Transform firingTransform, string socket, Color color, float intensity, float durationBuildup, float durationStable, float durationFade, float positionOffset)
    {
        if (!initialized)
        {
            Initialize();
        }

        // A missing firing transform or an empty or unknown socket leaves every light untouched.
        if (firingTransform == null || weaponLightsLookup == null || string.IsNullOrEmpty(socket) || !weaponLightsLookup.ContainsKey(socket))
        {
            return;
        }

        UnitVFXLight weaponLight = weaponLightsLookup[socket];
        weaponLight.timeStart = time;
        // These minimums keep OnTimeChange's divisions away from zero and make every flash span at
        // least 0.1 seconds of stable plus fade time.
        weaponLight.durationStable = Mathf.Max(0.05f, durationStable);
        weaponLight.durationBuildup = Mathf.Max(0.02f, durationBuildup);
        weaponLight.durationFade = Mathf.Max(0.05f, durationFade);
        weaponLight.intensityTarget = intensity;

        Light light = weaponLight.light;
        // Places the light at local point (0, 0, positionOffset) of the firing transform,
        // converted to world space.
        light.transform.position = firingTransform.TransformPoint(new Vector3(0f, 0f, positionOffset));
        light.color = color;
    }
}
