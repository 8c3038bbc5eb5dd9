/*
 * Turns pending reactions into real actions while the combat simulation advances. On each tick
 * where the simulation clock is set, each live reaction entity is tested against the visible
 * units. A triggered reaction is checked for availability and placed slightly after the current
 * time. It clears any overlapping action on its owner's timeline, then spawns the dependent action
 * with its target and extra timed functions. The owner and the detected unit both get history
 * flags, and a reaction that fires is marked completed and disposed, so it is consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Action.Components;
using PhantomBrigade.AI;
using PhantomBrigade.Data;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Combat.Systems
{
    public class ActionReactionSystem : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly ActionContext actionContext;

        readonly IGroup<ActionEntity> groupActions;
        readonly IGroup<ActionEntity> groupReactions;
        readonly IGroup<CombatEntity> groupUnits;

        Color colorCandidate = new Color(1f, 0.4f, 0.4f, 0.75f);
        Color colorRangeMin = new Color(0.4f, 0.7f, 0.9f, 0.75f);
        Color colorRangeMax = new Color(0.4f, 0.7f, 0.9f, 1f);
        Dictionary<int, Vector3> dampVelocities = new Dictionary<int, Vector3>();

        readonly List<CombatEntity> unitBuffer = new List<CombatEntity>();
        List<ActionEntity> actionBuffer = new List<ActionEntity>();

        public ActionReactionSystem(Contexts context) : base(context.combat)
        {
            this.actionContext = context.action;
            this.combat = context.combat;

            groupActions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime)
                .NoneOf(ActionMatcher.Destroyed));
            // Membership requires every reaction dependency component, so the loop below reads
            // key, data, timing and range without presence checks.
            groupReactions = actionContext.GetGroup(ActionMatcher.AllOf(ActionMatcher.ActionOwner, ActionMatcher.Duration, ActionMatcher.StartTime,
                    ActionMatcher.Reaction, ActionMatcher.ReactionDependencyKey, ActionMatcher.ReactionDependencyData, ActionMatcher.ReactionDependencyTiming, ActionMatcher.ReactionDependencyRange)
                .NoneOf(ActionMatcher.Destroyed));
            // Only units that are not destroyed, hidden or still landing are offered to the
            // trigger test as candidates.
            groupUnits = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.Position)
                .NoneOf(CombatMatcher.Destroyed, CombatMatcher.Hidden, CombatMatcher.LandingData));
        }

        /// <summary>
        /// The collected entity must still hold the clock when the batch runs; Execute itself reads
        /// the time from the context rather than from the batch.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Reactions are only evaluated while the simulation is running and a game is loaded;
            // ticks with no forward time step are skipped below.
            if (!combat.Simulating || !IDUtility.IsGameLoaded())
                return;

            float simulationTime = combat.simulationTime.f;
            float simulationTimeDelta = combat.simulationDeltaTime.f;

            if (simulationTimeDelta <= 0f)
                return;

            int turn = combat.currentTurn.i - (combat.Simulating ? 1 : 0);
            int turnLength = combat.turnLength.i;

            // GetEntities copies the group into the reused buffer, so flags set on reactions
            // during the loop do not disturb the iteration.
            var actionEntities = groupReactions.GetEntities(actionBuffer);
            if (actionEntities.Count == 0)
                return;

            var unitEntities = groupUnits.GetEntities(unitBuffer);

            foreach (var r in actionEntities)
            {
                // unitRangeCheck is the unit that satisfied the range condition, or null when none
                // did; it later becomes the target and receives the detection flag.
                bool reactionActivationDesired = DataHelperAction.IsReactionTriggered(r, simulationTime, false, unitEntities, out CombatEntity unitRangeCheck);
                if (!reactionActivationDesired)
                    continue;

                int combatID = r.actionOwner.combatID;
                CombatEntity combatEntity = IDUtility.GetCombatEntity(combatID);
                PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);

                string actionKey = r.reactionDependencyKey.s;
                DataContainerAction actionData = r.reactionDependencyData.data;
                float actionDuration = r.reactionDependencyTiming.duration;
                float actionDelay = r.reactionDependencyTiming.delay;

                // A reaction whose action is no longer available to its owner is consumed without
                // effect, so it is not evaluated again on later ticks.
                if (!DataHelperAction.IsAvailable(actionKey, persistentEntity, false))
                {
                    Debug.Log($"Cancelling reaction {IDUtility.ToLog(r)} due to unavailability of action {actionKey} on unit {IDUtility.ToLog(persistentEntity)}");
                    r.CompletedAction = true;
                    r.isDisposed = true;
                    continue;
                }

                // The new action starts at least 0.05 after now: at time 3.2 with delay 0 it
                // starts at 3.25, and with delay 0.5 at 3.7.
                float actionStartTime = simulationTime + Mathf.Max(0.05f, actionDelay);
                // Checks the owner's timeline for an action overlapping the new interval, passing
                // the reaction's own ID along; conflictID identifies the overlapping action.
                bool replacedAction = CombatUIUtility.IsIntervalOverlapped(combatID, actionData, actionStartTime, actionDuration, out int conflictID, r.id.id, true);

                // The triggered reaction wins any overlap: the conflicting action is completed and
                // disposed to free its slot.
                if (replacedAction)
                {
                    ActionEntity conflictAction = IDUtility.GetActionEntity(conflictID);
                    if (conflictAction != null)
                    {
                        conflictAction.CompletedAction = true;
                        conflictAction.isDisposed = true;
                        Debug.Log($"Discarding action {IDUtility.ToLog(conflictAction)} due to conflict with triggered reaction at start time {(actionStartTime)} with duration {actionDuration}");
                    }
                }

                var action = DataHelperAction.InstantiateAction(combatEntity, actionKey, actionStartTime, out var actionInstantiated, false);
                // If instantiation fails, the reaction is left as is and is tested again next
                // tick, while any conflicting action removed above stays removed.
                if (!actionInstantiated || action == null)
                    continue;

                // Only targeting-type actions take the detected unit as their target; other
                // painting types are not retargeted here.
                if (actionData.dataCore.paintingType == PaintingType.Targeting)
                {
                    if (unitRangeCheck != null)
                    {
                        action.ReplaceTargetedEntity(unitRangeCheck.id.id);
                    }
                }

                if (r.hasReactionDependencyFunctions)
                {
                    // The dependency functions are appended to any timed functions the action
                    // already has, rather than replacing them.
                    var functionList = action.hasFunctionsTimed ? action.functionsTimed.list : new List<FunctionTimed>(r.reactionDependencyFunctions.list.Count);
                    foreach (var function in r.reactionDependencyFunctions.list)
                    {
                        functionList.Add(function);
                    }
                    // Replacing with the same list still raises the component-replaced event, so
                    // listeners see the appended functions.
                    action.ReplaceFunctionsTimed(functionList);
                }

                // The detected unit is marked as detected, its history is refreshed, and a
                // reaction-triggered message is logged against it.
                if (unitRangeCheck != null)
                {
                    unitRangeCheck.executionHistory.flags.hadDetection = true;
                    CombatUtilities.RefreshExecutionHistory(unitRangeCheck, false);
                    CIViewCombatEventLog.AddMessageEventUnit(unitRangeCheck, Txt.Get("ui_combat", "overlay_flag_reaction_triggered", false));
                }

                // The owner's execution history records that a reaction fired.
                combatEntity.executionHistory.flags.hadReaction = true;
                CombatUtilities.RefreshExecutionHistory(combatEntity, false);

                // Consuming the reaction here keeps it from firing again on later ticks.
                r.CompletedAction = true;
                r.isDisposed = true;

                Debug.Log($"Created action {IDUtility.ToLog(action)} from reaction {IDUtility.ToLog(r)} at start time {actionStartTime} with duration {(actionDuration)} | Owner: " +
                    $"{IDUtility.ToLog(persistentEntity)} | Target: {IDUtility.ToLog(unitRangeCheck)}");
            }
        }
    }
}
