using Xunit;

namespace Tests.Game
{
    public class ConsoleCommandsTests
    {
        [Fact]
        public void TypedCommandsReachTheCommandsMarkedWithoutAName()
        {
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
            Assert.DoesNotContain("No command found", run.output);
        }
    }
}
