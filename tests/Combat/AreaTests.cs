/*
 * Builds small level volumes in memory and checks destruction, saving, navigation, tileset linking
 * and pathfinding on them. Load fills an AreaDataCore from a bounds box and a set of filled cells,
 * then passes it through CombatSceneHelper.LoadAreaConfig, so each test sees the manager combat
 * itself would set up. At turns a cell into world units by the 3-unit grid size. The tests share
 * the Combat collection because they change the shared contexts and the static scene helper
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using Area;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Combat
{
    [Collection("Combat")]
    public class AreaTests
    {
        const float g = 3f; // Constants.gridSize

        // Loads a level volume the way combat does: through the scene helper's LoadAreaConfig.
        internal static AreaManager Load(Vector3Int bounds, IEnumerable<Vector3Int> full, params AreaDataIntegrity[] integrities)
        {
            // The point list holds one flag per cell of the box, all empty at first; a 2x2x2 box
            // gives 8 entries.
            var core = new AreaDataCore { bounds = bounds, points = new List<bool>(new bool[bounds.x * bounds.y * bounds.z]), integrities = integrities.ToList() };
            // Each filled cell is marked through the same index mapping the manager uses for
            // lookups.
            foreach (var p in full)
                core.points[AreaUtility.GetIndexFromInternalPosition(p, bounds)] = true;
            var scene = new GameObject("combat").AddComponent<CombatSceneHelper>();
            scene.areaManager = new GameObject("area").AddComponent<AreaManager>();
            var area = new DataContainerCombatArea { content = new DataBlockAreaContent { core = core } };
            scene.LoadAreaConfig(area, out bool loaded);
            Assert.True(loaded);
            Assert.Same(scene, CombatSceneHelper.ins);
            return scene.areaManager;
        }

        /// <summary>
        /// Yields every cell of the bottom layer of an x by z footprint; Floor(2, 2) gives (0,0,0),
        /// (0,0,1), (1,0,0) and (1,0,1).
        /// </summary>
        static IEnumerable<Vector3Int> Floor(int x, int z) =>
            from i in Enumerable.Range(0, x) from k in Enumerable.Range(0, z) select new Vector3Int(i, 0, k);

        static Vector3 At(int x, int y, int z) => new Vector3(x, y, z) * g;

        [Fact]
        public void DamagedPointLosesIntegrityAndIsDestroyedAtZeroAndTheUpdateRebuildsItsSpots()
        {
            var area = Load(new Vector3Int(2, 2, 2), Floor(2, 2));
            var point = area.GetPoint(At(1, 0, 0));
            // With the full 2x2 floor under it the first point starts with all four low bits set
            // (15), and all four floor cells count as destructible.
            Assert.Equal(15, area.points[0].spotConfigurationWithDamage);
            Assert.Equal(4, area.destructiblePointCount);
            var combat = Contexts.sharedInstance.combat;
            combat.ReplaceDestructionCount(0);

            // 0.4 damage takes integrity from 1 to 0.6 with no destruction; the next 0.7 goes past
            // zero, so the point becomes FullDestroyed at integrity 0 and the destruction counter
            // rises to 1.
            area.ApplyDamageToPosition(At(1, 0, 0), 0.4f);
            Assert.Equal(0.6f, area.GetPointIntegrity(At(1, 0, 0)), 4);
            Assert.Equal(0, combat.destructionCount.i);
            area.ApplyDamageToPosition(At(1, 0, 0), 0.7f);
            Assert.Equal(AreaVolumePointState.FullDestroyed, point.pointState);
            Assert.Equal(0f, area.GetPointIntegrity(At(1, 0, 0)));
            Assert.Equal(1, combat.destructionCount.i);
            combat.RemoveDestructionCount();

            // The update system runs on a fresh Contexts with simulation time set and rebuilds the
            // spots: 15 becomes 13, the bit worth 2 cleared, and the destroyed point's own bit 1
            // is clear.
            var contexts = new Contexts();
            var update = new AreaManagerUpdateSystem(contexts);
            contexts.combat.ReplaceSimulationTime(1f);
            update.Execute();
            Assert.Equal(13, area.points[0].spotConfigurationWithDamage);
            Assert.Equal(0, point.spotConfigurationWithDamage & 1);
        }

        [Fact]
        public void IndestructibleAndHeldUpPointsResistAirburstGoesDownAndRadiusFallsOff()
        {
            // (0,0,0) can't break, and (0,1,0) stands on it; (1,0,0) and (2,0,0) are plain ground.
            var area = Load(new Vector3Int(3, 2, 1), Floor(3, 1).Append(new Vector3Int(0, 1, 0)),
                new AreaDataIntegrity { index = 0, integrity = 1f, destructible = false });
            // points[3] is the cell at (0,1,0), marked indestructible because it rests on the
            // indestructible cell; only the two plain ground cells count as destructible.
            Assert.True(area.points[3].indestructibleIndirect);
            Assert.Equal(2, area.destructiblePointCount);

            // Damage of 5 leaves both of these cells at full integrity.
            area.ApplyDamageToPosition(At(0, 0, 0), 5f);
            area.ApplyDamageToPosition(At(0, 1, 0), 5f);
            Assert.Equal(1f, area.GetPointIntegrity(At(0, 0, 0)));
            Assert.Equal(1f, area.GetPointIntegrity(At(0, 1, 0)));
            Assert.True(AreaManager.IsPointIndestructible(At(0, 1, 0)));
            // A position far outside the 3-wide box also reports as indestructible.
            Assert.True(AreaManager.IsPointIndestructible(At(9, 0, 0)));
            Assert.False(AreaManager.IsPointIndestructible(At(1, 0, 0)));

            // A hit in the empty point above (1,0,0) lands on it, unless airburst support is off.
            area.ApplyDamageToPosition(At(1, 1, 0), 0.25f, false);
            // With the airburst flag false the hit stays in the empty cell and (1,0,0) keeps 1;
            // with the default it drops by 0.25 to 0.75.
            Assert.Equal(1f, area.GetPointIntegrity(At(1, 0, 0)));
            area.ApplyDamageToPosition(At(1, 1, 0), 0.25f);
            Assert.Equal(0.75f, area.GetPointIntegrity(At(1, 0, 0)), 4);

            // Radius 6 around (1,0,0): full damage there, half at (2,0,0) 3 units away (exponent 1).
            area.ApplyDamageToRadius(At(1, 0, 0), 0.8f, 2f * g, 1f, out int hits);
            Assert.Equal(2, hits);
            Assert.Equal(AreaVolumePointState.FullDestroyed, area.GetPoint(At(1, 0, 0)).pointState);
            Assert.Equal(0.6f, area.GetPointIntegrity(At(2, 0, 0)), 4);
        }

        [Fact]
        public void SavedVolumeDamageComesBackOnTheReloadedArea()
        {
            var bounds = new Vector3Int(3, 1, 1);
            var area = Load(bounds, Floor(3, 1));
            // 2 damage destroys (0,0,0) outright and 0.3 leaves (2,0,0) at 0.7; the untouched
            // middle cell is not written, so the list gets two entries.
            area.ApplyDamageToPosition(At(0, 0, 0), 2f);
            area.ApplyDamageToPosition(At(2, 0, 0), 0.3f);
            var saved = new List<DataBlockAreaIntegrity>();
            AreaUtility.SaveIntegrityToList(area, saved);
            Assert.Equal(2, saved.Count);

            area = Load(bounds, Floor(3, 1));
            var combat = Contexts.sharedInstance.combat;
            combat.ReplaceDestructionCount(1); // restored from the save beside the damage
            // Applying the saved list must not add to the destruction counter, which stays at the
            // restored 1.
            area.ApplyDamageFromList(saved);
            Assert.Equal(1, combat.destructionCount.i);
            combat.RemoveDestructionCount();
            Assert.Equal(AreaVolumePointState.FullDestroyed, area.points[0].pointState);
            Assert.Equal(1f, area.GetPointIntegrity(At(1, 0, 0)));
            Assert.Equal(0.7f, area.GetPointIntegrity(At(2, 0, 0)), 4);
            Assert.Equal(3, area.destructiblePointCount); // the total a destruction share is taken of
        }

        [Fact]
        public void NavigationNodesStandOnFilledPointsAndLinkByTheMoveTheyTake()
        {
            // Ground 3 x 2 with one block at (2,1,0): a unit can climb onto it from (1,1,0).
            var area = Load(new Vector3Int(3, 3, 2), Floor(3, 2).Append(new Vector3Int(2, 1, 0)));
            // A null list is passed by ref for GetNavigationNodes to fill, and the same variable
            // is refilled after the block is destroyed.
            List<IAreaNavNode> nodes = null;
            AreaNavUtility.GetNavigationNodes(ref nodes);
            // Nodes are keyed by the cell they stand above, found by dividing world position by
            // the grid size. The six are five floor tops at y 1 plus the block top at (2,2,0),
            // since the block covers the floor cell at (2,0,0).
            var byPos = nodes.Cast<AreaNavNode>().ToDictionary(n => Vector3Int.RoundToInt(n.GetPosition() / g));
            Assert.Equal(6, byPos.Count);
            Assert.Contains(new Vector3Int(2, 2, 0), byPos.Keys);

            // Gives the type of the link from one node to another, or null when no link leads
            // there.
            AreaNavLinkType? Link(Vector3Int from, Vector3Int to) =>
                byPos[from].GetLinks().FirstOrDefault(l => l.destinationIndex == byPos[to].GetNodeIndex())?.type;
            var start = new Vector3Int(1, 1, 0);
            Assert.Equal(AreaNavLinkType.Horizontal, Link(start, new Vector3Int(0, 1, 0)));
            Assert.Equal(AreaNavLinkType.JumpUp, Link(start, new Vector3Int(2, 2, 0)));
            Assert.Equal(AreaNavLinkType.JumpDown, Link(new Vector3Int(2, 2, 0), start));
            Assert.Equal(AreaNavLinkType.Diagonal, Link(start, new Vector3Int(0, 1, 1)));
            Assert.Null(Link(start, new Vector3Int(2, 1, 1))); // the block closes the corner
            // Each link also shows up as a pathfinding connection, so the two counts must match.
            var reached = new List<Pathfinding.GraphNode>();
            byPos[start].GetConnections(reached.Add);
            Assert.Equal(byPos[start].GetLinks().Count, reached.Count);

            // Destroying the block takes away the place on top and opens the ground under it.
            area.ApplyDamageToPosition(At(2, 1, 0), 1f);
            // Damage 1 brings the block to zero integrity and destroys it; the refreshed list
            // drops (2,2,0) and regains (2,1,0).
            AreaNavUtility.GetNavigationNodes(ref nodes);
            var positions = nodes.Select(n => Vector3Int.RoundToInt(n.GetPosition() / g)).ToList();
            Assert.DoesNotContain(new Vector3Int(2, 2, 0), positions);
            Assert.Contains(new Vector3Int(2, 1, 0), positions);
        }

        [Fact]
        public void TilesetLibraryKeepsTheLastOfDuplicateIdsAndLinksInteriorsInAnyOrder()
        {
            // Id 200 appears twice; the constructor keeps the later road entry and drops the
            // earlier one from the source list too, leaving three. Rock names 150 as its interior
            // before 150 is listed and the link still resolves, while road names 7, which has no
            // entry, so its interior stays null.
            var source = new AreaTilesetDatabaseSerialized
            {
                tilesets = new List<AreaTilesetSerialized>
                {
                    new AreaTilesetSerialized { id = 10, name = "rock", idOfInterior = 150 },
                    new AreaTilesetSerialized { id = 200, name = "road_old" },
                    new AreaTilesetSerialized { id = 150, name = "dirt" },
                    new AreaTilesetSerialized { id = 200, name = "road", idOfInterior = 7 },
                }
            };
            var db = new AreaTilesetDatabase(source);
            Assert.Equal(new[] { 10, 150, 200 }, db.tilesets.Keys);
            Assert.Equal("road", db.tilesetRoad.name);
            Assert.Equal(3, source.tilesets.Count);
            // The fallback tileset carries the id-150 entry as its interior; that same entry is
            // the terrain tileset and is flagged as used as an interior.
            Assert.Same(db.tilesets[150], db.tilesetFallback.interior);
            Assert.Same(db.tilesetTerrain, db.tilesets[150]);
            Assert.True(db.tilesetTerrain.usedAsInterior);
            Assert.Null(db.tilesetRoad.interior);
            // Each tileset gets a block table of 256 entries.
            Assert.Equal(256, db.tilesetRoad.blocks.Length);

            // Saving the library and loading it again keeps the interior link.
            var again = new AreaTilesetDatabase(new AreaTilesetDatabaseSerialized(db));
            Assert.Equal("dirt", again.tilesetFallback.interior.name);
            Assert.False(again.tilesetFallback.usedAsInterior);
        }

        [Fact]
        public void UnitPathOverTheLevelClimbsTheBlockByAJumpAtItsCost()
        {
            // Area settings with four move costs are loaded from a temporary file, which is
            // deleted right after; the test relies on the linker keeping the loaded values.
            string settings = System.IO.Path.Combine(Application.dataPath, "Configs", "Data", "Settings");
            System.IO.Directory.CreateDirectory(settings);
            string file = System.IO.Path.Combine(settings, "area.yaml");
            System.IO.File.WriteAllText(file, "horizontalCost: 10\ndiagonalCost: 14\njumpUpCost: 30\njumpDownCost: 20\n");
            DataLinker<DataContainerSettingsArea>.LoadData();
            System.IO.File.Delete(file);
            Load(new Vector3Int(3, 3, 2), Floor(3, 2).Append(new Vector3Int(2, 1, 0)));

            // The combat pathfinding system sets up the pathfinder and scans the level on request.
            var contexts = new Contexts();
            // Initialize sets up the pathfinder, and the rescan request set before Execute makes
            // it scan the loaded level, giving the same six nodes as the navigation test.
            var pathfinding = new PhantomBrigade.Combat.Systems.CombatPathfindingSystem(contexts);
            pathfinding.Initialize();
            contexts.combat.isPathRescanRequest = true;
            pathfinding.Execute();
            var graph = contexts.combat.pathfindingLink.graph;
            Assert.Equal(6, graph.nodeCount);

            var seeker = new GameObject("unit").AddComponent<Pathfinding.Seeker>();
            List<AreaNavLink> links = null;
            List<Vector3> points = null;
            // The callback keeps the path's world points and its link types; PlayerLoopRunner.Step
            // advances one frame so the path is done before the asserts.
            seeker.StartPath(At(0, 1, 0), At(2, 2, 0), path =>
            {
                points = path.vectorPath;
                links = AreaNavUtility.GetLinksFromNodePath(path);
            });
            PlayerLoopRunner.Step();
            // The pathfinder object is destroyed here so it does not stay in the scene.
            Object.DestroyImmediate(contexts.combat.pathfindingLink.pathfinder.gameObject);

            Assert.Equal(new[] { At(0, 1, 0), At(1, 1, 0), At(2, 2, 0) }, points);
            Assert.Equal(new[] { AreaNavLinkType.Horizontal, AreaNavLinkType.JumpUp }, links.Select(l => l.type));
            var nodes = graph.nodes.ToDictionary(n => Vector3Int.RoundToInt(n.GetPosition() / g));
            // The path takes one horizontal step and then jumps onto the block, and that jump link
            // costs 30, the jumpUpCost from the settings file.
            Assert.Equal(30u, nodes[new Vector3Int(1, 1, 0)].GetConnectionCost(nodes[new Vector3Int(2, 2, 0)]));
        }
    }
}
