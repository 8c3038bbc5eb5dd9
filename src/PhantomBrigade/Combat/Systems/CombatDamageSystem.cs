/*
 * Resolves damage events against combat units once per simulation tick. When the simulation time
 * changes, Execute takes a snapshot of pending, non-destroyed damage events and consumes each one
 * that has no delay. For each, it applies shield handling, heat, stagger, pilot concussion, status
 * buildup and part damage to the target unit. Part damage goes either through GetDamagedPart,
 * which picks one weighted random part, or through DisperseDamage and DisperseDamageFromScaling,
 * which split damage across sockets. Both paths end in OnPartDamage, which drains barrier before
 * integrity and fires destruction callbacks. The two weighted dictionaries and the search counter
 * are shared scratch state that these methods reuse between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Reactive system driven by changes to SimulationTime. It processes its own damage-event group
    /// instead of the collected entities.
    /// </summary>
    public class CombatDamageSystem : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// A trigger collider carrying this tag counts as a shield hit, even when the event itself
        /// is not flagged as shielded.
        /// </summary>
        public const string shieldColliderTag = "ShieldCollider";

        /// <summary>
        /// Reused by GetEntities every tick so the snapshot of damage events needs no new list per
        /// frame.
        /// </summary>
        List<CombatEntity> damageEventBuffer = new List<CombatEntity>();
        /// <summary>
        /// Scratch map from candidate part to weight for GetDamagedPart's single-part pick. It is
        /// cleared before each fill.
        /// </summary>
        Dictionary<EquipmentEntity, float> hitPartsWeightedDirect = new Dictionary<EquipmentEntity, float>(20);
        /// <summary>
        /// Scratch map from live part to socket proportion for DisperseDamageFromScaling. It is
        /// cleared at the start of each call.
        /// </summary>
        Dictionary<EquipmentEntity, float> hitPartsWeighted = new Dictionary<EquipmentEntity, float>(20);
        CombatContext combat;
        IGroup<CombatEntity> damageEventGroup;
        /// <summary>
        /// Counts recursive direction fallbacks inside GetDamagedPart. It is reset when a part is
        /// found, when the limit is exceeded, or when the hit table lacks the direction.
        /// </summary>
        int partSearchIterations;
        /// <summary>
        /// Static builder shared by all instances, used only to assemble one multi-line dispersion
        /// log entry at a time.
        /// </summary>
        static System.Text.StringBuilder sbDamage = new System.Text.StringBuilder();

        public CombatDamageSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            // Matches events that have both DamageEvent and InflictedDamage, plus at least one of
            // the listed optional components, and are not destroyed. Execute then requires a
            // target and facing, so some matched events are only destroyed and never applied.
            damageEventGroup = combat.GetGroup(CombatMatcher.AllOf
            (
                CombatMatcher.DamageEvent,
                CombatMatcher.InflictedDamage
            )
            .AnyOf
            (
                CombatMatcher.DamageSplash,
                CombatMatcher.DamageDispersed,
                CombatMatcher.EventSourceEntity,
                CombatMatcher.Facing,
                CombatMatcher.Position,
                CombatMatcher.EventTargetEntity,
                CombatMatcher.InflictedConcussion,
                CombatMatcher.InflictedHeat,
                CombatMatcher.InflictedStagger,
                CombatMatcher.InflictedBuildup
            )
            .NoneOf(CombatMatcher.Destroyed));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Any add or replace of SimulationTime triggers Execute, giving one damage pass per
            // simulation step.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            // The collected entities only decide whether Execute runs; the damage events
            // themselves come from damageEventGroup.
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Events are copied into the buffer first, because marking them destroyed below
            // removes them from the live group during the loop.
            var damageEvents = damageEventGroup.GetEntities(damageEventBuffer);

            DataContainerSettingsSimulation simSettings = DataShortcuts.sim;

            bool blockForDamageInEnemy = simSettings.noDamageEnemy;
            bool blockForDamageInFriendly = simSettings.noDamageFriendly;
            bool useLogging = simSettings.logCombatDamage;

            // Friendly damage is also blocked when the active scenario does not use unit loss.
            // Enemy blocking depends only on the setting.
            if (!blockForDamageInFriendly)
            {
                DataContainerScenario scenarioToCheck = ScenarioUtility.GetCurrentScenario();
                if (scenarioToCheck != null && !scenarioToCheck.coreProc.unitLossUsed)
                {
                    blockForDamageInFriendly = true;
                }
            }

            for (int i = 0; i < damageEvents.Count; ++i)
            {
                CombatEntity damageEvent = damageEvents[i];

                // Returns 1 + (attacker level − target level) × perLevel, clamped to [min, max].
                // For example, perLevel 0.1 with attacker 5 and target 3 gives 1.2 before
                // clamping. Without a Level component it returns 1, still clamped to the range. It
                // captures the current damageEvent from the loop.
                float CalcLevelMultiplier(float p_perLevel, float p_min, float p_max, int levelIn, int levelTgt)
                {
                    float level = 1f;
                    if (damageEvent.hasLevel)
                    {
                        int levelDif = levelIn - levelTgt;
                        level += levelDif * p_perLevel;
                    }

                    return Mathf.Clamp(level, p_min, p_max);
                }

                // Delayed events stay untouched until a later tick. Every undelayed event is
                // marked destroyed before validation, so one missing its target or facing is
                // dropped, not retried.
                if (!damageEvent.hasDelay)
                {
                    damageEvent.isDestroyed = true;

                    if (!damageEvent.hasEventTargetEntity)
                        continue;

                    CombatEntity eventTarget = IDUtility.GetCombatEntity(damageEvent.eventTargetEntity.combatID);
                    if (eventTarget == null)
                        continue;

                    if (!damageEvent.hasFacing)
                        continue;

                    // This collider later drives the impact animation. Setting it to null below
                    // suppresses the impact animation for this hit.
                    Collider triggerSource = null;
                    if (damageEvent.hasTriggerSource)
                    {
                        triggerSource = damageEvent.triggerSource.c;
                    }

                    Vector3 hitDirection = damageEvent.facing.v;
                    Vector3 hitPosition = damageEvent.position.v;

                    // On a shield hit, the mech view records the shield hit point and direction
                    // and plays recoil, instead of using the regular impact collider.
                    if (damageEvent.isDamageEventShielded || (triggerSource != null && triggerSource.gameObject.CompareTag(shieldColliderTag)))
                    {
                        if (eventTarget.hasMechAnimationView)
                        {
                            CombatMechAnimationView mechAnimationView = eventTarget.mechAnimationView.view;
                            if (mechAnimationView != null)
                            {
                                mechAnimationView.lastShotStartTime = mechAnimationView.simulationTime;
                                mechAnimationView.hitPositionShield = hitPosition;
                                mechAnimationView.hitDirectionShield = hitDirection;
                                mechAnimationView.hitShield = true;

                                if (mechAnimationView.recoil != null)
                                {
                                    mechAnimationView.ApplyRecoil(false, true, mechAnimationView.recoilOffset, mechAnimationView.additivity, mechAnimationView.recoilMag);
                                }

                                triggerSource = null; // Block impact animation
                            }
                        }
                    }

                    // Colliders on any layer other than this one do not drive the impact
                    // animation.
                    if (triggerSource != null && triggerSource.gameObject.layer != 13)
                    {
                        triggerSource = null; // Block impact animation
                    }

                    // Gives a direction key relative to the target's rotation. The code below
                    // handles "front", "back", "left" and "right".
                    string hitDirectionValue = CombatUtilities.GetHitDirection(eventTarget.rotation.q, hitDirection);
                    // Heat and internal events skip the world hit marker, the hit audio cue, the
                    // impact animation and the hit FX.
                    if (!damageEvent.isDamageHeat && !damageEvent.isDamageEventInternal)
                        CIHelperWorldMarkers.OnUnitDirectionHit(eventTarget.id.id, hitDirectionValue);

                    PersistentEntity linkedPersistentEntityTarget = IDUtility.GetLinkedPersistentEntity(eventTarget);
                    if (linkedPersistentEntityTarget != null)
                    {
                        if (linkedPersistentEntityTarget.hasFaction && !damageEvent.isDamageHeat && !damageEvent.isDamageEventInternal)
                        {
                            // Plays the friendly hit cue when the target's faction key is exactly
                            // "Phantoms", otherwise the enemy cue.
                            if (string.Equals(linkedPersistentEntityTarget.faction.s, "Phantoms"))
                                AudioUtility.CreateAudioEvent("ui_hit_pip_friendly", eventTarget.position.v);
                            else
                                AudioUtility.CreateAudioEvent("ui_hit_pip_enemy", eventTarget.position.v);
                        }
                    }

                    // Targets without a persistent link or a hit table only get the marker and
                    // audio above. No damage, heat or animation is applied to them.
                    if (linkedPersistentEntityTarget != null && linkedPersistentEntityTarget.hasDataLinkUnitHitTable)
                    {
                        bool isTargetFriendly = CombatUIUtility.IsUnitFriendly(linkedPersistentEntityTarget);
                        // Blocking does not skip the event. It makes losses non-lethal: parts keep
                        // at least 1 integrity, the pilot concussion floor is raised, and stagger
                        // cannot crash the unit.
                        bool blockDamage = isTargetFriendly ? blockForDamageInFriendly : blockForDamageInEnemy;

                        // Scenario tags are only read when the settings do not already block
                        // damage.
                        if (!blockDamage && eventTarget.hasUnitScenarioTags)
                        {
                            HashSet<string> targetTags = eventTarget.unitScenarioTags.tags;
                            // "flag_reduced_damage_in" turns on non-lethal blocking.
                            // "flag_no_damage_in" skips everything else for this event, which is
                            // already marked destroyed.
                            if (targetTags.Contains("flag_reduced_damage_in"))
                            {
                                blockDamage = true;
                            }
                            if (targetTags.Contains("flag_no_damage_in"))
                            {
                                continue;
                            }
                        }

                        bool shieldProtectionHit = false;
                        bool shieldProtectionPossible = false;
                        // Only mech-class units can be protected by shields.
                        // shieldProtectionPossible also gates the weight-based concussion scaling
                        // below.
                        if (string.Equals(UnitClassKeys.mech, linkedPersistentEntityTarget.dataKeyUnitClass.s))
                        {
                            shieldProtectionPossible = true;

                            EquipmentEntity shieldHit = null;
                            if (damageEvent.isDamageEventShielded) // Direct targeting of shield equipment item
                            {
                                shieldHit = EquipmentUtility.GetPartInUnit(linkedPersistentEntityTarget, "equipment_left");
                            }
                            else // Can be hit due to shield protection
                            {
                                // GetShieldHit returns a shield part only when the hit direction
                                // is covered by an active or passive shield.
                                shieldHit = GetShieldHit(hitDirectionValue, linkedPersistentEntityTarget, eventTarget);
                            }

                            if (shieldHit != null)
                            {
                                shieldProtectionHit = true;

                                if (useLogging && !shieldProtectionHit)
                                    Debug.LogFormat("Processing DE {0} ({1}) targeting unit: {2} / {3} | Direction: {4} | Shielded: {5} | Hitting shield part: {6}",
                                        IDUtility.ToLog(damageEvent), damageEvent.damageGroup.e, IDUtility.ToLog(linkedPersistentEntityTarget), IDUtility.ToLog(eventTarget), hitDirectionValue, damageEvent.isDamageEventShielded, IDUtility.ToLog(shieldHit));

                                // The shield part takes the full inflicted damage. For mechs with
                                // an animation view, the check further down then stops before
                                // regular part damage; without a view, regular part damage follows
                                // as well.
                                OnPartDamage(linkedPersistentEntityTarget, eventTarget, shieldHit, damageEvent, damageEvent.inflictedDamage.f, hitDirectionValue, damageEvent.isInflictedDamageNormalized, blockDamage);
                            }
                        }

                        if (useLogging && !shieldProtectionHit)
                            Debug.LogFormat("Processing DE {0} ({1}) targeting unit: {2} / {3} | Direction: {4} | Shielded: {5}",
                                IDUtility.ToLog(damageEvent), damageEvent.damageGroup.e, IDUtility.ToLog(linkedPersistentEntityTarget), IDUtility.ToLog(eventTarget), hitDirectionValue, damageEvent.isDamageEventShielded);

                        // handle heat
                        int levelOut = damageEvent.hasLevel ? damageEvent.level.i : 1;
                        // Target level is the unit's average level rounded to an integer. levelOut
                        // defaults to 1, but the multiplier ignores levels when the event has no
                        // Level component.
                        int levelIn = Mathf.RoundToInt(DataHelperStats.GetAverageUnitLevel(linkedPersistentEntityTarget, false));

                        if (damageEvent.hasInflictedHeat)
                        {
                            // Heat modifier = level multiplier × shield multiplier (only if
                            // shielded) × (1 − resist). For example, 1.2 × (1 − 0.25) = 0.9, so 10
                            // inflicted heat adds 9.
                            float heatModifier = 1f;

                            // - use level if possible
                            heatModifier *= CalcLevelMultiplier(simSettings.heatLevelOffsetMultiplier, simSettings.heatLevelMinMultiplier, simSettings.heatLevelMaxMultiplier, levelOut, levelIn);
                            if (shieldProtectionHit)
                            {
                                heatModifier *= simSettings.shieldVsHeatDamageMultiplier;
                            }

                            // - resist stat serves as an additional multiplier
                            float heatResist = DataHelperStats.GetCachedStatForUnit("res_heat", linkedPersistentEntityTarget);
                            // Resist is clamped to [0,1], so a resist of 1 or more zeroes the
                            // modifier and the heat step is skipped.
                            if (heatResist > 0f)
                            {
                                float heatResistInverted = (1f - Mathf.Clamp01(heatResist));
                                heatModifier *= heatResistInverted;
                            }

                            // Heat is only added to targets that already carry a Heat component.
                            if (eventTarget.hasHeat && heatModifier > 0f)
                                eventTarget.ReplaceHeat(eventTarget.heat.f + (heatModifier * damageEvent.inflictedHeat.f));
                        }

                        // Stagger needs the setting enabled and a crashable target that is not
                        // already crashing.
                        if (simSettings.staggerUsed && damageEvent.hasInflictedStagger && !eventTarget.isCrashing && eventTarget.isCrashable)
                        {
                            // apply stagger
                            float staggerOld = eventTarget.hasStaggerDebuff ? eventTarget.staggerDebuff.amount : 0f;
                            float staggerImpact = damageEvent.inflictedStagger.f;

                            // - use level if possible
                            staggerImpact *= CalcLevelMultiplier(simSettings.staggerLevelOffsetMultiplier, simSettings.staggerLevelMinMultiplier, simSettings.staggerLevelMaxMultiplier, levelOut, levelIn);
                            if (shieldProtectionHit)
                            {
                                staggerImpact *= simSettings.shieldVsStaggerDamageMultiplier;
                            }

                            // - stagger resist stat serves as an additional multiplier
                            float staggerResist = DataHelperStats.GetCachedStatForUnit("res_stagger", linkedPersistentEntityTarget);
                            if (staggerResist > 0f)
                            {
                                float staggerResistInverted = (1f - Mathf.Clamp01(staggerResist));
                                staggerImpact *= staggerResistInverted;
                            }

                            // The debuff amount accumulates onto any existing stagger debuff.
                            // Stability is read again after the update, so this hit can cause the
                            // crash.
                            if (staggerImpact > 0f)
                            {
                                eventTarget.ReplaceStaggerDebuff(staggerOld + staggerImpact);

                                // - crash the unit once its stability drops below zero
                                int stability = CombatUtilities.GetUnitStability(eventTarget);
                                if (stability < 0 && !blockDamage)
                                {
                                    // The crash is stamped with the current simulation time and
                                    // carries the hit direction key.
                                    ActionUtility.CrashEntity(eventTarget, hitDirectionValue, Contexts.sharedInstance.combat.simulationTime.f);
                                }
                            }
                        }

                        // handle concussion
                        if (damageEvent.hasInflictedConcussion && !ScenarioUtility.IsUnitTagged(eventTarget, "flag_no_concussion_in"))
                        {
                            float concussionDamage = damageEvent.inflictedConcussion.f;

                            // - use level if possible
                            concussionDamage *= CalcLevelMultiplier(simSettings.concussionLevelOffsetScalar, simSettings.concussionLevelMinScalar, simSettings.concussionLevelMaxScalar, levelOut, levelIn);
                            if (shieldProtectionHit)
                            {
                                concussionDamage *= simSettings.shieldVsConcussionDamageMultiplier;
                            }

                            // Weight scaling applies only to mechs. The body weight class is used
                            // when body scaling is enabled and the unit has a body index;
                            // otherwise the general index is used if present.
                            if (shieldProtectionPossible && simSettings.concussionScalingFromWeight)
                            {
                                if (simSettings.concussionScalingFromWeightBody && eventTarget.hasWeightClassIndexBody)
                                {
                                    var weightClass = DataHelperStats.GetWeightClassFromIndex(eventTarget.weightClassIndexBody.i);
                                    if (weightClass != null && weightClass.valuesWeight != null)
                                        concussionDamage *= weightClass.valuesWeight.concussionMultiplier;
                                }
                                else if (eventTarget.hasWeightClassIndex)
                                {
                                    var weightClass = DataHelperStats.GetWeightClassFromIndex(eventTarget.weightClassIndex.i);
                                    if (weightClass != null && weightClass.valuesWeight != null)
                                        concussionDamage *= weightClass.valuesWeight.concussionMultiplier;
                                }
                            }

                            // The flanking multiplier applies only to direct hits from behind, not
                            // to splash or dispersed damage.
                            if (string.Equals(hitDirectionValue, "back") && !damageEvent.isDamageSplash && !damageEvent.isDamageDispersed)
                            {
                                concussionDamage *= simSettings.concussionScalarFlanking;
                            }

                            // - resist stat serves as an additional multiplier
                            float concussionResist = DataHelperStats.GetCachedStatForUnit("res_concussion", linkedPersistentEntityTarget);
                            if (concussionResist > 0f)
                            {
                                float concussionResistInverted = (1f - Mathf.Clamp01(concussionResist));
                                concussionDamage *= concussionResistInverted;
                            }

                            if (concussionDamage > 0f)
                            {
                                // Concussion damages the pilot linked to the target's persistent
                                // unit, not the unit itself.
                                PersistentEntity pilotEntity = IDUtility.GetLinkedPilot(IDUtility.GetLinkedPersistentEntity(eventTarget));
                                if (pilotEntity != null)
                                {
                                    if (pilotEntity.hasPilotHealth && pilotEntity.hasPilotStats && pilotEntity.hasPilotConcussionInputs)
                                    {
                                        float pilotHealthCurrent = pilotEntity.pilotHealth.f;
                                        float pilotHealthLimit = pilotEntity.pilotStats.healthLimit;
                                        float pilotHealthMinimum = pilotEntity.pilotConcussionInputs.concussionThreshold;
                                        // Blocking raises the floor to max(1, threshold + 1). For
                                        // example, threshold 20 gives floor 21, so the pilot stays
                                        // above the concussion threshold.
                                        if (blockDamage)
                                        {
                                            pilotHealthMinimum = Mathf.Max(1f, pilotHealthMinimum + 1f);
                                        }

                                        // The loss is scaled by the pilot's damage scaling, and
                                        // the new health is clamped to [floor, health limit]. For
                                        // example, health 50, loss 40 and floor 20 leave 20.
                                        // History and popup still record the full unclamped 40.
                                        float pilotHealthLostTotal = concussionDamage * CombatUtilities.GetDamageScaling(pilotEntity);
                                        float pilotHealthNew = Mathf.Clamp(pilotHealthCurrent - pilotHealthLostTotal, pilotHealthMinimum, pilotHealthLimit);
                                        pilotEntity.ReplacePilotHealth(pilotHealthNew);
                                        eventTarget.executionHistory.values.lostPilotHealth += pilotHealthLostTotal;
                                        CIViewCombatPopups.AddDamageText(eventTarget, "dmg_concussion", pilotHealthLostTotal, "F0", true);
                                        CombatUtilities.RefreshExecutionHistory(eventTarget, false);
                                    }
                                }
                            }
                        }

                        // handle buildup
                        if (damageEvent.hasInflictedBuildup)
                        {
                            InflictedBuildup inflictedBuildup = damageEvent.inflictedBuildup;
                            float buildupInflicted = inflictedBuildup.amount;
                            // Buildup uses the same level multiplier form as heat. Events flagged
                            // as heat damage report their status source as Overheat instead of
                            // Hit.
                            float level = CalcLevelMultiplier(simSettings.buildupLevelOffsetScalar, simSettings.buildupLevelMinScalar, simSettings.buildupLevelMaxScalar, levelOut, levelIn);

                            UnitStatusSource source = damageEvent.isDamageHeat ? UnitStatusSource.Overheat : UnitStatusSource.Hit;
                            UnitStatusUtility.OffsetBuildup(eventTarget, inflictedBuildup.key, buildupInflicted * level, source);
                        }

                        // handle everything else
                        if (eventTarget.hasMechAnimationView)
                        {
                            // For a mech with an animation view, a shield hit ends processing
                            // here. That skips hit impulses, the impact animation and regular part
                            // damage.
                            CombatMechAnimationView mav = eventTarget.mechAnimationView.view;
                            if (mav != null)
                            {
                                mav.pilotFeedWeight = 1f;
                                mav.hitShield = shieldProtectionHit;
                                if (shieldProtectionHit)
                                {
                                    continue;
                                }
                            }
                        }

                        if (eventTarget.hasTankAnimationView)
                        {
                            CombatTankAnimationView tav = eventTarget.tankAnimationView.view;
                            if (tav != null)
                            {
                                tav.pilotFeedWeight = 1f;
                            }
                        }

                        // The selection portrait gets an impulse when the hit unit is the selected
                        // one.
                        if (combat.hasUnitSelected && combat.unitSelected.id == eventTarget.id.id)
                        {
                            PilotView.Get("combatSelection").OnHitImpulse(hitDirection);
                        }

                        // The targeted-unit portrait gets the same impulse, with a null check on
                        // the view lookup.
                        if (combat.hasUnitTargeted && combat.unitTargeted.id == eventTarget.id.id)
                        {
                            PilotView pv = PilotView.Get("combatTarget");
                            if (pv != null)
                                pv.OnHitImpulse(hitDirection);
                        }

                        OnImpactAnimation(eventTarget, hitDirection, hitPosition, triggerSource, damageEvent);

                        // Splash plus dispersed spreads damage by the unit-wide socket proportions
                        // with no direction key. That means no front/back redirect and no
                        // directional modifier in OnPartDamage.
                        if (damageEvent.isDamageSplash && damageEvent.isDamageDispersed)
                        {
                            var socketProportions = linkedPersistentEntityTarget.dataLinkUnitHitTable.data.socketProportions;
                            DisperseDamageFromScaling(linkedPersistentEntityTarget, eventTarget, damageEvent, damageEvent.inflictedDamage.f, null, socketProportions, damageEvent.isInflictedDamageNormalized, blockDamage, 0);
                        }
                        else if (damageEvent.isDamageDispersed || damageEvent.isDamageSplash)
                        {
                            // Only one of splash or dispersed set: damage is split using the
                            // proportions for the hit direction.
                            DisperseDamage(linkedPersistentEntityTarget, eventTarget, damageEvent, damageEvent.inflictedDamage.f, hitDirectionValue, damageEvent.isInflictedDamageNormalized, blockDamage, 0);
                        }
                        else
                        {
                            // Plain hits send all damage to one weighted random live part. A null
                            // part makes OnPartDamage return without effect.
                            EquipmentEntity hitPart = GetDamagedPart(hitDirectionValue, linkedPersistentEntityTarget);
                            OnPartDamage(linkedPersistentEntityTarget, eventTarget, hitPart, damageEvent, damageEvent.inflictedDamage.f, hitDirectionValue, damageEvent.isInflictedDamageNormalized, blockDamage);
                        }
                    } // has persistent link target
                } // not delayed damage event
            }
        }

        /// <summary>
        /// Looks up the hit direction's socket proportions and hands them to
        /// DisperseDamageFromScaling. If the direction has no entry, nothing is applied. The depth
        /// limit of 3 bounds the front/back redirect recursion between the two methods.
        /// </summary>
        void DisperseDamage(PersistentEntity damagedUnitPersistent, CombatEntity damagedUnitCombat, CombatEntity damageEvent, float inflictedDamage, string directionKey, bool normalized, bool blockLoss, int depth)
        {
            if (depth >= 3)
            {
                return;
            }

            if (damagedUnitPersistent.dataLinkUnitHitTable.data.directions.TryGetValue(directionKey, out var hitAngleData) && hitAngleData != null && hitAngleData.socketProportions != null)
            {
                DisperseDamageFromScaling(damagedUnitPersistent, damagedUnitCombat, damageEvent, inflictedDamage, directionKey, hitAngleData.socketProportions, normalized, blockLoss, depth);
            }
        }

        /// <summary>
        /// Splits inflictedDamage across the sockets that still have a living part, weighting each
        /// by its socket proportion. When none are alive and a direction is given, it redirects to
        /// "front", or to "back" if already front, one depth deeper.
        /// </summary>
        void DisperseDamageFromScaling(PersistentEntity damagedUnitPersistent, CombatEntity damagedUnitCombat, CombatEntity damageEvent, float inflictedDamage, string directionKey, Dictionary<string, float> socketProportions, bool normalized, bool blockLoss, int depth)
        {
            if (socketProportions == null)
            {
                return;
            }

            if (depth >= 3)
            {
                return;
            }

            int proportionEntriesCount = socketProportions.Count;
            if (proportionEntriesCount <= 0)
            {
                return;
            }

            // Only parts that exist, are not destroyed, and have integrity above zero receive a
            // share.
            hitPartsWeighted.Clear();
            var damagedUnitParts = EquipmentUtility.GetPartsInUnit(damagedUnitPersistent);
            foreach (var kvp in socketProportions)
            {
                string socket = kvp.Key;
                float proportion = kvp.Value;
                EquipmentEntity hitPart = EquipmentUtility.GetPartInUnit(damagedUnitPersistent, socket, false, damagedUnitParts);

                if (hitPart != null && !hitPart.isDestroyed && hitPart.hasIntegrityNormalized && hitPart.integrityNormalized.f > 0f)
                {
                    hitPartsWeighted.Add(hitPart, proportion);
                }
            }

            int hitPartsWeightedCount = hitPartsWeighted.Count;
            // With no direction key, as in unit-wide splash, there is no redirect and the loop
            // below simply runs zero times.
            if (hitPartsWeightedCount == 0 && !string.IsNullOrEmpty(directionKey))
            {
                string redirectDirection = "front";
                if (directionKey == redirectDirection)
                {
                    redirectDirection = "back";
                }
                DisperseDamage(damagedUnitPersistent, damagedUnitCombat, damageEvent, inflictedDamage, redirectDirection, damageEvent.isInflictedDamageNormalized, blockLoss, depth + 1);
                return;
            }

            bool log = DataShortcuts.sim.logCombatDamage;
            if (log)
            {
                sbDamage.Clear();
                sbDamage.Append($"Damage to {IDUtility.ToLog(damagedUnitPersistent)} dispersed from {directionKey} to {hitPartsWeighted.Count} parts:");
            }

            // Scales shares up when some sockets are dead. For example, 4 entries of 0.25 with 2
            // parts alive gives multiplier 2, so each part takes 0.5 of the damage. Clamp01 caps
            // any share at the full damage.
            float countMultiplier = 1f;
            if (hitPartsWeightedCount != proportionEntriesCount)
            {
                countMultiplier = (float)proportionEntriesCount / (float)hitPartsWeightedCount;
            }

            foreach (var kvp in hitPartsWeighted)
            {
                EquipmentEntity partHit = kvp.Key;
                float proportion = Mathf.Clamp01(kvp.Value * countMultiplier);
                float partDamage = inflictedDamage * proportion;

                if (log)
                    sbDamage.Append($"\n- {partHit.partParentUnit.socket}: {inflictedDamage:0.##} x {kvp.Value:0.##} x {countMultiplier:0.##} = {partDamage:0.##} ({IDUtility.ToLog(partHit)})");

                // Each share goes through OnPartDamage, which applies the unit scaling, direction
                // modifier and barrier logic per part.
                OnPartDamage(damagedUnitPersistent, damagedUnitCombat, partHit, damageEvent, partDamage, directionKey, normalized, blockLoss);
            }

            if (log)
                Debug.Log(sbDamage.ToString());
        }

        /// <summary>
        /// Applies damage to one part. The damage is scaled by the unit's damage scaling and the
        /// hit direction's modifier, then drains barrier before integrity. It then records history,
        /// popups, audio and FX, and runs part damage or destruction callbacks. It is static so
        /// other code can apply part damage directly; damageEvent may be null.
        /// </summary>
        public static void OnPartDamage(PersistentEntity unitPersistentDamaged, CombatEntity unitCombatDamaged, EquipmentEntity partDamaged, CombatEntity damageEvent, float damage, string directionKey, bool normalized, bool blockLoss)
        {
            if (partDamaged == null || !partDamaged.hasIntegrityNormalized)
            {
                return;
            }

            if (damage <= 0f)
            {
                return;
            }

            float timeRecorded = Contexts.sharedInstance.combat.simulationTime.f;
            string socket = partDamaged.partParentUnit.socket;
            bool crit = damageEvent != null && damageEvent.isDamageOptimal;

            float damageScaling = CombatUtilities.GetDamageScaling(unitPersistentDamaged);
            float damageLossScaled = damage * damageScaling;

            bool barrierDamaged = false;
            float barrierLossTotal = 0f;
            bool barrierHit = false;

            // Apply directional multiplier from the unit's data
            if (unitCombatDamaged.hasHitDirectionModifiers && !string.IsNullOrEmpty(directionKey))
            {
                // A direction modifier of zero or less cancels the damage entirely; a missing
                // entry leaves the damage unscaled.
                if (unitCombatDamaged.hitDirectionModifiers.s.TryGetValue(directionKey, out float directionModifier))
                {
                    if (directionModifier <= 0f)
                    {
                        return;
                    }

                    damageLossScaled *= directionModifier;
                }
            }

            // Barrier stats
            float barrierLimit = DataHelperStats.GetCachedStatForPart("barrier", partDamaged);

            float barrierNormalizedValue = partDamaged.hasBarrierNormalized ? partDamaged.barrierNormalized.f : 0f;
            // Barrier and integrity are stored normalized to 0..1 and converted to absolute values
            // using the part's cached "barrier" and "hp" stats.
            float barrierCurrent = barrierNormalizedValue * barrierLimit;
            float barrierCurrentNormalizedResult = barrierNormalizedValue;
            float barrierResult = barrierCurrent;

            // Integrity stats
            float integrityLimit = DataHelperStats.GetCachedStatForPart("hp", partDamaged);

            float integrityNormalizedValue = partDamaged.hasIntegrityNormalized ? partDamaged.integrityNormalized.f : 0f;
            float integrityCurrent = integrityNormalizedValue * integrityLimit;
            float integrityCurrentNormalizedResult = integrityNormalizedValue;
            float integrityResult = integrityCurrent;

            if (DataShortcuts.sim.logCombatDamage)
                Debug.Log($" - DE {IDUtility.ToLog(damageEvent)} applied to part {IDUtility.ToLog(partDamaged)} | Damage: {damageLossScaled:0.##}");

            // Barrier must be damaged first
            if (partDamaged.hasBarrierNormalized && barrierLimit > 0f)
            {
                // The unit is flagged as barrier-damaged whenever the part has a barrier stat,
                // even when that barrier is already empty.
                unitCombatDamaged.isBarrierDamaged = true;

                if (barrierNormalizedValue > 0f)
                {
                    // In normalized mode, damage is a fraction of the stat limit, and the barrier
                    // does not reduce the amount that reaches integrity below.
                    if (normalized)
                    {
                        barrierCurrentNormalizedResult = Mathf.Max(0f, barrierNormalizedValue - damageLossScaled);
                        barrierResult = barrierCurrentNormalizedResult * barrierLimit;
                    }
                    else
                    {
                        // Absolute mode carries only the overflow to integrity. For example,
                        // barrier 30 and damage 50 leave barrier 0 and 20 damage for integrity.
                        barrierResult = Mathf.Max(0f, barrierCurrent - damageLossScaled);
                        barrierCurrentNormalizedResult = barrierResult / barrierLimit;
                        damageLossScaled = Mathf.Max(0f, damageLossScaled - (barrierCurrent - barrierResult));
                    }

                    barrierLossTotal = barrierCurrent - barrierResult;

                    partDamaged.ReplaceBarrierNormalized(barrierCurrentNormalizedResult);
                    unitCombatDamaged.executionHistory.values.lostBarrier += barrierLossTotal;
                    CombatUtilities.RefreshExecutionHistory(unitCombatDamaged, false);

                    CIViewCombatPopups.AddDamageText(unitCombatDamaged, "dmg_barrier", barrierLossTotal, "F0", true);
                    CIViewCombatPopups.AddPopup(crit ? "hm_barrier_crit" : "hm_barrier", true, unitCombatDamaged);
                    barrierDamaged = true;

                    unitCombatDamaged.isBarrierDamaged = true;
                    barrierHit = true;
                }
            }

            if (damageLossScaled > 0f)
            {
                // Normalized damage 0.25 removes a quarter of the part's maximum integrity;
                // absolute damage subtracts raw points. Both are floored at 0.
                if (normalized)
                {
                    integrityCurrentNormalizedResult = Mathf.Max(0f, integrityNormalizedValue - damageLossScaled);
                    integrityResult = integrityCurrentNormalizedResult * integrityLimit;
                }
                else
                {
                    integrityResult = Mathf.Max(0f, integrityCurrent - damageLossScaled);
                    integrityCurrentNormalizedResult = integrityResult / integrityLimit;
                }
            }

            // The change is measured before the blocking clamp, so history and popups show the
            // unblocked loss. For example, 5 integrity and 10 damage report 5 even when blocking
            // keeps 1.
            float integrityChangeTotal = integrityCurrent - integrityResult;

            if (blockLoss)
            {
                // Blocking keeps at least 1 absolute integrity point, so the part cannot reach
                // zero and the destruction branch below is not reached.
                integrityResult = Mathf.Max(1f, integrityResult);
                integrityCurrentNormalizedResult = integrityResult / integrityLimit;
            }

            if (!UtilityMath.RoughlyEqual(integrityCurrentNormalizedResult, integrityCurrentNormalizedResult))
            {
                Debug.LogFormat("Part {0} in unit {1} / {2} damaged: {3} > {4} | {5} > {6} ({7})",
                    IDUtility.ToLog(partDamaged), IDUtility.ToLog(unitPersistentDamaged), IDUtility.ToLog(unitCombatDamaged),
                    integrityNormalizedValue, integrityCurrentNormalizedResult,
                    integrityCurrent, integrityResult, integrityResult - integrityCurrent);
            }

            partDamaged.ReplaceIntegrityNormalized(integrityCurrentNormalizedResult);
            unitCombatDamaged.executionHistory.values.lostIntegrity += integrityChangeTotal;
            CombatUtilities.RefreshExecutionHistory(unitCombatDamaged, false);

            // The last-damaged time is stamped even when the integrity change is zero.
            unitCombatDamaged.ReplaceLastDamagedTime(timeRecorded);

            CIViewCombatPopups.AddDamageText(unitCombatDamaged, "dmg_integrity", integrityChangeTotal, "F0", true);
            if (!barrierDamaged)
            {
                CIViewCombatPopups.AddPopup(crit ? "hm_integrity_crit" : "hm_integrity", true, unitCombatDamaged);
                barrierDamaged = true;
            }

            // The audio impact power is raw unscaled damage as a percentage of max integrity. For
            // example, 25 damage on 200 hp gives 12.5.
            float damagePercent = damage * 100f / integrityLimit;
            if (damageEvent != null && damageEvent.hasPosition && damageEvent.hasImpactSound && !damageEvent.isDamageHeat && !damageEvent.isDamageEventInternal)
            {
                AudioUtility.CreateAudioEvent(damageEvent.impactSound.s, damageEvent.position.v)
                    .AddAudioSyncUpdate("impact_power", damagePercent);
            }

            if (unitCombatDamaged.hasCombatView)
            {
                unitCombatDamaged.combatView.view.visualManager.OnIntegrityChange(socket, integrityCurrentNormalizedResult);
            }

            if (damageEvent != null)
            {
                CombatUtilities.RefreshExecutionHistory(unitCombatDamaged, false);
                if (!damageEvent.isDamageHeat && !damageEvent.isDamageEventInternal)
                {
                    // FX priority: ricochet over barrier over plain integrity. Heat and internal
                    // events play no FX.
                    string fxToPlay = "fx_hit_unit_integrity";
                    if (damageEvent.isDamageFromRicochet)
                        fxToPlay = "fx_hit_unit_ricochet";
                    else if (barrierHit)
                        fxToPlay = "fx_hit_unit_barrier";
                    AssetPoolUtility.ActivateInstance(fxToPlay, damageEvent.position.v, damageEvent.facing.v);
                }
            }

            if (integrityCurrentNormalizedResult > 0f)
            {
                // "on_part_damage" fires only when the part survives the hit.
                EquipmentUtility.OnPartEventGeneral(partDamaged, "on_part_damage");
            }

            // Do not process the rest of the logic if there's integrity left or if the part is already wrecked
            if (!UnityEngine.Mathf.Approximately(integrityCurrentNormalizedResult, 0f) || partDamaged.isWrecked)
            {
                return;
            }

            EquipmentUtility.OnPartDestruction(unitCombatDamaged, damageEvent, unitPersistentDamaged, partDamaged, directionKey);

            // Callbacks on parent weapon destruction

            if (damageEvent != null && damageEvent.hasParentPart)
            {
                // The weapon part that produced the event gets a destruction callback. It needs
                // the event's position and facing, which serve as both origin and target point.
                EquipmentEntity weaponPart = IDUtility.GetEquipmentEntity(damageEvent.parentPart.equipmentID);
                if (weaponPart != null)
                {
                    // Only called when the damage event has a position and facing
                    bool hadPosition = false;
                    Vector3 position = Vector3.zero;
                    Vector3 facing = Vector3.zero;
                    if (damageEvent.hasPosition && damageEvent.hasFacing)
                    {
                        hadPosition = true;
                        position = damageEvent.position.v;
                        facing = damageEvent.facing.v;
                    }

                    if (hadPosition)
                        EquipmentUtility.OnPartEventTargeted(weaponPart, "on_wpn_part_destruction", position, facing, position, unitCombatDamaged);
                }
            }
        }

        /// <summary>
        /// Builds up a hit-reaction vector in the target's local space, scaled by the simulation
        /// delta time and capped at length 1. It also passes hit details to the mech animator.
        /// Contact-beam hits get random rotational jitter and a faster decay. Heat and internal
        /// events are ignored.
        /// </summary>
        public static void OnImpactAnimation(CombatEntity damagedCombatEntity, Vector3 damageDirection, Vector3 damagePosition, Collider damageCollider, CombatEntity damageEvent)
        {
            if (damageEvent != null)
            {
                if (damageEvent.isDamageEventInternal || damageEvent.isDamageHeat)
                    return;
            }
            
            float deltaTime = Contexts.sharedInstance.combat.simulationDeltaTime.f;
            if (damagedCombatEntity.hasHitAnimationVector)
            {
                // Add as offset to the rotation of the entity, that way it will rotate consistently in any orientation
                bool spreadDamageAnimation = damageEvent != null && damageEvent.hasDamageGroup && damageEvent.damageGroup.e == DamageEventGroup.ContactBeam;
                Vector3 hitAnimationTotal = damagedCombatEntity.hitAnimationVector.v;
                // Rotating by the inverse of the unit's rotation turns the world hit direction
                // into local space. The jitter is added to that rotation for contact beams only.
                Vector3 hitAnimationNew = Quaternion.Inverse(spreadDamageAnimation ? damagedCombatEntity.rotation.q * Quaternion.Euler(Random.Range(DataShortcuts.anim.hitRandomSpreadLower, DataShortcuts.anim.hitRandomSpreadUpper), Random.Range(DataShortcuts.anim.hitRandomSpreadLower, DataShortcuts.anim.hitRandomSpreadUpper), Random.Range(DataShortcuts.anim.hitRandomSpreadLower, DataShortcuts.anim.hitRandomSpreadUpper)) : damagedCombatEntity.rotation.q) * damageDirection;
                hitAnimationTotal += hitAnimationNew * (DataShortcuts.anim.impactAdditionScalar * deltaTime);
                hitAnimationTotal = Vector3.ClampMagnitude(hitAnimationTotal, 1f);
                damagedCombatEntity.ReplaceHitAnimationVector(hitAnimationTotal);

                // Add position and direction values to be cached by the mech animator component
                if (!damagedCombatEntity.hasMechAnimationView)
                {
                    return;
                }

                CombatMechAnimationView com = damagedCombatEntity.mechAnimationView.view;

                if (com == null)
                {
                    return;
                }

                com.hitPosition = damagePosition;
                com.hitDirection = damageDirection;
                com.damageTypeHitDecay = spreadDamageAnimation ? DataShortcuts.anim.impactDecaySpeedFast : DataShortcuts.anim.impactDecaySpeed;
                com.newHitDamage = true;

                // With no collider but a non-zero direction, the pelvis collider is used as the
                // reaction point.
                if (damageCollider == null && !UtilityMath.RoughlyEqual(damageDirection.magnitude, 0f))
                {
                    com.damageCollider = com.pelvisCollider;
                }
                else
                {
                    com.damageCollider = damageCollider;
                }
            }
        }

        /// <summary>
        /// Picks one live part, weighted by the hit table for the direction. Wrecked units return
        /// null, and system-class units always return their "core" part. When no part on a side is
        /// alive, back, left and right fall back to front, and front falls back to back. The
        /// iteration counter ends an endless front/back bounce after more than 4 tries.
        /// </summary>
        EquipmentEntity GetDamagedPart(string directionKey, PersistentEntity damagedUnitPersistent)
        {
            if (damagedUnitPersistent.isWrecked)
                return null;

            if (damagedUnitPersistent.dataKeyUnitClass.s == UnitClassKeys.system)
                return EquipmentUtility.GetPartInUnit(damagedUnitPersistent, "core");

            partSearchIterations += 1;

            if (damagedUnitPersistent.dataLinkUnitHitTable.data.directions.TryGetValue(directionKey, out var hitAngleData) && hitAngleData != null && hitAngleData.socketProportions != null)
            {
                hitPartsWeightedDirect.Clear();
                var damagedUnitParts = EquipmentUtility.GetPartsInUnit(damagedUnitPersistent);
                foreach (var kvp in hitAngleData.socketProportions)
                {
                    string socket = kvp.Key;
                    float proportion = kvp.Value;
                    EquipmentEntity hitPart = EquipmentUtility.GetPartInUnit(damagedUnitPersistent, socket, false, damagedUnitParts);

                    if (hitPart != null && !hitPart.isDestroyed && hitPart.hasIntegrityNormalized && hitPart.integrityNormalized.f > 0f)
                    {
                        hitPartsWeightedDirect.Add(hitPart, proportion);
                    }
                }

                if (hitPartsWeightedDirect.Count == 0)
                {
                    // Above 4 iterations the search gives up and resets the counter so the next
                    // search starts fresh.
                    if (partSearchIterations > 4)
                    {
                        Debug.LogWarning("Logical error in part hit detection, hit maximum iterations and found no targets");
                        partSearchIterations = 0;
                        return null;
                    }

                    switch (directionKey)
                    {
                        case "back":
                            return GetDamagedPart("front", damagedUnitPersistent);
                        case "left":
                            return GetDamagedPart("front", damagedUnitPersistent);
                        case "right":
                            return GetDamagedPart("front", damagedUnitPersistent);
                        case "front":
                            return GetDamagedPart("back", damagedUnitPersistent);
                    }

                    return null;
                }
                else
                {
                    // Chooses a part at random, with chances proportional to socket proportions.
                    // Resetting the counter here ends a successful chain of fallbacks.
                    EquipmentEntity hitPart = UtilityCollections.GetRandomWeighted(hitPartsWeightedDirect);
                    partSearchIterations = 0;
                    return hitPart;
                }
            }

            // A direction missing from the hit table ends the search with no part.
            Debug.LogWarning("Hit table incomplete, does not contain reference for " + directionKey);
            partSearchIterations = 0;
            return null;
        }

        /// <summary>
        /// Maps the hit direction to the shield part that blocks it. Back hits are never blocked.
        /// Side hits need a passive shield on the same side. Front hits need an active shield, with
        /// the right slot checked before the left.
        /// </summary>
        EquipmentEntity GetShieldHit(string directionKey, PersistentEntity persistentEntity, CombatEntity combatEntity)
        {
            switch (directionKey)
            {
                case "back":
                    return null;
                case "left" when CombatUtilities.IsPassivelyShielded(persistentEntity, combatEntity, "equipment_left"):
                    return EquipmentUtility.GetPartInUnit(persistentEntity, "equipment_left");
                case "right" when CombatUtilities.IsPassivelyShielded(persistentEntity, combatEntity, "equipment_right"):
                    return EquipmentUtility.GetPartInUnit(persistentEntity, "equipment_right");
                case "front" when CombatUtilities.IsActivelyShielded(persistentEntity, combatEntity, "equipment_right"):
                    return EquipmentUtility.GetPartInUnit(persistentEntity, "equipment_right");
                case "front" when CombatUtilities.IsActivelyShielded(persistentEntity, combatEntity, "equipment_left"):
                    return EquipmentUtility.GetPartInUnit(persistentEntity, "equipment_left");
            }

            return null;
        }
    }
}
