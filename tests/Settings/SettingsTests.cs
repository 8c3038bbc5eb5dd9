/*
 * Drives the options screens and checks that each change is applied at once, written to a file
 * under the persistent Settings folder, and read back on the next start in the same root. Start
 * passes the splash and first-run screens into the options, runs the given steps, then adds a
 * short wait and quit. Each test runs the game twice: the first run makes changes through clicks
 * or key presses, and the second shows the stored choice taking effect. The language test also
 * builds a mod whose command prints the options' group tabs.
 */
using System.IO;
using System.Linq;
using Tests.Game;
using Xunit;

namespace Tests.Settings
{
    public class SettingsTests
    {
        // The first start: the start screens, then the first-run screen's way out to the options.
        private static string[] Start(params string[] lines) =>
            new[] { "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3", "click CIViewPauseBoot.buttonEscapeToOptions", "wait 3" }
                .Concat(lines).Append("wait 0.5").Append("quit").ToArray();

        [Fact]
        public void OptionsChangedOnTheScreenAreAppliedKeptInTheSettingsFileAndReadBackOnTheNextStart()
        {
            string root = HostRun.NewFolder();
            // The clicks flip a toggle in the game group and step the sync level left in video,
            // switching groups so the audio and input toggles are on screen; Apply then sends all
            // four changes.
            var first = HostRun.RunIn(root, Start(
                "click CIViewPauseOptions.settingInstances[game_combat_damage_numbers].toggleButton",
                "click CIViewPauseOptions.groupInstances[video].scrollElement.buttonBody",
                "click CIViewPauseOptions.settingInstances[display_sync].levelButtonLeft",
                "click CIViewPauseOptions.groupInstances[audio].scrollElement.buttonBody",
                "click CIViewPauseOptions.settingInstances[audio_mode_mono].toggleButton",
                "click CIViewPauseOptions.groupInstances[input].scrollElement.buttonBody",
                "click CIViewPauseOptions.settingInstances[input_mouse_edge_scrolling].toggleButton",
                "click CIViewPauseOptions.buttonApply"));
            // The expected values after the clicks: damage numbers and edge scrolling toggled to
            // false, mono toggled to true, and the sync level stepped to 0.
            string[] applied =
            {
                "Applying option audio_mode_mono | Mode: Bool | Value: true",
                "Applying option display_sync | Mode: String | Value: 0",
                "Applying option game_combat_damage_numbers | Mode: Bool | Value: false",
                "Applying option input_mouse_edge_scrolling | Mode: Bool | Value: false",
            };
            foreach (string line in applied)
                Assert.Contains(line, first.output);
            // Only the values of the applied options are checked, each found under its setting
            // key.
            string options = File.ReadAllText(Path.Combine(first.persistent, "Settings", "options.yaml"));
            Assert.Contains("display_sync: 0", options);
            Assert.Contains("audio_mode_mono: true", options);
            Assert.DoesNotContain("[Exception]", first.output);
            Assert.DoesNotContain("[Error]", first.output);

            // The next start reads the file and applies it before the menu.
            var second = HostRun.RunIn(root, "wait 2", "quit");
            // The second run has no clicks, so these lines can only come from the file being read
            // and applied at start.
            foreach (string line in applied)
                Assert.Contains(line, second.output);
            Assert.DoesNotContain("Failed to load user game settings", second.output);
        }

        [Fact]
        public void AKeyBoundOnTheInputMappingScreenIsKeptAndDrivesItsActionOnTheNextStart()
        {
            string root = HostRun.NewFolder();
            // The wait gives the mapping button time to start listening for a key before Q is
            // pressed.
            var first = HostRun.RunIn(root, Start(
                "click CIViewPauseOptions.groupInstances[controls_mkb].scrollElement.buttonBody",
                "click CIViewPauseOptions.mapInstances[cancel].buttonKeyboard",
                "wait 0.5",
                "key Q",
                "click CIViewPauseOptions.buttonApply"));
            // The log pairs key code 113 with Q, and that same code is what input.yaml stores.
            Assert.Contains("Changing mapping for action cancel on Keyboard to 113 (Q)", first.output);
            Assert.Contains("keyboard: 113", File.ReadAllText(Path.Combine(first.persistent, "Settings", "input.yaml")));
            Assert.DoesNotContain("[Exception]", first.output);
            Assert.DoesNotContain("[Error]", first.output);

            // The next start reads the binding back onto the keyboard map: Q is now the splash screen's cancel.
            var second = HostRun.RunIn(root, "wait 3", "key Q", "wait 2", "quit");
            // Without Start, the second run stays on the splash screen, and Q acting as cancel
            // there leads into the first-time boot flow.
            Assert.Contains("triggering first time boot flow", second.output);
            Assert.DoesNotContain("[Exception]", second.output);
        }

        // A mod's command printing the options' group tabs, as the player reads them.
        private const string reader = @"
public class TabsModLink : PhantomBrigade.Mods.ModLink { }

public static class TabsCommands
{
    [QFSW.QC.Command(""testmod.tabs"")]
    public static void Print() => QFSW.QC.QuantumConsole.Instance.LogToConsole(""Tabs: "" + string.Join("", "", System.Linq.Enumerable.Select(
        HarmonyLib.Traverse.Create(CIViewPauseOptions.ins).Field(""groupInstances"").GetValue<System.Collections.Generic.Dictionary<string, CIHelperSettingGroup>>().Values, group => group.labelMain.text)));
}";

        [Fact]
        public void TheLanguageSwitchedInTheOptionsLoadsItsLocalizationAndAMissingKeyIsReported()
        {
            string root = HostRun.NewFolder();
            string mod = Path.Combine(root, "Persistent", "Mods", "reader");
            Tests.SavesMods.ModsTests.Write(mod, "metadata.yaml", "id: reader\nver: 1.0\nincludesLibraries: true\n");
            Directory.CreateDirectory(Path.Combine(mod, "Libraries"));
            // The mod reads the options screen's private groupInstances field through Harmony's
            // Traverse, so the tabs' live label text can be printed.
            Tests.SavesMods.ModsTests.Compile(reader, Path.Combine(mod, "Libraries", "Reader.dll"));

            // The tabs are printed before and after the language is stepped left and applied, so
            // both languages appear in one log.
            var first = HostRun.RunIn(root, Start(
                "testmod.tabs",
                "click CIViewPauseOptions.settingInstances[game_language].levelButtonLeft",
                "click CIViewPauseOptions.buttonApply", "testmod.tabs"));
            // The last value is empty on this first start, when no language was stored yet;
            // Deutsch is the value stepped to.
            Assert.Contains("Applying language selection | Last value:  | New raw value: Deutsch", first.output);
            Assert.Contains("Loaded localization Deutsch with 3 sectors", first.output);
            // The group tabs (one-file data's text) follow the live switch.
            Assert.Contains("Tabs: Game, Video, Audio, Input", first.output);
            Assert.Contains("Tabs: Spiel, Grafik, Ton, Eingabe", first.output);
            // Setting descriptions are not shipped: each is reported once, whichever language is in use.
            Assert.Single(first.output.Split('\n'), line => line.Contains("Can't find text ui_settings/game_language__text"));
            Assert.DoesNotContain("[Exception]", first.output);
            Assert.DoesNotContain("[Error]", first.output);

            // The next start is in German, and switched back the tabs read English again.
            var second = HostRun.RunIn(root, Start(
                "testmod.tabs",
                "click CIViewPauseOptions.settingInstances[game_language].levelButtonRight",
                "click CIViewPauseOptions.buttonApply", "testmod.tabs"));
            // German was stored by the first run, so it loads on this start before any click.
            Assert.Contains("Loaded localization Deutsch with 3 sectors", second.output);
            // The pattern needs the German tabs first and the English ones later, with (.|\n)*
            // spanning the lines between them.
            Assert.Matches("Tabs: Spiel, Grafik, Ton, Eingabe(.|\n)*Tabs: Game, Video, Audio, Input", second.output);
            Assert.DoesNotContain("[Exception]", second.output);
            Assert.DoesNotContain("[Error]", second.output);
        }
    }
}
