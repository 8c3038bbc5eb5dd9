/*
 * Tests run campaign data through the overworld: base part effects, scenario memory checks,
 * retreat and event functions. Each test feeds YAML text to Campaign.Config, reloads the matching
 * DataMultiLinker, then starts a campaign and builds the entities it needs by hand. Event tests go
 * through Enter, which builds the UI views with View and Fill, enters the event, lets the caller
 * act on the event window, and then clears every view's static instance. The "Overworld"
 * collection groups these tests with the save tests.
 */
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
        public void InstalledBasePartRunsItsOverworldFunctionsAndReplaysTheLoadTimeOnesOnLoad()
        {
            // The part has one plain function that offsets radar_built by 1 and one load-time
            // function that offsets radar_online by 1.
            Campaign.Config("base_part", "ow_radar", "effect:\n  functions: [!ModifyBaseMemory {changes: [{key: radar_built, change: Offset, value: 1}]}]\n" +
                "  functionsOnLoad: [!ModifyBaseMemory {changes: [{key: radar_online, change: Offset, value: 1}]}]\n");
            DataMultiLinker<DataContainerBasePart>.LoadData();
            var playerBase = Campaign.Start();

            Assert.True(BasePartUtility.TryInstallPart("ow_radar", false, false));
            BasePartUtility.RefreshEffectsOnLoad();
            // radar_online reaches 2, one offset when the part is installed and one more from the
            // replay, while radar_built stays at 1 because the replay leaves the plain functions
            // alone.
            Assert.Equal((1f, 2f), (playerBase.eventMemory.s["radar_built"], playerBase.eventMemory.s["radar_online"]));
        }

        [Fact]
        public void ScenarioSlotChecksRejectABaseOrCombatSiteWhoseMemoryFailsThem()
        {
            // Builds the YAML for one unit group whose filter holds a single CheckMemory under the
            // given list, checksBase for the player base or checksTarget for the combat site.
            string Group(string list, string check) => $"    - !DataBlockScenarioUnitGroupFilter\n      check: {{{list}: [!CheckMemory {{memory: {{checks: [{check}]}}}}]}}\n";
            Campaign.Config("scenario", "ow_ambush", "core: {stepOnStart: start}\nsteps:\n  start:\n    unitGroups:\n" +
                Group("checksBase", "{key: feature_radar, valueCheck: GreaterEqual, value: 1}") + Group("checksTarget", "{key: site_alarm}"));
            DataMultiLinker<DataContainerScenario>.LoadData();
            var playerBase = Campaign.Start();
            var site = Campaign.Site("depot", "Invaders");
            // Linking the site as the combat site is what lets checksTarget read the site's memory
            // instead of the base's.
            Contexts.sharedInstance.persistent.ReplaceCombatSiteLink(site.id.id);
            var groups = DataMultiLinker<DataContainerScenario>.GetEntry("ow_ambush").steps["start"].unitGroups;

            // The first pass fails both groups: the base has no feature_radar yet, and site_alarm
            // is set on the base, not on the site.
            playerBase.SetMemoryFloat("site_alarm", 1f);
            Assert.Equal((false, false), (groups[0].check.IsPassed(), groups[1].check.IsPassed()));
            playerBase.SetMemoryFloat("feature_radar", 1f);
            // Setting site_alarm to 0 passes the second group, so a check that names only a key
            // passes once the key exists, even at zero.
            site.SetMemoryFloat("site_alarm", 0f);
            Assert.Equal((true, true), (groups[0].check.IsPassed(), groups[1].check.IsPassed()));
        }

        /// <summary>A view as the UI scene holds it: wired (see Fill) while inactive, then woken.</summary>
        private static T View<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // A component added to an inactive object does not get Awake until the object is
            // activated, so Fill can wire its fields first.
            go.SetActive(false);
            var view = go.AddComponent<T>();
            // Depth 2 fills the view's own fields, their fields, and the fields one level below
            // those, which gives three levels in all.
            Fill(view, 2);
            go.SetActive(true);
            return view;
        }

        /// <summary>
        /// What the scene wires into a view, to the given depth: empty lists, and its widgets,
        /// holders and prefabs on child objects (a button on its sprite).
        /// </summary>
        private static void Fill(Component target, int depth)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                // Fields that already hold a value keep it, and abstract types are skipped because
                // they cannot be created.
                if (field.GetValue(target) != null || type.IsAbstract)
                    continue;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(type));
                else if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(target.transform);
                    // A GameObject field takes the child itself, and a Transform field takes the
                    // child's existing transform, because a second Transform cannot be added.
                    object value = type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : child.AddComponent(type);
                    // Every CIBase widget gets a UISprite on the same child object.
                    if (value is CIBase)
                        child.AddComponent<UISprite>();
                    // Recursion stops at depth 0, so a field whose type refers back to itself
                    // cannot nest forever.
                    if (depth > 0 && value is MonoBehaviour behaviour)
                        Fill(behaviour, depth - 1);
                    field.SetValue(target, value);
                }
            }
        }

        /// <summary>Enters the event through the event window and the views it reports to, then does what the player does next.</summary>
        private static void Enter(string eventKey, OverworldEntity target, Action<CIViewOverworldEvent> then = null)
        {
            // Each view is made with View, so each one is wired and awake before the event is
            // entered.
            var views = new Component[] { View<CIViewInternalBuildInfo>(), View<CIViewOverlayButtons>(), View<CIViewOverworldSelectionInfo>(), View<CIViewOverworldEvent>(),
                View<CIViewPauseRoot>(), View<CIViewDebriefingSalvage>(), View<CIViewOverworldProcess>(), View<CIViewBaseLoadout>(), View<CIViewCombatEventLog>(), View<CIViewInternalCombatSpawn>(), View<CIViewOverworldState>() };
            PlayerLoopRunner.Step(0f);
            try
            {
                Assert.True(OverworldEventUtility.TryEnterEvent(eventKey, target, false, false));
                // The callback gets the event window through its static ins field, or gets nothing
                // at all when no callback is given.
                then?.Invoke(CIViewOverworldEvent.ins);
            }
            finally
            {
                foreach (var view in views)
                {
                    // Clearing ins keeps a destroyed view from reaching the next test, and every
                    // type in the list must have a public static field named ins, or GetField
                    // returns null and the cleanup throws.
                    view.GetType().GetField("ins").SetValue(null, null);
                    // DestroyImmediate is used because Destroy would wait for the end of a frame,
                    // which these tests never run.
                    UnityEngine.Object.DestroyImmediate(view.gameObject);
                }
            }
        }

        [Fact]
        public void RetreatPassesOverAResupplySiteInAProvinceThatIsNotKnown()
        {
            Campaign.Start();
            var depot = Campaign.Site("depot", "Phantoms").GetLinkedOverworldEntity();
            depot.isResupplySite = true;
            // The only resupply site sits in a province that is not known, so the retreat has
            // nowhere to head.
            depot.ReplaceProvinceResidentStatic("province_unknown");

            OverworldIndirectFunctions.StartRetreat();
            // When the site is passed over, no simulation lock countdown is started.
            Assert.False(Contexts.sharedInstance.overworld.hasSimulationLockCountdown);
        }

        [Fact]
        public void EventStepWithAUnitActorMovesThePilotsOfItsTargetToTheBase()
        {
            // The unit actor is picked from Self, which here is the base, and the step's single
            // function moves the target's pilots.
            Campaign.Config("overworld_event", "ow_prison_break", "stepOnStart: start\nactorsUnits:\n  lead: {source: Self, pick: First}\n" +
                "steps:\n  start:\n    functions: [!TransferTargetPilotsToBase {}]\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            var playerBase = Campaign.Start();
            // A unit parented to the base gives the unit actor something to pick.
            var unit = Contexts.sharedInstance.persistent.CreateEntity();
            unit.isUnitTag = true;
            unit.ReplaceEntityLinkPersistentParent(playerBase.id.id);
            var prison = Campaign.Site("prison", "Invaders");
            var pilot = UnitUtilities.CreatePilotEntity(false, "Phantoms", "pilot_captive");
            // The captive starts under the prison, which is the event's target.
            pilot.ReplaceEntityLinkPersistentParent(prison.id.id);

            Enter("ow_prison_break", prison.GetLinkedOverworldEntity());
            Assert.Equal(playerBase.id.id, pilot.entityLinkPersistentParent.persistentID);
        }

        [Fact]
        public void EventStepSpawnsASiteInTheProvinceOfItsTargetUnderItsLookupKey()
        {
            // The function spawns a site under the lookup key outpost in the target's province,
            // uses the sites spawn group, and picks a blueprint by the type_outpost tag.
            Campaign.Config("overworld_event", "ow_outpost_found", "stepOnStart: start\nsteps:\n  start:\n    functions:\n    - !CreateOverworldEntity {data: {spawnLookupKey: outpost, " +
                "locationProvider: TargetProvince, generationProfileCustom: true, generationProfile: {siteTags: {type_outpost: true}}, spawnGroupKey: sites, faction: Invaders}}\n");
            // The blueprint carries the type_outpost tag so that the profile can find it, and its
            // Phantoms faction is overridden by the function's Invaders.
            Campaign.Config("overworld_entity_blueprint", "ow_outpost", "tags: [type_outpost]\ncore: {faction: Phantoms}\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            Campaign.Start();
            // The province is built by hand with exactly one spawn point in sites and an empty
            // availability set, so that single point is the only place the spawn can go.
            var province = Contexts.sharedInstance.overworld.CreateEntity();
            province.ReplaceNameInternal("province_north");
            province.AddDataKeyOverworldProvince("province_north");
            province.ReplaceProvinceLevel(1);
            var point = new DataBlockOverworldProvincePoint { position = new Vector3(5f, 0f, 5f) };
            province.AddDataLinkOverworldProvince(new DataContainerOverworldProvinceBlueprint { key = "province_north",
                spawns = new SortedDictionary<string, List<DataBlockOverworldProvincePoint>> { { "sites", new List<DataBlockOverworldProvincePoint> { point } } } });
            province.AddProvinceSpawnAvailability(new Dictionary<string, HashSet<int>> { { "sites", new HashSet<int>() } });
            var scout = Campaign.Site("scout", "Invaders").GetLinkedOverworldEntity();
            // TargetProvince resolves through the scout's static residence.
            scout.ReplaceProvinceResidentStatic("province_north");

            Enter("ow_outpost_found", scout);
            var outpost = IDUtility.GetPersistentEntity(Contexts.sharedInstance.overworld.eventInProgressSpawns.persistentIDs["outpost"]);
            var outpostOverworld = outpost.GetLinkedOverworldEntity();
            Assert.Equal(("Invaders", "ow_outpost", "province_north"), (outpost.faction.s, outpostOverworld.dataLinkOverworldEntityBlueprint.data.key, outpostOverworld.provinceResidentStatic.provinceNameInternal));
            // With one point on offer, the outpost lands exactly at (5, 0, 5).
            Assert.Equal(point.position, outpostOverworld.position.v);
        }

        [Fact]
        public void EventOptionEndingTheEventMovesThePilotsOfItsTargetToTheBase()
        {
            // The option free holds the transfer function and is the only option in step start.
            Campaign.Config("overworld_event", "ow_prison_talks", "stepOnStart: start\noptions:\n  free: {functions: [!TransferTargetPilotsToBase {}]}\nsteps:\n  start: {options: [{key: free}]}\n");
            DataMultiLinker<DataContainerOverworldEvent>.LoadData();
            var playerBase = Campaign.Start();
            var prison = Campaign.Site("prison", "Invaders");
            var pilot = UnitUtilities.CreatePilotEntity(false, "Phantoms", "pilot_captive");
            pilot.ReplaceEntityLinkPersistentParent(prison.id.id);

            Enter("ow_prison_talks", prison.GetLinkedOverworldEntity(), view =>
            {
                // While the window is open the pilot is still under the prison, so the option's
                // function runs only when the option is chosen.
                Assert.Equal(prison.id.id, pilot.entityLinkPersistentParent.persistentID);
                // The option rows are children of optionHolder, and ForceClick chooses the first
                // one.
                view.optionHolder.GetChild(0).GetComponent<CIHelperBlockEventOption>().ForceClick();
            });
            Assert.Equal(playerBase.id.id, pilot.entityLinkPersistentParent.persistentID);
            // Choosing the option also ends the event.
            Assert.False(Contexts.sharedInstance.overworld.hasEventInProgress);
        }
    }
}
