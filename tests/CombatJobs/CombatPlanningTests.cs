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

        private static HostRun.Result Run(params string[] lines)
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            var run = HostRun.RunIn(root, IntoCombat.Concat(lines).Append("quit").ToArray());
            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            return run;
        }

        [Fact]
        public void RetreatPlannedOnTheActionBarAndTimelineEndsTheCombatBackInTheOverworld()
        {
            var run = Run(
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
        }
    }
}
