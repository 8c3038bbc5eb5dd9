/*
 * When the selected entity is set or cleared, gives every selectable view its selection state and
 * refreshes each one's path UI. The overlay then starts or ends its selection state.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class SelectionLinkSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        /// <summary>
        /// Live entities that have an id, the Selectable flag and a view. Each is refreshed on
        /// every selection change.
        /// </summary>
        private readonly IGroup<OverworldEntity> selectableGroup;
        
        public SelectionLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            selectableGroup = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(OverworldMatcher.Id, OverworldMatcher.Selectable, OverworldMatcher.OverworldView)
                .NoneOf(OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Selection is held as a context-wide component, so the collected entity is not read.
            return context.CreateCollector(OverworldMatcher.SelectedEntity.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // With no selection, invalidID matches no entity, so every view is set to false.
            var selectionID = overworld.hasSelectedEntity ? overworld.selectedEntity.id : IDUtility.invalidID;
            var selectableEntities = selectableGroup.GetEntities();
            foreach (var se in selectableEntities)
            {
                bool state = se.id.id == selectionID;
                se.overworldView.view?.OnSelection(state);
                // Path UI is refreshed for every selectable entity, not just the old and new
                // selection, so a deselected entity's path is updated too.
                WorldUIOverworld.OnPathRefresh(se);
            }

            if (overworld.hasSelectedEntity)
            {
                CIViewOverworldOverlays.ins.OnEntitySelectionStart(selectionID);
            }
            else
            {
                CIViewOverworldOverlays.ins.OnEntitySelectionEnd();
            }
        }
    }
}
