/*
 * Mirrors the player-known flag onto the view and overlay whenever the flag is added or removed.
 * After load, it shows an intel popup only when the flag becomes set.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class PlayerKnownLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public PlayerKnownLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.PlayerKnown.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var gameLoaded = IDUtility.IsGameLoaded();
            
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                e.overworldView.view?.OnPlayerKnown(e.isPlayerKnown);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                // Losing the flag updates the view but raises no popup. While the game is not
                // loaded, neither case raises one.
                if (gameLoaded && e.isPlayerKnown)
                {
                    CIViewOverworldPopups.AddPopup("intel_known", true, e);
                }
            }
        }
    }
}
