using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Tests.Game;
using Xunit;

namespace Tests.Base
{
    // The base job runs the start (host/) from the main menu's quick start with typed lines; what the base holds
    // afterwards is read back from the quick save the game writes.
    public class BaseTests
    {
        [Fact]
        public void TheBaseIsEnteredAndLeftAPartGoesIntoASocketAndBackAPilotJoinsAndIsSeatedInItTwoWorkshopBuildsSpendTheLastSuppliesAndYieldTheirPartsAndAScrappedPartGivesSuppliesBack()
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");

            var run = HostRun.RunIn(root,
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "wait 1", "click CIViewPauseNew.buttonStartQuick", "wait 1",
                "click CIViewPauseNew.buttonContextStart", "wait 8",
                // The unit's body goes out for the inventory's spare and then back to the inventory.
                "click CIViewOverworldNav.buttonBaseRoot", "wait 3",
                "click CIViewBaseUnits.buttonEdit", "wait 1",
                "click CIViewBaseLoadout.helpersSockets[body].buttonBody", "wait 1",
                "click CIViewBaseCustomizationSelector.equipmentSelectorPool[0].scrollElement.buttonBody long", "wait 1",
                "click CIViewBaseLoadout.helpersSockets[body].buttonBody right", "wait 1",
                "click CIViewBaseLoadout.headerButtonExit", "wait 1",
                // A pilot is taken on.
                "click CIViewOverworldNav.buttonBasePilots", "wait 1",
                "click CIViewBasePilots.buttonCreatePilot", "wait 1",
                // Two bodies are built for 20 supplies each, the last supplies spent, while time runs on the world (the event met on the way answered).
                "click CIViewOverworldNav.buttonBaseWorkshop", "wait 1",
                "click CIViewBaseWorkshopV2.entriesByBlueprintName[prt_body_elbrus_m].scrollElement.buttonBody", "wait 1",
                "click CIViewBaseWorkshopV2.detailButtonBuild long", "wait 1",
                "click CIViewBaseWorkshopV2.detailButtonBuild long", "wait 1",
                "click CIViewOverworldNav.buttonWorld", "wait 3",
                "click CIViewOverworldRoot.buttonTime3x", "wait 2",
                "click CIViewOverworldEvent.optionInstances[0].button", "wait 1",
                "click CIViewOverworldRoot.buttonTime3x", "wait 2",
                "click CIViewOverworldRoot.buttonTimePause", "wait 1",
                // One of the four bodies in the inventory is scrapped, for its hp's supplies (100 x 0.1).
                "click CIViewOverworldNav.buttonBaseInventory", "wait 3",
                "click CIViewBaseCustomizationSelector.equipmentSelectorPool[0].scrollElement.buttonBody", "wait 1",
                "click CIViewBaseCustomizationSelector.buttonSelectionScrapFully long", "wait 1",
                "click CIViewOverworldNav.buttonWorld", "wait 3",
                // With a fight coming, the briefing seats the new pilot in the unit's squad slot.
                "ow.load-scenario skirmish", "wait 6",
                "click CIViewBaseBriefingV2.slotInstances[0].buttonPilotPresent", "wait 1",
                "click CIViewBaseBriefingListPilots.pool[1].scrollElement.buttonBody long", "wait 1",
                "QuickSave", "wait 1");

            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            Assert.Contains("Enabling state basecrawler", run.output);
            Assert.Matches("to attach part part_body_basic to unit unit_00 .* socket body", run.output);
            Assert.Contains("Action OA-ID 0 is completed", run.output);
            Assert.Contains("Action OA-ID 1 is completed", run.output);
            Assert.Contains("Popping game controller state 'basecrawler'", run.output);

            using var zip = ZipFile.OpenRead(Path.Combine(run.persistent, "Saves", "autosave_quicksave", "data.zip"));
            string Saved(string entry)
            {
                using var reader = new StreamReader(zip.GetEntry(entry).Open());
                return reader.ReadToEnd();
            }
            string baseSaved = Saved("OverworldEntities/squad_mobilebase.yaml");
            Assert.Matches(@"supplies: 10\s", baseSaved);
            Assert.Equal(3, Regex.Matches(baseSaved, "preset: body_basic").Count);
            Assert.DoesNotContain("preset: body_basic", Saved("Units/unit_00.yaml"));
            Assert.Contains("parentEntityName: squad_mobilebase", Saved("Pilots/pilot.yaml"));
            Assert.Contains("- unitNameInternal: unit_00\n  pilotNameInternal: pilot\n", Saved("core.yaml"));
        }

        [Fact]
        public void AUnitDestroyedWithoutItsEquipmentLeavesItsPartsInTheBaseInventory()
        {
            string root = HostRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Persistent"));
            File.WriteAllText(Path.Combine(root, "Persistent", "PlayerPrefs.json"), "{\"first_time_boot_complete\":1}");

            var run = HostRun.RunIn(root,
                "wait 3", "click CIViewSplashScreen.buttonContinue", "wait 3",
                "click CIViewPauseRoot.buttonNewGame", "wait 1", "click CIViewPauseNew.buttonStartQuick", "wait 1",
                "click CIViewPauseNew.buttonContextStart", "wait 8",
                "click CIViewOverworldNav.buttonBaseRoot", "wait 3",
                "click CIViewBaseUnits.buttonDestroyUnitWithoutEquipment", "wait 1",
                "QuickSave", "wait 1");

            Assert.Equal(0, run.exitCode);
            Assert.DoesNotContain("[Exception]", run.output);
            Assert.DoesNotContain("[Error]", run.output);
            using var zip = ZipFile.OpenRead(Path.Combine(run.persistent, "Saves", "autosave_quicksave", "data.zip"));
            Assert.Null(zip.GetEntry("Units/unit_00.yaml"));
            using var reader = new StreamReader(zip.GetEntry("OverworldEntities/squad_mobilebase.yaml").Open());
            // The unit's body with its gun joins the spare body the base already holds.
            Assert.Equal(2, Regex.Matches(reader.ReadToEnd(), "preset: body_basic").Count);
        }
    }
}
