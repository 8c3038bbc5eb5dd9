/*
 * Turns collision event entities from the combat context into hit results for projectiles: unit
 * damage, environment and prop effects, and ricochets. Execute resolves the projectile from the
 * event's source ID. It sends each entering contact to one handler, chosen by the collided entity
 * or by the collider's layer. Each handler returns whether the projectile's flight should end. The
 * handlers share helpers that change the projectile in place: they rescale its stored inflicted
 * values, cut its speed and redirect it, so later hits by the same projectile deliver less. Events
 * that reach the end of the loop are marked destroyed.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using System;
using System.Linq;
using Area;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using RootMotion.FinalIK;
using UnityEngine.Rendering;

namespace PhantomBrigade.Combat.Systems {
    public class CombatCollisionSystem : ReactiveSystem<CombatEntity> {
        /// <summary>
        /// Read by RicochetTrajectory for the simulation step length.
        /// </summary>
        readonly CombatContext combat;
        readonly GameContext game;

        public CombatCollisionSystem(Contexts contexts) : base(contexts.combat) {
            combat = contexts.combat;
            game = contexts.game;
        }

        /// <summary>
        /// The collector picks up entities that have all four collision components and at least one
        /// of CollidedEntity, CollisionEnter or CollisionImpulse. Entities already tagged Destroyed
        /// are excluded, so an event handled once is not collected again.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) {
            var matcherCollisionSource = CombatMatcher.CollisionSource;
            var matcherCollisionOther = CombatMatcher.CollisionOther;
            var matcherCollisionRelativeVelocity = CombatMatcher.CollisionRelativeVelocity;
            var matcherCollisionContactPoint = CombatMatcher.CollisionContactPoint;

            return context.CreateCollector(CombatMatcher
                .AllOf(matcherCollisionSource, matcherCollisionOther, matcherCollisionRelativeVelocity, matcherCollisionContactPoint)
                .AnyOf(CombatMatcher.CollidedEntity, CombatMatcher.CollisionEnter, CombatMatcher.CollisionImpulse)
                .NoneOf(CombatMatcher.Destroyed));
        }

        /// <summary>
        /// Entitas runs this check at execution time, after collection. Any entity that lost one of
        /// the four collision components since it was collected is dropped here, before Execute
        /// reads those components.
        /// </summary>
        protected override bool Filter(CombatEntity entity) {
            return entity.hasCollisionSource && entity.hasCollisionOther && entity.hasCollisionRelativeVelocity && entity.hasCollisionContactPoint;
        }

        protected override void Execute(List<CombatEntity> entities) {
            for (var i = 0; i < entities.Count; i++) {
                var colEvent = entities[i];
                var sourceEntity = IDUtility.GetCombatEntity(colEvent.collisionSource.combatID);

                GameObject colliderObject = null;
                // Unity's implicit bool conversion is false for a null or already-destroyed
                // transform. Such events are skipped and are not marked destroyed here.
                if (!colEvent.collisionOther.t) continue;
                colliderObject = colEvent.collisionOther.t.gameObject;
                if (colliderObject == null) continue;
                bool destroySource = false;
                var projectileTriggerSource = ProjectileTriggerSource.Undefined;

                // Only CollisionEnter events run a handler. Other collected events keep
                // destroySource false, so they are just disposed at the end.
                if (colEvent.CollisionEnter) {
                    // A collided entity takes precedence over the layer checks. Colliders on
                    // layers other than environment or prop get no handler at all.
                    if (colEvent.hasCollidedEntity) {
                        destroySource = OnUnitHit(colEvent, sourceEntity);
                        if (destroySource) {
                            projectileTriggerSource = ProjectileTriggerSource.Unit;
                        }
                    } else if (colliderObject.layer == LayerMasks.environmentLayerID) {
                        destroySource = OnEnvironmentHit(colEvent, sourceEntity);
                        if (destroySource) {
                            projectileTriggerSource = ProjectileTriggerSource.Environment;
                        }
                    } else if (colliderObject.layer == LayerMasks.propLayerID) {
                        destroySource = OnPropHit(colEvent, sourceEntity);
                        if (destroySource) {
                            projectileTriggerSource = ProjectileTriggerSource.Prop;
                        }
                    }
                }

                // Penetrating collisions never end the projectile here, even when the handler
                // asked for it. A projectile with subsystem data is handed to
                // ProjectileUtility.TriggerProjectile along with the kind of surface it hit,
                // rather than being destroyed directly.
                if (destroySource && !colEvent.isCollisionPenetrating) {
                    if (sourceEntity.hasDataLinkSubsystemProjectile) {
                        ProjectileUtility.TriggerProjectile(sourceEntity, projectileTriggerSource);
                    } else {
                        sourceEntity.isDestroyed = true;
                    }
                }
                
                // Tagging the event Destroyed removes it from the collector's matcher through
                // NoneOf(Destroyed).
                colEvent.isDestroyed = true;
            }
        }

        /// <summary>
        /// Returns true when the projectile's flight should end. The early false returns (missing
        /// entities, a non-unit target, a wrecked unit) let the projectile continue without dealing
        /// damage.
        /// </summary>
        bool OnUnitHit(CombatEntity collisionEvent, CombatEntity projectile) {
            var hitEntity = IDUtility.GetCombatEntity(collisionEvent.collidedEntity.combatID);
            var unitPersistentEntity = IDUtility.GetLinkedPersistentEntity(hitEntity);
            if (hitEntity == null || unitPersistentEntity == null) return false;
            if (!hitEntity.isUnitTag) return false;
            if (unitPersistentEntity.isWrecked) return false;

            // Records UnitHit on the projectile using the source unit's persistent ID. The boolean
            // comes from IsUnitFriendly evaluated on the hit unit.
            if (collisionEvent.hasSourceEntity) {
                var sourceUnit = IDUtility.GetLinkedPersistentEntity(IDUtility.GetCombatEntity(collisionEvent.sourceEntity.combatID));
                if (sourceUnit != null) {
                    bool sourceUnitFriendly = CombatUIUtility.IsUnitFriendly(unitPersistentEntity);
                    projectile.ReplaceUnitHit(sourceUnit.id.id, sourceUnitFriendly);
                }
            }

            // Prevent self-destructing projectiles
            if (hitEntity.id.id == collisionEvent.collisionSource.combatID) return false;
            // A projectile does not stop on, or damage, the entity that emitted it. The same holds
            // for any entity sharing that emitter's compositeInstanceKey.
            if (collisionEvent.hasSourceEntity) {
                if (collisionEvent.sourceEntity.combatID == hitEntity.id.id) return false;
                var subComposite = IDUtility.GetCombatEntity(collisionEvent.sourceEntity.combatID);
                if (hitEntity.hasUnitCompositeLink && subComposite != null && subComposite.hasUnitCompositeLink && subComposite.unitCompositeLink.compositeInstanceKey == hitEntity.unitCompositeLink.compositeInstanceKey) return false;
            }

            // With no projectile data, or data without a hit response, the default is to destroy
            // the projectile on a unit hit.
            var projectileData = projectile.hasDataLinkSubsystemProjectile ? projectile.dataLinkSubsystemProjectile.data : null;
            bool destroyProjectile = projectileData == null || projectileData.hitResponse == null || projectileData.hitResponse.unitHitDestruction;
            bool destroyOnRicochet = false;
            var damageFalloff = GetDamageFalloff(collisionEvent, projectile);
            var friendlyFire = IsFriendlyFire(projectile);
            var contactPoint = collisionEvent.collisionContactPoint.position;
            var contactNormal = collisionEvent.collisionContactPoint.normal;
            var ricochetChance = projectile.hasRicochetChance ? projectile.ricochetChance.f : 0f;
            // True only when the projectile has a current speed and would otherwise be destroyed.
            // The bitwise & on two bools gives the same result as &&, but it evaluates both sides.
            var ricochetDispose = projectile.hasMovementSpeedCurrent & destroyProjectile;
            // A random ricochet needs a positive chance, a winning roll, and falloff at or below
            // the simulation threshold. For example, with chance 0.3 and a roll of 0.2, a falloff
            // of 0.4 against a threshold of 0.5 ricochets, while a falloff of 0.8 does not.
            var ricochetRandom = ricochetChance > 0f && UnityEngine.Random.Range(0f, 1f) < ricochetChance;
            var ricochetFinal = ricochetDispose & ricochetRandom && damageFalloff <= DataShortcuts.sim.falloffRicochetThreshold;

            // Forced ricochets are tested only when the random one failed. The else-if chain
            // applies just the first matching unit state: no-damage flag, melee impact stage, dash
            // start stage, no pilot link, or landing.
            if (ricochetFinal == false && ricochetDispose) {
                if (ScenarioUtility.IsUnitTagged(hitEntity, "flag_no_damage_in")) {
                    ricochetFinal = true;
                } else if (hitEntity.hasCurrentMeleeAction && DataShortcuts.sim.ricochetOnMelee) {
                    var action = IDUtility.GetActionEntity(hitEntity.currentMeleeAction.actionID);
                    if (action != null) {
                        bool impactFrames = action.hasExecutionStage && action.executionStage.i == (int)ExecutionStage.Impact;
                        if (impactFrames) ricochetFinal = true;
                    }
                } else if (hitEntity.hasCurrentDashAction && DataShortcuts.sim.ricochetOnDash) {
                    var action = IDUtility.GetActionEntity(hitEntity.currentDashAction.actionID);
                    if (action != null) {
                        bool impactFrames = action.hasExecutionStage && action.executionStage.i == (int)ExecutionStage.Start;
                        if (impactFrames) ricochetFinal = true;
                    }
                } else if (unitPersistentEntity.hasEntityLinkPilot == false && DataShortcuts.sim.ricochetOnEjected) {
                    ricochetFinal = true;
                } else if (hitEntity.hasLandingData) {
                    ricochetFinal = true;
                }
                if (ricochetFinal == false) {
                    // A hit-direction modifier of zero or less for the side that was struck forces
                    // a ricochet. For example, a side mapped to 0 deflects every qualifying
                    // projectile that lands on it.
                    if (hitEntity.hasHitDirectionModifiers) {
                        var difference = (contactPoint - hitEntity.position.v).normalized;
                        var direction = CombatUtilities.GetHitDirection(hitEntity.rotation.q, difference);
                        if (string.IsNullOrEmpty(direction) == false) {
                            if (hitEntity.hitDirectionModifiers.s.TryGetValue(direction, out float directionScalar)) {
                                if (directionScalar <= 0f) {
                                    ricochetFinal = true;
                                }
                            }
                        }
                    }
                }

                // This status forces a ricochet regardless of the earlier checks, but only inside
                // the ricochetDispose branch.
                if (UnitStatusUtility.IsStatusPresent(hitEntity, "timed_defense_ricochet")) {
                    ricochetFinal = true;
                }
            }

            if (ricochetFinal) {
                AssetPoolUtility.ActivateInstance("fx_hit_unit_ricochet", contactPoint, contactNormal);
                // The speed and the z scale use the factor clamp01(1 − decay). With decay 0.3,
                // speed 100 becomes 70, and a z scale of 2 becomes 1.4; the z scale never drops
                // below 0.5.
                var newSpeed = projectile.movementSpeedCurrent.f * Mathf.Clamp01(1f - DataShortcuts.sim.ricochetVelocityDecay);
                projectile.ReplaceMovementSpeedCurrent(newSpeed);
                if (projectile.hasScale) {
                    var s = projectile.scale.v;
                    s.z = Mathf.Max(0.5f, s.z * Mathf.Clamp01(1f - DataShortcuts.sim.ricochetVelocityDecay));
                    projectile.ReplaceScale(s);
                }

                // A decay of 1 or more makes the factor 0, so the ricochet ends the projectile.
                if (Mathf.Approximately(Mathf.Clamp01(1f - DataShortcuts.sim.ricochetVelocityDecay), 0f)) {
                    destroyOnRicochet = true;
                }

                // A non-splash ricochet still creates a damage event flagged as a ricochet. After
                // that, the projectile's stored values are reduced. With ricochetDamageScalar
                // 0.25, the event carries a quarter of the falloff-scaled damage and the
                // projectile keeps 75%. A dash uses its own scalar as the multiplier instead.
                if (!projectile.isDamageSplash) {
                    if (projectile.hasInflictedDamage || projectile.hasInflictedConcussion || projectile.hasInflictedHeat || projectile.hasInflictedStagger || projectile.hasInflictedBuildup) {
                        CreateDamageEventFromProjectile(collisionEvent, projectile, hitEntity, damageFalloff, true, projectile.isInflictedDamageNormalized);
                    }
                    // Ricochets should do a portion of a hit's normal damage
                    if (hitEntity.hasCurrentDashAction && DataShortcuts.sim.ricochetOnDash) {
                        RescaleProjectileDamage(projectile, DataShortcuts.sim.ricochetOnDashDamageScalar);
                    } else {
                        var ricochetRescale = Mathf.Clamp01(Mathf.Clamp01(DataShortcuts.sim.ricochetDamageScalar));
                        var ricochetRescaleReciprocal = Mathf.Clamp01(1 - ricochetRescale);
                        RescaleProjectileDamage(projectile, ricochetRescaleReciprocal);
                    }
                }

                // OnRichochet scales the speed by the decay factor once more, redirects the
                // projectile along a scattered path and halves its ricochet chance. Its return
                // value is ignored here.
                OnRichochet(collisionEvent, projectile, false);
                AssetPoolUtility.ActivateInstance("fx_hit_unit_ricochet", contactPoint, contactNormal);

                // A ricochet ends the flight only when the decay leaves zero speed.
                return destroyOnRicochet;
            }

            // The weapon's "on_wpn_hit" part event fires only for direct, non-ricochet unit hits.
            var parentWeapon = projectile.hasParentPart ? IDUtility.GetEquipmentEntity(projectile.parentPart.equipmentID) : null;
            if (parentWeapon != null) EquipmentUtility.OnPartEventTargeted(parentWeapon, "on_wpn_hit", contactPoint, contactNormal, contactPoint, hitEntity, projectile);
            CheckImpactFX(collisionEvent, projectile, friendlyFire);

            // Splash projectiles create no direct damage event. On a penetrating hit, the event is
            // built first, so it uses the values before the loss. With unitPenetrationDamageLoss
            // 0.4, the projectile then keeps 60% for the next target.
            if (!projectile.isDamageSplash && (projectile.hasInflictedDamage || projectile.hasInflictedConcussion || projectile.hasInflictedHeat || projectile.hasInflictedStagger || projectile.hasInflictedBuildup)) {
                var impactDamageEvent = CreateDamageEventFromProjectile(collisionEvent, projectile, hitEntity, damageFalloff, false, projectile.isInflictedDamageNormalized);
                if (collisionEvent.isCollisionPenetrating) {
                    var multiplierReciprocal = Mathf.Clamp01(1 - Mathf.Clamp01(DataShortcuts.sim.unitPenetrationDamageLoss));
                    RescaleProjectileDamage(projectile, multiplierReciprocal);
                }
                // Play a unique sound for damaged/destroyed target that's hit
                // > used to verify if enemy got hit properly, including by splash damage
                if (projectileData != null && projectileData.audio != null && string.IsNullOrEmpty(projectileData.audio.onImpact) == false)
                {
                    impactDamageEvent.AddImpactSound(projectileData.audio.onImpact);
                }
            }
            // Clears the impact-splash tag after a direct hit unless the projectile is flagged to
            // splash on damage.
            if (projectile.ImpactSplashOnDamage == false) {
                projectile.isImpactSplash = false;
            }
             
            return destroyProjectile;
        }

        /// <summary>
        /// Notifies the area manager with the prop collider's instance ID, position and the
        /// projectile's facing, passing fixed values of 1 for the last two arguments. It then shows
        /// impact effects. Returns whether the projectile should stop.
        /// </summary>
        bool OnPropHit(CombatEntity collisionEvent, CombatEntity collisionEventSource) {
            bool friendlyFire = IsFriendlyFire(collisionEventSource);
            int colliderID = collisionEvent.collisionOther.t.gameObject.GetComponent<Collider>().GetInstanceID();
            Vector3 colliderPos = collisionEvent.collisionOther.t.position;
            var sourceDir = collisionEventSource.hasFacing ? collisionEventSource.facing.v : Vector3.forward;
            float speed = 1f;
            AreaManager.OnPropImpactFromProjectile(colliderID, colliderPos, sourceDir,1f,speed);
            CheckImpactFX(collisionEvent, collisionEventSource, friendlyFire);

            // Props should be penetrated, and possibly even ricochet off
            if (DataShortcuts.sim.ricochetOnPropHit) {
                var multiplier = Mathf.Clamp01(DataShortcuts.sim.propRicochetScalar);
                var multiplierReciprocal = Mathf.Clamp01(1 - multiplier);
                RescaleProjectileDamage(collisionEventSource, multiplierReciprocal);
                return DataShortcuts.sim.ricochetOnPropHit && OnRichochet(collisionEvent, collisionEventSource, false);
            }
            if (collisionEvent.isCollisionPenetrating) {
                var multiplierReciprocal = Mathf.Clamp01(1 - Mathf.Clamp01(DataShortcuts.sim.propPenetrationDamageLoss));
                RescaleProjectileDamage(collisionEventSource, multiplierReciprocal);
            }

            // Unlike unit and environment hits, prop hits stop the projectile only when the hit
            // response explicitly sets propHitDestruction.
            bool destroySource = false;
            var projectileData = collisionEventSource.hasDataLinkSubsystemProjectile ? collisionEventSource.dataLinkSubsystemProjectile.data : null;
            if (projectileData?.hitResponse != null && projectileData.hitResponse.propHitDestruction) {
                destroySource = true;
            }

            return destroySource;
        }

        /// <summary>
        /// The enemy effect key and hue offset are used only for a non-friendly source with those
        /// values set; otherwise the default key and hue are used. Because IsFriendlyFire returns
        /// true when the projectile has no owning unit, such projectiles always show the default
        /// effect.
        /// </summary>
        private void CheckImpactFX(CombatEntity collisionEvent, CombatEntity collisionEventSource, bool friendly) {
            var projectileData = collisionEventSource.hasDataLinkSubsystemProjectile ? collisionEventSource.dataLinkSubsystemProjectile.data : null;
            var contactPoint = collisionEvent.collisionContactPoint.position;
            var contactNormal = collisionEvent.collisionContactPoint.normal;
            if (projectileData?.visual?.impact == null) return;
            var impactFX = projectileData.visual.impact;
            string fxName = friendly || string.IsNullOrEmpty(impactFX.keyEnemy) ? impactFX.key : impactFX.keyEnemy;
            DataBlockFloat01 hueShift = friendly || impactFX.hueOffsetEnemy == null ? impactFX.hueOffset : impactFX.hueOffsetEnemy;
            if (string.IsNullOrEmpty(fxName)) return;
            AssetPoolUtility.ActivateInstance(fxName, contactPoint, contactNormal, impactFX.scale, null, hueOffset: hueShift);
        }

        /// <summary>
        /// Multiplies damage, concussion, heat, impact and stagger in place, so the loss carries
        /// over to later hits. Components the projectile lacks stay absent, and buildup is not
        /// scaled.
        /// </summary>
        private void RescaleProjectileDamage(CombatEntity collisionEventSource, float damageScalar) {
            if (collisionEventSource.hasInflictedDamage) collisionEventSource.ReplaceInflictedDamage(collisionEventSource.inflictedDamage.f * damageScalar);
            if (collisionEventSource.hasInflictedConcussion) collisionEventSource.ReplaceInflictedConcussion(collisionEventSource.inflictedConcussion.f*damageScalar);
            if (collisionEventSource.hasInflictedHeat) collisionEventSource.ReplaceInflictedHeat(collisionEventSource.inflictedHeat.f*damageScalar);
            if (collisionEventSource.hasInflictedImpact) collisionEventSource.ReplaceInflictedImpact(collisionEventSource.inflictedImpact.f*damageScalar);
            if (collisionEventSource.hasInflictedStagger) collisionEventSource.ReplaceInflictedStagger(collisionEventSource.inflictedStagger.f*damageScalar);
        }
        
        /// <summary>
        /// Returns true when the projectile ends its flight. A hit response with the env-hit
        /// destruction flag cleared keeps it alive.
        /// </summary>
        bool OnEnvironmentHit(CombatEntity collisionEvent, CombatEntity projectile) {
            bool friendlyFire = IsFriendlyFire(projectile);

            var destroySource = true;
            var projectileData = projectile.hasDataLinkSubsystemProjectile ? projectile.dataLinkSubsystemProjectile.data : null;
            if (projectileData?.hitResponse != null && !projectileData.hitResponse.envHitDestruction) {
                destroySource = false;
            }

            var contactPoint = collisionEvent.collisionContactPoint.position;
            var contactNormal = collisionEvent.collisionContactPoint.normal;
            var collidedObject = collisionEvent.collisionOther.t.gameObject;

            // The absolute cosine between the reversed facing and the surface normal. A head-on
            // hit gives 1. A hit 80° off the normal gives about 0.17, which is under 0.25 and so
            // counts as grazing enough to ricochet.
            var dot = Mathf.Abs(Vector3.Dot(-projectile.facing.v, contactNormal));
            var ricochetChance = projectile.hasRicochetChance ? projectile.ricochetChance.f : 0f;
            var ricochetRandom = ricochetChance > 0f && UnityEngine.Random.Range(0f, 1f) < ricochetChance;
            // Environment ricochets happen only when the projectile would otherwise be destroyed,
            // the roll succeeds and the hit is grazing.
            var ricochet = destroySource && ricochetRandom && dot < 0.25f;

            var fxPosition = contactPoint;
            var fxNormal = Vector3.Lerp(projectile.facing.v, contactNormal, 0.5f).normalized;
            bool terrainMesh = false;
            // The terrain mesh always uses the terrain tileset. Any other environment collider
            // uses the tileset found at the contact point.
            if (collidedObject == CombatSceneHelper.ins.terrain.meshCollider.gameObject) {
                terrainMesh = true;
            }
            var tileset = terrainMesh ? AreaTilesetHelper.database.tilesetTerrain : CombatSceneHelper.ins.areaManager.GetExactTileset(fxPosition);
            if (ricochet) {
                // On a ricochet, the stop decision is replaced by OnRichochet's result. The stored
                // values are then cut: with environmentRicochetScalar 0.3, the projectile keeps
                // 70%.
                destroySource = OnRichochet(collisionEvent, projectile, true);
                AudioUtility.CreateAudioEvent("ricochet",contactPoint);
                AssetPoolUtility.ActivateInstance(tileset.fxNameHit, fxPosition, fxNormal);
                var multiplier = Mathf.Clamp01(DataShortcuts.sim.environmentRicochetScalar);
                var multiplierReciprocal = Mathf.Clamp01(1 - multiplier);
                RescaleProjectileDamage(projectile, multiplierReciprocal);
            } else {
                AudioUtility.CreateAudioEvent("impact_bullet_rock", fxPosition);
                AssetPoolUtility.ActivateInstance(tileset.fxNameHit, fxPosition, fxNormal);
                
                // The impact sound takes a 0–1 velocity parameter. A speed of 150 against a
                // mximumProjectileSpeed of 300 gives 0.5.
                if (string.IsNullOrEmpty(tileset.sfxNameImpact) == false && projectile.hasMovementSpeedCurrent) {
                    var speed = projectile.movementSpeedCurrent.f;
                    var sfx = AudioUtility.CreateAudioEvent(tileset.sfxNameImpact, fxPosition);
                    var velocityScaled = Mathf.InverseLerp(0, DataShortcuts.sim.mximumProjectileSpeed, speed);
                    sfx.AddAudioSyncUpdate("velocity", velocityScaled);
                }
                CheckImpactFX(collisionEvent, projectile, friendlyFire);

                // Optionally damage Area tiles sharing same position
                if (!terrainMesh && tileset.destructible && projectile.hasInflictedImpact && !projectile.isImpactSplash) {
                    float facingFalloff = GetDamageFalloff(collisionEvent, projectile);
                    float falloffMultiplier = Mathf.Clamp(facingFalloff, DataLinker<DataContainerSettingsSimulation>.data.minimumEnvironmentalDamageFalloffThreshold, 1f);
                    float impactData = projectile.inflictedImpact.f;
                    var multiplierReciprocal = Mathf.Clamp01(1f - DataShortcuts.sim.environmentPenetrationDamageLoss);
                    RescaleProjectileDamage(projectile, multiplierReciprocal);
                    var collidedTransform = collidedObject.transform;
                    Vector3 origTransform = collidedTransform.position;
                    // The damage is applied at the collided object's transform position, not at
                    // the contact point.
                    CombatSceneHelper.ins.areaManager.ApplyDamageToPosition(origTransform, impactData * falloffMultiplier, airburstSupport: false);
                }
            }

            // A positive alignment amount snaps the projectile to the contact point. Its facing
            // turns toward −normal, into the surface. An amount of 0.5 points it halfway between
            // the old facing and that direction.
            if (projectileData?.hitResponse != null && projectileData.hitResponse.envHitAlignmentAmount > 0f) {
                float alignmentAmount = Mathf.Clamp01(projectileData.hitResponse.envHitAlignmentAmount);
                Vector3 newFacing = Vector3.Lerp(projectile.facing.v, -contactNormal, alignmentAmount).normalized;

                projectile.ReplacePosition(contactPoint);
                projectile.ReplaceFacing(newFacing);
                projectile.ReplaceRotation(Quaternion.LookRotation(newFacing));
            }

            return destroySource;
        }

        /// <summary>
        /// Returns false without changing anything when the projectile has no current speed.
        /// Otherwise it returns true only when the decay factor is zero. The hardImpact flag
        /// selects a mirrored bounce in RicochetTrajectory.
        /// </summary>
        private bool OnRichochet(CombatEntity collisionEvent, CombatEntity collisionEventSource, bool hardImpact) {
            if (!collisionEventSource.hasMovementSpeedCurrent) return false;
            bool destroySource = false;
            
            var newSpeed = collisionEventSource.movementSpeedCurrent.f * Mathf.Clamp01(1f - DataShortcuts.sim.ricochetVelocityDecay);
            collisionEventSource.ReplaceMovementSpeedCurrent(newSpeed);
            if (collisionEventSource.hasScale) {
                var s = collisionEventSource.scale.v;
                s.z *= DataShortcuts.sim.ricochetVelocityDecay;
                collisionEventSource.ReplaceScale(s);
            }
            if (Mathf.Approximately(Mathf.Clamp01(1f - DataShortcuts.sim.ricochetVelocityDecay), 0f)) {
                destroySource = true;
            }

            // RicochetTrajectory reads the speed after the decay above has been applied, and
            // UpdateRicochetChance then lowers the odds of another bounce.
            RicochetTrajectory(collisionEvent, collisionEventSource, hardImpact);
            UpdateRicochetChance(collisionEventSource);

            return destroySource;
        }

        /// <summary>
        /// Returns the friendliness of the unit owning the firing weapon. It falls back to true
        /// when the projectile has no parent part or the weapon has no parent unit.
        /// </summary>
        private bool IsFriendlyFire(CombatEntity collisionEventSource) {
            if (collisionEventSource.hasParentPart) {
                var weapon = IDUtility.GetEquipmentEntity(collisionEventSource.parentPart.equipmentID);
                if (weapon.hasPartParentUnit) {
                    var unit = IDUtility.GetPersistentEntity(weapon.partParentUnit.persistentID);
                    return CombatUIUtility.IsUnitFriendly(unit);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 1 unless the projectile's parent weapon is found. In that case, the weapon's
        /// damage-at-distance value is used, measured from the flight origin to the hit entity's
        /// position, or to the collider's transform when there is no positioned entity.
        /// </summary>
        private float GetDamageFalloff(CombatEntity colEvent, CombatEntity colEventSource) {
            float facingFalloff = 1f;

            var hitEntity = colEvent.hasCollidedEntity ? IDUtility.GetCombatEntity(colEvent.collidedEntity.combatID) : null;
            var colliderObject = colEvent.collisionOther.t.gameObject;

            if (colEventSource.hasParentPart) {
                var parentWeapon = IDUtility.GetEquipmentEntity(colEventSource.parentPart.equipmentID);
                if (parentWeapon != null) {
                    float distanceToTarget;
                    if(hitEntity != null && hitEntity.hasPosition) {
                        distanceToTarget = Vector3.Distance(colEventSource.flightInfo.origin, hitEntity.position.v);
                    } else {
                        distanceToTarget = Vector3.Distance(colEventSource.flightInfo.origin, colliderObject.transform.position);
                    }
                    facingFalloff = DataHelperStats.GetDamageAtDistance(parentWeapon, distanceToTarget);
                }
            }
            return facingFalloff;
        }

        /// <summary>
        /// Halves the chance on each ricochet and removes the component once the result is below
        /// 0.1. For example, 0.3 becomes 0.15, and the next ricochet removes it (0.075).
        /// </summary>
        private void UpdateRicochetChance(CombatEntity collisionEventSource) {
            if (collisionEventSource.hasRicochetChance) {
                var ricochetChanceUpdated = collisionEventSource.ricochetChance.f* 0.5f;
                if (ricochetChanceUpdated < 0.1f) {
                    collisionEventSource.RemoveRicochetChance();
                } else {
                    collisionEventSource.ReplaceRicochetChance(ricochetChanceUpdated);
                }
            }
        }

        /// <summary>
        /// A hard impact reflects the facing about the contact normal, adds an independent random
        /// tilt on each axis within ±ricochetScatterDegrees, cuts the speed to 66% and doubles
        /// gravity. A soft impact keeps the facing and rotates it by a random offset whose
        /// magnitude is at most the scatter angle, with scaled gravity.
        /// </summary>
        private void RicochetTrajectory(CombatEntity collisionEvent, CombatEntity collisionEventSource, bool hardImpact) {
            var dt = combat.simulationDeltaTime.f;
            var speed = collisionEventSource.movementSpeedCurrent.f;

            Vector3 newDirection;
            float ricochetScatterDegrees = DataShortcuts.sim.ricochetScatterDegrees;

            if (hardImpact) {
                newDirection = Vector3.Reflect(collisionEventSource.facing.v, collisionEvent.collisionContactPoint.normal);
                newDirection = Quaternion.Euler(
                    UnityEngine.Random.Range(-ricochetScatterDegrees, ricochetScatterDegrees),
                    UnityEngine.Random.Range(-ricochetScatterDegrees, ricochetScatterDegrees),
                    UnityEngine.Random.Range(-ricochetScatterDegrees, ricochetScatterDegrees)) * newDirection;

                collisionEventSource.ReplaceMovementSpeedCurrent(speed * 0.66f);
                collisionEventSource.ReplaceSimpleForce(DataShortcuts.sim.gravityForce * 2f);
            } else {
                newDirection = collisionEventSource.facing.v;
                Quaternion randomRot = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * ricochetScatterDegrees);
                newDirection = (Quaternion.LookRotation(newDirection) * randomRot) * Vector3.forward;

                collisionEventSource.ReplaceSimpleForce(DataShortcuts.sim.gravityForce * DataShortcuts.sim.ricochetGravityScalar);
            }
            
            collisionEventSource.ReplaceFacing(newDirection);
            collisionEventSource.ReplaceRotation(Quaternion.LookRotation(newDirection));
            // Moves the projectile one simulation step along the new direction. This uses the
            // speed read at the top, before the hard-impact 66% cut was stored.
            collisionEventSource.ReplacePosition(collisionEventSource.position.v + dt * speed * newDirection);
            // Switches the projectile to simple movement that keeps it facing along its motion,
            // driven by the force set above.
            collisionEventSource.SimpleMovement = true;
            collisionEventSource.SimpleFaceMotion = true;
        }

        /// <summary>
        /// Builds a contact damage event for the hit entity. Concussion, heat, stagger and buildup
        /// are scaled by falloff. Ricochet events also use the ricochet scalar for concussion, heat,
        /// stagger and direct damage. Direct damage also uses the collision damage scale and falloff and is
        /// never negative.
        /// </summary>
        private CombatEntity CreateDamageEventFromProjectile(CombatEntity collisionEvent, CombatEntity projectile, CombatEntity damagedEntity, float damageFalloff, bool ricochet, bool normalized) {
            var damageEvent = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactStandard, damagedEntity.id.id);
            // Credits the damage to the projectile's own source entity. The weapon is attached
            // when known.
            damageEvent.AddEventSourceEntity(projectile.sourceEntity.combatID);
            if (projectile.hasParentPart) {
                damageEvent.AddParentPart(projectile.parentPart.equipmentID);
            }
            if (ricochet) {
                AchievementChecks.CheckRicochetAchievement(projectile, damagedEntity);
            }
            damageEvent.isDamageDispersed = projectile.isDamageDispersed;
            damageEvent.isDamageSplash = projectile.isDamageSplash;
            var ricochetRescale = ricochet ? Mathf.Clamp01(DataShortcuts.sim.ricochetDamageScalar) : 1;

            // Impact is never copied into the event, and buildup (below) is scaled by falloff but
            // not by the ricochet scalar.
            if (projectile.hasInflictedConcussion) damageEvent.AddInflictedConcussion(projectile.inflictedConcussion.f*damageFalloff*ricochetRescale);
            if (projectile.hasInflictedHeat) damageEvent.AddInflictedHeat(projectile.inflictedHeat.f*damageFalloff*ricochetRescale);
            if (projectile.hasInflictedStagger) damageEvent.AddInflictedStagger(projectile.inflictedStagger.f*damageFalloff*ricochetRescale);
            
            if (projectile.hasLevel) damageEvent.AddLevel(projectile.level.i);
            if (collisionEvent.hasTriggerSource) {
                damageEvent.AddTriggerSource(collisionEvent.triggerSource.c);
            }

            // An impact vector already stored on the damaged entity takes precedence over the
            // reversed projectile facing.
            if (damagedEntity.hasCollisionImpactVector) {
                damageEvent.AddFacing(damagedEntity.collisionImpactVector.v);
            } else {
                damageEvent.AddFacing(-projectile.facing.v);
            }
            
            damageEvent.AddPosition(collisionEvent.collisionContactPoint.position);

            if (projectile.hasInflictedDamage) {
                float damageScale = collisionEvent.hasCollisionDamageScale ? collisionEvent.collisionDamageScale.f : 1f;

                // For example, damage 100, collision scale 1.5, falloff 0.8 and ricochet scalar
                // 0.25 give 30.
                float inflictedDamage = Mathf.Max(0f, projectile.inflictedDamage.f * damageScale * damageFalloff * ricochetRescale);
                damageEvent.AddInflictedDamage(inflictedDamage);
            }

            // Falloff above 0.5 marks the hit as optimal. A value of exactly 0.5 does not count.
            if (damageFalloff > 0.5f) {
                damageEvent.isDamageOptimal = true;
            }

            if (ricochet) {
                damageEvent.isDamageFromRicochet = true;
            }
            
            if (normalized) {
                damageEvent.isInflictedDamageNormalized = true;
            }

            if (projectile.hasInflictedBuildup) {
                damageEvent.AddInflictedBuildup(projectile.inflictedBuildup.key,projectile.inflictedBuildup.amount* damageFalloff);
            }
            
            return damageEvent;
        }
    }
}
