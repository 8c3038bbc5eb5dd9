/*
 * These helpers let units settle onto the ground. IsUnitGrounded sphere-casts down from above a
 * position and reports whether the surface lies within a distance threshold, along with the point
 * it hit. ProgressToGround builds up a stored vertical speed toward a limit and steps the unit
 * toward that point. On arrival it resets the speed and can call TryApplyingFallDamage, which
 * turns a fast landing into a contact collision damage event with sound and a crash effect.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public static class UnitFallingUtility
    {
        public static bool IsUnitGrounded(
            Vector3 position, 
            float rayOffset,
            float sphereCastRadius,
            float distanceThreshold,
            out Vector3 positionGrounded)
        {
            Vector3 rayStart = position + Vector3.up * rayOffset;
            Ray ray = new Ray(rayStart, Vector3.down);

            // A unit counts as grounded by default: if the cast hits nothing within 100 units, the
            // result is true and positionGrounded stays the input position.
            bool isGrounded = true;
            positionGrounded = position;
            
            RaycastHit hit;
            if (Physics.SphereCast(ray, sphereCastRadius, out hit, 100.0f, LayerMasks.environmentAndDebrisMask))
            {
                float distance = Vector3.Distance(rayStart, hit.point);
                positionGrounded = hit.point;
                // The distance is measured from the raised ray start, so the threshold must cover
                // rayOffset. For example, offset 2 with the ground 1 unit below the unit gives a
                // distance of about 3, which is not grounded for a threshold of 2.5.
                if (distance > distanceThreshold)
                    isGrounded = false;
            }

            return isGrounded;
        }

        public static void ProgressToGround(
            CombatEntity unitCombat,
            Vector3 positionCurrent,
            Vector3 positionGrounded,
            float deltaTime,
            bool damageOnHit,
            bool modifyTargetPosition)
        {
            // Stored vertical speed is read as an absolute value and starts from 0 when the
            // component is missing.
            float velocityVertical = unitCombat.hasVelocityVertical ? Mathf.Abs(unitCombat.velocityVertical.f) : 0f;

            float velocityLimit = Mathf.Max(DataShortcuts.sim.verticalVelocityLimit, 1f);
            float velocityGain = DataShortcuts.sim.verticalVelocityGain;

            // For example, limit 20, gain 40 and dt 0.05 add 2 units per second each tick until
            // the limit is reached.
            velocityVertical = Mathf.MoveTowards(velocityVertical, velocityLimit, deltaTime * velocityGain);
            unitCombat.ReplaceVelocityVertical(velocityVertical);

            float verticalMovementDistance = deltaTime * velocityVertical;
            Vector3 targetPosition = Vector3.MoveTowards(positionCurrent, positionGrounded, verticalMovementDistance);

            // The unit counts as landed once the step ends within 0.1 units of the ground point.
            bool hasCalculatedGroundedPosition = (positionGrounded - targetPosition).sqrMagnitude < 0.01f;

            if (hasCalculatedGroundedPosition)
            {
                unitCombat.ReplaceVelocityVertical(0f);

                // Damage is only checked on the landing tick, with the speed from this step,
                // before it is cleared.
                if (damageOnHit)
                {
                    float velocityDamageThreshold = DataShortcuts.sim.verticalVelocityDamageThreshold;
                    PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
                    TryApplyingFallDamage(unitCombat, unitPersistent, velocityVertical, velocityDamageThreshold, velocityLimit, positionGrounded);
                }
            }

            // Only PositionTarget is moved, never Position. When this flag is false, the computed
            // step is used only for the landing check.
            if (modifyTargetPosition)
            {
                unitCombat.ReplacePositionTarget(targetPosition);
            }
        }

        public static void TryApplyingFallDamage(CombatEntity unitCombat, PersistentEntity unitPersistent, float velocityVertical, float velocityDamageThreshold, float velocityLimit, Vector3 positionGrounded)
        {
            if (unitCombat == null || unitPersistent == null)
                return;

            // Landings at or below the threshold deal no damage and play no impact effects.
            bool velocityCheck = velocityVertical > velocityDamageThreshold;
            
            if (velocityCheck)
            {
                float hp = DataHelperStats.GetCachedStatForUnit("hp", unitPersistent) +
                           DataHelperStats.GetCachedStatForUnit("barrier", unitPersistent);

                var environmentalDamageScalar = string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s) ? DataShortcuts.sim.mechEnvironmentDamageScalar : DataShortcuts.sim.vehicleEnvironmentDamageScalar;
                
                // For example, hp plus barrier of 1000, scalar 0.1 and speed 10 of limit 20 give
                // 1000 * 0.1 * 0.5 = 50 damage.
                var fallDamage = velocityVertical / velocityLimit;
                var damageAmount = Mathf.RoundToInt(hp * environmentalDamageScalar * fallDamage);

                var fallDamagePackage = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactCollision, unitCombat.id.id);
                fallDamagePackage.AddFacing(unitCombat.hasFacing ? unitCombat.facing.v : Vector3.forward);
                fallDamagePackage.AddPosition(positionGrounded);
                fallDamagePackage.isDamageSplash = true;
                fallDamagePackage.AddInflictedDamage(damageAmount);

                // The sound plays at the ground point, while the crash effect is raised by the
                // unit's center offset and faces along the damage event's facing.
                AudioUtility.CreateAudioEvent("impact_mech_ground", positionGrounded);
                var pos = positionGrounded + unitCombat.GetCenterOffset();
                AssetPoolUtility.ActivateInstance("fx_unit_generic_crash", pos, fallDamagePackage.facing.v);
            }
        }
    }
}
