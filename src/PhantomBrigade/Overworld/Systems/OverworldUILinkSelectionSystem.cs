/*
 * Mirrors the context's SelectedEntity into the selection-info panel. When it is added or removed,
 * the selected overworld entity is resolved to its linked persistent entity, whose ID is shown as
 * selected; otherwise the panel is deselected.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkSelectionSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public OverworldUILinkSelectionSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SelectedEntity.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every collected entity passes, and Execute reads only the context's selection, so
            // removals still trigger it.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (overworld.hasSelectedEntity)
            {
                PersistentEntity linked = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldEntity(overworld.selectedEntity.id));
                // A selected entity with no persistent link deselects the panel instead of
                // selecting nothing.
                if (linked == null)
                    CIViewOverworldSelectionInfo.ins.OnEntityDeselect();
                else
                    CIViewOverworldSelectionInfo.ins.OnEntitySelected(linked.id.id);
            }
            else
            {
                CIViewOverworldSelectionInfo.ins.OnEntityDeselect();
            }
        }
    }
}
