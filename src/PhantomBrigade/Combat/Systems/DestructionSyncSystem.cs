/*
 * Whenever the combat context's destruction count changes, sends the count to the weather manager.
 * It records the count in the player base's memory both as a raw number and as a percentage of the
 * level's destructible points. It then queues a scenario state refresh for level destruction.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Overworld;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class DestructionSyncSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;

        public DestructionSyncSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Runs on any add or replace of the context-wide destruction count.
            return context.CreateCollector(CombatMatcher.DestructionCount);
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            int destructionCount = combat.destructionCount.i;

            var weatherManager = WeatherManager.instance;
            // With no weather manager instance the weather update is skipped, but the memory
            // writes below still happen.
            if (weatherManager != null)
                weatherManager.UpdateDestructionCount(destructionCount, false);

            var persistentPlayerBase = IDUtility.playerBasePersistent;
            
            // Without a scene helper the point count falls back to 1, and Max keeps it at 1 or
            // more, so the division below never divides by zero.
            int destructiblePointCount = CombatSceneHelper.ins != null ? CombatSceneHelper.ins.areaManager.destructiblePointCount : 1;
            destructiblePointCount = Mathf.Max(1, destructiblePointCount);
            
            // Example: 30 destroyed of 120 points gives 0.25, which is stored as 25. A count above
            // the point total clamps to 100.
            float destructionMetric = Mathf.Clamp01((float)destructionCount / destructiblePointCount);
            // The raw count is stored as a float; the percentage is rounded to a whole number
            // before it is stored.
            OverworldUtility.SetMemoryFloat(persistentPlayerBase, "combat_sc_level_destruction", destructionCount);
            OverworldUtility.SetMemoryFloat(persistentPlayerBase, "combat_sc_level_destruction_percentage", Mathf.RoundToInt(destructionMetric * 100));
            
            CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnLevelDestruction);
        }
    }
}
