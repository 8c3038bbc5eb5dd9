/*
 * Reacts to changes in an entity's player detection status. It updates the view and overlay,
 * refreshes reinforcement UI against the player base, and plays an investigating sound while
 * detection is in progress. Player base data is read once per batch and shared by every entity in
 * it.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class PlayerDetectionStatusLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public PlayerDetectionStatusLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.AnyOf(OverworldMatcher.PlayerDetectionStatus)); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var gameLoaded = IDUtility.IsGameLoaded();
            var playerBaseOverworld = IDUtility.playerBaseOverworld;
            bool hasPlayerBase = playerBaseOverworld != null;
            int playerBaseIDOverworld = hasPlayerBase ? playerBaseOverworld.id.id : IDUtility.invalidID;
            // Default position is used only when no base exists, and in that case reinforcement
            // updates are skipped.
            var playerBasePosition = hasPlayerBase ? playerBaseOverworld.position.v : default;

            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                var view = e.overworldView.view;
                // Falls back to None if the status component was removed after the entity was
                // collected.
                var state = e.hasPlayerDetectionStatus ? e.playerDetectionStatus.state : PlayerDetectionStatus.DetectionState.None;
                bool withTarget = hasPlayerBase && e.hasPlayerDetectionMeter && e.playerDetectionMeter.idOverworld == playerBaseIDOverworld;
                
                view?.OnPlayerDetectionState(state);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                if (hasPlayerBase)
                {
                    WorldUIOverworld.OnReinforcementChange(e, e.hasPosition ? e.position.v : UnityEngine.Vector3.zero, playerBasePosition);
                }

                // Only InProgress plays a sound, and every other state is silent. The sound is
                // placed at the entity's position, or at the origin if it has none.
                if (state == PlayerDetectionStatus.DetectionState.InProgress)
                {
                    AudioUtility.CreateAudioEvent("ui_map_detection_investigating", e.hasPosition ? e.position.v : UnityEngine.Vector3.zero);
                }
            }
        }
    }
}
