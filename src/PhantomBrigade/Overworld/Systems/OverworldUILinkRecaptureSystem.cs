/*
 * Collects overworld entities whose RecaptureProgress component is added or removed, keeping only
 * enabled ones not flagged destroyed.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkRecaptureSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldUILinkRecaptureSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // The NoneOf Destroyed clause and the filter both exclude destroyed entities.
            return context.CreateCollector(OverworldMatcher.AllOf(OverworldMatcher.RecaptureProgress.AddedOrRemoved().matcher).NoneOf(OverworldMatcher.Destroyed));
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
        }
    }
}
