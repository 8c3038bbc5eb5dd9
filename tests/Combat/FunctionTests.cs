/*
 * Checks that functions named in scenario, status, action and composite data take effect when the
 * game's own systems and helpers call them. Field sets up one enemy tank in the shared contexts.
 * It writes a scenario through Campaign.Config and sets every declared state false and in scope,
 * with "start" as the current step. Evaluate runs the scenario state system once, in the
 * end-of-execution refresh context, with the two UI views it reads present, and returns the state
 * values. Each test releases its unit with using. Dispose here removes the scenario and area keys
 * the tests leave on the persistent context.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using Tests.Overworld;
using UnityEngine;
using Xunit;

namespace Tests.Combat
{
    /// <summary> Functions named in combat data, run by the game's own callers. </summary>
    [Collection("Combat")]
    public class FunctionTests : IDisposable
    {
        /// <summary>
        /// Shared by every test and never written to, because CombatUnit copies it into both halves
        /// of the stat cache.
        /// </summary>
        static readonly Dictionary<string, float> noStats = new Dictionary<string, float>();

        /// <summary>
        /// An enemy unit fielded in the start step of a scenario loaded from this YAML, with every
        /// state of the scenario in scope and false.
        /// </summary>
        static CombatUnit Field(string scenario)
        {
            // One socket, "core", with 100 hp, no barrier and hit weight 1. The faction,
            // participant and deployed flags below make it a fielded Invaders unit for the faction
            // checks to find.
            var unit = new CombatUnit("tank", noStats, ("core", 100f, 0f, 1));
            unit.persistent.AddFaction("Invaders");
            unit.persistent.isCombatParticipant = true;
            unit.persistent.isUnitDeployed = true;
            // The stepOnStart line is put in front, so each test's YAML only supplies steps and
            // states.
            Campaign.Config("scenario", "fn_scenario", "core: {stepOnStart: start}\n" + scenario);
            DataMultiLinker<DataContainerScenario>.LoadData();
            var contexts = CombatUnit.Contexts;
            contexts.persistent.ReplaceCombatScenarioKey("fn_scenario", 0);
            var values = new SortedDictionary<string, bool>();
            var scope = new Dictionary<string, ScenarioStateScopeMetadata>();
            // The keys come from the scenario as loaded, so each declared state gets both a false
            // value and a scope entry before the first evaluation.
            foreach (var key in DataMultiLinker<DataContainerScenario>.GetEntry("fn_scenario").statesProc.Keys)
            {
                values[key] = false;
                scope[key] = new ScenarioStateScopeMetadata();
            }
            contexts.combat.ReplaceScenarioStateValues(values);
            contexts.combat.ReplaceScenarioStateScope(scope);
            contexts.combat.ReplaceScenarioStepCurrent("start");
            return unit;
        }

        /// <summary> The state refresh at the end of a turn, with the views of the combat UI scene. </summary>
        static SortedDictionary<string, bool> Evaluate()
        {
            // The views are added to an inactive object so their obstruction lists are set before
            // activation runs their Unity startup callbacks.
            var ui = new GameObject("combat ui");
            ui.SetActive(false);
            ui.AddComponent<CIViewCombatAction>().obstructions = new List<CIObstruction>();
            ui.AddComponent<CIViewCombatScenarioStatus>().obstructions = new List<CIObstruction>();
            ui.SetActive(true);
            var system = new CombatScenarioStateSystem(CombatUnit.Contexts);
            // Queues the end-of-execution context, which the single Execute that follows handles,
            // as at the end of a turn.
            CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnExecutionEnd);
            system.Execute();
            UnityEngine.Object.DestroyImmediate(ui);
            // The static instances are cleared after the object is destroyed, so a later test does
            // not reach a destroyed view through them.
            CIViewCombatAction.ins = null;
            CIViewCombatScenarioStatus.ins = null;
            return CombatUnit.Contexts.combat.scenarioStateValues.s;
        }

        public void Dispose()
        {
            var persistent = CombatUnit.Contexts.persistent;
            if (persistent.hasCombatScenarioKey)
                persistent.RemoveCombatScenarioKey();
            if (persistent.hasCombatAreaKey)
                persistent.RemoveCombatAreaKey();
        }

        /// <summary>
        /// With no count rule, "present" needs at least one match; "cleared" asks for fewer than
        /// one. The one enemy gives (true, false).
        /// </summary>
        [Fact]
        public void StatesCountingEnemiesThroughTheirFunctionsFollowTheCountRuleOrAnyEnemyLeft()
        {
            using var unit = Field("steps:\n  start: {}\nstates:\n" +
                "  present: {functions: [!CombatUnitCountCheck {unitCheck: {faction: {key: Invaders}}}]}\n" +
                "  cleared: {functions: [!CombatUnitCountCheck {unitCheck: {faction: {key: Invaders}, count: {check: Less, value: 1}}}]}\n");
            var values = Evaluate();
            Assert.Equal((true, false), (values["present"], values["cleared"]));
            // Wrecked, the unit stays in the contexts but drops out of both counts, so the pair
            // flips to (false, true).
            unit.persistent.isWrecked = true;
            values = Evaluate();
            Assert.Equal((false, true), (values["present"], values["cleared"]));
        }

        [Fact]
        public void UnitCheckOfAStateMatchesOnlyUnitsThatPassItsFunctions()
        {
            // The state matches Invaders units only if the unit check function also passes, here
            // requiring the boss tag.
            using var unit = Field("steps:\n  start: {}\nstates:\n  boss:\n    unitChecks:\n    - faction: {key: Invaders}\n" +
                "      functions: [!CombatUnitCheck {unitCheck: {tags: {boss: true}}}]\n");
            Assert.False(Evaluate()["boss"]);
            // The tag goes on the combat twin; that is where the check is expected to find it.
            unit.combat.AddUnitScenarioTags(new HashSet<string> { "boss" });
            Assert.True(Evaluate()["boss"]);
        }

        [Fact]
        public void StatusStartEffectsRunOnlyOnUnitsPassingTheirUnitCheck()
        {
            using var unit = new CombatUnit("tank", noStats, ("core", 100f, 0f, 1));
            // fn_marked has no effects of its own; its presence only shows whether the start
            // effect of fn_enraged ran.
            Campaign.Config("unit_status", "fn_marked", "hidden: true\n");
            Campaign.Config("unit_status", "fn_enraged", "hidden: true\neffectsOnStart:\n" +
                "- triggerCheckUnit: [!CombatUnitCheck {unitCheck: {tags: {boss: true}}}]\n" +
                "  functionsOnHost: [!CombatUnitStatusAdd {key: fn_marked}]\n");
            DataMultiLinker<DataContainerUnitStatus>.LoadData();
            // The test holds on to this list and clears it below to drop fn_enraged before adding
            // it a second time.
            var statuses = new List<UnitStatusState>();
            unit.combat.AddUnitStatusStates(statuses);

            // The unit has no boss tag yet, so the trigger check fails: fn_enraged is added but
            // fn_marked is not.
            UnitStatusUtility.AddStatus(unit.combat, "fn_enraged", UnitStatusSource.Function);
            Assert.True(UnitStatusUtility.IsStatusPresent(unit.combat, "fn_enraged"));
            Assert.False(UnitStatusUtility.IsStatusPresent(unit.combat, "fn_marked"));
            statuses.Clear();
            unit.combat.AddUnitScenarioTags(new HashSet<string> { "boss" });
            UnitStatusUtility.AddStatus(unit.combat, "fn_enraged", UnitStatusSource.Function);
            Assert.True(UnitStatusUtility.IsStatusPresent(unit.combat, "fn_marked"));
        }

        [Fact]
        public void ActionWhoseValidationWantsARetreatIsAvailableOnlyInAStepOfferingOne()
        {
            // Only step "start" offers a retreat, tied to state "exit"; "hold" offers none.
            using var unit = Field("steps:\n  start: {retreat: {stateKey: exit}}\n  hold: {}\n");
            Campaign.Config("combat_area", "fn_area", "locations:\n  exit_zone: {}\n");
            Campaign.Config("action", "fn_retreat", "dataUI: {}\ndataCore: {functionsOnValidation: [!CombatActionRetreatAvailable {}]}\n");
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            DataMultiLinker<DataContainerAction>.LoadData();
            var contexts = CombatUnit.Contexts;
            contexts.persistent.ReplaceCombatAreaKey("fn_area");
            // Binds state "exit" to the location exit_zone, which the area fn_area declares, so
            // the retreat in "start" has a place to go.
            contexts.combat.ReplaceScenarioStateLocations(new SortedDictionary<string, string> { ["exit"] = "exit_zone" });
            var retreat = DataMultiLinker<DataContainerAction>.GetEntry("fn_retreat");

            // The validation function passes in "start" and fails once the current step is "hold".
            Assert.True(DataHelperAction.IsAvailable(retreat, unit.persistent));
            contexts.combat.ReplaceScenarioStepCurrent("hold");
            Assert.False(DataHelperAction.IsAvailable(retreat, unit.persistent));
        }

        [Fact]
        public void LegContactOfACompositeUnitSchedulesItsStrikeAtTheContactPoint()
        {
            using var unit = new CombatUnit("tank", noStats, ("core", 100f, 0f, 1));
            Campaign.Config("combat_strike", "fn_strike", "firings: []\n");
            Campaign.Config("unit_composite", "fn_walker", "events:\n  eventsSpatial:\n    leg_contact:\n" +
                "    - functionsSpatial: [!CombatStrikeAdd {key: fn_strike}]\n");
            DataMultiLinker<DataContainerCombatStrike>.LoadData();
            DataMultiLinker<DataContainerUnitComposite>.LoadData();
            var strikes = new GameObject("strikes").AddComponent<CombatStrikeHelper>();
            // The test expects the strike to start at this prediction time: 4 s, not the
            // simulation time of 0.
            CombatUnit.Contexts.combat.ReplacePredictionTime(4f); // planning, 4 s ahead
            unit.combat.AddUnitCompositeLink("fn_walker_0", "fn_walker", "leg");
            // A 90° turn about y points the unit's forward (+z) along +x. The strike's direction
            // is expected to follow the unit's facing, and its origin the contact point.
            unit.combat.ReplaceRotation(Quaternion.Euler(0f, 90f, 0f));

            CombatUnitDirectorTurnSystem.EvaluateLegContact(unit.combat.id.id, new Vector3(5f, 0f, 2f));
            var strike = Assert.Single(strikes.GetPlannedStrikes());
            Assert.Equal(("fn_strike", 4f), (strike.blueprintKey, strike.startTime));
            Assert.Equal(new Vector3(5f, 0f, 2f), strike.positionOrigin);
            // Compared within a tolerance because the rotated vector carries float error.
            Assert.True(Vector3.Distance(Vector3.right, strike.directionOrigin) < 0.001f);
            UnityEngine.Object.DestroyImmediate(strikes.gameObject);
            // Reset so later tests do not find the destroyed helper.
            CombatStrikeHelper.ins = null;
        }

        [Fact]
        public void RemovingATriggerListenerEndsItsTriggerEntityButKeepsTheObjectItSitsOn()
        {
            var combat = CombatUnit.Contexts.combat;
            var part = new GameObject("fn_part");
            part.AddComponent<BoxCollider>();
            var listener = part.AddComponent<PhantomBrigade.Combat.CombatTriggerListener>();
            listener.linkToParent = false;
            // One frame lets the listener register a combat entity whose tracked transform is the
            // object's.
            PlayerLoopRunner.Step(0f);
            var trigger = Assert.Single(combat.GetEntities(),
                e => e.hasTrackedTransform && e.trackedTransform.t == part.transform);

            UnityEngine.Object.Destroy(listener);
            // Object.Destroy is deferred until after the current frame, so two frames are stepped
            // before the trigger entity is checked.
            PlayerLoopRunner.Step(0f);
            PlayerLoopRunner.Step(0f);
            Assert.True(trigger.isDestroyed);
            Assert.True(part != null && part.GetComponent<BoxCollider>() != null);
            UnityEngine.Object.DestroyImmediate(part);
        }
    }
}
