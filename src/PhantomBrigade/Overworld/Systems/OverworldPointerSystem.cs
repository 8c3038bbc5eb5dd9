/*
 * Runs every frame to drive overworld hover and click selection from the mouse. It raycasts from
 * the cursor and collects hits on overlap-trigger views. Each hit is resolved to its linked
 * overworld entity. From these it picks one hovered entity, with player-controllable entities
 * ranked first, then interactables, then anything else. It plays hover sounds when the hovered
 * entity changes and updates the selected entity on a primary click. A reset action instead
 * focuses the camera on the player base and selects it.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.View;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPointerSystem : IExecuteSystem
    {
        readonly OverworldContext overworld;

        /// <summary>
        /// This holds a layer index, not a bit mask, and is compared directly to each hit object's
        /// layer.
        /// </summary>
        readonly int layerMask = LayerMask.NameToLayer("OverlapTrigger");
        /// <summary>
        /// Fixed buffer for non-allocating raycasts: at most 10 hits are seen per frame, and the
        /// rest are dropped.
        /// </summary>
        RaycastHit[] hits = new RaycastHit[10];
        float timeout;

        public OverworldPointerSystem(Contexts context)
        {
            overworld = context.overworld;
        }

        public void Execute()
        {
            if (!GameCameraSystem.IsInputActive())
                return;
            if (!InputHelper.IsInputAvailableInContext("OverworldMain", true))
                return;

            // The reset action takes priority over hover and selection handling for this frame.
            if (InputHelper.player.GetButtonDown(InputAction.WorldSelectionReset))
            {
                GameCameraSystem.SetTargetOverworldEntity(IDUtility.playerBaseOverworld.id.id);
                overworld.ReplaceSelectedEntity(IDUtility.playerBaseOverworld.id.id);
                return;
            }

            var camera = GameCameraSystem.GetCamera();
            var mousePos = UnityEngine.Input.mousePosition;
            // With the cursor off screen, the frame ends early and the hovered and selected
            // entities are left as they were.
            if (mousePos.x < 0 || mousePos.x >= Screen.width || mousePos.y < 0 || mousePos.y >= Screen.height)
                return;
            var ray = camera.ScreenPointToRay(mousePos);
            var selectButtonPressed = InputHelper.player.GetButtonDown(InputAction.MousePrimary);

            int hitCount = Physics.RaycastNonAlloc(ray, hits);

            int idEntityService = IDUtility.invalidID;
            int idPlayerControlled = IDUtility.invalidID;
            int idInteractable = IDUtility.invalidID;
            float distServicePrimary = float.MaxValue;
            float distServiceSecondary = float.MaxValue;

            for (int i = 0; i < hitCount; i++)
            {
                var hit = hits[i];
                var trans = hit.transform;
                // Only colliders on the overlap-trigger layer count, so other geometry under the
                // cursor is ignored.
                if (trans.gameObject.layer != layerMask)
                    continue;

                var viewOverworld = trans.GetComponentInParent<OverworldView>();
                if (viewOverworld == null)
                    continue;

                OverworldEntity entity = viewOverworld.GetLinkedOverworldEntity();

                if (entity == null)
                {
                    Debug.LogWarning($"View {viewOverworld.gameObject.name} has no linked entity | ID in question: {viewOverworld.GetLinkedID()}");
                    continue;
                }

                // Entities without a position or a persistent link can't be hovered.
                if (!entity.hasPosition || !entity.hasContextLinkPersistent)
                    continue;

                // Player-controllable hits take no distance check, so if several are hit, the last
                // one in the hit order wins.
                if (entity.isPlayerControllable)
                {
                    idPlayerControlled = entity.id.id;
                }
                else if (entity.isInteractable)
                {
                    // Interactables compete by the distance from the hit point to the entity's
                    // position, and the closest one wins.
                    float dist = Vector3.Distance(hit.point, entity.position.v);
                    if (dist < distServicePrimary)
                    {
                        idInteractable = entity.id.id;
                        distServicePrimary = dist;
                    }
                }
                else
                {
                    // All other entities use their own nearest-distance record, which only matters
                    // if no higher-ranked entity was hit.
                    float dist = Vector3.Distance(hit.point, entity.position.v);
                    if (dist < distServiceSecondary)
                    {
                        idEntityService = entity.id.id;
                        distServiceSecondary = dist;
                    }
                }
            }

            // Ranking: a controllable hit overrides an interactable one, which overrides the plain
            // nearest entity.
            if (idPlayerControlled != IDUtility.invalidID)
            {
                idEntityService = idPlayerControlled;
                timeout = 0;
            }
            else if (idInteractable != IDUtility.invalidID)
            {
                idEntityService = idInteractable;
                timeout = 0;
            }

            // Nothing to hover: clear any hover with the off sound matching the previous target,
            // and treat a click on empty space as deselect.
            if (idEntityService == IDUtility.invalidID || hitCount == 0)
            {
                if (overworld.hasHoveredEntity)
                {
                    var id = overworld.hoveredEntity.id;
                    AudioUtility.CreateAudioEvent(id == IDUtility.playerBaseOverworld.id.id ? AudioEventUIOverworld.UIMapCrawlerHoverOff : AudioEventUIOverworld.UIMapUnitHoverOff);
                    overworld.RemoveHoveredEntity();
                }

                if (selectButtonPressed)
                {
                    if (overworld.hasSelectedEntity)
                        overworld.RemoveSelectedEntity();
                }
            }
            else
            {
                timeout = 0;

                // The hover-on sound plays only when the hovered target actually changes, not on
                // every frame over the same entity.
                if (!overworld.hasHoveredEntity || overworld.hoveredEntity.id != idEntityService)
                {
                    AudioUtility.CreateAudioEvent(idEntityService == IDUtility.playerBaseOverworld.id.id ? AudioEventUIOverworld.UIMapCrawlerHoverOn : AudioEventUIOverworld.UIMapUnitHoverOn);
                    overworld.ReplaceHoveredEntity(idEntityService);
                }

                if (selectButtonPressed)
                {
                    // Clicking the already selected entity does nothing, and entities not marked
                    // selectable cannot be selected.
                    if (overworld.hasSelectedEntity && overworld.selectedEntity.id == idEntityService)
                        return;

                    var entitySelected = IDUtility.GetOverworldEntity(idEntityService);
                    if (entitySelected == null)
                        return;

                    if (!entitySelected.isSelectable)
                        return;

                    Debug.Log($"Selecting entity {entitySelected.ToLog()}");
                    overworld.ReplaceSelectedEntity(idEntityService);
                }
            }
        }
    }
}
