/*
 * Works out where combat units are and which way they face at a given time, by sampling movement
 * paths stored on their action entities. GetProjectedTransformAtTime is the top-level query: it
 * defers to the landing transform while a landing is unfinished at the queried time, recurses
 * through composite links, and otherwise relies on GetProcessedPathDataAtTime. That method picks
 * among the unit's owned actions and samples one path by elapsed-time fraction, or the painted
 * input path when that unit is selected. FillDashTrajectory builds point, direction and link lists
 * for dashes, and TrimPastMovement cuts in-progress movement paths at the current turn time.
 * Several methods share static scratch lists and one reused link value.
 */
using Area;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using System;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade
{
    public static class PathUtility
    {
        static IGroup<ActionEntity> meleeActionGroup;

        static List<ActionEntity> actionBufferTemp = new List<ActionEntity>();
        /// <summary>
        /// Every link entry written by FillDashTrajectory comes from this one horizontal link with
        /// destination index 0.
        /// </summary>
        static AreaNavLink reusedNavLink = new AreaNavLink() { type = AreaNavLinkType.Horizontal, destinationIndex = 0 };

        /// <summary>
        /// Returns the point from which a new move should start: the last point of the
        /// latest-starting eligible movement path, or, if none qualifies, the landing target when
        /// the unit has landing data, else its current position (zero without a position
        /// component).
        /// </summary>
        public static Vector3 GetPathingOrigin(CombatEntity entity, bool log = false)
        {
            // Get action movements that are either in progress or will at some point become ongoing

            var contextAction = Contexts.sharedInstance.action;
            var actionIDs = contextAction.GetEntitiesWithActionOwner(entity.id.id);
            var pointEstimated = entity.hasPosition ? entity.position.v : Vector3.zero;
            if (entity.hasLandingData)
                pointEstimated = entity.landingData.positionFinal;

            var isValid = false;
            var pointEstimatedFinal = pointEstimated;
            var timeStartHighest = 0f;
            var idOfIncluded = IDUtility.nullCombatID;
            var idOfIncludedCount = 0;

            foreach (var actionID in actionIDs)
            {
                // Only movement actions that are not completed, destroyed or disposed are
                // eligible.
                if (!actionID.hasMovementPath || actionID.CompletedAction || actionID.isDestroyed || actionID.isDisposed)
                    continue;

                idOfIncludedCount++;

                // Equal start times do not skip, so among ties the one enumerated last wins; the
                // counter above includes every eligible action, chosen or not.
                if (actionID.startTime.f < timeStartHighest)
                    continue;

                timeStartHighest = actionID.startTime.f;
                // Reads the unprocessed movementPath, so that list needs at least one point.
                pointEstimatedFinal = actionID.movementPath.points[actionID.movementPath.points.Count - 1];
                isValid = true;
                idOfIncluded = actionID.id.id;

            }

            if (log)
            {
                if (isValid)
                    Debug.Log($"Unit {entity.ToLog()} move origin taken from last movement action: {pointEstimatedFinal} (ID {idOfIncluded}) | Total eligible actions: {idOfIncludedCount}");
                else
                    Debug.Log($"Unit {entity.ToLog()} move origin taken from current position: {pointEstimatedFinal}");
            }

            return pointEstimatedFinal;
        }

        /// <summary>
        /// Sums straight 3D segment distances; a null or single-point list gives 0. Example:
        /// (0,0,0), (3,4,0), (3,4,2) gives 5 + 2 = 7.
        /// </summary>
        public static float GetPathLength(List<Vector3> vectorPath)
        {
            float length = 0f;

            if (vectorPath != null)
                for (int i = 1; i < vectorPath.Count; i++)
                    length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);

            return length;
        }

        /// <summary>
        /// Predicts position and facing at a time without looking past the unit's prediction
        /// horizon. For a unit whose current action is a crash, the current position and rotation
        /// set at the top are returned unchanged.
        /// </summary>
        public static void GetProjectedTransformAtTime(CombatEntity unitCombat, float time, out Vector3 position, out Vector3 direction)
        {
            position = unitCombat.position.v;
            direction = unitCombat.rotation.q * Vector3.forward;

            var contextCombat = Contexts.sharedInstance.combat;
            var timeMax = time;

            // Caps the query time at now plus the horizon, with a missing simulation time counted
            // as 0: simulation time 10 and horizon 4 limit a query at 20 to 14.
            if (unitCombat.hasPredictionTimeHorizon)
            {
                var timeSim = contextCombat.hasSimulationTime ? contextCombat.simulationTime.f : 0f;
                var timeMaxFromHorizon = timeSim + unitCombat.predictionTimeHorizon.f;
                timeMax = Mathf.Min(timeMax, timeMaxFromHorizon);
            }

            if (unitCombat.hasLandingData && unitCombat.hasArrivalTime)
            {
                var timeArrival = unitCombat.arrivalTime.f;
                // Same 3-second default landing duration that GetLandingTransform uses.
                var timeLanding = 3f;

                if (unitCombat.hasLandingDataCustom)
                    timeLanding = unitCombat.landingDataCustom.duration;

                // While the landing still runs at timeMax, the landing animation alone decides the
                // transform.
                if (timeArrival + timeLanding > timeMax)
                {
                    GetLandingTransform(unitCombat, timeMax, out position, out direction, out float _);
                    return;
                }
            }

            if (!unitCombat.hasUnitCompositeLink)
            {
                var actionCurrent = ActionUtility.GetActionAtTime(unitCombat, timeMax);
                if (actionCurrent != null)
                {
                    // A crash action freezes the prediction at the current transform.
                    var actionCurrentHasCrash = actionCurrent.hasDataKeyAction && actionCurrent.dataKeyAction.s == "crash";
                    if (actionCurrentHasCrash)
                        return;
                }
            }

            var processedPathSuccess = false;
            if (!unitCombat.hasUnitCompositeChild)
            {
                // Only position and direction are taken from the path sample; link data and the
                // overlap flag are discarded here.
                GetProcessedPathDataAtTime(unitCombat, timeMax, out position, out direction, out var _, out var _, out processedPathSuccess);
            }
            else
            {
                // Units with a unitCompositeChild component take the transform predicted
                // recursively for the entity it references, converted through
                // CompositeHelper.GetChildTransform.
                GetProjectedTransformAtTime(unitCombat.unitCompositeChild.combatID.ToCombatEntity(), timeMax, out var _position, out var _direction);
                CompositeHelper.GetChildTransform(_position, Quaternion.LookRotation(_direction), unitCombat, timeMax, out position, out direction); // pretty silly to look at your direction and back again, but this is how it's done in the code below
                return;
            }

            // Units with a direction target keep the path position but turn toward the target at a
            // limited speed.
            if (unitCombat.hasDirectionTargetSource)
            {
                var targetPosition = unitCombat.directionTargetSource.targetPosition;
                var targetDirection = Vector3.forward;

                // If targeting a separate unit, take said unit's transform

                if (unitCombat.directionTargetSource.targetEntityCombatID != IDUtility.nullCombatID)
                {
                    var target = unitCombat.directionTargetSource.targetEntityCombatID.ToCombatEntity();
                    if (target != null && !target.hasDirectionTargetSource) // Currently cannot look several layers deep (anti-feedback logic)
                        GetProjectedTransformAtTime(target, timeMax, out targetPosition, out targetDirection);
                }

                // Project vector towards the target, then rotate the actual transform a part of the way

                var dirDesired = (targetPosition - position);
                var dirDesiredNormalized = dirDesired.normalized;

                // Get combat speed information for this unit so that the prediction is closer to actual speed

                var anim = DataShortcuts.anim;
                // Rotation speed falls back from a per-unit override, to the composite blueprint's
                // processed core value, to the global animation setting.
                float speedRotationPrimary = anim.filterRotationLimitSmoothDamp;

                // Check if there's an override for this particular unit
                if (unitCombat.hasRotationSpeedPrimaryOverride)
                {
                    speedRotationPrimary = unitCombat.rotationSpeedPrimaryOverride.f;
                }

                // If no custom override exists, check blueprint for first limb speed
                else if (unitCombat.hasUnitCompositeLink)
                {
                    var unitMechData = DataMultiLinker<DataContainerUnitComposite>.GetEntry(unitCombat.unitCompositeLink.blueprintKey);
                    if (unitMechData != null && unitMechData.coreProcessed != null)
                    {
                        speedRotationPrimary = unitMechData.coreProcessed.speedRotationPrimary;
                    }
                }

                // Speed is in radians per second: 2 rad/s is about 114.6 degrees/s, so a query 0.5
                // s ahead allows about 57.3 degrees of turn from the current rotation.
                float speedDegreesPerSecond = Mathf.Rad2Deg * speedRotationPrimary;
                float timeSimCurrent = Contexts.sharedInstance.combat.simulationTime.f;
                Quaternion currentRot = unitCombat.rotation.q;
                // The desired direction is flattened, so only yaw is predicted.
                Quaternion desiredRot = Quaternion.LookRotation(UtilityVector3.FlattenAndNormalize(dirDesiredNormalized));
                // The turn budget grows with how far the query lies beyond the current simulation
                // time.
                float timeDifference = timeMax - timeSimCurrent;
                Quaternion newRot = Quaternion.RotateTowards(currentRot, desiredRot, speedDegreesPerSecond * timeDifference);

                // Assign results;

                direction = newRot * Vector3.forward;
            }
        }

        /// <summary>
        /// Places a landing unit along its drop-in arc at a time and returns the seconds left until
        /// touchdown, which turns negative once it has landed. Units that are hidden, destroyed or
        /// lack landing or arrival data keep their current position and a forward facing.
        /// </summary>
        public static void GetLandingTransform(this CombatEntity unitCombat, float time, out Vector3 position, out Vector3 direction, out float countdown)
        {
            position = unitCombat.position.v;
            direction = Vector3.forward;
            countdown = 0f;

            if (unitCombat == null || !unitCombat.hasLandingData || !unitCombat.hasArrivalTime || unitCombat.isDestroyed || unitCombat.isHidden)
                return;

            var timeArrival = unitCombat.arrivalTime.f;
            var timeSinceArrival = time - timeArrival;
            var landingData = unitCombat.landingData;
            var landingTime = 3f;
            var rotationFinal = Quaternion.LookRotation(landingData.directionFinal);
            var rotationStart = rotationFinal;
            var positionFinal = landingData.positionFinal;
            // The default arc starts 100 units above and 30 units behind the final spot, relative
            // to its final facing, with rotation fixed at the final facing.
            var positionStart = positionFinal + Vector3.up * 100f + rotationFinal * Vector3.back * 30f;
            // Default progress is elapsed time over 3 s, clamped and eased: 1.5 s after arrival
            // gives sin(0.5 * pi / 2), about 0.71 of the way.
            var lerp = EaseOutSine(0f, 1f, Mathf.Clamp01(timeSinceArrival / landingTime));

            // Custom landing data with a positive duration replaces the start offset and start
            // rotation, both relative to the final facing, as well as the duration and whether
            // easing applies.
            if (unitCombat.hasLandingDataCustom && unitCombat.landingDataCustom.duration > 0)
            {
                var customData = unitCombat.landingDataCustom;
                landingTime = customData.duration;
                positionStart = positionFinal + rotationFinal * customData.positionStart;
                rotationStart = rotationFinal * Quaternion.LookRotation(customData.directionStart);

                lerp = customData.duration > 0f ? Mathf.Clamp01(timeSinceArrival / landingTime) : 0f;

                if (customData.easing)
                    lerp = EaseOutSine(0f, 1f, lerp);
            }

            position = Vector3.Lerp(positionStart, positionFinal, lerp);
            direction = (Quaternion.Lerp(rotationStart, rotationFinal, lerp) * Vector3.forward);
            // Example: arrival at 10, query at 11 and the default 3 s leave 2.
            countdown = landingTime - timeSinceArrival;
        }

        /// <summary>
        /// Maps 0-1 progress to a sine ease-out between start and end; val is not clamped here, so
        /// callers clamp it first.
        /// </summary>
        static float EaseOutSine(float start, float end, float val)
        {
            end -= start;
            return end * Mathf.Sin(val / 1 * (Mathf.PI * 0.5f)) + start;
        }

        /// <summary>
        /// Samples a unit's position, facing and nav link at a time from its owned actions. Actions
        /// that started earlier but do not span the time give a fallback: position from the end of
        /// the latest-starting processed path, and direction from the action with the latest end.
        /// An action spanning the time takes precedence: the latest-starting movement one other
        /// than actionExcepted is sampled, and a selected unit's validated painted path overrides
        /// that. For mech units, a spanning action with a direction, point or entity target sets
        /// the final facing. Without a persistent entity, the defaults are returned.
        /// </summary>
        public static void GetProcessedPathDataAtTime(CombatEntity unitCombat, float time, out Vector3 position, out Vector3 direction, out AreaNavLinkType linkType, out int linkID, out bool pathOverlapFound, ActionEntity actionExcepted = null)
        {
            position = unitCombat.position.v;
            direction = Vector3.forward;
            linkType = AreaNavLinkType.Horizontal;
            linkID = -1;
            pathOverlapFound = false;

            var hasPersistentEntity = unitCombat.GetLinkedPersistentEntity() != null;
            if (!hasPersistentEntity)
                return;

            var actionOwned = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
            var actionThatWillFinishFirst = 0f;
            var actionThatWillFinishLast = 0f;
            var posLast = unitCombat.position.v;
            var dirLast = unitCombat.rotation.q * Vector3.forward;

            // A landing unit's fallback position starts from its landing spot.
            if (unitCombat.hasLandingData)
                posLast = unitCombat.landingData.positionFinal;

            var posProjected = posLast;
            var dirProjected = dirLast;

            var actionOverlapLast = (ActionEntity)null;
            var ownerIsMech = unitCombat.hasMechAnimationView;
            var actionOverlapDirection = (ActionEntity)null;
            foreach (var action in actionOwned)
            {
                if (!action.hasStartTime || !action.hasDuration || action.isDisposed)
                    continue;

                var timeEnd = action.startTime.f + action.duration.f;
                // Inclusive at both ends, so an action still overlaps at exactly its end time.
                var hasTimeOverlap = TimeUtility.ContainsTime(time, action.startTime.f, action.duration.f);

                if (!hasTimeOverlap)
                {
                    // Retrieve latest position-based result
                    if (action.startTime.f < time && action.startTime.f >= actionThatWillFinishFirst && action.hasMovementPathProcessed)
                    {
                        actionThatWillFinishFirst = action.startTime.f;
                        posProjected = action.movementPathProcessed.points[action.movementPathProcessed.points.Count - 1];
                    }

                    // Retrieve latest direction-based result
                    if (action.startTime.f < time && timeEnd >= actionThatWillFinishLast)
                    {

                        // Facing comes from an explicit direction, else points toward the targeted
                        // point or entity from the fallback position, else follows the last
                        // movement segment.
                        if (action.hasTargetedDirection)
                        {
                            dirProjected = action.targetedDirection.v;
                            actionThatWillFinishLast = timeEnd;
                        }
                        else if (action.hasTargetedPoint)
                        {
                            dirProjected = Utilities.GetDirection(posProjected, action.targetedPoint.v).Flatten();
                            actionThatWillFinishLast = timeEnd;
                        }
                        else if (action.hasTargetedEntity)
                        {
                            var targetEntity = action.targetedEntity.combatID.ToCombatEntity();
                            if (targetEntity != null)
                            {
                                dirProjected = Utilities.GetDirection(posProjected, targetEntity.position.v).Flatten();
                                actionThatWillFinishLast = timeEnd;
                            }
                        }
                        else if (action.hasMovementPath)
                        {
                            // Uses the unprocessed path's second-to-last point, so it relies on
                            // that path having at least two points.
                            dirProjected = Utilities.GetDirection(action.movementPath.points[action.movementPath.points.Count - 2], posProjected).Flatten();
                            actionThatWillFinishLast = timeEnd;
                        }
                    }
                }
                else
                {
                    // Store action with directional override. These can overlap movement actions
                    if (ownerIsMech)
                    {
                        // When several spanning actions carry a target, the one enumerated last is
                        // kept.
                        if (action.hasTargetedDirection || action.hasTargetedPoint || action.hasTargetedEntity)
                        {
                            actionOverlapDirection = action;
                        }
                    }

                    // Store action with movement overlap
                    if (action.hasMovementPathProcessed)
                    {
                        if (actionExcepted == null || actionExcepted != action)
                        {
                            // Keeps the spanning movement action with the latest start, so a later
                            // action takes over from an earlier one that is still running.
                            bool actionExceptedResidual = (actionOverlapLast == null || actionOverlapLast.startTime.f < action.startTime.f);
                            if (actionExceptedResidual)
                            {
                                actionOverlapLast = action;
                            }
                        }
                    }
                }
            }

            if (actionOverlapLast != null && actionOverlapLast.hasMovementPathProcessed)
            {
                // Sampled relative to that action's own start time.
                PathUtility.GetProcessedPathDataAtTime(actionOverlapLast, time, actionOverlapLast.startTime.f, out position, out direction, out linkType, out linkID);
                pathOverlapFound = true;
            }

            #region Unfinished paint logic
            var contextCombat = Contexts.sharedInstance.combat;
            var idSelected = (contextCombat.hasUnitSelected ? contextCombat.unitSelected.id : IDUtility.nullCombatID);
            // For the selected unit, a validated painted path for the chosen action replaces any
            // sampled result and counts as an overlap.
            if (idSelected == unitCombat.id.id)
            {
                var contextInput = Contexts.sharedInstance.input;
                var hasValidPaintedPath = contextInput.hasSelectedAction && contextInput.hasPaintedPath && contextInput.paintedPath.points != null && contextInput.isActionValidated;

                if (idSelected == unitCombat.id.id && hasValidPaintedPath)
                {
                    var pathLocal = contextInput.paintedPath;
                    var actionLocal = DataMultiLinker<DataContainerAction>.GetEntry(contextInput.selectedAction.lookupKey);
                    // Without an explicit painted start time, the start comes from
                    // ActionUtility.GetLastActionTime for this unit.
                    var actionLocalStartTime = contextInput.hasPaintedStartTime ? contextInput.paintedStartTime.f : ActionUtility.GetLastActionTime(unitCombat);
                    var actionLocalDuration = actionLocal.dataCore.duration;

                    if (actionLocal.dataCore.durationType == ActionDurationType.DependsOnPath)
                    {
                        var pathLength = pathLocal.length;
                        var moveSpeed = unitCombat.movementSpeedCurrent.f;
                        if (actionLocal.dataMovement != null)
                            moveSpeed *= actionLocal.dataMovement.movementSpeedScalar;
                        if (moveSpeed < 1f)
                            moveSpeed = 1f;
                        // Path-dependent duration is length over scaled speed, with speed floored
                        // at 1: 12 units at speed 4 with scalar 0.5 gives speed 2 and 6 s, while a
                        // speed of 0.5 is raised to 1 and gives 12 s.
                        actionLocalDuration = pathLength / moveSpeed;
                    }

                    PathUtility.GetPathDataAtTime(pathLocal, time, actionLocalStartTime, actionLocalDuration, out var pos, out var dir);
                    position = pos;
                    direction = dir;
                    linkType = AreaNavLinkType.Horizontal;
                    linkID = -1;
                    pathOverlapFound = true;
                }
            }
            #endregion

            // With nothing sampled, the fallback from earlier actions is used, on a horizontal
            // link with ID -1.
            if (!pathOverlapFound)
            {
                position = posProjected;
                direction = dirProjected;
                linkType = AreaNavLinkType.Horizontal;
                linkID = -1;
            }

            // The mech facing override is applied last and aims from the fallback position, not
            // the sampled one; a target entity that no longer resolves leaves the direction as it
            // was.
            if (ownerIsMech && actionOverlapDirection != null)
            {
                if (actionOverlapDirection.hasTargetedDirection)
                {
                    direction = actionOverlapDirection.targetedDirection.v;
                    return;
                }
                else if (actionOverlapDirection.hasTargetedPoint)
                {
                    direction = Utilities.GetDirection(posProjected, actionOverlapDirection.targetedPoint.v).Flatten();
                    return;
                }
                else if (actionOverlapDirection.hasTargetedEntity)
                {
                    var targetEntity = actionOverlapDirection.targetedEntity.combatID.ToCombatEntity();
                    if (targetEntity != null)
                        direction = Utilities.GetDirection(posProjected, targetEntity.position.v).Flatten();
                }
            }
        }

        /// <summary>
        /// Samples an action's processed path at a time by distance travelled. It needs at least
        /// two points and directions and one link; otherwise it logs a warning and returns zero
        /// position with a forward facing. Progress is elapsed time over duration, clamped to 0-1,
        /// remapped by a dash or melee curve and multiplied by the stored path length.
        /// </summary>
        public static void GetProcessedPathDataAtTime(ActionEntity action, float currentTime, float startTime, out Vector3 position, out Vector3 direction, out AreaNavLinkType link, out int linkID)
        {
            position = Vector3.zero;
            direction = Vector3.forward;
            link = AreaNavLinkType.Horizontal;
            linkID = -1;

            if (!action.hasMovementPathProcessed)
            {
                Debug.LogWarning("Invalid move action detected: processed path component missing");
                return;
            }

            var path = action.movementPathProcessed;
            if (path == null || path.points == null || path.directions == null)
            {
                Debug.LogWarning("Invalid processed path detected: null or has null position/direction lists");
                return;
            }

            if (path.points.Count < 2 || path.directions.Count < 2 || path.links.Count < 1)
            {
                Debug.LogWarning($"Invalid processed path detected: {path.points.Count} positions, {path.directions.Count} directions, {path.links.Count} links");
                return;
            }

            position = path.points[0];
            direction = path.directions[0];
            link = path.links[0];
            // ids is read at the same index as links, one entry per segment.
            linkID = path.ids[0];

            // At the start time the first point is returned without scanning.
            if (UtilityMath.RoughlyEqual(currentTime, startTime))
                return;

            // The 0.1 s floor keeps a zero duration from dividing by zero; with duration 0, a
            // query 0.05 s after the start gives progress 0.5.
            var duration = Mathf.Max(0.1f, action.duration.f);
            var mod = Mathf.Max(0f, currentTime - startTime) / duration;
            mod = Mathf.Clamp01(mod);

            var anim = DataShortcuts.anim;
            // Dash actions use the dash remap; melee attacker movement uses the standard curve
            // when an equipment part is active and the fallback curve otherwise.
            if (action.hasMovementDash) mod = anim.timeRemapDash.Evaluate(mod);
            else if (action.hasMovementMeleeAttacker) mod = (action.hasActiveEquipmentPart ? anim.timeRemapMeleeStandard : anim.timeRemapMeleeFallback).Evaluate(mod);

            var length = path.length * mod;

            // A near-zero distance keeps the first point.
            if (Math.Abs(length) < 0.0001f)
            {
                return;
            }

            var lengthScanned = 0f;
            // Segment lengths are measured on flattened points, but interpolation uses the full
            // points, so height changes along a segment without adding distance.
            var vecA = path.points[0].Flatten();
            var pointFlatA = path.points[0];
            var forwardA = path.directions[0];

            var vecB = vecA;
            var pointFlatB = pointFlatA;
            var forwardB = forwardA;

            bool isValid = false;
            for (int i = 1; i < path.points.Count; i++)
            {
                vecB = path.points[i].Flatten();
                pointFlatB = path.points[i];
                forwardB = path.directions[i];

                float distanceBetween = Vector3.Distance(vecA, vecB);
                // Example: points at x = 0, 4 and 10, stored length 10 and progress 0.5 target 5;
                // the first segment adds 4, and the second reaches the target with 1 of its 6
                // units covered, giving x = 5 with the link and ID at index 1.
                if (lengthScanned + distanceBetween >= length)
                {
                    var distanceSoFar = length - lengthScanned;
                    var decimalPoint = Mathf.InverseLerp(0f, distanceBetween, distanceSoFar);

                    position = Vector3.Lerp(pointFlatA, pointFlatB, decimalPoint);
                    direction = Vector3.Lerp(forwardA, forwardB, decimalPoint).normalized;

                    link = path.links[i - 1];
                    linkID = path.ids[i - 1];
                    isValid = true;
                    break;
                }
                else
                    lengthScanned += distanceBetween;

                vecA = vecB;
                pointFlatA = pointFlatB;
                forwardA = forwardB;
            }

            // If the flat distances never reach the target, as when the stored length exceeds
            // their sum, the last point and direction are returned.
            if (!isValid)
            {
                position = pointFlatB;
                direction = forwardB;
            }
        }

        /// <summary>
        /// Updates transform data based on time and path input (performs same evaluation as updates for unit paths)
        /// </summary>
        public static void GetPathDataAtTime(PaintedPath path, float currentTime, float startTime, float duration, out Vector3 position, out Vector3 direction)
        {
            position = Vector3.zero;
            direction = Vector3.forward;

            if (path == null || path.points == null || path.directions == null)
            {
                Debug.LogWarning("Invalid processed path detected: null or has null position/direction lists");
                return;
            }

            // Unlike the action version, point and direction counts must match, and links play no
            // part in sampling.
            if (path.points.Count < 2 || path.directions.Count < 2 || path.points.Count != path.directions.Count)
            {
                Debug.LogWarning($"Invalid processed path detected: {path.points.Count} positions, {path.directions.Count} directions, {path.links.Count} links");
                return;
            }

            position = path.points[0];
            direction = path.directions[0];

            if (UtilityMath.RoughlyEqual(currentTime, startTime))
                return;

            // Same time-to-progress rule as the action version, but using the painted path's own
            // remap curve instead of the dash or melee ones.
            duration = Mathf.Max(0.1f, duration);
            var mod = Mathf.Max(0f, currentTime - startTime) / duration;
            mod = Mathf.Clamp01(mod);

            // Presets the end point at full progress; it is returned when the remapped length
            // below is near zero, otherwise the scan overwrites it.
            if (mod >= 0.9999f)
            {
                var lastIndex = path.points.Count;
                position = path.points[lastIndex - 1];
                direction = path.directions[lastIndex - 1];
            }

            if (path.timeRemapCurve != null)
                mod = path.timeRemapCurve.Evaluate(mod);

            var length = path.length * mod;

            if (Math.Abs(length) < 0.0001f)
            {
                return;
            }

            var lengthScanned = 0f;
            var vecA = path.points[0].Flatten();
            var pointFlatA = path.points[0];
            var forwardA = path.directions[0];

            var vecB = vecA;
            var pointFlatB = pointFlatA;
            var forwardB = forwardA;

            bool isValid = false;
            // Same flat-distance scan as the action version, without link output.
            for (int i = 1; i < path.points.Count; i++)
            {
                vecB = path.points[i].Flatten();
                pointFlatB = path.points[i];
                forwardB = path.directions[i];

                float distanceBetween = Vector3.Distance(vecA, vecB);
                if (lengthScanned + distanceBetween >= length)
                {
                    var distanceSoFar = length - lengthScanned;
                    var decimalPoint = Mathf.InverseLerp(0f, distanceBetween, distanceSoFar);

                    position = Vector3.Lerp(pointFlatA, pointFlatB, decimalPoint);
                    direction = Vector3.Lerp(forwardA, forwardB, decimalPoint).normalized;
                    isValid = true;
                    break;
                }
                else
                    lengthScanned += distanceBetween;

                vecA = vecB;
                pointFlatA = pointFlatB;
                forwardA = forwardB;
            }

            if (!isValid)
            {
                position = pointFlatB;
                direction = forwardB;
            }
        }

        /// <summary>
        /// Rebuilds the three lists in place for a straight dash from posStart to posEnd. With an
        /// animation curve, points follow a height profile and directions come from consecutive
        /// points; without one, evenly spaced points share a single flattened direction.
        /// </summary>
        public static void FillDashTrajectory(Vector3 posStart, Vector3 posEnd, List<Vector3> points, List<Vector3> directions, List<AreaNavLink> links)
        {
            points.Clear();
            directions.Clear();
            links.Clear();

            var dirVector = posEnd - posStart;
            var dirLength = Vector3.Distance(posStart, posEnd);
            // Example: a 10-unit dash rounds 3.33 to 3 points; any dash shorter than 4.5 units
            // gets just its start and end points.
            var pointCount = Mathf.Max(2, Mathf.RoundToInt(dirLength / 3f));
            var dir = UtilityVector3.FlattenAndNormalize(dirVector.normalized);
            var dirLengthInPlane = UtilityVector3.Flatten(dirVector).magnitude;
            var dirLengthFinal = dirLength;

            var posZeroY = Mathf.Min(posEnd.y, posStart.y);
            var posDeltaY = posEnd.y - posStart.y;

            var heightDifferenceTarget = Mathf.Abs(posDeltaY);
            // A height difference of at least 1.5 selects the ascent or descent curve; anything
            // smaller uses the flat curve.
            var hasHeightDifference = heightDifferenceTarget >= 1.5f;

            bool isGoingUp = posDeltaY > 0f;
            var anim = DataShortcuts.anim;
            var curve = hasHeightDifference ? isGoingUp ? anim.dashTrajectoryAscent : anim.dashTrajectoryDescent : anim.dashTrajectoryFlat;

            if (curve != null)
            {
                // The first and last samples are pinned to the exact start and end. With two points
                // only posStart and posEnd are added.
                for (int i = 0; i < pointCount; i++)
                {
                    if (i == 0)
                    {
                        points.Add(posStart);
                    }
                    else if (i == pointCount - 1)
                    {
                        points.Add(posEnd);
                    }
                    else
                    {
                        // Interior samples sit at i / pointCount, so with 4 points they fall at
                        // 0.25 and 0.5 before the end is pinned at index 3.
                        var decimalPoint = (float)i / (float)pointCount;
                        // Interior height is the lower endpoint's y plus the curve value times
                        // twice the height difference: start y 0, end y 4 and an ascent value of
                        // 0.75 give y = 0 + 0.75 * 4 * 2 = 6. With no height difference, interior
                        // points sit at the lower y.
                        var extraHeight = curve.Evaluate(decimalPoint) * heightDifferenceTarget * 2f;

                        var posLerped = Vector3.Lerp(posStart, posEnd, decimalPoint);
                        var posFinal = new Vector3(posLerped.x, posZeroY + extraHeight, posLerped.z);

                        points.Add(posFinal);
                    }

                    // One link is added per point.
                    links.Add(reusedNavLink);
                }

                // The directions and the summed length are taken from the final points, one
                // segment per consecutive pair.
                dirLengthFinal = 0f;
                for (int i = 1, iCount = points.Count; i < iCount; i++)
                {
                    var posLast = points[i - 1];
                    var pos = points[i];
                    dirLengthFinal += Vector3.Distance(posLast, pos);

                    var dirFinal = (pos - posLast).normalized;
                    // The first segment's direction is written twice, so there is one direction
                    // per point.
                    if (i == 1)
                        directions.Add(dirFinal);
                    directions.Add(dirFinal);
                }
            }
            else
            {
                // Without a curve this loop runs pointCount + 1 times, giving pointCount + 1
                // points, directions and links from start to end inclusive.
                for (int i = 0; i <= pointCount; i++)
                {
                    var decimalPoint = (float)i / (float)pointCount;
                    points.Add(Vector3.Lerp(posStart, posEnd, decimalPoint));
                    directions.Add(dir);
                    links.Add(reusedNavLink);
                }
            }
        }

        /// <summary>
        /// Scratch buffer for TrimPastMovement, cleared and refilled on each call.
        /// </summary>
        static List<ActionEntity> actionsList = new List<ActionEntity>();

        /// <summary>
        /// Cuts each in-progress primary-track movement action at the current turn time. The part
        /// of its movementPath already travelled is dropped, a point interpolated at the cut is
        /// inserted, and the start time and duration are moved to that cut. Travel is assumed to
        /// run at constant speed over flat distance.
        /// </summary>
        public static void TrimPastMovement(CombatEntity unitCombat)
        {
            if (unitCombat.GetLinkedPersistentEntity() == null)
                return;

            var contextAction = Contexts.sharedInstance.action;
            var actionIDs = contextAction.GetEntitiesWithActionOwner(unitCombat.id.id);

            actionsList.Clear();
            actionsList.AddRange(actionIDs);

            // Get current turn time at which to trim paths

            var contextCombat = Contexts.sharedInstance.combat;
            var turnCurrentRaw = (float)contextCombat.currentTurn.i;
            var turnLength = contextCombat.turnLength.i;
            // The cut time is the turn index times the turn length: turn 2 with length 5 gives 10.
            var turnCurrent = turnLength * turnCurrentRaw;

            // Apply trimming to movement actions only

            for (int i = 0; i < actionsList.Count; i++)
            {
                var action = actionsList[i];
                if (!action.hasStartTime || !action.hasDuration || action.isDisposed || action.isDestroyed)
                    continue;

                var isOnSecondaryTrack = action.isOnSecondaryTrack;
                if (isOnSecondaryTrack)
                    continue;

                var hasMovement = action.hasMovementPath && action.hasMovementPathProcessed;
                if (!hasMovement)
                    continue;

                var actionStartTime = action.startTime.f;
                // Only actions running across the cut are trimmed, meaning they start before it
                // and end after it.
                var actionStartsInFuture = actionStartTime >= turnCurrent;
                if (actionStartsInFuture)
                    continue;

                var actionDuration = action.duration.f;
                var actionEndTime = actionStartTime + actionDuration;
                var actionEndsInPast = actionEndTime <= turnCurrent;
                if (actionEndsInPast)
                    continue;

                // No valid reason to trim past-only or empty actions

                var actionHasInProgress = actionDuration > 0;
                if (actionEndTime <= turnCurrent || !actionHasInProgress)
                    continue;

                // First, calculate the relative time at which some part of the in-progress action extends into the past

                var actionTimeOverlapPast = turnCurrent - actionStartTime;
                if (actionTimeOverlapPast <= 0f)
                    continue;

                var movementPath = action.movementPath;
                var movementPoints = movementPath.points;
                var movementLinks = movementPath.links;

                // Get full path length to work out points that need to be trimmed relative to the time

                var pathLength = 0f;
                for (int j = 1, jCount = movementPoints.Count; j < jCount; j++)
                {
                    var pointBefore = movementPoints[j - 1];
                    var point = movementPoints[j];
                    var pointBeforeFlat = pointBefore.Flatten();
                    var pointFlat = point.Flatten();

                    var segmentLength = Vector3.Distance(pointBeforeFlat, pointFlat);
                    pathLength += segmentLength;
                }
                if (pathLength <= 0f)
                    continue;

                // Collect those points that lie in the future

                var lastSegmentPoint = 0f;
                var trimmingPointFound = false;

                var turnLengthFinal = actionDuration - actionTimeOverlapPast;
                var turnPathTrimmingFactorFinal = turnLengthFinal / actionDuration;
                var pathIndicesPrevious = new List<Vector3>(movementPoints.Count);
                var linkIndicesPrevious = new List<AreaNavLink>(movementLinks.Count);

                for (int j = 1, jCount = movementPoints.Count; j < jCount; j++)
                {
                    var pointBefore = movementPoints[j - 1];
                    var point = movementPoints[j];
                    var pointBeforeFlat = pointBefore.Flatten();
                    var pointFlat = point.Flatten();

                    var segmentLength = Vector3.Distance(pointBeforeFlat, pointFlat);
                    lastSegmentPoint += segmentLength;

                    // Each point's time assumes constant speed: its fraction of the flat length
                    // times the duration, added to the start.
                    var timeOverlapForSegment = lastSegmentPoint / pathLength;
                    var timeAbsoluteForSegment = actionStartTime + timeOverlapForSegment * actionDuration;

                    // Point is in the past
                    if (timeAbsoluteForSegment < turnCurrent)
                        continue;

                    // First point in the future: insert the interpolated trimming point before it
                    if (!trimmingPointFound)
                    {
                        // Continuing the example with segments 2 and 6 long (total 8): the first
                        // point falls at 9, before the cut, so it is dropped; the second falls at
                        // 12, its segment spans 9 to 12, and 2 s of it lie after the cut, so the
                        // inserted point sits 1/3 of the way along.
                        var pathDistanceToTrimmingPoint = timeAbsoluteForSegment - turnCurrent;
                        var segmentStartTimeAbsolute = actionStartTime + (lastSegmentPoint - segmentLength) / pathLength * actionDuration;
                        var segmentEndTimeAbsolute = timeAbsoluteForSegment;
                        var segmentSpanningTimeAbsolute = segmentEndTimeAbsolute - segmentStartTimeAbsolute;
                        var decimalPoint = 1f - pathDistanceToTrimmingPoint / segmentSpanningTimeAbsolute;

                        pointBefore = Vector3.Lerp(pointBefore, point, decimalPoint);
                        pathIndicesPrevious.Add(pointBefore);
                        trimmingPointFound = true;
                    }

                    // Unlike positions, links only need to be added for points that occur in the future/after the trimmed segment
                    pathIndicesPrevious.Add(point);
                    // Link j - 1 belongs to the segment ending at point j, so the link list ends
                    // up one entry shorter than the point list, which gains the inserted point.
                    var link = movementLinks[j - 1];
                    linkIndicesPrevious.Add(link);
                }

                // Only movementPath is replaced; movementPathProcessed is not touched here.
                action.ReplaceMovementPath(pathIndicesPrevious, linkIndicesPrevious);
                action.ReplaceStartTime(turnCurrent);
                // The duration becomes the remaining time, 2 s in the example, counted from the
                // cut.
                action.ReplaceDuration(turnLengthFinal);

                // Mark this as a path that does not match the blueprint; avoids reverting the path on the next serialization cycle
                action.isMovementPathChanged = true;
            }
        }
    }
}
