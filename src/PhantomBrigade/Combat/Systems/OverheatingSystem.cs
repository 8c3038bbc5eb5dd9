/*
 * Starts, ticks and ends the overheating state of units on each simulation step. A functioning,
 * non-wrecked, non-composite unit whose heat exceeds its overheat_limit stat gets the overheating
 * component with start and tick times, unless timed_venting is present. Gaining it triggers audio,
 * VFX, execution history and part events. While a unit overheats, heat is capped at limit plus
 * buffer, and damage and burn buildup are applied for each elapsed tick interval. The state ends
 * once the unit stops qualifying, or once the overheat duration has passed since the start time.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.View;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class OverheatingSystem : ReactiveSystem<CombatEntity>
    {
        private IGroup<CombatEntity> unitsGroup;
        private CombatContext combat;

        private readonly List<CombatEntity> buffer = new List<CombatEntity>();

        public OverheatingSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            unitsGroup = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.Heat));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return combat.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float combatTime = combat.simulationTime.f;

            float dt = combat.simulationDeltaTime.f;

            // A zero or negative delta skips all work, so neither tick times nor durations
            // advance.
            if (dt <= 0f)
                return;

            DataContainerSettingsSimulation simData = DataShortcuts.sim;
            float overheatDuration = simData.overheatDuration;
            float overheatTickInterval = simData.overheatTickInterval;
            
            unitsGroup.GetEntities(buffer);
            
            foreach (var unit in buffer)
            {
                var unitPersistent = unit.GetLinkedPersistentEntity();
                if (unit == null || unitPersistent == null || unitPersistent.isDestroyed)
                    continue;

                bool overheating = false;
                bool overheatingCandidate = false;
                // Knocked-out, non-functional, composite-linked or wrecked units are never
                // candidates, so an overheat they already have is ended below.
                if (!unitPersistent.isKnockedOut && unitPersistent.isFunctional && !unit.hasUnitCompositeLink && !unitPersistent.isWrecked)
                {
                    float heat = unit.heat.f;
                    float heatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent, false, false);
                    
                    if (heat > heatLimit)
                    {
                        overheating = true;
                        overheatingCandidate = true;
                    }
                }

                // Timed venting blocks a new overheat. Because the end check tests
                // overheatingCandidate, it also ends an overheat already running.
                if (overheatingCandidate && UnitStatusUtility.IsStatusPresent(unit, "timed_venting"))
                    overheatingCandidate = false;

                // True when the unit already has the overheating component. The start branch below
                // sets it true as well, so the tick block runs in the same step.
                bool overheatingFlagWasNotActive = unit.hasOverheating;
                if (overheatingFlagWasNotActive)
                    overheating = true;

                if (!overheatingFlagWasNotActive && overheatingCandidate)
                {
                    overheatingFlagWasNotActive = true;
                    // Start time and last tick time are both set to now, so the first damage tick
                    // comes only after more than one full tick interval.
                    unit.ReplaceOverheating(combatTime, combatTime);
                    
                    unit.executionHistory.flags.hadOverheated = true;
                    CombatUtilities.RefreshExecutionHistory(unit);

                    if (unit.hasMechAnimationView)
                        AudioUtility.CreateLinkedAudioEvent("mech_overheat_start", unit.mechAnimationView.view.transform);
                    
                    // The context-wide allies flag is set here when any friendly unit starts
                    // overheating and is not cleared by this system.
                    if (!combat.isAlliesOverheat && CombatUIUtility.IsUnitFriendly(unit))
                        combat.isAlliesOverheat = true;

                    EquipmentUtility.OnPartEventGeneral(unitPersistent, "on_overheat");

                    if (unit.hasMechAnimationView)
                    {
                        unit.mechAnimationView.view.visual.vfx.SetOverheatVFXAmount(1f);
                        // The loop sound starts once, guarded by audioSyncMechOverheatLoopState,
                        // which the stop branch resets.
                        if (!unit.mechAnimationView.view.audioSyncMechOverheatLoopState)
                        {
                            AudioUtility.CreateLinkedAudioEvent("mech_overheat_loop", unit.mechAnimationView.view.transform);
                            unit.mechAnimationView.view.audioSyncMechOverheatLoopState = true;
                        }
                    }
                    else if (unit.hasTankAnimationView)
                        unit.tankAnimationView.view.visual.vfx.SetOverheatVFXAmount(1f);
                }
                
                if (overheating)
                {
                    float heat = unit.heat.f;
                    float heatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent, false, false);
                    // The buffer is at least 1. Example: a limit of 100 with buffer 20 caps heat
                    // at 120, and a buffer stat of 0 caps it at 101.
                    float overheatingBuffer = Mathf.Max(1f, DataHelperStats.GetCachedStatForUnit("overheat_buffer", unitPersistent, false, false));
                    float overheatingHeatMax = heatLimit + overheatingBuffer;

                    if (heat > overheatingHeatMax)
                    {
                        unit.ReplaceHeat(overheatingHeatMax);
                    }

                    if (overheatingFlagWasNotActive)
                    {
                        float overheatingTimeStart = unit.overheating.timeOnStart;

                        // Refresh overheat lifetime if the unit actually got the new overheat status after the last lifetime expired
                        if (heat > heatLimit)
                        {
                            // While heat stays above the limit, the start moves to now every step,
                            // so the duration only starts counting once heat drops back under the
                            // limit.
                            overheatingTimeStart = combatTime;
                        }

                        float overheatingTimeLastTick = unit.overheating.timeOnTick;
                        float overheatingTickTimeDelta = combatTime - overheatingTimeLastTick;
                        // The check is strictly greater, so a delta of exactly one interval does
                        // not tick. Example: interval 1 and 2.5 s since the last tick give 2
                        // ticks, doubling damage and buildup. The tick time is then reset to now,
                        // which drops the 0.5 remainder. The count is clamped to between 1 and 10.
                        if (overheatingTickTimeDelta > overheatTickInterval)
                        {
                            int tickCountNumber = Mathf.FloorToInt(overheatingTickTimeDelta / overheatTickInterval);
                            tickCountNumber = Mathf.Clamp(tickCountNumber, 1, 10);
                            
                            // Tick values are multiplied by amount of ticks missed since the last storage update as kind of a backup
                            float damageNormalized = simData.overheatDamagePerTick * tickCountNumber;
                            float buildup = simData.overheatBuildupPerTick * tickCountNumber;
                            unit.ReplaceOverheating(overheatingTimeStart, combatTime);
                            ApplyHeatingDamage(unit, unitPersistent, damageNormalized, buildup);
                        }

                        float currentOverheatingDuration = combatTime - overheatingTimeStart;
                        // Ends when the unit no longer qualifies, or when more than
                        // overheatDuration has passed since the latest start time, which in
                        // practice means since heat fell under the limit.
                        if (!overheatingCandidate || currentOverheatingDuration > overheatDuration)
                        {
                            unit.RemoveOverheating();
                            if (unit.hasMechAnimationView)
                            {
                                unit.mechAnimationView.view.visual.vfx.SetOverheatVFXAmount(0f);
                                AudioUtility.CreateLinkedAudioEvent("mech_overheat_stop", unit.mechAnimationView.view.transform);
                                unit.mechAnimationView.view.audioSyncMechOverheatLoopState = false;
                            }
                            else if (unit.hasTankAnimationView)
                                unit.tankAnimationView.view.visual.vfx.SetOverheatVFXAmount(0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Damage is a fraction of the unit's max HP plus max barrier, floored, and a result of 0
        /// creates no event. Example: 800 HP, 200 barrier and 0.02 per tick over 2 ticks give 1000
        /// × 0.04 = 40. The event is internal, dispersed, splash and heat, placed at the unit's
        /// position facing its forward direction, and carries timed_burn buildup.
        /// </summary>
        private void ApplyHeatingDamage(CombatEntity unitCombat, PersistentEntity unitPersistent, float damageNormalized, float buildup)
        {
            float unitHPMax = DataHelperStats.GetCachedStatForUnit("hp", unitPersistent, false, false);
            float unitBarrierMax = DataHelperStats.GetCachedStatForUnit("barrier", unitPersistent, false, false);
            int damage = Mathf.FloorToInt((unitHPMax + unitBarrierMax) * damageNormalized);
            if (damage <= 0)
                return;

            var damageEvent = CombatUtilities.CreateDamageEvent(DamageEventGroup.Internal, unitCombat.id.id);
            damageEvent.isDamageDispersed = true;
            damageEvent.isDamageSplash = true;
            damageEvent.isDamageHeat = true;
            
            damageEvent.AddFacing(unitCombat.rotation.q * Vector3.forward);
            damageEvent.AddPosition(unitCombat.position.v);
            damageEvent.AddInflictedDamage(damage);
            damageEvent.AddInflictedBuildup("timed_burn", buildup);
        }
    }
}
