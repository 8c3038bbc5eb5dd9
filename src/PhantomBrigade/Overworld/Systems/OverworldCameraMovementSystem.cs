/*
 * Pans the camera across the overworld while the primary mouse button is held, behind a debug
 * setting. The drag only starts once the button has been held for at least the configured delay.
 * Horizontal mouse motion is negated, then the direction is turned by the camera's yaw alone so
 * movement stays flat on the ground.
 */
using Entitas;
using UnityEngine;

using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Overworld.Components;

using Rewired;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldCameraMovementSystem : IExecuteSystem 
    {
        public void Execute()
        {
            if (!DataLinker<DataContainerSettingsOverworld>.data.DebugEnableLMBScroll)
            {
                return;
            }

            Player player = ReInput.players.GetPlayer(0);
            if (player == null || player.GetButtonTimePressed(InputAction.MousePrimary) < DataLinker<DataContainerSettingsOverworld>.data.cameraMovementDelay)
            {
                return;
            }

            Vector3 cameraMovementDirection = new Vector3(-1.0f * player.GetAxis(InputAction.MouseHorizontal), 0.0f, player.GetAxis(InputAction.MouseVertical));

            Transform cameraTransform = GameCameraSystem.GetCamera().transform;
            Vector3 cameraMovementFlattenedDirection = Quaternion.AngleAxis(cameraTransform.rotation.eulerAngles.y, Vector3.up) * cameraMovementDirection;

            // The step grows with camera height: with speed 0.1, height 50 and a full axis value
            // of 1, the camera moves 5 units.
            GameCameraSystem.MoveToLocation(GameCameraSystem.GetCameraPosition() + DataLinker<DataContainerSettingsOverworld>.data.cameraMovementSpeed * cameraTransform.position.y * cameraMovementFlattenedDirection, false);
        }
    }
}
