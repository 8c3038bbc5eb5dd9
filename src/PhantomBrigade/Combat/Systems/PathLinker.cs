/*
 * Rebuilds the smoothed movement path of each action for every unit whose movement actions
 * changed. Execute collects the distinct owning units. ProcessPathForUnit sorts that unit's live
 * movement actions by start time, adds arc points along jump segments, merges near-straight runs
 * of points and re-spaces them (not for dash or melee movement), and relaxes the joined points. It
 * then samples them as one Bezier spline and cuts the spline back into one slice per action, using
 * starting indexes recorded while merging. Each slice is stored on its action with continuity and
 * pause timing, and the visuals are notified.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// The list fields are scratch buffers reused across units and calls, so each is cleared before
    /// it is filled. The lists handed to actions and visuals are newly allocated for every unit.
    /// </summary>
    public class PathLinker : ReactiveSystem<ActionEntity>
    {
        private readonly ActionContext actionContext;
        private readonly CombatContext combat;
        private readonly InputContext input;

        /// <summary>
        /// Distinct owner combat IDs from one Execute call, so a unit with several changed actions
        /// is rebuilt only once.
        /// </summary>
        List<int> unitCombatIDsFiltered = new List<int>();

        /// <summary>
        /// movementActions, collapseMask and pathsOriginal are parallel by index, in start-time
        /// order.
        /// </summary>
        List<ActionEntity> movementActions = new List<ActionEntity>();
        List<bool> collapseMask = new List<bool>();
        List<MovementPath> pathsOriginal = new List<MovementPath>();
        /// <summary>
        /// For each path, the index in pathCombined where that path begins. A later path begins on
        /// the last point of the path before it.
        /// </summary>
        List<int> pathsStartingIndexes = new List<int>();

        /// <summary>
        /// Padded buffers for one path: linksPadded[i] and idsPadded[i] describe the step from
        /// pathPadded[i] to pathPadded[i + 1], so they hold one entry fewer than the points.
        /// </summary>
        List<Vector3> pathPadded = new List<Vector3>();
        List<Area.AreaNavLinkType> linksPadded = new List<Area.AreaNavLinkType>();
        List<int> idsPadded = new List<int>();

        /// <summary>
        /// Padded-point indexes of the current straight run. It starts as [i, i + 1], and each
        /// merged point appends its own index, so a count above 2 means at least one point was
        /// dropped.
        /// </summary>
        List<int> groupIndexes = new List<int>();

        /// <summary>
        /// The merged route for all of the unit's paths, with linksCombined and idsCombined holding
        /// one entry per step between points.
        /// </summary>
        List<Vector3> pathCombined = new List<Vector3>();
        List<Area.AreaNavLinkType> linksCombined = new List<Area.AreaNavLinkType>();
        List<int> idsCombined = new List<int>();

        /// <summary>
        /// Enables logging, debug lines and the PathLinkerDebug snapshot for every unit processed.
        /// </summary>
        public static bool debug = false;

        public PathLinker(Contexts contexts) : base(contexts.action)
        {
            actionContext = contexts.action;
            combat = contexts.combat;
            input = contexts.input;
        }

        protected override ICollector<ActionEntity> GetTrigger(IContext<ActionEntity> context)
        {
            // Fires when the MovementPathChanged flag is added to an action entity.
            return context.CreateCollector
            (
                ActionMatcher.AnyOf(ActionMatcher.MovementPathChanged).Added()
            );
        }

        protected override bool Filter(ActionEntity entity)
        {
            // Actions without an owner or a path are ignored, because ProcessPathForUnit works per
            // owning unit.
            return entity.hasActionOwner && entity.hasMovementPath;
        }

        protected override void Execute(List<ActionEntity> entities)
        {
            var filteredEntityCount = entities.Count;
            
            unitCombatIDsFiltered.Clear();
            for (int i = 0; i < filteredEntityCount; i++)
            {
                var entity = entities[i];
                // Removing the flag lets a later change add it again, which the Added trigger
                // collects again.
                entity.isMovementPathChanged = false; // Reset the flag

                if (entity != null)
                {
                    int combatID = entity.actionOwner.combatID;
                    if (!unitCombatIDsFiltered.Contains(combatID))
                    {
                        unitCombatIDsFiltered.Add(combatID);
                    }
                }
            }

            if (debug)
            {
                Debug.Log($"Detected changes to actions on {unitCombatIDsFiltered.Count} units");
            }

            for (int unitIndex = 0, unitCount = unitCombatIDsFiltered.Count; unitIndex < unitCount; unitIndex++)
            {
                int unitCombatID = unitCombatIDsFiltered[unitIndex];
                ProcessPathForUnit(unitCombatID);
            }
        }

        private void ProcessPathForUnit(int unitCombatID)
        {
            // Units that no longer exist in the combat context are skipped.
            var unitCombatEntity = combat.GetEntityWithId(unitCombatID);
            if (unitCombatEntity == null)
                return;
            
            var unitActions = actionContext.GetEntitiesWithActionOwner(unitCombatID); // Get all actions assigned to the given unit (can find null or disposed entities)
            movementActions.Clear();

            // -- Collect movement actions --
            bool actionsWithLocationChangesPresent = false;
            foreach (var actionEntity in unitActions)
            {
                // Only unfinished, undisposed actions with a path take part, so completed movement
                // is never rebuilt.
                if (actionEntity.CompletedAction || !actionEntity.hasMovementPath || actionEntity.isDisposed)
                    continue;
                
                actionsWithLocationChangesPresent = true;
                movementActions.Add(actionEntity);
            }

            // Stop if there are no path-changing movement actions assigned to the unit
            if (!actionsWithLocationChangesPresent)
                return;

            // Sort by time to make sure first action is first, etc.
            movementActions.Sort((actionA, actionB) => actionA.startTime.f.CompareTo(actionB.startTime.f));
            
            // -- Collect paths and info on whether path needs to be collapsed --
            collapseMask.Clear();
            pathsOriginal.Clear();
            var unitPersistentEntity = unitCombatEntity.GetLinkedPersistentEntity();
            for (int pathIndex = 0, pathCount = movementActions.Count; pathIndex < pathCount; pathIndex++)
            {
                var movementActionEntity = movementActions[pathIndex];
                var movementPoints = movementActionEntity.movementPath.points;
                var movementLinks = movementActionEntity.movementPath.links;

                // By default don't collapse if unit is dashing
                bool needsCollapsing = !movementActionEntity.hasMovementDash && !movementActionEntity.hasMovementMeleeAttacker;
                
                // The collapse flag is false for dash or melee-attacker movement, so those paths
                // keep every padded point.
                pathsOriginal.Add(movementActionEntity.movementPath);
                collapseMask.Add(needsCollapsing);
                
                if (debug)
                    Debug.Log($"Unit ({unitPersistentEntity.nameInternal.s}) move {pathIndex} with start time {movementActionEntity.startTime.f} contains {movementPoints.Count} points and {movementLinks.Count} links");
                
                // Check if paths are continuous
                if (pathIndex > 0)
                {
                    var priorActionEntity = movementActions[pathIndex - 1];
                    var priorMovementEndPoint = priorActionEntity.movementPath.points[priorActionEntity.movementPath.points.Count - 1];
                    var newMovementStartPoint = movementActionEntity.movementPath.points[0];
                    // Squared length of the gap between the previous path's end and this path's
                    // start. A value of 1 or more means a gap of at least one unit.
                    var movementDifferenceSqrMag = (newMovementStartPoint - priorMovementEndPoint).sqrMagnitude;

                    if (movementDifferenceSqrMag >= 1f) // Sufficient distance to trigger a warning?
                    {
                        Debug.LogError($"Path start ({newMovementStartPoint.ToStringDetailed()}) " +
                            $"of action {movementActionEntity.ToLog()} " +
                            $"isn't equal to path end ({priorMovementEndPoint.ToStringDetailed()}) " +
                            $"of preceding action {priorActionEntity.ToLog()}");
                        // The mismatching path has already been added to pathsOriginal, so it is
                        // still processed, but no later path is collected.
                        break;
                    }
                }
            }

            // -- Pad points and links from a specific path and determine paths' starting indexes on the combined path --
            pathsStartingIndexes.Clear();
            pathPadded.Clear();
            linksPadded.Clear();
            idsPadded.Clear();
            groupIndexes.Clear();
            pathCombined.Clear();
            linksCombined.Clear();
            idsCombined.Clear();
            // Running index in pathCombined where the next path starts. It is advanced by each
            // path's accepted and subdivision points minus the shared junction point.
            int accumulatedIndexAddition = 0;
            // The direction and link type of the current run. They are reset whenever a new group
            // starts.
            var fromPrevious = Vector3.up;
            var previousLink = Area.AreaNavLinkType.Horizontal;
            // Numbers original segments across all of the unit's paths, not per path, so ids stay
            // unique in the combined route.
            int linkIndex = 0;
            for (int pathIndex = 0, pathCount = pathsOriginal.Count; pathIndex < pathCount; pathIndex++)
            {
                var path = pathsOriginal[pathIndex];

                // 1. Pad points & links
                // 2. Collapse padded points as necessary (whether actions are dashes or this is just a single continious movement)
                // 3. Add to accumulator list
                // - Ignore first and last points & links (they are at the junctures between paths, there will be no link at first and last points)

                bool collapseNeeded = collapseMask[pathIndex];

                groupIndexes.Clear();
                pathPadded.Clear();
                // The padded path keeps the original first point, and each segment below appends
                // its extra points and then its end point.
                pathPadded.Add(path.points[0]);

                linksPadded.Clear();
                idsPadded.Clear();

                // Fill padded points & link collections
                for (int pointIndex = 0, pointCount = path.points.Count - 1; pointIndex < pointCount; pointIndex++)
                {
                    var pointStart = path.points[pointIndex];
                    var pointEnd = path.points[pointIndex + 1];

                    var link = Area.AreaNavLinkType.Horizontal;
                    // Segments beyond the end of the links list are treated as Horizontal.
                    if (pointIndex < path.links.Count)
                    {
                        link = path.links[pointIndex].type;
                    }

                    // JumpUp climbs first: the midpoint is placed at the end height. Start (0,0,0)
                    // to end (4,2,0) gives middleJump (2,2,0), with points added at 10% and 90% of
                    // each half. All five points carry the segment's link and id.
                    if (link == Area.AreaNavLinkType.JumpUp)
                    {
                        var middle = (pointStart + pointEnd) * 0.5f;
                        var middleJump = new Vector3(middle.x, pointEnd.y, middle.z);
                        pathPadded.Add(Vector3.Lerp(pointStart, middleJump, 0.1f));
                        pathPadded.Add(Vector3.Lerp(pointStart, middleJump, 0.9f));
                        pathPadded.Add(middleJump);
                        pathPadded.Add(Vector3.Lerp(middleJump, pointEnd, 0.1f));
                        pathPadded.Add(Vector3.Lerp(middleJump, pointEnd, 0.9f));
                        linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link);
                        idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex);
                    }
                    else if (link == Area.AreaNavLinkType.JumpDown)
                    {
                        var middle = (pointStart + pointEnd) * 0.5f;
                        // JumpDown moves across first: the midpoint stays at the start height, and
                        // the drop happens in the second half.
                        var middleJump = new Vector3(middle.x, pointStart.y, middle.z);
                        pathPadded.Add(Vector3.Lerp(pointStart, middleJump, 0.1f));
                        pathPadded.Add(Vector3.Lerp(pointStart, middleJump, 0.9f));
                        pathPadded.Add(middleJump);
                        pathPadded.Add(Vector3.Lerp(middleJump, pointEnd, 0.1f));
                        pathPadded.Add(Vector3.Lerp(middleJump, pointEnd, 0.9f));
                        linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link);
                        idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex);
                    }
                    else if (link == Area.AreaNavLinkType.JumpOverClimb)
                    {
                        // JumpOverClimb puts two points at one third and two thirds along the
                        // segment, both raised by 3, and adds points near each end of the three
                        // legs, for eight extra points.
                        var middle1 = Vector3.Lerp(pointStart, pointEnd, 0.333f) + new Vector3(0f, 3f, 0f);
                        var middle2 = Vector3.Lerp(pointStart, pointEnd, 0.666f) + new Vector3(0f, 3f, 0f);
                        pathPadded.Add(Vector3.Lerp(pointStart, middle1, 0.1f));
                        pathPadded.Add(Vector3.Lerp(pointStart, middle1, 0.9f));
                        pathPadded.Add(middle1);
                        pathPadded.Add(Vector3.Lerp(middle1, middle2, 0.1f));
                        pathPadded.Add(Vector3.Lerp(middle1, middle2, 0.9f));
                        pathPadded.Add(middle2);
                        pathPadded.Add(Vector3.Lerp(middle2, pointEnd, 0.1f));
                        pathPadded.Add(Vector3.Lerp(middle2, pointEnd, 0.9f));
                        linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link);
                        linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link);
                        idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex);
                        idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex);
                    }
                    else if (link == Area.AreaNavLinkType.JumpOverDrop)
                    {
                        // Same shape as JumpOverClimb, with a raise of 1.5 instead of 3.
                        var middle1 = Vector3.Lerp(pointStart, pointEnd, 0.333f) + new Vector3(0f, 1.5f, 0f);
                        var middle2 = Vector3.Lerp(pointStart, pointEnd, 0.666f) + new Vector3(0f, 1.5f, 0f);
                        pathPadded.Add(Vector3.Lerp(pointStart, middle1, 0.1f));
                        pathPadded.Add(Vector3.Lerp(pointStart, middle1, 0.9f));
                        pathPadded.Add(middle1);
                        pathPadded.Add(Vector3.Lerp(middle1, middle2, 0.1f));
                        pathPadded.Add(Vector3.Lerp(middle1, middle2, 0.9f));
                        pathPadded.Add(middle2);
                        pathPadded.Add(Vector3.Lerp(middle2, pointEnd, 0.1f));
                        pathPadded.Add(Vector3.Lerp(middle2, pointEnd, 0.9f));
                        linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link);
                        linksPadded.Add(link); linksPadded.Add(link); linksPadded.Add(link);
                        idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex);
                        idsPadded.Add(linkIndex); idsPadded.Add(linkIndex); idsPadded.Add(linkIndex);
                    }
                    
                    // Every segment ends on its original end point, whose step link is the
                    // segment's own link.
                    pathPadded.Add(pointEnd);
                    linksPadded.Add(link);
                    idsPadded.Add(linkIndex);
                    linkIndex++;
                }

                // Cache starting index for this path
                if (pathIndex == 0)
                {
                    pathsStartingIndexes.Add(0);
                }
                else
                {
                    // Recorded before this path's points are merged, so it points at the junction
                    // point that the previous path already added.
                    pathsStartingIndexes.Add(accumulatedIndexAddition);
                }

                // Filter out most of the padded points
                int countAddition = 0;
                // Walks the padded points in order. Merged points are dropped, and when a run
                // ends, the points that re-space it are inserted before the run's end point is
                // accepted.
                for (int pointIndex = 0, pointCount = pathPadded.Count; pointIndex < pointCount; pointIndex++)
                {
                    var point = pathPadded[pointIndex];
                    bool pointHasNext = pointIndex < pointCount - 1;
                    bool currentPointAllowed = true;

                    // Allow the same previous link type if it's junction between subpaths
                    bool previousLinkAllowed = collapseNeeded;
                    // Jump links never join a run, so their arc points all survive.
                    if (collapseNeeded && pointHasNext)
                    {
                        var type = linksPadded[pointIndex];
                        if (type != Area.AreaNavLinkType.Horizontal && type != Area.AreaNavLinkType.Diagonal)
                        {
                            previousLinkAllowed = false;
                        }
                    }

                    // No need to triple link points if there's no path collapse
                    if (collapseNeeded)
                    {
                        if (pointHasNext)
                        {
                            var pointLink = linksPadded[pointIndex];
                            var point2 = pathPadded[pointIndex + 1];
                            var dir = UtilityVector3.GetDirection(point, point2);
                            // The first step of a path opens a run and records its direction and
                            // link type.
                            if (groupIndexes.Count == 0)
                            {
                                groupIndexes.Add(pointIndex);
                                groupIndexes.Add(pointIndex + 1);

                                fromPrevious = dir;
                                previousLink = pointLink;
                            }
                            else
                            {
                                var dot = Vector3.Dot(dir, fromPrevious);
                                // A step continues the run if it is not a jump, points within
                                // about 25 degrees of the run's direction (dot above 0.9) and has
                                // the same link type. Its start point is then dropped.
                                if (previousLinkAllowed && dot > 0.9f && pointLink == previousLink)
                                {
                                    groupIndexes.Add(pointIndex);
                                    currentPointAllowed = false;
                                }
                                else
                                {
                                    if (groupIndexes.Count > 2)
                                    {
                                        // A run that dropped points is re-spaced from its first
                                        // point to the current point. Example: padded points at x
                                        // = 0, 1, 2, 3, 4 and then a turn; points 1 to 3 are
                                        // dropped, and with a segment limit of 2, one point is
                                        // inserted at x = 2 before point 4 is accepted.
                                        CollapseContinuousPointGroup(groupIndexes, pointIndex, pathPadded, pathCombined, linksCombined, idsCombined,
                                            ref countAddition);
                                    }

                                    groupIndexes.Clear();
                                    groupIndexes.Add(pointIndex);
                                    groupIndexes.Add(pointIndex + 1);

                                    fromPrevious = dir;
                                    previousLink = pointLink;
                                }
                            }
                        }
                        else
                        {
                            // On the last point, any open run is closed at that point.
                            if (groupIndexes.Count > 2)
                            {
                                CollapseContinuousPointGroup(groupIndexes, pointIndex, pathPadded, pathCombined, linksCombined, idsCombined, ref countAddition);
                            }
                        }
                    }
                    
                    if (currentPointAllowed)
                    {
                        // Accept the point
                        countAddition++;
                        
                        // The first point of a later path equals the previous path's end point, so
                        // it is not added again. Its outgoing link is still added, which keeps the
                        // links one fewer than the points.
                        if (pathIndex == 0 || pointIndex > 0)
                        {
                            pathCombined.Add(point);
                        }
                        
                        // The last point of a path has no outgoing link, because the next path
                        // supplies the link for the junction.
                        if (pointHasNext)
                        {
                            linksCombined.Add(linksPadded[pointIndex]);
                            idsCombined.Add(idsPadded[pointIndex]);
                        }
                    }
                }

                // Adding "count addition" sets the next path to start at the beginning of the next group of points (one point per path is already included so we remove one instance of that to avoid overlaps)
                accumulatedIndexAddition += countAddition - 1;
                
                // Example: if path 0 keeps 4 points, the counter becomes 3, and path 1 starts at
                // combined index 3, on the shared junction point.
                if (debug)
                    Debug.Log($"Path {pathIndex} finished padding and filtering | Starting index for next path: {accumulatedIndexAddition} | Trimmed from {pathPadded.Count} to {countAddition} points");
            }

            if (debug)
                Debug.Log($"Total combined points {pathCombined.Count}, links {linksCombined.Count}");
            
            // -- Relax points that got subdivided --
            float relaxationFactor = Mathf.Clamp01(DataShortcuts.sim.pathRelaxationFactor);
            // Each interior point moves toward the midpoint of its neighbours by the clamped
            // factor, and the endpoints stay fixed. The update happens in place, so each point
            // uses its already relaxed predecessor. Example: neighbours (0,0,0) and (2,0,0) with a
            // factor of 0.5 move (1,1,0) to (1,0.5,0).
            if (relaxationFactor > 0f)
            {
                for (int pointIndex = 1, pointCount = pathCombined.Count; pointIndex < pointCount - 1; pointIndex++)
                {
                    var pointA = pathCombined[pointIndex - 1];
                    var point = pathCombined[pointIndex];
                    var pointB = pathCombined[pointIndex + 1];

                    var pointBetween = (pointA + pointB) * 0.5f;
    
                    point = Vector3.Lerp(point, pointBetween, relaxationFactor);

                    pathCombined[pointIndex] = point;
                }
                if (debug)
                {
                    // Draws the relaxed route as a staircase, raising each point by its index so
                    // overlapping segments stay visible.
                    for (int pointIndex = 1, pointCount = pathCombined.Count; pointIndex < pointCount - 1; pointIndex++)
                    {
                        Vector3 pointA = pathCombined[pointIndex - 1];
                        Vector3 point = pathCombined[pointIndex];
                        Vector3 pointB = pathCombined[pointIndex + 1];
                        
                        if (pointIndex == 1)
                        {
                            Debug.DrawLine(pointA + Vector3.up * (pointIndex - 1), point + Vector3.up * pointIndex, Color.cyan, 5f);
                        }
                        
                        Debug.DrawLine(point + Vector3.up * pointIndex, pointB + Vector3.up * (pointIndex + 1), Color.cyan, 5f);

                        Debug.DrawLine(point + Vector3.up * pointIndex, point + Vector3.up * pointIndex + Vector3.up * 0.5f, Color.white, 5f);
                    }
                }
            }
            
            // -- Fill spline data & assemble packed point and link lists --
            int splineSubdivisionLevel = Mathf.Clamp(DataShortcuts.sim.pathSubdivisionLevel, 1, 16);
            var splineDataProcessed = new List<Vector3>();
            var splineDataDirections = new List<Vector3>();
            // One spline is built over the whole combined route, and the subdivision level is
            // clamped to the range 1 to 16.
            var splineData = new BezierSplineData(pathCombined);
            splineData.FillUniformSubdividedPointsDirections(splineSubdivisionLevel, splineDataProcessed, splineDataDirections);            
            var splineMovementPathProcessed = new MovementPathProcessed();
            splineMovementPathProcessed.points = splineDataProcessed;
            splineMovementPathProcessed.directions = splineDataDirections;
            List<Area.AreaNavLinkType> links = new List<Area.AreaNavLinkType>(splineDataProcessed.Count - 1);
            List<int> linkIndexes = new List<int>(splineDataProcessed.Count - 1);
            for (int pointIndex = 0, pointCount = splineDataProcessed.Count - 1; pointIndex < pointCount; pointIndex++)
            {
                // Spline point i takes the link and id of combined step floor(i / level). For
                // example, at level 4, spline points 0 to 3 use step 0 and points 4 to 7 use step
                // 1.
                int linkDataIndex = Mathf.FloorToInt((float)pointIndex / splineSubdivisionLevel);
                var link = linksCombined[linkDataIndex];
                int linkID = idsCombined[linkDataIndex];
                links.Add(link);
                linkIndexes.Add(linkID);
            }
            if (debug)
            {
                Debug.Log($"Created a list of {links.Count} links mapped to {splineDataProcessed.Count} spline points | Starting indexes ({pathsStartingIndexes.Count}): {pathsStartingIndexes.ToStringFormatted()}");
            }
            
            // -- Set decorated movement paths on individual actions and setup related visuals --
            float turnLength = combat.turnLength.i;
            int currentTurn = combat.currentTurn.i;
            float predictionTimeExplicit = turnLength * (currentTurn + 1);
            List<MovementPathProcessed> pathsDebug = null;
            if (debug)
                pathsDebug = new List<MovementPathProcessed>();
            for (int pathIndex = 0, pathCount = pathsStartingIndexes.Count; pathIndex < pathCount; pathIndex++)
            {
                // Starting indexes are in combined points and are scaled by the subdivision level.
                // With level 4 and starts [0, 3], path 0 covers spline points 0 to 12, and path 1
                // starts at 12.
                int pathStartingIndex = pathsStartingIndexes[pathIndex] * splineSubdivisionLevel;
                // The "+ 1" makes each path include the junction point where the next path starts.
                // The last path runs to the end of the spline.
                int pathIndexLimit = pathIndex == (pathsStartingIndexes.Count - 1) ? splineDataProcessed.Count : pathsStartingIndexes[pathIndex + 1] * splineSubdivisionLevel + 1;
                if (debug)
                    Debug.Log($"Beginning packing path {pathIndex} out of {pathCount} | Starting index: {pathStartingIndex} | Index limit: {pathIndexLimit}");
                int pathPointCount = pathIndexLimit - pathStartingIndex;

                List<Vector3> movementPoints = new List<Vector3>(pathPointCount);
                List<Vector3> movementDirections = new List<Vector3>(pathPointCount);
                List<Area.AreaNavLinkType> movementLinks = new List<Area.AreaNavLinkType>(pathPointCount - 1);
                List<int> movementLinkIndexes = new List<int>(pathPointCount - 1);
                bool hasCombinedPath = false;
                for (int pointIndex = pathStartingIndex; pointIndex < pathIndexLimit; pointIndex++)
                {
                    // Indexes outside the spline are logged and skipped, so a slice can come out
                    // shorter than its range.
                    if (!UtilityMath.IsValidIndex(pointIndex, splineDataProcessed))
                    {
                        Debug.LogError($"Failed to use index {pointIndex} to access path spline points on unit {unitCombatID}\n" +
                            $"Path: {pathIndex} | Starting index: {pathStartingIndex} | Limit: {pathIndexLimit}");
                        continue;
                    }
                    movementPoints.Add(splineDataProcessed[pointIndex]);
                    movementDirections.Add(splineDataDirections[pointIndex]);
                    if (pathIndex > 0 && !hasCombinedPath)
                    {
                        hasCombinedPath = true;
                    }

                    // The final point of the slice gets no link, so each slice has one fewer link
                    // than points.
                    if (pointIndex >= pathIndexLimit - 1)
                    {
                        continue;
                    }
                    if (!UtilityMath.IsValidIndex(pointIndex, links))
                    {
                        Debug.LogWarning($"Failed to use index {pointIndex} to get link from spline collection sized at {links.Count} | Limit: {pathIndexLimit} = {pathIndex == (pathsStartingIndexes.Count - 1)} ? {splineDataProcessed.Count} : {pathsStartingIndexes[pathIndex + 1] * splineSubdivisionLevel + 1}");
                        continue;
                    }
                    
                    movementLinks.Add(links[pointIndex]);
                    movementLinkIndexes.Add(linkIndexes[pointIndex]);
                }

                // Assign path to an action
                float movementPathLength = 0f;
                // The path length is the sum of the straight distances between the sampled spline
                // points.
                for (int pointIndex = 1, pointCount = movementPoints.Count; pointIndex < pointCount; pointIndex++)
                {
                    var distance = Vector3.Distance(movementPoints[pointIndex - 1], movementPoints[pointIndex - 0]);
                    movementPathLength += distance;
                }

                // Slices and actions share an index because both follow the start-time order.
                var movementActionEntity = movementActions[pathIndex];

                int movementActionEntityID = movementActionEntity.id.id;

                // Collect timing info
                float pathForSimPause = 0f;
                bool pathContinuityStart = pathIndex == 0;
                if (pathIndex > 0)
                {
                    var movementActionEntityOther = movementActions[pathIndex - 1];
                    float movementActionEndTime = movementActionEntityOther.startTime.f + movementActionEntityOther.duration.f;
                    float movementActionStartTime = movementActionEntity.startTime.f;
                    // A gap or overlap of more than 1 between the previous action's end time and
                    // this action's start breaks continuity. Example: the previous action ends at
                    // 6 and this one starts at 8, so the start is discontinuous and the pause is
                    // 2.
                    pathContinuityStart = Mathf.Abs(movementActionEndTime - movementActionStartTime) > 1f;

                    if (pathContinuityStart)
                    {
                        pathForSimPause = movementActionStartTime - movementActionEndTime;
                    }
                }

                bool pathContinuityEnd = pathIndex == (pathsStartingIndexes.Count - 1);
                if (pathIndex < pathsStartingIndexes.Count - 1)
                {
                    var movementActionEntityOther = movementActions[pathIndex + 1];
                    float movementActionEndTime = movementActionEntity.startTime.f + movementActionEntity.duration.f;
                    float movementActionStartTime = movementActionEntityOther.startTime.f;
                    // The same test against the next action decides whether this path ends
                    // separately.
                    pathContinuityEnd = Mathf.Abs(movementActionEndTime - movementActionStartTime) > 1f;
                }
                
                bool haveStart = pathIndex == 0 || pathContinuityStart;
                bool haveEnd = pathIndex == (pathsStartingIndexes.Count - 1) || pathContinuityEnd;
                // An action is persistent if it starts at or after the end of the current turn.
                // Example: a turn length of 5 on turn 2 gives a threshold of 15.
                bool isPersistent = movementActionEntity.startTime.f >= predictionTimeExplicit;

                // Stores the processed slice together with its flags, length and pause on the
                // action.
                movementActionEntity.ReplaceMovementPathProcessed(movementPoints, movementDirections, movementLinks, movementLinkIndexes, haveStart, haveEnd, movementPathLength, pathForSimPause);

                // Fill in stuff related to paths in prediction UI
                var pathPoints = movementActionEntity.movementPathProcessed.points;
                bool unitFriendly = CombatUIUtility.IsUnitFriendly(unitCombatEntity);
                bool unitSelected = CombatUIUtility.IsUnitSelected(unitCombatEntity);
                
                if (debug)
                    pathsDebug.Add(movementActionEntity.movementPathProcessed);

                // Set up vector line with sim pause visualization
                var side = unitPersistentEntity.faction.s;
                // Extrapolated movement, and units with a prediction time horizon, do not update
                // the planned-path line or the end marker.
                if (!movementActionEntity.isMovementExtrapolated && !unitCombatEntity.hasPredictionTimeHorizon)
                {
                    CIHelperVectorLines.OnPlannedPathChange(unitCombatID, movementActionEntityID, pathPoints, haveStart, haveEnd, movementPathLength, pathForSimPause, isPersistent, unitFriendly, unitSelected);
                    CIHelperWorldMarkers.OnPlannedPathChange(unitCombatID, movementActionEntityID, side, pathPoints[pathPoints.Count - 1]);
                }
            }

            if (debug)
                PathLinkerDebug.UpdatePaths(unitCombatID, pathsOriginal, pathCombined, linksCombined, idsCombined, pathsStartingIndexes, splineMovementPathProcessed, pathsDebug);
        }

        /// <summary>
        /// Adds evenly spaced points between the first point of a run and the point given,
        /// appending them to the combined lists. The ref counter is the caller's count of points
        /// added for the current path. It also appends the end index to the caller's groupIndexes.
        /// </summary>
        private void CollapseContinuousPointGroup(List<int> groupIndexes, int paddedPathPointIndex, List<Vector3> pathPadded, List<Vector3> pathCombined, List<Area.AreaNavLinkType> linksCombined, List<int> idsCombined, ref int accumulatedIndexAddition)
        {
            groupIndexes.Add(paddedPathPointIndex);

            var pointStart = pathPadded[groupIndexes[0]];
            var pointEnd = pathPadded[groupIndexes[groupIndexes.Count - 1]];
            // The run's start point was accepted earlier, so the last combined link and id belong
            // to it, and the new points reuse them. With no links yet, Horizontal and -1 are used.
            var linkType = linksCombined.Count == 0 ? Area.AreaNavLinkType.Horizontal : linksCombined[linksCombined.Count - 1];
            var linkID = idsCombined.Count == 0 ? -1 : idsCombined[linksCombined.Count - 1];

            float distance = Vector3.Distance(pointStart, pointEnd);
            float distanceLimit = DataShortcuts.sim.pathSegmentLengthLimit;
            // The run is split into round(distance / limit) pieces, with at least one. Example: a
            // distance of 10 and a limit of 3 give 3 pieces.
            int count = Mathf.Max(1, Mathf.RoundToInt(distance / distanceLimit));

            if (debug)
            {
                Debug.DrawLine(pointStart + Vector3.up, pointStart + Vector3.down * 7f, Color.white, 5f);
                Debug.DrawLine(pointEnd + Vector3.up, pointEnd + Vector3.up * 9f, Color.yellow, 5f);
            }
            
            // With one piece, the run stays a single straight step and nothing is inserted.
            if (count == 1)
            {
                if (debug)
                    Debug.Log($"No need to subdivide segment with length {distance:F2} (recommended interval is {distanceLimit:F2})");
                return;
            }

            if (debug)
                Debug.Log($"Segment with length {distance:F2} should be subdivided into {count} regions each with length of {distance / count:F2} (recommended interval is {distanceLimit:F2})");
            // Inserts count - 1 interior points at sub / count along the run, so 3 pieces give
            // points at 1/3 and 2/3.
            for (int sub = 1, subCount = count; sub < subCount; sub++)
            {
                var interpolant = sub / (float)subCount;
                var pointSub = Vector3.Lerp(pointStart, pointEnd, interpolant);
                
                pathCombined.Add(pointSub);
                linksCombined.Add(linkType);
                idsCombined.Add(linkID);
                // Each inserted point shifts where the next path starts in pathCombined.
                accumulatedIndexAddition += 1; // Combining with other path requires that index is offset by the number of points added for subdivision

                if (debug)
                {
                    Debug.Log($"Subdivision {sub} | Interpolant: {interpolant}");
                    Debug.DrawLine(pointSub + Vector3.up, pointSub + Vector3.up * 9f, Color.magenta, 5f);
                }
            }
        }
    }
}
