/*
 * Checks that a combat area entry read from YAML under the data folder is selected and loaded into
 * the area manager with its level channel and tileset. It also checks that an area whose core
 * channel file is absent is refused with warnings. Each test writes its files through Write, loads
 * the data linkers and builds a scene with Scene. It then deletes the files and clears the
 * selected area so later tests in the collection start clean.
 */
using System.Collections.Generic;
using System.IO;
using Area;
using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;
using UnityEngine;
using Xunit;

namespace Tests.Combat
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which matters here because these tests
    /// share static linker data and the shared contexts.
    /// </summary>
    [Collection("Combat")]
    public class AreaLoadingTests
    {
        static string Write(string path, string yaml)
        {
            // Relative paths are rooted in Application.dataPath/Configs/Data, where the linkers
            // read, and the full path is returned so the test can delete the file afterwards.
            path = Path.Combine(Application.dataPath, "Configs", "Data", path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, yaml);
            return path;
        }

        static CombatSceneHelper Scene()
        {
            var scene = new GameObject("combat").AddComponent<CombatSceneHelper>();
            scene.areaManager = new GameObject("area").AddComponent<AreaManager>();
            return scene;
        }

        [Fact]
        public void SelectedAreaLoadsItsLevelFromTheDataFolderAndItsBlocksFindTheirTileset()
        {
            // The level sets a 2x1x1 volume whose two points are filled then empty; tileset 20 on
            // the first point is the one named brick in the tileset database.
            var files = new[]
            {
                Write("combat_area/test_level.yaml", "hidden: false\n"),
                Write("combat_area_levels/test_level/core.yaml", "bounds: {x: 2, y: 1, z: 1}\npoints: [true, false]\ntilesets: [20, -1]\n"),
                Write("area_tileset_database_serialized.yaml", "tilesets:\n- id: 20\n  name: brick\n"),
            };
            new DataLinkerInitSystem(Contexts.sharedInstance).Initialize();
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry("test_level");

            Assert.True(area.TrySelection(false));
            var scene = Scene();
            scene.LoadAreaConfig(area, out bool loaded);
            Assert.True(loaded);
            Assert.EndsWith("/Configs/Data/combat_area_levels/test_level", area.content.pathLast);
            Assert.Equal(new Vector3Int(2, 1, 1), scene.areaManager.boundsFull);
            Assert.Equal(AreaVolumePointState.Full, scene.areaManager.points[0].pointState);
            Assert.Equal(AreaVolumePointState.Empty, scene.areaManager.points[1].pointState);
            Assert.Equal("brick", scene.areaManager.GetExactTileset(Vector3.zero).name);

            foreach (var file in files)
                File.Delete(file);
            // The static selection and tileset database are reset so the next test does not
            // inherit this level.
            DataMultiLinkerCombatArea.selectedArea = null;
            AreaTilesetHelper.database = new AreaTilesetDatabase();
        }

        [Fact]
        public void AnAreaWithoutItsLevelFileIsNotLoadedAndTellsWhy()
        {
            string file = Write("combat_area/test_level_missing.yaml", "hidden: false\n");
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry("test_level_missing");
            var warnings = new List<string>();
            // The threaded log event may fire off the main thread, so additions to the list are
            // locked.
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Warning) lock (warnings) warnings.Add(message); };
            Application.logMessageReceivedThreaded += log;

            // Combat loading an area nothing selected yet selects it, which fails on the missing file.
            var scene = Scene();
            scene.LoadAreaConfig(area, out bool loaded);
            Assert.False(loaded);
            Assert.Contains(warnings, w => w.Contains("test_level_missing") && w.Contains("core.yaml"));
            Assert.Contains(warnings, w => w.Contains("test_level_missing failed to load level channel core"));
            Assert.False(area.TrySelection(false));
            // A null area also reports that nothing was loaded.
            scene.LoadAreaConfig(null, out loaded);
            Assert.False(loaded);
            Application.logMessageReceivedThreaded -= log;

            File.Delete(file);
            DataMultiLinkerCombatArea.selectedArea = null;
        }
    }
}
