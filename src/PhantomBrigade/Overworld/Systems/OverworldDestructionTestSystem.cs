/*
 * Turns the deferred destruction flag into an immediate one. Each overworld entity that gains
 * destroyedLater is marked destroyed on the next run, and Filter rechecks that the flag is still
 * set, since it may have been cleared after collection.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldDestructionTestSystem : ReactiveSystem<OverworldEntity>
    {
        OverworldContext overworld;

        public OverworldDestructionTestSystem(Contexts context) : base(context.overworld)
        {
            this.overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.DestroyedLater.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isDestroyedLater;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            foreach (var e in entities)
                e.isDestroyed = true;
        }
    }
}
