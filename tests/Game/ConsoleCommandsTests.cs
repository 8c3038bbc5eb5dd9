/*
 * Drives the game host through typed console lines and checks its output. Commands from several
 * groups resolve by their typed names and answer with their own state checks. A pointer placed
 * over a province lets the capture-at-cursor command liberate that province once and refuse a
 * second capture.
 */
using System.IO;
using Xunit;

namespace Tests.Game
{
    public class ConsoleCommandsTests
    {
        [Fact]
        public void TypedCommandsReachTheCommandsMarkedWithoutAName()
        {
            // Each line is a command from a different group. Several run in a state where their
            // checks refuse them, and those refusals are what the asserts look for.
            var run = HostRun.Run("wait 1", "ui.List", "cr.EscapeCombat", "SaveGame name", "LoadGame \"\"",
                "data.ListMultiLinkerTypes", "mods.TestCommandInjection", "test-command");

            Assert.Equal(0, run.exitCode);
            Assert.Contains("views loaded:", run.output);
            Assert.Contains("- UI Root / CIViewPauseRoot (CIViewPauseRoot)", run.output);
            Assert.Contains("> cr.EscapeCombat\nCommand only available from the pre-combat state on the base", run.output);
            Assert.Contains("> SaveGame name\nDataManagerSave.CanSave check failed", run.output);
            Assert.Contains("filename cannot be empty", run.output);
            Assert.Contains("types inheriting from DataMultiLinker<T>:\n- DataMultiLinkerAction", run.output);
            Assert.Contains("Successfully executed test command using ConsoleCommandsMods.TestCommandImplementation", run.output);
            // None of the typed names went unresolved.
            Assert.DoesNotContain("No command found", run.output);
        }

        [Fact]
        public void CaptureAtCursorCapturesTheProvinceUnderThePointer()
        {
            // A player who has booted before starts a quick campaign and points at the second province's centre.
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            // Writes prefs that mark the first boot as complete, as a player who has booted before
            // would have.
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            // point 200 0 0 sets the pointer before capture-cursor is typed twice. The first
            // capture succeeds, and the second finds the province already held by the player.
            var run = HostRun.RunIn(root, "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "wait 1", "click CIViewPauseNew.buttonStartQuick", "wait 1",
                "click CIViewPauseNew.buttonContextStart", "wait 8", "point 200 0 0", "wait 1",
                "ow.ow.capture-cursor", "wait 1", "ow.ow.capture-cursor");

            Assert.Equal(0, run.exitCode);
            Assert.Contains("> ow.ow.capture-cursor\n: Province liberated!", run.output);
            Assert.Contains("> ow.ow.capture-cursor\nProvince with internal name province_01 is already captured by player", run.output);
        }
    }
}
