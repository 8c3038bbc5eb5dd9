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
        public void TheStartRunsTheStartScreensIntoTheMainMenuTakesTypedLinesAndQuitsCleanly()
        {
            var run = HostRun.Run(
                "wait 3",
                "click CIViewSplashScreen.buttonContinue",
                "wait 3",
                "click CIViewPauseBoot.buttonEscapeToOptions",
                "wait 3",
                "click CIViewPauseRoot.buttonSave",
                "click CIViewPauseRoot.buttonExitToMenu",
                "click CIViewPauseRoot.buttonNewGame",
                "wait 1",
                "click CIViewPauseOptions.buttonApply",
                "click CIViewPauseRoot.buttonOptions",
                "wait 1",
                "click CIViewPauseOptions.buttonApply",
                "ow.ls",
                "foo.bar",
                "cm.scenario.victory",
                "quit");

            Assert.Equal(0, run.exitCode);
            Assert.Contains("Enabling state mainmenu", run.output);
            Assert.Contains("triggering first time boot flow", run.output);
            // The main menu holds no button of a running campaign's.
            Assert.Contains("click CIViewPauseRoot.buttonSave: the button is not shown (buttonSave is hidden)", run.output);
            Assert.Contains("click CIViewPauseRoot.buttonExitToMenu: the button is not shown (buttonExitToMenu is hidden)", run.output);
            // The options screen is closed by the new game screen, then opened by its button.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.output, @"click CIViewPauseOptions\.buttonApply: the button is not shown"));
            Assert.Matches(@"\d+ scenarios found", run.output);
            Assert.Contains("No command found with the name 'foo.bar'", run.output);
            Assert.Contains("Command only available from combat", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            Assert.DoesNotContain("[Exception]", run.output);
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
