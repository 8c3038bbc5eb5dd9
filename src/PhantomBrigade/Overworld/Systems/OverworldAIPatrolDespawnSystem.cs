/*
 * Destroys a province's patrol squads when that province stops being simulation-awake. The
 * collector reacts to removal of ProvinceSimulationAwake. The filter keeps only enabled province
 * entities that still lack the flag when the system runs. Execute finds squads through the
 * ProvinceSpawnOwner index by the province key and marks only the patrol squads destroyed.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAIPatrolDespawnSystem : ReactiveSystem<OverworldEntity>
    {
        private OverworldContext overworld;

        public OverworldAIPatrolDespawnSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.ProvinceSimulationAwake.Removed());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // The flag is re-checked because it may have been added back between collection and
            // execution.
            return 
                entity.isEnabled && 
                !entity.isProvinceSimulationAwake &&
                entity.hasDataKeyOverworldProvince;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!IDUtility.IsGameLoaded())
                return;

            foreach (OverworldEntity entity in entities)
            {
                string provinceName = entity.dataKeyOverworldProvince.s;
                var squadsRegistered = overworld.GetEntitiesWithProvinceSpawnOwner(provinceName);
                foreach (OverworldEntity squad in squadsRegistered)
                {
                    // Squads without the patrol flag are left in place.
                    if (squad.isPatrolSquad)
                        squad.isDestroyed = true;
                }
            }
        }
    }
}
