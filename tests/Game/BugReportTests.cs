/*
 * Runs the game host in its own process with a copied save and scripted clicks. From the output it
 * checks that exactly one bug report is assembled, with its comment, system details, and log and
 * save attachments. It also checks that starting a new game afterwards records the new_game
 * achievement and the campaign-start table entry.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Game
{
    public class BugReportTests
    {
        /// <summary>
        /// CallerFilePath supplies this source file's path; two folders up from tests/Game is the
        /// repository root.
        /// </summary>
        private static string Repository([System.Runtime.CompilerServices.CallerFilePath] string source = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));
        }

        [Fact]
        public void TheReportGoesToTheWebRequestStandInAndTheNewGameAchievementIsKept()
        {
            // A player with a save from an earlier session, which the report attaches.
            string root = HostRun.NewFolder();
            // Copying the quickstart save's YAML files under Persistent/Saves/earlier, keeping
            // their subfolders, gives the run a save from an earlier session.
            string source = Path.Combine(Repository(), "data", "Configs", "Saves", "save_internal_quickstart");
            foreach (string file in Directory.GetFiles(source, "*.yaml", SearchOption.AllDirectories))
            {
                string target = Path.Combine(root, "Persistent", "Saves", "earlier", Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // The first submit comes before any comment is typed, and the second follows the typed
            // comment; each is followed by a confirmation click. The run ends by starting a quick
            // campaign and waiting for it.
            var run = HostRun.RunIn(root, "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseFooter.buttonOpenReporter", "wait 0.5",
                "click CIViewReporter.buttonSubmit", "wait 0.5", "click CIViewDialogConfirmation.buttonConfirm",
                "type CIViewReporter.input The mech fell through the floor", "wait 0.5",
                "click CIViewReporter.buttonSubmit", "wait 0.5", "click CIViewDialogConfirmation.buttonConfirm", "wait 1",
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8");

            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            // Submit is unavailable until a comment is typed, so one report is sent.
            Assert.Single(Regex.Matches(run.output, "Uploading BugTools report:"));
            // The report's text opens with the typed comment, then has lines for IDs, runtime, OS
            // and CPU, in that order.
            Assert.Matches(@"Uploading BugTools report:\nThe mech fell through the floor\.\n\nIDs: .*\nRuntime: .*\nOS: .*\nCPU: ", run.output);
            Assert.Matches(@"Web request not sent \(no connection is made\): POST https://bugreporter\.example/pb\n- comment: The mech fell through the floor\.\n", run.output);
            // The [1-9]\d* pattern requires a non-zero byte count for each attachment.
            Assert.Matches(@"- log_file: file pb_log_\S+\.txt \(text/plain, [1-9]\d* bytes\)", run.output);
            Assert.Matches(@"- save_file: file savefile-\S+\.zip \(application/zip, [1-9]\d* bytes\)", run.output);
            // The achievement comes from the quick campaign started at the end of the run, not
            // from the report.
            Assert.Contains("Steam | Achievement unlocked, kept in memory: new_game", run.output);
            Assert.Contains("- table: PB_CampaignStart", run.output);
        }
    }
}
