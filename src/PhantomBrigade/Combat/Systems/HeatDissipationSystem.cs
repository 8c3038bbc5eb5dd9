/*
 * Cools every unit that has heat, on each simulation time update. The amount is the unit's
 * heat_dissipation stat times the simulation delta and a global multiplier from CombatUtilities,
 * and heat never goes below zero. A wrecked unit with no dissipation gets a fallback rate, and
 * water or lava field tags scale the rate by settings values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class HeatDissipationSystem : ReactiveSystem<CombatEntity>
    {
        private IGroup<CombatEntity> unitsGroup;
        private CombatContext combat;

        private readonly List<CombatEntity> buffer = new List<CombatEntity>();

        public HeatDissipationSystem(Contexts contexts) : base(contexts.combat)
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
            
            // Computed once per pass and shared by all units.
            float heatDissipationMultiplier = CombatUtilities.GetHeatDissipationMultiplier();

            unitsGroup.GetEntities(buffer);
            
            foreach (var unit in buffer)
            {
                var unitPersistent = unit.GetLinkedPersistentEntity();
                if (unit == null || unitPersistent == null)
                    continue;

                float heatDissipation =  DataHelperStats.GetCachedStatForUnit("heat_dissipation", unitPersistent, false, false);
                // Only a wrecked unit whose stat is roughly zero gets the 35 fallback; a working
                // unit with zero dissipation does not cool.
                if (UtilityMath.RoughlyEqual(heatDissipation, 0f) && unitPersistent.isWrecked)
                    heatDissipation = 35f;
                
                // Both field tags can apply at once, and then both multipliers stack.
                if (unit.hasUnitScenarioTags)
                {
                    if (ScenarioUtility.IsUnitTagged(unit, "in_field_water"))
                        heatDissipation *= DataShortcuts.sim.fieldDissipationMultiplierWater;
                    if (ScenarioUtility.IsUnitTagged(unit, "in_field_lava"))
                        heatDissipation *= DataShortcuts.sim.fieldDissipationMultiplierLava;
                }

                // Example: dissipation 20, dt 0.1 and multiplier 1 remove 2 heat, and a unit at
                // 1.5 heat ends at 0 rather than -0.5.
                unit.ReplaceHeat(Mathf.Max(0f, unit.heat.f - heatDissipation * dt * heatDissipationMultiplier));
            }
            buffer.Clear();
        }
    }
}
