/*
 * Checks combat scenario setup against YAML scenarios, combat areas, unit groups and a convoy
 * site. It covers picking a scenario and a site-biased area for an event combat, validity of
 * scenarios and areas, regenerating a scenario with the site's unit groups, choosing and spawning
 * a unit group for a slot, and choosing a spawn group by tags, room and distance. Setup writes the
 * shared data, loads scenarios and areas, starts the campaign and places the convoy site. Later
 * tests add and load their own files after it.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// A single player spawn group with one point at the origin, appended to the areas that are
        /// meant to have spawn groups.
        /// </summary>
        private const string Spawns = "spawnGroups:\n  player: {points: [{point: {x: 0, y: 0, z: 0}}]}\n";

        private static PersistentEntity Setup()
        {
            // convoy_raid is visible, tagged convoy and starts on a step it defines. convoy_secret
            // has the convoy tag but no hidden: false. convoy_broken names a start step it lacks.
            Campaign.Config("scenario", "convoy_raid", "hidden: false\ntags: [convoy]\ncore: {stepOnStart: start}\nsteps:\n  start: {tags: [wave]}\n  late: {}\nareas: {tagFilter: {terrain_open: true}}\n");
            Campaign.Config("scenario", "convoy_secret", "tags: [convoy]\ncore: {stepOnStart: start}\nsteps:\n  start: {}\n");
            Campaign.Config("scenario", "convoy_broken", "hidden: false\ntags: [defense]\ncore: {stepOnStart: missing}\nsteps:\n  start: {}\n");
            // Desert and forest are open terrain, canyon is desert but not open, and empty is
            // hidden with no spawn groups.
            Campaign.Config("combat_area", "area_desert", "tags: [terrain_open, biome_desert]\n" + Spawns);
            Campaign.Config("combat_area", "area_forest", "tags: [terrain_open, biome_forest]\n" + Spawns);
            Campaign.Config("combat_area", "area_canyon", "tags: [biome_desert]\n" + Spawns);
            Campaign.Config("combat_area", "area_empty", "tags: [terrain_open]\nhidden: true\n");
            // The site asks for convoy scenarios and desert areas, and supplies type_tank unit
            // groups to steps tagged wave.
            Campaign.Config("overworld_entity_blueprint", "site_convoy", "core: {faction: Invaders}\nscenarios: {tags: {convoy: true}}\nareas: {tags: {biome_desert: true}}\n" +
                "scenarioUnits:\n- {tags: {wave: true}, step: true, unitGroups: [!DataBlockScenarioUnitGroupFilter {tags: {type_tank: true}}]}\n");
            DataMultiLinker<DataContainerScenario>.LoadData();
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            // Setup loads no blueprints itself: site_convoy is written before Campaign.Start,
            // whose blueprint load comes after that write.
            Campaign.Start();
            return OverworldUtility.InstantiateFromBlueprint("site_convoy", new Vector3(10f, 0f, 0f), Quaternion.identity, -1, "convoy").GetLinkedPersistentEntity();
        }

        [Fact]
        public void EventCombatOnASitePicksAScenarioByItsTagsAndAnAreaBiasedToTheSite()
        {
            var site = Setup();
            var persistent = Contexts.sharedInstance.persistent;
            // Scenario tags come from the target site, so convoy decides. convoy_raid is expected,
            // not convoy_secret.
            var combat = new DataBlockOverworldEventCombat { scenarioTagsFromTarget = true, optional = false };
            ScenarioUtility.StartCombatFromBlock(IDUtility.playerBasePersistent, site, null, combat, new HashSet<string> { "block_escalation" });
            var request = persistent.combatRequest;
            Assert.Equal(("convoy_raid", site.id.id, false), (request.scenarioKey, request.hostPersistentID, request.optional));
            Assert.Contains("block_escalation", request.modifiersActive);

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("convoy_raid");
            var siteBlueprint = site.GetLinkedOverworldEntity().dataLinkOverworldEntityBlueprint.data;
            // The raid's filter needs terrain_open, which rules out canyon and leaves desert and
            // forest. The site's biome_desert then tips the choice to desert.
            Assert.Equal("area_desert", ScenarioUtility.GetAreaKeyBiased(scenario.areasProc.tagFilter, siteBlueprint.areasProcessed.tags));
        }

        [Fact]
        public void OnlyScenariosWithTheirStartStepAndAreasWithSpawnGroupsCanHostCombat()
        {
            Setup();
            var scenarios = DataMultiLinker<DataContainerScenario>.data;
            var areas = DataMultiLinker<DataContainerCombatArea>.data;
            Assert.True(ScenarioUtility.IsScenarioValid(scenarios["convoy_raid"]));
            // Fails because its start step, missing, is not among its steps.
            Assert.False(ScenarioUtility.IsScenarioValid(scenarios["convoy_broken"]));
            Assert.True(ScenarioUtility.IsAreaValid(areas["area_desert"]));
            // This area is hidden and has no spawn groups.
            Assert.False(ScenarioUtility.IsAreaValid(areas["area_empty"]));
        }

        [Fact]
        public void RegeneratedScenarioTakesTheSiteUnitGroupsIntoTheStepsTheyAreTaggedFor()
        {
            var site = Setup();
            Contexts.sharedInstance.persistent.ReplaceCombatSiteLink(site.id.id);
            ScenarioUtility.RegenerateCurrentScenario("convoy_raid", 5);
            // Regenerating a second time must not add the unit group again, so start still holds
            // exactly one.
            ScenarioUtility.RegenerateCurrentScenario("convoy_raid", 5);

            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("convoy_raid");
            var group = Assert.IsType<DataBlockScenarioUnitGroupFilter>(Assert.Single(scenario.stepsProc["start"].unitGroups));
            Assert.True(group.tags["type_tank"]);
            // The late step has no wave tag, so it gets no unit groups. The authored steps stay
            // without unit groups, and only stepsProc receives them.
            Assert.Null(scenario.stepsProc["late"].unitGroups);
            Assert.Null(scenario.steps["start"].unitGroups);
        }

        [Fact]
        public void SlotUnitGroupIsPickedByTagsAndItsUnitsSpawnHiddenOnSeparatePoints()
        {
            var site = Setup();
            Campaign.Config("unit_blueprint", "mech_test", "classTag: tank\n");
            Campaign.Config("unit_preset", "tank", "blueprint: mech_test\n");
            string grades = "unitsPerGrade:\n- {units: [{key: tank}]}\n- {units: [{key: tank, countMin: 2}]}\n";
            Campaign.Config("combat_unit_group", "tanks", "tags: [type_tank]\n" + grades);
            // tanks_hidden has the right tag but is hidden, and scouts has the wrong tag, so only
            // tanks should match. Each group defines two grades, the second with countMin 2.
            Campaign.Config("combat_unit_group", "tanks_hidden", "hidden: true\ntags: [type_tank]\n" + grades);
            Campaign.Config("combat_unit_group", "scouts", "tags: [type_scout]\n" + grades);
            // Three enemy points, enough for the two units expected.
            Campaign.Config("combat_area", "area_field", "tags: [open]\nspawnGroups:\n  enemy: {points: [{point: {x: 1, y: 0, z: 0}}, {point: {x: 2, y: 0, z: 0}}, {point: {x: 3, y: 0, z: 0}}]}\n");
            Campaign.Config("unit_performance_class", "weight_light", "group: weight\n");
            DataMultiLinker<DataContainerUnitPerformanceClass>.LoadData();
            DataMultiLinker<DataContainerUnitBlueprint>.LoadData();
            DataMultiLinker<DataContainerUnitPreset>.LoadData();
            DataMultiLinker<DataContainerCombatUnitGroup>.LoadData();
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            var scenario = DataMultiLinker<DataContainerScenario>.GetEntry("convoy_raid");
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry("area_field");
            // Asks for grade 3 although the groups define only grades 0 and 1. The expected result
            // is grade 1, the last one, with count 2 from its countMin.
            var slot = new DataBlockScenarioUnitGroupFilter { tags = new SortedDictionary<string, bool> { { "type_tank", true } }, baseGrade = 3 };

            ScenarioUtility.PickUnitGroup(scenario, area, 0, slot, site, out bool saved, out string groupKey, out int grade, out int count);
            Assert.Equal((true, "tanks", 1, 2), (saved, groupKey, grade, count));

            var indexes = new List<int>();
            // indexes collects the combat IDs of the created units, which the loop then checks.
            var units = ScenarioUtility.CreateUnitsFromGroup(scenario, area, site, slot, "enemy", groupKey, grade, -1, indexes);
            Assert.Equal(2, units.Count);
            var positions = new HashSet<Vector3>();
            foreach (var unit in units)
            {
                var unitCombat = unit.GetLinkedCombatEntity();
                Assert.Contains(unitCombat.id.id, indexes);
                Assert.True(unitCombat.isHidden);
                // Each unit takes the site's faction, has the site as parent, has a linked pilot
                // and stands on its own spawn point.
                Assert.Equal(("Invaders", site.id.id), (unit.faction.s, unit.entityLinkPersistentParent.persistentID));
                Assert.NotNull(IDUtility.GetLinkedPilot(unit));
                positions.Add(unitCombat.position.v);
            }
            Assert.Equal(2, positions.Count);
        }

        [Fact]
        public void SpawnGroupForASlotMatchesItsTagsHasRoomAndKeepsItsDistance()
        {
            // Builds a YAML list of count points at the given x, with z running from 0 to count-1.
            string Points(int x, int count) => "[" + string.Join(", ", System.Linq.Enumerable.Range(0, count).Select(i => $"{{point: {{x: {x}, y: 0, z: {i}}}}}")) + "]";
            Campaign.Config("combat_area", "area_spawns", "tags: [spawns]\nspawnGroups:\n" +
                $"  player: {{tags: [player], points: {Points(0, 3)}}}\n  enemy_near: {{tags: [enemy], points: {Points(10, 3)}}}\n  enemy_far: {{tags: [enemy], points: {Points(100, 2)}}}\n");
            DataMultiLinker<DataContainerCombatArea>.LoadData();
            Campaign.Start();
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry("area_spawns");
            var enemy = new SortedDictionary<string, bool> { { "enemy", true } };
            var loose = new DataBlockScenarioUnitGroup { spawnTags = enemy, spawnCountStrict = false };
            var strict = new DataBlockScenarioUnitGroup { spawnTags = enemy };
            var away = new DataBlockScenarioUnitGroup { spawnTags = enemy, spawnCountStrict = false,
                filterDistancePlayer = new DataBlockOverworldEventSubcheckFloat { check = FloatCheckMode.Greater, value = 50f } };

            Assert.Equal("enemy_near", ScenarioUtility.GetSpawnGroup(area, loose, 3, "test", true, null).key);
            // strict leaves spawnCountStrict at its default. For 2 units it picks enemy_far, whose
            // point count is exactly 2, over enemy_near with 3.
            Assert.Equal("enemy_far", ScenarioUtility.GetSpawnGroup(area, strict, 2, "test", true, null).key);
            // The distance filter measures from the last player spawn group, set here to player at
            // x 0, so only enemy_far at x 100 is beyond 50. It is reset to null afterwards.
            ScenarioUtility.spawnGroupPlayerLast = area.spawnGroupsProc["player"];
            Assert.Equal("enemy_far", ScenarioUtility.GetSpawnGroup(area, away, 1, "test", true, null).key);
            ScenarioUtility.spawnGroupPlayerLast = null;

            // Marks 2 of enemy_near's points in the combat setup data, which leaves it only 1. A
            // request for 2 then goes to enemy_far, and a request for 3 finds no group.
            Contexts.sharedInstance.persistent.ReplaceCombatSetupData(null, null, null, new SortedDictionary<string, int> { { "enemy_near", 2 } }, false);
            Assert.Equal("enemy_far", ScenarioUtility.GetSpawnGroup(area, loose, 2, "test", true, null).key);
            Assert.Null(ScenarioUtility.GetSpawnGroup(area, loose, 3, "test", true, null));
        }
    }
}
