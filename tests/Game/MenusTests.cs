/*
 * Drives the built game in a child process through HostRun, using scripted input lines (wait,
 * click, key, point, type, quit), and checks both its log output and the files it writes to the
 * user folder. The local RunIn wrapper fails a test on a nonzero exit code or any logged exception
 * or error, so each scripted run must end cleanly. The save list test instead builds a row
 * in-process and fills it directly.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    // The first-run screen's pages and the pause menu, through the start (tests/Game/HostRun.cs); a save list row, filled directly.
    public class MenusTests
    {
        private static HostRun.Result RunIn(string root, params string[] lines)
        {
            var run = HostRun.RunIn(root, lines);
            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            return run;
        }

        [Fact]
        public void TheFirstRunPagesSetTheLanguageTheBrightnessAndTheScalingThenStartTheGame()
        {
            // The pointer rests at the screen's corner, left of the brightness bar: a click there is its lowest value.
            var run = RunIn(HostRun.NewFolder(),
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseBoot.buttonNavRight", "wait 2",
                "click CIViewPauseBoot.languageButtons[0].button", "click CIViewPauseBoot.buttonNavRight", "wait 3", // Deutsch, applied on leaving
                "click CIViewPauseBoot.barBrightness", "click CIViewPauseBoot.buttonNavRight", "wait 2",
                "click CIViewPauseBoot.scalingButtons[0].button", "click CIViewPauseBoot.buttonStart", "wait 3", // large
                "quit");

            // The absence of this phrase is taken to mean that every scripted click found its
            // button.
            Assert.DoesNotContain("the button is not shown", run.output);
            // Each page's choice is checked in the log and then again in options.yaml, so each
            // setting must be both applied and written to disk.
            Assert.Contains("Loaded localization Deutsch with 3 sectors", run.output);
            Assert.Contains("Applying option graphics_filter_brightness | Mode: Slider | Value: -1.00", run.output);
            Assert.Contains("Applying option display_ui_scaling | Mode: String | Value: 720", run.output);
            Assert.Contains("using save name save_internal_newgame", run.output);
            string options = File.ReadAllText(Path.Combine(run.persistent, "Settings", "options.yaml"));
            Assert.Contains("game_language: Deutsch", options);
            Assert.Contains("graphics_filter_brightness: -1.00", options);
            Assert.Contains("display_ui_scaling: 720", options);
        }

        [Fact]
        public void EscapeInACampaignOpensThePauseMenuItsDifficultySliderSetsTheValueTheCampaignSaves()
        {
            string root = HostRun.NewFolder();
            // Writing first_time_boot_complete into PlayerPrefs.json beforehand lets this run go
            // from the splash screen to the root menu, rather than to the first-run pages the test
            // above goes through.
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");

            // The slider clicked with the pointer left of it: its lowest value, 0; then saved on the save page.
            var run = RunIn(root,
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "click CIViewPauseNew.buttonStartQuick", "click CIViewPauseNew.buttonContextStart", "wait 8",
                "key Escape", "wait 1", "point CIViewPauseRoot.buttonExitToMenu",
                "click CIViewPauseRoot.buttonDifficulty", "wait 1",
                "click CIViewPauseDifficulty.settingInstances[combat_damage_incoming].sliderBar",
                "click CIViewPauseRoot.buttonSave", "wait 1", "type CIViewPauseSave.inputSaveName paused", "wait 1",
                "quit");

            Assert.DoesNotContain("the button is not shown", run.output);
            Assert.Contains("Applying difficulty setting combat_damage_incoming | Mode: Slider | Value: 0.00", run.output);
            // The save named paused is a zip archive. Its difficulty.yaml must hold the slider's
            // value, showing that the pause menu setting reached the saved campaign.
            using var zip = ZipFile.OpenRead(Path.Combine(run.persistent, "Saves", "paused", "data.zip"));
            using var reader = new StreamReader(zip.GetEntry("difficulty.yaml").Open());
            Assert.Contains("combat_damage_incoming: 0.00", reader.ReadToEnd());
        }

        [Fact]
        public void ASaveListRowIsMarkedExperimentalByTheSavesOwnMetadata()
        {
            var element = new GameObject("row").AddComponent<CIScrollViewElementSimple>();
            element.sections = new List<CIScrollViewElementSection>();
            // Three labelled sections are created so that index 1, whose text is checked, exists.
            for (int i = 0; i < 3; i++)
                element.sections.Add(new CIScrollViewElementSection { label = new GameObject("label").AddComponent<UILabel>() });

            var metadata = new DataContainerSavedMetadata();
            // With empty metadata, the row carries no experimental marker.
            CIUtilitySaveGameInfo.SetupScrollEntry(element, "plain", metadata);
            Assert.DoesNotContain("///", element.sections[1].label.text);

            // Once the metadata holds a lastExperimentalBuild stat, the second section's text must
            // start with the bold marker.
            metadata.AddStat("lastExperimentalBuild", "2023-05-14-1630-1.3.2-b812_exp-abc");
            CIUtilitySaveGameInfo.SetupScrollEntry(element, "experimental", metadata);
            Assert.StartsWith("[b]///[/b] ", element.sections[1].label.text);
        }
    }
}
