/*
 * Runs the combat turn through the game's own systems in the shared contexts: planning, a
 * confirmed turn, its execution by the simulation clock, and its end. xUnit builds the fixture
 * anew for each test. It creates UI views whose static instances the systems report to, and a
 * spawned player unit with move and wait actions. Views and Fill put scene-like objects in place.
 * Plan, Scenario and Enemy set up actions, scenarios and opponents, and Run steps frames of 0.1 s
 * until the clock has started and stopped. Dispose tears things down in order: enemies and pilots,
 * then scenario keys, then the unit, which destroys all combat and action entities, then the UI
 * and its static instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Area;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using Tests.Equipment;
using UnityEngine;
using Xunit;

namespace Tests.Combat
{
    /// <summary> The combat turn: planning, the simulated execution of the planned actions, and back. </summary>
    [Collection("Combat")]
    public class SimulationTests : IDisposable
    {
        /// <summary>
        /// The getter subscribes the contexts to ids only the first time it is read.
        /// </summary>
        readonly Contexts contexts = CombatUnit.Contexts;
        readonly List<GameObject> ui = new List<GameObject>();
        readonly List<Type> views = new List<Type>();
        readonly CombatUnit unit;

        /// <summary>
        /// A combat as its start leaves it (turn 0 of 5 s, at time 0, planning), the views of the
        /// combat UI scene the clock reports to, and a deployed player unit (uncrewed, speed 5)
        /// spawned at the origin, with move and wait actions to plan.
        /// </summary>
        public SimulationTests()
        {
            Views(typeof(CIViewPauseRoot), typeof(CIViewCombatExecution), typeof(CIViewCombatTimeline), typeof(WorldUICombat));
            unit = new CombatUnit("sim_mech", new Dictionary<string, float>(), ("sim_body", 100f, 0f, 1));
            // Gives 5 s turns with placement allowed up to 5 s; the unit's Dispose reloads the
            // default settings.
            unit.Simulation("timeScaleMain: 1\nturnLength: 5\nmaxActionTimePlacement: 5\npathSegmentLengthLimit: 2.5\n");
            // At 5 m/s a 10 m path takes 2 s, which the path test checks.
            unit.combat.AddMovementSpeedCurrent(5f);
            unit.combat.isUnitUncrewed = true;
            unit.persistent.AddFaction("Phantoms");
            unit.persistent.AddNameInternal("sim_unit");
            unit.persistent.isUnitDeployed = true;
            // The pilot belongs to neither half of CombatUnit, so Dispose destroys it separately.
            unit.persistent.AddEntityLinkPilot(contexts.persistent.CreateEntity().id.id);
            // Its view, as the asset the view system instantiates holds it.
            Link(unit.combat);
            EquipmentData.Write("action", "sim_move", "dataUI: {}\ndataCore: {trackType: Primary, paintingType: Path, duration: 1}\ndataMovement: {movementSpeedScalar: 1}\n");
            EquipmentData.Write("action", "sim_wait", "dataUI: {}\ndataCore: {trackType: Primary, paintingType: Wait, duration: 1}\n");
            DataMultiLinker<DataContainerAction>.LoadData();
            contexts.persistent.ReplaceDataKeySave("sim_save");
            var combat = contexts.combat;
            // Every clock starts at zero and nothing is simulating, which is the planning phase
            // that Run's started flag waits to leave.
            combat.ReplaceTurnLength(5);
            combat.ReplaceCurrentTurn(0);
            combat.ReplaceSimulationTime(0f);
            combat.ReplaceSimulationDeltaTime(0f);
            combat.ReplaceSimulationTimeScale(1f);
            combat.ReplaceSimulationTargetTime(0f);
            combat.ReplaceSimulationTargetTimeScale(1f);
            combat.ReplacePredictionTime(0f);
            combat.ReplacePredictionTimeTarget(0f);
            contexts.input.ReplaceCombatUIMode(PhantomBrigade.Input.Components.CombatUIModes.Unit_Selection);
            // Placed at its spawn point facing along +x, as the scenario's deployment does.
            var point = combat.CreateEntity();
            point.AddSpawnPoint("sim_spawn");
            point.AddPosition(Vector3.zero);
            point.AddRotation(Quaternion.Euler(0f, 90f, 0f));
            // One Execute handles the single spawn request; deactivating the system stops it
            // collecting from the shared contexts.
            var spawn = new SpawnSystem(contexts);
            unit.combat.AddSpawnRequest("sim_spawn");
            spawn.Execute();
            spawn.Deactivate();
        }

        /// <summary> A unit's view with its visual manager, as the view system leaves it (drawing nothing). </summary>
        void Link(CombatEntity unitCombat)
        {
            var go = new GameObject("sim_unit_view");
            ui.Add(go);
            var view = go.AddComponent<PhantomBrigade.Combat.View.CombatView>();
            // Fill gives the visual manager its child objects, so code reaching its fields finds
            // objects there.
            view.visualManager = Fill(go.AddComponent<UnitVisualManagerSimple>());
            unitCombat.AddCombatView(view);
        }

        /// <summary> The widgets, objects and lists a scene object's fields are given in the scene, under it. </summary>
        static T Fill<T>(T component, int depth = 2) where T : Component
        {
            // Every instance field, public or private, that is still null gets a value. A concrete
            // Component type gets a child object carrying it, and the child is filled in turn
            // while depth remains. A GameObject field gets a bare child and a List<> field an
            // empty list; other types stay null. With the default depth 2, components are created
            // three levels down, and those at the third level keep their own fields empty.
            foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var type = field.FieldType;
                // Fields that already hold a value keep it.
                if (field.GetValue(component) != null)
                    continue;
                GameObject Child()
                {
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(component.transform);
                    return child;
                }
                if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    var child = Child();
                    // Every GameObject already has a Transform, so the child's own is used instead
                    // of adding one.
                    var part = type == typeof(Transform) ? child.transform : child.AddComponent(type);
                    field.SetValue(component, depth > 0 ? Fill(part, depth - 1) : part);
                }
                else if (type == typeof(GameObject))
                    field.SetValue(component, Child());
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(component, Activator.CreateInstance(type));
            }
            return component;
        }

        /// <summary> Views of the UI scene with their widgets in place. </summary>
        void Views(params Type[] types)
        {
            foreach (var type in types)
            {
                // The object stays inactive while it is filled, so the view's startup callbacks
                // see their widgets in place.
                var go = new GameObject(type.Name);
                go.SetActive(false);
                Fill(go.AddComponent(type));
                go.SetActive(true);
                // Recorded so Dispose can clear each type's static "ins" field.
                views.Add(type);
                ui.Add(go);
            }
        }

        /// <summary> Frames of 0.1 s through the systems until the clock stops. </summary>
        static List<float> Run(global::Entitas.Systems systems, Action<float> onFrame = null, int frames = 200)
        {
            // Each frame steps the player loop by 0.1 s, executes the systems and records the
            // simulation time. The loop stops once the clock has run and then stopped, or after
            // the frame limit (20 s by default) if it never stops.
            var times = new List<float>();
            bool started = false;
            for (int i = 0; i < frames; i++)
            {
                PlayerLoopRunner.Step(0.1f);
                systems.Execute();
                times.Add(CombatUnit.Contexts.combat.simulationTime.f);
                onFrame?.Invoke(times.Last());
                // Stopping only after started has been seen keeps a clock that has not yet begun
                // from ending the run on the first frame.
                started |= CombatUnit.Contexts.combat.Simulating;
                if (started && !CombatUnit.Contexts.combat.Simulating)
                    break;
            }
            return times;
        }

        /// <summary> An action of the unit planned as the player places it. </summary>
        ActionEntity Plan(string key, float start, float duration)
        {
            // The action is placed as the player would place it at this start time; the duration
            // from its data is then overridden with the one the test needs.
            var action = DataHelperAction.InstantiateAction(unit.combat, key, start, out bool valid);
            Assert.True(valid);
            action.ReplaceDuration(duration);
            return action;
        }

        /// <summary> The scenario of this YAML in its first step, its states false and these of them in scope. </summary>
        DataContainerScenario Scenario(string yaml, string step, params string[] scoped)
        {
            EquipmentData.Write("scenario", "sim_scenario", yaml);
            DataMultiLinker<DataContainerScenario>.LoadData();
            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("sim_scenario");
            contexts.persistent.ReplaceCombatScenarioKey("sim_scenario", 0);
            // statesProc can be null when the YAML declares no states; then no values are set.
            var states = scenario.statesProc?.Keys ?? Enumerable.Empty<string>();
            // Every state starts false, but only the names passed in as scoped are put in scope.
            contexts.combat.ReplaceScenarioStateValues(new SortedDictionary<string, bool>(states.ToDictionary(k => k, k => false)));
            contexts.combat.ReplaceScenarioStateScope(scoped.ToDictionary(k => k, k => new ScenarioStateScopeMetadata()));
            // The step start info, trigger counts, displayed sets and unit lookups start empty, so
            // nothing is carried over from another scenario.
            contexts.combat.ReplaceScenarioStepsStartInfo(new Dictionary<string, ScenarioStepStartInfo>());
            contexts.combat.ReplaceScenarioStateTriggerCounts(new SortedDictionary<string, int>());
            contexts.combat.ReplaceScenarioMemoryDisplayed(new HashSet<string>());
            contexts.combat.ReplaceScenarioUnitTagsDisplayed(new HashSet<string>());
            contexts.combat.ReplaceScenarioUnitLookup(new Dictionary<string, Dictionary<int, List<int>>>());
            contexts.combat.ReplaceScenarioUnitLookupStates(new Dictionary<string, Dictionary<int, UnitGroupsPerStateActivation>>());
            contexts.combat.ReplaceScenarioStepCurrent(step);
            return scenario;
        }

        /// <summary> A deployed enemy with its pilot and view. </summary>
        PersistentEntity Enemy()
        {
            // An Invaders unit placed one metre forward. It is tagged and deployed here so it is
            // fielded as an enemy and can be given a view.
            var enemy = Tests.AI.AIPlanningTests.Unit("Invaders", Vector3.forward);
            enemy.isUnitTag = enemy.isUnitDeployed = true;
            Link(IDUtility.GetLinkedCombatEntity(enemy));
            // Dispose destroys each recorded enemy and its pilot.
            enemies.Add(enemy);
            return enemy;
        }
        readonly List<PersistentEntity> enemies = new List<PersistentEntity>();

        public void Dispose()
        {
            foreach (var enemy in enemies)
            {
                IDUtility.GetLinkedPilot(enemy).Destroy();
                enemy.Destroy();
            }
            // Pilots go before unit.Dispose, because that call destroys the persistent entity the
            // pilot is found through.
            IDUtility.GetLinkedPilot(unit.persistent).Destroy();
            var persistent = contexts.persistent;
            if (persistent.hasCombatScenarioKey)
                persistent.RemoveCombatScenarioKey();
            if (persistent.hasCombatResolved)
                persistent.RemoveCombatResolved();
            if (contexts.combat.hasScenarioStepCurrent)
                contexts.combat.RemoveScenarioStepCurrent();
            // Restores the simulation settings and destroys every combat and action entity before
            // the UI objects go.
            unit.Dispose();
            foreach (var go in ui)
                UnityEngine.Object.DestroyImmediate(go);
            foreach (var type in views) // the scene is gone
                type.GetField("ins", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, null);
            // Time.timeScale is set back to 1 so the next test starts at normal speed.
            Time.timeScale = 1f;
            contexts.persistent.RemoveDataKeySave();
            contexts.input.RemoveCombatUIMode();
            contexts.combat.Simulating = false;
        }

        [Fact]
        public void ConfirmedTurnRunsTheClockToItsEndCarryingTheUnitAlongItsPlannedPathThenPlanningResumes()
        {
            // The order per frame is clock, turn, action playback, path laying, then
            // end-of-execution handling.
            var systems = new global::Entitas.Systems()
                .Add(new SimulationTimeSystem(contexts))
                .Add(new TurnSystem(contexts))
                .Add(new ActionPlaybackSystem(contexts))
                .Add(new PathLinker(contexts))
                .Add(new CombatExecutionEndLateSystem(contexts));
            // Builds a horizontal navigation link that leads to the point at this index.
            AreaNavLink Link(int to) => new AreaNavLink(AreaNavLinkType.Horizontal, to);
            var move = ActionUtility.CreatePathAction(unit.combat, "sim_move", new List<Vector3> { Vector3.zero, new Vector3(5f, 0f, 0f), new Vector3(10f, 0f, 0f) }, new List<AreaNavLink> { Link(1), Link(2) });
            // A second leg is chained on after the first.
            var next = ActionUtility.CreatePathAction(unit.combat, "sim_move", new List<Vector3> { new Vector3(10f, 0f, 0f), new Vector3(15f, 0f, 0f) }, new List<AreaNavLink> { Link(1) });
            // Durations follow distance over speed: 10 m at 5 m/s is 2 s and 5 m is 1 s. The
            // second leg starts at 2 s, where the first ends.
            Assert.Equal((0f, 2f, 2f, 1f), (move.startTime.f, move.duration.f, next.startTime.f, next.duration.f)); // 10 m, then 5 m, at 5 m/s
            systems.Execute(); // the paths are laid out for playback
            Assert.True(move.hasMovementPathProcessed && next.hasMovementPathProcessed);

            // Raising the turn from 0 to 1 is what sets the clock running toward 5 s.
            contexts.combat.ReplaceCurrentTurn(1); // the turn is confirmed
            // At each moment the unit is as far along as its speed has carried it, and only the
            // leg under way has started.
            var offsets = new List<float>();
            var started = new List<(bool, bool, bool)>();
            var times = Run(systems, t =>
            {
                // Samples once at the first frame with t ≥ 1 and once at the first with t ≥ 2.5.
                // Unit x minus 5t is the gap from the expected position: 5 m at t = 1 and 12.5 m
                // at t = 2.5.
                if (offsets.Count >= 2 || t < new[] { 1f, 2.5f }[offsets.Count]) // halfway along each leg
                    return;
                offsets.Add(unit.combat.position.v.x - 5f * t);
                started.Add((move.isStarted, move.isEnded, next.isStarted));
            });
            Assert.All(offsets, offset => Assert.InRange(offset, -0.3f, 0.3f));
            // At 1 s only the first leg is under way; at 2.5 s it has ended and the second has
            // started.
            Assert.Equal(new[] { (true, false, false), (true, true, true) }, started);
            // The clock's target is one turn, 5 s, and its last recorded time lands on that
            // target.
            Assert.Equal(5f, contexts.combat.simulationTargetTime.f);
            Assert.Equal(5f, times.Last(), 3);
            Assert.False(contexts.combat.Simulating);
            Assert.True(move.CompletedAction && next.isEnded && next.CompletedAction);
            // Completed actions are disposed, the unit stands at the end of the second leg (15 m),
            // and a path rescan is requested.
            Assert.True(move.isDisposed && next.isDisposed);
            Assert.True(Vector3.Distance(new Vector3(15f, 0f, 0f), unit.combat.position.v) < 0.01f);
            Assert.True(contexts.combat.isPathRescanRequest);
            // The reactive systems stop collecting from the shared contexts, so later tests do not
            // feed them.
            systems.DeactivateReactiveSystems();
        }
    
        [Fact]
        public void ExecutionEndRetiresActionsEndedByTheTurnEndKeepsLaterOnesAndCutsAWaitToTheNewTurn()
        {
            // Turn 1 ends at 5 s. 3 + 2 ends exactly at the cut and is retired. 4.5 + 1.5 runs
            // past it and is kept unchanged. The wait from 4 to 7 is cut to start at 5 with 2 s
            // left, keeping its end. The wait from 4.8 to 5.4 has 0.4 s left past the cut, so the
            // existing comment applies. The extrapolated move is retired regardless.
            var end = new CombatExecutionEndLateSystem(contexts);
            var endingOnTheCut = Plan("sim_move", 3f, 2f);
            var runningOn = Plan("sim_move", 4.5f, 1.5f);
            var waitRunningOn = Plan("sim_wait", 4f, 3f);
            var waitNearlyDone = Plan("sim_wait", 4.8f, 0.6f); // less than half a second left: kept whole
            var extrapolated = Plan("sim_move", 6f, 1f);
            extrapolated.isMovementExtrapolated = true;
            contexts.combat.ReplaceCurrentTurn(1);
            contexts.combat.ReplaceSimulationTime(5f);
            // Switching Simulating on and then off makes the clock look as if it had just stopped,
            // which is what the end-of-execution system handles.
            contexts.combat.Simulating = true;
            contexts.combat.Simulating = false;
            end.Execute();

            Assert.True(endingOnTheCut.isDisposed);
            Assert.True(extrapolated.isDisposed);
            Assert.False(runningOn.isDisposed);
            Assert.Equal((4.5f, 1.5f), (runningOn.startTime.f, runningOn.duration.f));
            Assert.Equal((5f, 2f), (waitRunningOn.startTime.f, waitRunningOn.duration.f));
            Assert.Equal((4.8f, 0.6f), (waitNearlyDone.startTime.f, waitNearlyDone.duration.f));
            end.Deactivate();
        }
    
        [Fact]
        public void WeaponActionFiresItsShotsAcrossItsDurationEachLeavingAProjectileForItsTarget()
        {
            EquipmentData.Write("subsystem", "sim_gun", "activation: {}\nprojectile: {}\n");
            DataMultiLinker<DataContainerSubsystem>.LoadData();
            EquipmentData.Write("action", "sim_fire", "dataUI: {}\ndataCore: {trackType: Secondary, paintingType: Targeting, duration: 2}\ndataEquipment: {partSocket: sim_body}\n");
            DataMultiLinker<DataContainerAction>.LoadData();
            // The gun in the part, as the part's stat refresh leaves it: 3 shots of 10 damage at 100 m/s, spent after 0.5 s.
            var part = unit.parts["sim_body"];
            var gun = UnitUtilities.CreateSubsystemEntity("sim_gun");
            gun.AddSubsystemParentPart(part.id.id, "sim_barrel");
            part.ReplacePrimaryActivationSubsystem(gun.id.id);
            part.AddLevel(1);
            part.AddTagCache(new HashSet<string>());
            unit.persistent.AddCombatStats(new Dictionary<string, float>());
            // Three shots of 10 damage at 100 m/s that live for 0.5 s, so each shot can fly about
            // 50 m.
            foreach (var (stat, value) in new[] { ("act_count", 3f), ("wpn_damage", 10f), ("wpn_speed", 100f), ("wpn_proj_lifetime", 0.5f) })
                part.statCache.totals[stat] = value;
            var systems = new global::Entitas.Systems()
                .Add(new SimulationTimeSystem(contexts))
                .Add(new TurnSystem(contexts))
                .Add(new ActionPlaybackSystem(contexts))
                .Add(new EquipmentActionSystem(contexts))
                .Add(new ScheduledAttackSystem(contexts))
                .Add(new ProjectileTimeToLiveSystem(contexts))
                .Add(new SimpleMotionSystem(contexts));
            // The action's 2 s duration from data runs from 1.05 to 3.05 s. With three shots
            // spread evenly, that is one shot at 1.05, 2.05 and 3.05 s.
            var fire = DataHelperAction.InstantiateAction(unit.combat, "sim_fire", 1.05f, out bool valid);
            Assert.True(valid);
            Assert.Equal(part.id.id, fire.activeEquipmentPart.equipmentID);
            var target = new Vector3(0f, 0f, 20f);
            fire.ReplaceTargetedPoint(target);

            contexts.combat.ReplaceCurrentTurn(1);
            var shots = new List<(float time, bool active)>();
            int fired = 0;
            // A rise in the number of projectiles belonging to this action marks the frame a shot
            // left. The part's active flag is recorded at that moment.
            Run(systems, t =>
            {
                var projectiles = contexts.combat.GetEntities().Count(e => e.hasParentAction && e.parentAction.actionID == fire.id.id);
                if (projectiles > fired)
                    shots.Add((t, part.isActive));
                fired = projectiles;
            });
            // Spread evenly from its start to its end, the part active from the first to the last.
            Assert.Equal(3, shots.Count);
            for (int i = 0; i < 3; i++)
                Assert.InRange(shots[i].time, 1.05f + i, 1.35f + i); // at the first frame past each shot's time
            // The part is active during the first two shots and no longer active when the last one
            // leaves, at the action's end.
            Assert.Equal(new[] { true, true, false }, shots.Select(s => s.active));
            Assert.True(fire.CompletedAction);
            var projectile = contexts.combat.GetEntities().First(e => e.hasParentAction && e.parentAction.actionID == fire.id.id);
            Assert.Equal((unit.combat.id.id, part.id.id, 10f), (projectile.sourceEntity.combatID, projectile.parentPart.equipmentID, projectile.inflictedDamage.f));
            Assert.Equal(target, projectile.projectileTargetPosition.v);
            Assert.True(Vector3.Angle(target, projectile.facing.v) < 1f);
            // It flew along its aim at its speed until its lifetime ran out, some 50 m.
            Assert.InRange(Vector3.Distance(unit.combat.GetCenterPoint(), projectile.projectileDestructionPosition.v), 40f, 60f);
            Assert.True(Vector3.Angle(target, projectile.projectileDestructionPosition.v - unit.combat.GetCenterPoint()) < 1f);
            Assert.Equal((1, 1), (part.partUsage.turns, part.partUsage.activations)); // a player part's use is counted
            Assert.Equal(3f, unit.persistent.combatStats.stats["projectiles_fired"]);
            // One scheduled attack per shot, each disposed after it fires.
            Assert.Equal(3, contexts.action.GetEntities().Count(a => a.hasScheduledAttack && a.isDisposed)); // each shot once
            systems.DeactivateReactiveSystems();
        }
    
        [Fact]
        public void WreckingTheLastEnemyEndsTheCombatInVictory()
        {
            // Only a start step with default rules, so victory is allowed as soon as the state
            // system sees no enemy left.
            Scenario("core: {stepOnStart: start}\nsteps:\n  start: {core: {}}\n", "start");
            Views(typeof(CIViewCombatEnd), typeof(CIViewCombatEventLog), typeof(CIViewCombatAction), typeof(CIViewCombatScenarioStatus),
                typeof(PhantomBrigade.Combat.CIHelperWorldMarkers), typeof(CIViewBaseCustomizationInfo), typeof(CIHelperOverlays), typeof(CIViewCombatCompositeStatus));
            var systems = new global::Entitas.Systems()
                .Add(new CombatUnitWreckingSystem(contexts))
                .Add(new CombatScenarioStateSystem(contexts));
            var first = Enemy();
            var last = Enemy();
            var drone = Enemy();
            IDUtility.GetLinkedCombatEntity(drone).isUnitUncrewed = true;
            // The drone must still be counted as an enemy while its pilot is destroyed, so victory
            // waits for it too.
            IDUtility.GetLinkedPilot(drone).isDestroyed = true; // an uncrewed unit fights with no pilot

            first.isWrecked = true;
            systems.Execute();
            // With one or two of the three wrecked, an enemy remains and no outcome is set.
            Assert.False(contexts.persistent.hasCombatResolved);
            last.isWrecked = true;
            systems.Execute();
            Assert.False(contexts.persistent.hasCombatResolved);
            drone.isWrecked = true;
            systems.Execute();
            // All three wrecked: a victory, not marked early.
            Assert.Equal((PhantomBrigade.Game.CombatOutcome.Victory, false), (contexts.persistent.combatResolved.playerOutcome, contexts.persistent.combatResolved.early));
            systems.DeactivateReactiveSystems();
        }
    
        [Fact]
        public void EachConfirmedTurnIsCountedAndItsEndTakesTheStepTransitionWhoseStatesHoldThereAStepOfferingRetreat()
        {
            // "late" holds from turn 2 onward. At execution end, "start" moves to "escape" when
            // "late" holds. "escape" offers a retreat tied to state "exit", which is declared but
            // not in scope at first.
            Scenario("core: {stepOnStart: start}\nsteps:\n" +
                "  start:\n    core: {executionAllowed: true}\n" +
                "    transitions: {transitionMode: OnExecutionEnd, transitionsStateBased: [{stepKey: escape, stateRequirements: {late: true}}]}\n" +
                "  escape: {core: {executionAllowed: true}, retreat: {stateKey: exit}}\n" +
                "states:\n  late: {turn: {check: GreaterEqual, value: 2}}\n  exit: {}\n", "start", "late");
            Views(typeof(CIViewCombatEventLog), typeof(CIViewCombatScenarioStatus), typeof(CIViewCombatAction), typeof(CIViewCombatMode));
            var systems = new global::Entitas.Systems()
                .Add(new SimulationTimeSystem(contexts))
                .Add(new TurnSystem(contexts))
                .Add(new CombatExecutionEndSystem(contexts))
                .Add(new CombatScenarioStateSystem(contexts))
                .Add(new CombatScenarioTransitionSystem(contexts))
                .Add(new CombatScenarioStepActivationSystem(contexts));
            var combat = contexts.combat;

            // Confirming through the execution view is how the player starts a turn.
            CIViewCombatExecution.ins.ConfirmExecution();
            Run(systems);
            // After turn 1, "late" is still false, so the step stays "start" and "exit" is still
            // out of scope.
            Assert.Equal((1, "start", false), (combat.currentTurn.i, combat.scenarioStepCurrent.s, combat.scenarioStateValues.s["late"]));
            Assert.False(combat.scenarioStateScope.s.ContainsKey("exit"));

            CIViewCombatExecution.ins.ConfirmExecution();
            Run(systems);
            Assert.Equal((2, "escape", true), (combat.currentTurn.i, combat.scenarioStepCurrent.s, combat.scenarioStateValues.s["late"]));
            // Two 5 s turns put the clock at 10 s.
            Assert.Equal(10f, combat.simulationTime.f, 3);
            // The escape step records turn 2 as the turn it started on.
            Assert.Equal(2, combat.scenarioStepsStartInfo.lookup["escape"].startTurn);
            Assert.True(combat.scenarioStateScope.s.ContainsKey("exit")); // the retreat's state is brought into scope
            systems.DeactivateReactiveSystems();
        }
    
        [Fact]
        public void PlaybackDropsActionsOfUnitsGoneOrOutOfTheFightKeepsLockedOnesAndSpendsAPartChargeOnStart()
        {
            var systems = new global::Entitas.Systems()
                .Add(new SimulationTimeSystem(contexts))
                .Add(new TurnSystem(contexts))
                .Add(new ActionPlaybackSystem(contexts))
                .Add(new ActionDisposalSystem(contexts));
            Views(typeof(CIViewCombatAction), typeof(CIViewCombatMode));
            // The planned wait would run 2–3 s; the locked one 1–2 s, spending a charge of the
            // part.
            var planned = Plan("sim_wait", 2f, 1f);
            var locked = Plan("sim_wait", 1f, 1f);
            locked.isLocked = true;
            var part = unit.parts["sim_body"];
            part.statCache.totals["act_charges"] = 2f;
            part.AddChargeCount(2);
            locked.AddActiveEquipmentPart(part.id.id);
            // The orphan's owner is destroyed before the turn, leaving an action whose unit is
            // gone.
            var gone = contexts.combat.CreateEntity();
            var orphan = contexts.action.CreateEntity();
            orphan.AddActionOwner(gone.id.id);
            orphan.AddStartTime(1f);
            orphan.AddDuration(1f);
            gone.Destroy();
            unit.persistent.isWrecked = true; // out of the fight before the turn runs

            contexts.combat.ReplaceCurrentTurn(1);
            Run(systems);
            // The orphan and the wrecked unit's planned action are destroyed without starting.
            Assert.True(orphan.isDestroyed);
            Assert.True(planned.isDestroyed);
            Assert.False(planned.isStarted);
            // The locked action still plays through, spends one charge (2 to 1) and is kept rather
            // than disposed.
            Assert.True(locked.isStarted && locked.isEnded && locked.CompletedAction);
            Assert.False(locked.isDisposed);
            Assert.Equal(1, part.chargeCount.i);
            systems.DeactivateReactiveSystems();
        }
    
        [Fact]
        public void OutcomesFollowTheStepRulesTurretsNeverHoldOffVictoryAndAllUnitsRetreatedEndTheCombatEarly()
        {
            // "hold" forbids victory; "fight" has default rules.
            Scenario("core: {stepOnStart: hold}\nsteps:\n  hold: {core: {allowOutcomeVictory: false}}\n  fight: {core: {}}\n", "hold");
            Views(typeof(CIViewCombatEnd), typeof(CIViewCombatEventLog), typeof(CIViewCombatAction), typeof(CIViewCombatScenarioStatus),
                typeof(PhantomBrigade.Combat.CIHelperWorldMarkers), typeof(CIViewBaseCustomizationInfo), typeof(CIHelperOverlays), typeof(CIViewCombatCompositeStatus));
            var state = new CombatScenarioStateSystem(contexts);
            var persistent = contexts.persistent;
            // Queues the unit-disabled refresh context and runs the state system once, as when a
            // unit drops out of the fight.
            void UnitDisabled()
            {
                CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnUnitDisabled);
                state.Execute();
            }
            // The turret stays unwrecked, yet victory is expected in "fight" once the other enemy
            // is wrecked.
            var turret = Enemy();
            turret.dataLinkUnitBlueprint.data.classTag = "turret";
            Enemy().isWrecked = true;

            UnitDisabled();
            Assert.False(persistent.hasCombatResolved); // this step allows no victory
            contexts.combat.ReplaceScenarioStepCurrent("fight");
            UnitDisabled();
            Assert.Equal((PhantomBrigade.Game.CombatOutcome.Victory, false), (persistent.combatResolved.playerOutcome, persistent.combatResolved.early));

            persistent.RemoveCombatResolved();
            // A fresh, unwrecked enemy, so the only way left to end the combat is the player
            // unit's retreat.
            Enemy();
            unit.combat.isRetreated = true; // no retreat open in this step: a loss, if an early one
            UnitDisabled();
            Assert.Equal((PhantomBrigade.Game.CombatOutcome.Defeat, true), (persistent.combatResolved.playerOutcome, persistent.combatResolved.early));
            state.Deactivate();
        }
    
        [Fact]
        public void NoTurnIsConfirmedWhereTheStepForbidsItAndTheClockHoldsDuringACutsceneAndKeepsItsTargetOnceRunning()
        {
            Scenario("core: {stepOnStart: briefing}\nsteps:\n  briefing: {core: {}}\n  fight: {core: {executionAllowed: true}}\n", "briefing");
            var systems = new global::Entitas.Systems()
                .Add(new SimulationTimeSystem(contexts))
                .Add(new TurnSystem(contexts));
            var combat = contexts.combat;
            var execution = CIViewCombatExecution.ins;
            // "briefing" does not allow execution, so the confirm leaves the turn at 0.
            execution.ConfirmExecution();
            Assert.Equal(0, combat.currentTurn.i);
            combat.ReplaceScenarioStepCurrent("fight");
            execution.ConfirmExecution(0); // at least one turn
            Assert.Equal(1, combat.currentTurn.i);

            // Three frames under a cutscene leave the clock at 0 even though turn 1 is confirmed.
            contexts.game.isCutsceneInProgress = true;
            for (int i = 0; i < 3; i++)
            {
                PlayerLoopRunner.Step(0.1f);
                systems.Execute();
            }
            contexts.game.isCutsceneInProgress = false;
            Assert.Equal(0f, combat.simulationTime.f);
            // A turn confirmed while the clock runs (at most 50 at once) moves no target.
            var times = Run(systems, t => { if (t > 2f && combat.currentTurn.i == 1) execution.ConfirmExecution(80); });
            Assert.Equal(51, combat.currentTurn.i);
            Assert.Equal(5f, times.Last(), 3);
            systems.DeactivateReactiveSystems();
        }

        [Fact]
        public void ATimedActionConfirmedPastThePlacementWindowIsNotPutOnTheActionAlreadyAtTheWindowsEnd()
        {
            // Placement is now allowed only up to 4 s into the 5 s turn.
            unit.Simulation("timeScaleMain: 1\nturnLength: 5\nmaxActionTimePlacement: 4\n");
            EquipmentData.Write("action", "sim_shield", "dataUI: {}\ndataCore: {trackType: Secondary, paintingType: Timing, duration: 1}\n");
            DataMultiLinker<DataContainerAction>.LoadData();
            // Takes 3.5 to 4.5 s on the Secondary track the new shield would use.
            Plan("sim_shield", 3.5f, 1f);
            contexts.combat.ReplaceUnitSelected(unit.combat.id.id);
            contexts.input.ReplaceSelectedAction("sim_shield");
            contexts.input.ReplaceCombatUIMode(PhantomBrigade.Input.Components.CombatUIModes.Time_Placement);
            // Selecting the unit and action and entering time placement mirrors the UI state the
            // placement call reads.
            contexts.combat.ReplacePredictionTimeTarget(4.8f); // the cursor near the turn's end

            // Clamped to 4, it would run 4 to 5 over the one planned at 3.5 to 4.5; moved past
            // that, it would start beyond the window, so it is not placed.
            Assert.False(CombatUIUtility.AttemptToFinishTimePlacement());
            // The unit still has only the one planned action, and the cursor target was pulled
            // back to the 4 s limit.
            Assert.Single(contexts.action.GetEntitiesWithActionOwner(unit.combat.id.id));
            Assert.Equal(4f, contexts.combat.predictionTimeTarget.f);
            // The selection is removed here because Dispose does not clear it.
            contexts.combat.RemoveUnitSelected();
            contexts.input.RemoveSelectedAction();
        }
    }
}
