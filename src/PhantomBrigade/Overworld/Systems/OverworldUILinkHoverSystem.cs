/*
 * Keeps the selection-info panel's hover state in step with the context's HoveredEntity. When it
 * is added or removed, the hovered overworld entity is resolved to its linked persistent entity,
 * and that ID starts a hover; otherwise the hover ends.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkHoverSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public OverworldUILinkHoverSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.HoveredEntity.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every entity passes, because removals must also reach Execute, which decides only
            // from the context's state.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (overworld.hasHoveredEntity)
            {
                PersistentEntity linked = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldEntity(overworld.hoveredEntity.id));
                // A hovered entity without a persistent link is treated as no hover and ends it.
                if (linked == null)
                    CIViewOverworldSelectionInfo.ins.OnEntityHoverEnd();
                else
                    CIViewOverworldSelectionInfo.ins.OnEntityHoverStart(linked.id.id);
            }
            else
            {
                CIViewOverworldSelectionInfo.ins.OnEntityHoverEnd();
            }
        }
    }
}
