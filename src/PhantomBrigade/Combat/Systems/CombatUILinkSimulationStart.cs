/*
 * Switches the combat UI from planning into simulation when a combat entity gains Simulating, then
 * prepares every unit for playback. It first closes planning panels, clears targeting and range or
 * strike visuals, sets the input mode to Simulating and records the unscaled time at turn start.
 * Only when prediction is enabled does it walk all units. For each unit it banks the damage taken
 * into stats, clears the execution history, hides the projection and counts planned actions and
 * movement distance for friendly units. For a mech whose last move ends at the turn boundary, it
 * adds an extra movement action flagged as extrapolated, starting where that move ends.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;
using PhantomBrigade.Game.Systems;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkSimulationStart : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly InputContext input;
        readonly ActionContext actionContext;

        /// <summary>
        /// Group of every UnitTag entity, so Execute can visit all units and not just the entity
        /// that began simulating.
        /// </summary>
        IGroup<CombatEntity> unitCollector;

        public CombatUILinkSimulationStart(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            input = contexts.input;
            actionContext = contexts.action;

            unitCollector = combat.GetGroup(CombatMatcher.UnitTag);
        }

        /// <summary>
        /// Drops entities that lost Simulating again before this system ran.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return entity.Simulating;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.Simulating.Added());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // currentTurn is treated as 1-based, so turnEnd is turnLength times currentTurn: turn
            // 3 with length 5 gives index 2 and turnEnd 15.
            int index = Contexts.sharedInstance.combat.currentTurn.i - 1;
            float turnEnd = Contexts.sharedInstance.combat.turnLength.i * (index + 1);
            float timeOfSimulationStart = Contexts.sharedInstance.combat.simulationTime.f;

            PostprocessingHelper.SetOutlineTarget();
            CIHelperVectorLines.SetVisible(false);

            // The entities list is never read, so this teardown runs once per batch however many
            // entities triggered it.
            CIViewCombatTimeline.ins.OnExecutionStart();
            CIViewCombatAction.ins.TryExit();
            CIHelperOverlays.OnSimulationStart();
            CIViewBaseCustomizationInfo.ins.TryExit();
            CIViewCombatScenarioStatus.ins.TryExit();
            CIViewCombatEventLog.ins.TryExit();

            InputCombatTargetingUtility.Cleanup();
            WorldUICombat.OnRangeEnd();
            WorldUICombat.OnStrikeEnd();

            // Uses the simulation time captured above as the cutoff for clearing strike jobs.
            CombatStrikeHelper.ins.TryClearingCompletedJobs(timeOfSimulationStart);
            DataHelperLoading.OnCombatExecutionStart();
            CIControllerCombat.OnAnyUnitSimulationChange(true);

            input.isTimelineFocused = false;
            input.ReplaceCombatUIMode(PhantomBrigade.Input.Components.CombatUIModes.Simulating);
            combat.ReplaceRealTimeAtTurnStart(TimeCustom.unscaledTime);
            combat.isMusicRefreshRequired = true;

            // Everything below, including the stat tracking, runs only when prediction is enabled.
            if (!ScenarioUtility.predictionEnabled)
                return;

            CombatEntity[] unitEntityCollection = unitCollector.GetEntities();

            CombatReplayHelper.OnExecutionStart(unitEntityCollection);

            foreach (CombatEntity unitEntity in unitEntityCollection)
            {
                var history = unitEntity.executionHistory;
                // Damage is read here, before the history is cleared below; moving the Clear calls
                // earlier would record zero.
                float combatIntegrityDamageTaken = history.values.lostIntegrity + history.values.lostBarrier;

                var persistentUnitEntity = IDUtility.GetLinkedPersistentEntity(unitEntity);
                bool isUnitFriendly = CombatUIUtility.IsUnitFriendly(persistentUnitEntity);

                CombatStatUtility.TryIncrementStat("damage_taken_total", persistentUnitEntity, combatIntegrityDamageTaken);

                history.flags.Clear();
                history.values.Clear();
                // Called with true after the clear, so each unit enters simulation with a freshly
                // rebuilt history.
                CombatUtilities.RefreshExecutionHistory(unitEntity, true);

                if (!ScenarioUtility.IsUnitActive(persistentUnitEntity, unitEntity, false))
                {
                    CIHelperOverlays.OnUnitRemoval(unitEntity.id.id);
                }

                unitEntity.projectionView.view.OnVisibility(false);

                // Planned actions are looked up by the combat id of the owning unit.
                var unitActions = actionContext.GetEntitiesWithActionOwner(unitEntity.id.id);

                float movementSimulationEndMax = 0f;
                ActionEntity movementAction = null;

                foreach (var action in unitActions)
                {
                    // Skips actions without timing, or already disposed or destroyed, so they
                    // count toward no stat and are never chosen as the movement to extend.
                    if (!action.hasStartTime || !action.hasDuration || action.isDisposed || action.isDestroyed) continue;
                    if (!action.hasActionOwner || !action.hasDataKeyAction) continue;

                    if (isUnitFriendly)
                    {
                        // Counts every valid action of a friendly unit, movement or not.
                        CombatStatUtility.TryIncrementStat("actions_planned", persistentUnitEntity, 1f);
                    }

                    float actionStart = action.startTime.f;
                    float actionDuration = action.duration.f;
                    float actionEnd = actionStart + actionDuration;

                    // Keeps the movement action with the latest end time. Distance is added only
                    // when an action becomes the new latest and ends no later than turnEnd.
                    if (action.hasMovementPathProcessed)
                    {
                        if (actionEnd > movementSimulationEndMax)
                        {
                            if (isUnitFriendly)
                            {
                                if (actionEnd <= turnEnd)
                                {
                                    float actionLength = action.movementPathProcessed.length;
                                    CombatStatUtility.TryIncrementStat("move_distance", persistentUnitEntity, actionLength);
                                }
                            }

                            movementSimulationEndMax = actionEnd;
                            movementAction = action;
                        }
                    }
                }

                // Only mechs get an extrapolated move.
                if (movementAction != null && string.Equals(persistentUnitEntity.dataKeyUnitClass.s, UnitClassKeys.mech))
                {
                    // The last move must end within 0.1 of the turn end: with turnEnd 15, an end
                    // of 14.95 qualifies and 14.8 does not.
                    if (Mathf.Abs(turnEnd - movementSimulationEndMax) <= 0.1f)
                    {
                        // The check above already requires the mech class, so this always picks
                        // "move_run" here.
                        string dataKeyAction = string.Equals(persistentUnitEntity.dataKeyUnitClass.s, UnitClassKeys.mech) ? "move_run" : "move_vehicle";
                        var data = DataMultiLinker<DataContainerAction>.GetEntry(dataKeyAction);
                        if (data != null)
                        {
                            var origin = PathUtility.GetPathingOrigin(unitEntity);
                            // Uses the final direction of the processed path, so the extension
                            // continues the unit's last heading.
                            int directionIndex = movementAction.movementPathProcessed.directions.Count - 1;
                            var direction = movementAction.movementPathProcessed.directions[directionIndex];
                            // The destination lies 6 times that direction vector beyond the
                            // pathing origin, making a straight two-point path.
                            var extendedMovementDestination = origin + direction * 6f;
                            var extendedPath = new List<Vector3>() { origin, extendedMovementDestination };
                            var links = new List<Area.AreaNavLink>() { new Area.AreaNavLink(Area.AreaNavLinkType.Horizontal, 0) };

                            // The new action starts at movementSimulationEndMax, right where the
                            // planned movement ends.
                            var movementActionSimulated = DataHelperAction.InstantiateAction(unitEntity, dataKeyAction, movementSimulationEndMax, out bool actionCreated, false);
                            if (actionCreated)
                            {
                                float extendedMovementSpeed = unitEntity.movementSpeedCurrent.f;
                                // A zero speed is replaced by 1 so the division below cannot
                                // divide by zero.
                                if (UtilityMath.RoughlyEqual(extendedMovementSpeed, 0f)) extendedMovementSpeed = 1f;
                                // With a path length of 6 and a speed of 3 this gives 2, and the
                                // duration set below becomes 4.
                                float extendedMovementTime = PathUtility.GetPathLength(extendedPath) / extendedMovementSpeed;

                                // The extrapolated flag makes CombatUILinkTimeline skip this
                                // action, so it never shows on the planning timeline.
                                movementActionSimulated.isMovementExtrapolated = true;
                                movementActionSimulated.ReplaceDuration(extendedMovementTime * 2f);
                                movementActionSimulated.ReplaceMovementPath(extendedPath, links);
                                // Marks the new path as changed so code watching that flag
                                // processes it.
                                movementActionSimulated.isMovementPathChanged = true;

                                // Draws the extension in red for 10 seconds; Debug.DrawLine shows
                                // only in the editor's scene or game view with gizmos enabled.
                                Debug.DrawLine(origin, extendedMovementDestination, Color.red, 10f);
                            }
                            else
                            {
                                // When the helper reports that no action was created, the entity
                                // it returned is marked destroyed.
                                movementActionSimulated.isDestroyed = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
