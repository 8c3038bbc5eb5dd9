/*
 * On a targeting attempt request, casts a ray from the mouse pointer through the game camera and
 * stores the resulting world position as the painted ability target on the overworld context. A
 * terrain hit uses the hit point, or a nearby walkable point when the hit lies outside every
 * province. A hit on another entity's overlap trigger uses that entity's view position. Nothing
 * changes while the simulation is locked, when there is no player base, when the pointer is
 * off-screen or when the ray hits neither layer.
 */
using Cinemachine;
using Entitas;
using Pathfinding;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.View;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldTargetingSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// This is the key the province lookup returns for a position that lies outside every
        /// province.
        /// </summary>
        const string provinceKeyEmpty = "empty";

        readonly OverworldContext overworld;

        public OverworldTargetingSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) => context.CreateCollector(OverworldMatcher.TargetingAttemptRequest.Added());
        protected override bool Filter(OverworldEntity entity) => entity.isTargetingAttemptRequest;

        protected override void Execute(List<OverworldEntity> agents)
        {
            if (Contexts.sharedInstance.overworld.hasSimulationLockCountdown)
                return;

            OverworldEntity player = IDUtility.playerBaseOverworld;
            if (player == null)
                return;
            Camera camera = GameCameraSystem.GetCamera();

            Vector3 pointerPos = UnityEngine.Input.mousePosition;
            // Pixel coordinates run from 0 to width−1 and from 0 to height−1, so x equal to
            // Screen.width already counts as off-screen.
            bool oob =
                pointerPos.x < 0f || pointerPos.x >= Screen.width ||
                pointerPos.y < 0f || pointerPos.y >= Screen.height;
            if (oob)
                return;
            Ray cameraRay = camera.ScreenPointToRay(pointerPos);

            RaycastHit hit;
            if (!Physics.Raycast(cameraRay, out hit, Mathf.Infinity))
                return;

            Transform hitTransform = hit.transform;
            GameObject hitObject = hitTransform.gameObject;
            int hitLayer = hitObject.layer;

            bool found = false;
            Vector3 targetPosition = Vector3.zero;
            // Only the environment and overlap-trigger layers can produce a target; a hit on any
            // other layer leaves found false.
            if (hitLayer == LayerMasks.environmentLayerID)
            {
                targetPosition = hit.point;

                string provinceKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(hit.point);
                if (string.Equals(provinceKey, provinceKeyEmpty))
                {
                    // The nearest walkable pathfinding node is then pushed further from the hit.
                    // For example, with a hit at (10,0,0), a nearest node at (8,0,0) and a
                    // pushback of 1, the push vector is (1,0,0) and the target becomes (7,0,0).
                    Vector3 fallbackPos = AstarPath.active.GetNearest(hit.point, new NNConstraint { walkable = true, constrainWalkability = true }).position;
                    if (string.Equals(provinceKey, provinceKeyEmpty))
                    {
                        Vector3 pushVector = (hit.point - fallbackPos).normalized;
                        fallbackPos -= pushVector * DataShortcuts.sim.pathfindingPushbackDistance;
                        targetPosition = fallbackPos;
                    }
                }
                found = true;
            }
            else if (hitLayer == LayerMasks.overlapTriggersID)
            {
                int hitLinkedParentEntityID = hitTransform.GetComponent<OverworldTriggerListener>().linkedParentEntityID;
                // Hitting the player's own trigger is ignored, so the player base cannot target
                // itself.
                if (hitLinkedParentEntityID == player.id.id)
                    return;

                OverworldEntity hitEntity = IDUtility.GetOverworldEntity(hitLinkedParentEntityID);
                if (hitEntity == null)
                    return;

                OverworldView hitView = hitEntity.hasOverworldView ? hitEntity.overworldView.view : null;

                targetPosition = hit.point;
                // The target snaps to the entity's view position when the view exists, rather than
                // to the point on the trigger surface.
                if (hitView != null && hitView.transform != null)
                    targetPosition = hitView.transform.position;

                found = true;
            }

            if (!found)
                return;

            overworld.ReplacePaintedAbilityTarget(targetPosition);

            Debug.LogWarning(string.Format("New target position selected {0}", targetPosition));
            Debug.DrawLine(targetPosition, targetPosition + Vector3.up * 10f, Color.yellow, 3f);
        }
    }
}
