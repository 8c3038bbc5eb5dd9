/*
 * Gives every non-destroyed overworld entity that gains a pathfinding request and has no seeker
 * yet a seeker component holding a null reference. Adding that component triggers the seeker
 * management system, which creates the actual Seeker object and stores it in the component.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using Pathfinding;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSeekerAssignmentSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldSeekerAssignmentSystem(Contexts context) : base(context.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(
                OverworldMatcher.AllOf(OverworldMatcher.PathfindingRequest)
                    .NoneOf(OverworldMatcher.Destroyed, OverworldMatcher.PathfindingSeeker));
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasPathfindingRequest;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                OverworldEntity e = entities[i];
                e.AddPathfindingSeeker(null);
            }
        }
    }
}
