/*
 * Keeps a static registry of components of this kind and fans quality settings out to each of
 * them. Awake registers the instance, then caches the camera's PostProcessLayer, the
 * PostProcessVolume on the first object tagged "PostProcessVolume", and that volume's profile. It
 * makes sure each post-process effect exists in the profile and gives it fixed starting values,
 * and it caches the AmplifyOcclusion, SuperBlur and NGSS frustum-shadow components on the same
 * object. Each static Apply method forwards to a private Local method on every registered
 * instance, and each Local method returns early when the object it needs is missing. OnDestroy
 * unregisters the instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class SettingsEnforcerCamera : MonoBehaviour
{
    /// <summary>
    /// Created by the first Awake. Until then it is null and every static Apply method does
    /// nothing.
    /// </summary>
    public static List<SettingsEnforcerCamera> instances;
    private Camera target;
    private PostProcessLayer layer;
    private PostProcessVolume volume;
    private PostProcessProfile profile;

    /// <summary>
    /// These point at effect settings inside the profile and are filled by Awake. They stay null
    /// when no volume or profile was found, which turns the matching Local methods into no-ops.
    /// </summary>
    private AmbientOcclusion settingsForAmbientOcclusion;
    private AutoExposure settingsForAutoExposure;
    private Bloom settingsForBloom;
    private ChromaticAberration settingsForChromaticAberration;
    private ColorGrading settingsForColorGrading;
    private Grain settingsForGrain;
    private MotionBlur settingsForMotionBlur;
    private ScreenSpaceReflections settingsForScreenSpaceReflections;
    private Vignette settingsForVignette;
    /// <summary>
    /// Looked up on this GameObject in Awake. Any of them may be null, and each Local method that
    /// uses one checks it first.
    /// </summary>
    private AmplifyOcclusionBase posteffectAO;
    private SuperBlur.SuperBlur posteffectBlur;
    private PI.NGSS.NGSS_FrustumShadows posteffectFrustumShadows;

    /// <summary>
    /// Calls the Local method on each registered instance in list order. The other static Apply
    /// methods follow the same pattern with their own arguments.
    /// </summary>
    public static void ApplyAntialiasingQuality(bool enabled, bool temporal)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyAntialiasingQualityLocal(enabled, temporal);
        }
    }

    public static void ApplyAOMainQuality(bool enabled)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyAOMainQualityLocal(enabled);
        }
    }

    /// <summary>
    /// The preset integer is passed through unchanged and is cast to
    /// AmplifyOcclusion.SampleCountLevel only inside the Local method.
    /// </summary>
    public static void ApplyAOSecondaryQuality(bool enabled, bool downsample, int sampleCountPreset)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyAOSecondaryQualityLocal(enabled, downsample, sampleCountPreset);
        }
    }

    public static void ApplySSRQuality(bool enabled)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplySSRQualityLocal(enabled);
        }
    }

    public static void ApplyMotionBlur(bool enabled, int samples)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyMotionBlurLocal(enabled, samples);
        }
    }

    /// <summary>
    /// The target light comes from TOD_Sky rather than from the instance, so every registered
    /// instance writes the same light with the same value.
    /// </summary>
    public static void ApplyShadows(bool enabled)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyShadowsLocal(enabled);
        }
    }

    /// <summary>
    /// RenderSettings is global, so with several instances the same start and end distances are
    /// written once per instance.
    /// </summary>
    public static void ApplyLinearFog(float start, float end)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyLinearFogLocal(start, end);
        }
    }

    public static void ApplyFog(float density)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyFogLocal(density);
        }
    }

    public static void ApplyPCSS(bool enabled)
    {
        if (instances == null)
            return;
        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].ApplyPCSSLocal(enabled);
        }
    }

    private void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
    }

    private void Awake()
    {
        // Registration happens before the camera check, so an object without a Camera still
        // receives the fog and TOD_Sky shadow calls even though its other fields stay null.
        if (instances == null)
            instances = new List<SettingsEnforcerCamera>();
        // Guarantees that each instance appears at most once in the list.
        if (!instances.Contains(this))
            instances.Add(this);

        target = this.gameObject.GetComponent<Camera>();
        if (target == null)
        {
            Debug.LogWarning("SettingsEnforcerCamera | Awake | No camera found!", this.gameObject);
            return;
        }

        layer = this.gameObject.GetComponent<PostProcessLayer>();
        if (layer == null)
        {
            Debug.LogWarning("SettingsEnforcerCamera | Awake | PostProcessLayer component not found", this.gameObject);
        }

        // volume is private and starts out null, so on the first Awake the lookup always runs. If
        // no object carries the tag, volume stays null and the whole profile setup below is
        // skipped with a warning.
        if (volume == null)
        {
            GameObject volumeObject = GameObject.FindWithTag("PostProcessVolume");
            if (volumeObject != null)
                volume = volumeObject.GetComponent<PostProcessVolume>();
        }

        if (volume != null)
        {
            this.profile = volume.profile;
            if (this.profile != null)
            {
                // The effect is added to the profile only when it is missing, so later Apply calls
                // always have settings to write to. Each Override call sets the value and switches
                // its override flag on.
                if (!this.profile.TryGetSettings(out settingsForAmbientOcclusion))
                {
                    settingsForAmbientOcclusion = ScriptableObject.CreateInstance<AmbientOcclusion>();
                    this.profile.AddSettings(settingsForAmbientOcclusion);
                }
                settingsForAmbientOcclusion.enabled.Override(true);
                settingsForAmbientOcclusion.mode.Override(AmbientOcclusionMode.MultiScaleVolumetricObscurance);
                settingsForAmbientOcclusion.thicknessModifier.Override(2f);
                settingsForAmbientOcclusion.color.Override(new Color32(48, 70, 86, 255));

                if (!this.profile.TryGetSettings(out settingsForAutoExposure))
                {
                    settingsForAutoExposure = ScriptableObject.CreateInstance<AutoExposure>();
                    this.profile.AddSettings(settingsForAutoExposure);
                }
                settingsForAutoExposure.enabled.Override(true);
                settingsForAutoExposure.minLuminance.Override(-1f); // min exposure
                settingsForAutoExposure.maxLuminance.Override(1); // max exposure

                if (!this.profile.TryGetSettings(out settingsForBloom))
                {
                    settingsForBloom = ScriptableObject.CreateInstance<Bloom>();
                    this.profile.AddSettings(settingsForBloom);
                }
                settingsForBloom.enabled.Override(true);
                settingsForBloom.intensity.Override(4);
                settingsForBloom.anamorphicRatio.Override(0);

                if (!this.profile.TryGetSettings(out settingsForChromaticAberration))
                {
                    settingsForChromaticAberration = ScriptableObject.CreateInstance<ChromaticAberration>();
                    this.profile.AddSettings(settingsForChromaticAberration);
                }
                settingsForChromaticAberration.enabled.Override(true);
                settingsForChromaticAberration.intensity.Override(0.25f);

                if (!this.profile.TryGetSettings(out settingsForColorGrading))
                {
                    settingsForColorGrading = ScriptableObject.CreateInstance<ColorGrading>();
                    this.profile.AddSettings(settingsForColorGrading);
                }
                settingsForColorGrading.enabled.Override(true);
                // Temperature, tint, exposure, saturation and contrast all start at 0.
                // ApplyGradingAdjustments later changes every one of them except tint.
                settingsForColorGrading.gradingMode.Override(GradingMode.HighDefinitionRange);
                settingsForColorGrading.tonemapper.Override(Tonemapper.ACES);
                settingsForColorGrading.temperature.Override(0);
                settingsForColorGrading.tint.Override(0);
                settingsForColorGrading.postExposure.Override(0);
                settingsForColorGrading.saturation.Override(0);
                settingsForColorGrading.contrast.Override(0);

                if (!this.profile.TryGetSettings(out settingsForMotionBlur))
                {
                    settingsForMotionBlur = ScriptableObject.CreateInstance<MotionBlur>();
                    this.profile.AddSettings(settingsForMotionBlur);
                }
                // The shutter angle stays fixed at 270. ApplyMotionBlur can later replace the
                // sample count of 10 and the enabled flag.
                settingsForMotionBlur.enabled.Override(true);
                settingsForMotionBlur.shutterAngle.Override(270);
                settingsForMotionBlur.sampleCount.Override(10);

                if (!this.profile.TryGetSettings(out settingsForScreenSpaceReflections))
                {
                    settingsForScreenSpaceReflections = ScriptableObject.CreateInstance<ScreenSpaceReflections>();
                    this.profile.AddSettings(settingsForScreenSpaceReflections);
                }
                settingsForScreenSpaceReflections.enabled.Override(true);
                settingsForScreenSpaceReflections.preset.Override(ScreenSpaceReflectionPreset.Medium);
                settingsForScreenSpaceReflections.maximumMarchDistance.Override(100);
                settingsForScreenSpaceReflections.distanceFade.Override(0.5f);

                if (!this.profile.TryGetSettings(out settingsForVignette))
                {
                    settingsForVignette = ScriptableObject.CreateInstance<Vignette>();
                    this.profile.AddSettings(settingsForVignette);
                }
                settingsForVignette.enabled.Override(true);
                settingsForVignette.intensity.Override(0.25f);

            } else
            {
                Debug.LogWarning("SettingsEnforcerCamera | Awake | PostProcessProfile data not found on PostProcessVolume component", this.gameObject);
            }
        } else
        {
            Debug.LogWarning("SettingsEnforcerCamera | Awake | PostProcessVolume component not found", this.gameObject);
        }

        // These components sit on the camera object, apart from the post-process stack, and are
        // fetched whether or not a volume was found.
        posteffectAO = this.gameObject.GetComponent<AmplifyOcclusionBase>();
        posteffectBlur = this.gameObject.GetComponent<SuperBlur.SuperBlur>();
        posteffectFrustumShadows = this.gameObject.GetComponent<PI.NGSS.NGSS_FrustumShadows>();
    }

    void Start()
    {
    }

    void OnDestroy()
    {
        if (instances != null)
            if (instances.Contains(this))
                instances.Remove(this);
    }

    /// <summary>
    /// Assigns .value directly, without calling Override again. This relies on Awake having already
    /// turned on the override flags for these four parameters. Calls made before Awake or without a
    /// profile are ignored.
    /// </summary>
    public void ApplyGradingAdjustments(float exposure, float temperature, float saturation, float contrast)
    {
        if (profile == null || settingsForColorGrading == null)
            return;
        this.settingsForColorGrading.postExposure.value = exposure;
        this.settingsForColorGrading.temperature.value = temperature;
        this.settingsForColorGrading.saturation.value = saturation;
        this.settingsForColorGrading.contrast.value = contrast;
    }

    /// <summary>
    /// When the profile or grading settings are missing, the ref arguments keep whatever the caller
    /// passed in, so the caller's own values act as the fallback.
    /// </summary>
    public void GetStackValues(ref float exposure, ref float temperature, ref float saturation, ref float contrast)
    {
        if (profile == null || settingsForColorGrading == null)
            return;
        exposure = this.settingsForColorGrading.postExposure.value;
        temperature = this.settingsForColorGrading.temperature.value;
        saturation = this.settingsForColorGrading.saturation.value;
        contrast = this.settingsForColorGrading.contrast.value;
    }

    private void ApplyAntialiasingQualityLocal(bool enabled, bool temporal)
    {
        if (layer == null)
            return;
        // enabled=true with temporal=false selects SMAA, and enabled=true with temporal=true
        // selects TAA. When enabled is false the mode is None whatever temporal is.
        layer.antialiasingMode = enabled ? (temporal ? PostProcessLayer.Antialiasing.TemporalAntialiasing : PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing) : PostProcessLayer.Antialiasing.None;
    }

    private void ApplyAOMainQualityLocal(bool enabled)
    {
        if (profile == null || settingsForAmbientOcclusion == null)
            return;
        settingsForAmbientOcclusion.enabled.value = enabled;
    }

    private void ApplyAOSecondaryQualityLocal(bool enabled, bool downsample, int sampleCountPreset)
    {
        if (posteffectAO == null)
            return;
        // When AO is disabled the method returns right after switching the component off.
        // Downsample and sample count then keep the values from the last enabled call.
        posteffectAO.enabled = enabled;
        if (!enabled)
            return;
        posteffectAO.Downsample = downsample;
        // The integer is cast without a range check, so it must equal the underlying value of a
        // SampleCountLevel member.
        posteffectAO.SampleCount = (AmplifyOcclusion.SampleCountLevel)sampleCountPreset;
    }

    private void ApplySSRQualityLocal(bool enabled)
    {
        if (profile == null || settingsForScreenSpaceReflections == null)
            return;
        settingsForScreenSpaceReflections.enabled.value = enabled;
    }

    private void ApplyMotionBlurLocal(bool enabled, int samples)
    {
        if (profile == null || settingsForMotionBlur == null)
            return;
        // Sample count is written even when blur is being disabled, so it already holds that value
        // when blur is enabled again.
        settingsForMotionBlur.enabled.value = enabled;
        settingsForMotionBlur.sampleCount.value = samples;
    }

    private void ApplyShadowsLocal(bool enabled)
    {
        if (TOD_Sky.Instance == null || TOD_Sky.Instance.Components == null || TOD_Sky.Instance.Components.LightSource == null)
            return;
        // Sets the light to Soft or None. It also gives the frustum-shadow effect this same light
        // as its main shadow light each time it runs.
        TOD_Sky.Instance.Components.LightSource.shadows = enabled ? LightShadows.Soft : LightShadows.None;
        if (posteffectFrustumShadows != null)
            posteffectFrustumShadows.mainShadowsLight = TOD_Sky.Instance.Components.LightSource;
    }

    private void ApplyLinearFogLocal(float start, float end)
    {
        RenderSettings.fogStartDistance = start;
        RenderSettings.fogEndDistance = end;
    }

    private void ApplyFogLocal(float density)
    {
        RenderSettings.fogDensity = density;
    }

    private void ApplyPCSSLocal(bool enabled)
    {
        if (TOD_Sky.Instance == null || TOD_Sky.Instance.Components == null || TOD_Sky.Instance.Components.LightSource == null)
            return;
        Light FrustumShadowLight = TOD_Sky.Instance.Components.LightSource;
        if (FrustumShadowLight == null)
            return;
        // Switches only between Soft and Hard and never turns shadows off. Calling it after
        // ApplyShadows(false) therefore turns shadows back on; whichever of the two runs last
        // decides the result.
        FrustumShadowLight.shadows = enabled ? LightShadows.Soft : LightShadows.Hard;
    }

    [ContextMenu("Check shadow casting")]
    public void CheckShadowCasting()
    {
        // Scans the active lights in the scene. The number logged for each shadow-casting light is
        // the count before it is incremented, so the first one logged is 0.
        Light[] lights = FindObjectsOfType<Light>();
        Debug.Log("SEC | CheckShadowCasting | Found lights: " + lights.Length);
        int lightShadowCastCount = 0;
        for (int i = 0; i < lights.Length; i++)
        {
            Light light = lights[i];
            if (light.shadows != LightShadows.None)
            {
                Debug.Log("SEC | CheckShadowCasting | Found shadow casting light " + lightShadowCastCount, light.gameObject);
                lightShadowCastCount++;
            }
        }
        Debug.Log("SEC | CheckShadowCasting | Found lights with shadows: " + lightShadowCastCount);
    }
}
