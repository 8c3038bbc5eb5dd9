/*
 * Turns timed action entities into per-unit motion, facing and aim on each simulation tick.
 * Execute runs a fixed sequence: CleanActionsList starts, ends and disposes actions and runs their
 * functions; AssignUpcomingActions picks each unit's current and upcoming actions with countdowns;
 * the positional, dash and melee updates set position and direction targets and advance stages;
 * UpdateUnits filters position and rotation toward those targets and steers mech arm and torso
 * pivots. Later steps read components written by earlier ones, so the order matters. Reaction
 * range cones and retreat airlifts come last. Reused list buffers are shared, so each GetEntities
 * call overwrites the previous contents.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using Sirenix.OdinInspector;

using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Functions;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Combat.Components;

// Smoothly evaluate transform/velocity/rotation curves, send updates on active position/rotation/target locks, etc.

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Reacts to combat entities whose SimulationTime component was added or replaced, but Execute
    /// never reads the collected list; it treats the event only as a tick signal and takes time,
    /// delta and simulating state from the combat context's unique components.
    /// </summary>
    public class ActionPlaybackSystem : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// Passed to ScenarioUtility.ChangeUnitScenarioTags once per airlift, on the first tick a
        /// unit has no AirliftData; every key is paired with true. The dictionary is static, so all
        /// instances share this one table and a runtime edit changes every later airlift.
        /// </summary>
        private static Dictionary<string, bool> airliftTagChanges = new Dictionary<string, bool>()
        {
            { "flag_uncollideable", true },
            { "flag_untargetable", true },
            { "flag_no_damage_in", true },
            { "flag_no_concussion_in", true },
        };

        /// <summary>
        /// Refilled by GetEntities in CleanActionsList, UpdatePositionalActions, UpdateDashActions,
        /// UpdateMeleeActions and UpdateAirlifts in turn. A list taken from it is only valid until
        /// the next of these steps refills it, so no step may keep it across another step.
        /// </summary>
        private readonly List<ActionEntity> generalActionBuffer = new List<ActionEntity>();
        /// <summary>
        /// Kept apart from the general buffer so the reaction pass can enumerate its own group
        /// without overwriting the action list any other step holds.
        /// </summary>
        private readonly List<ActionEntity> reactionActionBuffer = new List<ActionEntity>();
        /// <summary>
        /// Shared by AssignUpcomingActions and UpdateUnits, which both iterate the units group and
        /// refill it from scratch each time.
        /// </summary>
        private readonly List<CombatEntity> unitsBuffer = new List<CombatEntity>();

        private readonly CombatContext combat;
        private readonly ActionContext actionContext;

        private readonly IGroup<ActionEntity> allActions;
        private readonly IGroup<ActionEntity> positionalActions;
        private readonly IGroup<ActionEntity> meleeActions;
        private readonly IGroup<ActionEntity> dashActions;
        private readonly IGroup<ActionEntity> retreatAirliftActions;
        private readonly IGroup<CombatEntity> units;
        IGroup<ActionEntity> reactionActionsGroup;

        public ActionPlaybackSystem(Contexts context) : base(context.combat) 
        {
            actionContext = context.action;
            combat = context.combat;

            // Every timed, owned action not yet destroyed, including completed and disposed ones,
            // so CleanActionsList still runs owner checks and end handling for them.
            allActions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime).NoneOf(ActionMatcher.Destroyed));
            // Primary-track actions that either follow a processed path or hold a facing
            // direction; completed ones drop out, so only live movement and wait actions set
            // position and facing targets.
            positionalActions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime, ActionMatcher.OnPrimaryTrack).AnyOf(ActionMatcher.TargetedDirection, ActionMatcher.MovementPathProcessed).NoneOf(ActionMatcher.CompletedAction, ActionMatcher.Destroyed));
            // Airlifts need both airlift data and an attached strike; they stay in the group until
            // completed, and UpdateAirlifts also waits for the started flag.
            retreatAirliftActions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime, ActionMatcher.RetreatAirliftData, ActionMatcher.StrikeAttached).NoneOf(ActionMatcher.CompletedAction, ActionMatcher.Destroyed));
            // Reactions need all four dependency components; melee attackers and disposed actions
            // are excluded, so they never get a range cone or scan light.
            reactionActionsGroup = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.StartTime, ActionMatcher.Duration, ActionMatcher.ActionOwner, ActionMatcher.ReactionDependencyKey, ActionMatcher.ReactionDependencyData, ActionMatcher.ReactionDependencyTiming, ActionMatcher.ReactionDependencyRange).NoneOf(ActionMatcher.MovementMeleeAttacker, ActionMatcher.Disposed, ActionMatcher.Destroyed));
            // Melee actions without a movement data link; the dash group below uses the same
            // exclusion.
            meleeActions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime, ActionMatcher.MovementMeleeAttacker).NoneOf(ActionMatcher.DataLinkActionMovement, ActionMatcher.CompletedAction, ActionMatcher.Destroyed));
            dashActions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime, ActionMatcher.MovementDash).NoneOf(ActionMatcher.DataLinkActionMovement, ActionMatcher.CompletedAction, ActionMatcher.Destroyed));
            // Units that are neither hidden nor landing; those two kinds get no action assignment,
            // filtering or rotation here.
            units = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag).NoneOf(CombatMatcher.Hidden, CombatMatcher.LandingData));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Only entities still holding SimulationTime at execution time are passed on.
            return entity.hasSimulationTime;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Fires whenever the simulation time component is added or replaced, that is once per
            // simulated step.
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Nothing runs while simulation is paused or before the game has loaded.
            if (!combat.Simulating || !IDUtility.IsGameLoaded())
                return;

            float t = combat.simulationTime.f;

            // A zero or negative step is skipped entirely because UpdateUnits divides displacement
            // by dt to get velocity and the spring filter scales by dt; a zero dt there would give
            // infinite or NaN velocity.
            if (combat.simulationDeltaTime.f <= 0f)
                return;

            CombatStrikeHelper.UpdateAnimationsExternal(t);

            // CleanActionsList runs first so started, ended and completed flags are current before
            // AssignUpcomingActions filters on them; assignment must come before UpdateUnits,
            // which reads the current and upcoming slots it writes.
            CleanActionsList();
            AssignUpcomingActions();
            UpdatePositionalActions();
            UpdateDashActions();
            UpdateMeleeActions();
            UpdateUnits();
            VisualizeCheckedReactions(t);
            UpdateAirlifts(t);
        }

        /// <summary>
        /// Checks the mech view first and falls back to the tank view only when there is no mech
        /// view with a live GameObject; returns true only when the chosen view has
        /// debugActionPlayback set. Debug logs and line drawing in UpdateUnits depend on this flag.
        /// </summary>
        private bool IsDebugEnabled(CombatEntity unitCombat)
        {
            bool debug = false;

            if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
            {
                var unitView = unitCombat.mechAnimationView.view;
                if (unitView != null && unitView.debugActionPlayback == true)
                {
                    debug = true;
                }
            }
            else if (unitCombat.hasTankAnimationView && unitCombat.tankAnimationView.view.gameObject != null)
            {
                var unitView = unitCombat.tankAnimationView.view;
                if (unitView != null && unitView.debugActionPlayback == true)
                {
                    debug = true;
                }
            }

            return debug;
        }

        /// <summary>
        /// Drives units during retreat airlifts. On the first started tick it latches position and
        /// direction, disposes the unit's other actions and applies the airlift tags; on every tick
        /// it samples the airlift clip at the elapsed time and forces the unit's transform to the
        /// clip pose placed in the latched frame.
        /// </summary>
        private void UpdateAirlifts(float currentTime)
        {
            // Get actions

            var airliftActions = retreatAirliftActions.GetEntities(generalActionBuffer);
            
            for (int i = 0; i < airliftActions.Count; i++)
            {
                var action = airliftActions[i];
                // Started is set by CleanActionsList once simulation time reaches the action
                // start, so airlifts that have not begun are left untouched.
                if (!action.isStarted)
                    continue;

                var unitCombat = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                if (unitCombat == null || unitCombat.isHidden || unitCombat.isCrashing)
                    continue;

                var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                // Wrecked units and units without a persistent link are skipped, as are hidden or
                // crashing ones above, so none of them is moved.
                if (unitPersistent == null || unitPersistent.isWrecked)
                {
                    continue;
                }

                var unitView = unitCombat.hasCombatView ? unitCombat.combatView.view : null;
                var visualManager = unitView != null ? unitView.visualManager : null;
                // A unit without a combat view or visual manager cannot provide the clip, so it is
                // skipped before any latching happens; the latch then waits until a visual manager
                // exists.
                if (visualManager is null)
                    continue;

                // Upon starting the move we need to latch the direction and position
                // Also finish off the other actions on the track to release the unit

                if (!unitCombat.hasAirliftData)
                {
                    // Runs once per airlift because AirliftData is added further down. Every other
                    // action owned by the unit that is not already disposed or destroyed is marked
                    // disposed, on whatever track it sits, so only the airlift keeps driving the
                    // unit.
                    foreach (var upcomingAction in actionContext.GetEntitiesWithActionOwner(unitCombat.id.id))
                    {
                        if (upcomingAction.isDisposed || upcomingAction.isDestroyed || upcomingAction == action)
                            continue;

                        upcomingAction.isDisposed = true;
                    }

                    var startPosition = unitCombat.position.v;
                    // The stored angle is a yaw in degrees about the vertical axis applied to
                    // forward; for example 0 gives +Z and 90 gives +X.
                    var startDirection = Quaternion.Euler(0f, action.retreatAirliftData.angle, 0f) * Vector3.forward;
                    Debug.Log($"Starting airlift on unit {IDUtility.ToLog(unitCombat)} | Pos: {startPosition} | Dir: {startDirection}");

                    // The attached strike is placed at the same latched position and direction
                    // that the unit pose uses afterwards.
                    CombatStrikeHelper.RefreshStrikeTransformFromAction(action.id.id, startPosition, startDirection);

                    // This is where we establish unitCombat.airliftData.positionStart and rotationStart
                    unitCombat.ReplaceAirliftData(startPosition, startDirection);

                    ScenarioUtility.ChangeUnitScenarioTags(unitCombat, airliftTagChanges);
                }

                var airliftData = unitCombat.airliftData;

                // Seconds since the action started; e.g. start 12.0 and current time 12.5 give
                // 0.5.
                float timeRelative = currentTime - action.startTime.f;

                visualManager.GetAirliftDependencies(out AnimationClip clip, out GameObject clipSource, out Transform clipTransform);
                // A missing clip, a zero-length clip or a missing source or transform leaves the
                // unit where it is this tick, without error.
                if (clip != null && clip.length > 0f && clipSource != null && clipTransform != null)
                {
                    float clipLength = clip.length;
                    // Clamping holds the first frame before the start and the last frame after the
                    // clip ends; e.g. clip length 3 and elapsed 4.2 sample at 3.
                    float clipTime = Mathf.Clamp(timeRelative, 0f, clipLength);
                    // The clip poses the sampling object, and the local position and rotation of
                    // clipTransform are then read back as an offset from the latched start.
                    clip.SampleAnimation(clipTransform.gameObject, clipTime);

                    var startDirectionSpace = Quaternion.LookRotation(airliftData.directionStart);
                    // The sampled local offset is turned into the latched direction's frame and
                    // added to the latched start. Example: start (10,0,0), direction +X and local
                    // offset (0,5,2) turn into (2,5,0), so the target is (12,5,0).
                    var positionTarget = airliftData.positionStart + startDirectionSpace * clipTransform.localPosition;
                    var rotationTarget = startDirectionSpace * clipTransform.localRotation;

                    // Position and forward direction are forced directly, bypassing the filtering
                    // UpdateUnits applies to positionTarget.
                    TriggerEventDelegates.ForceUnitTransform(unitCombat, positionTarget, rotationTarget * Vector3.forward);
                }
            }
        }

        /// <summary>
        /// Per-unit filtering pass. It turns direction target sources into primary directions,
        /// moves position toward positionTarget with the configured filter, derives velocity for
        /// mechs, picks aim and body facing from current or upcoming equipment actions, rotates the
        /// body and secondary parts and eases mech arm and torso IK pivots. It relies on components
        /// AssignUpcomingActions and UpdatePositionalActions wrote earlier in the same tick.
        /// </summary>
        private void UpdateUnits()
        {
            float currentTime = combat.simulationTime.f;
            var settings = DataShortcuts.anim;
            float dt = combat.simulationDeltaTime.f;
            
            var units = this.units.GetEntities(unitsBuffer);

            for (int i = 0; i < units.Count; i++)
            {
                var unitCombat = units[i];

                var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                // Only mechs get velocity updates, spine handling, IK pivot updates and the extra
                // body rotation step; other classes follow the simpler branches.
                bool unitMech = string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s);

                // Crashing units are skipped entirely, so none of their position, rotation or
                // velocity components change here.
                if (unitCombat.isCrashing)
                    continue;
                
                bool debug = IsDebugEnabled(unitCombat);
                
                // A direction target source steers the primary facing of units that are not
                // wrecked: a valid entity ID aims at that entity's position, otherwise the stored
                // fixed point is used. If the ID is valid but the entity is missing or has no
                // position, the primary direction stays as it was.
                if (unitCombat.hasDirectionTargetSource && !unitPersistent.isWrecked)
                {
                    var source = unitCombat.directionTargetSource;

                    if (source.targetEntityCombatID != IDUtility.invalidID)
                    {
                        var targetedUnit = IDUtility.GetCombatEntity(source.targetEntityCombatID);
                        if (targetedUnit != null && targetedUnit.hasPosition)
                        {
                            var targetPosition = targetedUnit.position.v;

                            Vector3 directionTarget = targetPosition - unitCombat.position.v;
                            // Flattened and normalized so height differences never tilt the body;
                            // the primary direction gets a 0.1 second turn countdown.
                            Vector3 directionTargetFlat = UtilityVector3.FlattenAndNormalize(directionTarget);

                            unitCombat.ReplaceDirectionTargetPrimary(directionTargetFlat, 0.1f);

                            // Debug

                            Debug.DrawLine(unitCombat.position.v, targetPosition, Color.magenta);
                        }
                    }
                    else
                    {
                        var targetPosition = source.targetPosition;

                        Vector3 directionTarget = targetPosition - unitCombat.position.v;
                        Vector3 directionTargetFlat = UtilityVector3.FlattenAndNormalize(directionTarget);

                        unitCombat.ReplaceDirectionTargetPrimary(directionTargetFlat, 0.1f);

                        // Debug

                        Debug.DrawLine(unitCombat.position.v, targetPosition, Color.magenta);
                    }

                }

                // Get target position adjustment settings

                PhantomBrigade.Data.AnimationFilterPositionMode filterPositionMode = settings.filterPositionMode;

                // The multiplier is 1 unless a melee or dash action is current, melee checked
                // first. Values near 0 come from the middle of such actions and make the position
                // and rotation filters below snap.
                float speedMultiplier = 1f;
                if (unitCombat.hasCurrentMeleeAction)
                {
                    speedMultiplier = GetFilterIntensityFromAction(unitCombat.currentMeleeAction.actionID, currentTime);
                }
                else if (unitCombat.hasCurrentDashAction)
                {
                    speedMultiplier = GetFilterIntensityFromAction(unitCombat.currentDashAction.actionID, currentTime);
                }

                // Position interpolation start

                var positionFrom = unitCombat.position.v;
                // Starts at the current position, so a filter mode matching none of the branches
                // leaves the unit where it is.
                var positionToFiltered = unitCombat.position.v;
                var positionTarget = unitCombat.positionTarget.v;

                // Check if positions already match

                if (positionToFiltered != positionTarget)
                {
                    // Either raw transition or filtered position

                    if (filterPositionMode == AnimationFilterPositionMode.None || speedMultiplier <= 0f)
                    {
                        // Snaps to the target and clears the stored filter velocity, so a later
                        // filtered step starts from rest instead of stale momentum. With
                        // speedMultiplier 0 this happens throughout the middle part of a melee or
                        // dash action.
                        unitCombat.ReplacePositionFilterVelocity(Vector3.zero);
                        positionToFiltered = positionTarget;
                    }
                    else if (filterPositionMode == AnimationFilterPositionMode.SmoothDamp)
                    {
                        var velocity = unitCombat.positionFilterVelocity.v;

                        float smoothResponse = settings.filterPositionInputSmoothDamp;
                        float smoothMax = settings.filterPositionLimitSmoothDamp;

                        // Smooth time is scaled by the multiplier, so 0.5 halves the lag behind
                        // the target; smoothMax caps the speed, and the updated velocity is stored
                        // for the next tick.
                        positionToFiltered = Vector3.SmoothDamp(unitCombat.position.v, positionTarget, ref velocity, smoothResponse * speedMultiplier, smoothMax, dt);

                        unitCombat.ReplacePositionFilterVelocity(velocity);

                        if (debug)
                        {
                            Debug.DrawLine(positionToFiltered, positionTarget, Color.magenta);
                            Debug.DrawLine(positionToFiltered + Vector3.up * 3f, positionTarget, Color.magenta);
                        }
                    }
                    else if (filterPositionMode == AnimationFilterPositionMode.CriticalSpring)
                    {
                        var velocity = unitCombat.positionFilterVelocity.v;

                        float frequency = settings.filterPositionInputCriticalSpring * speedMultiplier;
                        float springMax = settings.filterPositionLimitCriticalSpring;

                        // Implicit critically damped spring: the stored velocity is clamped to
                        // springMax, pulled by frequency squared times dt times the offset, then
                        // divided by (1 + frequency·dt)². Example: frequency 10, dt 0.1, offset 1,
                        // velocity 0 gives -10, divided by 4 is -2.5, so the unit moves 0.25
                        // toward the target this tick.
                        velocity = Vector3.ClampMagnitude(velocity, springMax);

                        var velocityNext = velocity - (positionToFiltered - positionTarget) * (frequency * frequency * dt);
                        float alpha = (1f + frequency * dt);
                        velocity = velocityNext / (alpha * alpha);
                        positionToFiltered += velocity * dt;

                        unitCombat.ReplacePositionFilterVelocity(velocity);

                        if (debug)
                        {
                            Debug.DrawLine(positionToFiltered, positionTarget, Color.magenta);
                            Debug.DrawLine(positionToFiltered + Vector3.up * 3f, positionTarget, Color.magenta);
                        }
                    }

                    if (unitMech)
                    {
                        // Update unit velocity

                        var deltaVelocity = (positionToFiltered - positionFrom) / dt;
                        unitCombat.ReplaceVelocity(deltaVelocity);

                        // Update unit velocity direction

                        if (deltaVelocity.sqrMagnitude > 0.1f)
                        {
                            // The direction changes only above a squared speed of 0.1, about 0.32
                            // units per second, so a nearly stationary mech keeps its last heading
                            // instead of jittering.
                            unitCombat.ReplaceVelocityDirection(deltaVelocity.normalized);
                        }
                    }

                    // Update unit position

                    unitCombat.ReplacePosition(positionToFiltered);
                }
                else if (!unitCombat.isCrashing && unitCombat.velocity.v != Vector3.zero)
                {
                    // Position already matches the target while velocity is nonzero: mechs get
                    // velocity zeroed and velocity direction reset to their facing, while other
                    // classes keep their last velocity.
                    if (unitMech)
                    {
                        if (debug)
                        {
                            Debug.Log($"{IDUtility.ToLog(unitCombat)} velocity zeroed");
                        }

                        unitCombat.ReplaceVelocity(Vector3.zero);
                        unitCombat.ReplaceVelocityDirection(unitCombat.rotation.q * Vector3.forward);
                    }
                }

                // Main rotation logic

                bool rotationOverrideMech = false;

                // Aiming is driven first by a current equipment action, else by an upcoming one,
                // else any secondary action direction is removed. rotationOverrideMech records
                // whether the part is attached to the unit and, for mechs, sits on the left or
                // right equipment socket or is tagged type_force_root_rotation; the spine block
                // further down runs only when it is set.
                if (unitCombat.hasCurrentEquipmentActionGeneral)
                {
                    var action = IDUtility.GetActionEntity(unitCombat.currentEquipmentActionGeneral.actionID);

                    // Refreshes targetedPointFinal for the current time before it is read below.
                    CombatUtilities.UpdateTargetPointFinal(currentTime, unitCombat.position.v, action);

                    var equipment = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
                    rotationOverrideMech = equipment != null && equipment.hasPartParentUnit;
                    if (rotationOverrideMech && unitMech)
                    {
                        string socketName = equipment.partParentUnit.socket;
                        rotationOverrideMech = socketName == "equipment_right" || socketName == "equipment_left" || EquipmentUtility.IsPartTaggedAs(equipment, "type_force_root_rotation");
                    }

                    if (rotationOverrideMech)
                    {
                        var targetingPosition = action.targetedPointFinal.v;

                        var positionDelta = targetingPosition - unitCombat.position.v;
                        var targetingDirection = positionDelta.normalized;
                        var targetingDirectionFlat = UtilityVector3.FlattenAndNormalize(targetingDirection);

                        float rotateBuffer = settings.targetedActionBuffer;
                        // Seconds left until the aim should be aligned; e.g. action start 5.0,
                        // buffer 0.3 and current time 5.1 give 0.2. It turns negative once the
                        // buffer has passed.
                        float countdownToAlign = action.startTime.f + rotateBuffer - currentTime;

                        // A zero countdown makes the secondary rotation below snap straight to the
                        // target, since rotateMainTargetHard becomes true.
                        unitCombat.ReplaceDirectionTargetSecondary(targetingDirection, 0f);
                        unitCombat.ReplaceDirectionActionSecondary(targetingDirection);

                        // The pre-smoothed pivot rotations and direction targets are set to the
                        // flat target direction; the spine block later eases the actual pivot
                        // rotations toward them.
                        if (unitMech && unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
                        {
                            var unitView = unitCombat.mechAnimationView.view;
                            if (unitView != null)
                            {
                                unitView.targetPositionLast = targetingPosition;
                                unitView.actionTarget.position = action.targetedPointFinal.VPlusOffset;

                                var rot = Quaternion.LookRotation(targetingDirectionFlat);
                                unitView.rightArmIKPivotPreSmoothedRotation = rot;
                                unitView.leftArmIKPivotPreSmoothedRotation = rot;
                                unitView.torsoIKPivotPreSmoothedRotation = rot;

                                unitView.directionTargetRightArm = targetingDirectionFlat;
                                unitView.directionTargetLeftArm = targetingDirectionFlat;
                                unitView.directionTargetTorso = targetingDirectionFlat;

                                if (unitView.debugLog)
                                {
                                    if (unitView.debugRArmIKPivot)
                                        Debug.Log($"\nSetting PRESMOOTH direction target right arm to target: [hasCurrentEquipmentAction]");
                                    if (unitView.debugLArmIKPivot)
                                        Debug.Log($"\nSetting PRESMOOTH direction target left arm to target: [hasCurrentEquipmentAction]");
                                    if (unitView.debugTorsoIKPivot)
                                        Debug.Log($"\nSetting PRESMOOTH direction target torso to target: [hasCurrentEquipmentAction]");
                                }
                            }
                        }

                        var combatPosCenter = unitCombat.GetCenterPoint();
                        if (unitMech) // includes spine torso turn
                        {
                            // Mechs aim from a configured height above their root instead of the
                            // center point, so torso turning does not shift the aim origin.
                            combatPosCenter = unitCombat.position.v + new Vector3(0f, settings.aimMechOriginHeight, 0f);
                        }

                        var centerFlat = UtilityVector3.FlattenAndNormalize(targetingPosition - combatPosCenter);

                        var directionDelta = targetingPosition - combatPosCenter;
                        var directionNormal = directionDelta.normalized;

                        var normalRotationAxis = Vector3.Cross(targetingDirectionFlat, Vector3.up);

                        // Vertical aim angle: signed angle from the flat direction to the full
                        // direction, measured about the horizontal axis perpendicular to the flat
                        // target direction. A target 10 units ahead and 10 units up gives +45
                        // before clamping to the configured minimum and maximum.
                        float angleVertical = Vector3.SignedAngle(centerFlat, directionNormal, normalRotationAxis.normalized);
                        angleVertical = Mathf.Clamp(angleVertical, settings.aimVerticalMinAngle, settings.aimVerticalMaxAngle);

                        bool spineForceRotationRoot = false;

                        if (unitMech)
                        {
                            // Force spine rotation without checking body orientation if requested, necessary for chargeup preroll animation

                            if (settings.secondaryEquipmentFacingForcedAny)
                            {
                                spineForceRotationRoot = true;
                            }
                            // Force spine rotation without checking body orientation unless overridden in player settings, necessary for kicks

                            else if (unitCombat.hasCurrentEquipmentAction)
                            {
                                if (settings.secondaryEquipmentFacingForcedArms)
                                {
                                    spineForceRotationRoot = true;
                                }
                                else
                                {
                                    // Without the forced-arms setting, heavyweight equipment still
                                    // forces the spine toward the target.
                                    if (equipment != null && EquipmentUtility.IsPartTaggedAs(equipment, "type_heavyweight"))
                                    {
                                        spineForceRotationRoot = true;
                                    }
                                }
                            }

                            // Force spine rotation if body is not in a certain orientation, necessary for non-chargeup shots

                            if (!spineForceRotationRoot)
                            {
                                // The facing compared is the primary target direction, or the
                                // current body forward when facing smoothing is on; beyond the
                                // threshold angle the spine is forced.
                                var unitFacingOriginal = unitCombat.directionTargetPrimary.v;
                                var unitFacing = UtilityVector3.FlattenAndNormalize(unitFacingOriginal);

                                if (settings.secondaryEquipmentFacingSmooth)
                                {
                                    unitFacing = UtilityVector3.FlattenAndNormalize(unitCombat.rotation.q * Vector3.forward);
                                }

                                if (Vector3.Angle(centerFlat, unitFacing) > settings.secondaryEquipmentFacingThreshold)
                                {
                                    spineForceRotationRoot = true;
                                }
                            }
                        }

                        if (spineForceRotationRoot)
                        {
                            if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
                            {
                                var unitView = unitCombat.mechAnimationView.view;
                                if (unitView != null)
                                {
                                    // The vertical aim angle is written only when the spine is
                                    // forced; otherwise the view keeps its previous value.
                                    unitView.aimVerticalAngle = angleVertical;

                                    if (DataShortcuts.uiDebug.showTargetingAim)
                                    {
                                        var debugDrawing = DataShortcuts.uiDebug;
                                        ShapesDrawer.DrawLine(combatPosCenter, targetingPosition, debugDrawing.colorDefaultBackground, -1f, 0f, null);
                                        ShapesDrawer.DrawLine(combatPosCenter, combatPosCenter + centerFlat * 20f, debugDrawing.colorDefaultRed, -1f, 0f, null);
                                        ShapesDrawer.DrawLine(combatPosCenter, combatPosCenter + directionNormal * 20f, debugDrawing.colorDefaultBlue, -1f, 0f, null);

                                        // The debug aim line is rebuilt from the stored vertical
                                        // angle and the flat yaw, with the angle negated as pitch
                                        // so a positive angle points up.
                                        var aimDirection = Quaternion.Euler(-unitView.aimVerticalAngle, Quaternion.LookRotation(centerFlat).eulerAngles.y, 0f) * Vector3.forward;
                                        ShapesDrawer.DrawLineHighlighted(combatPosCenter, combatPosCenter + aimDirection * 15f, debugDrawing.colorDefaultGreen, -1f, 0f, -1f, null);

                                        float lineLength = debugDrawing.lineLengthTargetPoint;
                                        ShapesDrawer.DrawLine(targetingPosition + Vector3.down * lineLength, targetingPosition + Vector3.up * lineLength, debugDrawing.colorDefaultRed, -1f, 0f, null);
                                        ShapesDrawer.DrawLine(targetingPosition + Vector3.left * lineLength, targetingPosition + Vector3.right * lineLength, debugDrawing.colorDefaultRed, -1f, 0f, null);
                                        ShapesDrawer.DrawLine(targetingPosition + Vector3.back * lineLength, targetingPosition + Vector3.forward * lineLength, debugDrawing.colorDefaultRed, -1f, 0f, null);
                                    }
                                }
                            }

                            // The body turn countdown is the align countdown plus a configured
                            // root delay, so the body finishes turning that much later than the
                            // aim.
                            float countdownRoot = countdownToAlign + settings.targetedActionRootDelay;
                            unitCombat.ReplaceDirectionTargetPrimary(targetingDirectionFlat, countdownRoot);
                        }

                        if (debug)
                        {
                            Debug.Log($"F: {Time.frameCount} | Rotating to current equipment action | Countdown to align: {countdownToAlign:F3} | Buffer: {rotateBuffer:F3}");
                        }
                    }
                }
                else if (unitCombat.hasUpcomingEquipmentActionGeneral)
                {
                    var action = IDUtility.GetActionEntity(unitCombat.upcomingEquipmentActionGeneral.actionID);

                    CombatUtilities.UpdateTargetPointFinal(currentTime, unitCombat.position.v, action);

                    var equipment = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
                    rotationOverrideMech = equipment != null && equipment.hasPartParentUnit;
                    if (rotationOverrideMech && unitMech)
                    {
                        string socketName = equipment.partParentUnit.socket;
                        rotationOverrideMech = socketName == "equipment_right" || socketName == "equipment_left" || EquipmentUtility.IsPartTaggedAs(equipment, "type_force_root_rotation");
                    }

                    if (rotationOverrideMech)
                    {
                        var targetSource = action.targetedPointFinal.v;

                        var rotateBuffer = settings.targetedActionBuffer;
                        // Countdown written by AssignUpcomingActions this tick; countdownMax adds
                        // the rotate buffer. Example: countdown 0.2 and buffer 0.3 give 0.5, and
                        // since 0.2 is below 0.3 mode 1 applies.
                        var countdownToAction = unitCombat.upcomingEquipmentActionGeneral.countdown;
                        var countdownMax = countdownToAction + rotateBuffer;

                        bool rotateToAction = false;

                        // (Mode 1 - must-update) Not enough time left to rotate before the action
                        if (countdownToAction < rotateBuffer)
                        {
                            rotateToAction = true;
                            if (debug)
                            {
                                Debug.Log($"F: {Time.frameCount} | Rotating to upcoming equipment (mode 1, time within buffer) | Countdown to action/to align: {countdownToAction:F3} / {countdownMax:F3} | Buffer: {rotateBuffer:F3}");
                            }
                        }

                        // (Mode 2 - must-update) Current action/movement doesn't leave enough time for rotation - update rotation during current action
                        if (!rotateToAction && unitCombat.hasCurrentMovementAction)
                        {
                            var startTimePrev = IDUtility.GetActionEntity(unitCombat.currentMovementAction.actionID).startTime.f;
                            var startTimeNext = action.startTime.f;
                            // Gap between the current movement's start and the equipment action's
                            // start; below three buffers, e.g. 0.9 seconds with a 0.3 buffer, the
                            // unit starts turning now.
                            float spaceBetweenTronsBeforeFiring = startTimeNext - startTimePrev;
                            if (spaceBetweenTronsBeforeFiring < rotateBuffer * 3f)
                            {
                                rotateToAction = true;
                                if (debug)
                                {
                                    Debug.Log($"F: {Time.frameCount} | Rotating to upcoming equipment (mode 2, time outside buffer, but current movement action doesn't have time for rotation) | Countdown to action/to align: {countdownToAction:F3} / {countdownMax:F3} | Start of equipment vs. movement: {startTimeNext:F3} - {startTimePrev:F3} = {spaceBetweenTronsBeforeFiring:F3} | Triple buffer {rotateBuffer * 3f:F3}");
                                }
                            }
                        }

                        // (Mode 3 - optional update) Future action/movement doesn't leave enough time for rotation - update rotation during current action
                        if (!rotateToAction && unitCombat.hasUpcomingMovementAction && !unitCombat.hasCurrentMovementAction)
                        {
                            // Considered only when there is no current movement, using the
                            // upcoming movement's start instead.
                            ActionEntity futureTravel = IDUtility.GetActionEntity(unitCombat.upcomingMovementAction.actionID);

                            var startTimePrev = futureTravel.startTime.f;
                            var startTimeNext = action.startTime.f;
                            float spaceBetweenTronsBeforeFiring = startTimeNext - startTimePrev;
                            if (spaceBetweenTronsBeforeFiring < rotateBuffer * 3f)
                            {
                                rotateToAction = true;
                                if (debug)
                                {
                                    Debug.Log($"F: {Time.frameCount} | Rotating to upcoming equipment (mode 3, time outside buffer, but upcoming movement action doesn't have time for rotation) | Countdown to action/to align: {countdownToAction:F3} / {countdownMax:F3} | Start of equipment vs. movement: {startTimeNext:F3} - {startTimePrev:F3} = {spaceBetweenTronsBeforeFiring:F3} | Triple buffer {rotateBuffer * 3f:F3}");
                                }
                            }
                        }

                        if (rotateToAction)
                        {
                            var positionDelta = targetSource - unitCombat.position.v;
                            // Flattened and normalized, so the secondary and body targets stay
                            // horizontal.
                            var targetingDir = UtilityVector3.Flatten(positionDelta).normalized;

                            unitCombat.ReplaceDirectionTargetSecondary(targetingDir, countdownMax);
                            unitCombat.ReplaceDirectionActionSecondary(targetingDir);

                            // Acquire current/future target and modify offset farther if below the player

                            var rotationOffset = Vector3.up * unitCombat.GetCenterOffset().y;
                            Vector3 targetOffset = Vector3.zero;
                            if (action.hasTargetedEntity)
                            {
                                CombatEntity target = IDUtility.GetCombatEntity(action.targetedEntity.combatID);
                                if (target != null)
                                {
                                    targetOffset = Vector3.up * target.GetCenterOffset().y;
                                }
                            }

                            // The measured point sits above the unit by its own center height
                            // minus the target's; e.g. own center 3 and target center 2 put it 1
                            // unit above the unit position. Without a targeted entity the full own
                            // center height is used.
                            var measuredPos = unitCombat.position.v + rotationOffset - targetOffset;

                            var centerFlat = UtilityVector3.FlattenAndNormalize(targetSource - measuredPos);
                            var directionDelta = targetSource - measuredPos;
                            var directionNormal = directionDelta.normalized;

                            var normalRotationAxis = Vector3.Cross(targetingDir, Vector3.up);

                            float angleVertical = Vector3.SignedAngle(centerFlat, directionNormal, normalRotationAxis.normalized);
                            angleVertical = Mathf.Clamp(angleVertical, settings.aimVerticalMinAngle, settings.aimVerticalMaxAngle);

                            bool spineForceRotationRoot = false;

                            if (unitMech)
                            {
                                if (settings.secondaryEquipmentFacingForcedAny)
                                {
                                    spineForceRotationRoot = true;
                                }
                                else if (unitCombat.hasUpcomingEquipmentAction)
                                {
                                    if (settings.secondaryEquipmentFacingForcedArms)
                                    {
                                        spineForceRotationRoot = true;
                                    }
                                    else if (equipment != null && EquipmentUtility.IsPartTaggedAs(equipment, "type_heavyweight"))
                                    {
                                        spineForceRotationRoot = true;
                                    }
                                }

                                // Force spine rotation if body is not in a certain orientation, necessary for non-chargeup shots; If upcoming action has a clipping-prone part attached, ensure
                                
                                if (!spineForceRotationRoot)
                                {
                                    var unitFacing = UtilityVector3.FlattenAndNormalize(unitCombat.directionTargetPrimary.v);
                                    if (DataShortcuts.anim.secondaryEquipmentFacingSmooth)
                                    {
                                        unitFacing = UtilityVector3.FlattenAndNormalize(unitCombat.rotation.q * Vector3.forward);
                                    }

                                    if (Vector3.Angle(centerFlat, unitFacing) > DataShortcuts.anim.secondaryEquipmentFacingThreshold)
                                    {
                                        spineForceRotationRoot = true;
                                    }
                                    else if (equipment != null && EquipmentUtility.IsPartTaggedAs(equipment, "type_heavyweight"))
                                    {
                                        spineForceRotationRoot = true;
                                    }
                                }
                            }

                            if (spineForceRotationRoot)
                            {
                                if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
                                {
                                    var unitView = unitCombat.mechAnimationView.view;
                                    if (unitView != null)
                                    {
                                        unitView.aimVerticalAngle = angleVertical;
                                        unitView.targetPositionLast = targetSource;
                                        unitView.actionTarget.position = action.targetedPointFinal.VPlusOffset;

                                        var rot = Quaternion.LookRotation(targetingDir);
                                        unitView.rightArmIKPivotPreSmoothedRotation = rot;
                                        unitView.leftArmIKPivotPreSmoothedRotation = rot;
                                        unitView.torsoIKPivotPreSmoothedRotation = rot;

                                        unitView.directionTargetRightArm = targetingDir;
                                        unitView.directionTargetLeftArm = targetingDir;
                                        unitView.directionTargetTorso = targetingDir;

                                        if (unitView.debugLog)
                                        {
                                            if (unitView.debugRArmIKPivot)
                                                Debug.Log($"\nSetting PRESMOOTH direction target right arm to target: [hasCurrentEquipmentAction and countdown in range]");
                                            if (unitView.debugLArmIKPivot)
                                                Debug.Log($"\nSetting PRESMOOTH direction target left arm to target: [hasCurrentEquipmentAction and countdown in range]");
                                            if (unitView.debugTorsoIKPivot)
                                                Debug.Log($"\nSetting PRESMOOTH direction target torso to target: [hasCurrentEquipmentAction and countdown in range]");
                                        }
                                    }
                                }

                                // Body turn countdown is the countdown to the action, plus the
                                // buffer, plus the root delay.
                                float countdownRoot = countdownMax + settings.targetedActionRootDelay;
                                unitCombat.ReplaceDirectionTargetPrimary(targetingDir, countdownRoot);
                            }
                        }
                        else if (unitCombat.hasDirectionActionSecondary)
                        {
                            // No rotation is needed yet, so any previous secondary action
                            // direction is dropped.
                            unitCombat.RemoveDirectionActionSecondary();
                        }
                    }
                    else if (unitCombat.hasDirectionActionSecondary)
                    {
                        unitCombat.RemoveDirectionActionSecondary();
                    }
                }
                else
                {
                    // Remove action forward after main action has finished - revert to keep forward with wait action or velocity

                    if (unitCombat.hasDirectionActionSecondary)
                    {
                        unitCombat.RemoveDirectionActionSecondary();
                    }
                }

                // Main unit rotation, godspeed

                Vector3 directionOriginalMain = unitCombat.rotation.q * Vector3.forward;
                Vector3 directionTargetMain = UtilityVector3.FlattenAndNormalize(unitCombat.directionTargetPrimary.v);
                // Starts as the current rotation and stays so when the flattened primary direction
                // is zero.
                Quaternion rotationTarget = unitCombat.rotation.q;

                // Compare values to determine on which steps the rotation should get calculated instantly or not

                float countdownMainTarget = unitCombat.directionTargetSecondary.countdown;
                // Hard means the secondary rotation snaps; soft means the body rotation snaps. A
                // speedMultiplier of 0 forces both.
                bool rotateMainTargetHard = countdownMainTarget <= 0f || speedMultiplier <= 0f;
                float countDownDirectionMainTarget = unitCombat.directionTargetPrimary.countdown;
                bool rotateMainTargetSoft = countDownDirectionMainTarget <= 0f || speedMultiplier <= 0f || 
                    unitCombat.hasLandingData || unitCombat.hasLandingDataCustom;
                
                // Finalize main body rotation

                unitCombat.ReplacePreviousRotation(rotationTarget); // Must go before ReplaceRotation

                // A zero primary direction skips body rotation and angular velocity updates for
                // this tick.
                if (directionTargetMain != Vector3.zero)
                {
                    var rotationFilterMode = settings.filterRotationMode;

                    if (rotateMainTargetSoft || rotationFilterMode == AnimationFilterRotationMode.None)
                    {
                        rotationTarget = Quaternion.LookRotation(directionTargetMain);
                    }
                    else if (rotationFilterMode == AnimationFilterRotationMode.SmoothDamp)
                    {
                        float angle = Vector3.Angle(directionOriginalMain, directionTargetMain);
                        // Spreads the remaining angle over the primary countdown; e.g. 90 degrees
                        // with 0.5 seconds left and dt 0.02 turns 3.6 degrees this tick.
                        float deltaAngle = angle / countDownDirectionMainTarget * dt;

                        Quaternion targetRotation = Quaternion.LookRotation(directionTargetMain);
                        rotationTarget = Quaternion.RotateTowards(rotationTarget, targetRotation, deltaAngle);

                        if (unitMech)
                        {
                            // Mechs step a second time from the already rotated result, scaled by
                            // Lerp(15, 1, speedMultiplier): 1 outside melee or dash, 8 at a
                            // multiplier of 0.5, 15 at 0.
                            deltaAngle = angle / countDownDirectionMainTarget * dt;
                            deltaAngle *= Mathf.Lerp(15f, 1f, speedMultiplier);
                            targetRotation = Quaternion.LookRotation(directionTargetMain);
                            var rotationTargetEasy = Quaternion.RotateTowards(rotationTarget, targetRotation, deltaAngle);
                            rotationTarget = rotationTargetEasy;
                        }
                        else if (unitCombat.hasUnitCompositeLink && unitCombat.hasDirectionTargetSource)
                        {
                            var targetPosition = unitCombat.directionTargetSource.targetPosition;

                            if (unitCombat.directionTargetSource.targetEntityCombatID != IDUtility.invalidID)
                            {
                                CombatEntity targetedUnit = IDUtility.GetCombatEntity(unitCombat.directionTargetSource.targetEntityCombatID);
                                if (targetedUnit != null && !targetedUnit.hasDirectionTargetSource)
                                {
                                    targetPosition = targetedUnit.position.v;
                                }
                            }

                            var targetDelta = targetPosition - unitCombat.position.v;
                            var targetDirectionNormalized = targetDelta.normalized;

                            float rotationSpeed = DataShortcuts.anim.filterRotationLimitSmoothDamp;
                            if (unitCombat.hasRotationSpeedPrimaryOverride)
                            {
                                rotationSpeed = unitCombat.rotationSpeedPrimaryOverride.f;
                            }
                            else if (unitCombat.hasUnitCompositeLink)
                            {
                                var bpComposite = DataMultiLinker<DataContainerUnitComposite>.GetEntry(unitCombat.unitCompositeLink.blueprintKey);
                                if (bpComposite != null && bpComposite.coreProcessed != null)
                                {
                                    rotationSpeed = bpComposite.coreProcessed.speedRotationPrimary;
                                }
                            }

                            // Speed is stored in radians per second and converted to degrees: 1.5
                            // becomes about 85.9 degrees per second, or about 1.43 degrees per
                            // 1/60 second step. A near-zero delta falls back to 1/60 second.
                            float angularSpeed = Mathf.Rad2Deg * rotationSpeed;
                            var rotationCurrent = unitCombat.rotation.q;
                            var rotationTargetTrue = Quaternion.LookRotation(UtilityVector3.FlattenAndNormalize(targetDirectionNormalized));
                            float delta = Contexts.sharedInstance.combat.simulationDeltaTime.f;
                            if (UtilityMath.RoughlyEqual(delta, 0f))
                            {
                                delta = 1f / 60f;
                            }
                            var resultingRotation = Quaternion.RotateTowards(rotationCurrent, rotationTargetTrue, angularSpeed * delta);
                            var resultingRotationDir = resultingRotation * Vector3.forward;
                            rotationTarget = Quaternion.LookRotation(resultingRotationDir);
                        }
                        else
                        {
                            // Quaternion smooth damp whose velocity state is kept in
                            // rotationFilterVelocity between ticks; smooth time scales with
                            // speedMultiplier as in the position filter.
                            var targetDeltaMax = unitCombat.rotationFilterVelocity.q;

                            float smoothResponse = settings.filterRotationInputSmoothDamp;
                            float smoothMax = settings.filterRotationLimitSmoothDamp;
                            var rotationTargetEasy = UtilityQuaternion.SmoothDamp(rotationTarget, targetRotation, ref targetDeltaMax, smoothResponse * speedMultiplier, smoothMax, dt);

                            unitCombat.ReplaceRotationFilterVelocity(targetDeltaMax);
                            rotationTarget = rotationTargetEasy;
                        }

                        if (debug)
                        {
                            Debug.Log($"F: {Time.frameCount} | Replacing primary rotation under countdown {countDownDirectionMainTarget:F3} | Remaining angle: {angle:F3} | Delta: {deltaAngle:F3}");
                        }
                    }

                    // Time delta may be 0 for the final tick, which will completely break angular velocity value
                    float deltaTime = Contexts.sharedInstance.combat.simulationDeltaTime.f;
                    if (UtilityMath.RoughlyEqual(deltaTime, 0f))
                    {
                        deltaTime = 1f / 60f;
                    }

                    // Angular velocity is the flat signed yaw change per second, from the previous
                    // rotation stored above to the new target rotation: 3 degrees in 1/60 second
                    // gives 180 degrees per second, positive for clockwise turns seen from above.
                    var dirPrevFlat = UtilityVector3.FlattenAndNormalize(unitCombat.previousRotation.q * Vector3.forward);
                    var dirCurrentFlat = UtilityVector3.FlattenAndNormalize(rotationTarget * Vector3.forward);
                    float angularVelocity = Vector3.SignedAngle(dirPrevFlat, dirCurrentFlat, Vector3.up) / deltaTime;
                    unitCombat.ReplaceAngularVelocity(new Vector3(0f, angularVelocity, 0f));
                }

                float rotationSpeedCurrent = Vector3.Angle(directionOriginalMain, unitCombat.rotation.q * Vector3.forward) * dt;
                unitCombat.ReplaceRotationSpeedCurrent(rotationSpeedCurrent);

                var directionOriginalSecondary = unitCombat.secondaryRotation.q * Vector3.forward;
                var directionTargetSecondary = UtilityVector3.Flatten(unitCombat.directionTargetSecondary.v);

                // Main spine/torso animation update block

                if (rotationOverrideMech)
                {
                    if (unitCombat.hasUpcomingEquipmentActionGeneral || unitCombat.hasCurrentEquipmentActionGeneral)
                    {
                        if (unitMech && unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
                        {
                            var unitView = unitCombat.mechAnimationView.view;

                            if (unitView != null)
                            {
                                var actionPrimary = unitCombat.hasCurrentEquipmentActionGeneral ? IDUtility.GetActionEntity(unitCombat.currentEquipmentActionGeneral.actionID) : IDUtility.GetActionEntity(unitCombat.upcomingEquipmentActionGeneral.actionID);
                                // Seconds until the aim must be aligned: action start plus buffer
                                // minus the current time.
                                var torsoDirectionRunDelay = actionPrimary.startTime.f + settings.targetedActionBuffer - currentTime;

                                var inDirectionSmooth = directionTargetSecondary;
                                var inPositionTarget = unitView.targetPositionLast;
                                // The final target point replaces the view's last stored target
                                // only when the refresh succeeds.
                                if (CombatUtilities.UpdateTargetPointFinal(currentTime, unitCombat.position.v, actionPrimary))
                                {
                                    inPositionTarget = actionPrimary.targetedPointFinal.v;
                                }

                                var spineToTargetDirection = UtilityVector3.Flatten(inPositionTarget - unitView.torsoJoint.position);
                                float directionSqrMag = spineToTargetDirection.sqrMagnitude;

                                // Targets closer than 0.1 horizontal units to the torso joint
                                // (squared 0.01) leave the pivots unchanged, since the direction
                                // to them would be unstable.
                                if (directionSqrMag >= 0.01f)
                                {
                                    // The threshold is compared against a squared distance, so it
                                    // is in squared units.
                                    var isBeyondSafeRotateThreshold = spineToTargetDirection.sqrMagnitude > settings.safeRotateDistanceThreshold;

                                    // Each pivot eases toward the secondary direction, or, beyond
                                    // the threshold, toward the flat direction from its own pivot
                                    // to the target; see SmoothedIkTargetRotation.
                                    unitView.rightArmIKPivotRotation = SmoothedIkTargetRotation
                                    (
                                        unitView.rightArmIKPivotRotation,
                                        unitView.rightArmIKPivotPreSmoothedRotation,
                                        inDirectionSmooth,
                                        unitView.ikRArmTargetPivot.position, 
                                        inPositionTarget, 
                                        dt,
                                        torsoDirectionRunDelay,
                                        isBeyondSafeRotateThreshold,
                                        directionSqrMag,
                                        unitView.debugLog && unitView.debugRArmIKPivot
                                    );

                                    unitView.leftArmIKPivotRotation = SmoothedIkTargetRotation
                                    (
                                        unitView.leftArmIKPivotRotation,
                                        unitView.leftArmIKPivotPreSmoothedRotation,
                                        inDirectionSmooth,
                                        unitView.ikLArmTargetPivot.position, 
                                        inPositionTarget, 
                                        dt,
                                        torsoDirectionRunDelay, 
                                        isBeyondSafeRotateThreshold,
                                        directionSqrMag,
                                        unitView.debugLog && unitView.debugLArmIKPivot
                                    );

                                    unitView.torsoIKPivotRotation = SmoothedIkTargetRotation
                                    (
                                        unitView.torsoIKPivotRotation,
                                        unitView.torsoIKPivotPreSmoothedRotation,
                                        inDirectionSmooth,
                                        unitView.ikTargetTorsoPivotArms.position, 
                                        inPositionTarget,
                                        dt,
                                        torsoDirectionRunDelay,
                                        isBeyondSafeRotateThreshold,
                                        directionSqrMag,
                                        unitView.debugLog && unitView.debugTorsoIKPivot
                                    );

                                    // Cache scaled versions for reset usage

                                    unitView.torsoPivotRotCache = unitView.rightArmIKPivotRotation;
                                    unitView.lArmPivotRotCache = unitView.leftArmIKPivotRotation;
                                    unitView.rArmPivotRotCache = unitView.torsoIKPivotRotation;

                                    if (unitView.debugLog)
                                    {
                                        if (unitView.debugRArmIKPivot)
                                            Debug.Log($"\nSetting direction target right arm to smoothedIKRotation");
                                        if (unitView.debugLArmIKPivot)
                                            Debug.Log($"\nSetting direction target left arm to smoothedIKRotation");
                                        if (unitView.debugTorsoIKPivot)
                                            Debug.Log($"\nSetting direction target torso to smoothedIKRotation");
                                    }
                                }
                            }
                        }
                    }
                }

                // Handle independent part rotations like flak and grenade launchers

                if (directionTargetSecondary != Vector3.zero)
                {
                    // Body rotation is written only here, together with the secondary rotation, so
                    // when the flattened secondary direction is zero neither rotation changes this
                    // tick.
                    if (rotateMainTargetHard)
                    {
                        var rotationInstant = Quaternion.LookRotation(directionTargetSecondary);

                        unitCombat.ReplaceSecondaryRotation(rotationInstant);
                        unitCombat.ReplaceRotation(rotationTarget);
                    }
                    else
                    {
                        float angle = Vector3.Angle(directionOriginalSecondary, directionTargetSecondary);
                        // Secondary turn rate uses the factor 1 minus InverseLerp(0, 0.3,
                        // countdown). Countdown 0.15, angle 60 and dt 0.02 give 0.5 × 60 × 0.02 =
                        // 0.6 degrees; at a countdown of 0.3 or more the factor is 0 and the part
                        // holds still.
                        float deltaAngle = (1f - Mathf.InverseLerp(0f, 0.3f, countdownMainTarget)) * angle * dt;

                        var rotationEasy = Quaternion.LookRotation(directionTargetSecondary);
                        Quaternion secondaryRotationAdjusted = Quaternion.RotateTowards(unitCombat.secondaryRotation.q, rotationEasy, deltaAngle);

                        unitCombat.ReplaceSecondaryRotation(secondaryRotationAdjusted);
                        unitCombat.ReplaceRotation(rotationTarget);

                        if (debug)
                        {
                            Debug.Log($"F: {Time.frameCount} | Replacing secondary rotation under countdown {countdownMainTarget:F3} | Remaining angle: {angle:F3} | Delta: {deltaAngle:F3}");
                        }
                    }
                }

                var projectionVisualsMech = unitCombat.combatView.view.visualManager as UnitVisualManagerSimple;
                // Only the simple visual manager gets the time update; other manager types are
                // skipped by the null-conditional call.
                projectionVisualsMech?.OnTimeChange(currentTime, dt);
            }
        }

        /// <summary>
        /// Advances each live mech melee action through stages: 0 starts dash VFX and clears
        /// contacts, 1 waits for the contact window start, 2 waits for its end and stops VFX, and 3
        /// has no block. Shockwave overlaps are tested along the path on each tick that reaches
        /// them, and playback overlaps are processed while below stage 3.
        /// </summary>
        private void UpdateMeleeActions()
        {
            float currentTime = combat.simulationTime.f;
            var settings = DataShortcuts.anim;
            var actions = meleeActions.GetEntities(generalActionBuffer);
            
            for (int i = 0; i < actions.Count; i++)
            {
                var action = actions[i];
                // Only actions whose time window contains the current time are processed.
                bool valid = TimeUtility.ContainsTime(currentTime, action.startTime.f, action.duration.f);
                if (!valid)
                    continue;
                
                var attacker = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                if (attacker == null || attacker.isCrashing)
                    continue;

                var attackerPersistent = IDUtility.GetLinkedPersistentEntity(attacker);
                bool attackerMech = string.Equals(UnitClassKeys.mech, attackerPersistent.dataKeyUnitClass.s);
                // Non-mech attackers are skipped, so their melee actions get no stages or contacts
                // here.
                if (!attackerMech)
                    continue;

                var dataAction = action.dataLinkAction.data;
                var parameters = action.movementMeleeAttacker;

                int executionStage = (int)action.executionStage.i;

                var part = dataAction.dataEquipment != null ? EquipmentUtility.GetPartInUnit(attackerPersistent, dataAction.dataEquipment.partSocket) : null;

                float actionTime = action.startTime.f;
                float actionDuration = action.duration.f;

                var unitView = attacker.combatView.view.visualManager != null ? attacker.combatView.view.visualManager : null;
                UnitVisualManager unitViewMech = unitView as UnitVisualManager;
                bool unitVFXAvailable = unitViewMech != null && !unitViewMech.projectionMode && unitViewMech.vfx;

                // The FX transform is looked up only while the action has no transform link; once
                // the link is added, later ticks reuse it. Local socket and hardpoint overrides
                // from the activation visual replace the part's own names.
                if (!action.hasMovementMeleeTransformLink && part != null && part.hasPrimaryActivationSubsystem)
                {
                    var activationSubsystem = IDUtility.GetEquipmentEntity(part.primaryActivationSubsystem.equipmentID);
                    if (activationSubsystem != null)
                    {
                        var visualData = activationSubsystem.dataLinkSubsystem.data.activationProcessed;
                        var socketName = part.partParentUnit.socket;
                        var areaName = activationSubsystem.subsystemParentPart.hardpoint;

                        if (visualData.visual != null)
                        {
                            if (!string.IsNullOrEmpty(visualData.visual.localSocketOverride))
                            {
                                socketName = visualData.visual.localSocketOverride;
                            }

                            if (!string.IsNullOrEmpty(visualData.visual.localHardpointOverride))
                            {
                                areaName = visualData.visual.localHardpointOverride;
                            }
                        }

                        Transform transform = unitView != null ? unitView.GetFXTransform(socketName, areaName) : null;
                        if (transform != null)
                        {
                            action.AddMovementMeleeTransformLink(transform);
                        }
                    }
                }

                bool hasTransformLink = action.hasMovementMeleeTransformLink;
                var panel = hasTransformLink ? action.movementMeleeTransformLink.transform : null;

                // Normalized playback time; e.g. start 2, duration 1 and current time 2.25 give
                // 0.25.
                float easedPlaybackTime = (currentTime - actionTime) / actionDuration;

                // Stage 0: Melee action wind

                var overlapTiming = parameters.partUsed ? settings.meleeEffectTimingsStandard : settings.meleeEffectTimingsFallback;

                // executionStage is a local copy, so advancing to 1 here does not enter the stage
                // 1 block on the same tick; the contact tests further down still run.
                if (executionStage == 0)
                {
                    if (unitVFXAvailable)
                    {
                        unitViewMech.vfx.OnDashStart();

                        if (hasTransformLink)
                        {
                            unitViewMech.vfx.OnMeleePrep(panel, !parameters.isSocketRight);
                        }
                    }

                    action.ReplaceExecutionStage(1);
                    action.movementMeleeContacts.combatIDs.Clear();
                }

                // Stage 1: Start of contact window
                
                if (executionStage == 1)
                {
                    // Window start as a fraction of the duration: x 0.2, duration 1.5 and start 4
                    // give 4.3. Until then continue skips the contact tests.
                    float contactWindowStart = actionTime + overlapTiming.x * actionDuration;
                    bool m1Start = currentTime >= contactWindowStart;
                    if (!m1Start)
                        continue;

                    if (unitVFXAvailable && hasTransformLink)
                    {
                        unitViewMech.vfx.OnMeleeStart(!parameters.isSocketRight);
                    }

                    action.ReplaceExecutionStage(2);
                    // The replay helper is told about the contact start at the moment the stage
                    // changes, so it runs once per action.
                    CombatReplayHelper.OnMeleeStart(attacker, action);
                }

                // Stage 2: End of contact window

                if (executionStage == 2)
                {
                    // The end is measured from the action start, not from the window start: y 0.6
                    // with the values above gives 4.9. Once past it, stage 3 is set and continue
                    // skips this tick's contact tests.
                    float contactWindowDuration = overlapTiming.y * actionDuration;
                    float contactWindowEnd = actionTime + contactWindowDuration;
                    bool m1End = currentTime > contactWindowEnd;
                    bool overlapsFinished = m1End;

                    if (overlapsFinished)
                    {
                        if (unitVFXAvailable)
                        {
                            unitViewMech.vfx.OnDashEnd();

                            if (hasTransformLink)
                            {
                                unitViewMech.vfx.OnMeleeEnd();
                            }
                        }

                        action.ReplaceExecutionStage(3);
                        continue;
                    }
                }

                // Testing for contacts during animation

                var positionsPath = action.movementPath.points; // Can't use path processing for melee attacks
                // Uses the raw path's first and last points, so the path must hold at least one
                // point.
                Vector3 positionMeleeStart = positionsPath[0];
                Vector3 positionMeleeEnd = positionsPath[positionsPath.Count - 1];

                var dataShockwave = DataMultiLinker<DataContainerEquipmentShockwave>.GetEntry(parameters.shockwaveKey);
                var curveDamageContacts = parameters.partUsed ? settings.timeRemapMeleeStandard : settings.timeRemapMeleeFallback;

                // After stage 3, later ticks still run this shockwave check but skip
                // ProcessPlaybackOverlaps below.
                MeleeUtility.CheckOverlapsWithShockwave(attacker, positionMeleeStart, positionMeleeEnd, dataShockwave, curveDamageContacts, easedPlaybackTime, false, true, action);
                
                if (executionStage < 3)
                {
                    MeleeUtility.ProcessPlaybackOverlaps(attacker, action, hasTransformLink, panel);
                }
            }
        }

        /// <summary>
        /// Toggles dash VFX for live mech dash actions: stage 0 starts them and moves to 1; stage 1
        /// stops them and moves to 2 once time reaches the end minus the shutdown offset, e.g.
        /// start 3, duration 1 and offset 0.2 give 3.8. Stage 2 does nothing.
        /// </summary>
        private void UpdateDashActions()
        {
            float currentTime = combat.simulationTime.f;
            var settings = DataShortcuts.anim;
            var actions = dashActions.GetEntities(generalActionBuffer);

            for (int i = 0; i < actions.Count; i++)
            {
                var action = actions[i];
                bool valid = TimeUtility.ContainsTime(currentTime, action.startTime.f, action.duration.f);
                if (!valid)
                    continue;

                var attacker = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                if (attacker == null || attacker.isCrashing)
                    continue;

                var attackerPersistent = IDUtility.GetLinkedPersistentEntity(attacker);
                bool attackerMech = string.Equals(UnitClassKeys.mech, attackerPersistent.dataKeyUnitClass.s);
                if (!attackerMech)
                    continue;

                int executionStage = (int)action.executionStage.i;
                
                float actionTime = action.startTime.f;
                float actionDuration = action.duration.f;
                float vfxEarlyShutdown = settings.dashVFXShutdownOffset;

                var unitView = attacker.combatView.view.visualManager != null ? attacker.combatView.view.visualManager : null;
                UnitVisualManager unitViewMech = unitView as UnitVisualManager;
                bool unitVFXAvailable = unitViewMech != null && !unitViewMech.projectionMode && unitViewMech.vfx;

                switch (executionStage)
                {
                    case 0:
                        if (unitVFXAvailable)
                        {
                            unitViewMech.vfx.OnDashStart();
                        }

                        action.ReplaceExecutionStage(1);
                        break;

                    case 1:
                        float actionEnd = actionTime + actionDuration - vfxEarlyShutdown;
                        bool timeValid = currentTime >= actionEnd;

                        if (timeValid)
                        {
                            if (unitVFXAvailable)
                            {
                                unitViewMech.vfx.OnDashEnd();
                            }

                            action.ReplaceExecutionStage(2);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// For live primary-track actions, samples a processed path or takes the wait direction and
        /// writes position, facing and nav link targets for UpdateUnits to filter. The path branch
        /// sets the primary and secondary turn targets unless the unit is a mech preparing to fire,
        /// stop or wait soon; the direction branch has similar conditions, and an owner with
        /// neither loses its primary action direction.
        /// </summary>
        private void UpdatePositionalActions()
        {
            float currentTime = combat.simulationTime.f;
            var settings = DataShortcuts.anim;
            var positionActions = positionalActions.GetEntities(generalActionBuffer);

            for (int i = 0; i < positionActions.Count; i++)
            {
                var action = positionActions[i];
                bool valid = TimeUtility.ContainsTime(currentTime, action.startTime.f, action.duration.f);
                if (!valid)
                    continue;
                
                var unitCombat = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                if (unitCombat == null || unitCombat.isCrashing)
                    continue;

                var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                bool unitMech = string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s);

                var unitMechView = unitCombat.hasMechAnimationView ? unitCombat.mechAnimationView.view : null;

                bool debug = false; 

                if (unitMechView != null && unitMechView.debugActionPlayback)
                {
                    debug = true;
                }
                else if (unitCombat.hasTankAnimationView && unitCombat.tankAnimationView.view != null)
                {
                    var unitView = unitCombat.tankAnimationView.view;
                    if (unitView != null && unitView.debugActionPlayback == true)
                    {
                        debug = true;
                    }
                }

                if (action.hasMovementPathProcessed)
                {
                    var currentTimeRelative = currentTime;
                    // Both the absolute current time and the action start are passed, and the
                    // helper returns position, direction and nav link for that moment.
                    PathUtility.GetProcessedPathDataAtTime(action, currentTimeRelative, action.startTime.f, out Vector3 positionPoint, out Vector3 directionPoint, out Area.AreaNavLinkType currentNavType, out int currentNavIndex);

                    unitCombat.ReplaceCurrentMovementActionOutput(positionPoint, directionPoint);
                    unitCombat.ReplaceDirectionActionPrimary(directionPoint);

                    unitCombat.ReplacePositionTarget(positionPoint);
                    unitCombat.ReplaceTargetFacing(directionPoint);
                    unitCombat.ReplaceNavigationLinkCurrent(currentNavIndex, currentNavType);

                    // Non-mechs and units with an upcoming stop always get the turn targets; other
                    // mechs only when no equipment is current and any upcoming equipment, stop or
                    // wait is at least its animation length away.
                    if (!unitMech || unitCombat.hasUpcomingStop || 
                        (!unitCombat.hasCurrentEquipmentAction && 
                         (!unitCombat.hasUpcomingEquipmentAction || unitCombat.upcomingEquipmentAction.countdown >= settings.animationLengthFiringPrep) &&
                         (!unitCombat.hasUpcomingStop || unitCombat.upcomingStop.countdown >= settings.animationLengthMovementStop) &&
                         (!unitCombat.hasUpcomingWaitAction || unitCombat.upcomingWaitAction.countdown >= settings.animationLengthMovementStop)))
                    {
                        var rotationAngle = Vector3.Angle(unitCombat.rotation.q * Vector3.forward, directionPoint);

                        // Melee action commencing means there should be no such adjustment and direction should be fed directly
                        var rotationSpeedMultiplier = (action.hasMovementMeleeAttacker || action.hasMovementDash) ? 0f : rotationAngle / 180f;

                        float animationLengthMoveStart = settings.animationLengthMovementStart;

                        if (unitCombat.hasMovementSpeedCurrent && unitCombat.hasMechAnimationView)
                        {
                            var moveSpeed = unitCombat.hasMovementSpeedCurrent ? unitCombat.movementSpeedCurrent.f : 1f;
                            if (moveSpeed > settings.mechRunSpeed)
                            {
                                // Above run speed, the start animation length is remapped between
                                // the run and sprint lengths.
                                animationLengthMoveStart = UtilityMath.RemapToRange(moveSpeed, settings.mechRunSpeed, settings.mechSprintSpeed, settings.animationLengthMovementStartRun, settings.animationLengthMovementStartSprint);
                            }
                        }

                        var rotationSpeedResult = action.startTime.f + animationLengthMoveStart;

                        // At a path start still inside the start animation, the countdown is the
                        // time left: start 10, length 0.6 and now 10.2 give 0.4.
                        if (action.movementPathProcessed.start && rotationSpeedResult > currentTime)
                        {
                            rotationSpeedMultiplier = rotationSpeedResult - currentTime;

                            if (debug)
                            {
                                Debug.Log($"F: {Time.frameCount} | Rotating to new move trajectory over {settings.animationLengthMovementStart}s");
                            }
                        }
                        else if (debug && !UtilityMath.RoughlyEqual(rotationAngle, 0f))
                        {
                            Debug.Log($"F: {Time.frameCount} | Rotating to move trajectory over time proportional to deviation angle {rotationAngle}: {rotationSpeedMultiplier}s");
                        }

                        unitCombat.ReplaceDirectionTargetPrimary(directionPoint, rotationSpeedMultiplier);
                        unitCombat.ReplaceDirectionTargetSecondary(directionPoint, rotationSpeedMultiplier);

                        if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view.gameObject != null)
                        {
                            var unitView = unitCombat.mechAnimationView.view;
                            if (unitView != null)
                            {
                                // Pivot targets return to the cached rest rotations while
                                // following a path.
                                unitView.rightArmIKPivotPreSmoothedRotation = unitView.rArmPivotRotCache;
                                unitView.leftArmIKPivotPreSmoothedRotation = unitView.lArmPivotRotCache;
                                unitView.torsoIKPivotPreSmoothedRotation = unitView.torsoPivotRotCache;

                                unitView.directionTargetRightArm = unitView.rArmPivotRotCache * Vector3.forward;
                                unitView.directionTargetLeftArm = unitView.lArmPivotRotCache * Vector3.forward;
                                unitView.directionTargetTorso = unitView.torsoPivotRotCache * Vector3.forward;

                                if (unitView.debugRArmIKPivot)
                                    Debug.Log($"\nSetting PRESMOOTH direction target right arm to default position: [hasMovementPathProcessed]");
                                if (unitView.debugLArmIKPivot)
                                    Debug.Log($"\nSetting PRESMOOTH direction target left arm to default position: [hasMovementPathProcessed]");
                                if (unitView.debugTorsoIKPivot)
                                    Debug.Log($"\nSetting PRESMOOTH direction target torso to default position: [hasMovementPathProcessed]");
                            }
                        }
                    }
                }
                else if (action.hasTargetedDirection)
                {
                    // Flattened but not normalized; a zero vector only logs a warning and is still
                    // applied.
                    Vector3 facingDir = UtilityVector3.Flatten(action.targetedDirection.v);
                    if (action.targetedDirection.v == Vector3.zero)
                    {
                        Debug.LogWarning("Action contains invalid facing direction");
                    }

                    unitCombat.ReplaceTargetFacing(facingDir);
                    // Index -1 with a horizontal link type marks no active nav link while waiting.
                    unitCombat.ReplaceNavigationLinkCurrent(-1, Area.AreaNavLinkType.Horizontal);
                    
                    // Stop animation blending into wait direction if the end of the wait not preceded by something else

                    if (!unitMech || (!unitCombat.hasCurrentEquipmentAction && 
                        ((!unitCombat.hasUpcomingEquipmentAction || unitCombat.upcomingEquipmentAction.countdown >= settings.animationLengthFiringPrep) && 
                        (!unitCombat.hasUpcomingWaitAction || unitCombat.upcomingWaitAction.countdown >= settings.animationLengthMovementStop)) &&
                        (!unitCombat.hasUpcomingStart || unitCombat.upcomingStart.countdown >= settings.animationLengthMovementStart)))
                    {
                        // Mechs turn to the wait direction only when no equipment is current and
                        // any upcoming equipment, wait or start is at least its animation length
                        // away; the countdown is the angle divided by 180, so 90 degrees gives 0.5
                        // seconds.
                        float rotationSpeedTarget = Vector3.Angle(unitCombat.rotation.q * Vector3.forward, facingDir) / 180f;
                        unitCombat.ReplaceDirectionTargetPrimary(facingDir, rotationSpeedTarget);
                        unitCombat.ReplaceDirectionActionPrimary(facingDir);
                        unitCombat.ReplaceDirectionTargetSecondary(facingDir, rotationSpeedTarget);

                        if (unitMechView != null)
                        {
                            var unitView = unitMechView;
                            if (unitView != null)
                            {
                                // The aim point is placed 10 units ahead along the facing.
                                unitView.targetPositionLast = unitCombat.position.v + facingDir * 10f;
                                unitView.actionTarget.position = unitView.targetPositionLast;

                                unitView.rightArmIKPivotPreSmoothedRotation = unitView.rArmPivotRotCache;
                                unitView.leftArmIKPivotPreSmoothedRotation = unitView.lArmPivotRotCache;
                                unitView.torsoIKPivotPreSmoothedRotation = unitView.torsoPivotRotCache;

                                unitView.directionTargetRightArm = facingDir;
                                unitView.directionTargetLeftArm = facingDir;
                                unitView.directionTargetTorso = facingDir;

                                if (unitView.debugRArmIKPivot)
                                    Debug.Log($"\nSetting PRESMOOTH direction target right arm to directionFlat: [hasTargettedDirection]");
                                if (unitView.debugLArmIKPivot)
                                    Debug.Log($"\nSetting PRESMOOTH direction target left arm to directionFlat: [hasTargettedDirection]");
                                if (unitView.debugTorsoIKPivot)
                                    Debug.Log($"\nSetting PRESMOOTH direction target torso to directionFlat: [hasTargettedDirection]");
                            }
                        }

                        if (debug)
                        {
                            Debug.Log($"F: {Time.frameCount} | Rotating to wait direction in absence of current/future wait/firing");
                        }
                    }
                }
                else if (unitCombat.hasDirectionActionPrimary)
                {
                    // Remove action forward after main action has finished - revert to keep forward with wait action or velocity

                    unitCombat.RemoveDirectionActionPrimary();
                }
            }
        }

        /// <summary>
        /// Lifecycle pass over every owned action: disposes orphans, marks completion, starts and
        /// ends actions once each, fires timed and update functions, and resets the owner's
        /// secondary direction to its current facing.
        /// </summary>
        private void CleanActionsList()
        {
            float currentTime = combat.simulationTime.f;

            var allActions = this.allActions.GetEntities(generalActionBuffer);

            for (int i = 0; i < allActions.Count; i++)
            {
                var action = allActions[i];

                // Dispose of actions if owner unit was removed
                var unit = IDUtility.GetCombatEntity(action.actionOwner.combatID);
                // Actions whose owner or persistent link is gone are disposed and skip the rest of
                // the pass.
                if (unit == null)
                {
                    action.isDisposed = true;
                    continue;
                }
                var persistent = IDUtility.GetLinkedPersistentEntity(unit);
                if (persistent == null)
                {
                    action.isDisposed = true;
                    continue;
                }

                // Complete actions

                float endTime = action.startTime.f + action.duration.f + 0.0001f;
                // The end is padded by 0.0001, so start 2 and duration 1 complete only at 3.0001
                // or later.
                if (!action.CompletedAction && currentTime >= endTime)
                {
                    action.CompletedAction = true;
                }
                // Actions that fail validation are completed and disposed, but the loop goes on,
                // so their start and end steps below still run.
                if (!DataHelperAction.IsValid(action, true))
                {
                    action.CompletedAction = true;
                    action.isDisposed = true;
                }

                // Start actions

                if (currentTime >= action.startTime.f && !action.isStarted)
                {
                    // The started flag limits this block to one run per action. Part events, start
                    // events, start visuals, data functions and charge use run in that order; the
                    // event and visual flags are cleared so they do not fire again.
                    action.isStarted = true;

                    DataHelperAction.InvokePartEvents("on_action_start", action, unit);

                    if (action.hasEventsOnStart)
                    {
                        DataHelperAction.InvokeEventsOnStart(unit, action);
                        action.hasEventsOnStart = false;
                    }

                    if (action.hasVisualsOnStart)
                    {
                        DataHelperAction.InvokeVisualsOnStart(unit, action);
                        action.hasVisualsOnStart = false;
                    }

                    var coreComponent = action.hasDataLinkActionCore ? action.dataLinkActionCore.data : null;
                    if (coreComponent != null && coreComponent.functionsOnStart != null)
                    {
                        foreach (var function in coreComponent.functionsOnStart)
                        {
                            function.Run(unit, action);
                        }
                    }

                    // Consume charge upon starting the action
                    if (action.hasActiveEquipmentPart)
                    {
                        var part = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);
                        // Charges are consumed only when the part's act_charges stat rounds above
                        // 0; a count of 3 becomes 2, and a part without a count component is set
                        // to 0.
                        if (part != null && Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", part)) > 0)
                        {
                            int chargeCount = part.hasChargeCount ? part.chargeCount.i - 1 : 0;
                            part.ReplaceChargeCount(chargeCount);
                        }
                    }
                }

                // End actions

                if (currentTime >= endTime && !action.isEnded)
                {
                    // The ended flag limits this block to one run; reaction actions also switch
                    // off the owner's scan light.
                    action.isEnded = true;

                    DataHelperAction.InvokePartEvents("on_action_end", action, unit);

                    if (action.hasEventsOnEnd)
                    {
                        DataHelperAction.InvokeEventsOnEnd(unit, action);
                        action.hasEventsOnEnd = false;
                    }

                    if (action.hasReactionDependencyData && unit.hasCombatView)
                    {
                        unit.combatView.view.visualManager.GetLightManager().OnScanLight(false, default);
                    }

                    var coreComponent = action.hasDataLinkActionCore ? action.dataLinkActionCore.data : null;
                    if (coreComponent != null && coreComponent.functionsOnEnd != null)
                    {
                        foreach (var function in coreComponent.functionsOnEnd)
                        {
                            function.Run(unit, action);
                        }
                    }
                }

                // Timed actions

                if (action.hasFunctionsTimed && action.isStarted && !action.isEnded)
                {
                    // Invoke timed effects/functions

                    float normalizedActionTime = Mathf.Clamp01((currentTime - action.startTime.f) / action.duration.f);
                    // Normalized time is clamped to 0..1; e.g. start 1, duration 2 and now 2 give
                    // 0.5, firing entries whose timeNormalized is 0.5 or less. Each entry fires
                    // once via its completed flag, and its functions get the persistent entity
                    // rather than the unit and action.
                    foreach (var functionTimed in action.functionsTimed.list)
                    {
                        // Don't run effect completion events repeatedly

                        if (functionTimed == null || functionTimed.completed)
                            continue;

                        // Don't run effect completion events prematurely

                        if (normalizedActionTime < functionTimed.timeNormalized)
                            continue;

                        // Ensure that effect completion events don't run repeatedly

                        functionTimed.completed = true;

                        if (functionTimed.functions != null)
                        {
                            // Invoke targeted effects

                            foreach (var functionTargeted in functionTimed.functions)
                            {
                                if (functionTargeted == null)
                                    continue;

                                functionTargeted.Run(persistent);
                            }
                        }
                    }
                }
                
                // Update actions

                if (action.isStarted && !action.CompletedAction && !action.isDisposed && action.hasDataLinkActionCore && action.dataLinkActionCore.data.functionsOnUpdate != null)
                {
                    // Update functions run every tick while the action is started, not completed
                    // and not disposed.
                    foreach (var function in action.dataLinkActionCore.data.functionsOnUpdate)
                    {
                        if (function == null)
                            continue;

                        function.Run(unit, action);
                    }
                }

                // Secondary direction fallback, treat as permanently locked direction

                if (unit.hasRotation)
                {
                    Vector3 upcomingFacingDirection = unit.rotation.q * Vector3.forward;
                    // Runs for each action the unit owns, resetting the secondary direction to the
                    // current facing with countdown 1. At that countdown the secondary easing
                    // factor in UpdateUnits is 0, so unless a later step replaces the direction
                    // the secondary part holds its rotation.
                    unit.ReplaceDirectionTargetSecondary(upcomingFacingDirection, 1f);
                }
            }
        }

        /// <summary>
        /// For each unit: eases mech IK pivots back to rest when idle, fills default components,
        /// scans the unit's actions for current and next movement, wait, equipment, dash and melee,
        /// writes them as components with countdowns, then derives upcoming stop and start events
        /// and settles idle facing.
        /// </summary>
        private void AssignUpcomingActions()
        {
            var settings = DataShortcuts.anim;

            float currentTime = combat.simulationTime.f;
            float dt = combat.simulationDeltaTime.f;

            var units = this.units.GetEntities(unitsBuffer);
            
            for (int i = 0; i < units.Count; i++)
            {
                var unit = units[i];

                bool debug = false;
                bool debugLog = false;

                if (unit.hasMechAnimationView && unit.mechAnimationView.view.gameObject != null)
                {
                    var unitView = unit.mechAnimationView.view;
                    if (unitView != null && unitView.debugActionPlayback == true)
                    {
                        debug = true;
                        debugLog = unitView.debugLog;
                    }
                }
                else if (unit.hasTankAnimationView && unit.tankAnimationView.view.gameObject != null)
                {
                    var unitView = unit.tankAnimationView.view;
                    if (unitView != null && unitView.debugActionPlayback == true)
                    {
                        debug = true;
                    }
                }

                // Warns, in debug mode only, when the unit is within about 3.16 units of the
                // origin (squared 10).
                if (unit.position.v.sqrMagnitude < 10f)
                {
                    if (debug)
                    {
                        Debug.LogWarning($"Unit {unit.id.id} has weird position: {unit.position.v}");
                    }
                }

                var persistent = IDUtility.GetLinkedPersistentEntity(unit);
                // Units without a persistent link get no defaults or action slots this tick.
                if (persistent == null)
                    continue;

                bool mech = string.Equals(UnitClassKeys.mech, persistent.dataKeyUnitClass.s);
                
                // Reset torso and arm pivots when there are no equipment actions

                if (unit.hasSecondaryRotation)
                {
                    if (mech && unit.hasMechAnimationView && unit.mechAnimationView.view.gameObject != null)
                    {
                        var unitView = unit.mechAnimationView.view;
                        if (unitView != null)
                        {
                            var actionPrimary = unit.hasCurrentEquipmentAction ? IDUtility.GetActionEntity(unit.currentEquipmentAction.actionID) : null;
                            var actionSecondary = unit.hasUpcomingEquipmentAction ? IDUtility.GetActionEntity(unit.upcomingEquipmentAction.actionID) : null;

                            // With no current or upcoming equipment action, the IK pivots return
                            // toward their cached rest rotations.
                            if (actionPrimary == null && actionSecondary == null)
                            {
                                var toTargetDelta = unitView.targetPositionLast; 
                                var toTargetDeltaFlat = UtilityVector3.Flatten(toTargetDelta - Vector3.zero);
                                // targetPositionLast is used as a world point; within 0.1 units of
                                // the origin horizontally, the pivots snap to the cached rotations
                                // instead of easing.
                                if (toTargetDeltaFlat.sqrMagnitude < 0.01f)
                                {
                                    unitView.rightArmIKPivotRotation = unitView.rArmPivotRotCache;
                                    unitView.leftArmIKPivotRotation = unitView.lArmPivotRotCache;
                                    unitView.torsoIKPivotRotation = unitView.torsoPivotRotCache;
                                }
                                else
                                {
                                    var inPositionCenter = unitView.torsoJoint.position;
                                    var toTargetDeltaFlatTorso = UtilityVector3.Flatten(toTargetDelta - inPositionCenter);
                                    var torsoToTargetDeltaSqrMag = toTargetDeltaFlatTorso.sqrMagnitude;
                                    var isBeyondSafeRotateThreshold = torsoToTargetDeltaSqrMag > settings.safeRotateDistanceThreshold;
                                    // Degrees per tick: the configured speed times dt.
                                    var rotationSpeed = settings.rotSpeedChangeDistanceBasedTarget * dt;
                                    unitView.rightArmIKPivotRotation = SmoothedIkResetRotation
                                    (
                                        unitView.rightArmIKPivotRotation,
                                        unitView.rArmPivotRotCache,
                                        rotationSpeed,
                                        isBeyondSafeRotateThreshold,
                                        torsoToTargetDeltaSqrMag,
                                        unitView.debugTorsoIKPivot
                                    );
                                    unitView.leftArmIKPivotRotation = SmoothedIkResetRotation
                                    (
                                        unitView.leftArmIKPivotRotation,
                                        unitView.lArmPivotRotCache,
                                        rotationSpeed,
                                        isBeyondSafeRotateThreshold,
                                        torsoToTargetDeltaSqrMag,
                                        unitView.debugTorsoIKPivot
                                    );
                                    unitView.torsoIKPivotRotation = SmoothedIkResetRotation
                                    (
                                        unitView.torsoIKPivotRotation,
                                        unitView.torsoPivotRotCache,
                                        rotationSpeed,
                                        isBeyondSafeRotateThreshold,
                                        torsoToTargetDeltaSqrMag,
                                        unitView.debugTorsoIKPivot
                                    );
                                }

                                if (debugLog)
                                {
                                    if (unitView.debugRArmIKPivot)
                                        Debug.Log($"\nSetting right arm pivot rotation to: cached value");
                                    if (unitView.debugLArmIKPivot)
                                        Debug.Log($"\nSetting left arm pivot rotation to: cached value");
                                    if (unitView.debugTorsoIKPivot)
                                        Debug.Log($"\nSetting torso pivot rotation to: cached value");
                                }
                            }
                        }
                    }
                }

                // Ensure that nonexistent entries are created with nonzero entries in fields referenced later
            
                if (unit.hasPositionTarget == false)
                    unit.ReplacePositionTarget(unit.position.v);

                if (unit.hasVelocity == false)
                    unit.ReplaceVelocity(UnityEngine.Vector3.zero);

                if (unit.hasVelocityDirection == false)
                    unit.ReplaceVelocityDirection(unit.rotation.q * UnityEngine.Vector3.forward);

                // Defaults use the current facing with zero countdowns, so the first UpdateUnits
                // pass snaps to them instead of easing.
                if (unit.hasDirectionTargetPrimary == false)
                    unit.ReplaceDirectionTargetPrimary(unit.rotation.q * UnityEngine.Vector3.forward, 0f);

                if (unit.hasDirectionTargetSecondary == false)
                {
                    unit.ReplaceDirectionTargetSecondary(unit.rotation.q * UnityEngine.Vector3.forward, 0f);
                    
                    if (mech && unit.hasMechAnimationView && unit.mechAnimationView.view.gameObject != null)
                    {
                        var unitView = unit.mechAnimationView.view;
                        if (unitView != null)
                        {
                            unitView.directionTargetRightArm = unitView.rArmPivotRotCache * Vector3.forward;
                            unitView.directionTargetLeftArm = unitView.lArmPivotRotCache * Vector3.forward;
                            unitView.directionTargetTorso = unitView.torsoPivotRotCache * Vector3.forward;

                            if (unitView.debugRArmIKPivot)
                                Debug.Log($"\nSetting direction target right arm to default position: [hasDirectionTargetSecondary = false]");
                            if (unitView.debugLArmIKPivot)
                                Debug.Log($"\nSetting direction target left arm to default position: [hasDirectionTargetSecondary = false]");
                            if (unitView.debugTorsoIKPivot)
                                Debug.Log($"\nSetting direction target torso to default position: [hasDirectionTargetSecondary = false]");
                        }
                    }
                }
            
                // Query entities by period relevant for execution

                var actions = actionContext.GetEntitiesWithActionOwner(unit.id.id);

                float rotateDelay = settings.targetedActionBuffer;

                // Earliest-start trackers begin 300 seconds ahead, so only actions starting within
                // that span can be picked as next.
                float timeStopStart = currentTime + 300f; // Upcoming movement path start
                float timeUnfinishedStop = currentTime + 300f; // Upcoming wait start
                float timeStartCompositePerUpcomingCompatible = currentTime + 300f; // Upcoming equipment start
                float timeWaitContactEnd = currentTime + 300f; // Upcoming dash start
                float timeMeleeAttackStart = currentTime + 300f; // Upcoming melee attack start

                ActionEntity actionMovementCurrent = null;
                ActionEntity actionRoutineCurrent = null;
                ActionEntity actionEquipmentMainCurrentPart = null;
                ActionEntity actionEquipmentMainCurrentGeneral = null;
                ActionEntity actionDashCurrent = null;
                ActionEntity actionEquipmentMeleeCurrentPart = null;

                ActionEntity actionMovementNext = null;
                ActionEntity actionRoutineNext = null;
                ActionEntity actionEquipmentMainUpcomingPartMechOrLowerSpine = null;
                ActionEntity actionEquipmentMainUpcomingGeneral = null;
                ActionEntity actionDash = null;
                ActionEntity actionMeleeAttack = null;

                float countdownActionMovementNext = 0f;
                float countdownActionRoutineNext = 0f;
                float countdownActionEquipmentMainPartMechOrLowerSpineUpcoming = 0f;
                float countdownActionEquipmentMainGeneralUpcoming = 0f;
                float countdownActionDash = 0f;
                float countdownActionMeleeAttack = 0f;

                var actionEquipmentPrevious = unit.hasCurrentEquipmentAction ? IDUtility.GetActionEntity(unit.currentEquipmentAction.actionID) : null;

                foreach (var query in actions)
                {
                    // Actions without timing, or already disposed or destroyed, are ignored.
                    bool invalid = !query.hasStartTime || !query.hasDuration || query.isDisposed || query.isDestroyed;
                    if (invalid) continue;

                    float actionStart = query.startTime.f;
                    float actionDuration = query.duration.f;
                    float actionEnd = actionStart + actionDuration;

                    bool queryCurrent = TimeUtility.ContainsTime(currentTime, actionStart, actionDuration);
                    if (queryCurrent)
                    {
                        // For current movement and wait, the first match in enumeration order
                        // wins.
                        if (actionMovementCurrent == null && query.hasMovementPathProcessed) actionMovementCurrent = query;
                        if (actionRoutineCurrent == null && query.hasTargetedDirection) actionRoutineCurrent = query;

                        // Equipment counts as current only while more than the rotate buffer
                        // remains: ending at 5 with buffer 0.3, until 4.7.
                        bool queryPlayingAndWellWithinDur = actionEnd - rotateDelay > currentTime;
                        if (query.hasTargetedPoint || query.hasTargetedEntity)
                        {
                            if (actionEquipmentMainCurrentPart == null && query.hasActiveEquipmentPart && queryPlayingAndWellWithinDur && !query.hasMovementMeleeAttacker && query.hasDataLinkActionEquipment)
                            {
                                // For mechs, the general slot is overwritten by each qualifying
                                // action until one on the left or right socket fills the part
                                // slot; for non-mechs both slots are filled together.
                                actionEquipmentMainCurrentGeneral = query;
                                
                                if (mech)
                                {
                                    var socketName = query.dataLinkActionEquipment.data.partSocket;
                                    if (socketName == "equipment_left" || socketName == "equipment_right")
                                    { 
                                        actionEquipmentMainCurrentPart = query;
                                    }
                                }
                                else
                                {
                                    actionEquipmentMainCurrentPart = query;
                                }
                            }
                        }

                        if (actionEquipmentMeleeCurrentPart == null && query.hasMovementMeleeAttacker) actionEquipmentMeleeCurrentPart = query;
                        if (actionDashCurrent == null && query.hasMovementDash) actionDashCurrent = query;
                    }

                    // Upcoming means not completed and starting now or later, so an action
                    // starting exactly now is both current and upcoming.
                    bool queryUpcoming = !query.CompletedAction && actionStart >= currentTime;
                    if (queryUpcoming)
                    {
                        // Handle path (ignore path in favor of something else, such as dive/melee)

                        if (query.hasMovementPathProcessed && !query.hasMovementMeleeAttacker && !query.hasMovementDash && actionStart < timeStopStart)
                        {
                            // The else-if chain puts each action into at most one category: path
                            // first, then wait direction, then dash, then equipment or melee.
                            timeStopStart = actionStart;
                            actionMovementNext = query;
                            countdownActionMovementNext = actionStart - currentTime;
                        }
                        else if (query.hasTargetedDirection && actionStart < timeUnfinishedStop)
                        {
                            timeUnfinishedStop = actionStart;
                            actionRoutineNext = query;
                            countdownActionRoutineNext = actionStart - currentTime;
                        }
                        else if (query.hasMovementDash && actionStart < timeWaitContactEnd)
                        {
                            timeWaitContactEnd = actionStart;
                            actionDash = query;
                            countdownActionDash = actionStart - currentTime;
                        }
                        else
                        {
                            // Select upcoming equipment action that has targeting

                            if (query.hasActiveEquipmentPart)
                            {
                                if (query.hasTargetedPoint || query.hasTargetedEntity)
                                {
                                    if (!query.hasMovementMeleeAttacker && actionStart < timeStartCompositePerUpcomingCompatible && query.hasDataLinkActionEquipment)
                                    {
                                        // For mechs, non-arm sockets set the general slot and
                                        // continue without moving the earliest-start bound, which
                                        // only arm-socket or non-mech equipment advances.
                                        actionEquipmentMainUpcomingGeneral = query;
                                        countdownActionEquipmentMainGeneralUpcoming = actionStart - currentTime;

                                        if (mech)
                                        {
                                            var socketName = query.dataLinkActionEquipment.data.partSocket;
                                            if (socketName != "equipment_left" && socketName != "equipment_right")
                                                continue;
                                        }

                                        timeStartCompositePerUpcomingCompatible = actionStart;
                                        actionEquipmentMainUpcomingPartMechOrLowerSpine = query;
                                        countdownActionEquipmentMainPartMechOrLowerSpineUpcoming = actionStart - currentTime;
                                        continue;
                                    }
                                }
                            }

                            if (query.hasMovementMeleeAttacker && actionStart < timeMeleeAttackStart)
                            {
                                timeMeleeAttackStart = actionStart;
                                actionMeleeAttack = query;
                                countdownActionMeleeAttack = actionStart - currentTime;
                            }
                        }
                    }
                }

                // Assign final picks to unit

                if (actionRoutineCurrent != null)
                {
                    // Each slot is replaced when an action was found and removed otherwise, so no
                    // slot outlives its action.
                    unit.ReplaceCurrentWaitAction(actionRoutineCurrent.id.id);
                }
                else if (unit.hasCurrentWaitAction)
                {
                    unit.RemoveCurrentWaitAction();
                }

                if (actionMovementCurrent != null)
                {
                    unit.ReplaceCurrentMovementAction(actionMovementCurrent.id.id);
                }
                else
                {
                    if (unit.hasCurrentMovementAction)
                    {
                        unit.RemoveCurrentMovementAction();
                    }

                    if (unit.hasCurrentMovementActionOutput)
                    {
                        unit.RemoveCurrentMovementActionOutput();
                    }
                }

                if (actionEquipmentPrevious != null)
                {
                    if (mech && unit.hasMechAnimationView && unit.mechAnimationView.view.gameObject != null)
                    {
                        // Notified with the action that was current before these slots are
                        // reassigned.
                        unit.mechAnimationView.view.OnEquipmentActionEnded(actionEquipmentPrevious);
                    }
                }

                if (actionEquipmentMainCurrentPart != null)
                {
                    unit.ReplaceCurrentEquipmentAction(actionEquipmentMainCurrentPart.id.id);
                }
                else if (unit.hasCurrentEquipmentAction)
                {
                    unit.RemoveCurrentEquipmentAction();
                }

                if (actionEquipmentMainCurrentGeneral != null)
                {
                    unit.ReplaceCurrentEquipmentActionGeneral(actionEquipmentMainCurrentGeneral.id.id);
                }
                else if (unit.hasCurrentEquipmentActionGeneral)
                {
                    unit.RemoveCurrentEquipmentActionGeneral();
                }

                if (actionDashCurrent != null)
                {
                    unit.ReplaceCurrentDashAction(actionDashCurrent.id.id);
                }
                else if (unit.hasCurrentDashAction)
                {
                    unit.RemoveCurrentDashAction();
                }

                if (actionEquipmentMeleeCurrentPart != null)
                {
                    unit.ReplaceCurrentMeleeAction(actionEquipmentMeleeCurrentPart.id.id);
                }
                else if (unit.hasCurrentMeleeAction)
                {
                    unit.RemoveCurrentMeleeAction();
                }

                if (actionRoutineNext != null)
                {
                    unit.ReplaceUpcomingWaitAction(actionRoutineNext.id.id, countdownActionRoutineNext);
                }
                else if (unit.hasUpcomingWaitAction)
                {
                    unit.RemoveUpcomingWaitAction();
                }

                if (actionMovementNext != null)
                {
                    unit.ReplaceUpcomingMovementAction(actionMovementNext.id.id, countdownActionMovementNext);
                }
                else if (unit.hasUpcomingMovementAction)
                {
                    unit.RemoveUpcomingMovementAction();
                }

                if (actionEquipmentMainUpcomingPartMechOrLowerSpine != null)
                {
                    unit.ReplaceUpcomingEquipmentAction(actionEquipmentMainUpcomingPartMechOrLowerSpine.id.id, countdownActionEquipmentMainPartMechOrLowerSpineUpcoming);
                }
                else if (unit.hasUpcomingEquipmentAction)
                {
                    unit.RemoveUpcomingEquipmentAction();
                }

                if (actionEquipmentMainUpcomingGeneral != null)
                {
                    unit.ReplaceUpcomingEquipmentActionGeneral(actionEquipmentMainUpcomingGeneral.id.id, countdownActionEquipmentMainGeneralUpcoming);
                }
                else if (unit.hasUpcomingEquipmentActionGeneral)
                {
                    unit.RemoveUpcomingEquipmentActionGeneral();
                }

                if (actionDash != null)
                {
                    unit.ReplaceUpcomingDashAction(actionDash.id.id, countdownActionDash);
                }
                else if (unit.hasUpcomingDashAction)
                {
                    unit.RemoveUpcomingDashAction();
                }

                if (actionMeleeAttack != null)
                {
                    unit.ReplaceUpcomingMeleeAction(actionMeleeAttack.id.id, countdownActionMeleeAttack);
                }
                else if (unit.hasUpcomingMeleeAction)
                {
                    unit.RemoveUpcomingMeleeAction();
                }

                // Ignore upcoming actions that are too far away to matter for pre-turning

                if (actionMovementNext != null && countdownActionMovementNext > settings.animationLengthMovementStart)
                {
                    // These nullings come after the write-back, so unit components keep far-off
                    // actions; only the stop, start and idle decisions below ignore them.
                    actionMovementNext = null;
                }

                if (actionRoutineNext != null && countdownActionRoutineNext > settings.animationLengthMovementStop)
                {
                    actionRoutineNext = null;
                }
                
                if (actionEquipmentMainUpcomingPartMechOrLowerSpine != null && countdownActionEquipmentMainPartMechOrLowerSpineUpcoming > settings.animationLengthFiringPrep)
                {
                    actionEquipmentMainUpcomingPartMechOrLowerSpine = null;
                }

                bool upcomingStopUsed = true;
                float countdownActionStop = 0f;
                Vector3 countdownDirectionStop = unit.rotation.q * Vector3.forward;

                if (actionMovementCurrent != null)
                {
                    upcomingStopUsed = false;

                    if (actionRoutineNext != null) // Routine with target direction coming up
                    {
                        if (actionMovementNext != null) // Path
                        {
                            // During movement, an upcoming wait becomes the stop if it starts
                            // before the next path, or when there is no next path.
                            upcomingStopUsed = actionRoutineNext.startTime.f < actionMovementNext.startTime.f;
                        }
                        else
                        {
                            upcomingStopUsed = true;
                        }

                        if (upcomingStopUsed)
                        {
                            countdownActionStop = actionRoutineNext.startTime.f - currentTime;
                            countdownDirectionStop = actionRoutineNext.targetedDirection.v;
                        }
                    }
                    else if (actionMovementCurrent.hasMovementPathProcessed && actionMovementCurrent.movementPathProcessed.end) // Movement with direction change at the end coming up
                    {
                        // Otherwise a path ending with a direction change within the stop
                        // animation length becomes the stop, facing the last path direction.
                        countdownActionStop = actionMovementCurrent.startTime.f + actionMovementCurrent.duration.f - currentTime;
                        if (countdownActionStop < settings.animationLengthMovementStop)
                        {
                            upcomingStopUsed = true;
                            
                            int validIndex = actionMovementCurrent.movementPathProcessed.directions.Count - 1;
                            countdownDirectionStop = actionMovementCurrent.movementPathProcessed.directions[validIndex];
                        }
                    }
                }

                // Just in case

                if (countdownActionStop <= 0f)
                    upcomingStopUsed = false;

                // Path following: Handle starting rotation for movement actions

                bool rotationStartCoveredByUpcomingDirection = false;
                float countdownActionStart = 0f;
                Vector3 directionStart = unit.rotation.q * Vector3.forward;

                if (actionMovementCurrent == null && actionMovementNext != null)
                {
                    // An idle unit whose next path starts within the start animation length gets
                    // an upcoming start facing the first path direction.
                    rotationStartCoveredByUpcomingDirection = true;
                    countdownActionStart = actionMovementNext.startTime.f - currentTime;
                    directionStart = actionMovementNext.movementPathProcessed.directions[0];
                }

                // Transform rotation towards facing direction if no more actions have been found

                bool noUpcomingActions = actionMovementNext == null && actionRoutineNext == null && actionEquipmentMainUpcomingPartMechOrLowerSpine == null;
                bool noCurrentActions = actionMovementCurrent == null && actionRoutineCurrent == null && actionEquipmentMainCurrentPart == null;
                bool directionsDifferent = unit.directionTargetPrimary.v != unit.directionTargetSecondary.v;

                if (noUpcomingActions && noCurrentActions && !upcomingStopUsed)
                {
                    unit.ReplaceTargetFacing(unit.rotation.q * Vector3.forward);
                    
                    // Shift smoothing point closer to the new target facing (removes torso lean, so only used for settled states)
                    if (directionsDifferent)
                    {
                        // Turn countdown proportional to the divergence: 45 degrees gives 0.25
                        // seconds.
                        var countdown = Vector3.Angle(unit.directionTargetPrimary.v, unit.directionTargetSecondary.v) / 180f;
                        unit.ReplaceDirectionTargetSecondary(unit.directionTargetPrimary.v, countdown);

                        if (mech && unit.hasMechAnimationView && unit.mechAnimationView.view.gameObject != null)
                        {
                            var unitView = unit.mechAnimationView.view;
                            if (unitView != null)
                            {
                                unitView.directionTargetRightArm = unitView.rArmPivotRotCache * Vector3.forward;
                                unitView.directionTargetLeftArm = unitView.lArmPivotRotCache * Vector3.forward;
                                unitView.directionTargetTorso = unitView.torsoPivotRotCache * Vector3.forward;
                                
                                if (unitView.debugRArmIKPivot)
                                    Debug.Log($"\nSetting direction target right arm to default position: [noUpcomingAction && noCurrentActions and no upcomingStop]");
                                if (unitView.debugLArmIKPivot)
                                    Debug.Log($"\nSetting direction target left arm to default position: [noUpcomingAction && noCurrentActions and no upcomingStop]");
                                if (unitView.debugTorsoIKPivot)
                                    Debug.Log($"\nSetting direction target torso to default position: [noUpcomingAction && noCurrentActions and no upcomingStop]");
                            }
                        }
                    }

                    if (debug)
                    {
                        Debug.Log($"F: {Time.frameCount} | Rotating to rest with no actions");
                    }
                }

                // Add upcoming stop event to unit entity unless skipping is required

                if (upcomingStopUsed)
                {
                    // Pairs the countdown with the facing to hold at the stop.
                    unit.ReplaceUpcomingStop(countdownActionStop, countdownDirectionStop);
                    
                    if (debug)
                    {
                        Debug.LogWarning($"F: {Time.frameCount} | Rotating to stop that'll be in {countdownActionStop} | USD: {countdownDirectionStop} | PR: {unit.rotation.q * Vector3.forward}");
                    }
                }
                else if (unit.hasUpcomingStop)
                {
                    unit.RemoveUpcomingStop();
                }

                if (rotationStartCoveredByUpcomingDirection)
                {
                    unit.ReplaceUpcomingStart(countdownActionStart, directionStart);
                }
                else if (unit.hasUpcomingStart)
                {
                    unit.RemoveUpcomingStart();
                }
            }
        }

        /// <summary>
        /// Filter intensity for melee and dash: 1 minus the product of a fade-in from the start and
        /// a fade-out ending one fade length before the end. With fade 0.2, start 0 and duration 1:
        /// at 0.1 the result is 0.5, at 0.5 it is 0, at 0.9 it is 1. A missing action returns 1; a
        /// non-positive fade returns 0, so the filters snap.
        /// </summary>
        private float GetFilterIntensityFromAction(int actionID, float currentTime)
        {
            var settings = DataShortcuts.anim;
            ActionEntity action = IDUtility.GetActionEntity(actionID);
            float result = 1f;
            if (action != null)
            {
                float transitionTime = settings.filterFadeDuration;
                if (transitionTime <= 0f)
                {
                    return 0f;
                }

                float actionDuration = action.duration.f;
                float actionTime = action.startTime.f;
                float actionTimeEnd = action.startTime.f + actionDuration;

                float transitionInFromCurrent = currentTime - actionTime;
                float transitionOutRemaining = actionTimeEnd - transitionTime - currentTime;

                float lerpIn = Mathf.Clamp01(transitionInFromCurrent / transitionTime);
                float lerpOut = Mathf.Clamp01(transitionOutRemaining / transitionTime);
                result = lerpIn * lerpOut;

                result = 1f - result;
            }

            return result;
        }

        /// <summary>
        /// Linear remap: value 5 from 0..10 to 0..100 gives 50. Equal from1 and to1 divide by zero.
        /// </summary>
        private float remapF(float value, float from1, float to1, float from2, float to2) {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        /// <summary>
        /// Eases an IK pivot toward the secondary direction, or, beyond the safe distance, toward
        /// the flat direction from the pivot origin to the target. The step is angle over countdown
        /// times delta: 40 degrees, 0.5 seconds and delta 0.02 give 1.6 degrees. A negative
        /// countdown snaps straight to the target. The angle is measured against the
        /// secondary-direction rotation even when the target is replaced.
        /// </summary>
        private Quaternion SmoothedIkTargetRotation(Quaternion rotationCurrent, Quaternion targetRotation, Vector3 directionTargetSecondary, Vector3 originDirectionPosition, Vector3 targetPosition, float delta, float countdown, bool isBeyondSafeRotateThreshold, float sqrMagFlattenedDist, bool debug)
        {
            var targetRotationSecondary = Quaternion.LookRotation(directionTargetSecondary);
            var rotAngle = Quaternion.Angle(targetRotationSecondary, rotationCurrent);

            var countdownZero = countdown < 0f;
            delta = countdown < 0f ? delta : rotAngle / countdown * delta;

            if (isBeyondSafeRotateThreshold)
            {
                targetRotationSecondary = Quaternion.LookRotation(UtilityVector3.FlattenAndNormalize(targetPosition - originDirectionPosition));
            }
            else
            {
                if (debug)
                    Debug.Log("\nTarget too close, NOT updating rotation, sqr mag dist: " + sqrMagFlattenedDist);

            }

            var rotationMovedTowards = countdownZero ? targetRotationSecondary : Quaternion.RotateTowards(rotationCurrent, targetRotationSecondary, delta);
            
            if (debug)
            {
                Debug.Log($"\nDelta rotationMovedTowards: " + delta + " || rotationMovedTowards direction: " + (rotationMovedTowards * Vector3.forward));
                Debug.Log($"\ncurrent torso rotation direction: " + (rotationCurrent * Vector3.forward) + " || target torso rotation direction: " + (targetRotationSecondary * Vector3.forward));
            }

            return rotationMovedTowards;
        }
        
        /// <summary>
        /// Turns the pivot at most delta degrees toward the given rest rotation.
        /// </summary>
        private Quaternion SmoothedIkResetRotation(Quaternion rotationCurrent, Quaternion targetIkRotation, float delta, bool isBeyondSafeRotateThreshold, float sqrMagFlattenedDist, bool debug)
        {
            var rotationMovedTowards = Quaternion.RotateTowards(rotationCurrent, targetIkRotation, delta);

            if (debug)
            {
                Debug.Log($"\nDelta rotationMovedTowards: " + delta + " || rotationMovedTowards direction: " + (rotationMovedTowards * Vector3.forward));
                Debug.Log($"\ncurrent torso rotation direction: " + (rotationCurrent * Vector3.forward) + " || target torso rotation direction: " + (targetIkRotation * Vector3.forward));
            }

            return rotationMovedTowards;
        }

        /// <summary>
        /// Clears previous range displays, then for each live reaction draws a range cone from the
        /// unit center, sets the unit's secondary direction to the cone direction and turns on the
        /// scan light. Reactions outside their window clear their planned target lines.
        /// </summary>
        private void VisualizeCheckedReactions(float time)
        {
            WorldUICombat.OnRangeEnd();

            foreach (var action in reactionActionsGroup.GetEntities(reactionActionBuffer))
            {
                int actionID = action.id.id;
                int unitID = action.actionOwner.combatID;
                if (!TimeUtility.ContainsTime(time, action.startTime.f, action.duration.f))
                {
                    CIHelperVectorLines.OnPlannedTargetRedraw(unitID, actionID, false);
                    continue;
                }

                var unit = IDUtility.GetCombatEntity(unitID);
                if (unit == null)
                {
                    continue;
                }

                var unitPersistent = IDUtility.GetLinkedPersistentEntity(unit);
                if (unitPersistent == null)
                {
                    continue;
                }

                var range = action.reactionDependencyRange.v;
                bool unitFriendly = CombatUIUtility.IsUnitFriendly(unitPersistent);

                Vector3 origin = unit.GetCenterPoint();
                float actionDuration = (time - action.startTime.f);
                float actionProgress = actionDuration / action.duration.f;

                bool hasCheck = action.hasReactionChecks;
                bool hasCheckLOS = hasCheck && action.reactionChecks.lineOfSight;
                float checkAngle = hasCheck ? action.reactionChecks.angleThreshold : 0f;
                // Angle checks of 5 degrees or less count as none, leaving the direction at world
                // forward and the target point at its default.
                bool hasCheckAngle = checkAngle > 5f;
                float checkDPS = hasCheck ? action.reactionChecks.rotationSpeed : 0f;

                Vector3 directionBase = Vector3.forward;
                Vector3 targetPoint = default;
                if (hasCheckAngle)
                {
                    directionBase = DataHelperAction.GetReactionDirection(unitPersistent, time, checkDPS);
                    targetPoint = origin + directionBase * range.y;
                }

                if (hasCheckAngle && action.hasReactionRotationTargets)
                {
                    float t = Mathf.Clamp01(actionProgress);
                    var rotation = action.reactionRotationTargets;
                    // Sweeps the cone from angleFrom to angleTo by progress, relative to the
                    // unit's facing: -30 to 30 at 0.25 gives -15.
                    var rotationAngle = Quaternion.Euler(0f, Mathf.Lerp(rotation.angleFrom, rotation.angleTo, t), 0f);
                    var directionUnit = unit.rotation.q * Vector3.forward;
                    directionBase = rotationAngle * directionUnit;
                    targetPoint = origin + directionBase * range.y;
                }

                float timeTransition = 0.1f;
                float alpha = 1f;

                if (timeTransition > 0f)
                {
                    // Fades in and out over 0.1 seconds: with duration 2, elapsed 0.05 gives alpha
                    // 0.5, the middle gives 1 and 1.95 gives 0.5.
                    var alphaIn = Mathf.Clamp01(1f - actionDuration / timeTransition);
                    var alphaOut = Mathf.Clamp01(1f + (actionDuration - action.duration.f) / timeTransition);
                    alpha = 1f - Mathf.Clamp01(alphaIn + alphaOut);
                }

                WorldUICombat.OnRangeDisplay
                (
                    unit.id.id, unitFriendly ? 2 : 1, origin, targetPoint, new Vector4(range.x - 3f, range.x, range.y, range.y + 3f),
                    false, hasCheckAngle, checkAngle, false, 0f,
                    hasCheckLOS && hasCheckAngle, false, false, null, false, true, 
                    coneFalloffOpacity: alpha
                );

                // Written after UpdateUnits has already run this tick, with a zero countdown.
                unit.ReplaceDirectionTargetSecondary(directionBase, 0f);

                // Without an angle check the light direction is up.
                unit.combatView.view.visualManager.GetLightManager().OnScanLight(true, hasCheckAngle ? directionBase : Vector3.up);
            }
        }
    }
}
