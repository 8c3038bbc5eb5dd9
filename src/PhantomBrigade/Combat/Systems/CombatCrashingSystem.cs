/*
 * Each simulation tick, this moves every crashing unit with its own kinematics instead of normal
 * movement. The unit's flattened velocity is clamped and damped by unit class, and its rotation is
 * driven by a damped angular velocity. A downward sphere cast then either settles the unit onto a
 * walkable surface, stops it on a steep one, or makes it fall toward the ground with accelerating
 * vertical speed, dealing fall damage on landing. Positions outside the map are pushed back to the
 * edge and the velocity is reflected. An animation timer decides when the puppet gets up or stays
 * down. The resulting velocity and angular velocity are written back, so the next tick continues
 * from them.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using RootMotion.Dynamics;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatCrashingSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext _combat;
        private readonly IGroup<CombatEntity> crashingEntitiesGroup;
        /// <summary>
        /// Reused each tick, so GetEntities fills this list instead of allocating a new one.
        /// </summary>
        private List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public CombatCrashingSystem(Contexts contexts) : base(contexts.combat)
        {
            _combat = contexts.combat;
            crashingEntitiesGroup = contexts.combat.GetGroup(CombatMatcher.AllOf(
                    CombatMatcher.UnitTag, 
                    CombatMatcher.Crashing,
                    CombatMatcher.Velocity,
                    CombatMatcher.AngularVelocity, 
                    CombatMatcher.Position,
                    CombatMatcher.Rotation)
                .NoneOf(CombatMatcher.Destroyed));
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity) {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float simulationTime = _combat.simulationTime.f;
            var deltaTime = _combat.simulationDeltaTime.f;
            var crashingEntities = crashingEntitiesGroup.GetEntities(entityBuffer);

            // Falls back to the camera bounds when the combat context has no map bounds.
            var map = _combat.hasMapBounds ? _combat.mapBounds.b : GameCameraSystem.GetBounds();
        
            for (int i = 0; i < crashingEntities.Count; i++)
            {
                var entity = crashingEntities[i];
                if (entity.isCrashing)
                {
                    PersistentEntity unitPersistent = entity.GetLinkedPersistentEntity();
                    if (unitPersistent != null)
                    {
                        // Unit classes other than mech and tank keep zero damping, which gives a
                        // damping factor of 1, so velocities carry over undamped.
                        float angularDamping = 0;
                        float linearDamping = 0;
                    
                        if (string.Equals(unitPersistent.dataKeyUnitClass.s, UnitClassKeys.mech))
                        {
                            angularDamping = DataShortcuts.sim.mechAngularDamping;
                            linearDamping = DataShortcuts.sim.mechLinearDamping;
                        }
                    
                        if (string.Equals(unitPersistent.dataKeyUnitClass.s, UnitClassKeys.tank))
                        {
                            angularDamping = DataShortcuts.sim.tankAngularDamping;
                            linearDamping = DataShortcuts.sim.tankLinearDamping;
                        }
                    
                        // The per-tick factor is Clamp01(1 - dt * damping). For example, dt 0.1
                        // and damping 2 give 0.8, a 20% loss this tick. A very large dt * damping
                        // clamps to 0 instead of reversing the spin.
                        var lastAngularVelocity = entity.angularVelocity.v * Mathf.Clamp01(1 - (deltaTime * angularDamping));
                        // The flattened velocity is capped at the crashing speed limit before
                        // linear damping, so no crash slides faster than that limit.
                        var addtionalVelocity = Vector3.ClampMagnitude(entity.velocity.v.Flatten(), DataShortcuts.sim.crashingVelocityLimit) * Mathf.Clamp01(1 - (deltaTime * linearDamping));

                        Vector3 originalPosition = entity.position.v;
                        Vector3 targetPosition = entity.position.v + addtionalVelocity * deltaTime;

                        // The cast starts above the unit by a configured offset, so the ground is
                        // still found when the unit sits slightly inside it.
                        Vector3 rayStart = originalPosition + Vector3.up * DataShortcuts.sim.crashingGroundRayOffset;
                        Ray ray = new Ray(rayStart, Vector3.down);

                        RaycastHit hit;
                        float radius = DataShortcuts.sim.crashingGroundCastRadius;
                        // If nothing is hit within 100 units, no vertical handling runs and the
                        // unit only moves horizontally this tick.
                        if (Physics.SphereCast(ray, radius, out hit, 100.0f, LayerMasks.environmentAndDebrisMask))
                        {
                            var groundPoint = hit.point;

                            // A negative height difference means the unit is below the hit
                            // surface. Vertical speed is zeroed and the surface slope decides what
                            // happens next.
                            if (originalPosition.y - groundPoint.y < 0)
                            {
                                entity.ReplaceVelocityVertical(0f);
                                var normalDotCheck = DataShortcuts.sim.crashingSlopeGroundingThreshold; 
                                // The surface counts as walkable when the dot of its normal with
                                // up exceeds the threshold. On a steeper surface the else branch
                                // freezes the unit completely.
                                if (Vector3.Dot(hit.normal, Vector3.up) > normalDotCheck)
                                {
                                    if (entity.velocity.v.sqrMagnitude > 0)
                                    {
                                        var dampingGround = DataShortcuts.sim.crashingGroundDecelerationRate*deltaTime;
                                        // Lerp clamps its t value to 0..1. For example, rate 5 and
                                        // dt 0.1 give t 0.5, which halves the velocity this tick;
                                        // any rate * dt of 1 or more stops it at once.
                                        var addtional2 = Vector3.Lerp(entity.velocity.v, Vector3.zero, dampingGround);
                                        entity.ReplaceVelocity(addtional2);
                                    }
                                    entity.ReplaceAngularVelocity(Vector3.zero);
                                    lastAngularVelocity = Vector3.zero;
                                    // The unit is pulled toward the ground point by its current
                                    // speed times dt, so a stationary unit is not moved up.
                                    targetPosition = Vector3.MoveTowards( entity.position.v,groundPoint,entity.velocity.v.magnitude * deltaTime);
                                }
                                else
                                {
                                    entity.ReplaceVelocity(Vector3.zero);
                                    entity.ReplaceAngularVelocity(Vector3.zero);
                                    addtionalVelocity = Vector3.zero;
                                    lastAngularVelocity = Vector3.zero;
                                    targetPosition = entity.position.v;
                                }
                            }
                            else if (Vector3.Distance(rayStart, hit.point) > DataShortcuts.sim.crashingGroundRayThreshold)
                            {
                                // Reached when the ground is farther than the threshold below the
                                // ray start. The unit falls with a vertical speed that is stored
                                // as an absolute value and builds up each tick.
                                var velocityVertical = entity.hasVelocityVertical ? Mathf.Abs(entity.velocityVertical.f) : 0f;

                                // The limit is kept at least 1, so the damage ratio below never
                                // divides by zero.
                                var velocityLimit = Mathf.Max(DataShortcuts.sim.verticalVelocityLimit, 1f);
                                var velocityGain = DataShortcuts.sim.verticalVelocityGain;

                                // Speed moves toward the limit by gain * dt. For example, limit
                                // 20, gain 10 and dt 0.1 raise 0 to 1, so the unit drops 0.1 units
                                // this tick.
                                velocityVertical = Mathf.MoveTowards(velocityVertical, velocityLimit, deltaTime * velocityGain);
                                entity.ReplaceVelocityVertical(velocityVertical);

                                var verticalMovementDistance = deltaTime * velocityVertical;
                                targetPosition = Vector3.MoveTowards(targetPosition, groundPoint, verticalMovementDistance);

                                // Landing counts once the target is within 0.1 units of the ground
                                // point (squared distance 0.01).
                                bool hasCalculatedGroundedPosition = (groundPoint - targetPosition).sqrMagnitude < 0.01f;

                                if (hasCalculatedGroundedPosition)
                                {
                                    entity.ReplaceVelocityVertical(0f);

                                    float velocityDamageThreshold = DataShortcuts.sim.verticalVelocityDamageThreshold;

                                    // Only landings faster than the damage threshold deal damage;
                                    // slower ones just clear the vertical speed.
                                    var velocityCheck = velocityVertical > velocityDamageThreshold;
                                    if (velocityCheck)
                                    {
                                        // Damage scales with the unit's combined cached hp and
                                        // barrier stats, not with its current remaining health.
                                        float hp = DataHelperStats.GetCachedStatForUnit("hp", unitPersistent) +
                                                   DataHelperStats.GetCachedStatForUnit("barrier", unitPersistent);

                                        var environmentalDamageScalar = string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s) ? DataShortcuts.sim.mechEnvironmentDamageScalar : DataShortcuts.sim.vehicleEnvironmentDamageScalar;
                                        
                                        // The ratio is speed over limit. For example, hp 800 plus
                                        // barrier 200, scalar 0.1 and speed 15 of limit 20 give
                                        // 1000 * 0.1 * 0.75 = 75 damage.
                                        var fallDamage = velocityVertical / velocityLimit;
                                        var damageAmount = Mathf.RoundToInt(hp * environmentalDamageScalar * fallDamage);

                                        // The fall is delivered as a contact collision damage
                                        // event created with the unit's id, placed at the ground
                                        // point and marked as splash.
                                        var fallDamagePackage = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactCollision, entity.id.id);
                                        fallDamagePackage.AddFacing(entity.hasFacing ? entity.facing.v : Vector3.forward);
                                        fallDamagePackage.AddPosition(groundPoint);
                                        fallDamagePackage.isDamageSplash = true;
                                        fallDamagePackage.AddInflictedDamage(damageAmount);

                                        AudioUtility.CreateAudioEvent("impact_mech_ground", groundPoint);
                                        var pos = groundPoint + entity.GetCenterOffset();
                                        AssetPoolUtility.ActivateInstance("fx_unit_generic_crash", pos, fallDamagePackage.facing.v);
                                    }
                                }
                            }
                        }
                        
                        // Outside the map, the unit is moved to the closest edge point at its
                        // current height. Its velocity is reflected off the direction from the
                        // unit toward that edge, so it bounces back in.
                        if (!map.Contains(targetPosition))
                        {
                            Vector3 edgePosition = map.ClosestPoint(targetPosition);
                            Vector3 outwardsDirection = Utilities.GetDirection(entity.position.v, edgePosition);
                            addtionalVelocity = Vector3.Reflect(addtionalVelocity, outwardsDirection);
                            targetPosition = new Vector3(edgePosition.x, targetPosition.y, edgePosition.z);
                        }
                        
                        // PositionTarget is kept equal to Position, so the crash position is the
                        // one both components report.
                        entity.ReplacePosition(targetPosition);
                        entity.ReplacePositionTarget(targetPosition);

                        // Angular velocity is applied as Euler angles times dt, multiplied on the
                        // right, so it rotates the unit in its own local frame. Both direction
                        // targets then follow the new forward.
                        var rot = entity.rotation.q * Quaternion.Euler(lastAngularVelocity * deltaTime);
                        var forward = rot * Vector3.forward;
                        entity.ReplaceRotation(rot);
                        entity.ReplaceDirectionTargetPrimary(forward, 0f);
                        entity.ReplaceDirectionTargetSecondary(forward, 0f);

                        if (entity.hasAnimationTimer)
                        {
                            // The timer field is increased in place instead of through a replace
                            // call.
                            entity.animationTimer.f += deltaTime;

                            float animationTimePassed = entity.animationTimer.f;
                            
                            float crashTime = DataShortcuts.sim.crashingDuration;
                            float getUpTime = DataShortcuts.anim.authoredGetUpAnimationLength;
                            // Get-up begins when the timer reaches crashingDuration minus
                            // getUpLength minus 0.01, so the get-up animation ends with the crash.
                            // For example, a 5 s crash and a 2 s get-up trigger at 2.99 s.
                            if (crashTime - getUpTime - animationTimePassed < 0.01f)
                            {
                                entity.RemoveAnimationTimer();
                                if (entity.hasMechAnimationView)
                                {
                                    if (entity.isMovementRepairScheduled)
                                    {
                                        // Planned movement is repaired only for entities flagged
                                        // for it, before the unit gets up.
                                        ActionUtility.RepairPlannedMovement(entity);
                                    }
                                
                                    // Zeroed so the final write-back below stops all sliding and
                                    // spin once get-up starts.
                                    addtionalVelocity = Vector3.zero;
                                    lastAngularVelocity = Vector3.zero;
                                
                                    CombatPuppetView getUpPuppet = entity.puppetView.view;
                                    if (getUpPuppet != null)
                                    {
                                        PersistentEntity pilot = unitPersistent.GetLinkedPilot();
                                        // A non-functional, wrecked, pilotless or ejected unit
                                        // stays down. Otherwise the puppet is set to get up and
                                        // made kinematic and alive, which takes it out of ragdoll.
                                        if (!unitPersistent.isFunctional || unitPersistent.isWrecked || pilot == null || pilot.isEjected)
                                            getUpPuppet.puppetBehaviour.getUpState = BehaviourPuppet.GetUpState.Unresponsive;
                                        else
                                        {
                                            getUpPuppet.puppetBehaviour.getUpState = BehaviourPuppet.GetUpState.GettingUp;

                                            if (getUpPuppet.puppetMaster != null)
                                            {
                                                getUpPuppet.puppetMaster.mode = PuppetMaster.Mode.Kinematic;
                                                getUpPuppet.puppetMaster.state = PuppetMaster.State.Alive;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else if(!entity.hasMechAnimationView) // No animation to sync
                        {
                            // Without an animation view or timer, velocity is scaled by 0.75 * dt
                            // each tick. For example, dt 0.1 gives a factor of 0.075, so motion
                            // dies out within a few ticks; only linear speed is snapped to zero
                            // below 0.01.
                            addtionalVelocity *= 0.75f * deltaTime;
                            lastAngularVelocity *= 0.75f * deltaTime;
                        
                            if (addtionalVelocity.magnitude <= 0.01f)
                                addtionalVelocity = Vector3.zero;
                        }
                        else if (entity.hasMechAnimationView && entity.puppetView.view != null)
                        {
                            // With an animation view but no timer left, a unit that can't act is
                            // forced into a dead, active ragdoll. Unlike the concussion path,
                            // there is no already-dead check, so this is reapplied every tick.
                            PersistentEntity pilot = unitPersistent.GetLinkedPilot();

                            if (!unitPersistent.isFunctional || unitPersistent.isWrecked || pilot == null || pilot.isEjected)
                            {
                                var crashAnimationView = entity.mechAnimationView.view;
                                var crashPuppet = entity.puppetView.view;
                                if (crashAnimationView != null)
                                {
                                    crashPuppet.puppetBehaviour.crashState = BehaviourPuppet.CrashState.onCrashStart;

                                    crashPuppet.puppetBehaviour.getUpState = BehaviourPuppet.GetUpState.Unresponsive;

                                    if (crashAnimationView.puppet != null)
                                    {
                                        crashAnimationView.puppet.stateSettings.enableInternalCollisionsOnKill = true;
                                        crashAnimationView.puppet.stateSettings.enableAngularLimitsOnKill = true;
                                        crashAnimationView.puppet.mode = PuppetMaster.Mode.Active;
                                        crashAnimationView.puppet.state = PuppetMaster.State.Dead;
                                    }
                                }
                            }
                        }

                        // VelocityDirection is updated only for nonzero velocity, because
                        // normalizing a zero vector gives zero and would overwrite the last
                        // heading.
                        entity.ReplaceVelocity(addtionalVelocity);
                        if (addtionalVelocity.sqrMagnitude > 0)
                            entity.ReplaceVelocityDirection(addtionalVelocity.normalized);
                        entity.ReplaceAngularVelocity(lastAngularVelocity);
                    }
                }  
            }
        }
    }
}
