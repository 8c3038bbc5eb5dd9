/*
 * Moves the game camera to a position requested through the overworld context. The system wakes
 * when a camera focus request component is added, reads its vector from the context's single
 * instance and removes it, then passes the position to the game camera only if a game is loaded. A
 * request that arrives while no game is loaded is dropped.
 */
using System.Collections.Generic;

using Entitas;
using UnityEngine;

using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCameraFocusRequestSystem : ReactiveSystem<OverworldEntity>
    {
        public readonly OverworldContext overworld;

        public OverworldCameraFocusRequestSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) 
        {
            return context.CreateCollector(OverworldMatcher.CameraFocusRequest.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasCameraFocusRequest;
        }

        protected override void Execute(List<OverworldEntity> entities) 
        {
            // The value is read from the context-wide component, not from the collected entities,
            // so several requests in one frame give one camera move.
            Vector3 position = overworld.cameraFocusRequest.v;
            overworld.RemoveCameraFocusRequest();

            if (!IDUtility.IsGameLoaded())
            {
                return;
            }

            GameCameraSystem.SetLookTargetPosition(position);
        }
    }
}
