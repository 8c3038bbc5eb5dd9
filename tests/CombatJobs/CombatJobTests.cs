using System.IO;
using Tests.Game;
using Xunit;

namespace Tests.CombatJobs
{
    // The combat job runs the start (host/) from the quick start's overworld into combat and back, with typed lines.
    public class CombatJobTests
    {
        [Fact]
        public void ScenarioOnTheIntroSiteIsBriefedDeployedLoadedWonAndItsSalvageTakenHome()
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            var run = HostRun.RunIn(root,
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
                "ow.load-scenario skirmish", "wait 4",
                "click CIViewBaseBriefingNavRight.button", "wait 1", // the squad
                "click CIViewBaseBriefingNavRight.button", "wait 1", // deploy
                "click CIViewDialogConfirmation.buttonConfirm", "wait 8",
                "cm.scenario.victory", "wait 2",
                "click CIViewCombatEnd.buttonContinue", "wait 10",
                "click CIViewDebriefingSalvage.buttonConfirm", "wait 1",
                "click CIViewDialogConfirmation.buttonConfirm", "wait 3",
                "quit");

            Assert.Equal(0, run.exitCode);
            Assert.Contains("Standard combat loading routine | Scenario skirmish, area area_field", run.output);
            Assert.Contains("1 player units fielded to spawn group player", run.output);
            Assert.Matches(@"Combat unit created: C-ID \d+ for unit_raider", run.output);
            Assert.Contains("Ending combat with outcome Victory", run.output);
            Assert.Contains("Attempting to transfer salvage from site_intro", run.output);
            Assert.Contains(": +20", run.output); // the site's supplies
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
        }

        [Fact]
        public void TurnsRunOnTheSimulationClockAndTheRaidersFireDestroysThePlayersIdleUnit()
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            var run = HostRun.RunIn(root,
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
                "ow.load-scenario skirmish", "wait 4",
                "click CIViewBaseBriefingNavRight.button", "wait 1",
                "click CIViewBaseBriefingNavRight.button", "wait 1",
                "click CIViewDialogConfirmation.buttonConfirm", "wait 12",
                "cm.execute_by_turns 1", "wait 8", // the player gives no orders; the AI plans the raider's move and fire each turn
                "cm.execute_by_turns 1", "wait 8",
                "quit");

            Assert.Equal(0, run.exitCode);
            Assert.Contains("Current turn: 0 | Turns advanced: 1", run.output);
            Assert.Contains("Current turn: 1 | Turns advanced: 1", run.output);
            // The raider's shots hit the player's unit (the combat stats' share of its projectiles that hit their target),
            // under its heat limit, until the unit's part is destroyed: the defeat rule (no friendly unit left) is met.
            Assert.Matches(@"enemy_intended_hit_rate: (1|0\.\d+),", run.output);
            Assert.DoesNotContain("automatically ejected pilot", run.output);
            Assert.Matches(@"Pilot pilot \(P-ID \d+\) in unit unit_raider \(P-ID \d+\) is responsible for core detonation takedown of unit unit_00", run.output);
            Assert.Contains("Ending combat with outcome Defeat | Early: False", run.output);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
        }
    }
}
