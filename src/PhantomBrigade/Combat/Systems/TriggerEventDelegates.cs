/*
 * Trigger callbacks for combat unit collisions and mech foot animation, plus helpers that force a
 * unit's transform. The impact callbacks receive the entity holding the trigger event, whose
 * triggerOther is the collider touched, and a data entity whose combat parent is the unit
 * involved; the collider's layer picks the branch. Unit-to-unit contacts pass through
 * UnitImpactEnter or UnitImpactStay into ProcessMultiUnitCollision. That method crashes the less
 * stable unit, deals contact damage on a cooldown and pushes crashing units apart. Crashing units
 * meeting scenery go through EnvironmentCollision, which damages both the unit and the area and
 * deflects the unit. The only static state is the per-frame bookkeeping read by IsEventAllowed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
    public static class TriggerEventDelegates
    {
        /// <summary>
        /// Frame number at which the foot event lists were last cleared, compared with
        /// Time.frameCount in IsEventAllowed.
        /// </summary>
        private static int eventFrameLast;
        
        /// <summary>
        /// A pod touching the environment layer damages the area at the collider's position by the
        /// environmental impact damage, rounded to an integer. A pod touching another impact
        /// trigger crashes both its own parent and that trigger's owner on a random side, skipping
        /// any unit already crashing.
        /// </summary>
        public static void PodImpactEnter(CombatEntity sourceEntity, CombatEntity dataEntity)
        {
            if (sourceEntity.triggerOther.c.gameObject.layer == LayerMasks.environmentLayerID)
            {
                CombatSceneHelper.ins.areaManager.ApplyDamageToPosition(sourceEntity.triggerOther.c.transform.position, Mathf.RoundToInt(DataShortcuts.sim.environmentalImpactDamage));
            }

            if (sourceEntity.triggerOther.c.gameObject.layer == LayerMasks.impactTriggersLayerID)
            {
                var combatParent = IDUtility.GetCombatParent(dataEntity);
                if (combatParent != null)
                {
                    if (!combatParent.isCrashing)
                        ActionUtility.CrashEntity(combatParent, Utilities.RandomChoice("right", "left"), Contexts.sharedInstance.combat.simulationTime.f);
                }
                
                CombatTriggerListener kTriggerListener = sourceEntity.triggerOther.c.gameObject.GetComponent<CombatTriggerListener>();
                // Without a listener on the other collider, only the pod's own parent is crashed.
                if (kTriggerListener == null)
                    return;
                
                CombatEntity kParentEntity = kTriggerListener.GetParentEntity();
                if (kParentEntity != null)
                {
                    if (!kParentEntity.isCrashing)
                        ActionUtility.CrashEntity(kParentEntity, Utilities.RandomChoice("right", "left"), Contexts.sharedInstance.combat.simulationTime.f);
                }
            }
        }

        /// <summary>
        /// Reports a unit brushing a prop to the area manager. Sway defaults to forward with zero
        /// magnitude, which is what is sent when there is no unit or it is moving slowly; units
        /// tagged uncollideable leave the prop untouched.
        /// </summary>
        private static void PropCollision(CombatEntity sourceEntity, CombatEntity unitEntity)
        {
            if (sourceEntity.triggerOther.c.gameObject.layer != LayerMasks.propLayerID)
                return;

            int objectID = sourceEntity.triggerOther.c.GetInstanceID();
            Vector3 objectPos = sourceEntity.triggerOther.c.transform.position;

            Vector3 swayDir = Vector3.forward;
            float swayMag = 0f;

            if (unitEntity != null)
            {
                if (ScenarioUtility.IsUnitTagged(unitEntity, "flag_uncollideable"))
                    return;
                
                // sqrMagnitude above 1 is the same as a speed above 1, without the square root.
                if (unitEntity.hasVelocity && unitEntity.velocity.v.sqrMagnitude > 1f && unitEntity.hasVelocityDirection)
                {
                    swayDir = unitEntity.velocityDirection.v;
                    swayMag = unitEntity.velocity.v.magnitude;
                }
            }

            float swayCoefficient = 1f;
            
            Area.AreaManager.OnPropImpactFromUnit(objectID, objectPos, swayDir, swayCoefficient, swayMag);
        }

        /// <summary>
        /// Checks for collisions between units and environment rather than only units, allows mechs to crash into trees etc.
        /// </summary>
        private static void EnvironmentCollision(CombatEntity eventEntity, CombatEntity dataEntity)
        {
            CombatEntity linkTarget = IDUtility.GetCombatParent(dataEntity);
            if (linkTarget == null)
            {
                return;
            }

            float deltaTime = Contexts.sharedInstance.combat.simulationDeltaTime.f;

            if (eventEntity.triggerOther.c.gameObject.layer == LayerMasks.environmentLayerID)
            {
                // Only units already crashing interact with environment colliders here; a unit
                // merely walking into scenery is ignored.
                if (!linkTarget.isCrashing)
                    return;
                    
                Vector3 unitPos = linkTarget.position.v;
                Vector3 unitVelocity = linkTarget.velocity.v;
                Vector3 unitVelocityFlat = UtilityVector3.FlattenAndNormalize(linkTarget.velocity.v);
                
                var triggerOther = (eventEntity.triggerOther.c as Collider);
                Vector3 collisionLocation = triggerOther.transform.position;

                Vector3 collisionVector = Utilities.GetDirection(unitPos, eventEntity.triggerOther.c.transform.position);
                Vector3 collisionVectorFlat = UtilityVector3.Flatten(collisionVector);

                // For mesh colliders the contact is taken as one unit ahead along the flat
                // velocity, and the normal as the reversed flat velocity.
                if (triggerOther is MeshCollider)
                {
                    // Getting an actual estimated collision location on mesh colliders is really expensive
                    collisionLocation = unitPos + unitVelocityFlat;
                    collisionVector = collisionVectorFlat = -unitVelocityFlat;
                }
                else
                if (collisionLocation.y < unitPos.y - 0.5f)
                {
                    // For other colliders, any whose origin sits more than half a unit below the
                    // unit is ignored. With the unit at y 5, a collider at y 4.4 returns here
                    // while one at 4.6 goes on.
                    return;
                }

                // A collider straight above or below leaves no horizontal component, so no
                // deflection direction can be formed.
                if (UtilityMath.RoughlyEqual(collisionVectorFlat.sqrMagnitude, 0f))
                    return;
                
                collisionVectorFlat = collisionVectorFlat.normalized;
                
                Debug.DrawLine(unitPos, unitPos + Vector3.up * 3f, Color.yellow, 1f);
                Debug.DrawLine(unitPos, unitPos + collisionVector * 3f, Color.yellow, 1f);

                float crashImpactVelocity = unitVelocity.magnitude;
                // Deflection direction: the velocity reflected about the flat normal, then
                // flattened to unit length. Its magnitude is reapplied later from
                // crashImpactVelocity.
                Vector3 velocityNew = UtilityVector3.FlattenAndNormalize(Vector3.Reflect(unitVelocity, collisionVectorFlat));
                PersistentEntity linkPersistent = IDUtility.GetLinkedPersistentEntity(linkTarget);

                // Contact damage to the unit happens at most once per cooldown and only for active
                // units. The flag and cooldown are set before the damage event is built.
                if (!linkTarget.hasTakenEnvironmentalCrashDamage && !linkTarget.hasEnvironmentalCrashDamageCooldown && ScenarioUtility.IsUnitActive(linkPersistent, linkTarget))
                {
                    linkTarget.hasTakenEnvironmentalCrashDamage = true;
                    linkTarget.ReplaceEnvironmentalCrashDamageCooldown(DataShortcuts.sim.environmentalDamageCooldown);
                    
                    AudioUtility.CreateAudioEvent("impact_mech_ground", unitPos);

                    CombatEntity damageEvent = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactCollision, linkTarget.id.id);
                    damageEvent.AddFacing(collisionVectorFlat);
                    damageEvent.AddPosition(collisionLocation);
                    damageEvent.isDamageSplash = true;
                    damageEvent.AddTriggerOther(eventEntity.triggerOther.c);

                    PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(linkTarget);
                    float statHealth = DataHelperStats.GetCachedStatForUnit("hp", unitPersistent);
                    float statBarrier = DataHelperStats.GetCachedStatForUnit("barrier", unitPersistent);
                    // Damage is a fraction of total hp plus barrier: 800 + 200 with a scalar of
                    // 0.05 gives 50. Mechs and all other classes use separate scalars.
                    float environmentDamageScalar = unitPersistent.dataKeyUnitClass.s == UnitClassKeys.mech ? DataShortcuts.sim.mechEnvironmentDamageScalar : DataShortcuts.sim.vehicleEnvironmentDamageScalar;
                    damageEvent.AddInflictedDamage(Mathf.RoundToInt((statHealth + statBarrier) * environmentDamageScalar));
                }

                float environmentHealthStart = 0f;
                float environmentHealthEnd = 0f;

                // A collider whose origin is below the unit's position stops here, after any unit
                // damage. Colliders between half a unit below and level with the unit therefore
                // hurt the unit but neither damage the area nor deflect it.
                if (eventEntity.triggerOther.c.transform.position.y < unitPos.y)
                {
                    return;
                }

                // On indestructible points the velocity is replaced outright: the deflection
                // direction times coefficient times speed, so speed 10 with coefficient 0.6 gives
                // 6.
                if (Area.AreaManager.IsPointIndestructible(collisionLocation))
                {
                    linkTarget.ReplaceVelocity(velocityNew * (DataShortcuts.sim.crashingImpactCoefficient * crashImpactVelocity));
                    return;
                }

                // Area damage needs the persistent link and its blueprint.
                if (linkPersistent == null || !linkPersistent.hasDataLinkUnitBlueprint)
                    return;

                var mass = UnitUtilities.RemapUnitPhysicsMass(linkTarget.mass.f);
                // Area damage grows with remapped mass, impact speed and frame delta, so 10 × 2 ×
                // 5 × 0.02 gives 2 for that frame. Inactive units scale it by the inactive
                // modifier.
                float environmentImpactDamage = DataShortcuts.sim.environmentalImpactDamage * mass * crashImpactVelocity * deltaTime;

                if (!ScenarioUtility.IsUnitActive(linkPersistent, linkTarget))
                    environmentImpactDamage *= DataShortcuts.sim.environmentalInactiveImpactDamageModifier;
                
                int roundedImpactDamage = Mathf.RoundToInt(environmentImpactDamage);

                // Integrity is sampled at collisionLocation while damage is applied at the
                // collider's position; for mesh colliders these are different points.
                environmentHealthStart = CombatSceneHelper.ins.areaManager.GetPointIntegrity(collisionLocation);
                CombatSceneHelper.ins.areaManager.ApplyDamageToPosition(eventEntity.triggerOther.c.transform.position, roundedImpactDamage);
                environmentHealthEnd = CombatSceneHelper.ins.areaManager.GetPointIntegrity(collisionLocation);
                
                // If the point still has integrity, a small push along the deflection direction,
                // scaled by frame delta, is added to the current velocity instead of replacing it.
                if (!Mathf.Approximately(environmentHealthEnd, 0))
                {
                    Vector3 velocityActive = unitVelocity + velocityNew * DataShortcuts.sim.crashingImpactCoefficient * deltaTime * crashImpactVelocity;
                    
                    linkTarget.ReplaceVelocity(velocityActive);
                }
                else if (!Mathf.Approximately(environmentHealthStart, environmentHealthEnd))
                {
                    // If the point broke this frame, the unit's crash-damage flag is cleared so a
                    // later hit can damage it again once the cooldown allows, then the same push
                    // is applied. A point already at zero before the hit leaves velocity
                    // unchanged.
                    linkTarget.hasTakenEnvironmentalCrashDamage = false;
                    Vector3 velocityActive = unitVelocity + velocityNew * DataShortcuts.sim.crashingImpactCoefficient * deltaTime * crashImpactVelocity;
                    
                    linkTarget.ReplaceVelocity(velocityActive);
                }
            }
        }
        
        /// <summary>
        /// Sets position and position target to the same point. With forceAnimation, a mech's
        /// animation is updated at once, using time 0 and scale 0 when the combat context lacks
        /// those components.
        /// </summary>
        public static void ForceUnitPosition(this CombatEntity unitCombat, Vector3 pos, bool forceAnimation = false)
        {
            unitCombat.ReplacePosition(pos);
            unitCombat.ReplacePositionTarget(pos);
            
            if (forceAnimation && unitCombat.hasMechAnimationView)
            {
                var combat = Contexts.sharedInstance.combat;
                float time = combat.hasSimulationTime ? combat.simulationTime.f : 0f;
                float scale = combat.hasSimulationTimeScale ? combat.simulationTimeScale.f : 0f;
                MechAnimationSystem.UpdateUnit(unitCombat, 1f, time, scale, true);
            }
        }
        
        /// <summary>
        /// Besides position, aligns both rotations, the target facing and both direction targets to
        /// dir, with the rotation built around world up.
        /// </summary>
        public static void ForceUnitTransform(this CombatEntity unitCombat, Vector3 pos, Vector3 dir, bool forceAnimation = false)
        {
            Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
            
            unitCombat.ReplacePosition(pos);
            unitCombat.ReplacePositionTarget(pos);
            unitCombat.ReplaceRotation(rot);
            unitCombat.ReplaceSecondaryRotation(rot);
            unitCombat.ReplaceTargetFacing(dir);
            unitCombat.ReplaceDirectionTargetPrimary(dir, 0f);
            unitCombat.ReplaceDirectionTargetSecondary(dir, 0f);

            if (forceAnimation && unitCombat.hasMechAnimationView)
            {
                var combat = Contexts.sharedInstance.combat;
                float time = combat.hasSimulationTime ? combat.simulationTime.f : 0f;
                float scale = combat.hasSimulationTimeScale ? combat.simulationTimeScale.f : 0f;
                MechAnimationSystem.UpdateUnit(unitCombat, 1f, time, scale, true);
            }
        }

        /// <summary>
        /// The prop and environment handlers run first, even when there is no parent unit.
        /// Unit-to-unit handling needs a parent and an impact-trigger collider.
        /// </summary>
        public static void UnitImpactEnter(CombatEntity eventEntity, CombatEntity dataEntity)
        {
            CombatEntity parent = IDUtility.GetCombatParent(dataEntity);

            PropCollision(eventEntity, parent);
            EnvironmentCollision(eventEntity, dataEntity);
            
            if (parent == null)
                return;
            
            if (eventEntity.triggerOther.c.gameObject.layer == LayerMasks.impactTriggersLayerID)
            {
                CombatTriggerListener kTriggerListener = eventEntity.triggerOther.c.gameObject.GetComponent<CombatTriggerListener>();
                CombatEntity secondaryImpactor = null;

                if (kTriggerListener != null)
                {
                    secondaryImpactor = kTriggerListener.GetParentEntity();
                }

                if (secondaryImpactor != null)
                {
                    float primaryMomentum = CombatUtilities.GetUnitStability(parent, null, null);
                    float secondaryMomentum = CombatUtilities.GetUnitStability(secondaryImpactor, null, null);

                    // The less stable unit crashes, equal stability crashes both, and a unit
                    // already crashing is not crashed again. With 30 against 50, only the primary
                    // crashes.
                    bool crashPrimary = !parent.isCrashing && primaryMomentum <= secondaryMomentum;
                    bool crashSecondary = !secondaryImpactor.isCrashing && secondaryMomentum <= primaryMomentum;

                    // Two composite units ignore each other entirely: no crash, damage or impulse.
                    if (parent.hasUnitCompositeLink && secondaryImpactor.hasUnitCompositeLink)
                        return;

                    // If either side's current melee action has a melee attacker movement, this
                    // handler does nothing further.
                    if (parent.hasCurrentMeleeAction)
                    {
                        var actionMelee = IDUtility.GetActionEntity(parent.currentMeleeAction.actionID);
                        if (actionMelee != null && actionMelee.hasMovementMeleeAttacker)
                            return;
                    }
                    
                    if (secondaryImpactor.hasCurrentMeleeAction)
                    {
                        var actionMelee = IDUtility.GetActionEntity(secondaryImpactor.currentMeleeAction.actionID);
                        if (actionMelee != null && actionMelee.hasMovementMeleeAttacker)
                            return;
                    }

                    if (ScenarioUtility.IsUnitTagged(parent, "flag_uncollideable") || ScenarioUtility.IsUnitTagged(secondaryImpactor, "flag_uncollideable"))
                        return;
                    
                    bool allowImpactDamage = true;
                    var linkPrimary = IDUtility.GetLinkedPersistentEntity(parent);
                    var linkSecondary = IDUtility.GetLinkedPersistentEntity(secondaryImpactor);
                    
                    // If either unit is inactive there is no damage and no crash.
                    // ProcessMultiUnitCollision still runs, so the impulse and part events still
                    // apply.
                    if (!ScenarioUtility.IsUnitActive(linkPrimary, parent) || !ScenarioUtility.IsUnitActive(linkSecondary, secondaryImpactor))
                    {
                        allowImpactDamage = false;
                        crashPrimary = false;
                        crashSecondary = false;
                    }
                    
                    ProcessMultiUnitCollision(parent, secondaryImpactor, crashPrimary, crashSecondary, allowImpactDamage);
                }
                else
                {
                    // An impact trigger with no unit behind it crashes the parent on a random
                    // side.
                    if (!parent.isCrashing)
                    {
                        ActionUtility.CrashEntity(parent, Utilities.RandomChoice("right", "left"), Contexts.sharedInstance.combat.simulationTime.f);
                    }
                }
            }
        }

        /// <summary>
        /// Called while contact persists. It only applies the impulse and fires part events, with
        /// crashing and damage turned off; props and environment are not handled here.
        /// </summary>
        public static void UnitImpactStay(CombatEntity sourceEntity, CombatEntity dataEntity)
        {
            CombatEntity parent = IDUtility.GetCombatParent(dataEntity);
            
            if (parent == null)
            {
                return;
            }
            if (sourceEntity.triggerOther.c.gameObject.layer == LayerMasks.impactTriggersLayerID)
            {
                CombatTriggerListener kTriggerListener = sourceEntity.triggerOther.c.gameObject.GetComponent<CombatTriggerListener>();
                CombatEntity secondaryImpactor = null;

                if (kTriggerListener != null)
                {
                    secondaryImpactor = kTriggerListener.GetParentEntity();
                }

                if (secondaryImpactor != null)
                {
                    ProcessMultiUnitCollision(parent, secondaryImpactor, false, false, false);
                }
                else
                {
                    if (!parent.isCrashing)
                    {
                        ActionUtility.CrashEntity(parent, Utilities.RandomChoice("right", "left"), Contexts.sharedInstance.combat.simulationTime.f);
                    }
                }
            }
        }
        
        /// <summary>
        /// Each unit's hit direction is computed against its own rotation from the flat direction
        /// between the two units, negated for the secondary. Velocity changes at the end apply only
        /// to units that are crashing.
        /// </summary>
        public static void ProcessMultiUnitCollision(CombatEntity primaryImpactor, CombatEntity secondaryImpactor, bool crashPrimary, bool crashSecondary, bool allowImpactDamage)
        {
            float time = Contexts.sharedInstance.combat.simulationTime.f;
            Vector3 crashDirPrimary = Utilities.GetDirection(UtilityVector3.Flatten(secondaryImpactor.position.v), UtilityVector3.Flatten(primaryImpactor.position.v));
            string crashHitDirPrimary = CombatUtilities.GetHitDirection(primaryImpactor.rotation.q, crashDirPrimary);

            Vector3 crashDirSecondary = -UtilityVector3.Flatten(crashDirPrimary);
            string crashHitDirSecondary = CombatUtilities.GetHitDirection(secondaryImpactor.rotation.q, crashDirSecondary);

            if (crashPrimary)
            {
                ActionUtility.CrashEntity(primaryImpactor, crashHitDirPrimary, time, true, true, false, true, crashDirPrimary);
            }

            if (crashSecondary)
            {
                ActionUtility.CrashEntity(secondaryImpactor, crashHitDirSecondary, time, true, true, false, true, crashDirSecondary);
            }
            
            // on_collision part events fire for both units on every call, whatever the crash and
            // damage flags say.
            EquipmentUtility.OnPartEventGeneral(IDUtility.GetLinkedPersistentEntity(primaryImpactor), "on_collision");
            EquipmentUtility.OnPartEventGeneral(IDUtility.GetLinkedPersistentEntity(secondaryImpactor), "on_collision");

            if (allowImpactDamage)
            {
                // Crash damage
                int primaryMomentum = CombatUtilities.GetUnitStability(primaryImpactor, null, null);
                int secondaryMomentum = CombatUtilities.GetUnitStability(secondaryImpactor, null, null);

                var linkPrimary = IDUtility.GetLinkedPersistentEntity(primaryImpactor);
                var linkSecondary = IDUtility.GetLinkedPersistentEntity(secondaryImpactor);

                // The damage basis for each unit is its hp plus barrier, times one shared scalar.
                float primaryCrashMass =  DataHelperStats.GetCachedStatForUnit("hp", linkPrimary) +
                                     DataHelperStats.GetCachedStatForUnit("barrier", linkPrimary);
                float secondaryCrashMass = DataHelperStats.GetCachedStatForUnit("hp", linkSecondary) +
                                      DataHelperStats.GetCachedStatForUnit("barrier", linkSecondary);

                float primaryImpactDamage = primaryCrashMass * DataShortcuts.sim.unitCollisionDamageScalar;
                float secondaryImpactDamage = secondaryCrashMass * DataShortcuts.sim.unitCollisionDamageScalar;
                
                bool isPrimaryHeavier =   primaryMomentum >  secondaryMomentum;
                bool isPrimaryEqual   =   primaryMomentum == secondaryMomentum;
            
                // Only the primary receives a damage event here, gated by its own flag and
                // cooldown.
                if (!primaryImpactor.hasTakenUnitCrashDamage && !primaryImpactor.hasUnitCrashDamageCooldown)
                {
                    primaryImpactor.hasTakenUnitCrashDamage = true;
                    primaryImpactor.ReplaceUnitCrashDamageCooldown(DataShortcuts.sim.unitCrashDamageCooldown);

                    CombatEntity damageEvent = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactCollision, primaryImpactor.id.id);
                    damageEvent.AddFacing(Utilities.GetDirection(primaryImpactor.position.v, secondaryImpactor.position.v));
                    Vector3 pointOfImpact = UnitUtilities.GetCenterPoint(primaryImpactor);
                    damageEvent.AddPosition(pointOfImpact);
                    damageEvent.isDamageSplash = true;
                    
                    int weightPrimary   = primaryImpactor.hasWeightClassIndex   ? primaryImpactor.weightClassIndex.i   : 0;
                    int weightSecondary = secondaryImpactor.hasWeightClassIndex ? secondaryImpactor.weightClassIndex.i : 0;

                    bool primaryFriendly = CombatUIUtility.IsUnitFriendly(linkPrimary);
                    bool secondaryFriendly = CombatUIUtility.IsUnitFriendly(linkSecondary);

                    // heavyLight matches a friendly weight-class-0 primary meeting a hostile
                    // class-2 secondary with stability no lower; since | binds tighter than &&,
                    // the two stability flags form one term. lightHeavy is the mirror case, with
                    // the primary not more stable.
                    bool heavyLight = primaryFriendly && !secondaryFriendly && 
                                      weightPrimary.Equals(0) &&
                                      weightSecondary.Equals(2) &&
                                      isPrimaryHeavier | isPrimaryEqual;
                    bool lightHeavy = secondaryFriendly && !primaryFriendly && 
                                      weightSecondary.Equals(0) &&
                                      weightPrimary.Equals(2) &&
                                      !isPrimaryHeavier | isPrimaryEqual;
                    
                    // Equal stability takes the primary's own damage. A more stable primary takes
                    // the smaller of the two, a less stable one the larger. Totals of 1000 and
                    // 3000 with a scalar of 0.01 give 10 and 30, so a more stable primary takes 10
                    // and a less stable one takes 30.
                    if (isPrimaryEqual)
                    {
                        damageEvent.AddInflictedDamage(primaryImpactDamage);
                    }
                    else if (isPrimaryHeavier)
                    {
                        damageEvent.AddInflictedDamage(primaryImpactDamage > secondaryImpactDamage ? secondaryImpactDamage : primaryImpactDamage);
                    }
                    else
                    {
                        damageEvent.AddInflictedDamage(primaryImpactDamage > secondaryImpactDamage ? primaryImpactDamage : secondaryImpactDamage);
                    }

                    if (lightHeavy || heavyLight)
                    {
                        // Unlocked whenever either matchup holds, but only inside the damage
                        // branch.
                        AchievementHelper.UnlockAchievementEntity(Contexts.sharedInstance.combat, "light_stagger");
                    }
                }
            }
            
            // Impulse
            Vector3 collisionNormal = Utilities.GetDirection(secondaryImpactor.position.v, primaryImpactor.position.v);
            collisionNormal = UtilityVector3.FlattenAndNormalize(collisionNormal);

            var primaryVelocity = UtilityVector3.Flatten(primaryImpactor.velocity.v);
            primaryVelocity -= UtilityVector3.Flatten(secondaryImpactor.velocity.v);
            
            float velocityAlongNormal = primaryVelocity.x * collisionNormal.x + primaryVelocity.y + collisionNormal.y + primaryVelocity.z * collisionNormal.z;
            float
                primaryMass = UnitUtilities.RemapUnitPhysicsMass(primaryImpactor.mass.f),
                secondaryMass = UnitUtilities.RemapUnitPhysicsMass(secondaryImpactor.mass.f);

            // Equals -(1 + coefficient) × velocityAlongNormal, so -2 with a coefficient of 0.5
            // gives 3.
            float impulse = -velocityAlongNormal * DataShortcuts.sim.crashingImpactCoefficient - velocityAlongNormal;

            float separationThreshold = DataShortcuts.sim.crashingSeparationThreshold;
            float separationSpeed = DataShortcuts.sim.crashingSeparationSpeed;

            // Impulses at or below the threshold get the separation speed added: with threshold 1
            // and speed 2, an impulse of 0.5 becomes 2.5.
            if (impulse <= separationThreshold)
            {
                impulse += separationSpeed;
            }
            
            // The impulse is shared by inverse mass. Masses of 2 and 2 give a divisor of 1, so an
            // impulse of 3 adds 1.5 along the normal to the primary and subtracts 1.5 from the
            // secondary, each starting from its flattened velocity.
            float impulseDivisor = (1f / primaryMass) + (1f / secondaryMass);
            float impulseCombined = impulse / impulseDivisor;
            
            Vector3 impulseDir = collisionNormal * impulseCombined;
            Vector3 primaryVelocityResult   = UtilityVector3.Flatten(primaryImpactor.velocity.v)   + impulseDir * (1f / primaryMass);
            Vector3 secondaryVelocityResult = UtilityVector3.Flatten(secondaryImpactor.velocity.v) + impulseDir * -(1f / secondaryMass);
            
            // Only crashing units take the new velocity; a unit that is not crashing keeps its
            // own.
            if (primaryImpactor.isCrashing)
            {
                primaryImpactor.ReplaceVelocity(primaryVelocityResult);
                Debug.DrawLine(primaryImpactor.position.v, primaryImpactor.position.v + primaryVelocityResult, Color.yellow, 5f);
            }

            if (secondaryImpactor.isCrashing)
            {
                secondaryImpactor.ReplaceVelocity(secondaryVelocityResult);
                Debug.DrawLine(secondaryImpactor.position.v, secondaryImpactor.position.v + secondaryVelocityResult, Color.green, 5f);
            }
        }

        private static bool IsEventAllowed(List<int> eventsThisFrame, int id)
        {
            if (eventFrameLast != Time.frameCount)
            {
                eventFrameLast = Time.frameCount;

                eventsForLeftFoot.Clear();
                eventsForRightFoot.Clear();
                return true;
            }

            if (!eventsThisFrame.Contains(id))
                return false;
            
            eventsThisFrame.Add(id);
            return true;
        }

        static List<int> eventsForLeftFoot = new List<int>();
        static List<int> eventsForRightFoot = new List<int>();
        
        /// <summary>
        /// Forwards the foot-up trigger to the parent unit's mech animation view; units without
        /// that view are ignored.
        /// </summary>
        public static void RightFootUp(CombatEntity sourceEntity, CombatEntity dataEntity)
        {
            CombatEntity unitCombat = IDUtility.GetCombatParent(dataEntity);

            if (unitCombat == null || !unitCombat.hasMechAnimationView)
                return;

            var view = unitCombat.mechAnimationView.view;
            if (view != null)
                view.RightFootUp();
        }

        /// <summary>
        /// Left-foot counterpart of RightFootUp, with the same guards.
        /// </summary>
        public static void LeftFootUp(CombatEntity sourceEntity, CombatEntity dataEntity)
        {
            CombatEntity unitCombat = IDUtility.GetCombatParent(dataEntity);

            if (unitCombat == null || !unitCombat.hasMechAnimationView)
                return;

            var view = unitCombat.mechAnimationView.view;
            if (view != null)
                view.LeftFootUp();
        }
    }
}
