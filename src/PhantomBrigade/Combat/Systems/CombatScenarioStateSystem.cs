/*
 * Evaluates scenario states during combat, ends combat on total defeat or victory, and keeps the
 * state UI in step. The first system runs when a refresh request appears on the combat context. It
 * tests each state in the scenario's evaluation order, writes changed values, drops expired
 * scopes, and counts friendly and hostile units to decide an outcome. Writing the values or scope
 * component through Replace makes the two UI systems react. One copies the scope into its "last"
 * copy and refreshes visibility and locations. The other compares current values with the last
 * snapshot, reports changes, and then snapshots the current values.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using UnityEngine;
using PhantomBrigade.Game.Systems;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Context and group references are static and are reassigned by each construction. IsStateTrue
    /// and Execute share the static list buffers declared at the bottom of the class, so neither
    /// method's result lists survive the next call.
    /// </summary>
    public class CombatScenarioStateSystem : ReactiveSystem<CombatEntity>
    {
        private static PersistentContext persistent;
        private static CombatContext combat;
        private static OverworldContext overworld;
        private static GameContext game;
        private static ActionContext actions;

        private static IGroup<ActionEntity> actionGroup;
        /// <summary>
        /// Combat units that have a persistent link and are not destroyed. State unit checks, the
        /// friendly defeat count and the hostile victory count all iterate this group.
        /// </summary>
        private static IGroup<CombatEntity> unitsCombatGroup;
        private static IGroup<PersistentEntity> unitsInCombatGroup;
        private static IGroup<PersistentEntity> overworldParticipantsGroup;

        public CombatScenarioStateSystem(Contexts contexts) : base(contexts.combat)
        {
            persistent = contexts.persistent;
            combat = contexts.combat;
            game = contexts.game;
            overworld = contexts.overworld;
            actions = contexts.action;

            actionGroup = contexts.action.GetGroup(ActionMatcher
                .AllOf(ActionMatcher.Id, ActionMatcher.ActionOwner, ActionMatcher.DataKeyAction)
                .NoneOf(ActionMatcher.Disposed, ActionMatcher.Destroyed));

            unitsInCombatGroup = persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));

            unitsCombatGroup = combat.GetGroup(CombatMatcher.AllOf(
                CombatMatcher.UnitTag,
                CombatMatcher.ContextLinkPersistent).NoneOf(
                CombatMatcher.Destroyed));

            overworldParticipantsGroup = persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.OverworldTag, PersistentMatcher.CombatParticipant));
        }

        /// <summary>
        /// Fires when the ScenarioStateRefresh component is added to the combat context. Execute
        /// removes that component, so each later request re-adds it and triggers again.
        /// </summary>
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.ScenarioStateRefresh);
        }

        /// <summary>
        /// Every collected entity is accepted. Execute ignores the entity list and reads all of its
        /// data from the combat context itself.
        /// </summary>
        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        /// <summary>
        /// Tests the condition blocks in a fixed order and returns false at the first one that
        /// fails. Null blocks are skipped, so a state with no conditions is true. As side effects
        /// it fills unitsCombatLinked and notifies the world UI for visible volumes.
        /// </summary>
        private bool IsStateTrue(string stateKey, DataBlockScenarioState stateDefinition, ScenarioStateScopeMetadata scopeMetadata, SortedDictionary<string, bool> stateValues)
        {
            // Check turn number

            if (stateDefinition.turn != null)
            {
                int currentTurn = combat.currentTurn.i;
                // The relative turn counts from the turn the state entered scope. For example,
                // current turn 7 with entry turn 4 gives 3.
                int entryTurn = currentTurn - scopeMetadata.entryTurn;
                int valueToEvaluate = stateDefinition.turn.relative ? entryTurn : currentTurn;
                if (!stateDefinition.turn.IsPassed(true, valueToEvaluate))
                    return false;
            }

            // Check turn number modulus

            if (stateDefinition.turnModulus != null)
            {
                int currentTurn = combat.currentTurn.i;
                int entryTurn = currentTurn - scopeMetadata.entryTurn;
                int valueToEvaluate = stateDefinition.turnModulus.relative ? entryTurn : currentTurn;
                // A value of 0 gives remainder 0 without dividing. Example: relative mode, entry
                // turn 4, current turn 9, factor 2 gives 5 % 2 = 1.
                int remainder = valueToEvaluate == 0 ? 0 : valueToEvaluate % stateDefinition.turnModulus.factor;
                if (!stateDefinition.turnModulus.IsPassed(true, remainder))
                    return false;
            }

            // Check conditions on other states

            if (stateDefinition.stateValues != null)
            {
                if (!ScenarioUtility.AreStateRequirementsPassed(stateDefinition.stateValues, stateValues))
                    return false;
            }

            // If more complex checking is necessary at this point, cache some data useful for it
            // This will make sure it's easier to access for any condition below without excessive checks

            DataBlockAreaLocation location = null;
            List<CombatEntity> unitsCombat = null;

            // Units and the location are only gathered when a unit check exists. A location block
            // on a state without unit checks is never resolved, and location stays null.
            if (stateDefinition.unitChecks != null || stateDefinition.unitCheckLinked != null)
            {
                // GetEntities with a buffer refills the shared static list. Execute later reuses
                // the same list for its unit counts.
                unitsCombat = unitsCombatGroup.GetEntities(CombatScenarioStateSystem.unitsCombat);

                if (stateDefinition.location != null)
                {
                    var stateLocations = combat.hasScenarioStateLocations ? combat.scenarioStateLocations.s : null;
                    // The location key root is looked up per state key. It is null when the
                    // component or the entry is missing, and that null is still passed to the area
                    // lookup.
                    string locationKeyRoot = stateLocations != null && stateLocations.TryGetValue(stateKey, out var tempLocationKey) ? tempLocationKey : null;

                    location = ScenarioUtility.GetLocationFromCurrentArea(locationKeyRoot);
                }
            }

            // Check units

            if (stateDefinition.unitChecks != null)
            {
                // The total includes null entries and checks skipped for an unresolved location.
                // Those never add to checkCountPassed, so any such entry makes the state false.
                int checkCountTotal = stateDefinition.unitChecks.Count;
                int checkCountPassed = 0;

                for (int ii = 0, count = stateDefinition.unitChecks.Count; ii < count; ii++)
                {
                    var unitCheck = stateDefinition.unitChecks[ii];
                    if (unitCheck == null)
                        continue;

                    if (unitCheck.locationOccupied != null && location == null)
                    {
                        Debug.LogWarning($"State {stateKey} can't be evaluated: failed to resolve location data for unit check {ii}");
                        continue;
                    }

                    int matchingCount = 0;

                    // Retreated units, stopped units and inactive limbs are all included, so a
                    // check can match units that no longer take part in the fight.
                    foreach (var unit in unitsCombat)
                    {
                        var unitPersistent = unit.GetLinkedPersistentEntity();
                        if (unitPersistent == null)
                            continue;

                        var checkResult = ScenarioUtility.IsUnitMatchingCheck(unitPersistent, unit, unitCheck, includeRetreatedUnits: true, includeStoppedUnits: true, includeInactiveLimbs: true, location, stateKey);
                        if (!checkResult)
                            continue;

                        matchingCount += 1;
                    }

                    // Without a count requirement, a check passes when at least one unit matches.
                    // With one, the match count is tested against it; for example, 2 matches
                    // against a requirement of at least 3 fails.
                    if (unitCheck.count != null ? unitCheck.count.IsPassed(true, matchingCount) : matchingCount > 0)
                    {
                        checkCountPassed += 1;
                    }
                }

                if (checkCountPassed != checkCountTotal)
                    return false;
            }
            
            if (stateDefinition.unitCheckLinked != null)
            {
                // The linked list is static and outlives this call: it is handed to
                // TryTriggeringState in Execute, so it must reflect only the state being
                // evaluated. Execute also clears it before each state is evaluated.
                unitsCombatLinked.Clear();
                var unitCheckLinked = stateDefinition.unitCheckLinked;
                // Unlike the per-check skip above, a linked check that needs an unresolved
                // location makes the whole state false at once.
                if (unitCheckLinked.locationOccupied != null && location == null)
                {
                    Debug.LogWarning($"State {stateKey} can't be evaluated: failed to resolve location data for linked unit check");
                    return false;
                }
                foreach (var unit in unitsCombat)
                {
                    var unitPersistent = unit.GetLinkedPersistentEntity();
                    if (unitPersistent == null)
                        continue;

                    var checkResult = ScenarioUtility.IsUnitMatchingCheck(unitPersistent, unit, unitCheckLinked, includeRetreatedUnits: true, includeStoppedUnits: true, includeInactiveLimbs: true, location, stateKey);
                    if (!checkResult)
                        continue;

                    unitsCombatLinked.Add(unit);
                }
                // The linked check needs at least one matching unit. The units collected here are
                // the ones Execute hands to the state's trigger.
                if (unitsCombatLinked.Count <= 0)
                    return false;
            }

            // Check base memory values

            if (stateDefinition.memoryBase != null)
            {
                // Memory requirements are tested against the player base's persistent entity.
                PersistentEntity playerBase = IDUtility.playerBasePersistent;
                if (!stateDefinition.memoryBase.IsPassed(playerBase))
                    return false;
            }

            // Check volumes

            if (stateDefinition.volume != null)
            {
                var volumeSettings = stateDefinition.volume;
                // The UI is notified before the thresholds are tested, so a visible volume
                // refreshes whether or not the state passes.
                ScenarioUtility.GetVolumeState(stateKey, out float volumeState, out int volumeDestructionCount, out _);
                if (stateDefinition.volume.visibleInWorld)
                {
                    WorldUICombat.OnStateVolumeChange(stateKey);
                }
                // Integrity and destruction count must both pass. A missing threshold counts as
                // passed.
                bool passed = true;
                if (volumeSettings.integrity != null)
                {
                    passed = volumeSettings.integrity.IsPassed(true, volumeState);
                }
                bool passedDestructions = true;
                if (volumeSettings.destructions != null)
                {
                    passedDestructions = volumeSettings.destructions.IsPassed(true, volumeDestructionCount);
                }
                if (!(passed && passedDestructions))
                    return false;
            }

            // Check functions

            if (stateDefinition.functions != null)
            {
                // Every non-null function must be valid. The first invalid one makes the state
                // false.
                foreach (var compiledFunction in stateDefinition.functions)
                {
                    if (compiledFunction == null)
                        continue;

                    if (!compiledFunction.IsValid(stateKey, stateDefinition))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the refresh request, checks for an early defeat, evaluates and triggers states,
        /// applies value and scope changes, and finally checks for victory. The victory check runs
        /// last so it sees the state changes made here.
        /// </summary>
        protected override void Execute(List<CombatEntity> entities)
        {
            // The context bitmask is read before the component is removed. The request is cleared
            // even when the game is not in combat or no scenario is found.
            int refreshContext = combat.scenarioStateRefresh.contexts;
            combat.RemoveScenarioStateRefresh();

            if (!IDUtility.IsGameState("combat"))
                return;

            var scenario = ScenarioUtility.GetCurrentScenarioAndStep(out var currentStep);
            if (scenario == null || currentStep == null)
            {
                Debug.LogWarning("Failed to refresh scenario state: no scenario or no current step found");
                return;
            }

            float simulationTime = combat.hasSimulationTime ? combat.simulationTime.f : 0f;
            bool logging = DataShortcuts.sim.logScenarioUpdates;
            if (logging)
                Debug.Log($"State refresh in context: {(ScenarioStateRefreshContext)refreshContext} | Time: {simulationTime:0.##}");

            // Check core triggers

            bool canTriggerVictory = currentStep.core != null && currentStep.core.allowOutcomeVictory;
            bool canTriggerDefeat = currentStep.core != null && currentStep.core.allowOutcomeDefeat;

            // Only refreshes whose context includes Destruction count units. This flag drives both
            // the defeat check here and the victory check at the end.
            bool checkVictory = (refreshContext & (int)ScenarioStateRefreshContext.Destruction) != 0;
            if (checkVictory)
            {
                int activePlayerUnitCount = 0;
                int retreatedUnitCount = 0;
                var unitsCombat = unitsCombatGroup.GetEntities(CombatScenarioStateSystem.unitsCombat);
                for (int ii = 0; ii < unitsCombat.Count; ++ii)
                {
                    var unitCombat = unitsCombat[ii];
                    var unitPersistent = unitCombat.GetLinkedPersistentEntity();
                    // Units disposable outside combat are ignored. They neither keep the player
                    // alive nor count as retreated.
                    if (unitPersistent.isDisposableOutsideCombat)
                        continue;

                    bool isFriendly = CombatUIUtility.IsUnitFriendly(unitCombat);
                    if (!isFriendly)
                        continue;

                    // Retreat is counted before the activity test, so a retreated unit counts even
                    // if it is inactive.
                    if (unitCombat.isRetreated)
                        retreatedUnitCount += 1;

                    bool isActive = ScenarioUtility.IsUnitActive(unitPersistent, unitCombat);
                    if (!isActive)
                        continue;

                    activePlayerUnitCount += 1;
                }

                if (logging)
                    Debug.Log($"Active player units: {activePlayerUnitCount} | Retreated player units: {retreatedUnitCount}");

                // With no active friendly units, combat ends. If some retreated, the outcome is
                // Victory only when a retreat target exists and is hidden, and Defeat otherwise.
                // This retreat path ends combat even when the step disallows defeat.
                if (activePlayerUnitCount <= 0)
                {
                    if (retreatedUnitCount > 0)
                    {
                        bool hasRetreatTarget = ScenarioUtility.IsRetreatAvailable(out _, out bool retreatTargetHidden);
                        var outcome = hasRetreatTarget && retreatTargetHidden ? CombatOutcome.Victory : CombatOutcome.Defeat;

                        Debug.Log($"Triggering combat outcome {outcome} early: all friendly units retreated!");
                        ScenarioUtility.EndCombatWithOutcome(outcome, true, false);
                    }
                    else if (canTriggerDefeat)
                    {
                        Debug.Log("Triggering total combat defeat: all friendly units inactive!");
                        ScenarioUtility.EndCombatWithOutcome(CombatOutcome.Defeat, false, false);
                    }
                }
            };

            // Check states

            var states = scenario.statesProc;
            if (states != null)
            {
                var stateValues = combat.scenarioStateValues.s;
                var stateScope = combat.scenarioStateScope.s;
                var statesEvaluationOrder = scenario.stateKeysSortedEvaluation;

                // Collects the keys whose scope ends during this pass, so they can be removed
                // after the loop.
                scopeRemovals.Clear();

                bool outcomeReached = persistent.hasCombatResolved;
                bool anyValuesChanged = false;
                bool anyScopesChanged = false;
                foreach (string key in statesEvaluationOrder)
                {
                    // Scope metadata must be present since it's created at the time when states are activated which is before evaluation is enabled

                    if (!stateScope.TryGetValue(key, out var scopeMetadata))
                        continue;

                    var state = states.ContainsKey(key) ? states[key] : null;
                    if (state == null)
                        continue;

                    // A state is evaluated when it is flagged for evaluation and its context is
                    // Any or shares a bit with the refresh. For example, a Destruction-only
                    // refresh reaches only states whose context includes Destruction.
                    bool evaluatedInContext = state.evaluated && ((state.evaluationContext == ScenarioStateRefreshContext.Any) || ((state.evaluationContext & (ScenarioStateRefreshContext)refreshContext) != 0));
                    if (!evaluatedInContext)
                        continue;

                    // Resolution is re-read for each state, so a resolution set during this loop
                    // affects the states after it. A state without an outcome rule is skipped once
                    // combat is resolved; one with a rule runs only when resolution matches its
                    // present flag.
                    outcomeReached = persistent.hasCombatResolved;
                    if (state.evaluationOnOutcome != null)
                    {
                        if (outcomeReached != state.evaluationOnOutcome.present)
                            continue;
                    }
                    else if (outcomeReached)
                        continue;

                    // Check if previous state value corresponds to new state value

                    bool valueCurrent = stateValues[key];
                    // Cleared here as well as in IsStateTrue. A state without a linked check then
                    // passes an empty list to its trigger, not the units left over from an earlier
                    // state.
                    unitsCombatLinked.Clear();
                    var statePass = IsStateTrue(key, state, scopeMetadata, stateValues);
                    bool valueChanged = statePass != valueCurrent;

                    if (logging)
                    {
                        if (valueChanged) Debug.Log($"Evaluated state {key} | Value changed: {valueCurrent} -> {statePass}");
                        else Debug.Log($"Evaluated state {key} | Value remains at: {statePass}");
                    }

                    // If value has changed, update it

                    if (valueCurrent != statePass)
                    {
                        stateValues[key] = statePass;
                        anyValuesChanged = true;
                    }

                    // Check special state effects such as trigger and data update on state activation/deactivation

                    ScenarioUtility.TryTriggeringState(key, out var triggered, out var triggeredLastTime, unitsCombatLinked);
                    if (triggered)
                        anyValuesChanged = true;

                    if (triggeredLastTime)
                        scopeRemovals.Add(key);
                }

                // Remove scope entries if necessary

                if (scopeRemovals.Count > 0)
                {
                    foreach (var key in scopeRemovals)
                    {
                        // Keys already gone from the scope are skipped. anyScopesChanged is set
                        // only when an entry is actually removed.
                        if (!stateScope.ContainsKey(key))
                            continue;

                        anyScopesChanged = true;
                        stateScope.Remove(key);
                    }
                }

                if (anyScopesChanged)
                    combat.ReplaceScenarioStateScope(stateScope);

                if (anyValuesChanged)
                {
                    // Replacing the component with the same dictionary makes the value UI system
                    // react.
                    combat.ReplaceScenarioStateValues(stateValues);

                    // Check if any state changed to/from true: if so, start transition evaluation (but only if transitions are automatic)

                    if (currentStep.transitions != null && (currentStep.transitions.transitionMode == ScenarioTransitionEvaluation.OnStateChange))
                    {
                        Debug.Log($"Step {currentStep.key} requires transition evaluation on any state change, triggering it...");
                        combat.isScenarioTransitionRefresh = true;
                    }
                }

                // Selected unit actions are refreshed on every pass that has states; the status
                // panel only when values or scopes changed.
                CIViewCombatAction.ins.RefreshSelectedUnitActions();
                if (anyValuesChanged || anyScopesChanged)
                    CIViewCombatScenarioStatus.ins.Refresh(false);
            }

            // Run game end check at the end of the execution, after state changes were applied

            if (checkVictory && canTriggerVictory)
            {
                int enemyUnitCount = 0;
                var unitsCombat = unitsCombatGroup.GetEntities(CombatScenarioStateSystem.unitsCombat);
                for (int ii = 0; ii < unitsCombat.Count; ++ii)
                {
                    var unitCombat = unitsCombat[ii];
                    var unitPersistent = unitCombat.GetLinkedPersistentEntity();
                    if (CombatUIUtility.IsUnitFriendly(unitCombat))
                        continue;

                    if (unitPersistent.dataLinkUnitBlueprint.data.classTag == UnitClassKeys.turret)
                        continue;

                    if (!ScenarioUtility.IsUnitActive(unitPersistent, unitCombat))
                        continue;

                    enemyUnitCount += 1;
                };

                if (enemyUnitCount <= 0)
                {
                    Debug.Log("Triggering total combat victory: all hostile units inactive!");
                    ScenarioUtility.EndCombatWithOutcome(CombatOutcome.Victory, false, false);
                }
            };
        }

        /// <summary>
        /// Static buffers reused across calls. unitsCombat is refilled by each GetEntities call,
        /// and unitsCombatLinked holds the linked units of the state evaluated most recently.
        /// </summary>
        private static List<string> scopeRemovals = new List<string>();
        private static List<CombatEntity> unitsCombat = new List<CombatEntity>();
        private static List<CombatEntity> unitsCombatLinked = new List<CombatEntity>();
        private static List<DataBlockScenarioState> statesSorted = new List<DataBlockScenarioState>();
    }

    /// <summary>
    /// Runs when the scope component is replaced. It snapshots the scope into the "last" component
    /// and refreshes the world state markers and scene state locations.
    /// </summary>
    public class CombatScenarioStateScopeUISystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;

        public CombatScenarioStateScopeUISystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.ScenarioStateScope);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            var scenario = ScenarioUtility.GetCurrentScenario(true);
            if (scenario == null || scenario.statesProc == null)
                return;

            Dictionary<string, ScenarioStateScopeMetadata> stateScope = combat.scenarioStateScope.s;
            Dictionary<string, ScenarioStateScopeMetadata> stateScopeLast = combat.scenarioStateScopeLast.s;
            // The last dictionary is cleared and refilled rather than assigned by reference, so it
            // is a shallow copy of the entries. Later edits to the current scope then do not show
            // in it.
            stateScopeLast.Clear();
            foreach (var entry in stateScope)
            {
                stateScopeLast.Add(entry.Key, entry.Value);
            }
            combat.ReplaceScenarioStateScopeLast(stateScopeLast);

            WorldUICombat.RefreshStateVisibility();

            CombatSceneHelper sceneHelper = CombatSceneHelper.ins;
            // Scene state locations are refreshed only when a scene helper instance exists.
            if (sceneHelper != null)
            {
                sceneHelper.fieldHelper.RefreshStateLocations();
            }
        }
    }

    /// <summary>
    /// Runs when the state values component is replaced. It pushes every value to the world UI,
    /// reports each value that differs from the last snapshot, and then copies the current values
    /// into that snapshot.
    /// </summary>
    public class CombatScenarioStateValueUISystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;

        public CombatScenarioStateValueUISystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.ScenarioStateValues);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Nothing is reported until the scenario has been activated.
            if (!combat.isScenarioActivated)
                return;

            var scenario = ScenarioUtility.GetCurrentScenarioAndStep(out var currentStep);
            if (scenario == null || scenario.statesProc == null || currentStep == null)
                return;

            var stateValuesCurrent = combat.scenarioStateValues.s;
            var stateValuesLast = combat.scenarioStateValuesLast.s;
            var stateTriggerCounts = combat.scenarioStateTriggerCounts.s;
            bool changed = false;
            foreach (var entry in stateValuesCurrent)
            {
                var key = entry.Key;
                var valueCurrent = entry.Value;
                // A key missing from the last snapshot counts as false, so a new state that starts
                // true is treated as changed.
                var valueLast = stateValuesLast.ContainsKey(key) ? stateValuesLast[key] : false;
                var valueChanged = valueCurrent != valueLast;

                var state = ScenarioUtility.GetStateDefinition(key, scenario);
                if (state != null)
                {
                    // A state without reactions uses a limit of 1, and a limit of 0 or less shows
                    // as full. For example, limit 4 with 1 trigger gives 0.25.
                    int triggerLimit = state.reactions != null ? state.reactions.triggerLimit : 1;
                    int triggerCount = stateTriggerCounts.ContainsKey(key) ? stateTriggerCounts[key] : 0;
                    float triggerFraction = triggerLimit > 0 ? (float)triggerCount / triggerLimit : 1f;

                    // Every defined state is pushed to the world UI on each run, whether or not it
                    // changed.
                    WorldUICombat.OnStateValue(key, valueCurrent, triggerFraction);
                }

                if (!valueChanged)
                    continue;

                // Only states whose value differs from the last snapshot are reported.
                ScenarioUtility.OnStateValueChange(key, valueCurrent, false);
                changed = true;
            }

            // Execution availability is rechecked on every run, even when no value changed.
            ScenarioUtility.RecheckExecutionAvailability(false);

            if (changed)
            {
                WorldUICombat.RefreshStateVisibility();
            }

            // Replace state values in the last state component without triggering reactive systems again

            stateValuesLast.Clear();
            foreach (var entry in stateValuesCurrent)
            {
                stateValuesLast.Add(entry.Key, entry.Value);
            }

            combat.ReplaceScenarioStateValuesLast(stateValuesLast);
        }
    }
}
