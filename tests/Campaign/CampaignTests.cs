using System.IO;
using System.IO.Compression;
using System.Linq;
using Tests.Game;
using Xunit;

namespace Tests.CampaignStart
{
    // Each job runs the start (host/) from the main menu with typed lines; what the campaign holds is
    // read back from the quick save the game writes.
    public class CampaignTests
    {
        private static readonly string[] Menu = { "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3" };

        /// <summary>A player folder of one who has booted before, so every start of the new game page is offered.</summary>
        private static string Player()
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");
            return root;
        }

        /// <summary>A player who turned developer mode on the way the game offers: a mod whose library sets it as the mod loads.</summary>
        private static string Developer()
        {
            string root = Player();
            string mod = Path.Combine(root, "Persistent", "Mods", "devmode");
            Directory.CreateDirectory(Path.Combine(mod, "Libraries"));
            File.WriteAllText(Path.Combine(mod, "metadata.yaml"), "id: devmode\nver: 1.0\nincludesLibraries: true\n");
            string source = Path.Combine(mod, "DevMode.cs"), dll = Path.Combine(mod, "Libraries", "DevMode.dll");
            File.WriteAllText(source, "public class DevMode : PhantomBrigade.Mods.ModLink { public override void OnLoadStart() => PhantomBrigade.Data.DataShortcuts.debug.developerMode = true; }");
            string runtime = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
            string csc = Directory.GetDirectories(Path.Combine(runtime, "..", "..", "..", "sdk")).Select(d => Path.Combine(d, "Roslyn", "bincore", "csc.dll")).Where(File.Exists).Max();
            var references = Directory.GetFiles(runtime, "*.dll").Concat(new[] { "Assembly-CSharp.dll", "Stubs.dll", "0Harmony.dll" }.Select(f => Path.Combine(System.AppContext.BaseDirectory, f)));
            using var process = System.Diagnostics.Process.Start("dotnet", new[] { csc, "-nologo", "-t:library", "-out:" + dll }.Concat(references.Select(r => "-r:" + r)).Append(source));
            process.WaitForExit();
            return root;
        }

        /// <summary>
        /// A quick start, its base ordered by the pointer to the second province's centre (the secondary button on that spot
        /// of the map), time on at 3x, the event offered on time taken.
        /// </summary>
        private static readonly string[] UnderWay =
        {
            "click CIViewPauseRoot.buttonNewGame", "wait 1", "click CIViewPauseNew.buttonStartQuick", "wait 1", "click CIViewPauseNew.buttonContextStart", "wait 8",
            "point 200 0 0", "wait 1", "key Mouse1", "wait 1",
            "click CIViewOverworldRoot.buttonTime3x", "wait 2",
            "click CIViewOverworldEvent.optionInstances[0].button", "wait 1",
            "click CIViewOverworldRoot.buttonTime3x",
        };

        private static HostRun.Result Run(string root, params string[] lines)
        {
            var run = HostRun.RunIn(root, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(Menu, lines)));
            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            return run;
        }

        private static string Saved(HostRun.Result run, string entry)
        {
            using var zip = ZipFile.OpenRead(Path.Combine(run.persistent, "Saves", "autosave_quicksave", "data.zip"));
            using var reader = new StreamReader(zip.GetEntry(entry).Open());
            return reader.ReadToEnd();
        }

        [Fact]
        public void QuickStartCapturesTheFirstProvinceWithTheBaseItsUnitAndPilotAndKeepsTheDifficultyChosen()
        {
            var run = Run(Player(),
                "click CIViewPauseRoot.buttonNewGame",
                "wait 1",
                "click CIViewPauseNew.buttonStartQuick",
                "wait 1",
                "click CIViewPauseNew.buttonContextDifficulty",
                "wait 1",
                "click CIViewPauseDifficulty.settingInstances[combat_salvage_allows_destroyed].toggleButton",
                "wait 1",
                "click CIViewPauseDifficulty.buttonNewStart",
                "wait 8",
                "QuickSave",
                "wait 1");

            Assert.Contains("Finished loading save", run.output);
            Assert.Contains("faction: Phantoms", Saved(run, "OverworldProvinces/province_00.yaml"));
            Assert.Contains("parentEntityName: squad_mobilebase", Saved(run, "Units/unit_00.yaml"));
            Assert.Contains("parentEntityName: squad_mobilebase", Saved(run, "Pilots/pilot_00.yaml"));
            Assert.Contains("combat_salvage_allows_destroyed: true", Saved(run, "difficulty.yaml"));
        }

        [Fact]
        public void OverworldTutorialStartShownInDeveloperModeEndsTheIntroInTheOverworldWithTheBaseItsUnitAndPilot()
        {
            var run = Run(Developer(),
                "click CIViewPauseRoot.buttonNewGame",
                "wait 1",
                "click CIViewPauseNew.buttonStartTutorialOverworld",
                "wait 1",
                "click CIViewPauseNew.buttonContextStart",
                "wait 10",
                "QuickSave",
                "wait 1");

            Assert.Contains("save_internal_newgame", run.output);
            Assert.Contains("Invoking scenario function OnEndTutorialIntro", run.output);
            Assert.Contains("state: overworld", Saved(run, "core.yaml"));
            Assert.Contains("feature_check: 1", Saved(run, "OverworldEntities/squad_mobilebase.yaml"));
            Assert.Contains("parentEntityName: squad_mobilebase", Saved(run, "Units/unit_00.yaml"));
            Assert.Contains("parentEntityName: squad_mobilebase", Saved(run, "Pilots/pilot_00.yaml"));
            Assert.Contains("faction: Invaders", Saved(run, "OverworldProvinces/province_00.yaml"));
        }

        [Fact]
        public void FullTutorialStartRequestsTheIntroCombatAtTheIntroSite()
        {
            var run = Run(Player(),
                "click CIViewPauseRoot.buttonNewGame",
                "wait 1",
                "click CIViewPauseNew.buttonStartTutorialFull",
                "wait 1",
                "click CIViewPauseNew.buttonContextStart",
                "wait 10");

            Assert.Contains("save_internal_newgame", run.output);
            Assert.Contains("Regenerated scenario unique_intro with seed 0", run.output);
            Assert.Contains("Creating units for scenario unique_intro", run.output);
            Assert.Contains("Enabling state combat", run.output);
        }

        [Fact]
        public void TimeRunsAndTheBaseTravelsAlongTheNavigationGraphToItsDestination()
        {
            var run = Run(Player(), UnderWay.Concat(new[] {
                "wait 12",
                "click CIViewOverworldRoot.buttonTimePause",
                "wait 1",
                "QuickSave",
                "wait 1" }).ToArray());

            string baseSaved = Saved(run, "OverworldEntities/squad_mobilebase.yaml");
            Assert.Matches(@"position:\s+x: 19\d\.", baseSaved);
            Assert.Contains("pathUsed: false", baseSaved);
            Assert.Contains("timeScale: 0", Saved(run, "world.yaml"));
        }

        [Fact]
        public void AnEventOfferedOnTimeAppliesTheOptionChosen()
        {
            var run = Run(Player(),
                "click CIViewPauseRoot.buttonNewGame",
                "wait 1",
                "click CIViewPauseNew.buttonStartQuick",
                "wait 1",
                "click CIViewPauseNew.buttonContextStart",
                "wait 8",
                "click CIViewOverworldRoot.buttonTime1x",
                "wait 2",
                "click CIViewOverworldEvent.optionInstances[0].button",
                "wait 1",
                "ow.ow.mem-list");

            Assert.Contains("Entering event supply_drop at step start", run.output);
            Assert.Contains("supply_drop_taken: 1", run.output);
        }

        [Fact]
        public void AnEventWithFewerActorsAndOptionsThanTheLastHidesTheButtonsItLeavesUnused()
        {
            // A player with a mod adding two events: four unit actor slots and ten options, then three and nine.
            string root = Player();
            string mod = Path.Combine(root, "Persistent", "Mods", "actors"), events = Path.Combine(mod, "ConfigOverrides", "overworld_event");
            Directory.CreateDirectory(events);
            File.WriteAllText(Path.Combine(mod, "metadata.yaml"), "id: actors\nver: 1.0\nincludesConfigOverrides: true\n");
            string Event(string actors, int options) => "hidden: true\nstepOnStart: start\nactorsUnits: {" + actors + "}\noptions: {"
                + string.Join(", ", Enumerable.Range(0, options).Select(i => $"o{i}: {{completing: true}}")) + "}\nsteps:\n  start: {options: ["
                + string.Join(", ", Enumerable.Range(0, options).Select(i => $"{{key: o{i}}}")) + "]}\n";
            File.WriteAllText(Path.Combine(events, "four.yaml"), Event("a: {}, b: {}, c: {}, d: {}", 10));
            File.WriteAllText(Path.Combine(events, "three.yaml"), Event("a: {}, b: {}, c: {}", 9));

            var run = Run(root,
                "click CIViewPauseRoot.buttonNewGame", "wait 1", "click CIViewPauseNew.buttonStartQuick", "wait 1", "click CIViewPauseNew.buttonContextStart", "wait 8",
                "ow.ow.e-force four", "wait 1", "click CIViewOverworldEvent.optionInstances[0].button", "wait 1",
                "ow.ow.e-force three", "wait 1",
                "point CIViewOverworldEvent.actorInstances[2].button", "point CIViewOverworldEvent.actorInstances[3].button",
                "point CIViewOverworldEvent.optionInstances[8].button", "point CIViewOverworldEvent.optionInstances[9].button");

            Assert.Contains("Entering event three at step start", run.output);
            Assert.DoesNotContain("actorInstances[2].button: the button is not shown", run.output);
            Assert.Contains("actorInstances[3].button: the button is not shown", run.output);
            Assert.DoesNotContain("optionInstances[8].button: the button is not shown", run.output);
            Assert.Contains("optionInstances[9].button: the button is not shown", run.output);
        }

        [Fact]
        public void APatrolFromTheEnemyDepotRoamsThenDetectsAndChasesTheBase()
        {
            var run = Run(Player(), UnderWay.Concat(new[] { "wait 12", "QuickSave", "wait 1" }).ToArray());

            string patrol = Saved(run, "OverworldEntities/patrol.yaml");
            Assert.Contains("targetNameInternal: squad_mobilebase", patrol);
            Assert.Contains("state: Detected", patrol);
            Assert.Contains("fsmState: chasing", patrol);
        }

        [Fact]
        public void TheWarDeclaredOnArrivalEndsInCaptureOrLoss()
        {
            var won = Run(Player(), UnderWay.Concat(new[] { "wait 10", "ow.war.win", "wait 1" }).ToArray());
            Assert.Contains("Attempting to declare province province_01 as contested automatically", won.output);
            Assert.Contains("Province liberated!", won.output);

            var lost = Run(Player(), UnderWay.Concat(new[] { "wait 10", "ow.war.lose", "wait 1" }).ToArray());
            Assert.Contains("Province liberation failed!", lost.output);
        }
    }
}
