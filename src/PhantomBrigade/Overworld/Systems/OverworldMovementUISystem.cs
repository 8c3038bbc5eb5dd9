/*
 * Refreshes path progress on every simulation time change by calling
 * WorldUIOverworld.OnPathProgress for the player base and, when a different entity is selected,
 * for that entity as well, but only if the player has recognized it and it is inside player vision
 * range.
 */
using System.Collections.Generic;

using Entitas;

using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;

using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldMovementUISystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public static bool DebugShowAllPaths { get; set; }

        public OverworldMovementUISystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var player = IDUtility.playerBaseOverworld;
            // Without a player base nothing is refreshed, not even a selected entity.
            if (player == null)
                return;

            WorldUIOverworld.OnPathProgress(player);

            // Comparing ids keeps the player base from being refreshed twice when it is the
            // selection itself.
            if (overworld.hasSelectedEntity && overworld.selectedEntity.id != player.id.id)
            {
                var selectedEntity = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
                // The lookup can return null for a stale selection id, and hidden or unrecognized
                // entities never get a path update.
                if (selectedEntity != null && selectedEntity.isPlayerRecognized && selectedEntity.isInPlayerVisionRange)
                {
                    WorldUIOverworld.OnPathProgress(selectedEntity);
                }
            }
        }
    }
}
