using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;
using Xunit;

namespace Tests.Overworld
{
    [Collection("Overworld")]
    public class ScenarioTests
    {
        private const string Spawns = "spawnGroups:\n  player: {points: [{point: {x: 0, y: 0, z: 0}}]}\n";

        private static PersistentEntity Setup()
        {
            Campaign.Config("scenario", "convoy_raid", "hidden: false\ntags: [convoy]\ncore: {stepOnStart: start}\nsteps:\n  start: {tags: [wave]}\n  late: {}\nareas: {tagFilter: {terrain_open: true}}\n");
            Campaign.Config("scenario", "convoy_secret", "tags: [convoy]\ncore: {stepOnStart: start}\nsteps:\n  start: {}\n");
            Campaign.Config("scenario", "convoy_broken", "hidden: false\ntags: [defense]\ncore: {stepOnStart: missing}\nsteps:\n  start: {}\n");
            Campaign.Config("combat_area", "area_desert", "tags: [terrain_open, biome_desert]\n" + Spawns);
            Campaign.Config("combat_area", "area_forest", "tags: [terrain_open, biome_forest]\n" + Spawns);
            Campaign.Config("combat_area", "area_canyon", "tags: [biome_desert]\n" + Spawns);
            Campaign.Config("combat_area", "area_empty", "tags: [terrain_open]\nhidden: true\n");
            Campaign.Config("overworld_entity_blueprint", "site_convoy", "core: {faction: Invaders}\nscenarios: {tags: {convoy: true}}\nareas: {tags: {biome_desert: true}}\n" +
                "scenarioUnits:\n- {tags: {wave: true}, step: true, unitGroups: [!DataBlockScenarioUnitGroupFilter {tags: {type_tank: true}}]}\n");
            DataMultiLinker<DataContainerScenario>.LoadData();
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            Campaign.Start();
            return OverworldUtility.InstantiateFromBlueprint("site_convoy", new Vector3(10f, 0f, 0f), Quaternion.identity, -1, "convoy").GetLinkedPersistentEntity();
        }

        [Fact]
        public void EventCombatOnASitePicksAScenarioByItsTagsAndAnAreaBiasedToTheSite()
        {
            var site = Setup();
            var persistent = Contexts.sharedInstance.persistent;
            var combat = new DataBlockOverworldEventCombat { scenarioTagsFromTarget = true, optional = false };
            ScenarioUtility.StartCombatFromBlock(IDUtility.playerBasePersistent, site, null, combat, new HashSet<string> { "block_escalation" });
            var request = persistent.combatRequest;
            Assert.Equal(("convoy_raid", site.id.id, false), (request.scenarioKey, request.hostPersistentID, request.optional));
            Assert.Contains("block_escalation", request.modifiersActive);

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("convoy_raid");
            var siteBlueprint = site.GetLinkedOverworldEntity().dataLinkOverworldEntityBlueprint.data;
            Assert.Equal("area_desert", ScenarioUtility.GetAreaKeyBiased(scenario.areasProc.tagFilter, siteBlueprint.areasProcessed.tags));
        }

        [Fact]
        public void OnlyScenariosWithTheirStartStepAndAreasWithSpawnGroupsCanHostCombat()
        {
            Setup();
            var scenarios = DataMultiLinker<DataContainerScenario>.data;
            var areas = DataMultiLinker<DataContainerCombatArea>.data;
            Assert.True(ScenarioUtility.IsScenarioValid(scenarios["convoy_raid"]));
            Assert.False(ScenarioUtility.IsScenarioValid(scenarios["convoy_broken"]));
            Assert.True(ScenarioUtility.IsAreaValid(areas["area_desert"]));
            Assert.False(ScenarioUtility.IsAreaValid(areas["area_empty"]));
        }
    }
}
