/*
 * When the recognized flag changes, updates the view, overlay and path UI, and the selection info
 * if this entity is the current one. After load, a newly recognized entity that is not
 * intel-locked gets a popup. The selection panel is then refreshed for the hovered or selected
 * entity, using ids read once per batch.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class PlayerRecognizedLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public PlayerRecognizedLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.PlayerRecognized.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var gameLoaded = IDUtility.IsGameLoaded();
            var overworld = Contexts.sharedInstance.overworld;
            // Both ids are read once per batch. When either is absent, invalidID matches no
            // entity.
            var selectedEntityID = overworld.hasSelectedEntity ? overworld.selectedEntity.id : IDUtility.invalidID;
            var hoveredEntityID = overworld.hasHoveredEntity ? overworld.hoveredEntity.id : IDUtility.invalidID;

            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];
                var eID = e.id.id;

                e.overworldView.view?.OnPlayerRecognized(e.isPlayerRecognized);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                WorldUIOverworld.OnPathRefresh(e);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(e);
                // Intel-locked entities never get this popup, even when recognized.
                if (gameLoaded && e.isPlayerRecognized && !e.isIntelLocked)
                {
                    CIViewOverworldPopups.AddPopup("intel_recognized", true, e);
                }

                // Hover is checked first, so an entity that is both hovered and selected gets only
                // the plain refresh, not the call with true.
                if (eID == hoveredEntityID)
                {
                    CIViewOverworldSelectionInfo.ins.OnEntityRefresh(eID);
                }
                else if (eID == selectedEntityID)
                {
                    CIViewOverworldSelectionInfo.ins.OnEntityRefresh(eID, true);
                }
            }
        }
    }
}
