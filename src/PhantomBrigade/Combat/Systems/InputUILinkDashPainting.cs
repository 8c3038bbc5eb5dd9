/*
 * Turns each new painted target point into a previewed dash path, but only while the combat UI is
 * targeting locations and the selected action paints a dash. First it places the dash on the
 * unit's timeline after its last action, stepping past overlapping actions, and loops the
 * prediction time across that interval. Then it moves the painted point into the unit's min/max
 * dash window, snaps it to the ground and limits its height by a pitch angle. From that point it
 * builds sampled path points with per-point directions and nav links. The result goes to the world
 * and timeline UI, and only a conflict-free dash is written back to the input context as the
 * painted path and dash timing.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Execute reads only singleton input components, not the collected entities, so one batch of
    /// point changes produces one rebuild.
    /// </summary>
    public class InputUILinkDashPainting : ReactiveSystem<InputEntity>
    {
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;
        private readonly InputContext input;

        public InputUILinkDashPainting(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
        }

        /// <summary>
        /// Accepts every collected entity; the real guards are the mode and component checks at the
        /// top of Execute.
        /// </summary>
        protected override bool Filter(InputEntity entity)
        {
            return true;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            // Reacts to the TargetPaintPoint component on input entities, so the preview follows
            // the painted point.
            return context.CreateCollector(InputMatcher.TargetPaintPoint);
        }

        /// <summary>
        /// Scratch buffers rebuilt on every Execute; being static, they are shared by all instances
        /// of this system.
        /// </summary>
        private static List<Vector3> reusedPoints = new List<Vector3>(5);
        private static List<Vector3> reusedDirections = new List<Vector3>(5);
        private static List<Area.AreaNavLink> reusedNavLinks = new List<Area.AreaNavLink>(5);

        /// <summary>
        /// This single horizontal link with destination index 0 is added once per path point in
        /// both path-building branches.
        /// </summary>
        private static Area.AreaNavLink reusedNavLink = new Area.AreaNavLink
        {
            type = Area.AreaNavLinkType.Horizontal,
            destinationIndex = 0
        };

        /// <summary>
        /// Filled from the scratch lists only when the dash is valid, so a later invalid paint,
        /// which rewrites only the scratch lists, leaves these holding the last accepted path.
        /// </summary>
        private static List<Vector3> assignedPoints = new List<Vector3>(5);
        private static List<Vector3> assignedDirections = new List<Vector3>(5);
        private static List<Area.AreaNavLink> assignedNavLinks = new List<Area.AreaNavLink>(5);

        protected override void Execute(List<InputEntity> entities)
        {
            // Nothing to preview unless the UI is targeting locations and both a painted point and
            // a selected action exist.
            if (input.combatUIMode.e != Input.Components.CombatUIModes.Targeting_Locations ||
                !input.hasTargetPaintPoint || !input.hasSelectedAction)
                return;

            CombatEntity selectedCombatEntity = IDUtility.GetSelectedCombatEntity();
            PersistentEntity linkedPersistentEntity = selectedCombatEntity.GetLinkedPersistentEntity();

            if (selectedCombatEntity == null || linkedPersistentEntity == null || !input.hasSelectedAction)
                return;

            // Action data is looked up by the selected action's key; the rest of Execute handles
            // dash painting only.
            DataContainerAction dataContainerAction =
                DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);

            if (dataContainerAction.dataCore.paintingType != PaintingType.Dash)
                return;

            float dashDuration = dataContainerAction.dataCore.duration;
            float lastActionTime = ActionUtility.GetLastActionTime(selectedCombatEntity);
            // The dash is first assumed to start right after the unit's last queued action and to
            // last the action's duration.
            float lastActionTimeEnd = lastActionTime + dashDuration;
            float currentTurn = combat.currentTurn.i;
            float turnLength = combat.turnLength.i;

            // This next part can modify value in lastActionTime and lastActionTimeEnd to make sure after-paint
            // UI checks against the right interval and doesn't produce any warnings

            int firstOverlappedID;
            // Tests whether a dash starting just after lastActionTime would overlap another action
            // for the selected entity; firstOverlappedID receives the first one hit.
            bool conflictDetected =
                CombatUIUtility.IsIntervalOverlapped(selectedCombatEntity.id.id, dataContainerAction,
                    lastActionTime + 0.001f, dashDuration, out firstOverlappedID);

            if (conflictDetected)
            {
                // Up to four attempts: each overlap moves the start to the end of the overlapping
                // action and retests, and a free slot sets the prediction target and stops.
                // Example: the last action ends at 2 and another spans 2 to 3.5, so the start
                // moves to 3.5 and is tested again.
                int iterations = 4;

                for (int i = 0; i < iterations; i++)
                {
                    bool isConflictOverlapAfter =
                        CombatUIUtility.IsIntervalOverlapped(selectedCombatEntity.id.id, dataContainerAction,
                            lastActionTime + 0.001f, dashDuration, out firstOverlappedID);

                    if (isConflictOverlapAfter)
                    {
                        ActionEntity existingActionEntity = IDUtility.GetActionEntity(firstOverlappedID);

                        if (existingActionEntity != null)
                        {
                            float otherActionStartTime = existingActionEntity.startTime.f;
                            float otherActionDuration = existingActionEntity.duration.f;
                            lastActionTime = otherActionStartTime + otherActionDuration;

                            // on last iteration set lastActionTime to the last action time

                            if (i == iterations - 1)
                            {
                                // If the fourth attempt still overlapped, the start falls back to
                                // GetLastActionTime with false as its second argument, and the
                                // prediction target is set to that.
                                lastActionTime = ActionUtility.GetLastActionTime(selectedCombatEntity, false);
                                Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(lastActionTime);
                            }
                        }
                    }
                    else
                    {
                        Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(lastActionTime);
                        break;
                    }
                }
            }

            // Check/reset path data

            dataContainerAction.TryGetFloat("melee_duration_dash_out", out float dashOutDuration, 0.26666f);
            // Keys missing from the action data use the defaults given here (0.26666 and 0.1);
            // both values end up in the PaintedDataDash component.
            dataContainerAction.TryGetFloat("melee_duration_dash_align", out float dashAlignDuration, 0.1f);

            // Minimum dash distance never drops below 6 units.
            float movementDistanceMin =
                Mathf.Max(linkedPersistentEntity.dataLinkUnitBlueprint.data.dashDistanceMin, 6f);

            float movementDistanceMax = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", linkedPersistentEntity);
            // Maximum is the unit's cached dash distance stat, but at least the minimum plus the
            // configured window offset; e.g. min 6, offset 4 and stat 8 give max 10.
            movementDistanceMax = Mathf.Max(movementDistanceMin + DataShortcuts.sim.dashWindowMaxOffset, movementDistanceMax);

            DataContainerSettingsAnimation dataSettingsAnim = DataShortcuts.anim;
            AnimationCurve animationCurveTimeRemap = dataSettingsAnim.timeRemapDash;

            AnimationCurve curveOffset = dataSettingsAnim.timePreviewDash;
            float timeBase = 0f;
            // PingPong over real time gives a looping preview phase, optionally reshaped by the
            // preview curve with the blend weight timePreviewRemap clamped to 0..1.
            timeBase = UtilityMath.PingPong(Time.realtimeSinceStartup * dataSettingsAnim.timePreviewSpeed);

            if (curveOffset != null)
                timeBase = Mathf.Lerp(timeBase, curveOffset.Evaluate(timeBase), Mathf.Clamp01(dataSettingsAnim.timePreviewRemap));

            // The phase scrubs the prediction time between lastActionTime and lastActionTimeEnd,
            // so the preview replays the dash over its interval.
            float predictionTime = Mathf.Lerp(lastActionTime, lastActionTimeEnd, timeBase);

            // Replaced only on a real change, so an unchanged value does not cause a component
            // replace.
            if (!UtilityMath.RoughlyEqual(combat.predictionTimeTarget.f, predictionTime))
                combat.ReplacePredictionTimeTarget(predictionTime);

            // Calculate path

            Vector3 pathingOrigin = PathUtility.GetPathingOrigin(selectedCombatEntity);
            Vector3 destinationPoint = input.targetPaintPoint.v.VectorFloor();

            Vector3 delta = destinationPoint - pathingOrigin;
            // This is the distance to the painted point; the elevation limits below still use it
            // before it is recomputed.
            float distance = Vector3.Distance(pathingOrigin, destinationPoint);
            Vector3 directionToTarget = delta.normalized;
            Vector3 directionToTargetFlat = directionToTarget.FlattenAndNormalize();

            // Account for min and max distance requirements so destinationPoint can be corrected later

            Vector3 deltaFlat = delta.Flatten();
            // The window checks use horizontal distance only, while the correction moves along the
            // full 3D direction.
            float distanceFlat = deltaFlat.magnitude;

            bool lighterPoint = false;
            bool notEnoughDashSpace = false;

            if (distanceFlat < movementDistanceMin)
            {
                // Too close: the point is pushed out to 0.1 past the minimum, e.g. min 6 puts it
                // 6.1 from the origin along the painted direction.
                destinationPoint = pathingOrigin + directionToTarget * (movementDistanceMin + 0.1f);
                lighterPoint = true;
            }

            if (distanceFlat > movementDistanceMax)
            {
                // Too far: the point is pulled in to 0.1 short of the maximum; the flag is passed
                // to the UI but does not make the dash invalid.
                destinationPoint = pathingOrigin + directionToTarget * (movementDistanceMax - 0.1f);
                notEnoughDashSpace = true;
            }

            // Snap target point to the ground so line cast is the same for player-painted point

            Vector3 rayOrigin = destinationPoint + Vector3.up;

            // Casts down 200 units from one unit above the point against environment layers; on a
            // miss the current height is kept.
            if (Physics.Raycast(new Ray(rayOrigin, Vector3.down), out RaycastHit hit, 200f, LayerMasks.environmentMask))
                destinationPoint.y = hit.point.y;

            // Constrain destination point elevation

            float dashAngleLimit = DataShortcuts.sim.dashAngleLimit;
            // The flat heading pitched up by dashAngleLimit degrees (a negative X rotation tilts
            // forward upward in Unity); directionAngleDown is the same heading pitched down.
            Vector3 directionAngleUp = Quaternion.LookRotation(directionToTargetFlat, Vector3.up) *
                                       Quaternion.Euler(-dashAngleLimit, 0f, 0f) * Vector3.forward;
            Vector3 directionAngleDown = Quaternion.LookRotation(directionToTargetFlat, Vector3.up) *
                                         Quaternion.Euler(dashAngleLimit, 0f, 0f) * Vector3.forward;

            // The heights reached at the painted distance along those two rays bound the
            // destination height; e.g. a 30 degree limit at distance 10 allows 5 above or below
            // the origin.
            float elevationMax = (pathingOrigin + directionAngleUp * distance).y;
            float elevationMin = (pathingOrigin + directionAngleDown * distance).y;
            destinationPoint.y = Mathf.Clamp(destinationPoint.y, elevationMin, elevationMax);

            // Recomputed after correction, snapping and clamping; it sets the point count and the
            // fallback path length.
            distance = Vector3.Distance(pathingOrigin, destinationPoint);

            // Prepare to generate path points

            int pointCount = Mathf.Max(1, Mathf.RoundToInt(distance / 3f));
            // pointCount gives one sample per about 3 units and at least 1; e.g. distance 10 gives
            // 3.
            reusedPoints.Clear();
            reusedDirections.Clear();
            reusedNavLinks.Clear();

            float elevationBase = Mathf.Min(destinationPoint.y, pathingOrigin.y);
            float elevationDifference = destinationPoint.y - pathingOrigin.y;
            float elevationAbsDifference = Mathf.Abs(elevationDifference);
            // Height differences under 1.5 use the flat trajectory curve; larger ones use the
            // ascent or descent curve by sign.
            bool curveFlat = elevationAbsDifference < 1.5f;
            bool curveAscent = elevationDifference > 0f;

            AnimationCurve pathElevationCurve = curveFlat
                ? dataSettingsAnim.dashTrajectoryFlat
                : curveAscent
                    ? dataSettingsAnim.dashTrajectoryAscent
                    : dataSettingsAnim.dashTrajectoryDescent;

            float pathLength = distance;

            if (pathElevationCurve != null)
            {
                // Iterate through points and calculate offset based on shared curve between dashes

                for (int i = 0; i < pointCount; i++)
                {
                    // The first and last samples are the exact endpoints. Inner samples at t =
                    // i/pointCount take x and z from the straight line and height from the curve,
                    // scaled by twice the absolute height difference, above the lower endpoint.
                    // With pointCount 3 this gives the origin, one point at t = 1/3, and the
                    // destination.
                    if (i == 0)
                        reusedPoints.Add(pathingOrigin);
                    else if (i == pointCount - 1)
                        reusedPoints.Add(destinationPoint);
                    else
                    {
                        float timeElevation = (float)i / pointCount;
                        float elevationCurveValue = pathElevationCurve.Evaluate(timeElevation) * elevationAbsDifference * 2f;

                        Vector3 pointInterp = Vector3.Lerp(pathingOrigin, destinationPoint, timeElevation);
                        Vector3 pointInterpOffset = new Vector3(pointInterp.x, elevationBase + elevationCurveValue, pointInterp.z);
                        reusedPoints.Add(pointInterpOffset);
                    }

                    reusedNavLinks.Add(reusedNavLink);
                }

                // Recalculate path length

                pathLength = 0f;

                // Path length becomes the sum of the segment lengths between the curved points,
                // not the straight distance.
                for (int i = 1, iCount = reusedPoints.Count; i < iCount; i++)
                {
                    Vector3 dashPointStart = reusedPoints[i - 1];
                    Vector3 dashPointEnd = reusedPoints[i];
                    pathLength += Vector3.Distance(dashPointStart, dashPointEnd);

                    Vector3 deltaA = (dashPointEnd - dashPointStart);
                    Vector3 directionA = deltaA.normalized;

                    // The first segment's direction is added twice so that there is one direction
                    // per point.
                    if (i == 1)
                        reusedDirections.Add(directionA);

                    reusedDirections.Add(directionA);
                }
            }
            else
            {
                // If there are no valid elevation profile curves, upcoming dash is a straight line

                for (int i = 0; i <= pointCount; i++)
                {
                    // Straight-line fallback: pointCount + 1 evenly spaced points from origin to
                    // destination, all facing the flat heading; pathLength keeps the straight
                    // distance.
                    float time = (float) i / pointCount;
                    reusedPoints.Add(Vector3.Lerp(pathingOrigin, destinationPoint, time));
                    reusedDirections.Add(directionToTargetFlat);
                    reusedNavLinks.Add(reusedNavLink);
                }
            }

            // Render path

            if (reusedPoints.Count > 2)
            {
                for (int i = 1, iCount = reusedPoints.Count - 1; i < iCount; i++)
                {
                    // Debug lines, drawn in the editor's scene view only.
                    Debug.DrawLine(reusedPoints[i], reusedPoints[i - 1], Color.white);
                }
            }

            // CheckDashData supplies the conflict flag and the conflict bounds shown by the UI.
            MeleeUtility.CheckDashData(dataContainerAction, pathingOrigin, destinationPoint, out bool dashConflict, out float dashClosest, out Vector3 conflictMin, out Vector3 conflictMax);
            WorldUICombat.OnPaintedDashChange(reusedPoints, lighterPoint, notEnoughDashSpace, dashConflict, movementDistanceMin, movementDistanceMax, conflictMin, conflictMax);
            WorldUICombat.OnRangeDisplay(-1, 0, pathingOrigin, Vector3.zero, new Vector4(movementDistanceMin, movementDistanceMin, movementDistanceMax, movementDistanceMax), true);
            CIViewCombatMarkerMelee.ins.OnDashChange(destinationPoint, distance, movementDistanceMin, movementDistanceMax, lighterPoint, notEnoughDashSpace, dashConflict);
            // The timeline shows the dash at lastActionTime, including any shift made by the
            // overlap loop.
            CIViewCombatTimeline.ins.OnPaintedActionChange(linkedPersistentEntity.id.id, lastActionTime, dashDuration, dataContainerAction);

            // Assign validation status to input

            bool isDashValid = !dashConflict;
            // Validity depends only on the conflict check; out-of-window points were already moved
            // inside the window.
            input.isActionValidated = isDashValid;

            // Assign data if dash is valid

            if (isDashValid)
            {
                assignedPoints.Clear();
                assignedDirections.Clear();
                assignedNavLinks.Clear();
                assignedPoints.AddRange(reusedPoints);
                assignedDirections.AddRange(reusedDirections);
                assignedNavLinks.AddRange(reusedNavLinks);
                // The stored path also carries the dash time-remap curve and the measured path
                // length.
                input.ReplacePaintedPath(assignedPoints, assignedDirections, assignedNavLinks, animationCurveTimeRemap, pathLength);
                input.ReplacePaintedDataDash(dashOutDuration, dashAlignDuration);
            }
        }
    }
}
