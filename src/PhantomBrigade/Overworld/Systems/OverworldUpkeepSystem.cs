/*
 * Charges pilot upkeep in supplies once per upkeep interval of simulation time, checked on every
 * simulation time change. The cost scales with the number of ready pilots. It is only taken once
 * navigation is at level 3 or above and supplies are in stock.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUpkeepSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        public OverworldUpkeepSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Could check enabled status here 
            // but we need to update upkeep even when the time is stopped
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Both times are rounded to whole units: last upkeep 100 and frequency 24 give 124, so
            // a current time of 123.6 rounds to 124 and charges.
            int nextUpkeepTime = Mathf.RoundToInt(overworld.timeOfLastUpkeep.f + DataShortcuts.sim.pilotUpkeepFrequency);
            int currentTime = Mathf.RoundToInt(overworld.simulationTime.f);

            if (currentTime < nextUpkeepTime)
            {
                return;
            }

            // The mark advances to the scheduled time rather than the current time, so after a
            // large jump each later time change catches up one interval. It also moves before the
            // nav and supply checks, so a skipped interval is never charged later.
            overworld.ReplaceTimeOfLastUpkeep(nextUpkeepTime);

            PersistentContext context = Contexts.sharedInstance.persistent;
            PersistentEntity saveEntity = IDUtility.playerBasePersistent;

            if (context != null && saveEntity != null)
            {
                OverworldUtility.IsFeatureUnlocked("feature_nav", out int navLevel);

                if (navLevel < 3)
                {
                    return;
                }

                float resourcesStored = EquipmentUtility.GetResourceInInventory(IDUtility.playerBasePersistent, "supplies");

                if (resourcesStored <= 0f)
                {
                    return;
                }

                float costMultiplier = context.playerCombatStats.pilotCountReady;
                // Cost is ready pilots times pilotUpkeepCost times frequency/24: 4 pilots, cost 2
                // and frequency 12 give 4.
                float cost = costMultiplier * DataShortcuts.sim.pilotUpkeepCost * (DataShortcuts.sim.pilotUpkeepFrequency / 24f);

                // Capped at the stock, then rounded up before removal, so a cost of 3.2 removes 4.
                cost = Mathf.Clamp(cost, 0f, resourcesStored);
                EquipmentUtility.ModifyResourceInInventory(saveEntity, "supplies", -Mathf.CeilToInt(cost), true);
            }
        }
    }
}
