/*
 * Mirrors the inverse of the Hidden flag onto the view's visibility and refreshes the overlay each
 * time the flag is added or removed.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class VisibilityLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public VisibilityLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Hidden.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // Inverted, so adding Hidden passes false and removing it passes true.
                var state = !e.isHidden;
                e.overworldView.view?.OnVisibility(state);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
            }
        }
    }
}
