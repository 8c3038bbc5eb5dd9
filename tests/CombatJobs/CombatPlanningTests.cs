using System.IO;
using System.Linq;
using Tests.Game;
using Xunit;

namespace Tests.CombatJobs
{
    // The player's side of combat through the start (host/): orders given on the combat screens' buttons, the turn
    // confirmed and executed, and the way out of combat.
    public class CombatPlanningTests
    {
        // From the main menu of a player who has booted before, the quick start, the skirmish on the intro site
        // briefed and deployed, and the intro over.
        private static readonly string[] IntoCombat =
        {
            "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
            "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
            "ow.load-scenario skirmish", "wait 4",
            "click CIViewBaseBriefingNavRight.button", "wait 1",
            "click CIViewBaseBriefingNavRight.button", "wait 1",
            "click CIViewDialogConfirmation.buttonConfirm", "wait 16",
        };

        private static string Player()
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            return root;
        }

        private static HostRun.Result Run(params string[] lines) => RunIn(Player(), IntoCombat.Concat(lines).ToArray());

        private static HostRun.Result RunIn(string root, params string[] lines)
        {
            var run = HostRun.RunIn(root, lines.Append("quit").ToArray());
            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            return run;
        }

        [Fact]
        public void TheWeaponAimedAtTheRaiderWithThePointerFiresWhenTheTurnIsExecutedAndTheSecondaryButtonStepsBackFromTheMovesPath()
        {
            // The weapon's time placed on the timeline, the pointer resting on the raider's overlay and its primary button
            // pressed: the fire action is planned on the raider. A move's destination is the pointer's spot in the level
            // (README); the secondary button steps back from its path (Esc opens the pause menu: the UI reads input first).
            var run = Run(
                "click CIViewCombatAction.dockButtonPool[0].button", "wait 1", // fire
                "click CIViewCombatTimeline.buttonTimeline", "wait 1", // its time placed: targeting a unit
                "point CIHelperOverlays.overlays[39].button", "wait 1", // the raider's overlay (C-ID 39)
                "key Mouse0", "wait 1",
                "click CIViewCombatAction.dockButtonPool[1].button", "wait 1", // move: painting its path
                "key Mouse1", "wait 1",
                "click CIViewCombatExecution.buttonSimulate", "wait 8");

            Assert.Contains("Combat unit created: C-ID 39 for unit_raider", run.output);
            Assert.Contains("actions_planned: 1,", run.output); // the targeting creates the action only on a unit targeted
            Assert.Matches(@"friendly_intended_hit_rate: (1|0\.\d+),", run.output); // its gun's shots hit the raider
            Assert.Matches("\"time_combat_rt_execution\":[1-9]", run.output);
        }

        [Fact]
        public void TheMovesPathPaintedToThePointersSpotInTheLevelIsPlannedAndWalkedWhenTheTurnIsExecuted()
        {
            // The combat camera's default preset, the move's path painted from the unit at (6, 3, 3) to the pointer's spot
            // in the level (the cursor glides there within a second) and placed with the primary button.
            var run = Run(
                "cm.camera.preset.default",
                "click CIViewCombatAction.dockButtonPool[1].button", "point 6 3 12", "wait 1", // move: painting its path
                "key Mouse0", "wait 1",
                "click CIViewCombatExecution.buttonSimulate", "wait 8");

            Assert.Contains("actions_planned: 1,", run.output);
            Assert.Contains("move_distance: 9,", run.output); // the path: three cells of the level
        }

        [Fact]
        public void RetreatPlannedOnTheActionBarAndTimelineEndsTheCombatBackInTheOverworld()
        {
            // A first turn without orders (its confirmation), then the retreat in the second: the skirmish's retreat is a
            // defeat in every turn, not only before its state was first evaluated.
            var run = Run(
                "click CIViewCombatExecution.buttonSimulate", "wait 1",
                "click CIViewDialogConfirmation.buttonConfirm", "wait 8",
                "click CIViewCombatAction.dockButtonPool[2].button", "wait 1", // retreat (after fire and move)
                "click CIViewCombatTimeline.buttonTimeline", "wait 1", // its time: the turn's start
                "click CIViewCombatExecution.buttonSimulate", "wait 8",
                "click CIViewCombatEnd.buttonContinue", "wait 10",
                "click CIViewDebriefingSalvage.buttonConfirm", "wait 2");

            Assert.Matches(@"CombatActionEvent \| OnRetreat \| C-ID \d+", run.output);
            Assert.Contains("Triggering combat outcome Defeat early: all friendly units retreated!", run.output);
            Assert.Contains("Ending combat with outcome Defeat | Early: True", run.output);
            Assert.Contains("Processing defeat consequences", run.output);
            Assert.Matches(@"Enabling state overworld[\s\S]*Trying to open debriefing/salvage view for source site_intro", run.output);
            Assert.Matches(@"Repair status derived from parts \| Unit unit_00 ", run.output); // the retreated unit kept
        }

        [Fact]
        public void TheIntroSiteOffersItsCombatOnContactAndTheOfferAcceptedLeadsIntoCombatAndBack()
        {
            // From a quick start, the base ordered by the pointer on the intro site (known, its view's trigger there) and the
            // secondary button, time on, the event offered on time taken.
            var run = RunIn(Player(),
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
                "point 150 0 -50", "wait 1", "key Mouse1", "wait 1",
                "click CIViewOverworldRoot.buttonTime3x", "wait 2",
                "click CIViewOverworldEvent.optionInstances[0].button", "wait 1",
                "click CIViewOverworldRoot.buttonTime3x", "wait 10",
                "click CIViewOverworldEvent.optionInstances[0].button", "wait 4", // attack
                "click CIViewBaseBriefingNavRight.button", "wait 1",
                "click CIViewBaseBriefingNavRight.button", "wait 1",
                "click CIViewDialogConfirmation.buttonConfirm", "wait 12",
                "cm.scenario.victory", "wait 2",
                "click CIViewCombatEnd.buttonContinue", "wait 10",
                "click CIViewDebriefingSalvage.buttonConfirm", "wait 1",
                "click CIViewDialogConfirmation.buttonConfirm", "wait 3");

            Assert.DoesNotContain("Failed to attach asset to overworld entity site_intro", run.output);
            Assert.Contains("Entering event site_attack at step start | Target: site_intro", run.output);
            Assert.Matches(@"Starting combat from event site_attack, base squad_mobilebase \(P-ID \d+\), target site_intro \(P-ID \d+\) \| Scenario: skirmish", run.output);
            Assert.Contains("Standard combat loading routine | Scenario skirmish, area area_field", run.output);
            Assert.Contains("Ending combat with outcome Victory", run.output);
            Assert.Contains("Attempting to transfer salvage from site_intro", run.output);
        }
    }
}
