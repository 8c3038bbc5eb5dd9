/*
 * Mirrors the in-interaction-range flag onto the entity's view and refreshes its overlay each time
 * the flag is added or removed.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class InPlayerInteractionRangeLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public InPlayerInteractionRangeLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.InPlayerInteractionRange.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Entities without a view component are dropped. The view object inside may still be
            // null.
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // Reads the flag's current value, so on removal the view receives false.
                e.overworldView.view?.OnInPlayerInteractionRange(e.isInPlayerInteractionRange);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
            }
        }
    }
}
