using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Game;
using Xunit;

namespace Tests.CombatJobs
{
    // What the shots do through the start (host/): the player's gun aimed at the raider and the turn executed, the hits'
    // damage and stagger, and what the hit pilot and unit carry home.
    public class CombatHitsTests
    {
        // The quick start's skirmish briefed and deployed, the fire action planned on the raider (C-ID 39) and executed.
        private static readonly string[] FireOnTheRaider =
        {
            "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
            "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
            "ow.load-scenario skirmish", "wait 4",
            "click CIViewBaseBriefingNavRight.button", "wait 1",
            "click CIViewBaseBriefingNavRight.button", "wait 1",
            "click CIViewDialogConfirmation.buttonConfirm", "wait 16",
            "click CIViewCombatAction.dockButtonPool[0].button", "wait 1",
            "click CIViewCombatTimeline.buttonTimeline", "wait 1",
            "point CIHelperOverlays.overlays[39].button", "wait 1",
            "key Mouse0", "wait 1",
            "click CIViewCombatExecution.buttonSimulate", "wait 10",
        };

        private static HostRun.Result Run(params string[] lines) => RunPlanned(FireOnTheRaider.Concat(lines));

        private static HostRun.Result RunPlanned(IEnumerable<string> lines)
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            var run = HostRun.RunIn(root, lines.Append("quit").ToArray());
            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            return run;
        }

        [Fact]
        public void ThePlayersGunDestroysTheRaiderAndTheRaidersHitsStaggerThePlayersUnit()
        {
            // Friendly damage blocked before the turn runs, so that no amount of stagger crashes the unit (a crash clears
            // the stagger) however many of the raider's shots land; then the selected (player's) unit's stagger read.
            var run = RunPlanned(FireOnTheRaider.SkipLast(2).Append("cm.player.godmode true").Concat(FireOnTheRaider.TakeLast(2)).Append("cm.stagger.apply 0"));

            Assert.Matches(@"Pilot pilot_00 \(P-ID \d+\) in unit unit_00 \(P-ID \d+\) is responsible for core detonation takedown of unit unit_raider", run.output);
            Assert.DoesNotContain("automatically ejected pilot", run.output); // not its own heat
            Assert.Contains("Ending combat with outcome Victory", run.output);
            Assert.Matches(@"Done\. Stagger set to (0\.\d*[1-9]|[1-9])", run.output);
        }

        [Fact]
        public void TheHitPilotsInjuryAndTheUnitsDamageAreCarriedHome()
        {
            var run = Run(
                "click CIViewCombatEnd.buttonContinue", "wait 10",
                "click CIViewDebriefingSalvage.buttonConfirm", "wait 1",
                "click CIViewDialogConfirmation.buttonConfirm", "wait 3",
                "QuickSave", "wait 2");

            Assert.Matches(@"Repair status derived from parts \| Unit unit_00 \(P-ID \d+\) \| Normalized EHP is 0\.\d+ .*requires repairs", run.output);
            using var save = ZipFile.OpenRead(Path.Combine(run.persistent, "Saves", "autosave_quicksave", "data.zip"));
            string Read(string name) => new StreamReader(save.GetEntry(name).Open()).ReadToEnd();
            float health = float.Parse(Regex.Match(Read("Pilots/pilot_00.yaml"), @"\nhealth: ([\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(health, 1f, 99.9f);
            Assert.Matches(@"integrity: 0\.\d+", Read("Units/unit_00.yaml"));
        }
    }
}
