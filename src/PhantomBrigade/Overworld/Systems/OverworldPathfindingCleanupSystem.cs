/*
 * When an overworld entity is flagged as having reached its destination, and it is not destroyed,
 * stops its movement through the overworld movement utility, which is called with false as its
 * second argument.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPathfindingCleanupSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldPathfindingCleanupSystem(Contexts context) : base(context.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.DestinationReached);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isDestinationReached && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                // Guards against null slots in the collected list before calling the utility.
                if (e == null)
                    continue;

                OverworldUtility.StopMovement(e, false);
            }
        }
    }
}
