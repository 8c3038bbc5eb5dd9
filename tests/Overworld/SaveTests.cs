/*
 * Tests save a campaign with DataManagerSave and read it back into a fresh container. One test
 * checks that the slot folder is packed into metadata.yaml and data.zip, and that the state,
 * levels, hope, base memory and pilots come back. Another blocks the temporary packing path with a
 * file and checks that the loose save files still load. The last checks that saving again replaces
 * the slot, that the slot appears in the save headers, and that deleting it leaves nothing to
 * load.
 */
using System.IO;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using Xunit;

namespace Tests.Overworld
{
    [Collection("Overworld")]
    public class SaveTests
    {
        [Fact]
        public void CampaignSavedIsPackedAndReadsBackWithTheBaseItsMemoryAndPilots()
        {
            var playerBase = Campaign.Start();
            var persistent = Contexts.sharedInstance.persistent;
            persistent.ReplaceCombatLevelLast(4);
            persistent.ReplaceWorkshopLevel(2);
            persistent.ReplaceBaseProvinceLevel(3);
            Contexts.sharedInstance.overworld.ReplaceHope(7);
            playerBase.SetMemoryFloat("world_tension", 2.5f);
            var pilot = UnitUtilities.CreatePilotEntity(false, "Phantoms", "pilot_kept");
            pilot.ReplaceEntityLinkPersistentParent(playerBase.id.id);

            DataManagerSave.DoSave("campaign_test");
            // A packed slot is a folder under the normal save path, named after the save.
            string folder = DataManagerSave.GetSaveFolderPath(DataManagerSave.SaveLocation.Normal) + "campaign_test/";
            Assert.True(File.Exists(folder + "metadata.yaml"));
            Assert.True(File.Exists(folder + "data.zip"));
            // Once packed, the loose core.yaml and the Pilots folder no longer appear in the slot
            // folder.
            Assert.False(File.Exists(folder + "core.yaml"));
            Assert.False(Directory.Exists(folder + "Pilots"));

            // Read back from the packed folder into a fresh save container.
            DataManagerSave.data = null;
            Assert.True(DataManagerSave.LoadData(DataManagerSave.SaveLocation.Normal));
            var save = DataManagerSave.data;
            // The tuple checks, in order, the state, combat level 4, workshop level 2, base
            // province level 3 and hope 7.
            Assert.Equal(("overworld", 4, 2, 3, 7), (save.core.state, save.core.combatLevelReached, save.core.workshopLevel, save.core.baseProvinceLevel, save.world.hope.i));
            // The base is found by its persistent name, and exactly one entity must carry it.
            var savedBase = save.overworldEntities.Values.Single(x => x.nameInternalPersistent == "base");
            Assert.Equal("squad_mobilebase", savedBase.blueprint);
            Assert.Equal(2.5f, savedBase.eventMemory["world_tension"]);
            Assert.Equal("base", save.pilots["pilot_kept"].parentEntityName);
        }

        [Fact]
        public void ASaveThatCannotBePackedKeepsItsFilesAndLoads()
        {
            var playerBase = Campaign.Start();
            UnitUtilities.CreatePilotEntity(false, "Phantoms", "pilot_kept").ReplaceEntityLinkPersistentParent(playerBase.id.id);
            // A file where the packing folder goes makes the packing fail with an IO error.
            string blocker = DataManagerSave.GetSaveFolderPath(DataManagerSave.SaveLocation.Temporary) + "unpacked_test";
            Directory.CreateDirectory(Path.GetDirectoryName(blocker));
            File.WriteAllText(blocker, "");
            try
            {
                // The save itself must not throw when the packing fails.
                DataManagerSave.DoSave("unpacked_test");
            }
            finally
            {
                // The blocking file is removed even if the save throws, so later saves can pack
                // again.
                File.Delete(blocker);
            }

            DataManagerSave.data = null;
            Assert.True(DataManagerSave.LoadData(DataManagerSave.SaveLocation.Normal));
            Assert.Equal("base", DataManagerSave.data.pilots["pilot_kept"].parentEntityName);
            // The unpacked slot is deleted so that it does not linger for other tests.
            DataManagerSave.DeleteSaveData("unpacked_test", DataManagerSave.SaveLocation.Normal);
        }

        [Fact]
        public void ResavingReplacesTheSlotWhichIsListedUntilDeleted()
        {
            var playerBase = Campaign.Start();
            foreach (string name in new[] { "pilot_stays", "pilot_leaves" })
                UnitUtilities.CreatePilotEntity(false, "Phantoms", name).ReplaceEntityLinkPersistentParent(playerBase.id.id);
            DataManagerSave.DoSave("slot_test");
            IDUtility.GetPersistentEntity("pilot_leaves").Destroy();
            // The second save goes into the same slot after pilot_leaves has been destroyed.
            DataManagerSave.DoSave("slot_test");

            DataManagerSave.data = null;
            Assert.True(DataManagerSave.LoadData(DataManagerSave.SaveLocation.Normal));
            // Only pilot_stays remains, which shows the second save replaced the slot rather than
            // merging with it.
            Assert.Equal(new[] { "pilot_stays" }, DataManagerSave.data.pilots.Keys);
            Assert.Equal("overworld", DataManagerSave.GetSaveHeaders()["slot_test"].GetStat("state"));

            DataManagerSave.DeleteSaveData("slot_test", DataManagerSave.SaveLocation.Normal);
            Assert.False(DataManagerSave.GetSaveHeaders().ContainsKey("slot_test"));
            // With the slot deleted, loading from the normal location finds nothing and returns
            // false.
            Assert.False(DataManagerSave.LoadData(DataManagerSave.SaveLocation.Normal));
        }
    }
}
