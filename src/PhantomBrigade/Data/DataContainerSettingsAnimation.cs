/*
 * Holds the tuning values for unit animation as plain serialized fields read from the settings
 * data, plus a lazy cache of shockwave presets. Most fields have no initializer, so any value the
 * data leaves out stays at its type's default: 0 for numbers, false for flags, a zero vector, null
 * for curves and the zero value for enums. Only a few fields start at 1, at (0, 1) or at (1, 1).
 * GetShockwavePreset turns a key into a resource path through shockwavePresetPaths and stores each
 * result in a private dictionary that is never serialized, so each key is loaded from Resources at
 * most once per instance.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of unit animation: movement, melee, dashes, recoil, IK, listener placement and effect timings.
    /// </summary>
    public class DataContainerSettingsAnimation : DataContainerUnique
    {
        /// <summary>
        /// From here down to vertAngleBlendPilot no field has an initializer. A number the data
        /// omits reads 0, a flag reads false, a vector reads zero, a curve reads null and an enum
        /// reads its zero value.
        /// </summary>
        public float aimMechAngleDivisor;
        public float aimMechOriginHeight;
        public float aimVerticalBlendOut;
        public float aimVerticalHeadMultiplier;
        public float aimVerticalMaxAngle;
        public float aimVerticalMinAngle;
        public float animIdleToIdlePoseBlend;
        public float animLayerBlendSpeed;
        public float animationFiringIntroDuration;
        public float animationLengthDashAnticipation;
        public float animationLengthFiringPrep;
        public float animationLengthMovementStart;
        public float animationLengthMovementStartRun;
        public float animationLengthMovementStartSprint;
        public float animationLengthMovementStop;
        public float animationLengthMovementStopFastMechs;
        public float animationSlidingPrep;
        public float animationStopLimitFast;
        public float animationStopLimitSlow;
        public float armStraightLength;
        public float authoredGetUpAnimationLength;
        public float bankingAngularRange;
        public float braceAnimLayerBlendSpeed;
        public float chainedActionThreshold;
        public float closePointTargetDistance;
        public float collisionWarningThreshold;
        public float damageHitDecayPilot;
        /// <summary>
        /// This window has no initializer, so it reads (0, 0) when the data leaves it out, unlike
        /// the melee effect and pose pairs further down, which start at (0, 1).
        /// </summary>
        public Vector2 dashPreviewPoseWindow;
        public float dashToMeleeTransitionMaxLength;
        public float dashVFXShutdownOffset;
        public bool debugChains;
        public float distanceFootReduction;
        public float endCurrentActionPoseBuffer;
        public float fastMechTransitionThreshold;
        public float filterFadeDuration;
        public float filterPositionInputCriticalSpring;
        public float filterPositionInputSmoothDamp;
        public float filterPositionLimitCriticalSpring;
        public float filterPositionLimitSmoothDamp;
        /// <summary>
        /// If the data leaves this out, it takes the enum's zero value, as filterRotationMode does.
        /// </summary>
        public AnimationFilterPositionMode filterPositionMode;
        public float filterRotationInputSmoothDamp;
        public float filterRotationLimitSmoothDamp;
        public bool fineTuneAimIkUsed;
        public Vector3 firingCenterOffset;
        public float fxFadeDistance;
        public float fxFadeSpeed;
        public float heavyUnholsterWindow;
        public float hipDropThreshold;
        public float hitRandomSpreadLower;
        public float hitRandomSpreadUpper;
        public float hitReactAnimationDuration;
        public float hitReactAnimationSpeedLimit;
        public float hitReactMagMultiplier;
        public float hitReactUpperBodyMagMultiplier;
        public float holsterCheckBuffer;
        public float idleBreakCoolDownMax;
        public float idleBreakCoolDownMin;
        public bool ikFeetAdvancedOn;
        public bool ikFeetOn;
        public float ikFeetWeightBlendSpeed;
        public bool ikFootLockStepStationaryTurning;
        public float ikThreshold;
        public bool ikUpperBody;
        public float immediateHolsterBuffer;
        public float impactAdditionScalar;
        public float impactDecaySpeed;
        public float impactDecaySpeedFast;
        public float landingDelayRange;
        public float legHyperExtensionThreshold;
        public float lookAheadBlendSpeed;
        public float maxAdditiveOffsetMag;
        public float maxGroundHitRayCast;
        public float maxIKPoleWeightSupport;
        public float maxNormalizedSpeedQuickTurn;
        public float maxRateOfFire;
        public float maxSimSpeed;
        public float mechBankingBlendSpeed;
        public float mechIKBlendDeltaHolster;
        public float mechIKFootBlendSpeed;
        public bool mechIKMaintainRotation;
        public float mechIkBlendDeltaIntro;
        public float mechIkBlendDeltaIntroExcessive;
        public float mechIkBlendDeltaIntroHeavy;
        public float mechIkBlendDeltaOutro;
        public float mechIkBlendDeltaOutroExcessive;
        public float mechIkBlendDeltaOutroHeavy;
        public float mechIkBlendSpeed;
        public float mechRunSpeed;
        public float mechSprintSpeed;
        /// <summary>
        /// These two timing pairs start at (0, 0) when omitted, while meleeEffectTimings and
        /// meleePoseTimings start at (0, 1), so an omitted animation pair and an omitted effect
        /// pair do not match.
        /// </summary>
        public Vector2 meleeAnimationTimingsFallback;
        public Vector2 meleeAnimationTimingsStandard;
        public bool meleeCollisionInterpolation;
        public Vector3 meleeCollisionOffset;
        public Vector3 meleeCollisionOffsetFallback;
        public bool meleeCollisionOffsetOverride;
        public Vector3 meleeCollisionSize;
        public Vector3 meleeCollisionSizeFallback;
        public bool meleeCollisionSizeOverride;
        public bool meleeCollisionVisualization;
        public Vector2 meleePredictionRangeFallback;
        public Vector2 meleePredictionRangeStandard;
        public float meleeShockwaveHeightOffset;
        public float meleeSpeedThresholdLight;
        public float meleeSpeedThresholdMedium;
        public Vector3 meleeStandardCollisionSize;
        public float minNormalizedSpeedQuickTurn;
        public float minViableSpeedRatio;
        public float movementFactorDampMaxSpeed;
        public float movementFactorDampSmoothTime;
        public float movementFactorNegative;
        public float movementFactorPositive;
        public float paramDampenValue;
        public bool pilotPersonalityUsed;
        public float poseBlendSpeed;
        public float quickHolsterBuffer;
        public float recoilResetRotBlendOut;
        public float recoilTranslationDecayRate;
        public bool recoilUsed;
        public float rotSpeedChangeDistanceBasedTarget;
        public float rotSpeedThreshold;
        public float safeRotateDistanceThreshold;
        public bool secondaryEquipmentFacingForcedAny;
        public bool secondaryEquipmentFacingForcedArms;
        public bool secondaryEquipmentFacingSmooth;
        public float secondaryEquipmentFacingThreshold;
        public float shieldDriftDebugSqrThreshold;
        public float shortActionThreshold;
        public float sideUnholsterWindow;
        public float slidingActionLengthThreshold;
        public float slidingSpeedThreshold;
        public float targetedActionBuffer;
        public float targetedActionRootDelay;
        public float tiltLateralDampMaxSpeed;
        public float tiltLateralDampSmoothTime;
        public float tiltLateralInputDeadzone;
        public float tiltLateralInputLimit;
        public float tiltParallelDampMaxSpeed;
        public float tiltParallelDampSmoothTime;
        public float tiltParallelDecaySpeed;
        public float timeBetweenChainedActionsThreshold;
        /// <summary>
        /// Curves such as this one stay null unless the data defines them, so any code reading an
        /// AnimationCurve field here has to allow for null.
        /// </summary>
        public AnimationCurve timePreviewDash;
        public float timePreviewRemap;
        public float timePreviewSpeed;
        public AnimationCurve timeRemapDash;
        public float torsoIKMaxRotThreshold;
        public float transitionOutOfDashThreshold;
        public float transitionToSlidingThreshold;
        public float turretAudioAngularVelocityThreshold;
        public float twistTimeThreshold;
        public float upcomingMeleeThreshold;
        public float valuePopThreshold;
        public float vertAngleBlendPilot;
        /// <summary>
        /// From here some fields have initializers. This one, bankingMultiplier, braceRotRecoilMult
        /// and upperIKBlendBound start at 1, so data that omits them leaves them at 1, not 0.
        /// </summary>
        public float authoredConcussionAnimationLength = 1f;
        public float bankingMultiplier = 1f;
        public AnimationCurve bankingSpeedWarp;
        public float braceRotRecoilMult = 1f;
        public AnimationCurve dashTrajectoryAscent;
        public AnimationCurve dashTrajectoryDescent;
        public AnimationCurve dashTrajectoryFlat;
        public AnimationFilterRotationMode filterRotationMode;
        public AnimationCurve listenerPositionCurveCombat;
        public AnimationCurve listenerPositionCurveOverworld;
        /// <summary>
        /// With no initializer this reads 0, while upperIKBlendBound reads 1, so when both are
        /// omitted the pair spans 0 to 1.
        /// </summary>
        public float lowerIKBlendBound;
        public float upperIKBlendBound = 1f;
        /// <summary>
        /// Each of these four pairs starts at (0, 1) when the data leaves it out. A value given in
        /// the data replaces the whole vector.
        /// </summary>
        public Vector2 meleeEffectTimingsStandard = new Vector2 (0f, 1f);
        public Vector2 meleeEffectTimingsFallback = new Vector2 (0f, 1f);
        public Vector2 meleePoseTimingsStandard = new Vector2 (0f, 1f);
        public Vector2 meleePoseTimingsFallback = new Vector2 (0f, 1f);
        public float movementFollowMeleeThreshold;
        /// <summary>
        /// Starts at (1, 1), not at zero, when the data leaves it out.
        /// </summary>
        public Vector2 timePreviewFactors = new Vector2 (1f, 1f);
        public AnimationCurve timeRemapMeleeStandard;
        public AnimationCurve timeRemapMeleeFallback;
        public AnimationCurve timeTorsoTwistImpulse;
        public float twistTorsoMax;

        /// <summary>
        /// Shockwave presets loaded from Resources by path, by key.
        /// </summary>
        public SortedDictionary<string, string> shockwavePresetPaths = new SortedDictionary<string, string> ();

        /// <summary>
        /// Marked YamlIgnore and readonly, so the cache lives only with this instance and starts
        /// empty on each new one. It keeps every result fetched through GetShockwavePreset, null
        /// results included.
        /// </summary>
        [YamlIgnore]
        private readonly Dictionary<string, ShockwaveVisualPreset> shockwavePresetsLoaded = new Dictionary<string, ShockwaveVisualPreset> ();

        /// <summary>
        /// The shockwave preset under the key, loaded on first use; null for an unknown key.
        /// </summary>
        public ShockwaveVisualPreset GetShockwavePreset (string presetKey)
        {
            // An empty key returns null at once. This also keeps a null key away from
            // Dictionary.TryGetValue below, which throws ArgumentNullException on null.
            if (string.IsNullOrEmpty (presetKey))
                return null;
            // A cached key returns whatever was stored, even null, so a load that found nothing is
            // not retried. Example: if key "a" maps to a path with no asset, the first call loads
            // once and stores null, and every later call returns null here without touching
            // Resources.
            if (shockwavePresetsLoaded.TryGetValue (presetKey, out var preset))
                return preset;
            // A key with no path is not cached, so if it is later added to shockwavePresetPaths, a
            // later call still loads it. A null map also returns null.
            if (shockwavePresetPaths == null || !shockwavePresetPaths.TryGetValue (presetKey, out var path))
                return null;

            // Resources.Load returns null when no asset of this type is at the path, and that null
            // is cached like a found preset.
            preset = Resources.Load<ShockwaveVisualPreset> (path);
            // Keys cached here keep this first result. Later changes to shockwavePresetPaths for
            // the same key do not reach them.
            shockwavePresetsLoaded[presetKey] = preset;
            return preset;
        }
    }
}
