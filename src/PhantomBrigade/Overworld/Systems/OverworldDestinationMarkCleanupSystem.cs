/*
 * Keeps targetedBy lists consistent when an entity stops heading for a destination entity.
 * Whenever the destinationEntity component is removed from an entity that has an id, that id is
 * stripped from the targetedBy list of every entity in the TargetedBy group. The component is
 * dropped once its list is empty.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using UnityEngine.UI;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldDestinationMarkCleanupSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly IGroup<OverworldEntity> targetedEntitiesGroup;

        public OverworldDestinationMarkCleanupSystem(Contexts context) : base(context.overworld)
        {
            targetedEntitiesGroup = context.overworld.GetGroup(OverworldMatcher.TargetedBy);
        }
        
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.DestinationEntity.Removed());
        }
 
        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasId;
        }
 
        protected override void Execute(List<OverworldEntity> entities)
        {
            var targetedEntities = targetedEntitiesGroup.GetEntities();

            for (int i = 0; i < entities.Count; ++i)
            {
                var entity = entities[i];

                for (int j = 0; j < targetedEntities.Length; j++)
                {
                    var target = targetedEntities[j];
                    if (!target.hasTargetedBy)
                        continue;
                    var id = target.targetedBy.id;

                    // Walks backwards so RemoveAt does not shift elements not yet visited; every
                    // duplicate copy of the id is removed.
                    for (int k = id.Count - 1; k >= 0; k--)
                    {
                        if (id[k] == entity.id.id)
                            id.RemoveAt(k);
                    }
                    // The same list is written back through Replace so the change raises component
                    // events; an empty list removes the component, so the entity leaves the
                    // TargetedBy group.
                    if (id.Count > 0)
                        target.ReplaceTargetedBy(id);
                    else
                        target.RemoveTargetedBy();
                }
            }
        }
    }
}
