/*
 * Reactive Entitas systems that pass changes in the unique input components on to the combat UI.
 * InputUILinkModeSync reacts to a new CombatUIMode: it clears planning state when returning to
 * unit selection and notifies the timeline, mode, cursor, world UI and time-control views.
 * InputUILinkPathPainting reacts to moved path paint endpoints by starting an asynchronous A* path
 * search. Its callback turns the finished path into painted points, directions, duration and a
 * prediction time target, then previews weapon range at the path end. InputUILinkWaitPainting
 * turns a painted target point into a wait duration based on distance, with the drawn direction
 * snapped. Both painting systems do nothing while the combat simulation runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Entitas;

using Sirenix.OdinInspector;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Animations;

using TMPro;
using PhantomBrigade.Combat;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Input.Components;
using Pathfinding;

namespace PhantomBrigade.Input.Systems
{
    /// <summary>
    /// Runs whenever CombatUIMode is added or replaced. Filter accepts every collected entity,
    /// since Execute only reads the unique mode from the context.
    /// </summary>
    public class InputUILinkModeSync : ReactiveSystem<InputEntity>
    {
        readonly CombatContext combat;
        readonly InputContext input;

        public InputUILinkModeSync(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            input = contexts.input;
        }

        protected override bool Filter(InputEntity entity)
        {
            return true;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            return context.CreateCollector(InputMatcher.CombatUIMode);
        }

        protected override void Execute(List<InputEntity> entities)
        {
            // Mode changes that arrive before the scenario is activated are ignored, so none of
            // the views below are notified.
            if (!combat.isScenarioActivated)
                return;

            var modeNew = input.combatUIMode.e;

            // Returning to unit selection drops the chosen equipment and action along with any
            // painted path, start time and duration, so the next action is planned from empty
            // input state.
            if (modeNew == CombatUIModes.Unit_Selection)
            {
                if (input.hasEquipmentSelection)
                    input.RemoveEquipmentSelection();

                if (input.hasSelectedAction)
                    input.RemoveSelectedAction();

                if (input.hasPaintedPath)
                    input.RemovePaintedPath();

                if (input.hasPaintedStartTime)
                    input.RemovePaintedStartTime();

                if (input.hasPaintedDuration)
                    input.RemovePaintedDuration();
            }

            CIViewCombatTimeline.ins.OnModeChange(modeNew);
            CIViewCombatExecution.ins.OnExecutionAvailabilityChange();

            CIViewCombatMode.ins.OnModeChange(modeNew);
            CIViewCombatModeOverlay.ins.OnModeChange(modeNew);
            CIViewCombatAction.ins.OnModeChange();

            GameCursorSystem.OnUIModeChange(modeNew);
            ScenarioUtility.RecheckConditionalHints();

            InputCombatTargetingUtility.ClearTempData();

            // Planning helpers stay visible in every mode except End, Undefined and Replay.
            bool planningActive = modeNew != CombatUIModes.End &&
                modeNew != CombatUIModes.Undefined &&
                modeNew != CombatUIModes.Replay;

            CIHelperVectorLines.SetVisible(planningActive);
            CIHelperWorldMarkers.SetPlanningMarkersVisible(planningActive);
            WorldUICombat.SetPlanningUIActive(planningActive);

            WorldUICombat.RefreshStateVisibility();
            WorldUICombat.OnRangeEnd(-1);
            
            CombatUITargeting.OnWorldCollision(IDUtility.invalidID);

            // Outside planning, the parameterless OnRangeEnd is called in addition to the
            // OnRangeEnd(-1) call above.
            if (!planningActive)
                WorldUICombat.OnRangeEnd();

            if (modeNew == CombatUIModes.Unit_Selection)
                CombatUIUtility.UnsetPaintedFlags();

            // Time control is entered only in Undefined and Replay; every other mode tries to
            // leave it.
            if (modeNew == CombatUIModes.Undefined || modeNew == CombatUIModes.Replay)
                CIViewCombatTimeControl.ins.TryEntry();
            else
                CIViewCombatTimeControl.ins.TryExit();

            ScenarioUtility.UpdateIsolines();
        }
    }

    /// <summary>
    /// Owns two Seeker objects, one per traversable tag set, which Initialize creates and TearDown
    /// destroys. They are published through UtilityPathRequests, and Execute and CancelSeeking call
    /// them from there, so Execute depends on Initialize having run first.
    /// </summary>
    public class InputUILinkPathPainting : ReactiveSystem<InputEntity>, IInitializeSystem, ITearDownSystem
    {
        readonly CombatContext combat;
        readonly InputContext input;

        GameObject openSeekerObject;
        GameObject restrictedSeekerObject;

        /// <summary>
        /// Endpoints of the most recent request. Unchanged endpoints start no new search, and
        /// PathCallback writes lastStart over the path's first point.
        /// </summary>
        Vector3 lastStart = Vector3.zero;
        Vector3 lastEnd = Vector3.zero;

        /// <summary>
        /// Buffers that are cleared and refilled on every successful path result and then handed to
        /// ReplacePaintedPath.
        /// </summary>
        List<Vector3> reusedPathPoints = new List<Vector3>();
        List<Vector3> reusedPathDirections = new List<Vector3>();
        List<Area.AreaNavLink> reusedPathLinks = new List<Area.AreaNavLink>();

        public InputUILinkPathPainting(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            input = contexts.input;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            return context.CreateCollector(Matcher<InputEntity>.AnyOf(InputMatcher.PathPaintOrigin, InputMatcher.PathPaintTarget));
        }

        protected override bool Filter(InputEntity entity)
        {
            return entity.hasPathPaintTarget || entity.hasPathPaintOrigin;
        }

        protected override void Execute(List<InputEntity> entities)
        {
            // Each guard below returns without starting a search: during simulation, outside
            // Path_Drawing mode, without a selected action, without a selected unit that has a
            // linked persistent entity, or when the action's painting type is not Path.
            if (combat.Simulating)
                return;

            if (input.combatUIMode.e != CombatUIModes.Path_Drawing)
                return;

            if (!input.hasSelectedAction)
                return;

            var combatEntity = IDUtility.GetSelectedCombatEntity();
            var linkedEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
            if (combatEntity == null || linkedEntity == null || !input.hasSelectedAction)
                return;

            var dataCore = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey).dataCore;
            if (dataCore.paintingType != PaintingType.Path)
                return;

            if (!input.hasPathPaintOrigin || !input.hasPathPaintTarget)
                return;

            // Endpoints identical to the last request are already covered by the running or
            // finished search.
            if (input.pathPaintOrigin.v == lastStart && input.pathPaintTarget.v == lastEnd)
                return;

            bool isMovementRestricted = combatEntity.isMovementRestricted;

            // Any search still pending on either seeker is cancelled before a search for the new
            // endpoints starts.
            if (!UtilityPathRequests.openPathSeeker.IsDone() || !UtilityPathRequests.restrictedPathSeeker.IsDone())
            {
                CancelSeeking();
            }

            Vector3 validPathStart = input.pathPaintOrigin.v;
            Vector3 validPathEnd = input.pathPaintTarget.v;

            // Adds a placeholder PaintedPath with null lists and zero length when none exists,
            // because PathCallback rejects results without one. lastEnd is set to Vector3.back so
            // it differs from the zero lastStart; both are overwritten after the request starts.
            if (!input.hasPaintedPath)
            {
                input.ReplacePaintedPath(null, null, null, null, 0);
                lastStart = Vector3.zero;
                lastEnd = Vector3.back;
            }

            // Units with restricted movement search with the restricted tag set. Both seekers
            // report to the same PathCallback.
            if (!isMovementRestricted)
                UtilityPathRequests.openPathSeeker.StartPath(validPathStart, validPathEnd, PathCallback);
            else
                UtilityPathRequests.restrictedPathSeeker.StartPath(validPathStart, validPathEnd, PathCallback);

            lastStart = validPathStart;
            lastEnd = validPathEnd;
        }

        void CancelSeeking()
        {
            if (!UtilityPathRequests.openPathSeeker.IsDone())
                UtilityPathRequests.openPathSeeker.CancelCurrentPathRequest(true);

            if (!UtilityPathRequests.restrictedPathSeeker.IsDone())
                UtilityPathRequests.restrictedPathSeeker.CancelCurrentPathRequest(true);
        }

        /// <summary>
        /// Runs when a seeker finishes its search. It rechecks mode, selection and action because
        /// these may have changed while the search ran. It also requires at least two path nodes.
        /// </summary>
        void PathCallback(Path path)
        {
            if (input.combatUIMode.e != CombatUIModes.Path_Drawing)
                return;

            if (path.error || !input.hasPaintedPath || !combat.hasUnitSelected || path.path == null || path.path.Count < 2)
                return;

            var combatEntity = IDUtility.GetSelectedCombatEntity();
            var linkedEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
            if (combatEntity == null)
                return;
            if (linkedEntity == null)
                return;
            if (!input.hasSelectedAction)
                return;

            // The first point is pinned to the requested origin instead of the start point the
            // search produced.
            path.vectorPath[0] = lastStart;

            var actionData = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
            if (actionData == null || actionData.dataMovement == null)
                return;

            var speedScalar = actionData.dataMovement.movementSpeedScalar;

            var lastActionFinishTime = ActionUtility.GetLastActionTime(combatEntity, true);
            // Prediction starts at the later of the current turn's start (turn index times turn
            // length) and the end of the unit's last planned action. For example, turn 3 with
            // length 5 starts at 15, so a last action ending at 17 gives 17.
            float validPredictionStart = Mathf.Max((combat.currentTurn.i * combat.turnLength.i), lastActionFinishTime);

            // Current speed is scaled by the action's movement scalar and floored at 1, which
            // keeps the walk-time division finite. For example, speed 4 with scalar 0.5 gives 2,
            // while speed 1 with scalar 0.5 is raised to 1.
            float speedCurrentFixed = combatEntity.movementSpeedCurrent.f;
            speedCurrentFixed *= speedScalar;
            if (speedCurrentFixed < 1f)
                speedCurrentFixed = 1f;

            reusedPathPoints.Clear();
            reusedPathDirections.Clear();
            reusedPathLinks.Clear();

            reusedPathPoints.AddRange(path.vectorPath);

            float points_pathLength = 0;

            // Sums the segment lengths and records one normalized direction per segment. The first
            // segment's direction is added twice, so there are as many directions as points; three
            // points give two segments and three directions.
            for (int i = 1, iCount = path.vectorPath.Count; i < iCount; i++)
            {
                var pA = path.vectorPath[i - 1];
                var pB = path.vectorPath[i];

                float distA = Vector3.Distance(pA, pB);
                points_pathLength += distA;

                var iDirectionFlat = (pB - pA).normalized;

                if (i - 1 == 0)
                    reusedPathDirections.Add(iDirectionFlat);

                reusedPathDirections.Add(iDirectionFlat);
            }

            // Walk time is path length divided by speed. A 12-unit path at speed 3 takes 4
            // seconds, so the prediction target lands 4 seconds after the prediction start.
            float timeWalk = points_pathLength / speedCurrentFixed;
            float predictionEnd = validPredictionStart + timeWalk;

            var allyMove = CombatUIUtility.IsUnitFriendly(combatEntity);

            combat.ReplacePredictionTimeTarget(predictionEnd);
            input.ReplacePaintedDuration(timeWalk);

            // Fills the reused links buffer from the path's nodes before it is stored in the
            // painted path and drawn.
            Area.AreaNavUtility.GetLinksFromNodePath(path, reusedPathLinks);

            input.ReplacePaintedPath(reusedPathPoints, reusedPathDirections, reusedPathLinks, null, points_pathLength);
            input.isActionValidated = true;

            CIHelperVectorLines.OnPaintedPathChange(path.vectorPath, reusedPathLinks, allyMove);
            CIViewCombatTimeline.ins.OnPaintedActionChange(linkedEntity.id.id, validPredictionStart, timeWalk, actionData);

            // Picks a weapon for the range preview. The right equipment slot is tried first, then
            // the left. Parts tagged defensive or melee, or parts that are destroyed, wrecked or
            // not functional, are skipped.
            var equipment = EquipmentUtility.GetPartInUnit(linkedEntity, "equipment_right");

            if (equipment != null)
            {
                if ((EquipmentUtility.IsPartTaggedAs(equipment, "type_defensive") || EquipmentUtility.IsPartTaggedAs(equipment, "type_melee")) ||
                    equipment.isDestroyed || equipment.isWrecked || !equipment.isFunctional)
                {
                    equipment = null;
                }
            }

            if (equipment == null)
                equipment = EquipmentUtility.GetPartInUnit(linkedEntity, "equipment_left");

            if (equipment != null)
            {
                if ((EquipmentUtility.IsPartTaggedAs(equipment, "type_defensive") || EquipmentUtility.IsPartTaggedAs(equipment, "type_melee")) ||
                    equipment.isDestroyed || equipment.isWrecked || !equipment.isFunctional)
                {
                    equipment = null;
                }
            }

            // Range is previewed at the path's last point, raised by the unit's center offset.
            if (equipment != null)
            {
                var snapLocation = path.vectorPath[path.vectorPath.Count - 1];
                snapLocation += UnitUtilities.GetCenterOffset(combatEntity);
                WorldUICombat.OnRangeDisplay(-1, 0, snapLocation, equipment);
            }
        }

        /// <summary>
        /// Creates both seeker objects, gives each its traversable tags from sim data, and shares
        /// one StartEndModifier whose start and end exactness also come from sim data.
        /// DontDestroyOnLoad keeps both objects alive across scene loads.
        /// </summary>
        public void Initialize()
        {
            openSeekerObject = new GameObject("Player Open Path Seeker");
            restrictedSeekerObject = new GameObject("Player Restricted Path Seeker");

            UtilityPathRequests.openPathSeeker = openSeekerObject.AddComponent<Seeker>();
            UtilityPathRequests.restrictedPathSeeker = restrictedSeekerObject.AddComponent<Seeker>();

            UtilityPathRequests.openPathSeeker.traversableTags = DataShortcuts.sim.openPathTags;
            UtilityPathRequests.restrictedPathSeeker.traversableTags = DataShortcuts.sim.restrictedPathTags;

            StartEndModifier startEndModifier = new StartEndModifier();
            startEndModifier.exactEndPoint = DataShortcuts.sim.pathEndPointExactness;
            startEndModifier.exactStartPoint = DataShortcuts.sim.pathStartPointExactness;

            UtilityPathRequests.openPathSeeker.startEndModifier = startEndModifier;
            UtilityPathRequests.restrictedPathSeeker.startEndModifier = startEndModifier;

            GameObject.DontDestroyOnLoad(openSeekerObject);
            GameObject.DontDestroyOnLoad(restrictedSeekerObject);
        }

        /// <summary>
        /// Destroys the two seeker objects created in Initialize.
        /// </summary>
        public void TearDown()
        {
            GameObject.Destroy(openSeekerObject);
            GameObject.Destroy(restrictedSeekerObject);
        }
    }

    /// <summary>
    /// Reacts to TargetPaintPoint in Wait_Drawing mode. The distance from the unit's position at
    /// the end of its last action to the painted point sets the wait duration, which is shown on
    /// the timeline, vector lines and targeting marker.
    /// </summary>
    public class InputUILinkWaitPainting : ReactiveSystem<InputEntity>
    {
        readonly CombatContext combat;
        readonly InputContext input;

        public InputUILinkWaitPainting(Contexts contexts) : base(contexts.input)
        {
            combat = contexts.combat;
            input = contexts.input;
        }

        protected override bool Filter(InputEntity entity)
        {
            return true;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            return context.CreateCollector(InputMatcher.TargetPaintPoint);
        }

        protected override void Execute(List<InputEntity> entities)
        {
            if (combat.Simulating)
                return;

            if (input.combatUIMode.e != CombatUIModes.Wait_Drawing || !input.hasTargetPaintPoint)
                return;

            var combatEntity = IDUtility.GetSelectedCombatEntity();
            var linkedEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
            if (combatEntity == null || linkedEntity == null)
                return;

            if (!input.hasSelectedAction)
                return;

            var actionData = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
            if (actionData == null)
                return;

            float lastActionFinishTime = ActionUtility.GetLastActionTime(combatEntity, true);
            // Position at the moment the last planned action finishes, so the wait line starts
            // where the unit will be at that time.
            PathUtility.GetProcessedPathDataAtTime(combatEntity, lastActionFinishTime, out var trackedPosition, out var trackedForward, out _, out _, out _, null);

            Vector3 pointTarget = input.targetPaintPoint.v;
            float rangeMax = Vector3.Distance(trackedPosition, pointTarget);
            // Distance is rounded to a whole number; 7.6 becomes 8.
            rangeMax = Mathf.RoundToInt(rangeMax);

            Vector3 directionRaw = UtilityVector3.Flatten(Utilities.GetDirection(trackedPosition, pointTarget));
            Vector3 direction = Quaternion.LookRotation(directionRaw).eulerAngles;
            // Yaw is rounded to a multiple of 5 degrees, and the rounded value is used only when
            // it is a multiple of 45; otherwise the raw yaw stays. For example, 88 rounds to 90
            // and snaps, while 62 rounds to 60 and the raw 62 is kept.
            int directionRounded = Mathf.RoundToInt(direction.y / 5) * 5;
            float directionSnapped = (directionRounded % 45 == 0) ? (directionRounded) : (direction.y);

            Vector3 directionAligned = (Quaternion.Euler(0, directionSnapped, 0) * Vector3.forward);
            // The drawn target is rebuilt along the chosen direction at the rounded distance, so
            // the line matches the duration shown.
            pointTarget = trackedPosition + directionAligned * rangeMax;

            // Duration is the rounded distance times a sim scalar. The prediction target adds this
            // duration to the last action's finish time, not to the turn start.
            float predictionEnd = rangeMax * DataShortcuts.sim.paintToSecondsScalar;

            bool allyMove = CombatUIUtility.IsUnitFriendly(combatEntity);

            input.ReplacePaintedDuration(predictionEnd);
            combat.ReplacePredictionTimeTarget(lastActionFinishTime + predictionEnd);

            CIHelperVectorLines.OnPaintedWaitChange(trackedPosition, pointTarget, allyMove);
            CIViewCombatTimeline.ins.OnPaintedActionChange(linkedEntity.id.id, lastActionFinishTime, predictionEnd, actionData);
            CIViewCombatMarkerTargeting.ins.OnWaitPainting(rangeMax, predictionEnd);
        }
    }
}
