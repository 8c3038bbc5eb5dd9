/*
 * Runs the combat preview that shows what a planned turn will look like at a chosen "prediction
 * time". A reactive pass records the real time whenever a PredictionTimeTarget component is added
 * or replaced. The per-frame Execute then eases the context's prediction time toward its target.
 * When anything has changed, it sends the new time to the timeline, vector-line, marker and
 * overlay helpers, places every unit's projected ghost at that time, and draws reaction ranges,
 * attack ranges, target locks and collision warnings. Private helpers pose mech ghosts from the
 * actions running at the projected time and sketch beam and projectile paths, clamped by each
 * unit's yaw and pitch limits. Public static flags let other code force a refresh or turn
 * prediction drawing off.
 */
using Entitas;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Functions;
using PhantomBrigade.Linking;
using UnityEngine.Jobs;
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Input.Components;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace PhantomBrigade.Combat.Systems {
        /// <summary>
        /// Acts both as a ReactiveSystem, with a collector-driven Execute(List), and as an
        /// IExecuteSystem, whose parameterless Execute runs every frame. The frame method calls
        /// base.Execute() first, so the collector is drained and the activity timestamp refreshed
        /// before the projection work reads it.
        /// </summary>
        public class ActionProjectionSystem : ReactiveSystem<CombatEntity>, IExecuteSystem {
            /// <summary>
            /// IDs of units that received range or attack UI during the current refresh. It is
            /// cleared on every refresh that passes the change check, filled by both the reaction
            /// and the attack loops, and then handed to WorldUICombat.OnRangeEnd.
            /// </summary>
            readonly HashSet<int> unitsWithAttackUI = new HashSet<int>();
            /// <summary>
            /// IDs of units whose ghost was made visible in the ghost-placement loop. The collision
            /// loop reads it again so that its own OnVisibility call agrees with that decision.
            /// </summary>
            readonly HashSet<int> unitsWithVisibleGhost = new HashSet<int>();
            /// <summary>
            /// Real-time stamp of the last PredictionTimeTarget change, written by the reactive
            /// Execute. It is static, so every instance shares it. The inactivity rule compares
            /// Time.realtimeSinceStartup against it.
            /// </summary>
            static float realtimeAtLastUpdate = 0f;
            /// <summary>
            /// One-shot flag that makes the next refresh count as changed even when neither time
            /// nor mode moved. It is cleared as soon as a refresh consumes it.
            /// </summary>
            static bool forceNextUpdate = false;
            static float projectedTimeRenderedLast = -1f;
            /// <summary>
            /// When true, an idle Unit_Selection screen pulls the preview back to simulation time;
            /// see the inactivity check in Execute.
            /// </summary>
            public static bool timeResetOnInactivity = true;
            /// <summary>
            /// Gates PredictActionEquipment, both where the attack loop calls it and again inside
            /// it, so turning this off stops all beam and projectile sketches.
            /// </summary>
            public static bool displayProjectilePrediction = true;
            /// <summary>
            /// When false, the attack loop passes visualizeDecals = false to OnRangeDisplay for
            /// every action, whatever the projectile data says.
            /// </summary>
            public static bool displayDecalPrediction = true;
            /// <summary>
            /// Any caller may set this at any time. It takes effect on the next Execute that
            /// reaches the change check.
            /// </summary>
            public static void ForceNextUpdate()
            {
                forceNextUpdate = true;
            }

            /// <summary>
            /// Combat context holding the prediction time, simulation time, turn data and unit
            /// selection that Execute reads each frame.
            /// </summary>
            private readonly CombatContext combat;
            /// <summary>
            /// Action context used both for the groups below and for per-owner lookups through
            /// GetEntitiesWithActionOwner.
            /// </summary>
            private readonly ActionContext actionContext;
            /// <summary>
            /// Input context carrying the UI mode, the selected and painted action state, and the
            /// ShowProjections flag this system writes.
            /// </summary>
            private readonly InputContext input;

            /// <summary>
            /// Combat entities that have a projected position or rotation, excluding destroyed
            /// ones. These are the units whose ghosts this system moves, shows and checks for
            /// collisions.
            /// </summary>
            private IGroup<CombatEntity> unitGroup;
            /// <summary>
            /// Targeted non-melee actions; see the matcher built in the constructor.
            /// </summary>
            private IGroup<ActionEntity> attackActionsGroup;
            /// <summary>
            /// Reaction actions, which carry the full set of dependency components that the
            /// reaction loop reads without checking for them.
            /// </summary>
            private IGroup<ActionEntity> reactionActionsGroup;
            /// <summary>
            /// Melee attacker actions that are neither completed nor already linked to movement
            /// data. They are handed whole to CIHelperWorldMarkers.UpdateMeleeMarker.
            /// </summary>
            private IGroup<ActionEntity> meleeActions;
            /// <summary>
            /// Actions with timed functions. Each one gets an action splash redraw at the end of
            /// every refresh that shows projections.
            /// </summary>
            private IGroup<ActionEntity> functionActionsGroup;
            /// <summary>
            /// SmoothDamp velocity carried from frame to frame. It is reset to zero when the
            /// prediction time snaps onto its target, so the next move starts from rest.
            /// </summary>
            private float timeVelocity;
            /// <summary>
            /// Previous-frame simulating state. A flip counts as a change even when the time does
            /// not move.
            /// </summary>
            private bool combatSimulatingLast;
            /// <summary>
            /// Previous-frame cutscene or intro state, used the same way as combatSimulatingLast in
            /// the change check.
            /// </summary>
            private bool cutscenePlayingLast;
            /// <summary>
            /// Reusable lists handed to IGroup.GetEntities so each refresh fills the same list
            /// instead of allocating a new one. The lists are overwritten on every call.
            /// </summary>
            private readonly List<CombatEntity> unitBuffer = new List<CombatEntity>();
            private readonly List<ActionEntity> reactionActionBuffer = new List<ActionEntity>();
            private readonly List<ActionEntity> attackActionBuffer = new List<ActionEntity>();
            private readonly List<ActionEntity> sharedActionBuffer = new List<ActionEntity>();
            
            private Dictionary<int, System.Random> randomizers = new Dictionary<int, System.Random>();

            /// <summary>
            /// Only caches contexts and builds groups. Entitas keeps a group updated as entities
            /// gain and lose components, so these are queried live each frame.
            /// </summary>
            public ActionProjectionSystem(Contexts contexts) : base(contexts.combat)
            {
                combat = contexts.combat;
                actionContext = contexts.action;
                input = contexts.input;
                
                // Actions with timing, an owner and timed functions that are neither disposed nor
                // destroyed.
                functionActionsGroup = actionContext.GetGroup(ActionMatcher
                    .AllOf(ActionMatcher.StartTime, ActionMatcher.Duration, ActionMatcher.ActionOwner, ActionMatcher.FunctionsTimed)
                    .NoneOf(ActionMatcher.Disposed, ActionMatcher.Destroyed));
                
                // Needs an active equipment part and at least one of a targeted point or a
                // targeted entity. Melee attacker actions are excluded here because they have
                // their own group.
                attackActionsGroup = actionContext.GetGroup(ActionMatcher
                    .AllOf(
                        ActionMatcher.StartTime, ActionMatcher.Duration, ActionMatcher.ActionOwner, ActionMatcher.ActiveEquipmentPart)
                    .AnyOf(
                        ActionMatcher.TargetedPoint, ActionMatcher.TargetedEntity)
                    .NoneOf(
                        ActionMatcher.MovementMeleeAttacker, ActionMatcher.Disposed, ActionMatcher.Destroyed));

                // Unlike the other groups, this one excludes completed actions and actions that
                // already have a DataLinkActionMovement, rather than disposed ones.
                meleeActions = actionContext.GetGroup(ActionMatcher
                    .AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime, ActionMatcher.MovementMeleeAttacker)
                    .NoneOf(ActionMatcher.DataLinkActionMovement, ActionMatcher.CompletedAction, ActionMatcher.Destroyed));

                // Requires all four reaction dependency components (key, data, timing and range),
                // so the loop can read reactionDependencyRange directly.
                reactionActionsGroup = actionContext.GetGroup(ActionMatcher
                    .AllOf(ActionMatcher.StartTime, ActionMatcher.Duration, ActionMatcher.ActionOwner, ActionMatcher.ReactionDependencyKey, 
                        ActionMatcher.ReactionDependencyData, ActionMatcher.ReactionDependencyTiming, ActionMatcher.ReactionDependencyRange)
                    .NoneOf(ActionMatcher.MovementMeleeAttacker, ActionMatcher.Disposed, ActionMatcher.Destroyed));

                // AnyOf means a unit qualifies with only one of the two projected components. The
                // loops still read projectedPosition, position and rotation on every member.
                unitGroup = combat.GetGroup(CombatMatcher.AnyOf(CombatMatcher.ProjectedPosition, CombatMatcher.ProjectedRotation).NoneOf(CombatMatcher.Destroyed));
            }

            /// <summary>
            /// Only entities that still carry a PredictionTimeTarget when the collector is drained
            /// reach the reactive Execute.
            /// </summary>
            protected override bool Filter(CombatEntity entity) => entity.hasPredictionTimeTarget;
            
            /// <summary>
            /// Fires on any add or replace of PredictionTimeTarget, including the defaulting
            /// replace done in the frame Execute.
            /// </summary>
            protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
            {
                return context.CreateCollector(CombatMatcher.PredictionTimeTarget);
            }

            /// <summary>
            /// The collected entities themselves are ignored; only the fact that a target changed
            /// matters. If the list is non-empty, the timestamp is set to the current real time.
            /// </summary>
            protected override void Execute(List<CombatEntity> entities)
            {
                realtimeAtLastUpdate = Time.realtimeSinceStartup;
            }
            
            #region Execute Expecting PredictionTime

            /// <summary>
            /// Order matters throughout. The time is resolved and smoothed first, and the change
            /// check can exit early. The global UI is then notified, ghosts are placed before the
            /// range and lock loops that read projectedPosition, and the collision pass runs last
            /// on those positions.
            /// </summary>
            public void Execute()
            {
                // Drains the PredictionTimeTarget collector so realtimeAtLastUpdate reflects any
                // target change made before this frame.
                base.Execute();
                
                // Both prediction components are created with 0 when missing, so the reads just
                // below never hit an absent component.
                if (!combat.hasPredictionTimeTarget)
                {
                    combat.ReplacePredictionTimeTarget(0f);
                }

                if (!combat.hasPredictionTime)
                {
                    combat.ReplacePredictionTime(0f);
                }

                // Local copies taken before the overrides below. The target may be replaced by
                // simulation time, but the component itself is not changed here.
                float timeTarget = combat.predictionTimeTarget.f;
                float timeCurrent = combat.predictionTime.f;
                int turn = combat.currentTurn.i;
                float timeSimulation = combat.simulationTime.f;
                // The game context is used for the cutscene flag, both in the change check and
                // when deciding whether to display projections.
                GameContext gameContext = Contexts.sharedInstance.game;

                // Runs every frame, before the change check, so the action view is told even on
                // frames where nothing else is refreshed.
                CIViewCombatAction.ins.OnPredictionTimeChange();

                // Time was predicted ahead at some point but the UI was closed before it could be returned back; animate changes as if it was closed from before
                if (timeResetOnInactivity && input.combatUIMode.e == CombatUIModes.Unit_Selection && Time.realtimeSinceStartup - realtimeAtLastUpdate > DataShortcuts.sim.predictionFadeoutThreshold && !CIViewCombatTimeline.ins.hoverableTimeline.isHoveredOver)
                {
                    timeTarget = timeSimulation;
                }

                // With the gameplay UI hidden the preview always converges on simulation time,
                // whatever the target component says.
                if (!CIControllerCore.gameplayUIVisible)
                {
                    timeTarget = timeSimulation;
                }

                // The change test combines the forced flag, a time gap above 0.001, and a change
                // in simulating or cutscene state. For example, target 5.0 against current 4.9995
                // is within tolerance, so with no mode flip and no force the whole refresh is
                // skipped this frame.
                bool changed = forceNextUpdate || !UtilityMath.RoughlyEqual(timeTarget, timeCurrent, 0.001f) || combatSimulatingLast != combat.Simulating || cutscenePlayingLast != Contexts.sharedInstance.game.isCutsceneInProgress;
                if (!changed) return;

                // The flag is consumed here, before the smoothing step, so a later early return in
                // this frame does not keep it set.
                if (forceNextUpdate)
                {
                    forceNextUpdate = false;
                }
                
                // These snapshots feed the next frame's change check.
                combatSimulatingLast = combat.Simulating;
                cutscenePlayingLast = gameContext.isCutsceneInProgress || combat.isScenarioIntroInProgress;

                // SmoothDamp eases the current time toward the target, using timeVelocity as
                // carried state, predictionTimeAnimationDuration as smoothing time and
                // predictionTimeAnimationSpeedLimit as the maximum speed, stepped by
                // TimeCustom.unscaledDeltaTime.
                float timeNew = Mathf.SmoothDamp(timeCurrent, timeTarget, ref timeVelocity, 
                    DataShortcuts.sim.predictionTimeAnimationDuration, DataShortcuts.sim.predictionTimeAnimationSpeedLimit, 
                    TimeCustom.unscaledDeltaTime);

                // Close to the target, the exact target is written instead of the eased value.
                // This ends the animation cleanly rather than approaching forever.
                if (!UtilityMath.RoughlyEqual(timeNew, timeTarget))
                {
                    combat.ReplacePredictionTime(timeNew);
                }
                else
                {
                    combat.ReplacePredictionTime(timeTarget);
                    this.timeVelocity = 0f;
                }

                // Projections show only when prediction is enabled, the combat is not simulating,
                // and the prediction time differs from simulation time. Cutscenes, the scenario
                // intro and Replay mode then turn them off.
                bool displayProjections = ScenarioUtility.predictionEnabled && !combat.Simulating && !Mathf.Approximately(combat.predictionTime.f, combat.simulationTime.f);
                if (gameContext.isCutsceneInProgress || combat.isScenarioIntroInProgress) displayProjections = false;

                if (input.combatUIMode.e == CombatUIModes.Replay)
                {
                    displayProjections = false;
                }

                // A NaN or infinite smoothed time aborts the rest of the refresh, so none of the
                // views below receive it.
                if (float.IsNaN(timeNew) || float.IsInfinity(timeNew))
                {
                    Debug.LogWarning($"Projected time is broken: {timeNew}");
                    return;
                }

                // Turn math, for example: turnLength 5 and turn 2 give turnPassed 10. A timeNew of
                // 12.5 gives timeInTurn 2.5 and projectedTurnNormalized 0.5, and
                // projectedMultipleTurns stays false until timeNew exceeds 15.
                float turnLength = combat.turnLength.i;
                float turnPassed = turn * turnLength;
                float timeInTurn = timeNew - turnPassed;
                float projectedTurnNormalized = timeInTurn / turnLength;
                bool projectedMultipleTurns = timeNew > (turnPassed + turnLength);
                
                // Both sets are rebuilt from scratch on every refresh that gets this far.
                unitsWithAttackUI.Clear();
                unitsWithVisibleGhost.Clear();

                // Time_Placement forces projections on even where the checks above disabled them.
                // It also passes the painted action's duration, looked up from the selected action
                // key or from null when none is selected.
                if (input.combatUIMode.e == CombatUIModes.Time_Placement)
                {
                    displayProjections = true;
                    float paintedDuration = DataHelperAction.GetPaintedActionDuration(input.hasSelectedAction ? input.selectedAction.lookupKey : null, null, null);
                    CIHelperVectorLines.OnProjectedTimeChange(timeNew, displayProjections, paintedDuration);
                }
                else
                {
                    CIHelperVectorLines.OnProjectedTimeChange(timeNew, displayProjections);
                }

                // Published before the ghost work so other systems reading ShowProjections see
                // this frame's decision.
                input.ShowProjections = displayProjections;

                // Global views are notified with the normalized turn position and the raw time,
                // whether or not projections end up displayed.
                CIViewCombatExecution.ins.OnProjectionInterpolation(projectedTurnNormalized, projectedMultipleTurns);
                CIViewCombatTimeline.ins.OnTimeChange(timeNew);
                PostprocessingHelper.OnTimeChange();
                CombatStrikeHelper.OnProjectionChange(timeNew);

                // Action splashes are reset here. When projections are displayed, the
                // function-action loop at the end of Execute redraws them.
                WorldUICombat.OnActionSplashReset();
                
                // For the selected unit, the timeline highlights the action under the preview
                // time. A unit with a prediction horizon stops reporting actions once timeNew
                // reaches simulation time plus that horizon, and then the timeline is told the
                // intersection ended.
                var entitySelected = IDUtility.GetSelectedCombatEntity();
                if (entitySelected != null)
                {
                    ActionEntity actionAtTime = null;
                    bool projectThroughHorizon = true;
                    if (entitySelected.hasPredictionTimeHorizon)
                    {
                        float predictionHorizon = combat.simulationTime.f + entitySelected.predictionTimeHorizon.f;
                        if (timeNew >= predictionHorizon) projectThroughHorizon = false;
                    }
                    if (projectThroughHorizon)
                    {
                        actionAtTime = ActionUtility.GetActionAtTime(entitySelected, timeNew);
                    }
                    if (actionAtTime != null)
                        CIViewCombatTimeline.ins.OnActionIntersectStart(actionAtTime.id.id);
                    else
                        CIViewCombatTimeline.ins.OnActionIntersectEnd();
                }

                // Fills unitBuffer in place. Every later loop over units iterates this same list.
                List<CombatEntity> entitiesUnit = unitGroup.GetEntities(unitBuffer);

                // Any unit whose projected position differs from its real position is first reset
                // to its real position and rotation, so each refresh starts from the unit's actual
                // transform.
                for (int i = 0; i < entitiesUnit.Count; i++)
                {
                    var entityUnit = entitiesUnit[i];
                    if (entityUnit.position.v != entityUnit.projectedPosition.v)
                    {
                        entityUnit.ReplaceProjectedPosition(entityUnit.position.v);
                        entityUnit.ReplaceProjectedRotation(entityUnit.rotation.q);
                    }
                }

                // Without projections every ghost is hidden through its IVisibilityLink and the
                // refresh stops. No range, lock, collision or splash updates run in this case.
                if (!displayProjections)
                {
                    for (int i = 0; i < entitiesUnit.Count; i++)
                    {
                        var entityUnit = entitiesUnit[i];
                        if (entityUnit.hasProjectionView)
                        {
                            entityUnit.projectionView.view.gameObject.GetComponent<IVisibilityLink>().OnVisibility(false);
                        }
                    }

                    return;
                }

                // IDUtility.invalidID is used when nothing is selected, so no unit ID matches it.
                int selectedUnitID = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;
                // A painted preview counts only when an action is selected, a painted path with
                // points exists, and the action is validated.
                bool simulate = input.hasSelectedAction && input.hasPaintedPath && input.paintedPath.points != null && input.isActionValidated;

                // Ghost placement loop. It decides each unit's ghost visibility, moves its
                // projected pose to the unit's projected time, and drives its animation and
                // landing marker.
                for (int i = 0; i < entitiesUnit.Count; i++)
                {
                    var entityUnit = entitiesUnit[i];
                    
                    var linkUnit = IDUtility.GetLinkedPersistentEntity(entityUnit);
                    bool visible;

                    // The landing marker is ended for every unit up front. The landing block below
                    // re-raises it only while a landing is still in progress.
                    CIHelperWorldMarkers.OnUnitLandingEnd(entityUnit.id.id);
                    
                    // The fade factor is the squared real-to-projected distance minus 0.1, clamped
                    // to 0..1. For example, 0.6 gives 0.5 and anything at or below 0.1 gives 0.
                    // Units with landing data always get 1.
                    float timeProjectionBase = projectedTurnNormalized;
                    float distance = (entityUnit.position.v - entityUnit.projectedPosition.v).sqrMagnitude;
                    float timeProjectionMagnitude = Mathf.Clamp01(distance - 0.1f);
                    if (entityUnit.hasLandingData) timeProjectionMagnitude = 1f;

                    // Past a unit's prediction horizon the fade factor drops to 0, and the base is
                    // rescaled against the horizon. For example, a horizon of 2 and timeInTurn of
                    // 3 give a base of 1.5 and a magnitude of 0. A horizon of 0 or less leaves the
                    // base unchanged.
                    if (entityUnit.hasPredictionTimeHorizon && timeInTurn > entityUnit.predictionTimeHorizon.f)
                    {
                        float projectionHorizon = entityUnit.predictionTimeHorizon.f;
                        if (timeInTurn > projectionHorizon) timeProjectionMagnitude = 0f;
                        if (projectionHorizon > 0f) timeProjectionBase = timeInTurn / projectionHorizon;
                    }

                    // The result may be null or hold only destroyed or disposed actions. The loop
                    // below treats both cases as no actions.
                    var actionsForUnit = actionContext.GetEntitiesWithActionOwner(entityUnit.id.id);
                    bool hasSelection = selectedUnitID == entityUnit.id.id && simulate;
                    bool hasActions = actionsForUnit != null && actionsForUnit.Count > 0;
                    if (hasActions)
                    {
                        // Stops at the first action that is neither destroyed nor disposed. Only
                        // its existence matters here.
                        bool hasNonDestroyedAction = false;
                        foreach (var action in actionsForUnit)
                        {
                            if (!action.isDestroyed && !action.isDisposed)
                            {
                                hasNonDestroyedAction = true;
                                break;
                            }
                        }
                        if (!hasNonDestroyedAction) hasActions = false;
                    }
                    // A ghost shows only for an active unit that also has a validated painted
                    // selection, live actions, landing data or a composite link.
                    visible = ScenarioUtility.IsUnitActive(linkUnit, entityUnit, false, true, true) && (hasSelection || hasActions || entityUnit.hasLandingData || entityUnit.hasUnitCompositeLink);
                    if (entityUnit.hasProjectionView)
                    {
                        var projectionView = entityUnit.projectionView.view;

                        // Visibility is applied and recorded before the pose work, so the
                        // collision loop can reproduce the same decision.
                        projectionView.OnVisibility(visible);
                        if (visible) unitsWithVisibleGhost.Add(entityUnit.id.id);

                        if (visible)
                        {
                            // Each unit may have its own projected time, derived from the global
                            // preview time. It is used for both pose and animation.
                            float projectedTimeForUnit = ScenarioUtility.GetPredictionTimeForUnit(entityUnit, timeNew);

                            // The projection effect receives the base times the fade factor
                            // computed above.
                            UnitVisualUtility.UpdateProjection(projectionView.visualManager, timeProjectionBase * timeProjectionMagnitude);

                            // The projected facing is flattened to the horizontal plane. A zero
                            // result, such as a straight up or down facing, falls back to
                            // Quaternion.identity so LookRotation never gets a zero vector.
                            PathUtility.GetProjectedTransformAtTime(entityUnit, projectedTimeForUnit, out Vector3 posAtTime, out Vector3 rotAtTime);
                            Vector3 rotFlattenNormalized = (rotAtTime).FlattenAndNormalize();
                            Quaternion rotFacing = rotFlattenNormalized.sqrMagnitude > 0f ? Quaternion.LookRotation(rotFlattenNormalized) : Quaternion.identity;
                            
                            // These writes feed every later step that reads projectedPosition,
                            // such as reaction origins, target locks and collision checks.
                            entityUnit.ReplaceProjectedPosition(posAtTime);
                            entityUnit.ReplaceProjectedRotation(rotFacing);

                            // A ghost with an animator is posed from its actions. Otherwise, a
                            // tank ghost copies the tilt and movement factors of the live tank
                            // animation view into its simple visual manager.
                            if (projectionView.animator != null)
                            {
                                UpdateMechViewFromActions(projectionView, linkUnit, entityUnit, projectedTimeForUnit, actionsForUnit);
                            }
                            else if (entityUnit.hasTankAnimationView)
                            {
                                UnitVisualManagerSimple simpleVisualManager = projectionView.visualManager as UnitVisualManagerSimple;
                                if (simpleVisualManager != null)
                                {
                                    CombatTankAnimationView tankAnimationView = entityUnit.tankAnimationView.view;
                                    simpleVisualManager.SetAnimationParameters(tankAnimationView.parallelTiltFactorCurrent, 
                                        tankAnimationView.lateralTiltFactorCurrent, tankAnimationView.movementFactorCurrent);
                                }
                            }

                            // By default the landing progress eases over 3 time units after
                            // arrival: 1.5 units gives a raw 0.5, which is then eased. A custom
                            // duration replaces the 3 and makes easing optional; for example,
                            // duration 2 at 1.5 units gives 0.75. The marker updates only while
                            // progress is below 1.
                            if (entityUnit.hasLandingData && entityUnit.hasArrivalTime)
                            {
                                float timeDifference = timeNew - entityUnit.arrivalTime.f;
                                float normalizedLandingTime = UtilityMath.EaseOutSine(Mathf.Clamp01(timeDifference / 3f), 0f, 1f);
                                if (entityUnit.hasLandingDataCustom && entityUnit.landingDataCustom.duration > 0f)
                                {
                                    LandingDataCustom landingData = entityUnit.landingDataCustom;
                                    normalizedLandingTime = landingData.duration > 0 ? Mathf.Clamp01(timeDifference / landingData.duration) : 0f;
                                    if (landingData.easing) normalizedLandingTime = UtilityMath.EaseOutSine(normalizedLandingTime, 0f, 1f);
                                }
                                if (normalizedLandingTime < 1.0f)
                                {
                                    CIHelperWorldMarkers.OnUnitLandingUpdate(entityUnit.id.id, normalizedLandingTime);
                                }
                            }
                        }
                    }
                }
                
                // Markers and range displays are reset before the reaction and attack loops draw
                // this frame's set. The matching post-update and OnRangeEnd calls come after both
                // loops.
                CIHelperWorldMarkers.OnUnitTargetLockPreUpdate();
                WorldUICombat.OnRangeEnd(IDUtility.invalidID);
                
                // Reaction loop. It draws the range of each reaction action whose window contains
                // the owner's projected time, and a target lock when the reaction would trigger.
                foreach (var action in reactionActionsGroup.GetEntities(reactionActionBuffer))
                {
                    int actionID = action.id.id;
                    int unitID = action.actionOwner.combatID;

                    bool showingLock = false;
                    // Outside the action window, the planned-target line is redrawn in its
                    // unlocked state and the action is skipped.
                    if (!TimeUtility.ContainsTime(ScenarioUtility.GetPredictionTimeForUnit(unitID, timeNew), action.startTime.f, action.duration.f))
                    {
                        CIHelperVectorLines.OnPlannedTargetRedraw(unitID, actionID, showingLock);
                        continue;
                    }

                    // A missing combat unit or a missing persistent link skips the action without
                    // drawing anything.
                    var unit = IDUtility.GetCombatEntity(unitID);
                    if (unit == null) continue;
                    var unitPersistent = IDUtility.GetLinkedPersistentEntity(unit);
                    if (unitPersistent == null) continue;

                    // The range x is the inner edge and y the outer edge. The display pads each by
                    // 3 on the outside of the band.
                    Vector2 range = action.reactionDependencyRange.v;
                    bool whiteLine = CombatUIUtility.IsUnitFriendly(unitPersistent);
                    Vector3 posSelf = UnitUtilities.GetCenterPointProjected(unit);

                    // Any reaction in its window marks its owner as having attack UI, even before
                    // the rotation and trigger checks.
                    if (!unitsWithAttackUI.Contains(unitID)) unitsWithAttackUI.Add(unitID);

                    // Without reaction checks, the threshold and speed are 0. A rotation sweep is
                    // used only when the angle threshold exceeds 5 degrees.
                    bool displayReaction = action.hasReactionChecks;
                    bool checkLineOfSight = displayReaction && action.reactionChecks.lineOfSight;
                    float angleThreshold = displayReaction ? action.reactionChecks.angleThreshold : 0f;
                    bool useRotationCheck = angleThreshold > 5f;
                    float rotationSpeedLimit = displayReaction ? action.reactionChecks.rotationSpeed : 0f;
                    
                    Vector3 posTargetTurn = new Vector3();
                    // The initial sweep point lies at the outer range along the reaction direction
                    // that GetReactionDirection returns for the preview time and rotation speed.
                    // Without a rotation check it stays at the zero vector.
                    if (useRotationCheck)
                    {
                        Vector3 directionTurn = DataHelperAction.GetReactionDirection(unitPersistent, timeNew, rotationSpeedLimit);
                        posTargetTurn = posSelf + directionTurn * range.y;
                    }

                    // The fade ramps over 0.02 at both ends. With a duration of 1, an elapsed 0.01
                    // gives fadeIn 0.5 and a fade of 0.5; at 0.5 elapsed both terms are 0 and the
                    // fade is 1; at 0.99 fadeOut is 0.5 and the fade drops back to 0.5.
                    float timeElapsed = timeNew - action.startTime.f;
                    float timeTotal = action.duration.f;
                    
                    float fadeValue = 1f;
                    float fadeBuffer = 0.02f;
                    if (fadeBuffer > 0f)
                    {
                        float fadeIn = Mathf.Clamp01(1f - timeElapsed / fadeBuffer);
                        float fadeOut = Mathf.Clamp01(1f + (timeElapsed - timeTotal) / fadeBuffer);
                        fadeValue = 1f - Mathf.Clamp01(fadeIn + fadeOut);
                    }

                    // With rotation targets, the sweep angle is lerped from angleFrom to angleTo
                    // by the action's progress. It is applied to the ghost's projected facing, so
                    // the sweep follows the ghost rather than the live unit.
                    if (useRotationCheck && action.hasReactionRotationTargets)
                    {
                        float totalTime = Mathf.Clamp01(timeElapsed / timeTotal);
                        var rotationTargets = action.reactionRotationTargets;
                        Quaternion rotationFromTo = Quaternion.Euler(0f, Mathf.Lerp(rotationTargets.angleFrom, rotationTargets.angleTo, totalTime), 0f);
                        Vector3 directionFacingProjected = unit.projectedRotation.q * Vector3.forward;
                        Vector3 directionSweep = rotationFromTo * directionFacingProjected;
                        posTargetTurn = posSelf + directionSweep * range.y;
                    }
                                    
                    // Role 2 is used for friendly units and 1 for the rest. The flags toggle the
                    // rotation arc and the line-of-sight check according to useRotationCheck.
                    WorldUICombat.OnRangeDisplay(unitID, whiteLine ? 2 : 1, posSelf, posTargetTurn,
                        new Vector4(
                            range.x - 3,
                            range.x,
                            range.y,
                            range.y + 3),
                        !useRotationCheck, useRotationCheck, angleThreshold, false, 0f, checkLineOfSight && useRotationCheck,
                        false, false, null,
                        false, true, fadeValue);

                    // When the reaction would trigger, the planned-target line and lock marker
                    // point at the projected position of the unit that triggered it. Otherwise the
                    // line is redrawn in its unlocked state.
                    if (DataHelperAction.IsReactionTriggered(action, timeNew, true, entitiesUnit, out var entityForBail))
                    {
                        CIHelperVectorLines.OnPlannedTargetChange(unitID, actionID, whiteLine, showingLock, posSelf, entityForBail.projectedPosition.v);

                        CIHelperWorldMarkers.OnUnitTargetLock(unitID, actionID, unitPersistent.faction.s,
                            unit.projectedPosition.v, entityForBail.projectedPosition.v, entityForBail.id.id);
                    }
                    else
                    {
                        CIHelperVectorLines.OnPlannedTargetRedraw(unitID, actionID, showingLock);
                    }
                }

                // The targeting marker is driven only in Unit_Selection. enteredTargetingUI
                // records whether any selected-unit attack updated it this frame.
                bool targetingUIActive = input.combatUIMode.e == CombatUIModes.Unit_Selection;
                bool enteredTargetingUI = false;
                
                // Attack loop. For each targeted weapon action it resolves the owner's projected
                // pose and aim point, optionally sketches beams or projectiles, and draws range
                // decals and target locks.
                foreach (var action in attackActionsGroup.GetEntities(attackActionBuffer))
                {
                    int actionID = action.id.id;
                    string actionKey = action.dataKeyAction.s;
                    var actionData = action.dataLinkAction.data;
                    int unitID = action.actionOwner.combatID;
                    CombatEntity unit = IDUtility.GetCombatEntity(unitID);
                    if (unit == null) continue;
                    
                    float predictedTime = ScenarioUtility.GetPredictionTimeForUnit(unit, timeNew);
                    // Decals render only while the owner's projected time is inside the action
                    // window, and only for actions painted as Targeting.
                    bool visualization = TimeUtility.ContainsTime(predictedTime, action.startTime.f, action.duration.f);

                    if (actionData.dataCore.paintingType != PaintingType.Targeting) visualization = false;
                    
                    PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unit);
                    if (unitPersistent == null) continue;
                            
                    Vector3 posUnit = UnitUtilities.GetCenterPointProjected(unit);
                    
                    EquipmentEntity actionPart = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
                    // Parts without a primary activation subsystem are skipped, as are parts
                    // tagged as melee or defensive.
                    if (actionPart == null || actionPart.hasPrimaryActivationSubsystem == false) continue;
                    if (EquipmentUtility.IsPartTaggedAs(actionPart, "type_melee")) continue;
                    if (EquipmentUtility.IsPartTaggedAs(actionPart, "type_defensive")) continue;

                    EquipmentEntity subsystemEntity = IDUtility.GetEquipmentEntity(actionPart.primaryActivationSubsystem.equipmentID);
                    // The subsystem lookup may yield null, which leaves both projectile and beam
                    // data null below.
                    DataContainerSubsystem subsystemBlueprint = subsystemEntity?.dataLinkSubsystem.data;
                    
                    DataBlockSubsystemProjectile_V2 dataProjectile = subsystemBlueprint != null ? subsystemBlueprint.projectileProcessed : null;
                    // Reads the part's "wpn_penetration_charges" stat and passes the result to the
                    // range display as weaponDestroyed.
                    bool weaponDestroyed = DataHelperStats.GetCachedStatForPart("wpn_penetration_charges", actionPart) <= 0;
                    DataBlockSubsystemBeam_V2 dataBeam = subsystemBlueprint?.beamProcessed;

                    // Decals are drawn only for projectiles without guidance data. Beams, and
                    // parts with neither data block, get none.
                    bool visualizeDecals = false;
                    DataBlockUITrajectory dataTrajectory = null;
                    if (dataProjectile != null)
                    {
                        visualizeDecals = dataProjectile.guidanceData == null;
                        dataTrajectory = dataProjectile.uiTrajectory;
                    }
                    else if (dataBeam != null)
                    {
                        visualizeDecals = false;
                    }

                    // True when this action's owner is the selected unit. It decides render role 0
                    // and whether the targeting marker is driven.
                    bool targetingUIActionLinked = selectedUnitID == unitID;
                    
                    if (!displayDecalPrediction) visualizeDecals = false;

                    PersistentEntity unitPersisted = unitPersistent;
                    DataContainerUnitBlueprint unitBlueprint = unitPersisted.hasDataLinkUnitBlueprint ? unitPersisted.dataLinkUnitBlueprint.data : null;
                    // Only the yaw (y) and pitch (z) limits are used further down.
                    Vector3 rotationLimits = GetRotationLimits(unit, unitBlueprint);

                    // Sketches are drawn whenever beam or projectile data exists, even outside the
                    // decal window. PredictActionEquipment applies its own timing gates.
                    if ((dataProjectile != null || dataBeam != null) && displayProjectilePrediction)
                    {
                        PredictActionEquipment(timeNew, action, actionPart, subsystemBlueprint, unit, rotationLimits);
                    }

                    // The ranges vector holds the minimum drop-off, the optimal range bounds and
                    // the maximum drop-off, in that order. Effectiveness data on the part replaces
                    // all four.
                    Vector2 rangeOptimal = ActionUtility.GetOptimalRange(actionKey, unitPersistent, actionPart);
                    float optimalDamageDropOffMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", actionPart);
                    float optimalDamageDropOffMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", actionPart);
                    // Scatter is sampled at the context's prediction time, which was just set to
                    // timeNew.
                    float scatterDegAtTime = ActionUtility.GetScatterAngleAtTime(unit, actionPart, combat.predictionTime.f);
                    Vector4 ranges = new Vector4(optimalDamageDropOffMin, rangeOptimal.x, rangeOptimal.y, optimalDamageDropOffMax);
                    if (actionPart.hasEffectivenessData) ranges = actionPart.effectivenessData.ranges;
                    bool displayDefensive = EquipmentUtility.IsPartTaggedAs(actionPart, "type_defensive");
                    bool isMech = string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s);
                    bool renderDecals = visualization;

                    // These defaults apply when the action has neither target. The end point then
                    // resolves from Vector3.forward.
                    CombatEntity targetedEntity = null;
                    Vector3 posEndPoint = Vector3.forward;
                    Vector3 posEndHeight = Vector3.forward;
                    float directDistance = 1f;
                    
                    // The projected muzzle origin is the unit's projected position at its own
                    // time, raised by its local center point rotated into the projected facing.
                    PathUtility.GetProjectedTransformAtTime(unit, predictedTime, out Vector3 posProjected, out Vector3 rotProjected);
                    if (unit.hasLocalCenterPoint)
                    {
                        var facingRotation = Quaternion.LookRotation(rotProjected);
                        posProjected += facingRotation * unit.localCenterPoint.v;
                    }

                    // An entity target is resolved at the owner's projected time from the
                    // projected origin. If the target entity no longer exists, decals are
                    // suppressed.
                    if (action.hasTargetedEntity)
                    {
                        targetedEntity = IDUtility.GetCombatEntity(action.targetedEntity.combatID);
                        if (targetedEntity != null)
                        {
                            posEndPoint = CombatUtilities.GetTargetPointFinal(predictedTime, posProjected, action, posProjected, Quaternion.LookRotation(rotProjected), out var heightData);
                            posEndPoint += heightData;
                        }
                        else
                        {
                            renderDecals = false;
                        }
                    }
                    else if (action.hasTargetedPoint)
                    {
                        // A point target is resolved at the global timeNew from the live unit's
                        // projected center point, not at the owner's projected time.
                        posEndPoint = CombatUtilities.GetTargetPointFinal(timeNew, posUnit, action, out var heightData);
                        posEndPoint += heightData;
                    }
                    
                    // The aim is split into a distance and a unit direction, so a rotation limit
                    // can bend the direction while keeping the length.
                    Vector3 relativeEnd = posEndPoint - posProjected;
                    directDistance = relativeEnd.magnitude;
                    posEndHeight = relativeEnd.normalized;

                    if (rotationLimits.y > 0f || rotationLimits.z > 0f) 
                        posEndHeight = LimitTargetDirection(rotProjected, posEndHeight, rotationLimits.y, rotationLimits.z);

                    // Readjust end position if directions changed due to rotation limits
                    posEndPoint = posProjected + posEndHeight * directDistance;
                    
                    // Role 0 is used for the selected unit's actions, 2 for other friendly units
                    // and 1 for the rest, matching the roles used in the reaction loop.
                    int renderRole = targetingUIActionLinked ? 0 : (CombatUIUtility.IsUnitFriendly(unitPersistent) ? 2 : 1);

                    // Everything below runs only inside the action window, with a targeting paint
                    // type and a resolvable target.
                    if (renderDecals)
                    {
                        if (isMech)
                        {
                            // Mechs have their projected rotation replaced by the flattened facing
                            // at the action's projected time.
                            var facingRotation = Quaternion.LookRotation(rotProjected.FlattenAndNormalize(), Vector3.up);
                            unit.ReplaceProjectedRotation(facingRotation);
                        }

                        if (!unitsWithAttackUI.Contains(unitID)) unitsWithAttackUI.Add(unitID);
                        // A target lock is drawn only for entity targets, from the owner's ghost
                        // position to the target's ghost position.
                        if (targetedEntity != null)
                        {
                            CIHelperWorldMarkers.OnUnitTargetLock(unitID, actionID, unitPersistent.faction.s,
                            unit.projectedPosition.v, targetedEntity.projectedPosition.v, targetedEntity.id.id);
                        }
                        
                        // The overload with an out parameter reports whether the display entered
                        // its range state. The targeting marker receives that value as its entered
                        // argument.
                        WorldUICombat.OnRangeDisplay(out bool entered, unitID, renderRole, posProjected, posEndPoint, ranges, false, 
                            visualizeDecals, scatterDegAtTime, false, 0f, weaponDestroyed, displayDefensive, true, 
                            dataTrajectory, false, false, 0f);

                        // Only the selected unit's action in Unit_Selection drives the targeting
                        // marker. Any such action also sets enteredTargetingUI, which prevents the
                        // exit below.
                        if (targetingUIActive && targetingUIActionLinked)
                        {
                            enteredTargetingUI = true;
                            
                            // Used when interacting with the weapon aiming marker
                            float distance = DataHelperStats.GetCachedStatForPart("wpn_range_min", actionPart);
                            float distanceOptimal = DataHelperStats.GetCachedStatForPart("wpn_range_max", actionPart);
                            // Effectiveness, accuracy and damage are taken at the straight-line
                            // distance to the aim point, with the scatter at the current time.
                            float eff = DataHelperStats.GetEffectivenessAtDistance(dataProjectile, directDistance, scatterDegAtTime, 
                                distance, distanceOptimal, false, out float aimAccuracy, out float aimDamage);
                            CIViewCombatMarkerTargeting.ins.OnRangeChange(eff, aimAccuracy, aimDamage, scatterDegAtTime, directDistance, 
                                entered, true, posEndPoint, actionPart, dataProjectile);
                        }
                    }
                }

                // Trigger TargetingUI to exit range state if none of the actions have been processed
                if (targetingUIActive && !enteredTargetingUI && CIViewCombatMarkerTargeting.ins.IsEntered())
                {
                    // Skipped whenever any selected-unit attack fed the marker this frame.
                    CIViewCombatMarkerTargeting.ins.TryExit(null);
                }

                // Receives every unit that got range UI from either loop, then closes the
                // lock-marker pass opened before the reaction loop.
                WorldUICombat.OnRangeEnd(unitsWithAttackUI);
                CIHelperWorldMarkers.OnUnitTargetLockPostUpdate();
                
                // Melee markers are driven entirely by the helper from the melee group at the
                // preview time.
                CIHelperWorldMarkers.UpdateMeleeMarker(meleeActions, timeNew);
                
                // The threshold is squared once so the pair test can compare squared distances
                // without a square root.
                float collisionDetectionDistance = DataShortcuts.anim.collisionWarningThreshold;
                float collisionDetectionDistanceSqr = Mathf.Pow(collisionDetectionDistance, 2f);
                // Warnings and overlays are cleared before the pair loop adds this frame's set.
                CIHelperWorldMarkers.OnCollisionWarningsRemoval();
                CIHelperOverlays.OnUnitCollisionsEnd();
                // Collision pass. Each eligible unit is compared against every other unit, and
                // only the first pair within the threshold produces a warning for unit1 before the
                // inner loop breaks. The pair test runs in both directions, so each unit of a
                // close pair gets its own warning.
                for (int i1 = 0; i1 < entitiesUnit.Count; i1++)
                {
                    CombatEntity unit1 = entitiesUnit[i1];
                    Vector3 unit1Pos = unit1.projectedPosition.v;
                    PersistentEntity unit1Persistent = IDUtility.GetLinkedPersistentEntity(unit1);
                    if (unit1Persistent == null) continue;
                    // Wrecked, non-functional or hidden units, and units without a projection
                    // view, are excluded as unit1. Partners are excluded by the same state checks.
                    if (unit1Persistent.isWrecked || !unit1Persistent.isFunctional || unit1.isHidden) continue;
                    if (!unit1.hasProjectionView || unit1.isHidden) continue;
                    float magnitudeMax = 0f;
                    float alphaMax = 0f;
                    for (int i2 = 0; i2 < entitiesUnit.Count; i2++)
                    {
                        if (i1 == i2) continue;
                        CombatEntity unit2 = entitiesUnit[i2];
                        Vector3 unit2Pos = unit2.projectedPosition.v;
                        PersistentEntity unit2Persistent = IDUtility.GetLinkedPersistentEntity(unit2);
                        if (unit2Persistent == null) continue;
                        if (unit2Persistent.isWrecked || !unit2Persistent.isFunctional || unit2.isHidden) continue;
                        
                        // A pair is skipped when both units are composite-linked, when either is
                        // tagged "flag_uncollideable", or when either has a prediction horizon.
                        if (unit1.hasUnitCompositeLink && unit2.hasUnitCompositeLink) continue;
                        bool unit1Ignored = ScenarioUtility.IsUnitTagged(unit1, "flag_uncollideable");
                        bool unit2Ignored = ScenarioUtility.IsUnitTagged(unit2, "flag_uncollideable");
                        if (unit1Ignored || unit2Ignored) continue;
                        if (unit1.hasPredictionTimeHorizon || unit2.hasPredictionTimeHorizon) continue;

                        // With a threshold of 6 and a distance of 3, magnitudeMax is
                        // InverseLerp(6, 0, 3) = 0.5. The visibility range is max(2, 3) = 3,
                        // giving an alpha of InverseLerp(6, 2, 3) = 0.75. The warning sits at the
                        // midpoint of the two units.
                        if (Vector3.SqrMagnitude(unit1Pos - unit2Pos) <= collisionDetectionDistanceSqr)
                        {
                            Vector3 collisionLocation = (unit1Pos + unit2Pos) * 0.5f;
                            float distance = Vector3.Distance(unit1Pos, unit2Pos);
                            float collisionVisibilityRange = Mathf.Max(2f, distance);
                            magnitudeMax = Mathf.InverseLerp(collisionDetectionDistance, 0f, distance);
                            alphaMax = Mathf.InverseLerp(collisionDetectionDistance, 2f, collisionVisibilityRange);
                            CIHelperWorldMarkers.OnCollisionWarningAdded(unit1.id.id, collisionLocation, alphaMax);
                            CIHelperOverlays.OnUnitCollisionPredicted(unit1.id.id, unit2.id.id, collisionLocation, distance, alphaMax);
                            break;
                        }
                    }
                    
                    // Reached only by units that passed the projection-view check above, so
                    // projectionView is present.
                    var linkView = unit1.projectionView;
                    var view = linkView.view;
                    // Repeats the fade computation of the ghost loop, without the landing
                    // override, so the collision magnitude can be applied with it.
                    float timeProjectionBase = projectedTurnNormalized;
                    float projectionDistance = (unit1.position.v - unit1.projectedPosition.v).sqrMagnitude;
                    float timeProjectionMagnitude = Mathf.Clamp01(projectionDistance - 0.1f);
                    
                    if (unit1.hasPredictionTimeHorizon && timeInTurn > unit1.predictionTimeHorizon.f)
                    {
                        float projectionHorizon = unit1.predictionTimeHorizon.f;
                        if (timeInTurn > projectionHorizon) timeProjectionMagnitude = 0f;
                        if (projectionHorizon > 0f) timeProjectionBase = timeInTurn / projectionHorizon;
                    }
                    
                    // Visibility again follows unitsWithVisibleGhost. Units skipped by the early
                    // continues keep the state set in the ghost loop.
                    view.OnVisibility(unitsWithVisibleGhost.Contains(unit1.id.id));
                    // The same projection call as in the ghost loop, now with the collision
                    // magnitude as an extra argument. It is 0 when no close pair was found.
                    UnitVisualUtility.UpdateProjection(view.visualManager, timeProjectionBase * timeProjectionMagnitude, magnitudeMax);
                }

                // Redraws splashes for timed-function actions, after the reset done earlier in
                // this refresh.
                var entitiesFunctionActions = functionActionsGroup.GetEntities(sharedActionBuffer);
                for (int i = 0; i < entitiesFunctionActions.Count; i++)
                {
                    var action = entitiesFunctionActions[i];
                    WorldUICombat.OnActionSplashRedraw(IDUtility.GetCombatEntity(action.actionOwner.combatID), action, timeNew);
                }
            }

            #endregion

            /// <summary>
            /// Derives animator parameters for a mech ghost. Actions active at the projected time
            /// set movement and hand-equipment use, and a dash or melee action overrides equipment
            /// use and may start the dash pose. Equipment tags pick integer codes per hand, and the
            /// selected unit's painted action is layered on top before everything is written to the
            /// animator.
            /// </summary>
            private void UpdateMechViewFromActions(ProjectedCombatView view, PersistentEntity unitPersistent, CombatEntity unitCombat, float projectedTime, HashSet<ActionEntity> actions)
            {
                bool velocityActive = false;
                bool hologramDashing = false;
                bool leftEquipmentBeingUsed = false;
                bool rightEquipmentBeingUsed = false;
                int rEquipmentType = 0;
                int lEquipmentType = 0;

                // All flags default to false and both codes to 0. A missing persistent or combat
                // entity leaves the animator untouched.
                if (unitPersistent == null || unitCombat == null) return;
                
                // Both hand sockets are resolved from a single part set fetched once.
                HashSet<EquipmentEntity> allParts = EquipmentUtility.GetPartsInUnit(unitPersistent);
                EquipmentEntity equipmentLeft = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_left", false, allParts);
                EquipmentEntity equipmentRight = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right", false, allParts);

                // Any active movement path sets velocityActive. An active equipment part matching
                // the left or right socket's ID marks that hand as in use.
                foreach (var action in actions)
                {
                    bool actionActive = TimeUtility.ContainsTime(projectedTime, action.startTime.f, action.duration.f);
                    if (actionActive)
                    {
                        if (action.hasMovementPath) velocityActive = true;
                        if (action.hasActiveEquipmentPart)
                        {
                            if (equipmentRight != null && equipmentRight.id.id == action.activeEquipmentPart.equipmentID)
                            {
                                rightEquipmentBeingUsed = true;
                            }

                            if (equipmentLeft != null && equipmentLeft.id.id == action.activeEquipmentPart.equipmentID)
                            {
                                leftEquipmentBeingUsed = true;
                            }
                        }

                        // A dash or melee action clears both hands and forces movement. Playback
                        // is the elapsed fraction of the action; for example, start 10, duration 2
                        // and projected time 11 give 0.5. The dash pose turns on when playback
                        // falls inside the pose window chosen by action type and partUsed.
                        if (action.hasMovementDash || action.hasMovementMeleeAttacker)
                        {
                            var anim = DataShortcuts.anim;
                            Vector2 meleePoseWindow = action.hasMovementMeleeAttacker
                                ? (action.movementMeleeAttacker.partUsed ? anim.meleePoseTimingsStandard : anim.meleePoseTimingsFallback)
                                : anim.dashPreviewPoseWindow;
                            
                            float actionDuration = action.duration.f;
                            float actionStart = action.startTime.f;
                            float playback = actionDuration > 0f ? Mathf.Clamp01(Mathf.Max(0f, projectedTime - actionStart) / actionDuration) : 0f;
                            leftEquipmentBeingUsed = false;
                            rightEquipmentBeingUsed = false;
                            velocityActive = true;
                            if (playback >= meleePoseWindow.x && playback <= meleePoseWindow.y)
                            {
                                hologramDashing = true;
                            }
                        }
                    }
                }
                
                // Right-hand codes are cannon 3, rifle 2, sword 4 and anything else 1. Left-hand
                // codes are blade 4, shield 5 and anything else 1. An empty socket stays 0. A
                // rifle here means a part tagged neither lightweight, heavyweight nor melee.
                bool hasLeftEquipment = equipmentLeft != null;
                bool hasRightEquipment = equipmentRight != null;
                bool hasShield = hasLeftEquipment && EquipmentUtility.IsPartTaggedAs(equipmentLeft, "type_defensive");
                bool hasRifle = hasRightEquipment && !EquipmentUtility.IsPartTaggedAs(equipmentRight, "type_lightweight") && !EquipmentUtility.IsPartTaggedAs(equipmentRight, "type_heavyweight") && !EquipmentUtility.IsPartTaggedAs(equipmentRight, "type_melee");
                bool hasCannon = hasRightEquipment && EquipmentUtility.IsPartTaggedAs(equipmentRight, "type_heavyweight") && !EquipmentUtility.IsPartTaggedAs(equipmentRight, "type_melee");
                bool hasBlade = hasLeftEquipment && EquipmentUtility.IsPartTaggedAs(equipmentLeft, "type_melee");
                bool hasSword = hasRightEquipment && EquipmentUtility.IsPartTaggedAs(equipmentRight, "type_melee");
                if (hasRightEquipment)
                {
                    if (hasCannon) rEquipmentType = 3;
                    else if (hasRifle) rEquipmentType = 2;
                    else if (hasSword) rEquipmentType = 4;
                    else rEquipmentType = 1;
                }

                if (hasLeftEquipment)
                {
                    if (hasBlade) lEquipmentType = 4;
                    else if (hasShield) lEquipmentType = 5;
                    else lEquipmentType = 1;
                }
                
                // Apply results of UI actions in editor so that player can see a preview of the animation at current time
                if (combat.hasUnitSelected && combat.unitSelected.id == unitCombat.id.id && input.hasSelectedAction)
                {
                    // The painted action's socket marks its hand as used. A painted dash or melee
                    // then recomputes playback from the painted start time (0 when none) and the
                    // data duration, clearing hands as in the action loop. A painted path only
                    // forces movement.
                    var actionPainted = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
                    var paintingType = actionPainted.dataCore.paintingType;

                    if (actionPainted.dataEquipment != null && actionPainted.dataEquipment.partUsed && !string.IsNullOrEmpty(actionPainted.dataEquipment.partSocket))
                    {
                        if (actionPainted.dataEquipment.partSocket == "equipment_right") rightEquipmentBeingUsed = true;
                        else if (actionPainted.dataEquipment.partSocket == "equipment_left") leftEquipmentBeingUsed = true;
                    }
                    // && binds tighter than ||, so this reads as (Dash with painted dash data) or
                    // (Melee with painted melee data).
                    bool hasMeleeAction = paintingType == PaintingType.Dash && input.hasPaintedDataDash || paintingType == PaintingType.Melee && input.hasPaintedDataMelee;
                    if (hasMeleeAction)
                    {
                        var anim = DataShortcuts.anim;
                        Vector2 meleePoseWindow = paintingType == PaintingType.Melee
                            ? (input.paintedDataMelee.partUsed ? anim.meleePoseTimingsStandard : anim.meleePoseTimingsFallback)
                            : anim.dashPreviewPoseWindow;
                            
                        float actionDuration = actionPainted.dataCore.duration;
                        float actionStart = input.hasPaintedStartTime ? input.paintedStartTime.f : 0f;
                        float playback = actionDuration > 0f ? Mathf.Clamp01(Mathf.Max(0f, projectedTime - actionStart) / actionDuration) : 0f;
                        leftEquipmentBeingUsed = false;
                        rightEquipmentBeingUsed = false;
                        velocityActive = true;
                        if (playback >= meleePoseWindow.x && playback <= meleePoseWindow.y)
                        {
                            hologramDashing = true;
                        }
                    }
                    if (paintingType == PaintingType.Path) velocityActive = true;
                }

                // Parameters are written by hash. The animator's update mode is set to
                // UnscaledTime every call.
                var animatorView = view.animator;
                animatorView.SetBool(AnimParamsHashed.isLeftEquipmentBeingUsed, leftEquipmentBeingUsed);
                animatorView.SetBool(AnimParamsHashed.isRightEquipmentBeingUsed, rightEquipmentBeingUsed);
                animatorView.SetBool(AnimParamsHashed.isHologramMoving, velocityActive);
                animatorView.SetInteger(AnimParamsHashed.rEquipmentType, rEquipmentType);
                animatorView.SetInteger(AnimParamsHashed.lEquipmentType, lEquipmentType);
                animatorView.SetBool(AnimParamsHashed.airDrop, unitCombat.hasLandingData);
                animatorView.SetBool(AnimParamsHashed.isHologramDashing, hologramDashing);
                animatorView.updateMode = AnimatorUpdateMode.UnscaledTime;
            }
            
            /// <summary>
            /// Draws the beam or projectile preview for one attack action under the ID "act_{id}".
            /// The early returns below keep any earlier drawing when the component data is
            /// incomplete or a replay is running. Once an action has started and has activations,
            /// its old shapes are always cleared before any redraw.
            /// </summary>
            private void PredictActionEquipment(float time, ActionEntity action, EquipmentEntity part, DataContainerSubsystem subsystemBlueprint, CombatEntity unitCombat, Vector3 rotationLimits)
            {
                if (!displayProjectilePrediction) return;

                #region Failsafes
                
                if (action == null || subsystemBlueprint == null || unitCombat == null) return;
                
                // UI clears on replay start
                if (CombatReplayHelper.IsReplayActive()) return;

                float timeStart = action.startTime.f;
                // Actions that have not started by the preview time have nothing to draw, and
                // their previous drawing is cleared.
                if (timeStart >= time)
                {
                    ShapesDrawer.ClearByID($"act_{action.id.id}");
                    return;
                }

                if (subsystemBlueprint.activationProcessed == null) return;

                // The activation count comes from the "act_count" stat, rounded to the nearest
                // integer. A result of 0 or less draws nothing.
                int actionsPerActivation = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_count", part));
                if (actionsPerActivation <= 0) return;

                string predictionID = $"act_{action.id.id}";
                
                // Clearing first means each refresh replaces the previous frame's shapes for this
                // action, rather than adding to them.
                ShapesDrawer.ClearByID(predictionID);

                var persistentEntity = IDUtility.GetLinkedPersistentEntity(unitCombat);
                var unitBlueprint = persistentEntity != null && persistentEntity.hasDataLinkUnitBlueprint ? persistentEntity.dataLinkUnitBlueprint.data : null;
                if (persistentEntity == null || unitBlueprint == null) return;

                #endregion

                // When both data blocks exist, the beam sketch wins and projectiles are not drawn.
                if (subsystemBlueprint.beamProcessed != null)
                {
                    PredictActionBeam(time, action, part, subsystemBlueprint, unitCombat, predictionID, rotationLimits);
                    return;
                }
                
                if (subsystemBlueprint.projectileProcessed != null)
                {
                    PredictActionProjectiles(time, action, part, subsystemBlueprint, unitCombat, actionsPerActivation, predictionID, rotationLimits);
                    return;
                }
            }

            /// <summary>
            /// Returns (secondary rotation speed, yaw limit, pitch limit). The defaults are 1000,
            /// -1 and -1, and a non-positive limit means unlimited. The blueprint speed applies
            /// first, a composite root's core speed replaces it, and animation overrides replace
            /// all three values.
            /// </summary>
            private Vector3 GetRotationLimits(CombatEntity unitCombat, DataContainerUnitBlueprint unitBlueprint)
            {
                float rotationLimitSecondary = 1000f;
                float yawLimit = -1f;
                float pitchLimit = -1f;

                if (unitBlueprint != null)
                {
                    rotationLimitSecondary = unitBlueprint.secondaryRotationSpeedLimit;
                }

                if (unitCombat != null)
                {
                    if (unitCombat.hasUnitCompositeLink && unitCombat.hasUnitCompositeRoot)
                    {
                        var unitComposite = DataMultiLinker<DataContainerUnitComposite>.GetEntry(unitCombat.unitCompositeLink.blueprintKey);
                        if (unitComposite != null && unitComposite.coreProcessed != null)
                        {
                            rotationLimitSecondary = unitComposite.coreProcessed.speedRotationSecondary;
                        }
                    }

                    if (unitCombat.hasUnitAnimationOverrides)
                    {
                        UnitAnimationOverrides animationOverrides = unitCombat.unitAnimationOverrides;
                        rotationLimitSecondary = animationOverrides.secondaryRotationSpeed;
                        yawLimit = animationOverrides.secondaryYawLimit;
                        pitchLimit = animationOverrides.secondaryPitchLimit;
                    }
                }
                
                return new Vector3(rotationLimitSecondary, yawLimit, pitchLimit);
            }
            
            /// <summary>
            /// Brings an angle into the range -180 to 180; for example, 270 becomes -90 and -190
            /// becomes 170. The loops also handle multiple wraps, such as 900 becoming 180.
            /// </summary>
            private static float WrapAngle(float angle)
            {
                while (angle > 180f)
                    angle -= 360f;
                while (angle < -180f)
                    angle += 360f;
                return angle;
            }

            /// <summary>
            /// Bends a target direction toward a facing, by at most yawLimit degrees around the
            /// vertical and pitchLimit degrees up or down. When neither limit is positive, the
            /// input is returned unchanged.
            /// </summary>
            private static Vector3 LimitTargetDirection(Vector3 directionFacing, Vector3 directionTarget, float yawLimit, float pitchLimit)
            {
                bool yawLimited = yawLimit > 0f;
                bool pitchLimited = pitchLimit > 0f;
                if (yawLimited || pitchLimited)
                {
                    Quaternion rotationFacing = Quaternion.LookRotation(directionFacing);
                    Vector3 desiredFlat = directionTarget.FlattenAndNormalize();

                    // The target yaw comes from the flattened direction, so pitch does not affect
                    // it.
                    float targetYaw = WrapAngle(Quaternion.LookRotation(desiredFlat, Vector3.up).eulerAngles.y);
                        
                    if (yawLimited)
                    {
                        // RotateTowards moves from the facing toward the target yaw by at most
                        // yawLimit degrees. For example, a facing yaw of 0, a target of 90 and a
                        // limit of 30 give 30.
                        targetYaw = Quaternion.RotateTowards(rotationFacing, Quaternion.Euler(0f, targetYaw, 0f), yawLimit).eulerAngles.y;
                    }
                        
                    float targetPitch = WrapAngle(Quaternion.LookRotation(directionTarget).eulerAngles.x);
                    if (pitchLimited)
                    {
                        // The pitch is limited relative to a level rotation at the already limited
                        // yaw. A target pitch of 40 with a limit of 15 gives 15.
                        targetPitch = Quaternion.RotateTowards(Quaternion.Euler(0f, targetYaw, 0f), Quaternion.Euler(targetPitch, targetYaw, 0f), pitchLimit).eulerAngles.x;
                    }
                        
                    Quaternion directionLimited = Quaternion.Euler(targetPitch, targetYaw, 0f);
                    directionTarget = directionLimited * Vector3.forward;
                }
                return directionTarget;
            }
            
            /// <summary>
            /// Draws a growing beam line from a point 5 units ahead of the owner's projected
            /// origin. The line is cut short at environment hits, with markers at the start, the
            /// aim point and any hit point. Nothing is drawn outside the buffered action window.
            /// </summary>
            private void PredictActionBeam(float time, ActionEntity action, EquipmentEntity part, DataContainerSubsystem subsystemBlueprint, CombatEntity unitCombatOwner, string visualID, Vector3 rotationData)
            {
                float distance = DataHelperStats.GetCachedStatForPart("wpn_range_max", part);

                float bufferPreview = DataShortcuts.anim.targetedActionBuffer;
                // The window is shrunk by the preview buffer at both ends. For example, start 10,
                // duration 2 and buffer 0.2 draw only between 10.2 and 11.8.
                float timeStart = action.startTime.f + bufferPreview;
                float timeDurationAdjusted = action.duration.f - bufferPreview * 2f;
                float timePreviewEnd = timeStart + timeDurationAdjusted;
                
                var settingsDebug = DataShortcuts.uiDebug;
                bool friendlyUnit = CombatUIUtility.IsUnitFriendly(unitCombatOwner);

                if (time < timeStart || time > timePreviewEnd) return;
                
                PathUtility.GetProjectedTransformAtTime(unitCombatOwner, time, out Vector3 posSelfProjected, out Vector3 rotSelfProjected);
                if (unitCombatOwner.hasLocalCenterPoint)
                {
                    var facingRotation = Quaternion.LookRotation(rotSelfProjected);
                    posSelfProjected += facingRotation * unitCombatOwner.localCenterPoint.v;
                }

                Vector3 posTargetPoint = CombatUtilities.GetTargetPointFinal(time, posSelfProjected, action, posSelfProjected,
                    Quaternion.LookRotation(rotSelfProjected), out var heightData);
                posTargetPoint += heightData;

                Vector3 posTargetRelative = posTargetPoint - posSelfProjected;
                Vector3 directionForward = posTargetRelative.normalized;
                Vector3 posStartVisual = posSelfProjected + directionForward * 5f;
                
                Color colorActionPreview = friendlyUnit ? settingsDebug.colorProjProjectileFriendly : settingsDebug.colorProjProjectileEnemy;
                float actionPreviewLineSize = settingsDebug.lineSizeProjectile;
                // The beam reaches full range 0.25 after the window opens. Halfway through that
                // ramp it spans half of "wpn_range_max".
                float activationProgress = Mathf.Clamp01((time - timeStart) / 0.25f);

                float yawLimit = rotationData.y;
                float pitchLimit = rotationData.z;
                    
                if (yawLimit > 0f || pitchLimit > 0f) 
                    directionForward = LimitTargetDirection(rotSelfProjected, directionForward, yawLimit, pitchLimit);
                
                Ray rayForward = new Ray(posStartVisual, directionForward);
                Vector3 beamEnd = posStartVisual + directionForward * (distance * activationProgress);
                bool beamHit = false;
                // Only the environment layer mask is tested, and the hit point replaces the beam
                // end.
                if (Physics.Raycast(rayForward, out RaycastHit raycastHit, distance * activationProgress, LayerMasks.environmentMask))
                {
                    beamEnd = raycastHit.point;
                    beamHit = true;
                }
                ShapesDrawer.DrawLineHighlighted(posStartVisual, beamEnd,
                    colorActionPreview, actionPreviewLineSize, 5f, 1f, visualID);
                
                ShapesDrawer.DrawSphere(posTargetPoint, actionPreviewLineSize + 0.1f,
                    colorActionPreview, 5f, visualID);
                if (beamHit)
                    ShapesDrawer.DrawSphere(beamEnd, 1f,
                        colorActionPreview, 5f, visualID);
                ShapesDrawer.DrawSphere(posStartVisual, 1f,
                    colorActionPreview, 5f, visualID);
            }

            /// <summary>
            /// Sketches each shot of a projectile activation that has fired by the preview time.
            /// Shot times are spread over the action's fire window, a charge flash shows for the
            /// first 0.5 after each shot, and live projectiles are drawn while younger than their
            /// lifetime. Unity's global random state is seeded from the action ID for the loop and
            /// restored at the end.
            /// </summary>
            private void PredictActionProjectiles(float time, ActionEntity action, EquipmentEntity part, DataContainerSubsystem subsystemBlueprint, 
                CombatEntity unitCombatOwner, int actionsPerActivation, string visualID, Vector3 rotationData)
            {
                var actionBlueprint = subsystemBlueprint.activationProcessed;
                var dataProjectile = subsystemBlueprint.projectileProcessed;

                bool hasGuidance = dataProjectile.guidanceData != null;
                float projectileSpeed = DataHelperStats.GetCachedStatForPart("wpn_speed", part);
                // A non-guided projectile with zero or negative speed cannot be placed, so nothing
                // is drawn. Guided projectiles proceed regardless of speed.
                if (projectileSpeed <= 0f && !hasGuidance) return;
                
                // Setup randomized target spread
                int actionID = action.id.id;
                
                // Seeding from the action ID makes the sequence of Unity random values repeat on
                // every refresh for the same action. The saved state is restored after the loop so
                // other random users are not shifted.
                UnityEngine.Random.State previousState = UnityEngine.Random.state;
                UnityEngine.Random.InitState(actionID);
                
                int projectileSamples = dataProjectile.distribution != null ? dataProjectile.distribution.samples : 1;
                float scatterAngle = ActionUtility.GetScatterAngleAtTime(unitCombatOwner, part, time);
                float shotScatterX = DataShortcuts.sim.shotScatterXScalar;
                float shotScatterY = DataShortcuts.sim.shotScatterYScalar;

                float projectileLifetime = DataHelperStats.GetCachedStatForPart("wpn_proj_lifetime", part);
                float projectileRadius = DataHelperStats.GetCachedStatForPart("wpn_damage_radius", part);
                bool hasSplash = dataProjectile.splashDamage != null && projectileRadius > 1f;
                
                float bufferPreview = DataShortcuts.anim.targetedActionBuffer;
                float timeStart = action.startTime.f + bufferPreview;
                float timeDuration = action.duration.f;
                float timeDurationAdjusted = action.duration.f - bufferPreview * 2f;
                float timePreviewEnd = timeStart + timeDurationAdjusted;

                // A timing block narrows the fire window to the fractions timeFrom and timeTo of
                // the buffered window. An exponent other than 1 skews how the shots are spaced
                // inside it.
                bool useTiming = actionBlueprint.timing != null;
                bool useTimingPartially = useTiming && !UtilityMath.RoughlyEqual(actionBlueprint.timing.exponent, 1f);
                float fireTimeStart = timeStart;
                float fireTimeEnd = timePreviewEnd;

                var settingsDebug = DataShortcuts.uiDebug;
                float guidanceStart = settingsDebug.guidanceDelay;
                bool friendlyUnit = CombatUIUtility.IsUnitFriendly(unitCombatOwner);
                    
                float yawLimit = rotationData.y;
                float pitchLimit = rotationData.z;
                bool isYawLimited = yawLimit > 0f;
                bool isPitchLimited = pitchLimit > 0f;
                bool isRotationLimited = isYawLimited || isPitchLimited;
                
                if (useTiming)
                {
                    fireTimeStart = Mathf.Lerp(timeStart, timePreviewEnd, actionBlueprint.timing.timeFrom);
                    fireTimeEnd = Mathf.Lerp(timeStart, timePreviewEnd, actionBlueprint.timing.timeTo);
                }
                
                var actionColorPreview = friendlyUnit ? settingsDebug.colorProjProjectileFriendly : settingsDebug.colorProjProjectileEnemy;
                float actionPreviewLineSize = settingsDebug.lineSizeProjectile;
                // Shots later than 5 after the buffered start are not drawn. A unit with a
                // prediction horizon instead uses simulation time plus that horizon as the cutoff.
                float timeLimit = timeStart + 5f;
                if (unitCombatOwner.hasPredictionTimeHorizon)
                {
                    timeLimit = combat.simulationTime.f + unitCombatOwner.predictionTimeHorizon.f;
                }

                // For constant-rate weapons whose action duration differs from the part's own, the
                // shot count is rescaled to keep the rate. For example, a part duration of 2 with
                // buffer 0.2 gives 1.6; 4 shots give a rate of 2.5; an action with an adjusted
                // duration of 2.6 then gets ceil(6.5) = 7 shots.
                float equipmentActionDuration = DataHelperStats.GetEquipmentActionDuration(part);
                if (subsystemBlueprint.projectileProcessed != null && !UtilityMath.RoughlyEqual(equipmentActionDuration, timeDuration) 
                    && 
                    EquipmentUtility.IsPartTaggedAs(part, "type_constant_rate_firing"))
                {
                    float timeForProjections = equipmentActionDuration - bufferPreview * 2f;
                    float kpsActivation = Mathf.Max(1f, (float) actionsPerActivation) / Mathf.Max(0.1f, timeForProjections);
                    actionsPerActivation = Mathf.CeilToInt(timeDurationAdjusted * kpsActivation);
                }

                for (int i = 0; i < actionsPerActivation; i++)
                {
                    // Shots are spaced evenly from 0 to 1; with 5 shots, shot 2 sits at 0.5, and
                    // an exponent of 2 moves it to 0.25. A single shot gets 1 and fires at the end
                    // of the window.
                    float projectionIndex = actionsPerActivation > 1 ? ((float) i) / (actionsPerActivation - 1) : 1f;
                    if (useTimingPartially) projectionIndex = Mathf.Pow(projectionIndex, actionBlueprint.timing.exponent);

                    float timeProjectedStart = Mathf.Lerp(fireTimeStart, fireTimeEnd, projectionIndex);
                    // Shots that have not fired by the preview time or that fire at or after the
                    // limit are skipped.
                    if (timeProjectedStart >= time) continue;
                    if (timeProjectedStart >= timeLimit) continue;
                    float timeDifference = time - timeProjectedStart;
                    const float activationTime = 0.5f;
                    // A shot younger than 0.5 shows the charge flash. A shot younger than its
                    // lifetime is still in flight; both can hold at once.
                    bool isChargingUp = timeDifference < activationTime;
                    bool active = timeDifference < projectileLifetime;

                    Quaternion scatterRotation = CombatUtilities.ScatterAngleXY(scatterAngle, shotScatterX, shotScatterY, projectileSamples);

                    if (isChargingUp || active)
                    {
                        // Each shot starts from the owner's projected pose at that shot's fire
                        // time, so a moving unit fires from different points.
                        PathUtility.GetProjectedTransformAtTime(unitCombatOwner, timeProjectedStart, out Vector3 posSelfProjected, out Vector3 rotSelfProjected);
                        if (unitCombatOwner.hasLocalCenterPoint)
                        {
                            var facingRotation = Quaternion.LookRotation(rotSelfProjected);
                            posSelfProjected += facingRotation * unitCombatOwner.localCenterPoint.v;
                        }
                        
                        float timeProjectionEval = timeProjectedStart;
                        
                        // Guided shots at an entity aim at where the target is at the later of the
                        // fire time and the preview time minus guidanceDelay, so the aim trails
                        // the target by that delay.
                        if (dataProjectile.guidanceData != null && action.hasTargetedEntity)
                        {
                            timeProjectionEval = Mathf.Max(timeProjectionEval, time - settingsDebug.guidanceDelay);
                        }

                        Vector3 posTargetPoint = CombatUtilities.GetTargetPointFinal(timeProjectionEval, posSelfProjected, action, posSelfProjected,
                            Quaternion.LookRotation(rotSelfProjected), out var heightData);
                        posTargetPoint += heightData;

                        Vector3 posTargetRelative = posTargetPoint - posSelfProjected;
                        Vector3 directionForward = posTargetRelative.normalized;

                        if (isRotationLimited && (isChargingUp || active)) 
                            directionForward = LimitTargetDirection(rotSelfProjected, directionForward, yawLimit, pitchLimit);
                        
                        // The muzzle direction is the clamped aim direction rotated by the shot's
                        // scatter. The visual start stays 5 units along the unscattered aim.
                        Vector3 posStartVisual = posSelfProjected + directionForward * 5f;
                        Vector3 directionMuzzle = Quaternion.LookRotation(directionForward) * scatterRotation * Vector3.forward;
                        float targetDistance = posTargetRelative.magnitude;

                        // At an age of 0.25 the flash is halfway: a width of 0.55, a length of
                        // 3.5, and a colour halfway between the firing and preview colours at
                        // alpha 0.5.
                        if (isChargingUp)
                        {
                            float timePreview = Mathf.Clamp01(timeDifference / activationTime);
                            Color colorChargeFlash = UtilityColor.WithAlpha(Color.Lerp(settingsDebug.colorProjFiring, actionColorPreview, timePreview), 1f - timePreview);
                            float lineWidthCharge = Mathf.Lerp(1f, 0.1f, timePreview);
                            ShapesDrawer.DrawLineHighlighted(posStartVisual, posStartVisual + directionMuzzle * (0.5f + 6f * timePreview),
                                colorChargeFlash, lineWidthCharge, 5f, 1f - timePreview, visualID);
                        }

                        // A shot past its lifetime still shows its flash if it is young enough,
                        // but gets no projectile sketch.
                        if (!active) continue;

                        if (hasGuidance)
                        {
                            ProcessUIProjectionGuided(time, settingsDebug, posSelfProjected, posTargetPoint, actionColorPreview, actionPreviewLineSize, guidanceStart, 
                                dataProjectile, projectileSpeed, projectileLifetime, action, visualID, hasSplash, projectileRadius, posStartVisual, timeProjectedStart,
                                timeProjectionEval, posTargetRelative, directionMuzzle);
                        }
                        else
                        {
                            ProcessUIProjection(time, settingsDebug, actionColorPreview, actionPreviewLineSize, projectileSpeed, projectileLifetime, dataProjectile, visualID, 
                                hasSplash, posStartVisual, posTargetPoint, directionMuzzle, targetDistance, timeDifference);
                        }
                    }
                }

                // Restores the global random state saved before seeding.
                UnityEngine.Random.state = previousState;
            }

            /// <summary>
            /// Draws a 3-unit streak for an unguided shot, at speed times age along the muzzle
            /// direction; speed 100 and age 0.3 put it 30 out. The streak shows only while the age
            /// is below the travel time to the target distance (distance 60 at speed 100 gives
            /// 0.6), capped by the lifetime. No streak appears once the path up to the projectile
            /// crosses the environment.
            /// </summary>
            private void ProcessUIProjection(float time, DataBlockDebugDrawing settingsDebug, Color colorAction, float widthAction, float projectileSpeed, float lifetime, 
                DataBlockSubsystemProjectile_V2 dataProjectile, string visualID, bool hasSplash, Vector3 posStartVisual, Vector3 posEnd, Vector3 directionMuzzle, float distance, 
                float timeDifference)
            {
                Vector3 posProj = posStartVisual + directionMuzzle * (projectileSpeed * timeDifference);
                float actualTime = distance / projectileSpeed;
                Ray rayCast = new Ray(posStartVisual, directionMuzzle);
                bool hitTerrain = false;
                float distance1 = Vector3.Distance(posProj, posStartVisual);
                // The ray is cast from the visual start to the projectile's current position only,
                // so terrain beyond it does not hide the streak yet.
                if (Physics.Raycast(rayCast, out RaycastHit hit, distance1, LayerMasks.environmentMask))
                {
                    actualTime = 0f;
                    hitTerrain = true;
                }

                if (actualTime > lifetime) actualTime = lifetime;

                if (!hitTerrain && timeDifference < actualTime)
                    ShapesDrawer.DrawLineHighlighted(posProj, posProj - directionMuzzle * 3f,
                        colorAction, widthAction, 5f, 0.5f, visualID);
            }

            /// <summary>
            /// Draws a guided shot along its UI trajectory curve, which is used only when it has
            /// more than 2 keys. Before arrival the streak follows the curve. After arrival, a shot
            /// with splash shows a splash marker: a sphere that grows toward expiry for
            /// proximity-fused shots that are inert before hitting and survive environment hits, or
            /// a briefly shrinking sphere for the others.
            /// </summary>
            private void ProcessUIProjectionGuided(float time, DataBlockDebugDrawing settingsDebug, Vector3 posSelfView, Vector3 posTarget, 
                Color colorAction, float widthAction, float guidanceStart, DataBlockSubsystemProjectile_V2 dataProjectile, 
                float projectileSpeed, float lifetime, ActionEntity actionGameplay, string visualID, bool hasSplash, float radiusSplash, 
                Vector3 posOrigin, float timeStart, float timeTarget, Vector3 relativeTarget, Vector3 direction)
            {
                float distance = relativeTarget.magnitude;
                var uiTrajectory = dataProjectile.uiTrajectory;
                if (uiTrajectory?.curve?.curve != null && uiTrajectory.curve.curve.length > 2)
                {
                    float timeDifference = time - timeStart;
                    float overTime = uiTrajectory.GetArrivalTime(distance);
                    if (timeDifference < overTime) // Keep original expanding line until overtime is done
                    {
                        // Get two evaluated points in the curve and calculate direction from one to the other; helps with over-time shooting that leads to bendy lines
                        float timeInArc = timeDifference / Mathf.Max(0.01f, overTime);
                        Vector3 posProj = uiTrajectory.GetProjectedPosition(timeInArc, distance, posOrigin, posTarget);
                        // The point 0.05 earlier on the arc gives the streak its direction. At the
                        // very start both samples coincide, so the muzzle direction is used
                        // instead.
                        Vector3 posProjPrev = uiTrajectory.GetProjectedPosition(Mathf.Clamp01(timeInArc - 0.05f), distance, posOrigin, posTarget);
                        Vector3 dirOverTime = posProj == posProjPrev ? direction : (posProj - posProjPrev).normalized;

                        ShapesDrawer.DrawLineHighlighted(posProj, posProj - dirOverTime * 3f,
                            colorAction, widthAction, 5f, 0.5f, visualID);
                    }
                    else if (hasSplash)
                    {
                        float excessTime = timeDifference - overTime;
                        
                        var proximityData = dataProjectile.fuseProximity;
                        bool immortalWithInert = dataProjectile != null && dataProjectile.hitResponse != null && dataProjectile.fuseProximity != null 
                                                 && !dataProjectile.hitResponse.envHitDestruction && proximityData.inertBeforeHit;

                        if (immortalWithInert)
                        {
                            // The reveal rises to 0.5 during the first 0.25 after arrival, holds
                            // at 0.5, and climbs to 1 over the final unit before expiry. For
                            // example, lifetime 5, arrival 2 and excess 2.5 leave 0.5 to expire,
                            // giving 0.75. The sphere radius is half the reveal and its alpha is 1
                            // minus the reveal.
                            float timeToExpire = lifetime - overTime - excessTime;
                            float timeReveal = 0f;
                            if (excessTime < 0.25f)
                            {
                                timeReveal = Mathf.Clamp01(excessTime / 0.25f) * 0.5f;
                            }
                            else
                            {
                                if (timeToExpire < 1f)
                                {
                                    timeReveal = 0.5f + (1f - timeToExpire) * 0.5f;
                                }
                                else
                                {
                                    timeReveal = 0.5f;
                                }
                            }

                            ShapesDrawer.DrawSphere(posTarget, timeReveal * 0.5f, 
                                UtilityColor.WithAlpha(colorAction, 1f - timeReveal), 
                                5f, visualID);
                            WorldUICombat.OnSplashRedraw(posTarget, radiusSplash, timeReveal, true);
                        }
                        else if (excessTime < 0.5f)
                        {
                            // Other splash shots show a sphere that shrinks over 0.5 after
                            // arrival. At an excess of 0.25 the progress is 0.5, so the radius is
                            // 0.75 and the alpha 0.5. After that nothing is drawn.
                            float excessTimeProgress = excessTime / 0.5f;
                            float excessTimeComplement = 1f - excessTimeProgress;
                            ShapesDrawer.DrawSphere(posTarget, excessTimeComplement * 1.5f, 
                                UtilityColor.WithAlpha(colorAction, excessTimeComplement), 
                                5f, visualID);
                            WorldUICombat.OnSplashRedraw(posTarget, radiusSplash, excessTimeProgress, false);
                        }
                    }
                }
            }
        }
}
