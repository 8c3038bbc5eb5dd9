/*
 * Reactive Entitas systems keep combat state and the combat UI in step with simulation changes.
 * Most of them fire when the Simulating flag is removed from a combat entity, which marks the end
 * of an execution phase. They then dispose finished actions, snap units to their end positions,
 * clear per-turn unit flags, push scenario state markers to the world UI, request AI replanning
 * and return the interface to planning mode. The other systems react to the scenario allowing
 * execution, to unit position changes and to sensor movement, and forward these to static UI views
 * reached through their `ins` singletons. The systems share no fields with each other and
 * communicate only through the Entitas contexts and those views.
 */
using Entitas;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using PhantomBrigade.Data;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Game.Systems;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Runs at the end of execution in three passes: it disposes extrapolated movement actions,
    /// snaps each unit to its projected transform at the end of simulation time, then disposes
    /// actions that end at or before the turn boundary, trims wait actions that cross it, and trims
    /// past movement for every unit.
    /// </summary>
    public class CombatExecutionEndLateSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        /// <summary>
        /// A group rather than a collector: it holds every action entity that has an owner, and its
        /// contents are copied once per run.
        /// </summary>
        private IGroup<ActionEntity> actionCollector;

        /// <summary>
        /// Positioned units that are not destroyed, hidden or still landing; both the snapping pass
        /// and the path trimming pass iterate over it.
        /// </summary>
        private readonly IGroup<CombatEntity> groupUnits;
        /// <summary>
        /// Reused buffer handed to GetEntities, so each run refills the same list instead of
        /// allocating a new one.
        /// </summary>
        private readonly List<CombatEntity> unitBuffer = new List<CombatEntity>();

        public CombatExecutionEndLateSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            actionCollector = contexts.action.GetGroup(ActionMatcher.ActionOwner);

            groupUnits = combat.GetGroup(CombatMatcher
                .AllOf(CombatMatcher.UnitTag, CombatMatcher.Position)
                .NoneOf(CombatMatcher.Destroyed, CombatMatcher.Hidden, CombatMatcher.LandingData));
        }

        /// <summary>
        /// Fires for every entity that loses Simulating. Filter accepts every entity, and Execute
        /// never reads the collected list, so any such removal causes exactly one full pass.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Simulating.Removed());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Also mark actions that have their duration at an end as disposed since simulation has ended and they can't influence AI simulation anymore

            #region Condition Check and Information

            if (!IDUtility.IsGameState("combat"))
            {
                return;
            }

            // Snapshot array: both action loops below walk the same set, even though they set
            // flags on those actions along the way.
            var actions = actionCollector.GetEntities();

            #endregion

            #region Action Disposal
            
            foreach (ActionEntity action in actions)
            {
                // Extrapolated movement is disposed whatever its timing; every other action is
                // left for the time check further down.
                if (!action.isMovementExtrapolated)
                {
                    continue;
                }

                action.isDisposed = true;
            }

            #endregion

            #region Part 3 - Snap Units to Final Positions

            var currentTurn = combat.currentTurn.i;
            var simulationTimeEnd = combat.simulationTime.f;
            // Boundary in simulation time, computed as turn index times turn length; turn 3 with a
            // length of 5 gives 15. It is passed to SplitWaitActions as its turnStartTime.
            var turnCutoff = combat.currentTurn.i * combat.turnLength.i;

            int count = 0;
            List<CombatEntity> unitsCombat = groupUnits.GetEntities(unitBuffer);
            for (int i = 0, iSize = unitsCombat.Count; i < iSize; i++)
            {
                CombatEntity unitCombat = unitsCombat[i];
                // Composite-linked units skip the snap but still have their past movement trimmed
                // in the later loop.
                if (unitCombat.hasUnitCompositeLink)
                {
                    continue;
                }

                // Evaluates the planned path at the simulation end time; only the position is
                // applied, and the rotation output is ignored.
                PathUtility.GetProjectedTransformAtTime(unitCombat, simulationTimeEnd, out var unitPositionEnd, out var unitRotationEnd);
                TriggerEventDelegates.ForceUnitPosition(unitCombat, unitPositionEnd);
                // Taken after forcing the position, so the replay snapshot records the snapped
                // location.
                CombatReplayHelper.OnUnitSnapshot(unitCombat);
            }

            #endregion

            #region Part 4 - Clean Up Entities

            for (int index = 0; index < actions.Length; index++)
            {
                ActionEntity action = actions[index];

                float timeStart = action.startTime.f;
                float timeEnd = timeStart + action.duration.f;
                // Counts as ended when the end is before the boundary or roughly equal to it, so
                // float drift at the edge still disposes the action; start 13.2 plus duration 1.8
                // gives 15.0, which matches a cutoff of 15.
                bool actionEnded = timeEnd < turnCutoff || UtilityMath.RoughlyEqual(timeEnd, turnCutoff);
                if (actionEnded)
                {
                    CombatEntity actorCombat = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                    if (actorCombat != null)
                    {
                        PersistentEntity actorID = IDUtility.GetLinkedPersistentEntity(actorCombat);
                        string actorName = actorID.nameInternal.s;
                    }
                    
                    action.isDisposed = true;
                    count += 1;
                }

                // Called for every action; the ones just disposed return at once inside, so only
                // actions still running past the boundary can be trimmed.
                SplitWaitActions(action, timeEnd, turnCutoff);
            }

            for (int index = 0, size = unitsCombat.Count; index < size; index++)
            {
                CombatEntity unitCombat = unitsCombat[index];
                // Runs for all units in the snapshot, including composite-linked ones that were
                // not snapped.
                PathUtility.TrimPastMovement(unitCombat);
            }

            // The pause view may not exist, so it is refreshed only when present.
            if (CIViewPauseRoot.ins != null)
            {
                CIViewPauseRoot.ins.RefreshPauseState();
            }

            #endregion
        }

        /// <summary>
        /// Trims an undisposed wait-painted action that began at or before turnStartTime so that it
        /// starts exactly there and lasts only the remaining time. For example, start 12, end 18
        /// and boundary 15 give start 15 and duration 3. Any failed guard, or a remainder under
        /// 0.5, leaves the action unchanged rather than disposing it.
        /// </summary>
        public static void SplitWaitActions(ActionEntity action, float actionEndTime, float turnStartTime)
        {
            if (action.isDisposed)
            {
                return;
            }

            // An action starting after the boundary already lies entirely on the new side, so
            // there is nothing to trim.
            if (action.startTime.f > turnStartTime)
            {
                return;
            }

            if (!action.hasDataLinkAction)
            {
                return;
            }

            // The null-conditional chain returns null when the link carries no data block, and the
            // next guard handles that.
            DataBlockActionCore dataCore = action.dataLinkAction?.data?.dataCore;
            if (dataCore == null)
            {
                return;
            }

            if (dataCore.paintingType != PaintingType.Wait)
            {
                return;
            }

            float duration = actionEndTime - turnStartTime;
            // A remainder shorter than this is not worth keeping as a split, so the original
            // timing stays.
            const float durationMin = 0.5f;
            if (duration < durationMin)
            {
                return;
            }

            action.ReplaceStartTime(turnStartTime);
            action.ReplaceDuration(duration);
        }
    }

    #region Bonus Systems

    // Resets a variety of things when combat execution is over
    public class CombatExecutionEndSystem : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly PersistentContext persistent;

        /// <summary>
        /// Static, so every instance shares whichever group the most recent constructor built.
        /// </summary>
        static IGroup<CombatEntity> unitsCombatGroup;

        readonly IGroup<PersistentEntity> unitsPersistentGroup;

        public CombatExecutionEndSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;

            unitsCombatGroup = combat.GetGroup(CombatMatcher
                .AllOf(CombatMatcher.UnitTag, CombatMatcher.ContextLinkPersistent)
                .NoneOf(CombatMatcher.Destroyed));

            unitsPersistentGroup = persistent.GetGroup(PersistentMatcher
                .AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Simulating.Removed());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        static Dictionary<int, Vector3> combatUnitPositionsFiltered = new Dictionary<int, Vector3>();
        static List<int> combatUnitsToExtract = new List<int>();

        /// <summary>
        /// Requires the combat game state and a current scenario step. Without a step it logs a
        /// warning and stops before any reset runs, including the activation history reset.
        /// </summary>
        protected override void Execute(List<CombatEntity> entities)
        {
            if (!IDUtility.IsGameState("combat"))
            {
                return;
            }

            // Both the scenario and its step must exist, because the step's transition mode is
            // read below.
            if (ScenarioUtility.GetCurrentScenarioAndStep(out var scenarioStep) == null || scenarioStep == null)
            {
                Debug.LogWarning($"Failed to check whether scenario requires transition refresh after execution: no current scenario or current step");
                return;
            }

            EquipmentActionSystem.ResetActivationHistory();

            int turn = combat.currentTurn.i;
            float simulationTimeEnd = combat.simulationTime.f;
            // The scenario refresh context, the transition flag and the state position markers are
            // all skipped on turn 0.
            if (turn > 0)
            {
                CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnExecutionEnd);

                // A transition refresh is requested only when the step evaluates its transitions
                // on execution end.
                if (scenarioStep.transitions != null && scenarioStep.transitions.transitionMode == ScenarioTransitionEvaluation.OnExecutionEnd)
                    combat.isScenarioTransitionRefresh = true;

                // Each scoped state pushes a world position to WorldUICombat. Location states use
                // the area point named in scenarioStateLocations. Other states use the target unit
                // or target position of each unit check's planned action.
                foreach (KeyValuePair<string, ScenarioStateScopeMetadata> kvp in combat.scenarioStateScope.s)
                {
                    string key = kvp.Key;
                    ScenarioStateScopeMetadata meta = kvp.Value;

                    DataBlockScenarioState rootBlockState = ScenarioUtility.GetStateDefinition(key);
                    if (rootBlockState == null)
                        continue;

                    if (rootBlockState.location != null)
                    {
                        // A state with no assigned location key in that map produces no marker.
                        SortedDictionary<string, string> stateLocations = combat.hasScenarioStateLocations ? combat.scenarioStateLocations.s : null;
                        if (stateLocations != null && stateLocations.ContainsKey(key))
                        {
                            string locationKey = stateLocations[key];
                            DataBlockAreaLocation location = ScenarioUtility.GetLocationFromCurrentArea(locationKey);
                            if (location != null)
                            {
                                Vector3 value = location.point;
                                WorldUICombat.OnStatePosition(key, value);
                            }
                        }
                    }
                    else if (rootBlockState.unitChecks != null && rootBlockState.unitChecks.Count > 0)
                    {
                        // Every check that has a planned action reports in turn, so when one state
                        // has several checks, OnStatePosition is called once for each of them
                        // under the same key.
                        foreach (DataBlockScenarioSubcheckUnitCounted unitCheck in rootBlockState.unitChecks)
                        {
                            DataBlockScenarioSubcheckUnitAction actionCheckOrNull = unitCheck.actionPlanned;
                            if (actionCheckOrNull == null)
                                continue;

                            if (actionCheckOrNull.targetUnit != null)
                            {
                                // The target is resolved by internal name to its persistent entity
                                // and then to its linked combat entity; no marker is sent when
                                // there is no combat counterpart.
                                PersistentEntity unitPersistentTarget = IDUtility.GetPersistentEntity(actionCheckOrNull.targetUnit.nameInternal);
                                CombatEntity unitCombatTarget = IDUtility.GetLinkedCombatEntity(unitPersistentTarget);
                                if (unitCombatTarget != null)
                                {
                                    Vector3 value = unitCombatTarget.position.v;
                                    WorldUICombat.OnStatePosition(key, value);
                                }
                            }
                            else if (actionCheckOrNull.targetPosition != null)
                            {
                                Vector3 value = actionCheckOrNull.targetPosition.position;
                                WorldUICombat.OnStatePosition(key, value);
                            }
                        }
                    }
                }
            }

            // The event log and scenario status views are refreshed after the state markers are
            // sent, and this happens on every turn, including turn 0.
            CIViewCombatEventLog.ins.TryEntryIfNeeded();
            CIViewCombatScenarioStatus.ins.TryEntry();
            CIViewCombatScenarioStatus.ins.Refresh();

            // Water settings are read once per run, not once per unit.
            var settingsSim = DataShortcuts.sim;
            bool usingWaterCheck = settingsSim.fieldStatusFromWater;
            bool immediateWaterCheck = settingsSim.fieldStatusImmediateWater;
            foreach (var unitCombat in unitsCombatGroup)
            {
                // Pending AI control is converted only for visible units; a hidden unit keeps the
                // pending flag until a later execution end finds it visible.
                if (!unitCombat.isHidden && unitCombat.isAIControllableNextTurn)
                {
                    Debug.Log($"Making unit {IDUtility.ToLog(unitCombat)} AI controllable due to delayed control flag");
                    unitCombat.isAIControllableNextTurn = false;
                    unitCombat.isAIControllable = true;
                }

                if (unitCombat.isMovementRepairScheduled)
                {
                    unitCombat.isMovementRepairScheduled = false;
                }

                // The AI flag and repair flag handling above applies to every unit in the group,
                // while the soaking logic needs an active unit and the water setting to be
                // enabled.
                if (!ScenarioUtility.IsUnitActive(IDUtility.GetLinkedPersistentEntity(unitCombat), unitCombat, true, true, true) || !usingWaterCheck)
                    continue;

                bool inWaterField = ScenarioUtility.IsUnitTagged(unitCombat, "in_field_water");

                // With immediate checking, a unit that was in water at any point during the turn
                // also counts. That tag is consumed here so the next turn starts clear.
                if (!inWaterField && immediateWaterCheck)
                {
                    if (ScenarioUtility.IsUnitTagged(unitCombat, "in_field_water_during_turn"))
                    {
                        ScenarioUtility.ChangeUnitScenarioTag(unitCombat, "in_field_water_during_turn", false);
                        inWaterField = true;
                    }
                }

                if (inWaterField)
                {
                    // Applied once per execution end for each qualifying unit, with a value of 5.
                    UnitStatusUtility.AddStatus(unitCombat, "timed_soaked", UnitStatusSource.Action, 5f);
                }
            }

            // Three or more enemy takedowns in one turn unlock the achievement; the counter is
            // reset to 0 whenever it exists, whether or not the threshold was met.
            if (combat.hasTotalEnemiesDestroyedThisTurn)
            {
                if (combat.totalEnemiesDestroyedThisTurn.i >= 3)
                {
                    AchievementHelper.UnlockAchievement("multi_takedown");
                }
                combat.ReplaceTotalEnemiesDestroyedThisTurn(0);
            }
        }
    }

    /// <summary>
    /// At the end of execution it asks the AI to fully replan, but only while combat is unresolved
    /// and a scenario key is set.
    /// </summary>
    public class CombatScenarioConditionsSystem : ReactiveSystem<CombatEntity>
    {
        private readonly PersistentContext persistent;
        private readonly CombatContext combat;
        private readonly InputContext input;

        private readonly IGroup<PersistentEntity> unitsInCombatGroup;

        public CombatScenarioConditionsSystem(Contexts contexts) : base(contexts.combat)
        {
            persistent = contexts.persistent;
            input = contexts.input;
            combat = contexts.combat;
            unitsInCombatGroup = persistent.GetGroup(PersistentMatcher
                .AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Simulating.Removed());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            if (persistent.hasCombatResolved || !persistent.hasCombatScenarioKey)
                return;

            // Reached through the shared Contexts instance rather than a stored field; the AI
            // systems act on the flag later.
            Contexts.sharedInstance.aI.isFullReplanningRequest = true;
        }
    }

    public class CombatTurretAutoSurrenderSystem : ReactiveSystem<CombatEntity>
    {
        CombatContext combat;
        PersistentContext persistent;

        readonly IGroup<PersistentEntity> unitsInCombatGroup;

        private List<CombatEntity> turretCombatEntities = new List<CombatEntity>();

        public CombatTurretAutoSurrenderSystem(Contexts contexts) : base(contexts.combat)
        {
            persistent = contexts.persistent;
            combat = contexts.combat;
            unitsInCombatGroup = persistent.GetGroup(PersistentMatcher
                .AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Simulating.Removed());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            
        }
    }
    #endregion

    // Notifies the execution view when the scenario starts or stops allowing execution
    public class CombatUILinkExecution : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        public CombatUILinkExecution(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Fires on both addition and removal, so the view is notified of every change in
            // either direction.
            return context.CreateCollector(CombatMatcher.ScenarioAllowingExecution.AddedOrRemoved());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            CIViewCombatExecution.ins.OnExecutionAvailabilityChange();
        }
    }

    /// <summary>
    /// Updates in-world markers if they should be shown
    /// </summary>
    public class CombatUILinkInWorldMarkers : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly PersistentContext persistent;
        readonly InputContext input;

        public CombatUILinkInWorldMarkers(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Only unit entities that have a persistent link are passed on.
            return entity.isUnitTag && entity.hasContextLinkPersistent;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // A change to either the live or the projected position queues the unit.
            return context.CreateCollector(CombatMatcher.AnyOf(CombatMatcher.ProjectedPosition, CombatMatcher.Position));
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                
                PersistentEntity persistentProvider = IDUtility.GetLinkedPersistentEntity(entity);
                // Markers are updated only for active units that are present and not wrecked,
                // destroyed or hidden, and that have both a projected position and a projected
                // rotation.
                if (persistentProvider == null || persistentProvider.isWrecked || entity.isDestroyed || entity.isHidden || !entity.hasProjectedPosition || !entity.hasProjectedRotation || !ScenarioUtility.IsUnitActive(persistentProvider, entity))
                    continue;

                CIHelperWorldMarkers.OnUnitChange(entity);
            }
        }
    }

    // Handles in-world timeline scrubbing by hovering over planned unit paths with the sensor
    public class CombatUILinkInWorldScrubbing : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// Global switch; when false, sensor moves never start or end a scrub.
        /// </summary>
        public static bool scanEnabled = true;
        /// <summary>
        /// When true and a unit is selected, that unit's id is passed as idToSkip to the path
        /// search.
        /// </summary>
        public static bool scanOnlySelection = false;

        readonly CombatContext combat;
        readonly InputContext input;
        readonly GameContext game;
        readonly ActionContext actionContext;

        public CombatUILinkInWorldScrubbing(Contexts contexts) : base (contexts.combat)
        {
            game = contexts.game;
            combat = contexts.combat;
            input = contexts.input;
            actionContext = contexts.action;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Every change to the sensor component, which moves with the pointer, triggers a scan.
            return context.CreateCollector(CombatMatcher.AllOf(CombatMatcher.Sensor));
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSensor;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            if (!scanEnabled)
            {
                return;
            }

            // Each guard below returns without ending an active scrub, so the timeline keeps
            // whatever scrubbing state it already had.
            if (game.isUIObstructingSensor || game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
            {
                return;
            }

            if (!input.hasCombatUIMode || (input.combatUIMode.e != CombatUIModes.Unit_Selection && input.combatUIMode.e != CombatUIModes.Time_Placement))
            {
                return;
            }

            if (CombatReplayHelper.IsReplayActive())
            {
                return;
            }

            #region Raycast Check
            if (!ScenarioUtility.predictionEnabled)
            {
                return;
            }

            if (!CIViewLoader.IsGameplayUIVisible())
            {
                return;
            }

            if (CIViewCombatAction.ins.IsEntered() && CIViewCombatAction.ins.IsContextOpen())
            {
                return;
            }

            if (combat.hasUnitTargeted)
            {
                return;
            }

            // A unit under the pointer takes priority over path scrubbing.
            CombatEntity entityTarget = InputCombatTargetingUtility.GetCombatEntityAtPointer(out bool querySuccessful, false, false, true);
            if (entityTarget != null)
            {
                return;
            }
            #endregion

            int idToSkip = IDUtility.invalidID;
            if (scanOnlySelection)
            {
                var entityCombatSelected = IDUtility.GetSelectedCombatEntity();
                if (entityCombatSelected != null)
                {
                    idToSkip = entityCombatSelected.id.id;
                }
            }

            // Finds the planned path closest to the sensor position, with 4 as the search value.
            // It returns the owning actor, the action and the fraction of that action's path
            // covered at that point.
            CIHelperVectorLines.IsPathAvailableAtLocation(combat.sensor.position, 4f, idToSkip, out int actorID, out int actionID, out float percentCoverage, out Vector3 positionPathClosest);
            
            ActionEntity action = actionContext.GetEntityWithId(actionID);
            // No path was hit, or the hit action has no timing or path, so scrubbing ends here.
            if (action == null || !action.hasStartTime || !action.hasDuration || !action.hasMovementPath)
            {
                CIViewCombatTimeline.ins.OnInWorldScrubbingEnd();
                return;
            }
            else
            {
                CIViewCombatTimeline.ins.OnInWorldScrubbingStart();
            }
            
            float actionStartTime = action.startTime.f;
            float actionDuration = action.duration.f;
            float actionEndTime = actionStartTime + actionDuration;
            // Maps the path fraction to a time; start 10, duration 4 and coverage 0.25 give 11.
            float simulationTimeTarget = Mathf.Lerp(actionStartTime, actionEndTime, percentCoverage);

            bool placementMode = input.combatUIMode.e == CombatUIModes.Time_Placement;
            // The stored target is clamped to the current turn, and the clamp is told whether
            // placement mode is active.
            combat.ReplacePredictionTimeTarget(CombatUtilities.ClampTimeInCurrentTurn(simulationTimeTarget, placementMode));

            if (input.combatUIMode.e == CombatUIModes.Time_Placement)
            {
                var entityCombatSelected = IDUtility.GetCombatEntity(combat.unitSelected.id);
                var entityPersistentSelected = IDUtility.GetLinkedPersistentEntity(entityCombatSelected);
                if (entityCombatSelected == null || entityPersistentSelected == null || !input.hasSelectedAction)
                {
                    return;
                }
                var blockAction = DataMultiLinkerAction.GetEntry(input.selectedAction.lookupKey);
                if (blockAction == null)
                {
                    return;
                }

                float paintedActionDuration = DataHelperAction.GetPaintedActionDuration(blockAction, entityPersistentSelected);
                // The painted preview receives the unclamped target time, not the value stored
                // just above.
                CIViewCombatTimeline.ins.OnPaintedActionChange(entityPersistentSelected.id.id, simulationTimeTarget, paintedActionDuration, blockAction);
            }
        }
    }

    /// <summary>
    /// Syncs overlay indicators with latest positions
    /// </summary>
    public class CombatUILinkOverlayMarkers : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly PersistentContext persistent;

        public CombatUILinkOverlayMarkers(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Other entities, not necessarily units, may have position as well
            return entity.hasPosition && entity.hasContextLinkPersistent && entity.isUnitTag;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // A change in the center point also refreshes overlays, because the offset added below
            // depends on it.
            return context.CreateCollector(CombatMatcher.AnyOf(CombatMatcher.Position, CombatMatcher.ProjectedPosition, CombatMatcher.LocalCenterPoint));
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // During execution the live position is used; during planning the projected one is
            // used.
            bool simulating = combat.Simulating;
            int idSelected = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;
            
            float timePrediction = combat.predictionTime.f;

            for (int u = 0; u < entities.Count; u++)
            {
                var combatEntity = entities[u];
                int idUnit = combatEntity.id.id;
                var unitPosition = simulating ? combatEntity.position.v : combatEntity.projectedPosition.v;
                
                if (combatEntity.hasLandingData && combatEntity.hasArrivalTime)
                {
                    // A landing unit is drawn at its final landing spot until the prediction time
                    // is 3 or more past its arrival. With arrival 10, a prediction time of 12
                    // gives 0.67, which uses the landing spot, while 14 gives 1.33, which falls
                    // back to the normal position.
                    float timePredictionToArrival = (timePrediction - combatEntity.arrivalTime.f) / 3f;
                    if (timePredictionToArrival < 1)
                    {
                        unitPosition = combatEntity.landingData.positionFinal;
                    }
                }
                
                #region Center Point
                
                if (combatEntity.hasLocalCenterPoint)
                {
                    // Added after the landing override, so the center offset applies in both
                    // cases.
                    unitPosition += UnitUtilities.GetCenterOffset(combatEntity);
                }
                #endregion
                
                CIHelperOverlays.OnUnitPositionUpdate(idUnit, unitPosition);
                if (idUnit == idSelected)
                {
                    // Only the selected unit's movement refreshes the action panel.
                    CIViewCombatAction.ins.OnSelectedUnitPositionUpdate();
                }
            }
        }
    }

    public class CombatUILinkSimulationEnd : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly InputContext input;

        readonly ActionContext actionContext;
        IGroup<ActionEntity> actionCollector;
        IGroup<CombatEntity> unitCollector;

        public CombatUILinkSimulationEnd(Contexts contexts) : base ( contexts.combat)
        {
            combat = contexts.combat;
            input = contexts.input;

            actionContext = contexts.action;
            actionCollector = actionContext.GetGroup(ActionMatcher.ActionOwner);
            unitCollector = combat.GetGroup(CombatMatcher.UnitTag);
        }

        protected override bool Filter(CombatEntity entity)
        {
            // The trigger already requires Simulating to have been removed; this drops entities
            // that regained it before the system ran.
            return !entity.Simulating;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Simulating.Removed());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Revert input mode
            float timeEnd = combat.simulationTime.f;
            input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
            // Prediction time and its target are both set to the time where execution stopped, so
            // planning resumes from the final state.
            combat.ReplacePredictionTime(timeEnd);
            combat.ReplacePredictionTimeTarget(timeEnd);
            combat.isMusicRefreshRequired = true;

            CombatReplayHelper.OnExecutionEnd();

            CIViewCombatTimeline.ins.RedrawHeat(null);

            CombatUIUtility.SwitchToPlanningMode();
            
            DataHelperLoading.OnCombatExecutionEnd();
            
            WorldUICombat.OnRangeEnd(IDUtility.invalidID, IDUtility.invalidID);
            
            CIControllerCombat.OnAnyUnitSimulationChange(false);
            
            // Every entity tagged as a unit, including destroyed or hidden ones, has its execution
            // history refreshed.
            var units = unitCollector.GetEntities();
            foreach (var unit in units)
            {
                CombatUtilities.RefreshExecutionHistory(unit, true);
            }

            var scenario = ScenarioUtility.GetCurrentScenario(true);
            // Only volume states marked visible in the world are redrawn after execution.
            if (scenario.statesProc != null)
            {
                foreach (var kvp in scenario.statesProc)
                {
                    var block = kvp.Value;
                    if (block != null && block.volume != null)
                    {
                        if (block.volume.visibleInWorld)
                        {
                            WorldUICombat.OnStateVolumeChange(kvp.Key);
                        }
                    }
                }
            }
        }
    }
}
