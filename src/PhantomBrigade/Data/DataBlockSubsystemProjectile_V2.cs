/*
 * Defines the projectile configuration blocks read from YAML, together with the curve math used at
 * runtime. The main block gathers many sub-blocks. Before writing, it has the falloff block, the
 * UI trajectory and any curve-typed guidance inputs copy their AnimationCurveContainer into a
 * serializable field. After reading, it stores the parent subsystem and rebuilds those containers.
 * Other blocks work out arrival time from distance, a projected arc position, a distance-based
 * damage multiplier and guidance values over normalized time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;
using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    public class DataBlockSubsystemProjectile_V2
    {
        [Tooltip("What range of projectiles in a volley should receive guidance visualizations (gizmos showing all the control outputs, velocity compensation, predicted target position etc.). Set to [0,0] to only show first projectile, to [0, 2] to show first 3 projectiles, and so on.")]
        public Vector2Int debugIndexRange;

        public DataBlockSubsystemProjectileVisual visual;
        public DataBlockSubsystemProjectileAudio audio;
        public DataBlockFloat damageDelay;
        public DataBlockSubsystemProjectileDistribution distribution;
        public DataBlockSubsystemProjectileRange range;
        public DataBlockSubsystemProjectileFragmentation fragmentation;
        public DataBlockSubsystemProjectileFragmentationDelayed fragmentationDelayed;
        public DataBlockProjectileDamageFalloff falloff;
        public DataBlockProjectileDamageFalloffGlobal falloffGlobal;
        public DataBlockProjectileAnimationFade animationFade;
        public DataBlockProjectileBallistics ballistics;
        public DataBlockProjectileProximityFuse fuseProximity;
        public DataBlockProjectileHitResponse hitResponse;
        public DataBlockProjectileSplashDamage splashDamage;
        public DataBlockProjectileSplashImpact splashImpact;
        public DataBlockGuidanceData guidanceData;
        public DataBlockProjectileAudioGuidance guidanceAudio;
        public DataBlockSubsystemStatusBuildup statusBuildup;

        public DataBlockUITrajectory uiTrajectory;
        public DataBlockFloat uiSpeedAverage;
        public DataBlockFloat01 uiCoverageWeight;
        public DataBlockFloat01 uiOptimumThreshold;

        /// <summary>
        /// Not read from YAML. It is assigned only by OnAfterDeserialization, so it stays null
        /// until that call has run.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        [HideInInspector]
        public DataContainerSubsystem parentSubsystem;

        /// <summary>
        /// Call this before writing. Null sub-blocks are skipped, as are guidance inputs that are
        /// not curves, since constant and linear inputs hold only plain numbers.
        /// </summary>
        public void OnBeforeSerialization()
        {
            // Custom serialization code that's necessary as an addition to the default serializer because it's unable to write anything wrapped in AnimationCurve or Gradient

            falloff?.OnBeforeSerialization();
            uiTrajectory?.OnBeforeSerialization();

            // Each of these eight guidance inputs is converted only when its runtime type is
            // DataBlockGuidanceInputCurve.
            var gd = guidanceData;
            if (gd != null)
            {
                if (gd.inputTargetPointLateral is DataBlockGuidanceInputCurve gd_tpl_curve)
                    gd_tpl_curve.OnBeforeSerialization();

                if (gd.inputTargetHeight is DataBlockGuidanceInputCurve gd_th_curve)
                    gd_th_curve.OnBeforeSerialization();

                if (gd.inputTargetBlend is DataBlockGuidanceInputCurve gd_tb_curve)
                    gd_tb_curve.OnBeforeSerialization();

                if (gd.inputTargetUpdate is DataBlockGuidanceInputCurve gd_tu_curve)
                    gd_tu_curve.OnBeforeSerialization();

                if (gd.inputTargetOffset is DataBlockGuidanceInputCurve gd_to_curve)
                    gd_to_curve.OnBeforeSerialization();

                if (gd.inputSteering is DataBlockGuidanceInputCurve gd_s_curve)
                    gd_s_curve.OnBeforeSerialization();

                if (gd.inputThrottle is DataBlockGuidanceInputCurve gd_t_curve)
                    gd_t_curve.OnBeforeSerialization();

                if (gd.inputThrottleDotPower is DataBlockGuidanceInputCurve gd_dp_curve)
                    gd_dp_curve.OnBeforeSerialization();
            }
        }

        /// <summary>
        /// Call this after loading. It checks the same blocks and inputs as OnBeforeSerialization,
        /// so a curve input added to one method must be added to the other, or its curve will be
        /// saved but never rebuilt, or the reverse.
        /// </summary>
        public void OnAfterDeserialization(DataContainerSubsystem parentSubsystem)
        {
            // Custom serialization code that's necessary as an addition to the default serializer because it's unable to write anything wrapped in AnimationCurve or Gradient

            this.parentSubsystem = parentSubsystem;

            falloff?.OnAfterDeserialization();
            uiTrajectory?.OnAfterDeserialization();

            var gd = guidanceData;
            if (gd != null)
            {
                if (gd.inputTargetPointLateral is DataBlockGuidanceInputCurve gd_tpl_curve)
                    gd_tpl_curve.OnAfterDeserialization();

                if (gd.inputTargetHeight is DataBlockGuidanceInputCurve gd_th_curve)
                    gd_th_curve.OnAfterDeserialization();

                if (gd.inputTargetBlend is DataBlockGuidanceInputCurve gd_tb_curve)
                    gd_tb_curve.OnAfterDeserialization();

                if (gd.inputTargetUpdate is DataBlockGuidanceInputCurve gd_tu_curve)
                    gd_tu_curve.OnAfterDeserialization();

                if (gd.inputTargetOffset is DataBlockGuidanceInputCurve gd_to_curve)
                    gd_to_curve.OnAfterDeserialization();

                if (gd.inputSteering is DataBlockGuidanceInputCurve gd_s_curve)
                    gd_s_curve.OnAfterDeserialization();

                if (gd.inputThrottle is DataBlockGuidanceInputCurve gd_t_curve)
                    gd_t_curve.OnAfterDeserialization();

                if (gd.inputThrottleDotPower is DataBlockGuidanceInputCurve gd_dp_curve)
                    gd_dp_curve.OnAfterDeserialization();
            }
        }
    }

    /// <summary>
    /// Shapes the trajectory preview shown in the UI. It maps distance to arrival time, and flight
    /// progress to a position lifted by a height curve.
    /// </summary>
    public class DataBlockUITrajectory
    {
        /// <summary>
        /// Multiplies the height curve's output in GetProjectedPosition, so a curve peaking at 1
        /// lifts the preview by 20 units at the default scale.
        /// </summary>
        public float scale = 20f;
        public float fixedAreaDistance = 30f;
        public float fixedAreaTime = 0f;

        /// <summary>
        /// Arrival times at 50, 100 and 150 distance units, read by GetArrivalTime in the order x,
        /// y, z.
        /// </summary>
        public Vector3 arrivalTimes = new Vector3(1f, 2f, 3f);

        /// <summary>
        /// Used at runtime only. Its data reaches YAML through curveSerialized, which is written
        /// under the key "curve".
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public AnimationCurveContainer curve = new AnimationCurveContainer();

        [HideInInspector]
        [YamlDotNet.Serialization.YamlMember(Alias = "curve")]
        public AnimationCurveSerialized curveSerialized;

        public void OnBeforeSerialization()
        {
            if (curve != null)
                curveSerialized = curve.curve;
        }

        public void OnAfterDeserialization()
        {
            // If no serialized curve was loaded, curve is left as it was.
            if (curveSerialized != null)
                curve = new AnimationCurveContainer(curveSerialized);
        }

        /// <summary>
        /// Piecewise-linear lookup: 0 at distance 0, then x, y and z at 50, 100 and 150. For
        /// example, with the defaults (1, 2, 3) a distance of 75 gives t0 = 0.5 and a time of 1.5.
        /// </summary>
        public float GetArrivalTime(float distance)
        {
            if (distance <= 0f)
                return 0f;

            if (distance < 50f)
            {
                float t0 = distance / 50f;
                return Mathf.Lerp(0f, arrivalTimes.x, t0);
            }
            else if (distance < 100f)
            {
                float t0 = (distance - 50f) / 50f;
                return Mathf.Lerp(arrivalTimes.x, arrivalTimes.y, t0);
            }
            else if (distance < 150f)
            {
                float t0 = (distance - 100f) / 50f;
                return Mathf.Lerp(arrivalTimes.y, arrivalTimes.z, t0);
            }
            else
            {
                float dBeyondLimit = distance - 150f;
                float tBeyondLimit = arrivalTimes.z - arrivalTimes.y;

                // If z is below y, extending the last segment would make time run backwards, so
                // the result is held at z.
                if (tBeyondLimit < 0f)
                    return arrivalTimes.z;

                // These steps amount to z + dBeyond * (z - y) / 50, which continues the last
                // segment's rate. With the defaults, 200 gives dBeyond 50 and a result of 3 + 1 =
                // 4.
                float speedBeyondLimit = 1.0f / tBeyondLimit;
                float dTotalExtraSegment = 50f / speedBeyondLimit;
                return arrivalTimes.z + (dBeyondLimit / dTotalExtraSegment);
            }
        }

        /// <summary>
        /// projProgress is the fraction of distanceToTarget already flown. The first fixedAreaDist
        /// units map onto curve time from 0 to fixedAreaTime, and the rest map from fixedAreaTime
        /// to 1. Example with the defaults (30, 0): progress 0.5 toward a target 130 away gives 65
        /// traveled, which is past the fixed area, so time = (65 - 30) / 100 = 0.35.
        /// </summary>
        public Vector3 GetProjectedPosition(float projProgress, float distanceToTarget, Vector3 firingPos, Vector3 targetPos)
        {
            float distanceTraveled = projProgress * distanceToTarget;

            // The floor of 1 keeps the division on the next lines from dividing by zero when
            // fixedAreaDistance is 0 or negative.
            float fixedAreaDist = Mathf.Max(1f, fixedAreaDistance);
            float fixedAreaTimeNormalized = Mathf.Clamp01(fixedAreaTime);

            float distanceOutsideFixedArea = distanceToTarget - fixedAreaDist;

            float valBeforeFixed = distanceTraveled / fixedAreaDist;
            valBeforeFixed = Mathf.Clamp01(UtilityMath.RemapToRange(valBeforeFixed, 0, 1, 0, fixedAreaTimeNormalized));

            float valAfterFixed = (distanceTraveled - fixedAreaDist) / distanceOutsideFixedArea;
            valAfterFixed = Mathf.Clamp01(UtilityMath.RemapToRange(valAfterFixed, 0, 1, fixedAreaTimeNormalized, 1f));

            // Both values are always computed, but only the one for the current side of the fixed
            // area is used.
            float projTime = distanceTraveled < fixedAreaDist ? valBeforeFixed : valAfterFixed;

            var projPosBasic = Vector3.Lerp(firingPos, targetPos, projTime);
            // The curve adds height only, so the path's horizontal track stays on the straight
            // line from firingPos to targetPos.
            var heightAdditive = curve.curve.Evaluate(projTime) * scale;
            return new Vector3(projPosBasic.x, projPosBasic.y + heightAdditive, projPosBasic.z);
        }
    }

    /// <summary>
    /// The curve is written to YAML under the key "damageFalloff". The two methods below copy it to
    /// and from the runtime container, in the same way as the UI trajectory.
    /// </summary>
    public class DataBlockProjectileDamageFalloff
    {
        public bool animated = true;

        [YamlDotNet.Serialization.YamlIgnore]
        public AnimationCurveContainer curve = new AnimationCurveContainer();

        [HideInInspector]
        [YamlDotNet.Serialization.YamlMember(Alias = "damageFalloff")]
        public AnimationCurveSerialized curveSerialized;

        public void OnBeforeSerialization()
        {
            if (curve != null)
                curveSerialized = curve.curve;
        }

        public void OnAfterDeserialization()
        {
            if (curveSerialized != null)
                curve = new AnimationCurveContainer(curveSerialized);
        }
    }

    public class DataBlockProjectileDamageFalloffGlobal
    {
        public float rangeStart = 50f;
        public float gradientSize = 50f;
        public float exponent = 1f;

        public bool rangeStartFromStat = false;

        /// <summary>
        /// Returns 1 up to rangeFrom, then falls to 0 across gradSize. For example, with the
        /// defaults a distance of 75 gives (75 - 50) / 50 = 0.5 and a multiplier of 0.5. With
        /// exponent 2 that becomes 1 - 0.25 = 0.75.
        /// </summary>
        public float GetDamageMultiplier(float rangeMaxStat, float distance)
        {
            // The floor of 1 guards the division below against a zero or negative gradientSize.
            float gradSize = Mathf.Max(1f, gradientSize);

            // When rangeStartFromStat is true, rangeStart is an offset beyond the stat range. For
            // example, a stat of 100 plus 50 means falloff begins at 150.
            float rangeFrom = rangeStartFromStat ? rangeMaxStat + rangeStart : rangeStart;

            float damageMpt = Mathf.Clamp01((distance - rangeFrom) / gradSize);

            // An exponent of roughly 1 would leave the value unchanged, so the Pow call is
            // skipped.
            if (!UtilityMath.RoughlyEqual(exponent, 1f))
                damageMpt = Mathf.Pow(damageMpt, exponent);

            return 1f - damageMpt;
        }
    }

    public class DataBlockProjectileBallistics
    {
        public float lateralSpeed = 10f;
        public float arcPeak = 10f;
    }

    public class DataBlockProjectileHitResponse
    {
        public bool unitHitDestruction = true;
        public bool envHitDestruction = true;
        public bool propHitDestruction = false;

        public bool envHitTrigger = true;
        public float envHitAlignmentAmount = 0f;
    }

    public class DataBlockProjectileAudioGuidance
    {
        IEnumerable<string> GetAudioKeys()
        {
            return PhantomBrigade.Game.AudioEvents.GetKeys();
        }

        public string soundOnLaunch;
        public string soundOnPriming;
        public string soundOnExpiration;

        public Vector2 syncProximityRange = new Vector2(12f, 24f);
        public float syncPowerAngularVelocity = 1f;
        public float syncSize = 1f;
    }

    public class DataBlockProjectileAnimation
    {
        public float durationReveal = 0.25f;
        public float durationFinish = 0.25f;
    }

    public class DataBlockProjectileAnimationFade
    {
        public float speed = 4f;
        public float distance = 3f;
    }

    public class DataBlockGuidanceInputConstant : IDataBlockGuidanceInput
    {
        public float value;

        #region Interface
        public float Evaluate(float timeNormalized)
        {
            return value;
        }
        #endregion
    }

    public class DataBlockGuidanceInputLinear : IDataBlockGuidanceInput
    {
        public float valueFrom;
        public float valueTo = 1;
        public Vector2 timeRange = new Vector2(0, 1);

        #region Interface
        /// <summary>
        /// Holds valueFrom at or before timeRange.x and valueTo at or after timeRange.y, and
        /// interpolates linearly in between. For example, with a range of (0.2, 0.6), a time of 0.4
        /// gives a blend of 0.5. If x is not below y, the two early returns settle every input, so
        /// the remap never sees an empty range.
        /// </summary>
        public float Evaluate(float timeNormalized)
        {
            if (timeNormalized <= timeRange.x)
                return valueFrom;

            if (timeNormalized >= timeRange.y)
                return valueTo;

            float blend = UtilityMath.RemapTo01(timeNormalized, timeRange.x, timeRange.y);
            return Mathf.Lerp(valueFrom, valueTo, blend);
        }
        #endregion
    }

    /// <summary>
    /// The curve is written under the key "curve". This class converts itself, and
    /// DataBlockSubsystemProjectile_V2 calls it for each guidance input that holds this type.
    /// </summary>
    public class DataBlockGuidanceInputCurve : IDataBlockGuidanceInput
    {
        [YamlDotNet.Serialization.YamlIgnore]
        public AnimationCurveContainer curve = new AnimationCurveContainer();

        [YamlDotNet.Serialization.YamlMember(Alias = "curve")]
        [HideInInspector]
        public AnimationCurveSerialized curveSerialized;

        #region Interface
        public float Evaluate(float timeNormalized)
        {
            return curve.GetCurveSample(timeNormalized);
        }

        public void OnBeforeSerialization()
        {
            // Both the container and its inner curve are checked here, so a container without a
            // curve leaves curveSerialized untouched.
            if (curve?.curve != null)
                curveSerialized = curve.curve;
        }

        public void OnAfterDeserialization()
        {
            if (curveSerialized != null)
                curve = new AnimationCurveContainer(curveSerialized);
        }
        #endregion
    }

    public class DataBlockGuidanceDirectionCheck
    {
        public float dotThreshold = -1f;
        public float distance = 50f;
    }
}
