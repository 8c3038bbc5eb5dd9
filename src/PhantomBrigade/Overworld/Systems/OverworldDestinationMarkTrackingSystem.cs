/*
 * Re-paths pursuers when the entity they target moves. Each time a position is set on an entity
 * that has a targetedBy list, every pursuer id in that list is resolved. A pathfinding request
 * from the pursuer's position to the target's new position is placed unless the pursuer lacks a
 * position, already has a request pending, or holds a path ending close to the target.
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
    public class OverworldDestinationMarkTrackingSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldDestinationMarkTrackingSystem(Contexts context) : base(context.overworld) { }
        
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Position);
        }
 
        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasPosition && entity.hasTargetedBy;
        }
 
        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; ++i)
            {
                var entity = entities[i];
                var id = entity.targetedBy.id;

                for (var j = 0; j < id.Count; j++)
                {
                    var target = IDUtility.GetOverworldEntity(id[j]);
                    if (target == null)
                        continue;
                    if (target.hasPosition && !target.hasPathfindingRequest)
                    {
                        if (target.hasPath)
                        {
                            var tail = target.path.points[target.path.points.Count - 1];
                            var distance = (tail - entity.position.v).sqrMagnitude;
                            // A squared distance under 1 means the path's last point lies within 1
                            // unit of the target, so the current path is kept; a tail 0.6 units
                            // away gives 0.36 and no new request.
                            if (distance < 1.0f)
                                continue;
                        }

                        target.ReplacePathfindingRequest(target.position.v, entity.position.v, -1);
                    }
                }
            }
        }
    }
}
