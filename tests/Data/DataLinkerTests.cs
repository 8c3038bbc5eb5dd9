/*
 * Round-trips one settings container through its YAML file: a file written by hand, loaded into
 * the linker's static data, one field set, saved and loaded again.
 */
using System.IO;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using UnityEngine;
using Xunit;

namespace Tests.Data
{
    public class DataLinkerTests
    {
        [Fact]
        public void SettingsContainerReadsItsFileAndWritesItBack()
        {
            // A linker's one file: Configs/Data/yaml_testing.yaml for DataContainerYamlTesting.
            string folder = Path.Combine(Application.dataPath, "Configs", "Data");
            string path = Path.Combine(folder, "yaml_testing.yaml");
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, "nullableVector: {x: 1, y: 2.5, z: -3}\n");

            DataLinkerYamlTesting.LoadData();
            var data = DataLinkerYamlTesting.data;
            Assert.Equal(new Vector3(1f, 2.5f, -3f), data.nullableVector.Value);
            Assert.Null(data.nullableTest2);

            data.nullableTest2 = new Vector3(4f, 5f, 6f);
            DataLinkerYamlTesting.SaveData();
            // The saved file carries no magnitude key, so the vector is written by its components
            // alone.
            Assert.DoesNotContain("magnitude", File.ReadAllText(path));

            DataLinkerYamlTesting.LoadData();
            // Loading replaces the static data object instead of filling the old one, so the
            // checks below read what was just saved.
            Assert.NotSame(data, DataLinkerYamlTesting.data);
            Assert.Equal(new Vector3(1f, 2.5f, -3f), DataLinkerYamlTesting.data.nullableVector.Value);
            Assert.Equal(new Vector3(4f, 5f, 6f), DataLinkerYamlTesting.data.nullableTest2.Value);
        }
    }
}
