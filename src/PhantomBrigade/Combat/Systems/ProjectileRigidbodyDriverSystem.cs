/*
 * Applies the yaw, pitch and throttle inputs that ProjectileGuidedControlSystem writes to each
 * guided projectile's rigidbody, triggered by simulation time changes. Each pass zeroes the
 * projectile's roll and applies yaw and pitch as relative torque, scaled by the step and an
 * optional steering curve over guidance progress. It then builds one velocity change from thrust
 * along the nose, an optional lift term that turns velocity toward the nose, and drag that rises
 * when the projectile slides sideways. Every torque and force uses ForceMode.VelocityChange, so
 * mass has no effect.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using Rewired;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileRigidbodyDriverSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private readonly IGroup<CombatEntity> group;
        List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public ProjectileRigidbodyDriverSystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;

            this.group = combat.GetGroup(CombatMatcher.AllOf(
                CombatMatcher.DataLinkSubsystemProjectile,
                CombatMatcher.ProjectileRigidbodyDriverInput,
                CombatMatcher.ProjectileGuidanceProgress,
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

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            var dt = combat.simulationDeltaTime.f;
            // A zero or negative step skips all projectiles, so no torque or force is applied.
            if (dt <= 0f)
                return;

            var entitiesProjectile = group.GetEntities(entityBuffer);
            for (int i = 0; i < entitiesProjectile.Count; i++)
            {
                var projectile = entitiesProjectile[i];
                var guidanceData = projectile.dataLinkSubsystemProjectile.data.guidanceData;
                if (guidanceData == null)
                    continue;

                var rb = projectile.authoritativeRigidbody.rb.rb;
                var tr = rb.transform;

                float inputYaw = projectile.projectileRigidbodyDriverInput.yaw;
                float inputPitch = projectile.projectileRigidbodyDriverInput.pitch;
                float inputThrottle = projectile.projectileRigidbodyDriverInput.throttle;

                float progress = projectile.projectileGuidanceProgress.f;

                var localEulerAngles = tr.localEulerAngles;
                // Roll is reset every pass so the pitch and yaw torques act about level axes.
                tr.localEulerAngles = new Vector3(localEulerAngles.x, localEulerAngles.y, 0f);

                // A missing steering curve means full authority; otherwise the curve is clamped to
                // 0..1 at current progress. Scaling by dt keeps the turn rate per second
                // independent of step size.
                float steeringInput = guidanceData.inputSteering != null ? Mathf.Clamp01(guidanceData.inputSteering.Evaluate(progress)) : 1f;
                float driverPitchForceValue = inputPitch * guidanceData.driverPitchForce * dt * steeringInput;
                // Yaw input is negated before being applied as torque about the local y axis.
                float driverSteeringForceValue = -inputYaw * guidanceData.driverSteeringForce * dt * steeringInput;

                var driverSteeringForce = new Vector3(driverPitchForceValue, driverSteeringForceValue, 0f);
                rb.AddRelativeTorque(driverSteeringForce, ForceMode.VelocityChange);

                float throttleInput = guidanceData.inputThrottle != null ? Mathf.Clamp01(guidanceData.inputThrottle.Evaluate(progress)) : 1f;
                float driverThrottleForceValue = inputThrottle * guidanceData.driverAccelerationForce * dt * throttleInput;
                var driverAcceleration = tr.forward * driverThrottleForceValue;

                var velocity = rb.velocity;
                // A zero velocity has no direction, so lift and drag are skipped and only thrust
                // applies.
                if (velocity.sqrMagnitude > 0f)
                {
                    var velocityDirNormalized = velocity.normalized;
                    var trForward = tr.forward;

                    // Alignment runs from 1 with velocity along the nose down to 0 when sideways;
                    // backward motion also counts as 0.
                    float velocityForward = Mathf.Max(0f, Vector3.Dot(trForward, velocityDirNormalized));
                    float drag = guidanceData.rigidbodyDrag;
                    // Squared alignment picks the drag: aligned uses the base drag, sideways uses
                    // the larger of drag and drift drag. Example: alignment 0.5 gives t 0.25, so
                    // drag 1 and drift 4 give 3.25.
                    float dragRigidbody = Mathf.Lerp(Mathf.Max(drag, guidanceData.rigidbodyDriftDrag), drag, velocityForward * velocityForward);

                    // Train of thought on lift: simplified approach makes the model airbourne as soon as thrust is applied but results in linear movement control and somewhat realistic aerial motion
                    // Alternative would be to operate on the lift factor directly to lerp between two versions of the projected velocity while preserving some aerial movement when the engine thrust is off but the projectile is still moving
                    if (velocityForward < 0.99f && guidanceData.rigidbodyLift > 0f)
                    {
                        // Takes the velocity component along the nose, scaled by min(1, lift) ×
                        // dt, removes that magnitude along the current velocity and adds it along
                        // the nose. Velocity turns toward the nose; with lift 1 and dt 0.02, 2% of
                        // that component is redirected per pass.
                        var velocityForwardProjected = Vector3.Project(velocity, trForward);
                        velocityForwardProjected *= Mathf.Min(1f, guidanceData.rigidbodyLift) * dt;

                        driverAcceleration += -velocityDirNormalized * velocityForwardProjected.magnitude;
                        driverAcceleration += velocityForwardProjected;
                    }

                    // This equals -velocity × min(1, dt × drag); dt 0.02 with drag 5 removes 10%
                    // of velocity, and the clamp keeps drag from reversing motion.
                    var dragForce = velocity * Mathf.Max(0f, 1 - dt * dragRigidbody) - velocity;
                    driverAcceleration += dragForce;
                }

                // Thrust, lift and drag are applied together as one velocity change.
                rb.AddForce(driverAcceleration, ForceMode.VelocityChange);
            }
        }
    }
}
