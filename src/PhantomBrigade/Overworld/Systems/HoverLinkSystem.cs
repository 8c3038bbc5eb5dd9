/*
 * Reflects the context-wide hovered entity onto every selectable view and onto the overlay layer
 * whenever the hovered-entity component is added or removed. On each run, the view whose id
 * matches is set to hovered and every other view is set to not hovered. The overlay then starts or
 * ends its hover state.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class HoverLinkSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        /// <summary>
        /// Live entities that have an id, the Selectable flag and a view. Each one is refreshed on
        /// every hover change.
        /// </summary>
        private readonly IGroup<OverworldEntity> hoverableGroup;

        public HoverLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            hoverableGroup = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(OverworldMatcher.Id, OverworldMatcher.Selectable, OverworldMatcher.OverworldView)
                .NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Hover is held as a context-wide component, so the collected entity carries no
            // per-entity data and is not read.
            return context.CreateCollector(OverworldMatcher.HoveredEntity.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // With no hover, invalidID matches no entity, so every view receives false.
            var hoverID = overworld.hasHoveredEntity ? overworld.hoveredEntity.id : IDUtility.invalidID;
            var hoverableEntities = hoverableGroup.GetEntities();
            foreach (var se in hoverableEntities)
            {
                bool state = se.id.id == hoverID;
                se.overworldView.view?.OnHover(state);
            }

            if (overworld.hasHoveredEntity)
            {
                CIViewOverworldOverlays.ins.OnEntityHoverStart(hoverID);
            }
            else
            {
                CIViewOverworldOverlays.ins.OnEntityHoverEnd();
            }
        }
    }
}
