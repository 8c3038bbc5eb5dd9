/*
 * Tears down presentation and bookkeeping for overworld entities that gain the Destroyed flag
 * while holding a view. For each one it detaches the view and overlay and clears its path and
 * reinforcement UI. It also drops its spawn slot from its province, flags the actions it owns as
 * destroyed, and clears the active resupply site if that site was this entity.
 */
using System;
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class DestructionLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public DestructionLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AllOf(OverworldMatcher.Destroyed).AnyOf(OverworldMatcher.OverworldView)); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var overworld = Contexts.sharedInstance.overworld;

            // Read once before the loop and compared with each destroyed entity's id at the end.
            var selectedEntityID = overworld.hasResupplySiteActive ? overworld.resupplySiteActive.overworldID : IDUtility.invalidID;
            
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                e.overworldView.view?.OnDestroyLink();
                CIViewOverworldOverlays.ins.OnEntityRemoval(e);

                if (e.hasPath)
                {
                    // Path UI is cleared only when a path component exists, while reinforcement UI
                    // is cleared every time.
                    WorldUIOverworld.OnPathRemoved(e.id.id);
                }
                WorldUIOverworld.OnReinforcementRemoved(e.id.id);

                // Remove location from the list of available ones for the spawn
                if (e.hasProvinceResidentSpawnInfo && e.hasProvinceResidentStatic)
                {
                    var provinceEntity = IDUtility.GetOverworldEntity(e.provinceResidentStatic.provinceNameInternal);
                    var groupName = e.provinceResidentSpawnInfo.group;
                    var spawnIndex = e.provinceResidentSpawnInfo.index;
                    // Maps a group name to its list of free spawn indexes. This entity's own index
                    // is taken out of its group's list.
                    var indexesPerGroup = provinceEntity.provinceSpawnAvailability.indexesPerGroup;
                    // Empty or unknown group names are skipped, as is an index that is no longer
                    // listed, so a repeated removal does nothing.
                    if (!String.IsNullOrEmpty(groupName) && indexesPerGroup.ContainsKey(groupName))
                    {
                        var indexes = indexesPerGroup[groupName];
                        if (indexes.Contains(spawnIndex))
                        {
                            indexes.Remove(spawnIndex);
                            // Replacing with the same dictionary raises a component change, so
                            // reactive systems that watch spawn availability are notified.
                            provinceEntity.ReplaceProvinceSpawnAvailability(indexesPerGroup);
                        }
                    }
                }

                // Mark all relevant actions as destroyed

                var entityActions = Contexts.sharedInstance.overworldAction.GetEntitiesWithOverworldOwner(e.id.id);
                // Actions are looked up by owner id in the action context. Each is only flagged
                // here, not removed.
                foreach (var entityAction in entityActions)
                {
                    entityAction.isDestroyed = true;
                }

                // Only an entity whose id matches the one captured before the loop clears the
                // active resupply site.
                if (selectedEntityID == e.id.id)
                {
                    overworld.RemoveResupplySiteActive();
                }
            }
        }
    }
}
