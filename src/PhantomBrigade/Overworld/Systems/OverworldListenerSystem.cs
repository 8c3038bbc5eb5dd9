/*
 * Moves overworld units and places the audio listener, working through Entitas components on
 * overworld entities. OverworldListenerSystem puts a tagged listener object on the camera during
 * cutscenes, and otherwise at a zoom-driven point between the focus point and the virtual camera.
 * OverworldMoveToOrderSystem turns a movement-attempt request into a pathfinding request toward
 * the spot under the mouse. MovementModeSwitchSystem refreshes the base speed when the movement
 * mode changes. The tween and movement systems both run when SimulationTime changes and advance by
 * simulationDeltaTime: the tween ramps MovementSpeedMultiplier, and the movement system reads it
 * with Path and DestinationNodeId to set targets, speed, facing and position.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    /// <summary>
    /// Execute does nothing until Initialize has found a tagged listener, and it skips any frame
    /// without a camera.
    /// </summary>
    public class OverworldListenerSystem : IExecuteSystem, IInitializeSystem
    {
        /// <summary>
        /// Tagged scene object marked DontDestroyOnLoad; stays null when nothing carries the tag.
        /// </summary>
        private GameObject listener;
        private readonly GameContext game;

        public OverworldListenerSystem(Contexts contexts)
        {
            game = contexts.game;
        }

        public void Execute()
        {
            var camera = GameCameraSystem.GetCamera();
            if (listener == null || camera == null)
            {
                return;
            }

            var cameraTransform = camera.transform;

            // During a cutscene the listener copies the rendering camera exactly and the
            // zoom-based placement below is skipped.
            if (game.isCutsceneInProgress)
            {
                listener.transform.position = cameraTransform.position;
                listener.transform.rotation = cameraTransform.rotation;
                return;
            }

            // The curve value picks a point on the segment from focus to virtual camera: 0 is the
            // focus and 1 is the camera. Vector3.Lerp clamps t, so values outside 0..1 stop at the
            // ends. Example: a curve value of 0.25 at the current zoom puts the listener a quarter
            // of the way from the focus toward the camera.
            var focusPosition = GameCameraSystem.GetFocusPoint();
            var virtualCamPosition = GameCameraSystem.GetVirtualCameraPosition();
            var virtualCamRotation = GameCameraSystem.GetVirtualCameraRotation();
            var zoomCurrent = GameCameraSystem.GetZoomCurrent();

            //we map curve evaluation to an unclamped 0 to 1 space
            float moveAlphaRaw = DataShortcuts.anim.listenerPositionCurveOverworld.Evaluate(zoomCurrent);
            //this way we can use the same exact curve for positioning the listener both in overworld and combats
            var newListenerPos = Vector3.Lerp(focusPosition, virtualCamPosition, moveAlphaRaw);
            listener.transform.position = newListenerPos;
            // Orientation comes from the virtual camera rather than the rendering camera.
            listener.transform.rotation = virtualCamRotation;
        }

        public void Initialize()
        {
            if (listener == null)
            {
                // Looked up only once, while listener is still null; DontDestroyOnLoad keeps the
                // reference alive across scene loads.
                listener = GameObject.FindWithTag("AudioListener");
                if (listener != null)
                    Object.DontDestroyOnLoad(listener);
            }
        }
    }
    
    /// <summary>
    /// The unit that gets the order is the player base, or the selected entity when debug ordering
    /// is on; the entities in the collected list are not used for that.
    /// </summary>
    public class OverworldMoveToOrderSystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;
        public OverworldMoveToOrderSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.MovementAttemptRequest.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isMovementAttemptRequest;
        }

        /// <summary>
        /// Province key that sends the target to the nearest walkable pathfinding node instead of
        /// the raw hit.
        /// </summary>
        private const string provinceKeyEmpty = "empty";

        protected override void Execute(List<OverworldEntity> agents)
        {
            // No orders are taken while a simulation lock countdown exists.
            if (Contexts.sharedInstance.overworld.hasSimulationLockCountdown)
                return;

            var playerBase = IDUtility.playerBaseOverworld;

            if (DataLinker<DataContainerSettingsOverworld>.data.DebugCanOrderEnemyUnits && overworld.hasSelectedEntity)
            {
                playerBase = IDUtility.GetOverworldEntity(overworld.selectedEntity.id);
            }
            
            if (playerBase == null || !playerBase.isMovable)
                return;

            // The checks from here on mean that without the debug flag only player-controllable
            // units can be ordered. With the flag, player- or AI-controllable units can be.
            if (playerBase.isDeployed) // the unit itself is deployed into combat
                return;

            // if we're not allowed to control the unit
            if (!(playerBase.isPlayerControllable || (playerBase.isAiControllable && DataLinker<DataContainerSettingsOverworld>.data.DebugCanOrderEnemyUnits)))
                return;
            // we switched off player control and it's not a cheat
            if (!DataLinker<DataContainerSettingsOverworld>.data.DebugCanOrderEnemyUnits && !playerBase.isPlayerControllable)
                return;
            // we switched on cheats but the unit is not ai controlled nor a player 
            if (DataLinker<DataContainerSettingsOverworld>.data.DebugCanOrderEnemyUnits && !playerBase.isAiControllable && !playerBase.isPlayerControllable)
                return;

            var camera = GameCameraSystem.GetCamera();

            // Pixel coordinates. The upper bounds are exclusive, so x equal to Screen.width or a
            // negative y counts as outside the window and drops the order.
            Vector3 mousePosition = UnityEngine.Input.mousePosition;

            // Check legality of mouse position relative to game window
            if (mousePosition.x < 0
                || mousePosition.x >= Screen.width
                || mousePosition.y < 0
                || mousePosition.y >= Screen.height
                )
            {
                return;
            }

            // Only the nearest collider along an unbounded ray counts.
            if (!Physics.Raycast(camera.ScreenPointToRay(mousePosition), out var hit, Mathf.Infinity))
                return;

            // Navigation must be unlocked with a positive value. Value 1 clamps the target to a
            // radius, value 2 allows only province_00, and higher values add no restriction.
            if (!OverworldUtility.IsFeatureUnlocked("feature_nav", out int featureValue) || featureValue <= 0)
                return;

            var trHit = hit.transform;
            var goHit = trHit.gameObject;
            //we don't need to cache this result since we already did it in client systems
            //and this system is singleframe anyway
            int layerHit = goHit.layer;
            bool terrainFound = false;
            var terrainHit = Vector3.zero;
            OverworldEntity targetedEntity = null;

            // Objects on the trigger layer must carry an OverworldTriggerListener. Clicking your
            // own trigger cancels the order. The target snaps to the linked entity's view position
            // when there is one, else to the ray hit.
            if (layerHit == LayerMasks.overlapTriggersID)
            {
                var overlap = trHit.GetComponent<OverworldTriggerListener>();
                int idEntTarget = overlap.linkedParentEntityID;
                if (idEntTarget == playerBase.id.id) // whatever we hit is us
                {
                    return;
                }
                targetedEntity = IDUtility.GetOverworldEntity(idEntTarget);

                if (targetedEntity == null)
                    return;
                terrainHit = hit.point;
                terrainFound = true;
                var view = targetedEntity.hasOverworldView ? targetedEntity.overworldView.view : null;
                if (view != null && view.transform != null)
                { 
                    terrainHit = view.transform.position;
                }
            }
            else if (layerHit == LayerMasks.environmentLayerID)
            {
                terrainHit = hit.point;
                terrainFound = true;
            }

            if (!terrainFound)
                return;

            // Looked up at terrainHit, which may already be an entity's view position rather than
            // the ray hit.
            string provinceKeyHit = DataHelperProvince.GetProvinceKeyAtPositionExpensive(terrainHit);

            if (string.Equals(provinceKeyHit, provinceKeyEmpty))
            {
                // The nearest-node search starts from the raw ray hit, not terrainHit; a node
                // exactly at the origin is treated as no result.
                var nnConstraintPathfinding = new Pathfinding.NNConstraint { walkable = true, constrainWalkability = true};
                var nearestNodePosition = AstarPath.active.GetNearest(hit.point, nnConstraintPathfinding).position;
                if (nearestNodePosition == Vector3.zero)
                    return;

                if (string.Equals(provinceKeyHit, provinceKeyEmpty))
                {
                    // Pushes the target past the node, away from the click. Example: hit (10,0,0),
                    // node (6,0,0), pushback 2 gives dir (1,0,0) and target (4,0,0).
                    var dirFromNode = (hit.point - nearestNodePosition).normalized;
                    var otherClosestPosition = nearestNodePosition - dirFromNode * DataShortcuts.sim.pathfindingPushbackDistance;
                    terrainHit = otherClosestPosition;
                }
            }

            // just a regular order - constrained
            if (featureValue == 1)
            {
                // Clamps on the XZ plane to a circle around the origin and keeps the height.
                // Example: origin (0,0), radius 50, hit (60,80) at distance 100 becomes (30,40). A
                // point inside the circle is unchanged.
                var hitPos = new Vector2(terrainHit.x, terrainHit.z);
                var originPos = DataShortcuts.overworld.navRestrictionOrigin;
                float navRadius = DataShortcuts.overworld.navRestrictionRadius;
                var dirTo = hitPos - originPos;
                float distClamped = Mathf.Min(dirTo.magnitude, navRadius);
                var dirToNorm = dirTo.normalized;
                hitPos = originPos + dirToNorm * distClamped;
                terrainHit = new Vector3(hitPos.x, terrainHit.y, hitPos.y);
            }
            else if (featureValue == 2 && provinceKeyHit != "province_00")
            {
                return;
            }
            
            // where we see the targeting marker and where we will lock now
            playerBase.ReplacePathfindingRequest(playerBase.position.v, terrainHit, -1);
            // The popup marks the final, possibly clamped or pushed-back, target, which is also
            // the pathfinding goal sent just above.
            CIViewOverworldPopups.AddPopup("target_lost", true, null, terrainHit);
            // Giving an order while the simulation is paused resumes it, with the backed-up time
            // scale if one exists, else 1.
            if (UtilityMath.RoughlyEqual(overworld.simulationTimeScale.f, 0f))
            {
                if (overworld.hasSimulationTimeScaleBackUp)
                {
                    overworld.ReplaceSimulationTimeScale(overworld.simulationTimeScaleBackUp.f);
                }
                else
                {
                    overworld.ReplaceSimulationTimeScale(1f);
                }
            }

            // The tutorial step advances whenever a player base exists, even if debug ordering
            // sent the order to another unit.
            if (IDUtility.playerBaseOverworld != null)
            {
                CIViewTutorial.ins.AdvanceIfTutorialMatches("overworld_intro", 3);
            }
        }
    }

    /// <summary>
    /// An Entitas collector built from a plain matcher uses the Added event, which also fires when
    /// ActiveMovementMode is replaced on an entity that still matches.
    /// </summary>
    public class MovementModeSwitchSystem : ReactiveSystem<OverworldEntity>
    {
        private OverworldContext overworld = null;

        public MovementModeSwitchSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ActiveMovementMode);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        /// <summary>
        /// Base speed is recomputed once per batch, however many entities changed, and only while a
        /// player base exists.
        /// </summary>
        protected override void Execute(List<OverworldEntity> entities)
        {
            if (IDUtility.playerBaseOverworld == null)
                return;
            
            BasePartUtility.RefreshBaseSpeed();
        }
    }
    
    /// <summary>
    /// The timer grows by simulation delta. No change happens during holdTime; then the multiplier
    /// moves linearly over rampTime, and after that the final value is set and the tween removed.
    /// Example: hold 1, ramp 2, from 0.5 to 1; timer 2 gives alpha 0.5 and 0.75, and timer 3.5 sets
    /// 1 and removes the tween.
    /// </summary>
    class OverworldMovementMultiplierTweenSystem : ReactiveSystem<OverworldEntity> 
    {
        readonly OverworldContext overworld;
        IGroup<OverworldEntity> tweenEntGroup;
        /// <summary>
        /// Snapshot of the group, so removing the tween component, which drops the entity from the
        /// group, does not change the list being looped over.
        /// </summary>
        readonly List<OverworldEntity> buffer = new List<OverworldEntity>();
        public OverworldMovementMultiplierTweenSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            tweenEntGroup = overworld.GetGroup(OverworldMatcher.MovementSpeedMultiplierTween);
        }
        
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!overworld.hasSimulationDeltaTime)
                return;

            var delta = overworld.simulationDeltaTime.f;
            
            tweenEntGroup.GetEntities(buffer);
            for (int i = 0; i < buffer.Count; i++)
            {
                var ent = buffer[i];
                
                var speedTween = ent.movementSpeedMultiplierTween;
                // The timer is changed in place on the component object, so no replace event fires
                // for it.
                speedTween.timer += delta;
                if (speedTween.timer > speedTween.holdTime)
                {
                    if (speedTween.timer <= speedTween.holdTime + speedTween.rampTime)
                    {
                        float timeAlpha = Mathf.Clamp01((speedTween.timer - speedTween.holdTime) / speedTween.rampTime);
                        ent.ReplaceMovementSpeedMultiplier(Mathf.Lerp(speedTween.fromVal, speedTween.toVal, timeAlpha));
                    }
                    else
                    {
                        ent.ReplaceMovementSpeedMultiplier(speedTween.toVal);
                        ent.RemoveMovementSpeedMultiplierTween();
                    }
                }
            }
            
            buffer.Clear();
        }
    }


    
    /// <summary>
    /// Each simulation step does three things for every movable unit: picks a lookahead point along
    /// its path, sets a speed, then damps its facing and steps its position toward the target.
    /// </summary>
    public class OverworldMovementSystem : ReactiveSystem<OverworldEntity>
    {
        readonly IGroup<OverworldEntity> movingEntitiesGroup;
        readonly OverworldContext overworld;

        public OverworldMovementSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
            // Only movable units with a speed limit count, and destroyed or deployed ones are
            // excluded.
            movingEntitiesGroup = overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.Movable,
                OverworldMatcher.MovementSpeedLimit).NoneOf(OverworldMatcher.Destroyed, OverworldMatcher.Deployed));
        }
        
        /// <summary>
        /// Static, so every instance of this system reuses one list, refilled by each GetEntities
        /// call.
        /// </summary>
        static List<OverworldEntity> entityBuffer = new List<OverworldEntity>();

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (!IDUtility.IsGameLoaded())
                return;
            
            var entitiesToMove = movingEntitiesGroup.GetEntities(entityBuffer);
            float deltaTime = overworld.simulationDeltaTime.f;
            
            for (int j = 0; j < entitiesToMove.Count; j++)
            {
                var walker = entitiesToMove[j];
                var wid = walker.id.id;

                if (walker.hasPath && walker.hasPathLength)
                {
                    float nodeThreshold = DataShortcuts.overworld.pathMovementWaypointApproachDistance;
                    // Lookahead distance scales with speed. Example: limit 10 and lookahead time
                    // 0.5 give 5 units.
                    float targetSegmentLength = walker.movementSpeedLimit.f * DataShortcuts.overworld.pathMovementLookaheadTime;
                    Vector3 walkerPosition = walker.position.v;
                    
                    Vector3 lookaheadTarget = walkerPosition;
                    // Starts at the stored node, or index 1 when none is stored, so point 0 is
                    // skipped.
                    int nextNodeId = walker.hasDestinationNodeId ? walker.destinationNodeId.i : 1;
                    float accumulatedDistance = 0f;
                    bool lookaheadFound = false;

                    var walkerPoints = walker.path.points;
                    // Walks the path from the walker, adding segment lengths until the lookahead
                    // is passed, and places the target inside that segment. Any node within the
                    // threshold moves nextNodeId past it. Example: lookahead 5, segments 3 and 4
                    // give ratio (5-3)/4 = 0.5, the middle of the second segment.
                    for (int i = nextNodeId; i < walkerPoints.Count; i++)
                    {
                        var node = walkerPoints[i];
                        if ((node - walkerPosition).sqrMagnitude < nodeThreshold * nodeThreshold)
                        {
                            nextNodeId = i + 1;
                        }
                        float segmentDistance = Vector3.Distance(node, lookaheadTarget);
                        if (accumulatedDistance + segmentDistance > targetSegmentLength)
                        {
                            float overshootRatio = (targetSegmentLength - accumulatedDistance) / segmentDistance;
                            var lookaheadPosition = Vector3.Lerp(lookaheadTarget, node, overshootRatio);
                            walker.ReplacePositionTarget(lookaheadPosition);
                            walker.ReplaceDirectionTarget((lookaheadPosition - walkerPosition).normalized);
                            accumulatedDistance = targetSegmentLength;
                            lookaheadFound = true;
                            break;
                        }
                        else
                        {
                            accumulatedDistance += segmentDistance;
                            lookaheadTarget = node;
                        }
                    }
                    
                    // When the remaining path is shorter than the lookahead, the final point is
                    // the target. Within 0.5 units (0.25 squared) the unit keeps its current
                    // heading instead of turning toward the point.
                    if (!lookaheadFound && walkerPoints.Count > 0)
                    {
                        var finalDestination = walkerPoints[walkerPoints.Count - 1];
                        walker.ReplacePositionTarget(finalDestination);
                        
                        if ((walkerPosition - walker.positionTarget.v).sqrMagnitude > 0.25f)
                            walker.ReplaceDirectionTarget(UtilityVector3.GetDirection(walkerPosition, finalDestination));
                        else
                            walker.ReplaceDirectionTarget(walker.facing.v);
                    }

                    float distanceFactor = 1f; 
                    if (walker.hasMovementSpeedMultiplier)
                    {
                        distanceFactor *= walker.movementSpeedMultiplier.f;
                    }
                    if (walker.hasDirectionTarget)
                    {
                        // Example: dot 1 gives full speed, dot 0.75 gives half, and dot 0.5 or
                        // less, 60° or more apart, gives zero, so the unit turns before it moves.
                        float directionDot = Mathf.Max(0f, Vector3.Dot(walker.directionTarget.v, walker.facing.v));
                        // remap directions from 0.5 - 1.0 for the dot product space to 0-1 for the movement space
                        var stoppingFactor = Mathf.Clamp01((directionDot - 0.5f) * 2f);
                        distanceFactor *= stoppingFactor;
                    }

                    // Equals 1 while a full lookahead of path remains and shrinks near the end.
                    // Example: 2 units left of a 5-unit lookahead gives 0.4, slowing the approach.
                    float distanceFactorMax = accumulatedDistance / targetSegmentLength;
                    distanceFactor *= distanceFactorMax;

                    float replacedMoveSpeed = walker.movementSpeedLimit.f * distanceFactor * DataShortcuts.overworld.movementSpeedMultiplier;
                    walker.ReplaceMovementSpeedCurrent(replacedMoveSpeed);

                    // nextNodeId reaching the point count means every node was passed. The path is
                    // then marked complete with its request UID, and the unit is stopped.
                    if (nextNodeId < walker.path.points.Count)
                    {
                        int prevNodeId = walker.hasDestinationNodeId ? walker.destinationNodeId.i : -1;
                        if (nextNodeId + 1 < walker.path.points.Count)
                        {
                            //check for a sharp turn a little bit deeper, if there's one - skip a node
                            //a more complex system is no good since each unit has it's own turning speed and you don't want to
                            //skip the nodes the vehicle couldn't make it through in time
                            var toAhead1 = walker.path.points[nextNodeId] - walkerPosition;
                            var toAhead2 = walker.path.points[nextNodeId + 1] - walkerPosition;
                            // A negative dot means the two next nodes lie more than 90° apart as
                            // seen from the walker, so the later one becomes the destination.
                            if (Vector3.Dot(toAhead1, toAhead2) < 0f)
                            {
                                nextNodeId += 1;
                            }
                        }

                        // The component is replaced only when the node index actually changes.
                        if (prevNodeId != nextNodeId)
                            walker.ReplaceDestinationNodeId(nextNodeId);
                    }
                    // walker reached the destination
                    else
                    {
                        walker.ReplacePathComplete(walker.path.requestUID);
                        OverworldUtility.StopMovement(walker);
                    }
                }
                else
                {
                    // Without a path, speed is zero and both targets are cleared, so the facing
                    // and position steps below do nothing.
                    walker.ReplaceMovementSpeedCurrent(0f);
                    if (walker.hasPositionTarget)
                    {
                        walker.RemovePositionTarget();
                    }

                    if (walker.hasDirectionTarget)
                    {
                        walker.RemoveDirectionTarget();
                    }
                }

                // SmoothDamp turns the facing vector toward the target, keeping its velocity per
                // entity; it starts at zero on first use. The result is then blended halfway
                // toward its level (XZ) version. Differences under 0.01 in length are ignored.
                if (walker.hasDirectionTarget)
                {
                    var facing = walker.facing.v;
                    var target = walker.directionTarget.v;
                    if (Vector3.SqrMagnitude(facing - target) > 0.0001f)
                    {
                        if (!walker.hasRotationDampingVelocity)
                            walker.ReplaceRotationDampingVelocity(Vector3.zero);
                        var dampingVec = walker.rotationDampingVelocity.v;
                        var dampedTarget = Vector3.SmoothDamp(facing, target, ref dampingVec,
                            DataShortcuts.overworld.directionDampSmoothTime,
                            DataShortcuts.overworld.directionDampMaxSpeed, deltaTime).normalized;

                        var flattenedTarget = UtilityVector3.Flatten(dampedTarget).normalized;

                        dampedTarget = Vector3.Lerp(dampedTarget, flattenedTarget, 0.5f);

                        walker.ReplaceRotationDampingVelocity(dampingVec);
                        walker.ReplaceFacing(dampedTarget);
                        walker.ReplaceRotation(Quaternion.LookRotation(dampedTarget));
                    }
                }

                if (walker.hasPositionTarget)
                {
                    var position = walker.position.v;
                    var target = walker.positionTarget.v;
                    // Positions closer than 0.1 units are left alone. Each step moves speed ×
                    // delta and snaps onto the target when it is within one step. Example: speed
                    // 4, delta 0.5 gives a step of 2, so a target 1.5 away is reached exactly.
                    if (Vector3.SqrMagnitude(position - target) > 0.01f)
                    {
                        float desiredSpeed = walker.movementSpeedCurrent.f;

                        var dirToTarget = target - position;

                        float frameMoveDist = desiredSpeed * deltaTime;
                        
                        if (dirToTarget.sqrMagnitude <= frameMoveDist * frameMoveDist)
                            walker.ReplacePosition(walker.positionTarget.v);
                        else
                            walker.ReplacePosition(walker.position.v + dirToTarget.normalized * frameMoveDist);
                    }
                }
            }
        }
    }


}
