/*
 * Adds heat to each unit on every simulation time update, based on that unit's actions running at
 * the current combat time. Execute takes every unit that has both a unit tag and heat, and skips
 * units whose side is in no-heat mode. It builds one multiplier from difficulty and a scenario
 * tag, then sums GetHeatChangeFromAction over the unit's active actions. It writes the scaled
 * total back through ReplaceHeat. HeatDissipationSystem in this document lowers the same heat
 * value.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class ActionHeatSystem : ReactiveSystem<CombatEntity>
    {
        private IGroup<CombatEntity> unitsGroup;
        private CombatContext combat;
        private ActionContext action;

        /// <summary>
        /// Reused between passes instead of allocating a list per Execute; it is filled from the
        /// group and cleared at the end of each pass.
        /// </summary>
        private readonly List<CombatEntity> buffer = new List<CombatEntity>();

        public ActionHeatSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            action = contexts.action;
            unitsGroup = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.Heat));
        }

        /// <summary>
        /// Any add or replace of the simulation time component queues a run, so heat builds up once
        /// per simulation time update.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        /// <summary>
        /// Checks the context-wide simulation time rather than the collected entity, because
        /// Execute reads combat.simulationTime and simulationDeltaTime directly.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return combat.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float combatTime = combat.simulationTime.f;
            float dt = combat.simulationDeltaTime.f;
            // Iterates a copy held in the buffer rather than the live group.
            unitsGroup.GetEntities(buffer);
            
            foreach (var unit in buffer)
            {
                PersistentEntity unitPersistent = unit.GetLinkedPersistentEntity();
                if (unit == null || unitPersistent == null)
                    continue;

                // The side decides which flag applies: a friendly unit is skipped when
                // noHeatModeFriendly is set, and any other unit when noHeatModeEnemy is set. A
                // skipped unit keeps its heat unchanged for this tick.
                if (CombatUIUtility.IsUnitFriendly(unitPersistent) ? DataShortcuts.sim.noHeatModeFriendly : DataShortcuts.sim.noHeatModeEnemy)
                    continue;

                float heatChangeMultiplier = 1f;

                // Example: a difficulty multiplier of 1.5 on a unit tagged flag_reduced_heat gives
                // 1.5 × 0.1 = 0.15, so 10 heat from actions adds 1.5.
                float multiplierDifficulty = DifficultyUtility.GetMultiplier("combat_rate_heat");
                heatChangeMultiplier *= multiplierDifficulty;

                if (ScenarioUtility.IsUnitTagged(unit, "flag_reduced_heat"))
                {
                    heatChangeMultiplier *= 0.1f;
                }

                float heatTotal = 0f;

                float heatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent, false, false);
                
                // Action history is not fetched anywhere else so it's a bit tricky to split this into multiple systems
                foreach (var actionEnt in action.GetEntitiesWithActionOwner(unit.id.id))
                {
                    // Actions without a start time or duration, and actions already disposed or
                    // destroyed, add nothing.
                    if (!actionEnt.hasStartTime || !actionEnt.hasDuration || actionEnt.isDisposed || actionEnt.isDestroyed)
                        continue;

                    float actionStartTime = actionEnt.startTime.f;
                    float actionDuration = actionEnt.duration.f;
                        
                    // Only actions whose window, from actionStartTime for actionDuration, contains
                    // combatTime add heat this tick.
                    bool active = combatTime.ContainsTime(actionStartTime, actionDuration);
                    if (active)
                        heatTotal += GetHeatChangeFromAction(actionEnt, heatLimit, dt);
                }

                // The multiplier scales the summed total once rather than each action. No lower
                // clamp is applied here, so a negative sum lowers heat directly.
                float heatChange = heatTotal * heatChangeMultiplier;
                unit.ReplaceHeat(unit.heat.f + heatChange);
            }
            buffer.Clear();
        }

        /// <summary>
        /// Returns the heat one action adds over a step of length dt. The data part depends on
        /// heatType: DataConstant spreads a total over the action's duration, DataConstantRate
        /// treats the value as per second, and any other type adds zero. A used equipment part then
        /// adds its act_heat stat, spread over the duration.
        /// </summary>
        private float GetHeatChangeFromAction(ActionEntity actionEnt, float overheatThreshold, float dt)
        {
            var actionCore = actionEnt.dataLinkActionCore.data;
            var heatType = actionCore.heatType;

            float heatChange = 0f;
            switch (heatType)
            {
                // Example: heatChange 30 on a 2 s action with dt 0.1 adds 1.5 per tick, which
                // comes to 30 over the whole action.
                case HeatType.DataConstant:
                {
                    // Spread the action's total heat over its duration
                    heatChange = actionCore.heatChange * dt / actionEnt.duration.f;
                    break;
                }
                case HeatType.DataConstantRate:
                {
                    // Heat change is a rate per second
                    heatChange = actionCore.heatChange * dt;
                    break;
                }
            }

            // Part heat needs all three conditions: an equipment data link, an active equipment
            // part, and equipment data marking the part as used.
            if (actionEnt.hasDataLinkActionEquipment && actionEnt.hasActiveEquipmentPart && actionEnt.dataLinkActionEquipment.data.partUsed)
            {
                var partEntity = actionEnt.activeEquipmentPart.equipmentID.GetEquipmentEntity();
                // If the equipment ID resolves to no entity, the part adds nothing. Example:
                // act_heat 20 on a 4 s action at dt 0.05 adds 0.25 per tick.
                if (partEntity != null)
                {
                    float entHeatActual = DataHelperStats.GetCachedStatForPart("act_heat", partEntity);
                    heatChange += entHeatActual * dt / actionEnt.duration.f;
                }
            }

            return heatChange;
        }
    }
}
