/*
 * Blends the post-processing volumes by steering each volume's weight toward a stored target and
 * by swapping the profile each volume uses when the game state changes. Awake sets the static
 * instance and clones the normal and future profiles, so the static EditProfile methods can change
 * their settings at run time. It also builds a lookup from state keys to profile groups. Static
 * setters store clamped targets and can apply them at once, and Update moves the weights toward
 * those targets every frame. Awake must run before any static call, because every guarded setter
 * returns early while the instance is null.
 */
using PhantomBrigade;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using SCPE;

using Unity.Mathematics;
using Unity.Entities;

using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using Mathf = UnityEngine.Mathf;
using Quaternion = UnityEngine.Quaternion;

public class PostprocessingHelper : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Every static method that checks it does nothing until it is set, so calls made
    /// before Awake are silently dropped.
    /// </summary>
    public static PostprocessingHelper ins;

    /// <summary>
    /// Each group holds the profiles for one state key. In Awake, the normal and future profiles of
    /// each group are replaced in place by runtime copies.
    /// </summary>
    public List<PostprocessingProfileGroup> groups;

    [Serializable]
    public class PostprocessingProfileGroup
    {
        /// <summary>
        /// Key used by OnStateChange. When two groups share a key, only the first one in the list
        /// is added to the lookup.
        /// </summary>
        public string state;

        /// <summary>
        /// Overwritten in Awake with a copy, so EditProfile changes reach it without touching the
        /// assigned asset.
        /// </summary>
        public PostProcessProfile profileNormal;

        public PostProcessProfile profileFuture;

        /// <summary>
        /// The fog, fade, blackout, outline, combat, war and rain profiles are not copied in Awake.
        /// The EditProfile methods never see them.
        /// </summary>
        public PostProcessProfile profileFogLight;
        public PostProcessProfile profileFogMedium;
        public PostProcessProfile profileFogHeavy;

        public PostProcessProfile profileFade;
        public PostProcessProfile profileBlackout;
        public PostProcessProfile profileOutline;

        public PostProcessProfile profileCombatIntensity;
        public PostProcessProfile profileWarState;

        public PostProcessProfile profileRain;
        public PostProcessProfile profileRainOverworld;
        public PostProcessProfile profileRainCrawler;
    }

    /// <summary>
    /// The EditProfile methods only change the four kinds of copied profiles: group normal and
    /// future copies, plus the two fallback copies made in Awake.
    /// </summary>
    public PostProcessVolume volumeNormal;
    public PostProcessProfile profileNormalFallback;

    public PostProcessVolume volumeFuture, volumePast;
    public PostProcessProfile profileFutureFallback;
    public PostProcessVolume volumeFade;
    /// <summary>
    /// Weight change per second while fading, using unscaled time. SetFadeDuration sets it to
    /// 1/duration.
    /// </summary>
    public float fadeSpeed = 1f;
    /// <summary>
    /// Clamped to 0..1 by SetFadeTarget. Update moves volumeFade.weight toward it.
    /// </summary>
    public float fadeTarget;
    public PostProcessProfile profileFadeFallback;

    public PostProcessVolume volumeBlackout;
    /// <summary>
    /// Same scheme as fadeSpeed: weight change per second, derived from SetBlackoutDuration.
    /// </summary>
    public float blackoutSpeed = 1f;
    public float blackoutTarget;
    public PostProcessProfile profileBlackoutFallback;

    public PostProcessVolume volumeOutline;
    /// <summary>
    /// Per-second weight change for the outline. No setter in this class changes it.
    /// </summary>
    public float outlineSpeed = 1f;
    public float outlineTarget;
    public PostProcessProfile profileOutlineFallback;

    // Reduces impact of light strobes

    public PostProcessVolume volumeFlashReduction;

    [Space(10f)]
    public bool fogProgressionUnscaled = false;

    public PostProcessVolume volumeFogLight;
    /// <summary>
    /// Copy of the light fog volume's weight, refreshed each Update. The medium and heavy fields
    /// follow the same rule.
    /// </summary>
    public float fogWeightLight;
    public float fogSpeed = 0.2f;
    /// <summary>
    /// Overall fog amount in 0..1. Update splits it into light, medium and heavy layer targets.
    /// Awake replaces the inspector value with 0.33.
    /// </summary>
    public float fogTarget = 1f;
    public float fogTargetLight;
    public float fogHeightLight = -18f;
    public PostProcessProfile profileFogLightFallback;
    /// <summary>
    /// Fog settings taken from the light fallback profile in Start. SetGroundHeight writes heights
    /// into this object, so group fog profiles swapped in by OnStateChange do not get the ground
    /// offset.
    /// </summary>
    public Fog lightFogProfile;

    public PostProcessVolume volumeFogMedium;
    public float fogWeightMedium;
    public float fogTargetMedium;
    public float fogHeightMedium;
    public PostProcessProfile profileFogMediumFallback;
    public Fog mediumFogProfile;

    public PostProcessVolume volumeFogHeavy;
    public float fogWeightHeavy;
    public float fogTargetHeavy;
    public float fogHeightHeavy = 2f;
    public PostProcessProfile profileFogHeavyFallback;
    public Fog heavyFogProfile;

    public PostProcessVolume volumeFogVirtual;
    /// <summary>
    /// Target for the virtual fog volume, which blends at fadeSpeed on unscaled time. A target of
    /// exactly 1 also disables the combat intensity and war volumes in Update.
    /// </summary>
    public float fogTargetVirtual;

    public PostProcessVolume fogCustomVolume;
    /// <summary>
    /// Length in seconds of the custom fog animation. Update uses at least 0.1 when dividing, so
    /// zero cannot divide by zero.
    /// </summary>
    public float fogCustomAnimDuration = 0f;
    /// <summary>
    /// Packed fog settings: x is global density, y is distance density, z is height density, w is
    /// height. ApplyFogCustom writes them in that order.
    /// </summary>
    public Vector4 fogCustomTargetValues = Vector4.zero;
    public Vector4 fogCustomCurrentValues = Vector4.zero;

    [Space(10f)]
    public PostProcessVolume volumeCombatIntensity;
    /// <summary>
    /// Combat intensity and war weights advance on scaled Time.deltaTime, unlike fade, blackout and
    /// outline.
    /// </summary>
    public float combatIntensitySpeed;
    public float combatIntensityTarget;
    public PostProcessProfile profileCombatIntensityFallback;

    [Space(10f)]
    public PostProcessVolume volumeWarState;
    public float warSpeed = 0.2f;
    public float warTarget;
    public PostProcessProfile profileWarStateFallback;
    public Fog warFogProfile;

    [Space(10f)]
    public PostProcessVolume volumeRain;
    public float rainSpeed;
    public float rainTarget;
    public PostProcessProfile profileRainFallback;
    public PostProcessVolume volumeRainOverworld;
    public PostProcessProfile profileRainOverworldFallback;
    public PostProcessVolume volumeRainCrawler;
    public PostProcessProfile profileRainCrawlerFallback;

    [Space(10f)]
    public CameraRelativeTAA cameraRelativeTAA;

    /// <summary>
    /// Added to the ground height to place the war fog in SetGroundHeight.
    /// </summary>
    public float warCombatFogHeight = 37f;
    /// <summary>
    /// Added to the ground height to place the sky panorama in SetGroundHeight.
    /// </summary>
    public float warCombatPanoramaHeight = 19.513f;

    [Space(10f)]
    public float maxCameraHeight = 140f;
    public float fogHeightBoost = 50f;

    public bool log = false;

    private Dictionary<string, PostprocessingProfileGroup> groupsLookup;
    private List<PostProcessProfile> profileCopies;
    /// <summary>
    /// Private clone that Awake assigns to fogCustomVolume, so the animated fog values never change
    /// the original profile.
    /// </summary>
    private PostProcessProfile fogCustomProfileCopy;
    private Vector4 fogCustomStartValues;
    private float fogCustomStartTime;
    /// <summary>
    /// Last progress value that was applied. Update skips re-applying when progress has barely
    /// changed. The animation setter uses -1 to force the next frame through and 1 for an instant
    /// jump.
    /// </summary>
    private float fogCustomProgressLast;
    private float currentGroundHeight = 0f;

    /// <summary>
    /// Caches the Fog settings of the three fallback fog profiles and the war volume's shared
    /// profile for SetGroundHeight. It runs after Awake, so SetGroundHeight called before Start
    /// finds those fields unset. Then it disables the normal volume.
    /// </summary>
    public void Start()
    {
        profileFogLightFallback.TryGetSettings(out lightFogProfile);
        profileFogMediumFallback.TryGetSettings(out mediumFogProfile);
        profileFogHeavyFallback.TryGetSettings(out heavyFogProfile);
        volumeWarState.sharedProfile.TryGetSettings(out warFogProfile);
        SetNormalVolumeActive(false);
    }
    
    public void SetNormalVolumeActive( bool isActive)
    {
        volumeNormal.enabled = isActive;
    } 

    /// <summary>
    /// Sets the singleton first, so the Set calls at the end are not dropped by their instance
    /// check. Then it clones the editable profiles and builds the state lookup. Finally it snaps
    /// blackout and fade to full weight and the virtual fog to zero, with no transition.
    /// </summary>
    private void Awake()
    {
        ins = this;

        fogTarget = 0.33f;
        // Assigning the clone means ApplyFogCustom edits an object owned by this component rather
        // than a shared asset.
        fogCustomProfileCopy = GetProfileCopy(fogCustomVolume.profile);
        fogCustomVolume.profile = fogCustomProfileCopy;
        profileCopies = new List<PostProcessProfile>();
        groupsLookup = new Dictionary<string, PostprocessingProfileGroup>();

        foreach (var group in groups)
        {
            if (group.profileNormal != null)
            {
                group.profileNormal = GetProfileCopy(group.profileNormal);
                profileCopies.Add(group.profileNormal);
            }

            if (group.profileFuture != null)
            {
                group.profileFuture = GetProfileCopy(group.profileFuture);
                profileCopies.Add(group.profileFuture);
            }

            // Guards Dictionary.Add, which throws on a duplicate key. Later groups with the same
            // state are still cloned but cannot be looked up.
            if (groupsLookup.ContainsKey(group.state) == false)
            {
                groupsLookup.Add(group.state, group);
            }
        }

        // The fallbacks are cloned too. OnStateChange hands them out whenever a group has no
        // normal or future profile of its own.
        profileNormalFallback = GetProfileCopy(profileNormalFallback);
        if (profileNormalFallback != null)
        {
            profileCopies.Add(profileNormalFallback);
        }

        profileFutureFallback = GetProfileCopy(profileFutureFallback);
        if (profileFutureFallback != null)
        {
            profileCopies.Add(profileFutureFallback);
        }

        SetBlackoutTarget(1f, true);
        SetFadeTarget(1f, true);
        SetFogTargetVirtual(0f, true);
    }

    /// <summary>
    /// Builds a new profile holding copies of the settings objects of the input. Returns null for null
    /// input, so callers may pass unassigned fields.
    /// </summary>
    private PostProcessProfile GetProfileCopy(PostProcessProfile input)
    {
        if (input == null)
        {
            return null;
        }

        // Each settings object is instantiated separately. Changing a value on the copy therefore
        // leaves the input profile's settings as they were.
        PostProcessProfile profileCopy = ScriptableObject.CreateInstance<PostProcessProfile>();
        profileCopy.name = input.name + " (clone)";

        foreach (var setting in input.settings)
        {
            profileCopy.AddSettings(Instantiate(setting));
        }

        return profileCopy;
    }

    /// <summary>
    /// Writes the contrast to every copied profile that has ColorGrading. Profiles without it are
    /// skipped.
    /// </summary>
    public static void EditProfileContrast(float value)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        foreach (var profile in ins.profileCopies)
        {
            if (profile.TryGetSettings(out ColorGrading setting))
            {
                setting.contrast.value = value;
            }
        }
    }

    public static void EditProfilePostExposure(float value)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        foreach (var profile in ins.profileCopies)
        {
            if (profile.TryGetSettings(out ColorGrading setting))
            {
                setting.postExposure.value = value;
            }
        }
    }

    public static void EditProfileAO(bool enabled)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        foreach (var profile in ins.profileCopies)
        {
            if (profile.TryGetSettings(out AmbientOcclusion setting))
            {
                setting.enabled.value = enabled;
            }
        }
    }

    /// <summary>
    /// A value above zero both sets the intensity and enables bloom. A value of zero or less
    /// disables it, whatever the intensity.
    /// </summary>
    public static void EditProfileBloom(float value)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        foreach (var profile in ins.profileCopies)
        {
            if (profile.TryGetSettings(out Bloom setting))
            {
                setting.intensity.value = value;
                setting.enabled.value = value > 0f;
            }
        }
    }

    /// <summary>
    /// Maps 0..1 to a shutter angle of 0..120 degrees. For example, 0.5 gives 60 and 3 is clamped
    /// to 120. Any value above zero enables motion blur.
    /// </summary>
    public static void EditProfileBlur(float value)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        foreach (var profile in ins.profileCopies)
        {
            if (profile.TryGetSettings(out MotionBlur setting))
            {
                setting.shutterAngle.value = Mathf.Clamp01(value) * 120f;
                setting.enabled.value = value > 0f;
            }
        }
    }

    public static void EditProfileAberration(bool enabled)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        foreach (var profile in ins.profileCopies)
        {
            if (profile.TryGetSettings(out ChromaticAberration setting))
            {
                setting.enabled.value = enabled;
            }
        }
    }

    /// <summary>
    /// Shows or hides the whole flash reduction object, rather than changing its weight. Returns
    /// early when volumeFuture is unassigned.
    /// </summary>
    public static void SetFlashReduction(bool reductionEnabled)
    {
        if (Application.isPlaying == false || ins == null || ins.volumeFuture == null)
        {
            return;
        }

        if (ins.volumeFlashReduction != null)
        {
            ins.volumeFlashReduction.gameObject.SetActive(reductionEnabled);
        }
    }

    /// <summary>
    /// Sets the future volume's weight to the fraction of the current turn covered by the
    /// prediction time. For example, with a turn length of 5, current turn 2 and prediction time
    /// 12.5, the weight is (12.5 - 10) / 5 = 0.5. While simulating, or with prediction off, the
    /// weight is 0.
    /// </summary>
    public static void OnTimeChange()
    {
        if (Application.isPlaying == false || ins == null || ins.volumeFuture == null)
        {
            return;
        }

        bool predictionEnabled = ScenarioUtility.predictionEnabled;
        bool simulating = Contexts.sharedInstance.combat.Simulating;
        float weight = 0f;

        if (simulating == false && predictionEnabled)
        {
            float timePoint = Contexts.sharedInstance.combat.predictionTime.f;
            float secondLength = Contexts.sharedInstance.combat.turnLength.i;
            weight = (timePoint - Contexts.sharedInstance.combat.currentTurn.i * secondLength) / secondLength;
        }

        // Assigns only when the value differs noticeably, which avoids redundant writes on each
        // time change.
        if (!ins.volumeFuture.weight.RoughlyEqual(weight))
        {
            ins.volumeFuture.weight = weight;
        }
    }

    /// <summary>
    /// Clamps to 0..1 and applies at once. The past volume has no target or per-frame blending.
    /// </summary>
    public static void OnPastIntensity(float intensity)
    {
        if (Application.isPlaying == false || ins == null || ins.volumePast == null)
        {
            return;
        }

        intensity = Mathf.Clamp01 (intensity);

        if (!ins.volumePast.weight.RoughlyEqual(intensity))
        {
            ins.volumePast.weight = intensity;
        }
    }

    /// <summary>
    /// Fixed-value wrappers with no parameters. They start animated transitions toward 0 or 1
    /// through the matching setters.
    /// </summary>
    public void TestFadeZero() { SetFadeTarget(0f, false); }
    public void TestFadeOne() { SetFadeTarget(1f, false); }

    public void TestBlackoutZero() { SetBlackoutTarget(0f, false); }
    public void TestBlackoutOne() { SetBlackoutTarget(1f, false); }

    public void TestOutlineZero() { SetOutlineTarget(0f, false); }
    public void TestOutlineOne() { SetOutlineTarget(1f, false); }

    public void TestFogA() { SetFogTarget(0f, false); }
    /// <summary>
    /// 0.333 fills the light fog layer almost completely and leaves medium and heavy at zero. See
    /// the split in SetFogTarget.
    /// </summary>
    public void TestFogB() { SetFogTarget(0.333f, false); }
    public void TestFogC() { SetFogTarget(0.666f, false); }
    public void TestFogD() { SetFogTarget(1f, false); }

    public void TestCombatIntensityZero() { SetCombatIntensityTarget(0f, false); }
    public void TestCombatIntensityOne() { SetCombatIntensityTarget(1f, false); }

    public void TestWarStateZero() { SetWarTarget(0f, false); }
    public void TestWarStateOne() { SetWarTarget(1f, false); }

    /// <summary>
    /// Drives fade and blackout together, both to 1 when active and both to 0 otherwise.
    /// </summary>
    public static void SetFadeAndBlackoutActive(bool active, bool instant = false)
    {
        float n = active ? 1f : 0f;
        SetFadeTarget(n, instant);
        SetBlackoutTarget(n, instant);
    }

    /// <summary>
    /// Turns a duration into a per-second speed. For example, 2 seconds gives 0.5, so a full 0 to 1
    /// fade takes 2 seconds. Zero or negative durations are ignored, so the speed stays as it was.
    /// </summary>
    public static void SetFadeDuration(float duration)
    {
        if (Application.isPlaying == false || ins == null || duration <= 0f)
        {
            return;
        }

        ins.fadeSpeed = 1f / duration;
        if (ins.log) { Debug.Log($"Fade duration set to {duration} (speed is now {ins.fadeSpeed})"); }
    }

    public static void SetFadeTarget(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        // The log prints the raw argument, which may lie outside the clamped range that is stored.
        ins.fadeTarget = Mathf.Clamp01(target);
        if (ins.log) { Debug.Log($"Fade target set to {target} | Instant: {instant}"); }

        // An instant change writes the weight directly. Update then finds weight equal to target
        // and leaves it alone.
        if (instant)
        {
            ins.volumeFade.weight = ins.fadeTarget;
        }
    }

    public static void SetBlackoutDuration(float duration)
    {
        if (Application.isPlaying == false || ins == null || duration <= 0f)
        {
            return;
        }

        ins.blackoutSpeed = 1f / duration;
        if (ins.log) { Debug.Log($"Blackout duration set to {duration} (speed is now {ins.blackoutSpeed})"); }
    }

    public static void SetBlackoutTarget(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.blackoutTarget = Mathf.Clamp01(target);
        if (ins.log) { Debug.Log($"Blackout target set to {target} | Instant: {instant}"); }

        if (instant)
        {
            ins.volumeBlackout.weight = ins.blackoutTarget;
        }
    }

    public static void SetOutlineTarget(float target = 0f, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.outlineTarget = Mathf.Clamp01(target);

        if (instant)
        {
            ins.volumeOutline.weight = ins.outlineTarget;
        }
    }

    public static void SetFogProgressionUnscaled(bool fogProgressionUnscaled)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.fogProgressionUnscaled = fogProgressionUnscaled;
    }

    public static void SetFogProgressionSpeed(float fogSpeed)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.fogSpeed = fogSpeed;
    }

    /// <summary>
    /// The fog target is split into three overlapping thirds: light = clamp(3t), medium = clamp(3t
    /// - 1), heavy = clamp(3t - 2). For example, t = 0.5 gives light 1, medium 0.5 and heavy 0. The
    /// instant path uses the same formulas as Update, so the layer weights jump to the values
    /// Update would later reach.
    /// </summary>
    public static void SetFogTarget(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.fogTarget = Mathf.Clamp01(target);

        if (instant)
        {
            ins.fogTargetHeavy = Mathf.Clamp01(target * 3f - 2f);
            ins.fogTargetMedium = Mathf.Clamp01(target * 3f - 1f);
            ins.fogTargetLight = Mathf.Clamp01(target * 3f);
            ins.volumeFogHeavy.weight = ins.fogTargetHeavy;
            ins.volumeFogMedium.weight = ins.fogTargetMedium;
            ins.volumeFogLight.weight = ins.fogTargetLight;
        }
    }

    /// <summary>
    /// Update animates custom fog only while the object is active and its weight is above zero.
    /// This toggle therefore also pauses or resumes the animation.
    /// </summary>
    public static void SetFogCustomActive(bool active)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.fogCustomVolume.gameObject.SetActive(active);
        ins.fogCustomVolume.weight = active ? 1f : 0f;
    }

    /// <summary>
    /// Starts a move of the custom fog settings to new values over time seconds. The move begins
    /// after delay, which is floored at zero. A time of zero or less applies the values immediately
    /// and makes them the new start point.
    /// </summary>
    public static void SetFogCustomAnimation(float time, float delay, float densityGlobal, float densityDistance, float densityHeight, float offsetHeight)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        delay = Mathf.Max(0f, delay);

        ins.fogCustomTargetValues = new Vector4(densityGlobal, densityDistance, densityHeight, offsetHeight);

        if (time <= 0f)
        {
            ins.fogCustomProgressLast = 1f;
            // Start, current and target values are all set equal, so a later interpolation begins
            // from these values rather than older ones.
            ins.fogCustomCurrentValues = ins.fogCustomStartValues = ins.fogCustomTargetValues;
            ApplyFogCustom();
            return;
        }

        ins.fogCustomProgressLast = -1f;
        ins.fogCustomAnimDuration = time;
        ins.fogCustomStartTime = Time.time + delay;
        // The animation begins from wherever the fog currently is, so a new call in the middle of
        // an animation continues smoothly.
        ins.fogCustomStartValues = ins.fogCustomCurrentValues;
    }

    /// <summary>
    /// Copies the current packed values into the cloned profile's Fog settings. Nothing happens if
    /// that profile has no Fog.
    /// </summary>
    private static void ApplyFogCustom()
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        if (ins.fogCustomProfileCopy.TryGetSettings(out Fog fog))
        {
            var c = ins.fogCustomCurrentValues;
            fog.globalDensity.value = c.x;
            fog.distanceDensity.value = c.y;
            fog.heightDensity.value = c.z;
            fog.height.value = c.w;
        }
    }
    
    public static void SetFogTargetVirtual(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.fogTargetVirtual = Mathf.Clamp01(target);

        if (instant)
        {
            ins.volumeFogVirtual.weight = ins.fogTargetVirtual;
        }
    }

    public static void SetCombatIntensityTarget(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.combatIntensityTarget = Mathf.Clamp01(target);
        if (ins.log) { Debug.Log($"Combat Intenity target set to {target} | Instant: {instant}"); }

        if (instant)
        {
            ins.volumeCombatIntensity.weight = ins.combatIntensityTarget;
        }
    }

    public static void SetWarTarget(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.warTarget = Mathf.Clamp01(target);
        if (ins.log) { Debug.Log($"War target set to {target} | Instant: {instant}"); }

        if (instant)
        {
            ins.volumeWarState.weight = ins.warTarget;
        }
    }

    /// <summary>
    /// Only the instant path writes rain weights. Update does not blend rain, so a call without
    /// instant only stores the target.
    /// </summary>
    public static void SetRainTarget(float target, bool instant = false)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.rainTarget = Mathf.Clamp01(target);
        if (ins.log) { Debug.Log($"Rain target set to {target} | Instant: {instant}"); }

        if (instant)
        {
            // The target goes to the one rain volume that matches the current game state and the
            // other two are zeroed. Any other state zeroes all three.
            if (IDUtility.IsGameState("combat"))
            {
                ins.volumeRain.weight = ins.rainTarget;
                ins.volumeRainOverworld.weight = 0f;
                ins.volumeRainCrawler.weight = 0f;
            }
            else if (IDUtility.IsGameState("overworld"))
            {
                ins.volumeRain.weight = 0f;
                ins.volumeRainOverworld.weight = ins.rainTarget;
                ins.volumeRainCrawler.weight = 0f;
            }
            else if (IDUtility.IsGameState("basecrawler"))
            {
                ins.volumeRain.weight = 0f;
                ins.volumeRainOverworld.weight = 0f;
                ins.volumeRainCrawler.weight = ins.rainTarget;
            }
            else
            {
                ins.volumeRain.weight = 0f;
                ins.volumeRainOverworld.weight = 0f;
                ins.volumeRainCrawler.weight = 0f;
            }
        }
    }

    /// <summary>
    /// Calls OnStateChange first. This order matters, because OnStateChange reassigns every
    /// volume's profile and would overwrite the overrides below. A null argument keeps the profile
    /// chosen from the key.
    /// </summary>
    public static void OnStateChangeCustom(string keyFallback, PostProcessProfile profileNormal = null, PostProcessProfile profileFogLight = null, PostProcessProfile profileFogMedium = null, PostProcessProfile profileFogHeavy = null)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        OnStateChange(keyFallback);

        if (profileNormal != null)
        {
            ins.volumeNormal.sharedProfile = profileNormal;
        }

        if (profileFogLight != null)
        {
            ins.volumeFogLight.sharedProfile = profileFogLight;
        }

        if (profileFogMedium != null)
        {
            ins.volumeFogMedium.sharedProfile = profileFogMedium;
        }

        if (profileFogHeavy != null)
        {
            ins.volumeFogHeavy.sharedProfile = profileFogHeavy;
        }
    }

    /// <summary>
    /// Each volume's profile starts at its fallback and is replaced by the group's profile for that
    /// slot when the key matches a group and that slot is set. An empty, null or unknown key
    /// therefore leaves every volume on its fallback.
    /// </summary>
    public static void OnStateChange(string key = null)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        if(ins.cameraRelativeTAA == null)
        {
            // Fetches the camera component on first use. Later calls reuse the cached reference.
            ins.cameraRelativeTAA = GameCameraSystem.GetCamera().GetComponent<CameraRelativeTAA>();
        }

        ins.cameraRelativeTAA.OnStateChange(key);

        var profileNormal = ins.profileNormalFallback;
        var profileFuture = ins.profileFutureFallback;
        var profileFogLight = ins.profileFogLightFallback;
        var profileFogMedium = ins.profileFogMediumFallback;
        var profileFogHeavy = ins.profileFogHeavyFallback;
        var profileFade = ins.profileFadeFallback;
        var profileBlackout = ins.profileBlackoutFallback;
        var profileOutline = ins.profileOutlineFallback;
        var profileCombatIntensity = ins.profileCombatIntensityFallback;
        var profileWarState = ins.profileWarStateFallback;
        var profileRain = ins.profileRainFallback; 
        var profileRainOverworld = ins.profileRainOverworldFallback;
        var profileRainCrawler = ins.profileRainCrawlerFallback;

        if (!string.IsNullOrEmpty(key))
        {
            if (ins.groupsLookup.ContainsKey(key))
            {
                var group = ins.groupsLookup[key];

                if (group.profileNormal != null)
                {
                    profileNormal = group.profileNormal;
                }

                if (group.profileFuture != null)
                {
                    profileFuture = group.profileFuture;
                }

                if (group.profileFogLight != null)
                {
                    profileFogLight = group.profileFogLight;
                }

                if (group.profileFogMedium != null)
                {
                    profileFogMedium = group.profileFogMedium;
                }

                if (group.profileFogHeavy != null)
                {
                    profileFogHeavy = group.profileFogHeavy;
                }

                if (group.profileFade != null)
                {
                    profileFade = group.profileFade;
                }

                if (group.profileBlackout != null)
                {
                    profileBlackout = group.profileBlackout;
                }

                if (group.profileOutline != null)
                {
                    profileOutline = group.profileOutline;
                }

                if (group.profileCombatIntensity != null)
                {
                    profileCombatIntensity = group.profileCombatIntensity;
                }

                if (group.profileWarState != null)
                {
                    profileWarState = group.profileWarState;
                }
                if (group.profileRain != null)
                {
                    profileRain = group.profileRain;
                }
                if (group.profileRainOverworld != null)
                {
                    profileRainOverworld = group.profileRainOverworld;
                }
                if (group.profileRainCrawler != null)
                {
                    profileRainCrawler = group.profileRainCrawler;
                }
            }
        }

        ins.volumeNormal.sharedProfile = profileNormal;
        ins.volumeFuture.sharedProfile = profileFuture;

        ins.volumeFogLight.sharedProfile = profileFogLight;
        ins.volumeFogMedium.sharedProfile = profileFogMedium;
        ins.volumeFogHeavy.sharedProfile = profileFogHeavy;

        ins.volumeFade.sharedProfile = profileFade;
        ins.volumeBlackout.sharedProfile = profileBlackout;
        ins.volumeOutline.sharedProfile = profileOutline;

        ins.volumeCombatIntensity.sharedProfile = profileCombatIntensity;
        ins.volumeWarState.sharedProfile = profileWarState;
        ins.volumeRain.sharedProfile = profileRain;
        ins.volumeRainOverworld.sharedProfile = profileRainOverworld;
        ins.volumeRainCrawler.sharedProfile = profileRainCrawler;

        // Resets the future volume's weight. It stays at zero until OnTimeChange computes a new
        // weight.
        ins.volumeFuture.weight = 0f;

        // Reset overall fog if the state is no longer combat

        if(key != "combat")
        {
            SetGroundHeight(0f);
            SetFogCustomActive(false);
        }
    }

    /// <summary>
    /// Toggles the three fog layer objects without changing their weights or targets, so
    /// re-enabling shows them at their previous blend.
    /// </summary>
    public static void SetFogActive(bool active)
    {
        if (Application.isPlaying == false || ins == null)
        {
            return;
        }

        ins.volumeFogLight.gameObject.SetActive(active);
        ins.volumeFogMedium.gameObject.SetActive(active);
        ins.volumeFogHeavy.gameObject.SetActive(active);
    }

    /// <summary>
    /// Offsets the sky panorama and the four cached fog heights by the ground height. For example,
    /// a ground height of 10 puts the heavy fog at 2 + 10 = 12 and the war fog at 37 + 10 = 47. It
    /// reads the instance without checking it, so it needs Awake and Start to have run.
    /// </summary>
    public static void SetGroundHeight(float groundHeight)
    {
        TOD_Sky.Instance.Components.Panorama.transform.position = new Vector3(0f, groundHeight + ins.warCombatPanoramaHeight, 0f);
        ins.currentGroundHeight = groundHeight;
        ins.lightFogProfile.height.value = ins.fogHeightLight + groundHeight;
        ins.mediumFogProfile.height.value = ins.fogHeightMedium + groundHeight;
        ins.heavyFogProfile.height.value = ins.fogHeightHeavy + groundHeight;
        ins.warFogProfile.height.value = ins.warCombatFogHeight + groundHeight;
    }

    public static void OverrideFogParameters(int profileIndex, float height)
    {
        profileIndex = Mathf.Clamp(profileIndex, 0, 2);

        switch (profileIndex)
        {
            case 2:
                var heavyFog = ins.heavyFogProfile;                
                break;
            case 1:
                var mediumFog = ins.mediumFogProfile;                
                break;
            default:
                var lightFog = ins.lightFogProfile;                
                break;
        }
    }

    /// <summary>
    /// Advances every blended volume one step toward its target each frame. It also recomputes the
    /// fog layer split from fogTarget, so a new fogTarget takes effect on the next frame.
    /// </summary>
    private void Update()
    {
        AdjustWeight(volumeFade, fadeTarget, true, fadeSpeed);
        AdjustWeight(volumeBlackout, blackoutTarget, true, blackoutSpeed);
        AdjustWeight(volumeOutline, outlineTarget, true, outlineSpeed);

        fogTargetHeavy = Mathf.Clamp01(fogTarget * 3f - 2f);
        fogTargetMedium = Mathf.Clamp01(fogTarget * 3f - 1f);
        fogTargetLight = Mathf.Clamp01(fogTarget * 3f);
        AdjustWeight(volumeFogHeavy, fogTargetHeavy, fogProgressionUnscaled, fogSpeed);
        AdjustWeight(volumeFogMedium, fogTargetMedium, fogProgressionUnscaled, fogSpeed);
        AdjustWeight(volumeFogLight, fogTargetLight, fogProgressionUnscaled, fogSpeed);
        AdjustWeight(volumeFogVirtual, fogTargetVirtual, true, fadeSpeed);
        fogWeightLight = volumeFogLight.weight;
        fogWeightMedium = volumeFogMedium.weight;
        fogWeightHeavy = volumeFogHeavy.weight;

        AdjustWeight(volumeCombatIntensity, combatIntensityTarget, false, combatIntensitySpeed);
        AdjustWeight(volumeWarState, warTarget, false, warSpeed);

        // Exact equality is avoided by using an approximate test against 1. Any virtual fog target
        // below that keeps both volumes enabled.
        bool disableIntergalactic = Mathf.Approximately(fogTargetVirtual, 1f);
        volumeCombatIntensity.enabled = !disableIntergalactic;
        volumeWarState.enabled = !disableIntergalactic;

        if (fogCustomVolume.gameObject.activeSelf && fogCustomVolume.weight > 0f)
        {
            // Progress is not clamped here. Before the delay ends it is negative, and after the
            // duration it is above 1. Vector4.Lerp clamps its parameter, so the fog holds the
            // start values and then the target values. Because progress keeps rising after the
            // end, the target values are written again each frame.
            float progress = (Time.time - fogCustomStartTime) / Mathf.Max(0.1f, fogCustomAnimDuration);

            if (!progress.RoughlyEqual(fogCustomProgressLast))
            {
                fogCustomProgressLast = progress;
                fogCustomCurrentValues = Vector4.Lerp(fogCustomStartValues, fogCustomTargetValues, progress);
                ApplyFogCustom();
            }
        }
    }

    /// <summary>
    /// Moves the weight by at most deltaTime * speed per call. For example, a speed of 0.5 at 60
    /// frames per second moves about 0.0083 a frame. A weight that ends up nearly zero is snapped
    /// to exactly zero.
    /// </summary>
    private void AdjustWeight(PostProcessVolume volume, float weightTarget, bool unscaledTime, float speed)
    {
        if (volume.weight != weightTarget)
        {
            volume.weight = Mathf.MoveTowards(volume.weight, weightTarget, (unscaledTime ? TimeCustom.unscaledDeltaTime : Time.deltaTime) * speed);
        }

        if (volume.weight.RoughlyEqual(0f))
        {
            volume.weight = 0f;
        }
    }
}
