using Xunit;

namespace Tests.Game
{
    // Tests that run every frame phase over the game's shared static state run alone.
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection { }

    // The start runs in its own process (tests/Game/HostRun.cs), as the README's command runs it.
    public class StartupTests
    {
        [Fact]
        public void TheStartReachesTheMainMenuRunsTypedCommandsAndQuitsCleanly()
        {
            var run = HostRun.Run(
                "wait 2",
                "ow.ls",
                "foo.bar",
                "cm.scenario.victory",
                "quit");

            Assert.Equal(0, run.exitCode);
            Assert.Contains("Enabling state mainmenu", run.output);
            Assert.Matches(@"\d+ scenarios found", run.output);
            Assert.Contains("No command found with the name 'foo.bar'", run.output);
            Assert.Contains("Command only available from combat", run.output);
        }

        [Fact]
        public void EachStartCountsOneMoreSessionThanTheRunsBefore()
        {
            string root = HostRun.NewFolder();
            HostRun.RunIn(root, "quit");
            var second = HostRun.RunIn(root, "quit");
            Assert.Contains("SID: 2", second.output);
        }
    }
}
