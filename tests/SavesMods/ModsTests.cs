/*
 * Builds a mod on disk and checks across two runs that the game loads it and remembers when it is
 * switched off. Write lays out the mod's text files, and Compile turns library source into a dll
 * in the mod's Libraries folder; both must finish before HostRun starts the game in that root. The
 * first run shows that each kind of content applies, then switches the mod off on its own screen.
 * The second run uses the same root: the mod is still listed, but its command no longer exists, so
 * the off choice was kept.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Tests.Game;
using Xunit;

namespace Tests.SavesMods
{
    public class ModsTests
    {
        // The mod's library: a link the mod manager runs, a patch of a game command and a command of its own.
        private const string library = @"
using HarmonyLib;
using PhantomBrigade.Data;
using QFSW.QC;

public class TestModLink : PhantomBrigade.Mods.ModLink { }

[HarmonyPatch(typeof(PhantomBrigade.DebugConsole.ConsoleCommandsMods), ""PreloadModList"")]
public static class TestModPatch
{
    static void Postfix() => QuantumConsole.Instance.LogToConsole(""Patched by testmod"");
}

public static class TestModCommands
{
    [Command(""testmod.print"")]
    public static void Print()
    {
        var provinces = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.data;
        QuantumConsole.Instance.LogToConsole($""province_00 at {provinces[""province_00""].position.x}, province_mod at {provinces[""province_mod""].position.x}, header {CIViewPauseRoot.ins.labelHeader.text}, saves {CIViewPauseLoad.ins.saveInfoHelper.labelSaveLimit.text}"");
    }
}";

        // The repository's data/ folder, which the start reads.
        private static string Shipped([System.Runtime.CompilerServices.CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "..", "..", "data");

        /// <summary>
        /// Creates any missing folders along a nested relative path such as
        /// ConfigOverrides/overworld_province_blueprint/province_mod.yaml, then replaces any
        /// existing file; the saves and settings tests build their mods with it too.
        /// </summary>
        internal static void Write(string folder, string file, string text)
        {
            string path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        // Compiled with the SDK's own compiler against the runtime and the game's assemblies.
        internal static void Compile(string source, string dll)
        {
            string runtime = RuntimeEnvironment.GetRuntimeDirectory();
            // The runtime directory sits three levels below the dotnet root, so this reaches its
            // sdk folder; among the SDKs that carry csc.dll, Max picks the greatest path by string
            // order, not by version number.
            string csc = Directory.GetDirectories(Path.Combine(runtime, "..", "..", "..", "sdk")).Select(d => Path.Combine(d, "Roslyn", "bincore", "csc.dll")).Where(File.Exists).Max();
            // The source stays beside its output, for example TestMod.dll.cs inside the mod's
            // Libraries folder.
            File.WriteAllText(dll + ".cs", source);
            // Every assembly of the running runtime is referenced, along with the Assembly-CSharp,
            // Stubs and Harmony assemblies from the test's output folder, so the library's game
            // and console types resolve.
            var references = Directory.GetFiles(runtime, "*.dll").Concat(new[] { "Assembly-CSharp.dll", "Stubs.dll", "0Harmony.dll" }.Select(f => Path.Combine(AppContext.BaseDirectory, f)));
            // Giving the arguments as a list lets ProcessStartInfo quote each path on its own, so
            // folders with spaces still work.
            var start = new ProcessStartInfo("dotnet", new[] { csc, "-nologo", "-t:library", "-out:" + dll }.Concat(references.Select(r => "-r:" + r)).Append(dll + ".cs"));
            using var process = Process.Start(start);
            // The compiler's output is not captured, so a failed build shows up only as the
            // missing dll checked next.
            process.WaitForExit();
            Assert.True(File.Exists(dll));
        }

        [Fact]
        public void AModIsListedItsDataTextAndLibraryApplyAndItStaysOffOnceDisabled()
        {
            string root = HostRun.NewFolder();
            string mod = Path.Combine(root, "Persistent", "Mods", "testmod");
            // The flags declare each kind of content the folders below supply: overrides, edits,
            // localization edits and libraries.
            Write(mod, "metadata.yaml", "id: testmod\nver: 1.0\nname: Test mod\nincludesConfigOverrides: true\nincludesConfigEdits: true\nincludesLocalizationEdits: true\nincludesLibraries: true\n");
            // The override adds a province that the shipped data lacks, at x 7.
            Write(mod, "ConfigOverrides/overworld_province_blueprint/province_mod.yaml", "position: {x: 7, y: 0, z: 0}\n");
            // The edit changes only the position of an existing province, to x 5.
            Write(mod, "ConfigEdits/overworld_province_blueprint/province_00.yaml", "edits:\n- 'position: {x: 5, y: 0, z: 0}'\n");
            // Replaces the Mods button's text, which the print command reads back through the root
            // screen's header label.
            Write(mod, "LocalizationEdits/English.yaml", "edits:\n  ui_pause/root_button_mods: Modded mods\n");
            // One-file data: the simulation settings overridden with another save limit, and edited to detect the resolution.
            string simulation = File.ReadAllText(Path.Combine(Shipped(), "Configs", "Data", "Settings", "simulation.yaml"));
            // The override is the shipped settings file with only the save limit set to 3, which
            // the load screen shows as saves 0/3 while no save exists.
            Write(mod, "ConfigOverrides/Settings/simulation.yaml", System.Text.RegularExpressions.Regex.Replace(simulation, "saveMaximumLimit: \\d+", "saveMaximumLimit: 3"));
            Write(mod, "ConfigEdits/Settings/simulation.yaml", "edits:\n- 'autoResolution: true'\n");
            Directory.CreateDirectory(Path.Combine(mod, "Libraries"));
            Compile(library, Path.Combine(mod, "Libraries", "TestMod.dll"));

            // Through the start screens and the first-run screen's way out to the main menu, then its mods screen.
            string[] menu = { "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3", "click CIViewPauseBoot.buttonEscapeToOptions", "wait 3",
                "click CIViewPauseRoot.buttonLoad", "wait 1", "click CIViewPauseRoot.buttonMods", "wait 1", "click CIViewPauseMods.poolAll[0].scrollElement.buttonBody" };
            // The load screen is opened before the mods screen, and the print command reads that
            // screen's save-limit label; mods.PreloadModList runs the patched command so its
            // postfix logs, and the last click turns the mod off.
            var first = HostRun.RunIn(root, menu.Concat(new[] { "testmod.print", "mods.PreloadModList", "click CIViewPauseMods.poolAll[0].buttonToggle", "quit" }).ToArray());
            Assert.Contains("Selected mod testmod", first.output);
            // Each value traces to one file: 5 from the edit, 7 from the override, the header from
            // the localization edit and 3 from the settings override.
            Assert.Contains("province_00 at 5, province_mod at 7, header Modded mods, saves 0/3", first.output);
            Assert.Contains("Applying display_resolution settings for auto detected resolution", first.output);
            Assert.Contains("Patched by testmod", first.output);
            Assert.DoesNotContain("[Exception]", first.output);
            Assert.DoesNotContain("[Error]", first.output);

            // Same root, so this run reads what the first one stored; this time there is no toggle
            // click.
            var second = HostRun.RunIn(root, menu.Append("testmod.print").ToArray());
            Assert.Contains("Selected mod testmod", second.output);
            // The mod is still listed on its screen but is off, so it is not loaded and its
            // command never registers.
            Assert.DoesNotContain("Loaded mod testmod", second.output);
            Assert.Contains("No command found with the name 'testmod.print'", second.output);
            // The off state is stored in the persistent mods settings file.
            Assert.Contains("enabled: false", File.ReadAllText(Path.Combine(second.persistent, "Settings", "mods.yaml")));
        }
    }
}
