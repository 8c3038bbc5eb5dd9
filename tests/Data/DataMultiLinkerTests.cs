/*
 * Loads the overworld patrol profiles, one YAML file per entry with nested folders searched, and
 * checks that keys come from file names and that fields left out of a file keep their defaults or
 * stay null.
 */
using System.IO;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Data
{
    public class DataMultiLinkerTests
    {
        [Fact]
        public void PatrolProfilesLoadOneFilePerEntryKeyedByFileName()
        {
            // The patrol profiles live in Configs/Data/overworld_patrol, nested folders included.
            string folder = Path.Combine(Application.dataPath, "Configs", "Data", "overworld_patrol");
            Directory.CreateDirectory(Path.Combine(folder, "late"));
            File.WriteAllText(Path.Combine(folder, "patrol_light.yaml"),
                "patrolTags:\n  escort: true\n  heavy: false\nminEscalationLevel: 1\nselectionWeight: 2.5\nselectionWeightPerLevel:\n  2: 0.5\n");
            File.WriteAllText(Path.Combine(folder, "late", "patrol_heavy.yaml"),
                "maxEscalationLevel: 5\nspawnLocationTags: []\n");

            // Loaded through the generic linker but read through DataMultiLinkerOverworldPatrol;
            // the test expects both to reach the same data.
            DataMultiLinker<DataBlockOverworldPatrol>.LoadData();
            var data = DataMultiLinkerOverworldPatrol.data;

            // Compared as an ordered sequence: patrol_heavy from the late folder comes first, its
            // folder dropped from the key.
            Assert.Equal(new[] { "patrol_heavy", "patrol_light" }, data.Keys);
            var light = DataMultiLinkerOverworldPatrol.GetEntry("patrol_light");
            Assert.Equal("patrol_light", light.key);
            Assert.True(light.patrolTags["escort"]);
            Assert.False(light.patrolTags["heavy"]);
            Assert.Equal(1, light.minEscalationLevel);
            // Not in the file: 3 is the value the entry starts with.
            Assert.Equal(3, light.maxEscalationLevel);
            Assert.Equal(2.5f, light.selectionWeight);
            Assert.Equal(0.5f, light.selectionWeightPerLevel[2]);

            var heavy = DataMultiLinkerOverworldPatrol.GetEntry("patrol_heavy");
            Assert.Equal(5, heavy.maxEscalationLevel);
            Assert.Null(heavy.patrolTags);
            Assert.Null(DataMultiLinkerOverworldPatrol.GetEntry("patrol_missing", false));
        }
    }
}
