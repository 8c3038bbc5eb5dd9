/*
 * Re-evaluates composite root units whenever the Simulating flag is removed from any combat
 * entity. For each active, non-destroyed root with a processed blueprint layout, Evaluate first
 * runs the conditional links. It then uses the director data: with booting data and turn 0 or
 * earlier it runs EvaluateBooting, and otherwise it applies facing, navigation and step nodes in
 * that order. Per-unit progress such as the chosen navigation option, waypoint index and node
 * state lives in the unit's UnitCompositeRoot, so it carries from one evaluation to the next. A
 * separate static path handles spatial events such as leg contact and liftoff: it picks the first
 * passing option from the blueprint's spatial events and runs its functions at the event position.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUnitDirectorTurnSystem : ReactiveSystem<CombatEntity>
    {
        #region Variables
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;

        /// <summary>
        /// Filled by GetEntities in Evaluate and reused across calls.
        /// </summary>
        private static List<CombatEntity> unitsBuffer = new List<CombatEntity>();

        /// <summary>
        /// Cleared and refilled with a single navigation action each time EvaluateNavigation issues
        /// movement, then handed to CreateUnitActionsIE.
        /// </summary>
        private static List<DataBlockScenarioUnitChangeAction> actionBuffer =
            new List<DataBlockScenarioUnitChangeAction>();

        /// <summary>
        /// The constructor builds this group without requiring UnitCompositeLink; Evaluate builds
        /// its own, which does require the link, only when no instance has set the field.
        /// </summary>
        private static IGroup<CombatEntity> unitsDirected;
        #endregion

        #region Setup
        public CombatUnitDirectorTurnSystem(Contexts contexts)
            : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;

            unitsDirected = combat.GetGroup(
                CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.UnitCompositeRoot)
                .NoneOf(CombatMatcher.Destroyed));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Fires when Simulating is removed from any entity, that is, when a simulation run
            // ends.
            return context.CreateCollector(CombatMatcher.Simulating.Removed());
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Every collected entity is accepted, and Execute ignores the list, so a batch of any
            // size causes exactly one Evaluate pass.
            return true;
        }
        #endregion

        #region Execution
        protected override void Execute(List<CombatEntity> entities)
        {
            Evaluate(false);
        }

        /// <summary>
        /// Public and static so it can run outside the reactive trigger. forceNavSample becomes the
        /// instant flag of EvaluateNavigation, which moves units straight onto their next waypoint
        /// instead of queuing a move action; the booting path always passes false. Nothing happens
        /// outside the "combat" game state.
        /// </summary>
        public static void Evaluate(bool forceNavSample = false)
        {
            if (!IDUtility.IsGameState("combat"))
                return;

            CombatContext c = Contexts.sharedInstance.combat;

            // Turn and simulation time are read once and shared by every unit and every log line
            // in this pass.
            int turn = c.currentTurn.i;
            float time = c.simulationTime.f;

            if (unitsDirected == null)
            {
                unitsDirected = c.GetGroup(
                    CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.UnitCompositeRoot, CombatMatcher.UnitCompositeLink)
                    .NoneOf(CombatMatcher.Destroyed));
            }

            foreach (CombatEntity entityCombatSelf in unitsDirected.GetEntities(unitsBuffer))
            {
                PersistentEntity unitPersistentSelf = entityCombatSelf.GetLinkedPersistentEntity();
                if (unitPersistentSelf != null && ScenarioUtility.IsUnitActive(unitPersistentSelf, entityCombatSelf, true, true, true))
                {
                    UnitCompositeRoot state = entityCombatSelf.unitCompositeRoot;
                    DataContainerUnitComposite bp = DataMultiLinker<DataContainerUnitComposite>.GetEntry(entityCombatSelf.unitCompositeLink.blueprintKey, true);

                    // The blueprint must have a processed layout with units; otherwise the unit
                    // gets neither conditional links nor director behaviour.
                    if (bp != null && bp.layoutProcessed != null && bp.layoutProcessed.units != null)
                    {
                        // This part that refreshes conditional links will run every turn, so those should be used for more
                        // urgent reactions.
                        CombatUnitDirectorConditionalLinkSystem.EvaluateConditionalLinks(unitPersistentSelf, entityCombatSelf, state, bp);

                        if (bp.directorProcessed != null)
                        {
                            // With booting data, boot instructions run up to turn 0 and regular instructions run when turn is > 0
                            if (bp.directorProcessed.booting != null ? (turn > 0) : true)
                            {
                                EvaluateFacing(unitPersistentSelf, entityCombatSelf, state, bp, turn, time);
                                EvaluateNavigation(unitPersistentSelf, entityCombatSelf, state, bp, turn, time, forceNavSample);
                                EvaluateSteps(unitPersistentSelf, entityCombatSelf, state, bp, turn, time);
                            }
                            else
                            {
                                EvaluateBooting(unitPersistentSelf, entityCombatSelf, state, bp, turn, time);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the first enabled option that passes its conditions and yields at least two
        /// points, taking the points from the named area waypoint group when one is found and from
        /// the option's own list otherwise. A change of option restarts at waypoint 0. The waypoint
        /// then advances past any next point that is already within distanceThreshold. The unit is
        /// then either teleported to the next point or given a move action toward it. The option
        /// and waypoint indices are written back to state at the end.
        /// </summary>
        private static void EvaluateNavigation(PersistentEntity unitPersistentSelf, CombatEntity unitCombatSelf, UnitCompositeRoot state, DataContainerUnitComposite bp, int turn, float time, bool instant)
        {
            bool log = DataShortcuts.sim.logCompositeBehavior;
            DataBlockUnitCompositeDirector director = bp.directorProcessed;

            if (director.navigation == null || director.navigation.options == null || director.navigation.options.Count == 0)
                return;

            if (!director.navigation.enabled)
                return;

            int waypointIndex = state.directorNavigationPointIndex;
            int optionIndexPrevious = state.directorNavigationOptionIndex;
            int optionIndex = -1;
            List<DataBlockAreaPoint> points = null;

            DataContainerCombatArea area = ScenarioUtility.GetCurrentArea();
            List<DataBlockUnitDirectorNavigationOption> options = director.navigation.options;
            for (int i = 0; i < options.Count; i++)
            {
                DataBlockUnitDirectorNavigationOption option = options[i];
                
                if (option == null || !option.enabled || !option.IsPassed(unitPersistentSelf, unitCombatSelf, out var links))
                    continue;

                List<DataBlockAreaPoint> pointsLocal = option.points;

                // An area group overrides the option's own points only when the lookup returns a
                // group; otherwise option.points is kept.
                if (!string.IsNullOrEmpty(option.pointGroupFromArea))
                {
                    var group = area.GetWaypointGroup(option.pointGroupFromArea);
                    if (group != null)
                        pointsLocal = group.points;
                }

                // Options with fewer than two points are passed over and the next option is tried.
                if (pointsLocal != null && pointsLocal.Count >= 2)
                {
                    optionIndex = i;
                    points = pointsLocal;
                    break;
                }
            }
            

            // Example: previous option 1, new option 0 resets the waypoint to 0; finding no option
            // (-1) after having one also resets it.
            if (optionIndex != optionIndexPrevious)
            {
                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Changing nav. from option {optionIndexPrevious} to {optionIndex} (first successfully evaluated)");

                waypointIndex = 0;
            }
            else
            {
                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Continuing use of nav. option {optionIndex}");
            }

            if (optionIndex != -1)
            {
                var option = director.navigation.options[optionIndex];

            var pointList = points;
            int pointCount = pointList.Count;

            // An out-of-range stored index is reset to 0 and stored before returning, so the
            // unit resumes navigation from the start of the path next turn.
            if (waypointIndex < 0 || waypointIndex >= pointCount)
            {
                waypointIndex = 0;
                state.directorNavigationOptionIndex = optionIndex;
                state.directorNavigationPointIndex = waypointIndex;
                return;
            }

            Vector3 unitPosition = unitCombatSelf.position.v;
            _ = pointList[waypointIndex]; var waypointCurrent = pointList[waypointIndex];
            // Indices wrap around the path: with 4 points and waypoint 3, next is 0 and target is
            // 1.
            int waypointNextIndex = ((waypointIndex + 1) % pointCount);
            int waypointTargetIndex = ((waypointIndex + 2) % pointCount);
            var waypointNext = pointList[waypointNextIndex]; _ = pointList[waypointTargetIndex]; var waypointTarget = pointList[waypointTargetIndex];
            float waypointDistance = Vector3.Distance(waypointNext.point, unitPosition);
            bool waypointSkipped = false;
            int waypointSkippedCount = 0;
            
            // Example: with a threshold of 5 and the next point 3 units away, the waypoint
            // advances and the distance is measured to the new next point. The counter stops the
            // loop after 11 advances, for paths whose points all lie within the threshold.
            while (waypointDistance < director.navigation.distanceThreshold)
            {
                waypointIndex += 1;
                if (waypointIndex >= pointCount)
                    waypointIndex = 0;

                _ = pointList[waypointIndex]; waypointCurrent = pointList[waypointIndex];
                waypointNextIndex = ((waypointIndex + 1) % pointCount);
                waypointTargetIndex = ((waypointIndex + 2) % pointCount);
                waypointNext = pointList[waypointNextIndex]; _ = pointList[waypointTargetIndex]; waypointTarget = pointList[waypointTargetIndex];
                waypointDistance = Vector3.Distance(waypointNext.point, unitPosition);

                waypointSkipped = true;
                waypointSkippedCount += 1;
                if (waypointSkippedCount > 10)
                {
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Stuck in navigation progression loop");
                    break;
                }
            }

                // Instant mode places the unit directly on the next waypoint and, when its view
                // uses UnitVisualManagerSimple, resets the composite legs to match.
                if (instant)
                {
                    if (log)
                        Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Position: {unitPosition} | Points: {pointCount} | {(waypointSkipped ? "Continuing from new waypoint" : "Continuing from old waypoint")} {waypointIndex} | Points ahead: {waypointNextIndex}, {waypointTargetIndex} | Distance ahead: {waypointDistance} | Target: {waypointNext.point} | Instant application");

                Vector3 pointTarget = waypointNext.point;
                TriggerEventDelegates.ForceUnitPosition(unitCombatSelf, pointTarget, false);

                CombatView combatView = unitCombatSelf.hasCombatView ? unitCombatSelf.combatView.view : null;
                var visualManager = combatView != null ? combatView.visualManager as UnitVisualManagerSimple : null;
                if (visualManager != null)
                    visualManager.ResetCompositeLegs();
            }
                else
                {
                    if (log)
                        Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Position: {unitPosition} | Points: {pointCount} | {(waypointSkipped ? "Continuing from new waypoint" : "Continuing from old waypoint")}: {waypointIndex} | Points ahead: {waypointNextIndex}, {waypointTargetIndex} | Distance ahead: {waypointDistance} | Target: {waypointNext.point}");

                // The move target has no source and carries the waypoint position as a global
                // offset modifier.
                var target = new TargetFromSource()
                {
                    type = CombatTargetSource.None,
                    modifiers = new List<ITargetModifierFunction>()
                    {
                        new TargetModifierOffsetGlobal() { offset = waypointNext.point }
                    }
                };
                
                actionBuffer.Clear();
                    actionBuffer.Add(new DataBlockScenarioUnitChangeAction()
                    {
                        key = director.navigation.actionKey,
                        target = target
                    });

                // Any of the unit's live actions that carry a movement path are flagged disposed
                // before the new navigation action is created.
                var unitActions = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitCombatSelf.id.id);
                if (unitActions != null)
                {
                    foreach (var actionEntity in unitActions)
                    {
                        if (actionEntity != null && actionEntity.hasMovementPath && !actionEntity.isDestroyed && !actionEntity.isDisposed)
                        {
                            actionEntity.isDisposed = true;
                        }
                    }
                }

                Co.Run(ScenarioUtility.CreateUnitActionsIE(unitCombatSelf, unitPersistentSelf, actionBuffer));
            }
            }
            else
            {
                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | No valid nav. options, skipping movement...");
            }

            // The indices are stored even when no option qualified, leaving -1 and the last
            // waypoint value.
            state.directorNavigationOptionIndex = optionIndex;
            state.directorNavigationPointIndex = waypointIndex;
        }

        /// <summary>
        /// Runs while turn is 0 or earlier, on every evaluation where simulation time is not
        /// negative. Facing, navigation (never instant) and steps run only if the boot data enables
        /// them. Untargeted boot functions follow, then per-child functions, which run on the
        /// persistent entity of each named composite unit; entries with an empty key or an unknown
        /// unit are skipped.
        /// </summary>
        private static void EvaluateBooting(PersistentEntity unitPersistentSelf, CombatEntity unitCombatSelf, UnitCompositeRoot state, DataContainerUnitComposite bp, int turn, float time)
        {
            var boot = bp.directorProcessed.booting;
            if (boot == null)
                return;

            bool log = DataShortcuts.sim.logCompositeBehavior;

            // Negative simulation time skips boot entirely for this evaluation.
            if (time < 0f)
            {
                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Skipping boot data, too early");

                return;
            }

            if (log)
                Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Evaluating boot data...");
            
            if (boot.evaluateFacing)
                EvaluateFacing(unitPersistentSelf, unitCombatSelf, state, bp, turn, time);
            
            if (boot.evaluateNavigation)
                EvaluateNavigation(unitPersistentSelf, unitCombatSelf, state, bp, turn, time, false);

            if (boot.evaluateNodes)
                EvaluateSteps(unitPersistentSelf, unitCombatSelf, state, bp, turn, time);
            
            if (boot.functions != null)
            {
                foreach (var func in boot.functions)
                {
                    func.Run();
                }
            }

            if (boot.functionsPerChild != null)
            {
                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Booting {boot.functionsPerChild.Count} child links");

                var unitsCombatLinked = UnitUtilities.GetUnitsInComposite(unitCombatSelf.unitCompositeLink.compositeInstanceKey, null);
                foreach (var entry in boot.functionsPerChild)
                {
                    if (entry == null || string.IsNullOrEmpty(entry.unitKey) || !unitsCombatLinked.TryGetValue(entry.unitKey, out var unitLinkedCombat))
                        continue;

                    var unitLinkedPersistent = unitLinkedCombat.GetLinkedPersistentEntity();

                    if (entry.functions != null)
                    {
                        foreach (var func in entry.functions)
                            func.Run(unitLinkedPersistent);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first enabled option that passes. A target from option.target comes first; a
        /// filtered-unit target, when configured, then overrides the point. The result is stored as
        /// the unit's direction target source, and the source is removed when no target is found.
        /// With no passing option, the existing source is left unchanged.
        /// </summary>
        private static void EvaluateFacing(PersistentEntity unitPersistentSelf, CombatEntity unitCombatSelf, UnitCompositeRoot state, DataContainerUnitComposite bp, int turn, float time)
        {
            DataBlockUnitCompositeDirector director = bp.directorProcessed;

            if (director.facing == null || director.facing.options == null || director.facing.options.Count == 0)
                return;

            if (!director.facing.enabled)
                return;
            
            int optionIndex = -1;
            List<DataBlockUnitDirectorFacingOption> options = director.facing.options;
            for (int i = 0; i < options.Count; i++)
            {
                DataBlockUnitDirectorFacingOption option = options[i];
                
                if (option == null || !option.enabled || !option.IsPassed(unitPersistentSelf, unitCombatSelf, out var links))
                    continue;

                optionIndex = i;
                break;
            }

            var log = DataShortcuts.sim.logCompositeBehavior;
            if (optionIndex != -1)
            {
                var option = director.facing.options[optionIndex];

                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Applying facing option {optionIndex}");

                Vector3 unitPosition = unitCombatSelf.position.v;
                bool targetFound = false;
                Vector3 targetPoint = Vector3.zero;
                Vector3 targetDirection = Vector3.zero;
                CombatEntity targetUnit = null;

                if (option.target != null)
                {
                    targetFound = ScenarioUtility.GetTarget(unitCombatSelf, option.target, out targetPoint, out targetDirection, out targetUnit);
                }

                // The specific part in this instruction: if we obtained position/direction from another unit
                if (option.targetUnitFiltered != null && option.targetUnitFiltered.filter != null)
                {
                    // Average mode aims at the mean position of the filtered units, or, when
                    // directional, at a point 100 units out along their mean direction from this
                    // unit.
                    if (option.targetUnitFiltered.average)
                    {
                        List<CombatEntity> filteredUnits = option.targetUnitFiltered.filter.GetFilteredUnits(Vector3.zero, Vector3.zero, -1);

                        if (filteredUnits != null && filteredUnits.Count >= 1)
                        {
                            Vector3 posSum = Vector3.zero;
                            Vector3 dirSum = Vector3.zero;
                            foreach (CombatEntity unit in filteredUnits)
                            {
                                if (unit == null || !unit.hasPosition)
                                    continue;

                                Vector3 p = unit.position.v;
                                Vector3 d = p - unitPosition;

                                dirSum += d.normalized;
                                posSum += p;
                            }

                            // The sums are divided by the full list count, including entries
                            // skipped for lacking a position. Example: from the origin, units at
                            // (10,0,0) and (0,0,10) give a position of (5,0,5), and a directional
                            // result of about (70.7,0,70.7).
                            dirSum = (dirSum / filteredUnits.Count).normalized;
                            posSum /= filteredUnits.Count;

                            if (option.targetUnitFiltered.directional)
                                posSum = unitPosition + dirSum * 100f;

                            targetFound = true;
                            targetPoint = posSum;
                        }
                    }
                    else
                    {
                        // A single random filtered unit is used; in relative mode targetUnit keeps
                        // whatever GetTarget returned, otherwise it becomes this unit.
                        var filteredUnit = option.targetUnitFiltered.filter.GetFilteredUnitRandom(Vector3.zero, Vector3.zero, -1);
                        if (filteredUnit != null && filteredUnit.hasPosition)
                        {
                            targetFound = true;
                            targetPoint = filteredUnit.position.v;

                            if (option.targetUnitFiltered.directional)
                            {
                                Vector3 d = targetPoint - unitPosition;
                                targetPoint = unitPosition + d.normalized * 100f;
                            }

                            if (!option.targetUnitFiltered.relative)
                                targetUnit = filteredUnit;
                        }
                    }
                }

                if (!targetFound)
                {
                    if (log)
                        Debug.LogWarning($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | Failed to find a facing target");

                    if (unitCombatSelf.hasDirectionTargetSource)
                        unitCombatSelf.RemoveDirectionTargetSource();
                }
                else
                {
                    if (log)
                        Debug.Log($"Unit {unitPersistentSelf.ToLog()} |  T{turn}, {time:F0}S | New facing target position/unit: {targetPoint} / {targetUnit.ToLog()}");

                    // A point-only target is stored with IDUtility.invalidID as its unit.
                    unitCombatSelf.ReplaceDirectionTargetSource(targetPoint, targetUnit != null ? targetUnit.id.id : IDUtility.invalidID);
                }
            }
            else
            {
                if (log)
                    Debug.Log($"Unit {unitPersistentSelf.ToLog()} | T{turn}, {time:F0}S | No valid facing options found, skipping rotation...");
            }
        }

        /// <summary>
        /// Walks the director's root nodes by index, pairing each with the entry at the same index
        /// in state.directorNodeStates, so that list must be at least as long as the node list. A
        /// node starts once and, if looping, starts again after its duration. On start it may
        /// switch to another unit through EvaluateSelfChange, checks its conditions, and on success
        /// runs its effects and then its children.
        /// </summary>
        private static void EvaluateSteps(PersistentEntity unitPersistentSelf, CombatEntity unitCombatSelf, UnitCompositeRoot state, DataContainerUnitComposite bp, int turn, float time)
        {
            DataBlockUnitCompositeDirector director = bp.directorProcessed;
            if (director.nodes == null || director.nodes.Count == 0)
                return;

            bool log = DataShortcuts.sim.logCompositeBehavior;

            List<UnitDirectorNodeState> states = state.directorNodeStates;
            List<DataBlockUnitDirectorNodeRoot> nodes = director.nodes;

            for (int i = 0, count = nodes.Count; i < count; i++)
            {
                DataBlockUnitDirectorNodeRoot node = nodes[i];

                if (node == null)
                    continue;
                
                if (!node.enabled)
                    continue;
                
                UnitDirectorNodeState nodeState = states[i];

                // Look for and evaluate root steps
                float turnsElapsed = turn - nodeState.startTurn;

                // Example: a looping node with duration 3 that started on turn 2 restarts on turn
                // 5; a duration of 0 counts as 1.
                int duration = Mathf.Max(1, node.durationInTurns);
                if (node.looping && turnsElapsed >= duration)
                {
                    nodeState.started = false;
                }

                if (!nodeState.started)
                {
                    // The node is marked started before validation, so a failed self change or
                    // failed check is not retried until a looping node's duration runs out.
                    nodeState.started = true;
                    nodeState.startTurn = turn;

                    PersistentEntity unitPersistent = unitPersistentSelf;
                    CombatEntity unitCombat = unitCombatSelf;

                    if (node.EvaluateSelfChange(ref unitPersistent, ref unitCombat))
                    {
                        bool valid = node.IsPassed(unitPersistent, unitCombat, out var links);
                        nodeState.evaluated = valid;

                        if (!valid)
                        {
                            if (log)
                                Debug.Log($"Unit {unitPersistent.ToLog()} | T{turn}, {time:F0}S | Root node {i} ({node.name}) started | Invalid, skipping effects.\n- {(node.comment != null ? node.comment.comment : "...")}");

                            continue;
                        }

                        if (log)
                            Debug.Log($"Unit {unitPersistent.ToLog()} | T{turn}, {time:F0}S | Root node {i} ({node.name}) started | Validated, applying effects...\n- {(node.comment != null ? node.comment.comment : "...")}");

                        node.ExecuteEffects(unitPersistent, unitCombat, links, null);
                        // Children are evaluated under the path label built from the root index,
                        // for example "R2" for node 2.
                        node.EvaluateChildren(unitPersistent, unitCombat, $"R{i}", links);
                    }
                }
            }
        }
        #endregion
        #region Spatial Events
        /// <summary>
        /// Shortcut for the "leg_contact" spatial event.
        /// </summary>
        public static void EvaluateLegContact(int unitCombatID, Vector3 position)
        {
            EvaluateSpatialEvent(unitCombatID, position, "leg_contact");
        }

        /// <summary>
        /// Shortcut for the "leg_liftoff" spatial event.
        /// </summary>
        public static void EvaluateLegLiftoff(int unitCombatID, Vector3 position)
        {
            EvaluateSpatialEvent(unitCombatID, position, "leg_liftoff");
        }

        /// <summary>
        /// Ignores events for units that are missing, untagged, destroyed, hidden or without a
        /// composite link, and for units whose persistent entity is missing or wrecked. The
        /// blueprint's spatial events are keyed by event type. Only the first non-null option that
        /// passes runs: its spatial functions receive the event position and the unit's facing,
        /// then its self-targeted functions receive the unit's persistent entity.
        /// </summary>
        public static void EvaluateSpatialEvent(int unitCombatID, Vector3 position, string eventType)
        {
            if (string.IsNullOrEmpty(eventType))
                return;

            CombatEntity unitCombat = IDUtility.GetCombatEntity(unitCombatID);
            if (unitCombat == null || !unitCombat.isUnitTag || unitCombat.isDestroyed || unitCombat.isHidden || !unitCombat.hasUnitCompositeLink)
                return;

            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitPersistent == null || unitPersistent.isWrecked)
                return;

            DataContainerUnitComposite bp = DataMultiLinker<DataContainerUnitComposite>.GetEntry(unitCombat.unitCompositeLink.blueprintKey, false);
            if (bp == null || bp.eventsProcessed == null || bp.eventsProcessed.eventsSpatial == null)
                return;

            if (!bp.eventsProcessed.eventsSpatial.TryGetValue(eventType, out var effects) || effects == null || effects.Count == 0)
                return;

            int optionIndex = -1;
            for (int i = 0; i < effects.Count; i++)
            {
                var option = effects[i];
                if (option == null)
                    continue;

                if (!option.IsPassed(unitPersistent, unitCombat, out var links))
                    continue;

                optionIndex = i;
                break;
            }

            if (optionIndex < 0)
                return;

            var winning = effects[optionIndex];

            if (DataShortcuts.sim.logCompositeBehavior)
                Debug.Log($"Unit {IDUtility.ToLog(unitCombat)} | Composite {bp.key} | Event {eventType} at {position} | Triggering option {optionIndex}");

            if (winning.functionsSpatial != null)
            {
                // Facing is the world forward axis rotated by the unit's current rotation.
                var orientation = unitCombat.rotation.q * Vector3.forward;
                foreach (var func in winning.functionsSpatial)
                {
                    if (func == null)
                        continue;

                    func.Run(position, orientation);
                }
            }

            if (winning.functionsTargetedSelf != null)
            {
                foreach (var func in winning.functionsTargetedSelf)
                {
                    if (func == null)
                        continue;

                    func.Run(unitPersistent);
                }
            }
        }
        #endregion
    }
}
