/*
 * Steers guided projectiles by turning a target point into yaw, pitch and throttle inputs whenever
 * the combat context's simulation time component is added or replaced. The collected entities only
 * act as a tick, and the work runs over a separate group of projectiles that carry guidance, PID
 * and rigidbody components. For each projectile, the guidance target position gets a growing
 * scramble offset while guidance is suspended and may be led by a velocity-compensation estimate.
 * It is then blended with a follow-factor point and measured in the projectile's local space to
 * feed the pitch and steering PIDs. The result is stored as ProjectileRigidbodyDriverInput, which
 * ProjectileRigidbodyDriverSystem turns into torque and force, and it also drives thrust effects,
 * audio sync values and optional debug drawing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Entitas;
using Rewired;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileGuidedControlSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private readonly IGroup<CombatEntity> group;
        /// <summary>
        /// Reused by GetEntities on each pass, so the group snapshot does not allocate, and
        /// entities can gain or lose components inside the loop (suspension removal, driver input
        /// replacement) without disturbing the iteration.
        /// </summary>
        List<CombatEntity> entityBuffer = new List<CombatEntity>();

        private Color colorTargetLocked = new Color(1f,0.4f,0.4f,0.75f);
        private Color colorTargetBlend = new Color(0.6f,0.6f,1f,1f);
        private Color colorTargetAir = new Color(0.4f, 0.7f, 0.9f,0.75f);
        private Color colorTargetVelocity = new Color(0.9f, 0.7f, 0.3f, 1f);

        private Color colorInputYaw = new Color(0.4f, 0.9f, 0.55f, 1f);
        private Color colorInputPitch = new Color(0.9f, 0.2f, 0.4f, 1f);
        private Color colorInputThrottle = new Color(0.4f, 0.7f, 0.9f, 1f);
        private Color colorInputBackground = new Color(0.3f, 0.3f, 0.3f, 1f);

        public ProjectileGuidedControlSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;

            // A projectile must carry every listed component plus at least one of a target entity
            // or a target position, or it is not steered here.
            group = combat.GetGroup(CombatMatcher.AllOf(
                CombatMatcher.Facing, 
                CombatMatcher.Position,
                
                CombatMatcher.DataLinkSubsystemProjectile,
                CombatMatcher.ProjectileGuidancePID,
                CombatMatcher.ProjectileGuidanceProgress,

                CombatMatcher.ProjectileGuidanceTargetBlend,
                CombatMatcher.ProjectileGuidanceTargetOffset,
                CombatMatcher.ProjectileGuidanceTargetPosition,

                CombatMatcher.AuthoritativeRigidbody)
                .AnyOf(
                CombatMatcher.ProjectileTargetEntity,
                CombatMatcher.ProjectileTargetPosition
                ));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        /// <summary>
        /// Entries that lost SimulationTime before Execute are dropped; the surviving list only
        /// signals that a tick happened.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            var entities2 = group.GetEntities(entityBuffer);

            float dt = combat.simulationDeltaTime.f;
            // A zero or negative step, as when the simulation is not advancing, skips the whole
            // pass and leaves every projectile's previous driver input in place.
            if (dt <= 0f)
                return;

            var uiDebug = DataShortcuts.uiDebug;
            var sim = DataShortcuts.sim;
            // Time over which the scramble offset ramps up to its full size; see scrambleT below.
            float suspendedTimeMax = sim.scrambleOffsetTime;
            float gameTime = combat.simulationTime.f;

            for (int i = 0; i < entities2.Count; i++)
            {
                var projectile = entities2[i];
                var dataProjectile = projectile.dataLinkSubsystemProjectile.data;
                // Projectiles without guidance data are skipped and keep whatever driver input
                // they already had.
                if (dataProjectile.guidanceData == null)
                    continue;

                var guidanceData = dataProjectile.guidanceData;

                // Position, forward and velocity come from the rigidbody's transform rather than
                // the Position and Facing components.
                var rb = projectile.authoritativeRigidbody.rb.rb;
                var velocity = rb.velocity;
                var tr = rb.transform;
                var projectilePos = tr.position;
                var projectileForward = tr.forward;

                float projectileSpeed = velocity.magnitude;
                // Progress is the value at which the guidance curves (target update, throttle
                // power) are sampled.
                float dstProgress = projectile.projectileGuidanceProgress.f;

                bool debugEval = DataShortcuts.uiDebug.showGuidanceData;
                if (debugEval && projectile.hasProjectileIndex)
                {
                    int indexProjectile = projectile.projectileIndex.index;
                    if (indexProjectile >= dataProjectile.debugIndexRange.x && indexProjectile <= dataProjectile.debugIndexRange.y)
                        debugEval = true;
                }

                // Working copy of the target; the scramble offset and velocity compensation below
                // change only this local value, not the component.
                var targetPosition = projectile.projectileGuidanceTargetPosition.v;

                var targetMovementAdjustment = Vector3.zero;
                bool scrambled = false;
                float scrambleT = 1f;

                if (projectile.hasProjectileGuidanceSuspended)
                {
                    var suspendedData = projectile.projectileGuidanceSuspended;
                    // A suspension with a non-positive duration neither expires nor scrambles
                    // here. Example: start 3.0 and duration 1.5 means the projectile is still
                    // scrambled at time 4.0, and at 4.5 the component is removed, so
                    // targetTransient below can turn true on that same tick.
                    if (suspendedData.duration > 0f)
                    {
                        float scrambleTime = gameTime - suspendedData.timeStart;
                        if (scrambleTime >= suspendedData.duration)
                        {
                            projectile.RemoveProjectileGuidanceSuspended();
                        }
                        else
                        {
                            scrambled = true;
                            // Example: scrambleOffsetTime 2 and 0.5 s elapsed give 0.25, so a
                            // quarter of the full offset is applied, reaching full size at 2 s.
                            scrambleT = Mathf.Clamp01(scrambleTime / suspendedTimeMax); 
                        }
                    }
                }

                // Scrambled is only true when the suspension component was kept above, so reading
                // its direction here is valid.
                if (scrambled && sim.scrambleOffsetUsed)
                {
                    var scramblePositionOffset = Vector3.zero;
                    // The offset is up times the vertical amount plus the suspension direction
                    // times the lateral amount, both scaled by scrambleT; vertical 10 at scrambleT
                    // 0.25 lifts the aim point by 2.5.
                    scramblePositionOffset += Vector3.up * (sim.scrambleOffsetVertical * scrambleT);
                    var offsetDirection = projectile.projectileGuidanceSuspended.direction;
                    scramblePositionOffset += offsetDirection * (sim.scrambleOffsetLateral * scrambleT);

                    if (debugEval)
                    {
                        // The red line shows the scramble shift, and the background line joins the
                        // aim point to the real target, or to a point 10 units ahead when no
                        // target resolves.
                        ShapesDrawer.DrawLine(targetPosition, targetPosition + scramblePositionOffset, uiDebug.colorDefaultRed);

                        var pointBackgroundPos = projectilePos + projectileForward * 10f;
                        if (projectile.hasProjectileTargetEntity)
                        {
                            var targetEntity = IDUtility.GetCombatEntity(projectile.projectileTargetEntity.combatID);
                            if (targetEntity != null)
                                pointBackgroundPos = targetEntity.GetCenterPoint();
                        }
                        else if (projectile.hasProjectileTargetPosition)
                            pointBackgroundPos = projectile.projectileTargetPosition.v;

                        ShapesDrawer.DrawLine(targetPosition, pointBackgroundPos, uiDebug.colorDefaultBackground);
                    }

                    // Everything after this aims at the displaced point, so distance checks,
                    // compensation and steering all follow the scrambled position.
                    targetPosition += scramblePositionOffset;
                }

                float distanceToTarget = Vector3.Distance(projectilePos, targetPosition);

                var motionDirection = (targetPosition - projectilePos);
                var motionDirectionNormalized = motionDirection.normalized;

                var directionCheck = guidanceData.directionCheck;
                // Once the target is closer than the check distance and the angle between nose and
                // line of sight is too wide (dot below threshold, e.g. threshold 0 with the target
                // behind), turning stops. Yaw and pitch are zeroed, throttle is kept, and the rest
                // of the pass (throttle recompute, effects, audio) is skipped for this projectile.
                if
                (
                    directionCheck != null &&
                    distanceToTarget < directionCheck.distance &&
                    Vector3.Dot(projectileForward, motionDirectionNormalized) < directionCheck.dotThreshold
                )
                {
                    // On a tick where the projectile has no driver input yet, nothing is written.
                    if (projectile.hasProjectileRigidbodyDriverInput)
                    {
                        float yawNeutral = 0f;
                        float pitchNeutral = 0f;
                        float throttle = projectile.projectileRigidbodyDriverInput.throttle;

                        projectile.ReplaceProjectileRigidbodyDriverInput(yawNeutral, pitchNeutral, throttle);
                    }

                    continue;
                }

                // Compensation needs a positive inner range and an outer range larger than it; any
                // other configuration disables it.
                bool velocityCompensationApplied = guidanceData.velocityCompensation != null && guidanceData.velocityCompensation.rangeLimit.x > 0f && guidanceData.velocityCompensation.rangeLimit.y > guidanceData.velocityCompensation.rangeLimit.x;

                // Decides whether the target's own velocity is led. It is false while guidance is
                // suspended, and with a target-update curve it is true only where the curve at
                // current progress exceeds 0.5.
                bool targetTransient = !projectile.hasProjectileGuidanceSuspended;
                if (targetTransient && guidanceData.inputTargetUpdate != null)
                    targetTransient = Mathf.Clamp01(guidanceData.inputTargetUpdate.Evaluate(dstProgress)) > 0.5f;

                // Iterations are clamped to 0..3, and 0 disables the block entirely.
                int velocityCompensationIterations = velocityCompensationApplied ? Mathf.Clamp(guidanceData.velocityCompensation.iterations, 0, 3) : 0;
                if (velocityCompensationApplied && velocityCompensationIterations > 0)
                {
                    var vcRange = guidanceData.velocityCompensation.rangeLimit;

                    float velocityCompensationScale = 0f;
                    // Scale is 1 inside the inner range and falls linearly to 0 at the outer
                    // range; with ranges 50 and 150 and a distance of 100 it is 1 - 50/100 = 0.5.
                    if (distanceToTarget < vcRange.x)
                        velocityCompensationScale = 1f;
                    else if (distanceToTarget < vcRange.y)
                    {
                        float distanceToRangeLimit = distanceToTarget - vcRange.x;
                        velocityCompensationScale = 1f - Mathf.Clamp01(distanceToRangeLimit / (vcRange.y - vcRange.x));
                    }
                    else
                        velocityCompensationScale = 0f;

                    if (velocityCompensationScale > 0f)
                    {
                        var targetEntity = projectile.hasProjectileTargetEntity ? IDUtility.GetCombatEntity(projectile.projectileTargetEntity.combatID) : null;
                        // Target velocity is zero when the target is not transient, no target
                        // entity resolves, or it has no Velocity component; the self-velocity term
                        // still applies.
                        var targetVelocity = targetTransient && targetEntity != null && targetEntity.hasVelocity ? targetEntity.velocity.v : Vector3.zero;

                        var selfVelocity = rb.velocity;
                        // Closing speed along the line of sight, used as the projectile speed when
                        // estimating time to target.
                        var selfVelocityProjected = Vector3.Project(selfVelocity, motionDirectionNormalized);
                        float selfVelocityForward = selfVelocityProjected.magnitude;
                        
                        // Projecting onto the plane normal to the line of sight keeps only the
                        // target's crossing motion. The lerp factor 0 uses the projectile's own
                        // velocity, and 1 uses that crossing velocity.
                        var targetVelocityProjected = Vector3.ProjectOnPlane(targetVelocity, -motionDirectionNormalized);
                        var selfVelocityCompensationIncrement = Vector3.Lerp(selfVelocity, targetVelocityProjected, guidanceData.velocityCompensation.selfVelocityProjection);

                        // Attempt to point a blend of self velocity and target velocity
                        var velocityCompensationDelta = targetVelocity * guidanceData.velocityCompensation.targetVelocityCompensation - selfVelocityCompensationIncrement * guidanceData.velocityCompensation.selfVelocityCompensation;
                        velocityCompensationDelta *= velocityCompensationScale;

                        // When the delta is roughly zero, targetMovementAdjustment stays zero, so
                        // the debug compensation line is not drawn either.
                        if (!UtilityMath.RoughlyEqual(velocityCompensationDelta.sqrMagnitude, 0f))
                        {
                            var targetPositionFuture = targetPosition;

                            // Each iteration recomputes time to target from the previous estimate;
                            // see GetFutureTargetPosition.
                            for (int j = 0; j < velocityCompensationIterations; j++)
                            {
                                targetPositionFuture = GetFutureTargetPosition(projectilePos, targetPosition, targetPositionFuture, velocityCompensationDelta, selfVelocityForward);
                            }
                            // The applied shift is kept so the debug view can draw it.
                            targetMovementAdjustment = (targetPositionFuture - targetPosition);
                            targetPosition += targetMovementAdjustment;
                        }
                    }
                }

                float pitchTargetRaw;
                float yawTargetRaw;

                // Steering aims at a synthetic point built from the horizontal direction to the
                // target; the real target only takes over through the blend below.
                var targetPosFlat = UtilityVector3.Flatten(targetPosition - projectilePos);
                var targetPosFlatNormalized = targetPosFlat.normalized;

                float directionVertical;
                float directionLateral;

                // The vertical factor becomes the absolute world height of the synthetic point,
                // not an offset from the projectile, and the lateral factor is a sideways
                // distance.
                var targetFollowFactors = projectile.projectileTargetFollowFactors;
                directionVertical = targetFollowFactors.vertical;
                directionLateral = targetFollowFactors.lateral;

                // Example: projectile at (0,5,0), target straight ahead along +z and vertical
                // factor 20 give a target point of (0,20,10).
                var targetFlat = projectilePos + targetPosFlatNormalized * 10f;
                var targetPoint = new Vector3(targetFlat.x, directionVertical, targetFlat.z);

                if (!UtilityMath.RoughlyEqual(directionLateral, 0f))
                {
                    // Cross(up, dir) is the horizontal perpendicular, which is +x for a direction
                    // of +z. The direction used is the one computed before velocity compensation.
                    // Left subtracts the offset and Right adds it, while Interleaved adds it for
                    // even projectile indices and subtracts it for odd ones, with a missing index
                    // counting as 0. Any other mode applies no offset.
                    var pointDirection = Vector3.Cross(Vector3.up, motionDirectionNormalized);

                    var inputPointLateralMode = guidanceData.inputTargetPointLateralMode;
                    if (inputPointLateralMode == LateralOffsetMode.Left)
                    {
                        targetPoint -= pointDirection * directionLateral;
                    }
                    else if (inputPointLateralMode == LateralOffsetMode.Right)
                    {
                        targetPoint += pointDirection * directionLateral;
                    }
                    else if (inputPointLateralMode == LateralOffsetMode.Interleaved)
                    {
                        float pointDirectionMult = (projectile.hasProjectileIndex ? projectile.projectileIndex.index : 0) % 2 == 0 ? 1f : -1f;
                        targetPoint += pointDirection * pointDirectionMult * directionLateral;
                    }
                }

                var guidanceBlend = projectile.projectileGuidanceTargetBlend.f;
                // Blend 0 steers at the follow-factor point, 1 at the actual target, and 0.5
                // halfway between.
                var targetPointBlended = Vector3.Lerp(targetPoint, targetPosition, guidanceBlend);
                // In the transform's local space +z is ahead, +x right and +y up, which the angle
                // and throttle math below relies on.
                var targetPointProjected = tr.InverseTransformPoint(targetPointBlended);

                if (debugEval)
                {
                    motionDirection = (targetPoint - projectilePos);
                    var motionDirectionFixed = motionDirection.normalized;
                    var targetDebugAdjustedFinal1 = projectilePos + motionDirectionFixed * 10f;

                    motionDirection = (targetPointBlended - projectilePos);
                    var motionDirectionBlended = motionDirection.normalized;
                    var targetDebugAdjustedFinal2 = projectilePos + motionDirectionBlended * 10f;

                    motionDirection = (targetPosition - projectilePos);
                    var motionDirectionActual = motionDirection.normalized;
                    var targetDebugActual = projectilePos + motionDirectionActual * 10f;

                    var colorTargetFinal = DataShortcuts.uiDebug.colorDefaultBackground;
                    ShapesDrawer.DrawLine(projectilePos, targetPointBlended, colorTargetFinal);

                    if (targetMovementAdjustment != Vector3.zero)
                    {
                        ShapesDrawer.DrawLineHighlighted(targetPointBlended - targetMovementAdjustment, targetPointBlended, DataShortcuts.uiDebug.colorInputVelocityComp);
                    }

                    // Only exclusive proximity fuses tracking an entity get a line, drawn from the
                    // fuse reference point toward the projectile with the length of the fuse
                    // distance.
                    if (projectile.isProjectileProximityFuse && dataProjectile.fuseProximity != null && dataProjectile.fuseProximity.targetExclusive)
                    {
                        var fuseRefPos = ProjectileProximityFuseSystem.GetFuseReferencePos(projectile, out bool fuseTracking);
                        if (fuseTracking)
                        {
                            float distance = dataProjectile.fuseProximity.distance;
                            var fuseRefPosEdge = Vector3.MoveTowards(fuseRefPos, projectilePos, distance);
                            ShapesDrawer.DrawLine(fuseRefPos, fuseRefPosEdge, DataShortcuts.uiDebug.colorInputFuseProximity);
                        }
                    }
                }

                // The pitch angle is measured in the local y-z plane in radians: local (0,10,10)
                // gives π/4, and a point straight ahead gives 0. The PID output is clamped to ±1
                // before being used as driver input.
                pitchTargetRaw = Mathf.Atan2(targetPointProjected.y, targetPointProjected.z);
                var pitch = projectile.projectileGuidancePID.pitchPID.GetCorrection(pitchTargetRaw, dt);
                pitch = Mathf.Clamp(pitch, -1f, 1f);

                // The yaw angle is measured the same way in the local x-z plane.
                yawTargetRaw = Mathf.Atan2(targetPointProjected.x, targetPointProjected.z);
                var yaw = projectile.projectileGuidancePID.steeringPID.GetCorrection(yawTargetRaw, dt);
                yaw = Mathf.Clamp(yaw, -1f, 1f);

                // The dot with local forward is the cosine of the angle off the nose, and anything
                // at or behind 90 degrees becomes 0.
                var throttleDot = Vector3.Dot(targetPointProjected.normalized, Vector3.forward);
                throttleDot = Mathf.Max(0f, throttleDot);
                var throttleDotPower = guidanceData.inputThrottleDotPowerScale;
                if (guidanceData.inputThrottleDotPower != null)
                    throttleDotPower *= guidanceData.inputThrottleDotPower.Evaluate(dstProgress);

                // The power is floored at 0.01, and the result is remapped from the minimum
                // acceleration (itself floored at 0.01) up to 1. Example: dot 0.5 and power 2 give
                // 0.25, and with a minimum of 0.2 the throttle is 0.2 + 0.8 × 0.25 = 0.4. A target
                // behind the nose yields the minimum.
                float driverThrottle = Mathf.Pow(throttleDot, Mathf.Max(0.01f, throttleDotPower));
                driverThrottle = Mathf.Clamp01(Mathf.Lerp(Mathf.Max(0.01f, guidanceData.driverAccelerationMin), 1f, driverThrottle));

                // ProjectileRigidbodyDriverSystem consumes this to apply torque and thrust.
                projectile.ReplaceProjectileRigidbodyDriverInput(yaw, pitch, driverThrottle);

                var assetLink = projectile.hasAssetLink ? projectile.assetLink.instance : null;
                if (assetLink != null && assetLink.fxHelperProjectile != null)
                    assetLink.fxHelperProjectile.SetThrust(driverThrottle);

                if (debugEval)
                {
                    // Draws gray right, up and back axes 5 units long, overlaid with bars scaled
                    // by the yaw, pitch and throttle values.
                    var projectileLength = 5f;

                    var lineRight = tr.right * projectileLength;
                    var lineUp = tr.up * projectileLength;
                    var lineForward = tr.forward * projectileLength;

                    ShapesDrawer.DrawLine(projectilePos - lineRight, projectilePos + lineRight, uiDebug.colorDefaultBackground);
                    ShapesDrawer.DrawLine(projectilePos - lineUp, projectilePos + lineUp, uiDebug.colorDefaultBackground);
                    ShapesDrawer.DrawLine(projectilePos, projectilePos - lineForward, uiDebug.colorDefaultBackground);

                    ShapesDrawer.DrawLineHighlighted(projectilePos, projectilePos + lineRight * yaw, uiDebug.colorInputYaw);
                    ShapesDrawer.DrawLineHighlighted(projectilePos, projectilePos + lineUp * pitch, uiDebug.colorInputPitch);
                    ShapesDrawer.DrawLineHighlighted(projectilePos, projectilePos - lineForward * driverThrottle, uiDebug.colorInputThrottle);
                }

                var guidanceAudio = dataProjectile.guidanceAudio;
                if (guidanceAudio != null)
                {
                    // The sum of yaw and pitch is clamped to 0..1 and halved before the power
                    // curve. Yaw 0.6 with pitch 0.8 gives 0.5, while yaw -0.5 with pitch 0.2 gives
                    // 0.
                    float angularVelocityFactor = Mathf.Clamp01(yaw + pitch) * 0.5f;
                    angularVelocityFactor = Mathf.Pow(angularVelocityFactor, guidanceAudio.syncPowerAngularVelocity);
                    AudioUtility.CreateLinkedAudioSyncUpdate("missile_angular_velocity", angularVelocityFactor, tr);

                    // Proximity is synced only when the inner range is below the outer and the
                    // outer is positive. It is 1 inside the inner range and falls linearly to 0 at
                    // the outer, so ranges 20 and 100 at a distance of 60 give 0.5.
                    if (guidanceAudio.syncProximityRange.x < guidanceAudio.syncProximityRange.y && guidanceAudio.syncProximityRange.y > 0f)
                    {
                        float proximity = 0f;
                        if (distanceToTarget < guidanceAudio.syncProximityRange.x)
                            proximity = 1f;
                        else if (distanceToTarget < guidanceAudio.syncProximityRange.y)
                        {
                            float distanceToRangeLimit = distanceToTarget - guidanceAudio.syncProximityRange.x;
                            proximity = 1f - Mathf.Clamp01(distanceToRangeLimit / (guidanceAudio.syncProximityRange.y - guidanceAudio.syncProximityRange.x));
                        }
                        else
                            proximity = 0f;

                        AudioUtility.CreateLinkedAudioSyncUpdate("missile_proximity_to_unit", proximity, tr);
                    }
                }
            }
        }

        /// <summary>
        /// Performs one lead step. Time to target is the distance to the previous estimate divided
        /// by speed, capped at 1 s, and 0 when speed is not positive. The result is always the
        /// original position plus the passed compensation delta times that time, so iterations
        /// refine the time rather than accumulate offsets. Example: 50 units at speed 100 gives 0.5
        /// s, so a delta of (10,0,0) shifts the point by 5 on x; at 300 units the cap gives a shift
        /// of 10.
        /// </summary>
        Vector3 GetFutureTargetPosition(Vector3 startPos, Vector3 targetPosOriginal, Vector3 targetPosFuture, Vector3 targetVelocity, float projectileSpeed)
        {
            float distanceToTarget = Vector3.Distance(startPos, targetPosFuture);
            float timeToTarget = projectileSpeed > 0 ? distanceToTarget / projectileSpeed : 0;
            timeToTarget = Mathf.Min(timeToTarget, 1f);

            targetPosFuture = targetPosOriginal + targetVelocity * timeToTarget;

            return targetPosFuture;
        }
    }
}
