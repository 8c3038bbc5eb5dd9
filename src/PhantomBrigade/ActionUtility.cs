/*
 * Static helpers for a unit's combat action timeline. They create movement path actions and cut
 * them at a given time, query a unit's actions by time and track, and compute heat, optimal range
 * and scatter values. They also resolve melee impacts, concussion, crashes and emergency venting.
 * All shared state lives in the global action and combat contexts, where actions are found by
 * owner unit ID and flagged as disposed, completed or destroyed. A movement action stores its full
 * painted path; TrimPositionalActionsFromTime shortens it through ProcessAndTrimPath, and
 * RepairPlannedMovement rebuilds the earliest path from the unit's current position. Scratch lists
 * are static, so GetActionsAtTime's default result is overwritten by the next such call.
 */
using Area;
using Pathfinding;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade
{
    public static class ActionUtility
    {
        #region Actions General
        /// <summary>
        /// Walks the polyline adding up segment lengths and copies points and their links until the
        /// running length passes desiredLength, then ends on a point interpolated inside the
        /// crossing segment. Link i-1 belongs to the segment from point i-1 to point i, so
        /// inputLinks needs at least Count-1 entries and inputPoints at least one. If desiredLength
        /// reaches the full length, the whole path is copied. Example: points
        /// (0,0,0),(3,0,0),(3,0,4) with desiredLength 5 keep the first segment (3) and cut the
        /// second at 2 of 4, giving (3,0,2).
        /// </summary>
        public static void TrimPath(List<Vector3> inputPoints, List<AreaNavLink> inputLinks, float desiredLength, out List<Vector3> outputPoints, out List<AreaNavLink> outputLinks, bool log = true)
        {
            // Output lists are new instances sized to the input, since trimming can only shorten
            // the path.
            outputPoints = new List<Vector3>(inputPoints.Count);
            outputLinks = new List<AreaNavLink>(inputLinks.Count);
            float outputLength = 0f;
            float lengthEndPreviousSegment = 0f;
            float trimmedLength = 0f;

            // The first point is always kept; trimming removes only from the tail of the path.
            outputPoints.Add(inputPoints[0]);

            for (int i = 1, e = inputPoints.Count; i < e; i++)
            {
                Vector3 p1 = inputPoints[i - 1];
                Vector3 p2 = inputPoints[i];
                float stepLength = Vector3.Distance(p1, p2);
                AreaNavLink stepLink = inputLinks[i - 1];

                // Remembers the distance at this segment's start, which the partial-segment branch
                // needs to find where the cut lands inside it.
                lengthEndPreviousSegment = outputLength;
                outputLength += stepLength;

                // The <= keeps a segment that ends exactly at desiredLength whole, with no
                // interpolated duplicate point.
                if (outputLength <= desiredLength)
                {
                    outputPoints.Add(p2);
                    outputLinks.Add(stepLink);
                    trimmedLength += stepLength;

                    if (log)
                        Debug.Log($"P{i - 1}->{i} | " +
                            $"Skipping this and subsequent segments with length to step end being less than expected length at end: {desiredLength}\n" +
                            $"Lengths to step start/end {lengthEndPreviousSegment}/{outputLength} | Step length: {stepLength}");
                }
                else
                {
                    // Cut the segment at the desired length
                    float remainder = desiredLength - lengthEndPreviousSegment;


                    // The previous segment ended within desiredLength, so remainder lies in [0,
                    // stepLength) and interpolant in [0, 1); a negative desiredLength gives a
                    // negative interpolant on the first step, which Vector3.Lerp clamps to p1.
                    float interpolant = remainder / stepLength;
                    Vector3 p2Remaining = Vector3.Lerp(p1, p2, interpolant);
                    outputPoints.Add(p2Remaining);
                    outputLinks.Add(stepLink);
                    trimmedLength += stepLength * interpolant;

                    if (log)
                    {
                        Debug.LogWarning($"P{i - 1}->{i} | Final (partial) segment | Remainder: {remainder} | Interpolant: {interpolant}\n" +
                            $"Lengths to step start/end {lengthEndPreviousSegment}/{outputLength} | Step length: {stepLength} | Expected length at end: {desiredLength}");
                    }

                    // Stops after the partial segment, so later points and links are dropped
                    // together and the output keeps one link per output segment.
                    break;
                }

                // Runs inside the loop, so with logging on it prints once for every segment kept
                // whole.
                if (log)
                    Debug.Log($"Final trimmed path length from {PathUtility.GetPathLength(inputPoints)} to {trimmedLength}");
            }
        }

        /// <summary>
        /// Extracts the slice of a painted path that lies between distance lengthOfLastPath and
        /// lengthOfLastPath plus the share of the painted length that actionDurationClamped covers
        /// of inputPathDuration. This assumes a constant speed along the path. It returns the
        /// slice's points, one link per output segment, and the measured outputLength. Example:
        /// painted length 20, duration 4, clamped 2 and lastPath 0 end the slice at distance 10.
        /// Segments of 6 and 6 then keep the first whole and cut the second at 4 of 6, for an
        /// outputLength of 10.
        /// </summary>
        private static void ProcessAndTrimPath(List<Vector3> inputPoints, List<AreaNavLink> inputLinks, float inputPathLength, float inputPathDuration, 
            float actionDurationClamped, float lengthOfLastPath, int debugIndex, out List<Vector3> outputPoints, out List<AreaNavLink> outputLinks, out float outputLength)
        {
            outputPoints = new List<Vector3>(inputPoints.Count);
            outputLinks = new List<AreaNavLink>(inputLinks.Count);
            outputLength = 0f;

            // pathLengthTrimmed only feeds the log; pathLengthAccumulated is the absolute distance
            // along the path where the slice must end.
            float pathLengthTrimmed = inputPathLength * actionDurationClamped / inputPathDuration;
            float pathLengthAccumulated = inputPathLength * actionDurationClamped / inputPathDuration + lengthOfLastPath;
            bool log = false;

            if (log)
            {
                Debug.Log($"Processing path {debugIndex} with calculated length of {pathLengthTrimmed} ({pathLengthAccumulated} accumulated at end) based on painted " +
                    $"length {inputPathLength} and clamped duration {actionDurationClamped} based on full duration {inputPathDuration}");
            }

            float lengthEndPreviousSegment = 0f;
            float lengthStartCurrentSegment;

            bool loggedFirstValidSegment = false;
            bool loggedLastValidSegment = false;

            for (int i = 1, e = inputPoints.Count; i < e; i++)
            {
                Vector3 p1 = inputPoints[i - 1];
                Vector3 p2 = inputPoints[i];
                float stepLength = Vector3.Distance(p1, p2);
                AreaNavLink stepLink = inputLinks[i - 1];

                // Running distances: lengthStartCurrentSegment is where this segment begins and
                // lengthEndPreviousSegment, after the add, is where it ends.
                lengthStartCurrentSegment = lengthEndPreviousSegment;
                lengthEndPreviousSegment += stepLength;

                // Read by their expressions: the first flag means the segment ends before the
                // slice start, the second that it starts exactly at the slice start, and the third
                // that it starts before the slice start. Because the first is tested first, the
                // third branch only sees segments that end at or after the slice start.
                bool newLengthExceedsTargetLength = lengthEndPreviousSegment < lengthOfLastPath;
                bool lastLengthBelowTargetLength = lengthStartCurrentSegment == lengthOfLastPath;
                bool lastLengthExceedsTargetLength = lengthStartCurrentSegment < lengthOfLastPath;

                // Skip parts before previous path
                if (newLengthExceedsTargetLength)
                {
                    if (log && !loggedFirstValidSegment)
                    {
                        loggedFirstValidSegment = true;
                        Debug.Log($"P{i - 1}->{i} | Skipping segments starting from this one lying too early on the path\n" +
                            $"Lengths to step start/end {lengthStartCurrentSegment}/{lengthEndPreviousSegment} | Step length: {stepLength}");
                    }

                    continue;
                }
                // Segment starting exactly at previous path length
                else if (lastLengthBelowTargetLength)
                {
                    // The segment's start becomes the slice's first point; with lengthOfLastPath
                    // 0, as TrimPositionalActionsFromTime passes, this is the path's first point.
                    outputPoints.Add(p1);
                    // If the slice also ends inside this same segment, it is cut there and the
                    // scan stops. Example: a 6-long segment from distance 0 with the slice ending
                    // at 2 gives interpolant 1/3.
                    if (lengthEndPreviousSegment > pathLengthAccumulated)
                    {
                        Vector3 p2Remaining = Vector3.Lerp(p1, p2, (pathLengthAccumulated - lengthStartCurrentSegment) / stepLength);
                        outputPoints.Add(p2Remaining);
                        outputLinks.Add(stepLink);
                        outputLength += Vector3.Distance(p1, p2Remaining);
                        break;
                    }
                    outputPoints.Add(p2);
                    outputLinks.Add(stepLink);
                    outputLength += stepLength;

                    if (log)
                        Debug.LogWarning($"P{i - 1}->{i} | Very first segment or precise hit to last path length ({lengthOfLastPath})\n" +
                            $"Lengths to step start/end {lengthStartCurrentSegment}/{lengthEndPreviousSegment} | Step length: {stepLength}");
                }
                else if (lastLengthExceedsTargetLength)
                {
                    // Start the segment where the previous path ended
                    float remainder = lengthEndPreviousSegment - lengthOfLastPath;
                    // Finds where the slice start falls inside the segment. Example: segment from
                    // 0 to 6 with lastPath 3 gives remainder 3 and interpolant 0.5, so the slice
                    // starts at the segment's midpoint.
                    float interpolant = 1.0f - remainder / stepLength;
                    Vector3 p1Remaining = Vector3.Lerp(p1, p2, interpolant);
                    // Both the cut start and p2 are added with a single link, so the slice still
                    // has one link per segment.
                    outputPoints.Add(p1Remaining);
                    outputPoints.Add(p2);
                    outputLinks.Add(stepLink);
                    outputLength += Vector3.Distance(p1Remaining, p2);

                    if (log)
                    {
                        Debug.LogWarning($"P{i - 1}->{i} | First (partial) segment | Remainder: {remainder} | Interpolant: {interpolant}\n" +
                            $"Lengths to step start/end {lengthStartCurrentSegment}/{lengthEndPreviousSegment} | Step length: {stepLength} | Last path length: {lengthOfLastPath}");
                    }
                }
                // Keep parts up to end path length
                else if (lengthEndPreviousSegment <= pathLengthAccumulated)
                {
                    // Segments ending at or before the slice end are copied whole and the scan
                    // goes on to the next one.
                    outputPoints.Add(p2);
                    outputLinks.Add(stepLink);
                    outputLength += stepLength;

                    if (log && !loggedLastValidSegment)
                    {
                        loggedLastValidSegment = true;
                        Debug.Log($"P{i - 1}->{i} | Skipping this and subsequent segments with length to step end being less than expected length at end: {pathLengthAccumulated}\n" +
                            $"Lengths to step start/end {lengthStartCurrentSegment}/{lengthEndPreviousSegment} | Step length: {stepLength}");
                    }

                    continue;
                }
                else
                {
                    // Cut the segment at the expected length at end
                    float remainder = pathLengthAccumulated - lengthStartCurrentSegment;
                    // The final cut is measured from this segment's start. Example: a segment
                    // starting at 6 with step 6 and slice end 10 gives interpolant 4/6 and adds 4
                    // to outputLength.
                    float interpolant = remainder / stepLength;
                    Vector3 p2Remaining = Vector3.Lerp(p1, p2, interpolant);
                    outputPoints.Add(p2Remaining);
                    outputLinks.Add(stepLink);
                    outputLength += Vector3.Distance(p1, p2Remaining);

                    if (log)
                    {
                        Debug.LogWarning($"P{i - 1}->{i} | Final (partial) segment | Remainder: {remainder} | Interpolant: {interpolant}\n" +
                            $"Lengths to step start/end {lengthStartCurrentSegment}/{lengthEndPreviousSegment} | Step length: {stepLength} | Expected length at end: {pathLengthAccumulated}");
                    }

                    // Nothing after the cut belongs to the slice, so the loop ends here.
                    break;
                }
            }
        }

        /// <summary>
        /// Validates the painted path and computes the travel time from its length and the unit's
        /// speed. It checks the start time against the current turn, then instantiates the action
        /// through DataHelperAction and stores the untrimmed path with the full duration. Each
        /// rejection logs and returns null. Example: a path 12 long at speed 4 with speed scalar
        /// 1.5 gives a base duration of 2.
        /// </summary>
        public static ActionEntity CreatePathAction(CombatEntity combatEntity, string pathActionKey, List<Vector3> points, List<AreaNavLink> links, bool aiAction = false, float startTimeOverride = -1f, bool validateTime = true)
        {
            // A path needs two points and one link; a point count under 2 is rejected before the
            // link count is checked.
            if (points == null || points.Count < 2)
            {
                Debug.LogError($"Failed to create a path action for unit {combatEntity.ToLog()}, " +
                    $"received too few points: {points.ToStringFormatted()}");
                return null;
            }

            if (links == null || links.Count < 1)
            {
                Debug.LogError($"Failed to create a path action for unit {combatEntity.ToLog()}, " +
                    $"received too few links: {links.ToStringFormatted()}");
                return null;
            }

            bool log = DataShortcuts.sim.logCombatActions;

            // Units without a linked persistent entity get no action, and nothing is logged for
            // them.
            PersistentEntity unitPersistent = combatEntity.GetLinkedPersistentEntity();
            if (unitPersistent == null)
                return null;

            DataContainerAction actionData = DataMultiLinker<DataContainerAction>.GetEntry(pathActionKey);
            float pathLength = PathUtility.GetPathLength(points);

            if (actionData == null)
            {
                Debug.LogError($"No valid action data found for Action Data Key {pathActionKey}");
                return null;
            }
            
            // Paths under 1.5 units are rejected; TrimPositionalActionsFromTime applies the same
            // minimum to trimmed paths.
            if (pathLength < 1.5f)
            {
                Debug.Log($"Path received for unit {unitPersistent.nameInternal.s} was too short to be considered valid");
                return null;
            }

            float movementSpeed = combatEntity.movementSpeedCurrent.f;
            // The scalar defaults to 1 when the action data has no movement block.
            float movementSpeedScalar = actionData.dataMovement?.movementSpeedScalar ?? 1f;
            float baseDuration = pathLength / (movementSpeed * movementSpeedScalar);

            CombatContext combatContext = Contexts.sharedInstance.combat;
            float turnLength = combatContext.turnLength.i;
            int currentTurn = combatContext.currentTurn.i;

            // A negative override appends the action after the unit's last primary-track action;
            // RepairPlannedMovement passes the replaced action's start time instead.
            float startTime = startTimeOverride < 0f ? GetLastActionTime(combatEntity, true) : startTimeOverride;
            float duration = baseDuration;
            float endTime = startTime + duration;
            // turnEndTime is the end of the current turn; with turn length 5 and turn 2 it is 15,
            // and maxStartTime is 10 plus the configured placement allowance.
            float turnEndTime = turnLength * (currentTurn + 1);
            float maxStartTime = currentTurn * turnLength + DataShortcuts.sim.maxActionTimePlacement;

            // validateTime only gates the start time; the minimum-duration check below runs either
            // way.
            if (validateTime)
            {
                if (startTime > maxStartTime)
                {
                    Debug.LogWarning($"Blocked attempted creation of an action with start time of {startTime}, which goes past current turn bounds");
                    return null;
                }
            }

            // durationValidated is the part of the move that fits before turn end. It is used only
            // for the 0.25 minimum: a start of 14.9 with turn end 15 gives 0.1 and is rejected.
            // The stored duration stays baseDuration.
            float durationValidated = Mathf.Min(duration, turnEndTime - startTime);
            if (durationValidated < 0.25f)
            {
                Debug.LogWarning($"Blocked attempted creation of an action with duration of {durationValidated}, which is lower than allowed minimum");
                return null;
            }

            // Create action, set base values
            ActionEntity actionEntity = DataHelperAction.InstantiateAction(combatEntity, pathActionKey, startTime, out bool actionAvailable, true);
            // When the action isn't available, the freshly instantiated entity is flagged
            // destroyed so the unit is left without a stray action.
            if (!actionAvailable)
            {
                actionEntity.isDestroyed = true;
                return null;
            }

            if (log)
            {
                Debug.Log($"Creating path action unit {unitPersistent.ToLog()} " +
                    $"| Start time: {startTime} " +
                    $"| Movement speed: {combatEntity.movementSpeedCurrent.f} " +
                    $"| Override: {(unitPersistent.hasMovementSpeedOverride ? unitPersistent.movementSpeedOverride.f.ToString() : "None")} " +
                    $"| Origin: {points[0]}");
            }

            actionEntity.AIAction = aiAction;
            // The stored duration is the full travel time for the untrimmed path, even when the
            // move runs past turn end.
            actionEntity.ReplaceDuration(baseDuration);

            actionEntity.ReplaceMovementPath(points, links); // This is the clean path that isn't constrained in length by action duration

            // The path is flagged as changed, as TrimPositionalActionsFromTime does after it
            // replaces a path.
            actionEntity.isMovementPathChanged = true;

            if (log)
            {
                Debug.Log($"Unit {unitPersistent.ToLog()} / {combatEntity.ToLog()} | " +
                    $"Creating movement action {pathActionKey} with start time of {startTime}, duration of {baseDuration} and end time of {endTime}\n" +
                    $"Using untrimmed set of painted points/links ({points.Count}/{links.Count})");
            }

            return actionEntity;
        }

        /// <summary>
        /// Cuts a unit's movement actions at the absolute time startTime. Actions ending before it
        /// are left alone, and actions starting at or after it are disposed. An action spanning it
        /// keeps only the part of its path travelled before the cut, and its duration then ends at
        /// startTime. Example: an action from 2 lasting 4 with a 20-unit path, cut at 3, gets split
        /// 1, a path trimmed to its first 5 units, and duration 1.
        /// </summary>
        public static void TrimPositionalActionsFromTime(CombatEntity combatEntity, float startTime)
        {
            ActionContext actionContext = Contexts.sharedInstance.action;
            int unitID = combatEntity.id.id;

            foreach (ActionEntity actionEntity in actionContext.GetEntitiesWithActionOwner(unitID))
            {
                // Only actions with timing and movement data are considered.
                if (!actionEntity.hasStartTime || !actionEntity.hasDuration || !actionEntity.hasDataLinkActionMovement)
                    continue;

                float actionEndTime = actionEntity.startTime.f + actionEntity.duration.f;
                // The < test means an action ending exactly at startTime is still processed; its
                // split equals its duration, so its path keeps full length.
                if (actionEndTime < startTime)
                    continue;

                float actionSplitTime = startTime - actionEntity.startTime.f;
                // A split of zero or less means the action starts at or after the cut, so nothing
                // of it remains.
                if (actionSplitTime <= 0f)
                {
                    actionEntity.isDisposed = true;
                    continue;
                }

                if (actionEntity.hasMovementPath)
                {
                    var pathPointsPainted = actionEntity.movementPath.points;
                    var pathLinksPainted = actionEntity.movementPath.links;
                    float lengthOriginal = PathUtility.GetPathLength(pathPointsPainted);

                    // The slice starts at distance 0 and covers actionSplitTime out of the full
                    // duration, which gives a time-proportional share of the painted length.
                    ProcessAndTrimPath(pathPointsPainted, pathLinksPainted,
                        lengthOriginal, actionEntity.duration.f, actionSplitTime, 0f, 0,
                        out var pathPointsProccesed, out var pathLinksProcessed, out float pathLength);

                    // A trimmed path shorter than 1.5 disposes the whole action, matching the
                    // minimum in CreatePathAction.
                    if (pathLength < 1.5f)
                    {
                        actionEntity.isDisposed = true;
                        continue;
                    }

                    actionEntity.ReplaceMovementPath(pathPointsProccesed, pathLinksProcessed);
                    actionEntity.isMovementPathChanged = true;
                }

                // The duration is shortened even for movement actions without a path.
                actionEntity.ReplaceDuration(actionSplitTime);
            }
        }
        #endregion
        #region Actions by type
        /// <summary>
        /// Scratch list for RepairPlannedMovement, cleared at the start of every call.
        /// </summary>
        private static List<ActionEntity> actionsSortedByStartTime = new List<ActionEntity>();

        /// <summary>
        /// Re-anchors a unit's planned movement to its current position, typically after
        /// CrashEntity schedules it. Path actions are sorted by start time, and only the earliest
        /// is repaired while every later one is disposed. Dash and melee paths are remapped in
        /// place. Any other path is disposed and rebuilt asynchronously through the pathfinding
        /// seeker, using CreatePathAction with the old key, AI flag and start time.
        /// </summary>
        public static void RepairPlannedMovement(CombatEntity unitCombat)
        {
            if (unitCombat == null || unitCombat.isDestroyed)
                return;

            // The schedule flag set by CrashEntity is cleared before anything else, even if the
            // unit has nothing to repair.
            unitCombat.isMovementRepairScheduled = false;

            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
            var unitActions = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombat.id.id);
            actionsSortedByStartTime.Clear();

            foreach (var action in unitActions)
            {
                // Only paths with at least two points are taken, so reading the first and last
                // points below is valid.
                if (action.hasMovementPath && action.movementPath.points.Count >= 2)
                    actionsSortedByStartTime.Add(action);
            }

            // Ascending start time puts the earliest planned path at index 0.
            actionsSortedByStartTime.Sort((x, y) => x.startTime.f.CompareTo(y.startTime.f));
            Vector3 origin = unitCombat.position.v;
            bool repaired = false;

            for (int i = 0; i < actionsSortedByStartTime.Count; i++)
            {
                var action = actionsSortedByStartTime[i];
                string actionLog = $"Path action {i} ({action.ToLog()}) at {action.startTime.f}";

                // repaired is set on the first action before its availability check, so every
                // later action is disposed even when the first one is then dropped.
                if (repaired)
                {
                    Debug.Log($"Repairing path for unit {unitPersistent.ToLog()} | {actionLog}: follows another action, disposed");
                    action.isDisposed = true;
                    continue;
                }
                else
                    repaired = true;

                var pathPoints = action.movementPath.points;
                int pathCount = pathPoints.Count;
                var pathStart = pathPoints[0];
                var pathEnd = pathPoints[pathCount - 1];

                string actionName = action.dataKeyAction.s;
                if (!DataHelperAction.IsAvailable(actionName, unitPersistent))
                {
                    Debug.Log($"Repairing path for unit {unitPersistent.ToLog()} | {actionLog}: no longer available, disposed");
                    action.isDisposed = true;
                    continue;
                }

                if (action.hasMovementDash || action.hasMovementMeleeAttacker)
                {
                    // Progress uses straight-line distance from pathStart over the straight
                    // start-to-end distance, not length along the path.
                    float totalDistance = Vector3.Distance(pathStart, pathEnd);

                    for (int j = 0; j < pathCount; j++)
                    {
                        var point = pathPoints[j];
                        var distance = Vector3.Distance(pathStart, point);
                        var progress = distance / totalDistance;

                        // Each point moves to the same fraction of the line from the unit's origin
                        // to the unchanged path end, keeping its own height. Example: start
                        // (0,0,0), end (10,0,0), point (5,0,0) and origin (2,0,0) give progress
                        // 0.5 and the new point (6,0,0).
                        var adjustedPoint = Vector3.Lerp(origin, pathEnd, progress);
                        adjustedPoint = new Vector3(adjustedPoint.x, point.y, adjustedPoint.z);
                        // Points are written back into the action's existing list rather than
                        // through a ReplaceMovementPath call.
                        pathPoints[j] = adjustedPoint;

                        // Cross between current and old path position
                        Debug.DrawLine(point, point + Vector3.up, Color.red, 2f);
                        Debug.DrawLine(adjustedPoint, adjustedPoint + Vector3.up, Color.green, 2f);
                        Debug.DrawLine(point + Vector3.up, adjustedPoint + Vector3.up, Color.gray, 2f);
                        if (j > 0)
                            Debug.DrawLine(pathPoints[j - 1], pathPoints[j], (j % 2 == 0) ? Color.white : Color.gray, 2f);
                    }

                    Debug.Log($"Repairing path for unit {unitPersistent.ToLog()} | {actionLog}: dash or melee, remapped from origin {pathStart} to {origin}");
                    // Dash and melee actions are neither disposed nor re-pathed.
                    continue;
                }

                // The old action is disposed before pathfinding starts; if the search fails, the
                // unit is left without this move.
                action.isDisposed = true;
                bool actionAI = action.AIAction;
                var actionStartTime = action.startTime.f;
                // Restricted units path with the restricted seeker; both seekers are shared static
                // instances.
                var seeker = unitCombat.isMovementRestricted ?
                        UtilityPathRequests.restrictedPathSeeker :
                        UtilityPathRequests.openPathSeeker;

                // An unfinished request on the shared seeker is cancelled before this one is
                // started.
                if (!seeker.IsDone())
                    seeker.CancelCurrentPathRequest();

                Debug.Log($"Repairing path for unit {unitPersistent.ToLog()} | {actionLog}: beginning pathfinding to replace old origin {pathStart} with {origin}");
                Debug.DrawLine(pathStart, pathEnd, Color.red, 2f);
                Debug.DrawLine(origin, pathEnd, Color.green, 2f);
                // The callback runs once the search completes; the captured key, AI flag and start
                // time recreate the old action, and CreatePathAction can still reject the new
                // path.
                seeker.StartPath(origin, pathEnd, (path) =>
                {
                    if (path.error)
                    {
                        Debug.LogWarning($"Repairing path for unit {unitPersistent.ToLog()} | {actionLog}: failed to replace path due to pathfinding error");
                        return;
                    }

                    if (path.path == null || path.path.Count < 2)
                    {
                        Debug.LogWarning($"Repairing path for unit {unitPersistent.ToLog()} | {actionLog}: failed to replace path due to returned data being null or containing insufficient points");
                        return;
                    }

                    // Links come from the node path so that each pairs with a segment of
                    // vectorPath, as CreatePathAction expects.
                    var links = AreaNavUtility.GetLinksFromNodePath(path);
                    var points = path.vectorPath;
                    CreatePathAction(unitCombat, actionName, points, links, actionAI, actionStartTime);
                });
            }
        }

        /// <summary>
        /// Returns the latest end time among the unit's live actions, never earlier than the
        /// current simulation time. With primaryOnly, actions whose data track type is Secondary
        /// are skipped. The result is rounded to three decimals: 7.12349 becomes 7123.49, then
        /// 7123, then 7.123.
        /// </summary>
        public static float GetLastActionTime(this CombatEntity selectedEntity, bool primaryOnly = true)
        {
            CombatContext combatContext = Contexts.sharedInstance.combat;
            ActionContext actionContext = Contexts.sharedInstance.action;

            float result = combatContext.simulationTime.f;

            foreach (ActionEntity action in actionContext.GetEntitiesWithActionOwner(selectedEntity.id.id))
            {
                if (action.isDestroyed || action.isDisposed)
                    continue;

                if (!action.hasStartTime || !action.hasDuration)
                    continue;

                if (primaryOnly && action.dataLinkActionCore.data.trackType == TrackType.Secondary)
                    continue;

                float actionEndTime = action.startTime.f + action.duration.f;

                if (actionEndTime > result)
                    result = actionEndTime;
            }

            result *= 1000f; // Round to 3rd decimal
            result = Mathf.Round(result);
            result /= 1000f;

            return result;
        }

        /// <summary>
        /// Same as the overload above, but filters on the action entity's own track flags rather
        /// than its data's track type. A trackType other than Primary or Secondary applies neither
        /// filter.
        /// </summary>
        public static float GetLastActionTime(this CombatEntity selectedEntity, TrackType trackType)
        {
            CombatContext combatContext = Contexts.sharedInstance.combat;
            ActionContext actionContext = Contexts.sharedInstance.action;

            float result = combatContext.simulationTime.f;

            foreach (ActionEntity action in actionContext.GetEntitiesWithActionOwner(selectedEntity.id.id))
            {
                if (action.isDestroyed || action.isDisposed)
                    continue;

                if (!action.hasStartTime || !action.hasDuration)
                    continue;

                if (trackType == TrackType.Secondary && !action.isOnSecondaryTrack)
                    continue;

                if (trackType == TrackType.Primary && !action.isOnPrimaryTrack)
                    continue;

                float actionEndTime = action.startTime.f + action.duration.f;

                if (actionEndTime > result)
                    result = actionEndTime;
            }

            result *= 1000f; // Round to 3rd decimal
            result = Mathf.Round(result);
            result /= 1000f;

            return result;
        }

        /// <summary>
        /// Latest end time among the unit's secondary-track actions, floored at the current
        /// simulation time. Unlike GetLastActionTime, it applies no destroyed or disposed filter
        /// and no rounding.
        /// </summary>
        public static float GetLastSecondaryTrackAction(CombatEntity selectedEntity)
        {
            CombatContext combatContext = Contexts.sharedInstance.combat;
            ActionContext actionContext = Contexts.sharedInstance.action;

            float resultMin = combatContext.simulationTime.f;
            var actionsUnit = actionContext.GetEntitiesWithActionOwner(selectedEntity.id.id);
            float result = resultMin;

            foreach (ActionEntity action in actionsUnit)
            {
                if (!action.hasStartTime || !action.hasDuration)
                    continue;

                if (!action.isOnSecondaryTrack)
                    continue;

                float actionEndTime = action.startTime.f + action.duration.f;

                if (actionEndTime > result)
                    result = actionEndTime;
            }

            return result;
        }

        private static List<ActionEntity> movementActions = new List<ActionEntity>();
        /// <summary>
        /// Returns true as soon as any uncompleted owned action whose time span contains time has a
        /// movement path.
        /// </summary>
        public static bool HasCurrentMovementAction(CombatEntity entity, float time)
        {
            movementActions.Clear();
            ActionContext actionContext = Contexts.sharedInstance.action;
            var entityActions = actionContext.GetEntitiesWithActionOwner(entity.id.id);

            foreach (var action in entityActions)
            {
                if (!action.hasStartTime || !action.hasDuration || action.CompletedAction)
                    continue;

                if (!TimeUtility.ContainsTime(time, action.startTime.f, action.duration.f))
                    continue;

                if (action.hasMovementPath)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// While the unit is moving, the larger of the moving and standing scatter stats applies,
        /// so moving never narrows scatter. The result is clamped to 0..270. Example: standing 4
        /// and moving 10 give 10; standing 300 gives 270.
        /// </summary>
        public static float GetScatterAngleAtTime(CombatEntity entity, EquipmentEntity equipment, float time)
        {
            bool moving = HasCurrentMovementAction(entity, time);
            float statValueStanding = DataHelperStats.GetCachedStatForPart("wpn_scatter_angle", equipment);
            float statValue = statValueStanding;

            if (moving)
            {
                float statValueMoving = DataHelperStats.GetCachedStatForPart("wpn_scatter_angle_moving", equipment);
                statValue = Mathf.Max(statValueMoving, statValueStanding);
            }

            statValue = Mathf.Clamp(statValue, 0f, 270f);

            return statValue;
        }

        /// <summary>
        /// Default buffer for GetActionsAtTime, handed back to callers who pass none, so its
        /// contents are replaced by the next such call.
        /// </summary>
        private static readonly List<ActionEntity> actionsAtTime = new List<ActionEntity>(8);
        /// <summary>
        /// Fills the buffer with live, uncompleted actions that have a data key and whose span
        /// contains time. Any action not on the primary track counts as secondary for filtering.
        /// </summary>
        public static List<ActionEntity> GetActionsAtTime(
            CombatEntity entity, float time, bool primary, bool secondary,
            List<ActionEntity> actionBuffer = null)
        {
            if (actionBuffer == null)
                actionBuffer = actionsAtTime;

            actionBuffer.Clear();
            ActionContext actionContext = Contexts.sharedInstance.action;
            var entityActions = actionContext.GetEntitiesWithActionOwner(entity.id.id);

            foreach (var action in entityActions)
            {
                if (!action.hasStartTime || !action.hasDuration || action.CompletedAction ||
                        action.isDestroyed || action.isDisposed || !action.hasDataKeyAction)
                    continue;

                if (!TimeUtility.ContainsTime(time, action.startTime.f, action.duration.f))
                    continue;

                if (action.isOnPrimaryTrack)
                {
                    if (primary)
                        actionBuffer.Add(action);
                }
                else
                {
                    if (secondary)
                        actionBuffer.Add(action);
                }
            }

            return actionBuffer;
        }

        /// <summary>
        /// Returns the first action, in owner enumeration order, whose span contains time and whose
        /// track is allowed. There is no completion, disposal or destruction filter here.
        /// </summary>
        public static ActionEntity GetActionAtTime(CombatEntity entity, float time, bool primary = true, bool secondary = true)
        {
            ActionContext actionContext = Contexts.sharedInstance.action;
            var entityActions = actionContext.GetEntitiesWithActionOwner(entity.id.id);

            foreach (var action in entityActions)
            {
                if (!action.hasStartTime || !action.hasDuration)
                    continue;

                if (!TimeUtility.ContainsTime(time, action.startTime.f, action.duration.f))
                    continue;

                if (action.isOnPrimaryTrack)
                {
                    if (!primary)
                        continue;
                }
                else
                {
                    if (!secondary)
                        continue;
                }

                return action;
            }

            return null;
        }

        /// <summary>
        /// Looks at the owner's secondary actions that start or end strictly inside the interval
        /// from startTime to startTime+duration. Only those starting at or after startTime pass
        /// timeHigher, and since startTimeFound only moves up, the highest start wins whatever the
        /// enumeration order. Actions spanning the whole interval or only touching its bounds don't
        /// count. Example: interval 2..6 with actions 1–3, 3–5 and 4–8 returns 4–8. An unknown
        /// owner yields null.
        /// </summary>
        public static ActionEntity GetEarliestSecondaryActionInInterval(int ownerID, float startTime, float duration)
        {
            CombatEntity combatEntity = IDUtility.GetCombatEntity(ownerID);
            ActionEntity actionFinal = null;

            if (combatEntity != null)
            {
                float startTimeFound = startTime;
                float endTimeFound = startTime + duration;

                ActionContext actionContext = Contexts.sharedInstance.action;
                var entityActions = actionContext.GetEntitiesWithActionOwner(combatEntity.id.id);

                foreach (var action in entityActions)
                {
                    if (!action.hasStartTime || !action.hasDuration)
                        continue;

                    if (!action.isOnSecondaryTrack)
                        continue;

                    float actionStartTime = action.startTime.f;
                    float actionDuration = action.duration.f;
                    float actionEndTime = actionStartTime + actionDuration;

                    bool intersectionStart = actionStartTime > startTime && actionStartTime < endTimeFound;
                    bool intersectionEnd = actionEndTime > startTime && actionEndTime < endTimeFound;

                    bool intersects = intersectionStart || intersectionEnd;
                    bool timeHigher = startTimeFound <= actionStartTime;

                    if (intersects && timeHigher)
                    {
                        startTimeFound = actionStartTime;
                        actionFinal = action;
                    }
                }
            }

            return actionFinal;
        }

        /// <summary>
        /// Returns the first action whose span contains time; with primaryOnly, non-primary actions
        /// are skipped.
        /// </summary>
        public static ActionEntity GetAction(CombatEntity entity, float time, bool primaryOnly)
        {
            ActionContext actionContext = Contexts.sharedInstance.action;
            var entityActions = actionContext.GetEntitiesWithActionOwner(entity.id.id);

            foreach (var action in entityActions)
            {
                if (!action.hasStartTime || !action.hasDuration)
                    continue;

                if (TimeUtility.ContainsTime(time, action.startTime.f, action.duration.f))
                {
                    if (primaryOnly && !action.isOnPrimaryTrack)
                        continue;

                    return action;
                }
            }

            return null;
        }

        /// <summary>
        /// Flags as completed every uncompleted action whose end is at or after currentTime, which
        /// includes an action running at that moment. With primaryOnly, only primary-track actions
        /// are touched.
        /// </summary>
        public static void CompleteActionsFromTime(CombatEntity actionOwner, float currentTime, bool primaryOnly)
        {
            if (actionOwner == null)
                return;

            // Get all actions from and beyond the current time for the unit
            ActionContext actionContext = Contexts.sharedInstance.action;
            var entityActions = actionContext.GetEntitiesWithActionOwner(actionOwner.id.id);

            foreach (var action in entityActions)
            {
                if (action.CompletedAction)
                    continue;

                if (primaryOnly && !action.isOnPrimaryTrack)
                    continue;

                float actionEndTime = action.startTime.f + action.duration.f;

                if (actionEndTime < currentTime)
                    continue;

                action.CompletedAction = true;
            }
        }

        /// <summary>
        /// Disposes every action whose end is at or after currentTime. Locked actions are kept
        /// unless removeLocked is set. Every caller in this class passes false and true, so both
        /// tracks and locked actions are cleared.
        /// </summary>
        public static void DestroyActionsFromTime(CombatEntity actionOwner, float currentTime, bool primaryOnly, bool removeLocked)
        {
            if (actionOwner == null)
                return;

            // Get all actions from and beyond the current time for the unit
            ActionContext actionContext = Contexts.sharedInstance.action;
            var entityActions = actionContext.GetEntitiesWithActionOwner(actionOwner.id.id);

            foreach (var action in entityActions)
            {
                if (primaryOnly && !action.isOnPrimaryTrack)
                    continue;

                if (action.isLocked && !removeLocked)
                    continue;

                float actionEndTime = action.startTime.f + action.duration.f;

                if (actionEndTime < currentTime)
                    continue;

                action.isDisposed = true;
            }
        }

        /// <summary>
        /// Without a unit, the dissipation rate falls back to 35 per unit of time; the rate is
        /// multiplied by duration, so a stat of 20 over 0.5 gives 10.
        /// </summary>
        public static float GetHeatDissipation(PersistentEntity unitPersistent, float duration = 1f)
        {
            float baseValue = 35f;

            if (unitPersistent != null)
            {
                baseValue = DataHelperStats.GetCachedStatForUnit("heat_dissipation", unitPersistent);
            }

            return baseValue * duration;
        }

        /// <summary>
        /// Sums the heat change for one use of an action. It subtracts dissipation over the painted
        /// duration when asked, then adds the part's act_heat stat and the action's own heat, both
        /// scaled by the combat_rate_heat difficulty multiplier. Example: duration 2, dissipation
        /// stat 35 and multiplier 1 give -70; part heat 10 with difficulty 1.5 adds 15; a constant
        /// rate of 5 adds 5*2*1.5=15; the total is -40.
        /// </summary>
        public static float GetHeatChange(string actionLookupKey, bool considerDissipation,
            PersistentEntity unitPersistent = null, EquipmentEntity part = null,
            DataContainerUnitBlueprint unitBlueprint = null)
        {
            var actionData = DataMultiLinker<DataContainerAction>.GetEntry(actionLookupKey);

            if (actionData == null)
            {
                Debug.LogWarning($"Failed to find action {actionLookupKey}, heat can't be determined");
                return 0f;
            }

            // The blueprint is resolved from the unit, or else from a generic blueprint entry;
            // here it is only checked for null.
            if (unitBlueprint == null)
            {
                if (unitPersistent != null)
                {
                    unitBlueprint = unitPersistent.dataLinkUnitBlueprint.data;
                }
                else
                {
                    unitBlueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry("unit_mech");
                }
            }

            if (unitBlueprint == null)
            {
                Debug.LogWarning($"Failed to find heat change for action {actionLookupKey} due to missing unit blueprint");
                return 0f;
            }

            float duration = DataHelperAction.GetPaintedActionDuration(actionLookupKey, unitPersistent, part);

            float change = 0f;

            float heatDissipationBase = GetHeatDissipation(unitPersistent, duration);
            float heatDissipation = CombatUtilities.GetHeatDissipationMultiplier();

            if (considerDissipation)
            {
                change = -heatDissipationBase * heatDissipation;
            }

            var difficultyMultiplier = DifficultyUtility.GetMultiplier("combat_rate_heat");
            float heatPart = 0f;

            // Part heat counts only for equipment-based actions; when no part is passed, it is
            // looked up from the unit by the action's socket.
            if (actionData.dataEquipment != null && actionData.dataEquipment.partUsed)
            {
                if (part == null && unitPersistent != null)
                    part = EquipmentUtility.GetPartInUnit(unitPersistent, actionData.dataEquipment.partSocket);

                if (part != null)
                    heatPart = DataHelperStats.GetCachedStatForPart("act_heat", part);
            }

            heatPart *= difficultyMultiplier;
            change += heatPart;

            float heatAction = 0f;

            // Heat types other than the two data-driven ones add no action heat here.
            if (actionData.dataCore.heatType == HeatType.DataConstant)
            {
                heatAction = actionData.dataCore.heatChange;
            }
            else if (actionData.dataCore.heatType == HeatType.DataConstantRate)
            {
                heatAction = actionData.dataCore.heatChange * duration;
            }

            heatAction *= difficultyMultiplier;
            change += heatAction;

            return change;
        }

        /// <summary>
        /// Range returned when the action, its equipment link or its part can't be resolved.
        /// </summary>
        private static Vector2 optimalRangeFallback = new Vector2(0, 300f);

        /// <summary>
        /// Returns the y and z components of the part's effectiveness ranges as the optimal minimum
        /// and maximum. Lookup failures log and return 0..300, while a resolved part without
        /// effectiveness data returns 0..100 with no log.
        /// </summary>
        public static Vector2 GetOptimalRange(string actionLookupKey, PersistentEntity unitPersistent = null, EquipmentEntity part = null)
        {
            var actionData = DataMultiLinker<DataContainerAction>.GetEntry(actionLookupKey);
            if (actionData == null)
            {
                Debug.LogWarning($"Failed to find action {actionLookupKey}, optimal range can't be determined");
                return optimalRangeFallback;
            }

            if (actionData.dataEquipment == null || !actionData.dataEquipment.partUsed)
            {
                Debug.LogWarning($"Failed to determine optimal range for action {actionLookupKey} as it is not equipment based");
                return optimalRangeFallback;
            }

            if (part == null && unitPersistent != null)
                part = EquipmentUtility.GetPartInUnit(unitPersistent, actionData.dataEquipment.partSocket);

            if (part == null)
            {
                Debug.LogWarning($"Failed to determine optimal range for action {actionLookupKey} due to missing part");
                return optimalRangeFallback;
            }

            if (!part.hasEffectivenessData)
                return new Vector2(0f, 100f);

            Vector4 ranges = part.effectivenessData.ranges;
            return new Vector2(ranges.y, ranges.z);
        }

        /// <summary>
        /// Gathers melee values and emits one contact damage event on the victim. With an active
        /// part, these are the part's damage, concussion, heat and stagger stats, a mass bonus, the
        /// part level, and its activation subsystem's flags and status buildup. Without a part,
        /// only the three flags come from the action data and all amounts stay 0. A crash flag also
        /// triggers a multi-unit collision for non-turret victims.
        /// </summary>
        public static void OnMeleeImpact(ActionEntity action, CombatEntity unitCombatAttacker,
            CombatEntity unitCombatVictim, Vector3 impactPosition, Vector3 impactDirection)
        {
            float meleeDamage = 0f;
            float meleeConcussion = 0f;
            float meleeHeat = 0f;
            float meleeStagger = 0f;
            bool meleeDamageSplash = false;
            bool meleeDamageDispersed = false;
            bool meleeImpactCrash = false;

            DataContainerAction actionData = action.dataLinkAction.data;
            int meleeLevel = -1;
            string meleeStatus = null;
            float meleeStatusValue = 0f;

            AudioUtility.CreateAudioEvent("impact_mech_melee", impactPosition);

            PersistentEntity unitPersistentVictim = unitCombatVictim.GetLinkedPersistentEntity();
            // Anything whose blueprint class isn't turret counts as a vehicle, and only vehicles
            // can be crashed by a melee impact.
            bool vehicle = unitPersistentVictim.dataLinkUnitBlueprint.data.classTag != UnitClassKeys.turret;

            EquipmentEntity targetPart = null;

            if (action.hasActiveEquipmentPart)
            {
                targetPart = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);

                meleeDamage = DataHelperStats.GetCachedStatForPart("wpn_damage", targetPart);
                // Each stat is rounded only when its stat definition is marked rounded.
                if (DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_damage").rounded)
                    meleeDamage = Mathf.RoundToInt(meleeDamage);

                meleeConcussion = DataHelperStats.GetCachedStatForPart("wpn_concussion", targetPart);
                if (DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_concussion").rounded)
                    meleeConcussion = Mathf.RoundToInt(meleeConcussion);

                meleeHeat = DataHelperStats.GetCachedStatForPart("wpn_heat", targetPart);
                if (DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_heat").rounded)
                    meleeHeat = Mathf.RoundToInt(meleeHeat);

                meleeStagger = DataHelperStats.GetCachedStatForPart("wpn_stagger", targetPart);
                if (DataMultiLinker<DataContainerUnitStat>.GetEntry("wpn_stagger").rounded)
                    meleeStagger = Mathf.RoundToInt(meleeStagger);

                // The mass bonus is the part's parent unit mass times this factor, rounded, and is
                // added to both damage and concussion; mass 60 with factor 0.25 adds 15.
                float meleeDamageFromMass = DataHelperStats.GetCachedStatForPart("wpn_damage_from_mass", targetPart);

                if (meleeDamageFromMass > 0f)
                {
                    PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(targetPart.partParentUnit.persistentID);
                    float mass = Mathf.RoundToInt(DataHelperStats.GetCachedStatForUnit("mass", unitPersistent) * meleeDamageFromMass);
                    meleeDamage += mass;
                    meleeConcussion += mass;
                }

                // The level is recorded only when a part exists; the -1 default keeps AddLevel
                // from being called.
                meleeLevel = targetPart.level.i;

                if (targetPart.hasPrimaryActivationSubsystem)
                {
                    EquipmentEntity subsystem = IDUtility.GetEquipmentEntity(targetPart.primaryActivationSubsystem.equipmentID);

                    if (subsystem != null)
                    {
                        var data = subsystem.dataLinkSubsystem.data;

                        if (data.IsFlagPresent("melee_damage_splash"))
                            meleeDamageSplash = true;

                        if (data.IsFlagPresent("melee_damage_dispersed"))
                            meleeDamageDispersed = true;

                        if (data.IsFlagPresent("melee_impact_crash") && vehicle)
                            meleeImpactCrash = true;

                        // Status buildup applies only with a non-empty key and a positive amount.
                        if (data.TryGetString("melee_status_buildup_key", out var meleeStatusData) && !string.IsNullOrEmpty(meleeStatusData)
                                && data.TryGetFloat("melee_status_buildup_amount", out var meleeStatusValueData) && meleeStatusValueData > 0)
                        {
                            meleeStatus = meleeStatusData;
                            meleeStatusValue = meleeStatusValueData;
                        }
                    }
                    else
                        Debug.LogWarning($"Failed to get custom data for melee due to null primary activation subsystem {targetPart.primaryActivationSubsystem.equipmentID} on part {targetPart.ToLog()}");
                }
                else
                    Debug.LogWarning("Failed to get custom data for melee due to missing primary activation subsystem on part");
            }
            else
            {
                if (actionData.IsFlagPresent("melee_damage_splash"))
                    meleeDamageSplash = true;

                if (actionData.IsFlagPresent("melee_damage_dispersed"))
                    meleeDamageDispersed = true;

                if (actionData.IsFlagPresent("melee_impact_crash") && vehicle)
                    meleeImpactCrash = true;
            }

            // Heat, stagger, flags, level and buildup are added to the event only when set or
            // positive; damage and concussion are added even when zero.
            CombatEntity entityDamage = CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactStandard, unitCombatVictim.id.id);
            entityDamage.AddEventSourceEntity(unitCombatAttacker.id.id);
            entityDamage.AddPosition(impactPosition);
            entityDamage.AddFacing(impactDirection);
            entityDamage.AddInflictedDamage(meleeDamage);
            entityDamage.AddInflictedConcussion(meleeConcussion);

            if (targetPart != null)
                entityDamage.AddParentPart(targetPart.id.id);

            if (meleeHeat > 0f)
                entityDamage.AddInflictedHeat(meleeHeat);

            if (meleeStagger > 0f)
                entityDamage.AddInflictedStagger(meleeStagger);

            if (meleeDamageSplash)
                entityDamage.isDamageSplash = true;

            if (meleeDamageDispersed)
                entityDamage.isDamageDispersed = true;

            if (meleeLevel >= 0)
                entityDamage.AddLevel(meleeLevel);

            if (meleeStatusValue > 0f && !string.IsNullOrEmpty(meleeStatus))
                entityDamage.AddInflictedBuildup(meleeStatus, meleeStatusValue);

            if (meleeImpactCrash)
            {
                TriggerEventDelegates.ProcessMultiUnitCollision(unitCombatAttacker, unitCombatVictim, false, true, false);
            }
        }

        /// <summary>
        /// Does nothing if the unit is already crashing or concussed. Otherwise it stops the
        /// looping weapon sound, sets the animator's concussed flag, runs inactive-unit collision
        /// handling and clears the visual effects. It then marks the unit concussed, resets its
        /// animation timer, requests a scenario refresh for a disabled unit, and disposes every
        /// action ending at or after currentTime on both tracks, locked ones included.
        /// </summary>
        public static void ConcussEntity(CombatEntity unitCombat, string hitDirection, float currentTime,
            bool applyAngularVelocity = true, bool spawnEffect = true)
        {
            if (unitCombat.isCrashing || unitCombat.isConcussed)
                return;

            StopLoopingWeaponSound(unitCombat);

            if (unitCombat.hasMechAnimationView)
                unitCombat.mechAnimationView.view.animator.SetBool(AnimParamsHashed.isConcussed, true);

            UnitUtilities.OnHandleInactiveUnitCollision(unitCombat);

            if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view != null)
            {
                var mechView = unitCombat.mechAnimationView.view;
                if (mechView.visual != null && mechView.visual.vfx != null)
                    mechView.visual.vfx.ClearEffects();
            }

            Debug.LogWarning($"Concussing unit {unitCombat.id.id}");

            unitCombat.isConcussed = true;
            unitCombat.ReplaceAnimationTimer(0f);

            CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnUnitDisabled);
            DestroyActionsFromTime(unitCombat, currentTime, false, true);
        }

        /// <summary>
        /// Puts a unit into the crashing state. The guards skip units already crashing, or not
        /// crashable unless bypassCrashableCheck is set. It then clears the stagger debuff, updates
        /// flags and history, shows UI feedback, replaces all remaining actions with a single crash
        /// action, and spawns the effect and spin.
        /// </summary>
        public static void CrashEntity(CombatEntity unitCombat, string hitDirection, float currentTime,
            bool applyAngularVelocity = true, bool spawnEffect = true, bool bypassCrashableCheck = false, bool spawnHitmark = true, Vector3 hitVector = default)
        {
            if (unitCombat.isCrashing)
                return;

            if (!unitCombat.isCrashable && !bypassCrashableCheck)
                return;

            if (unitCombat.hasStaggerDebuff)
                unitCombat.RemoveStaggerDebuff();

            StopLoopingWeaponSound(unitCombat);
            AudioUtility.CreateAudioEvent("impact_mech_crash", unitCombat.position.v);

            // The crash damage flags are reset at the start of each crash.
            unitCombat.hasTakenEnvironmentalCrashDamage = false;
            unitCombat.hasTakenUnitCrashDamage = false;
            unitCombat.isCrashing = true;
            // Schedules RepairPlannedMovement, which clears this flag when it runs.
            unitCombat.isMovementRepairScheduled = true;
            unitCombat.executionHistory.flags.hadCrash = true;
            CombatUtilities.RefreshExecutionHistory(unitCombat);

            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();

            if (unitPersistent != null)
            {
                CIControllerCombat.OnPilotUpdate(unitPersistent, false);

                // The event-log message is skipped for wrecked units.
                if (!unitPersistent.isWrecked)
                {
                    CIViewCombatEventLog.AddMessageEventUnit(unitCombat, Txt.Get("ui_combat", "overlay_flag_crash"));
                }
            }
            
            // Spawn "Crashed" hitmark
            if (spawnHitmark)
            {
                CIViewCombatPopups.AddPopup("hm_crash", true, unitCombat);
            }

            // Actions are cleared before the crash action is created, so the crash action itself
            // isn't disposed; its availability result is ignored.
            DestroyActionsFromTime(unitCombat, currentTime, false, true);

            // Instantiate crash to block all new actions
            DataHelperAction.InstantiateAction(unitCombat, "crash", currentTime, out bool _, false);

            if (spawnEffect && unitCombat.hasPosition && unitCombat.hasRotation)
            {
                Vector3 center = UnitUtilities.GetCenterPoint(unitCombat);
                Vector3 forward = unitCombat.rotation.q * Vector3.forward;
                // By default the effect faces the unit's forward; a non-zero hitVector is
                // flattened and used instead.
                if(hitVector != default && hitVector.magnitude > 0f)
                    forward = UtilityVector3.FlattenAndNormalize(hitVector);

                AssetPoolUtility.ActivateInstance("fx_unit_generic_crash", center, forward);
            }

            if (applyAngularVelocity)
            {
                // The spin direction is random unless the hit came from the left (-1) or right
                // (+1). Its magnitude lies between half and all of the configured maximum around
                // world up; a maximum of 200 gives 100 to 200.
                float angleOffset = Utilities.RandomChoice(-1f, 1f);

                if (hitDirection == "left" || hitDirection == "right")
                {
                    angleOffset = hitDirection == "left" ? -1f : 1f;
                }

                var angularVelocityMax = DataShortcuts.sim.crashingAngularVelocityMax;
                var angularVelocityMin = DataShortcuts.sim.crashingAngularVelocityMax * 0.5f;
                var angularVelocity = angleOffset * UnityEngine.Random.Range(angularVelocityMin, angularVelocityMax) * Vector3.up;

                unitCombat.ReplaceAngularVelocity(angularVelocity);
            }

            if (unitCombat.hasCombatView)
            {
                CombatView view = unitCombat.combatView.view;
                AudioUtility.CreateLinkedAudioEvent("weapon_loop_stop", view.transform);
                view.visualManager.GetVFXManager().OnCrash(hitVector);
            }

            EquipmentUtility.OnPartEventGeneral(unitPersistent, "on_crash");
        }
        /// <summary>
        /// Clears every remaining action on both tracks, locked ones included, then places a locked
        /// emergency vent action at currentTime and starts the overheat animation. Clearing first
        /// keeps the new vent action from being disposed.
        /// </summary>
        public static void ForceEmergencyVentEntity(CombatEntity ventingEntity, float currentTime)
        {
            StopLoopingWeaponSound(ventingEntity);
            DestroyActionsFromTime(ventingEntity, currentTime, false, true);

            // This dummy must be locked in place so it can't be removed via direct manual selection
            var action = DataHelperAction.InstantiateAction(ventingEntity, "heat_vent_emergency", currentTime, out bool _, true);
            action.isLocked = true;

            if (ventingEntity.hasMechAnimationView && ventingEntity.mechAnimationView.view.gameObject != null)
            {
                var mechView = ventingEntity.mechAnimationView.view;

                if (mechView != null)
                {
                    mechView.StartOverheat();
                }
            }
        }

        /// <summary>
        /// Follows the chain from the unit's current equipment action to its part, then to the
        /// part's primary activation subsystem and its processed activation audio. It returns
        /// quietly at the first missing link or inactive part.
        /// </summary>
        public static void StopLoopingWeaponSound(CombatEntity combatEntity)
        {
            if (combatEntity == null || !combatEntity.hasCurrentEquipmentActionGeneral)
                return;

            GameObject viewObject = combatEntity.combatView.view.gameObject;
            if (viewObject == null)
                return;

            int actionID = combatEntity.currentEquipmentActionGeneral.actionID;
            ActionEntity action = IDUtility.GetActionEntity(actionID);

            if (!action.hasActiveEquipmentPart)
                return;

            EquipmentEntity part = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
            if (part == null || !part.isActive || !part.hasPrimaryActivationSubsystem)
                return;

            EquipmentEntity subsystem = IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID);
            DataContainerSubsystem data = subsystem?.dataLinkSubsystem.data;
            if (data == null)
                return;

            var activation = data.activationProcessed;
            if (activation?.audio == null)
                return;

            // The end sound is linked to the unit's view transform so it plays where the unit is.
            string audioEnd = activation.audio.onActivationEnd;
            if (!string.IsNullOrEmpty(audioEnd))
            {
                AudioUtility.CreateLinkedAudioEvent(audioEnd, viewObject.transform);
            }
        }
        #endregion
    }
}
