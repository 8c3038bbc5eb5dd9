/*
 * When an entity enters or leaves player vision range, refreshes its view, overlay and path UI,
 * and its selection info if it is the current one. It updates reinforcement UI relative to the
 * player base, and after load shows an entry or exit popup.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class InPlayerVisionRangeLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public InPlayerVisionRangeLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.InPlayerVisionRange.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var gameLoaded = IDUtility.IsGameLoaded();

            // The player base is looked up once per batch. If it is absent, reinforcement updates
            // are skipped.
            var playerBaseOverworld = IDUtility.playerBaseOverworld;
            bool hasPlayerBase = playerBaseOverworld != null;
            var playerBasePosition = hasPlayerBase ? playerBaseOverworld.position.v : default;

            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                e.overworldView.view?.OnInPlayerVisionRange(e.isInPlayerVisionRange);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                WorldUIOverworld.OnPathRefresh(e);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(e);
                
                if (hasPlayerBase)
                {
                    // Passes the entity's current position together with the base position
                    // captured above.
                    WorldUIOverworld.OnReinforcementChange(e, e.position.v, playerBasePosition);
                }

                if (gameLoaded)
                {
                    // The popup key follows the flag's current value, so a removal shows the exit
                    // popup.
                    CIViewOverworldPopups.AddPopup(e.isInPlayerVisionRange ? "vision_entry" : "vision_exit", true, e);
                }
            }
        }
    }
}
