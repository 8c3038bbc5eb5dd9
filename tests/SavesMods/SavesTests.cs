/*
 * Tests the save and load screens end to end across two runs of the game in one root. A
 * player-prefs file marks the first boot as done, so the shared Menu only has to pass the splash
 * screen to reach the main menu. A small mod library adds a console command that prints the save
 * screen's warning label. Run wraps every game run in the same failure checks. Saved opens a
 * single entry of a save's data.zip, so saves can be compared by content and by the campaign time
 * that Time extracts.
 */
using System.IO;
using System.IO.Compression;
using Tests.Game;
using Xunit;

namespace Tests.SavesMods
{
    public class SavesTests
    {
        private static readonly string[] Menu = { "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3" };

        /// <summary>
        /// Puts Menu before the given steps, then fails on a nonzero exit code, any logged
        /// exception or error, or a missing text key under ui_pause/.
        /// </summary>
        private static HostRun.Result Run(string root, params string[] lines)
        {
            var run = HostRun.RunIn(root, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(Menu, lines)));
            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            Assert.DoesNotContain("Can't find text ui_pause/", run.output);
            return run;
        }

        /// <summary>
        /// Each save is stored as Saves/&lt;name&gt;/data.zip; ZipArchive.GetEntry returns null for
        /// a missing entry, so an absent file fails the test with an exception instead of returning
        /// empty text.
        /// </summary>
        private static string Saved(string persistent, string save, string entry)
        {
            using var zip = ZipFile.OpenRead(Path.Combine(persistent, "Saves", save, "data.zip"));
            using var reader = new StreamReader(zip.GetEntry(entry).Open());
            return reader.ReadToEnd();
        }

        // A mod's command printing the save page's warning, as the player reads it.
        private const string reader = @"
public class WarningModLink : PhantomBrigade.Mods.ModLink { }

public static class WarningCommands
{
    [QFSW.QC.Command(""testmod.warning"")]
    public static void Print() => QFSW.QC.QuantumConsole.Instance.LogToConsole(""Save warning: "" + CIViewPauseSave.ins.saveInfoHelper.labelWarning.text);
}";

        // The campaign's time in a save's world.
        private static string Time(string world) => System.Text.RegularExpressions.Regex.Match(world, @"(?m)^time: [^\r\n]*").Value;

        [Fact]
        public void ASaveWrittenOnItsScreenIsListedLoadedBackAfterARestartAndDeleted()
        {
            // A player who has booted before, so the main menu opens after the start screens.
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            // Sets the first-boot flag, so the start goes straight to the main menu.
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            string mod = Path.Combine(root, "Persistent", "Mods", "reader");
            ModsTests.Write(mod, "metadata.yaml", "id: reader\nver: 1.0\nincludesLibraries: true\n");
            Directory.CreateDirectory(Path.Combine(mod, "Libraries"));
            // The warning mod is built with the mods test's helpers into this root's Mods folder.
            ModsTests.Compile(reader, Path.Combine(mod, "Libraries", "Reader.dll"));

            // Saved on the save screen at the start (an empty name refused with its warning); time then runs, a quick save
            // is made, time runs on and the quick load brings back the quick save's time, which the typed save keeps.
            var first = Run(root,
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
                "click CIViewOverworldNav.buttonPause", "click CIViewPauseRoot.buttonSave", "wait 1",
                "type CIViewPauseSave.inputSaveName", "click CIViewPauseSave.inputSaveName", "click CIViewPauseSave.saveInfoHelper.buttonConfirm", "wait 1", "testmod.warning",
                "type CIViewPauseSave.inputSaveName kept", "wait 1",
                "click CIViewPauseRoot.buttonBack", "click CIViewPauseRoot.buttonBack", "wait 1",
                "click CIViewOverworldRoot.buttonTime3x", "wait 3", "click CIViewOverworldRoot.buttonTimePause", "QuickSave",
                "click CIViewOverworldRoot.buttonTime3x", "wait 2", "QuickLoad", "wait 8", "SaveGame typed", "wait 1");
            // The name field was typed empty and then confirmed, so the save was refused and the
            // warning label held this text.
            Assert.Contains("Save warning: Enter a name for the save", first.output);
            // QuickSave writes under the fixed name autosave_quicksave.
            Assert.Contains("using save name autosave_quicksave", first.output);
            Assert.Contains("provinceCurrent: province_00", File.ReadAllText(Path.Combine(first.persistent, "Saves", "kept", "metadata.yaml")));
            string timeQuick = Time(Saved(first.persistent, "autosave_quicksave", "world.yaml"));
            // Time ran at 3x for about three seconds before the pause and quick save, so the quick
            // save's time should be past zero.
            Assert.NotEqual("time: 0", timeQuick);
            // Time ran for two more seconds after the quick save, so the typed save can match the
            // quick save's time only if the quick load brought that time back.
            Assert.Equal(timeQuick, Time(Saved(first.persistent, "typed", "world.yaml")));

            // After a restart the load screen lists the save and loads it back; a save is deleted from it.
            var second = Run(root,
                "click CIViewPauseRoot.buttonLoad", "wait 1", "click CIViewPauseLoad.saveInstances[kept].buttonBody", "wait 1",
                "click CIViewPauseLoad.saveInfoHelper.buttonConfirm", "wait 1", "click CIViewDialogConfirmation.buttonConfirm", "wait 8",
                "SaveGame again", "wait 1",
                "click CIViewOverworldNav.buttonPause", "click CIViewPauseRoot.buttonLoad", "wait 1", "click CIViewPauseLoad.saveInstances[typed].buttonBody", "wait 1",
                "click CIViewPauseLoad.saveInfoHelper.buttonSecondary", "wait 1", "click CIViewDialogConfirmation.buttonConfirm", "wait 1");
            // After the restart, the kept save was picked on the load screen, confirmed and
            // loaded.
            Assert.Contains("using save name kept", second.output);
            // The save named again is written right after kept is loaded, so its squad, unit,
            // pilot, province and core entries must equal kept's as text.
            foreach (string entry in new[] { "OverworldEntities/squad_mobilebase.yaml", "Units/unit_00.yaml", "Pilots/pilot_00.yaml", "OverworldProvinces/province_00.yaml", "core.yaml" })
                Assert.Equal(Saved(second.persistent, "kept", entry), Saved(second.persistent, "again", entry));
            Assert.Equal(Time(Saved(second.persistent, "kept", "world.yaml")), Time(Saved(second.persistent, "again", "world.yaml")));
            // The secondary button on the typed save, confirmed in the dialog, removes that save's
            // whole folder.
            Assert.False(Directory.Exists(Path.Combine(second.persistent, "Saves", "typed")));
        }
    }
}
