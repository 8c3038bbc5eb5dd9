/*
 * Checks that a unit on the empty map edge, with its chaser due west, flees east into the province
 * behind it. Two province blueprints are written and loaded, and a campaign is started. The two
 * entities are then made straight in the overworld context and linked through the fleeing one's
 * blackboards, and the flee action is ticked once. Dispose deletes the blueprints again.
 */
using System.Collections.Generic;
using System.IO;
using PhantomBrigade.AIOverworld.BT;
using PhantomBrigade.AIOverworld.BT.Nodes;
using PhantomBrigade.Data;
using Tests.Overworld;
using UnityEngine;
using Xunit;

namespace Tests.AI
{
    /// <summary>
    /// One xUnit collection runs its tests one at a time, which matters because this test changes
    /// Contexts.sharedInstance.
    /// </summary>
    [Collection("AI")]
    public class OverworldFleeTests : System.IDisposable
    {
        /// <summary>Drops the provinces again, so entities other tests place near them stay outside any.</summary>
        public void Dispose()
        {
            Directory.Delete(Path.Combine(Application.dataPath, "Configs", "Data", "overworld_province_blueprint"), true);
            DataMultiLinker<DataContainerOverworldProvinceBlueprint>.LoadData();
        }

        [Fact]
        public void AUnitOnTheEmptyMapEdgeFleesStraightAwayIntoTheProvinceBehindIt()
        {
            // The map's empty edge around the origin, a province from x = 10 on.
            foreach (var (key, x0, x1) in new[] { ("empty", -10, 10), ("flee_land", 10, 60) })
                Campaign.Config("overworld_province_blueprint", key, $"position: {{x: {(x0 + x1) / 2}, y: 0, z: 0}}\nborder: [{{x: {x0}, y: 0, z: -30}}, " +
                    $"{{x: {x1}, y: 0, z: -30}}, {{x: {x1}, y: 0, z: 30}}, {{x: {x0}, y: 0, z: 30}}]\n");
            // The "empty" province spans x -10 to 10 and flee_land spans x 10 to 60, each with its
            // position centred between its ends (x 0 and x 35).
            DataMultiLinker<DataContainerOverworldProvinceBlueprint>.LoadData();
            Campaign.Start();
            var overworld = Contexts.sharedInstance.overworld;
            overworld.ReplaceSimulationDeltaTime(1f);
            var chaser = overworld.CreateEntity();
            chaser.ReplacePosition(new Vector3(-10f, 0f, 0f));
            var self = overworld.CreateEntity();
            self.ReplacePosition(Vector3.zero);
            self.ReplaceRotation(Quaternion.identity);
            self.AddAgentEntityBlackboard(new Dictionary<string, int> { ["chaser"] = chaser.id.id });
            self.AddAgentDataBlackboard(new Dictionary<string, float>(), new Dictionary<string, Vector3>());

            Assert.Equal(BTStatus.Success, new BTAction_FleeEntity("chaser", "fallback", "flee").Tick(self));
            // The point lies at x 20, ten units past flee_land's near border at x 10.
            Assert.True(Vector3.Distance(new Vector3(20f, 0f, 0f), self.agentDataBlackboard.vectorData["flee"]) < 0.01f);
            Assert.Equal(0f, self.agentDataBlackboard.floatData["rotation_direction"]);
        }
    }
}
