using System;
using System.Collections.Generic;
using System.Reflection;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;
using Xunit;

namespace Tests.Overworld
{
    [Collection("Overworld")]
    public class FunctionTests
    {
        [Fact]
        public void InstallingABasePartRunsItsOverworldFunctionsOnTheBaseMemory()
        {
            Campaign.Config("base_part", "ow_radar", "effect:\n  functions:\n  - !ModifyBaseMemory {changes: [{key: feature_radar, change: Set, value: 2}]}\n");
            DataMultiLinker<DataContainerBasePart>.LoadData();
            var playerBase = Campaign.Start();

            Assert.True(BasePartUtility.TryInstallPart("ow_radar", false, false));
            Assert.True(playerBase.TryGetMemoryFloat("feature_radar", out float radar));
            Assert.Equal(2f, radar);
        }

        [Fact]
        public void ScenarioSlotCheckRejectsABaseWhoseMemoryFailsIt()
        {
            Campaign.Config("scenario", "ow_ambush", "core: {stepOnStart: start}\nsteps:\n  start:\n    unitGroups:\n    - !DataBlockScenarioUnitGroupFilter\n" +
                "      check: {checksBase: [!CheckMemory {memory: {checks: [{key: feature_radar, valueCheck: GreaterEqual, value: 1}]}}]}\n");
            DataMultiLinker<DataContainerScenario>.LoadData();
            var playerBase = Campaign.Start();
            var check = DataMultiLinker<DataContainerScenario>.GetEntry("ow_ambush").steps["start"].unitGroups[0].check;

            Assert.False(check.IsPassed());
            playerBase.SetMemoryFloat("feature_radar", 1f);
            Assert.True(check.IsPassed());
        }

        /// <summary>A view as the UI scene holds it: its widgets and prefabs on child objects, then woken.</summary>
        private static T View<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var view = go.AddComponent<T>();
            Fill(view, 1);
            go.SetActive(true);
            return view;
        }

        private static void Fill(Component target, int depth)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                if (field.GetValue(target) != null)
                    continue;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(type));
                else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(target.transform);
                    if (type == typeof(GameObject))
                    {
                        field.SetValue(target, child);
                        continue;
                    }
                    var component = type == typeof(Transform) ? child.transform : child.AddComponent(type);
                    if (depth > 0)
                        Fill(component, depth - 1);
                    field.SetValue(target, component);
                }
            }
        }

        /// <summary>Enters the event through the event window and the views it reports to.</summary>
        private static void Enter(string eventKey, OverworldEntity target)
        {
            var views = new Component[] { View<CIViewInternalBuildInfo>(), View<CIViewOverlayButtons>(), View<CIViewOverworldSelectionInfo>(), View<CIViewOverworldEvent>(),
                View<CIViewPauseRoot>(), View<CIViewDebriefingSalvage>(), View<CIViewOverworldProcess>(), View<CIViewBaseLoadout>(), View<CIViewCombatEventLog>(), View<CIViewInternalCombatSpawn>() };
            PlayerLoopRunner.Step(0f);
            try
            {
                Assert.True(OverworldEventUtility.TryEnterEvent(eventKey, target, false, false));
            }
            finally
            {
                foreach (var view in views)
                {
                    view.GetType().GetField("ins").SetValue(null, null);
                    UnityEngine.Object.DestroyImmediate(view.gameObject);
                }
            }
        }

        [Fact]
        public void EventStepMovesThePilotsOfItsTargetToTheBase()
        {
            Campaign.Config("overworld_event", "ow_prison_break", "stepOnStart: start\nsteps:\n  start:\n    functions: [!TransferTargetPilotsToBase {}]\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            var playerBase = Campaign.Start();
            var prison = Campaign.Site("prison", "Invaders");
            var pilot = UnitUtilities.CreatePilotEntity(false, "Phantoms", "pilot_captive");
            pilot.ReplaceEntityLinkPersistentParent(prison.id.id);

            Enter("ow_prison_break", prison.GetLinkedOverworldEntity());
            Assert.Equal(playerBase.id.id, pilot.entityLinkPersistentParent.persistentID);
        }

        [Fact]
        public void EventStepSpawnsASiteInTheProvinceOfItsTargetUnderItsLookupKey()
        {
            Campaign.Config("overworld_event", "ow_outpost_found", "stepOnStart: start\nsteps:\n  start:\n    functions:\n    - !CreateOverworldEntity {data: {spawnLookupKey: outpost, " +
                "locationProvider: TargetProvince, generationProfileCustom: true, generationProfile: {siteTags: {type_outpost: true}}, spawnGroupKey: sites, faction: Invaders}}\n");
            Campaign.Config("overworld_entity_blueprint", "ow_outpost", "tags: [type_outpost]\ncore: {faction: Phantoms}\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            Campaign.Start();
            var province = Contexts.sharedInstance.overworld.CreateEntity();
            province.ReplaceNameInternal("province_north");
            province.AddDataKeyOverworldProvince("province_north");
            province.ReplaceProvinceLevel(1);
            var point = new DataBlockOverworldProvincePoint { position = new Vector3(5f, 0f, 5f) };
            province.AddDataLinkOverworldProvince(new DataContainerOverworldProvinceBlueprint { key = "province_north",
                spawns = new SortedDictionary<string, List<DataBlockOverworldProvincePoint>> { { "sites", new List<DataBlockOverworldProvincePoint> { point } } } });
            province.AddProvinceSpawnAvailability(new Dictionary<string, HashSet<int>> { { "sites", new HashSet<int>() } });
            var scout = Campaign.Site("scout", "Invaders").GetLinkedOverworldEntity();
            scout.ReplaceProvinceResidentStatic("province_north");

            Enter("ow_outpost_found", scout);
            var outpost = IDUtility.GetPersistentEntity(Contexts.sharedInstance.overworld.eventInProgressSpawns.persistentIDs["outpost"]);
            var outpostOverworld = outpost.GetLinkedOverworldEntity();
            Assert.Equal(("Invaders", "ow_outpost", "province_north"), (outpost.faction.s, outpostOverworld.dataLinkOverworldEntityBlueprint.data.key, outpostOverworld.provinceResidentStatic.provinceNameInternal));
            Assert.Equal(point.position, outpostOverworld.position.v);
        }
    }
}
