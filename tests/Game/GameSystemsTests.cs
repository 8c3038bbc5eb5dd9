/*
 * Exercises the game-wide systems and the utilities shared by every context against the shared
 * contexts. Each test builds the entities or config files it needs, then drives a system's
 * Initialize, Execute, LateExecute or Cleanup by hand and checks the entities it leaves. Config
 * files go through Write into the run's data folder and are loaded by the data linkers before the
 * code under test reads them. Tests that depend on the engine's clock or frame loop advance it
 * with PlayerLoopRunner.Step. Most tests undo what they changed in statics or the scene before
 * returning, such as the time scale, the logger, scene objects and reactive subscriptions.
 */
using System.Collections.Generic;
using System.IO;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Persistent.Systems;
using Tests.Overworld;
using UnityEngine;
using Xunit;
using static Tests.Equipment.EquipmentData;

namespace Tests.Game
{
    /// <summary>The game-wide systems of the "game" state and the utilities every context shares.</summary>
    [Collection("Game")]
    public class GameSystemsTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test method, so this initializer runs
        /// before every test and each one starts on emptied contexts with no cached player base.
        /// </summary>
        private readonly Contexts contexts = FreshContexts();

        [Fact]
        public void TheStartLoadsTheLibrariesAndSettingsTheGameReads()
        {
            // Both files are written before DataLinkerInitSystem initializes. The assertions can
            // pass only if that start-up step reads the resource library and the simulation
            // settings from the data folder.
            Write("resource", "gs_supplies", "priority: 1\n");
            Write("Settings", "simulation", "logCombatRequests: true\n");
            new DataLinkerInitSystem(contexts).Initialize();

            Assert.NotNull(DataMultiLinker<DataContainerResource>.GetEntry("gs_supplies"));
            Assert.True(DataShortcuts.sim.logCombatRequests);
        }

        [Fact]
        public void ADelayedActionRunsOnceAfterItsDelayInRealSeconds()
        {
            var system = new DelayedActionSystem(contexts);
            int runs = 0;
            var action = contexts.game.CreateEntity();
            // The first delay is 0.05 seconds. The second entity has a zero delay and no callback,
            // to show how an action with nothing to run is treated.
            action.AddDelayedAction(0.05f, 0f, () => runs++);
            var empty = contexts.game.CreateEntity();
            empty.AddDelayedAction(0f, 0f, null);

            // With a time scale of zero, scaled time stands still, so the action fires only if its
            // delay counts real time. After steps of 0.02 seconds the clock reads 0.02, 0.04, then
            // 0.06, which passes 0.05 at i = 2. runs then stays 1 for i = 3 and 4, which shows the
            // action runs only once.
            Time.timeScale = 0f;
            for (int i = 0; i < 5; i++)
            {
                PlayerLoopRunner.Step(0.02f);
                system.Execute();
                Assert.Equal(i >= 2 ? 1 : 0, runs);
            }
            // The time scale is restored so that later tests run at normal speed.
            Time.timeScale = 1f;
            Assert.True(action.isDestroyed);
            // Without a callback there is nothing to run, and the entity is left as it is.
            Assert.False(empty.isDestroyed);
        }

        [Fact]
        public void DebugMessagesOfAFrameAreLoggedTogetherAndConsumed()
        {
            var logged = new List<string>();
            Application.LogCallback capture = (message, stack, type) => logged.Add(message);
            // Logging is forced on and a capture handler is attached only around Execute. Both are
            // undone afterwards, so other tests keep the logger state they had.
            bool enabled = Debug.unityLogger.logEnabled;
            Debug.unityLogger.logEnabled = true;
            Application.logMessageReceived += capture;
            var system = new DebugMessageSystem(contexts);
            var first = contexts.game.CreateEntity();
            first.AddDebugMessage("first");
            var second = contexts.game.CreateEntity();
            second.AddDebugMessage("second");
            system.Execute();
            Application.logMessageReceived -= capture;
            Debug.unityLogger.logEnabled = enabled;

            // The two messages of the frame come out as a single log entry joined by newlines.
            // Carriage returns are stripped so the comparison does not depend on the line ending
            // the logger writes.
            Assert.Equal(new[] { "first\nsecond\n" }, logged.ConvertAll(m => m.Replace("\r", "")));
            Assert.True(first.isDestroyed && second.isDestroyed);
        }

        [Fact]
        public void UnitsDisposableOutsideCutscenesGoWithTheirEquipmentWhenTheCutsceneEnds()
        {
            MechLibrary();
            contexts.game.ReplaceGameControllerStateCurrent("mainmenu");
            // The two mechs are built alike except for the disposable flag, so only that flag can
            // decide which one is removed.
            var extra = Mech("gs_extra", "eq_frame_light", "eq_frame_heavy");
            extra.isDisposableOutsideCutscene = true;
            var kept = Mech("gs_kept", "eq_frame_light", "eq_frame_heavy");
            // The disposable mech's torso part and its first subsystem are kept so the test can
            // check that removing the unit also reaches its equipment.
            var part = extra.GetPartInUnit("eq_torso");
            var subsystem = System.Linq.Enumerable.First(EquipmentUtility.GetSubsystemsInPart(part));
            var system = new CutsceneReactionSystem(contexts);
            // Outside combat, the area loaded for the cutscene goes when it ends.
            var scene = new GameObject("gs_scene").AddComponent<CombatSceneHelper>();
            scene.areaManager = scene.gameObject.AddComponent<Area.AreaManager>();
            scene.areaManager.points.Add(new Area.AreaVolumePoint());
            contexts.game.ReplaceAreaActive("gs_area");

            // While the cutscene is still in progress, nothing is removed: the disposable unit and
            // the single area point both remain.
            contexts.game.isCutsceneInProgress = true;
            system.Execute();
            Assert.False(extra.isDestroyed);
            Assert.Single(scene.areaManager.points);

            // Clearing the flag is the change the reaction system responds to. The disposable
            // unit, its part and its subsystem go, the other mech and its part stay, and the
            // area's points are emptied.
            contexts.game.isCutsceneInProgress = false;
            system.Execute();
            Assert.True(extra.isDestroyed && part.isDestroyed && subsystem.isDestroyed);
            Assert.False(kept.isDestroyed || kept.GetPartInUnit("eq_torso").isDestroyed);
            Assert.Empty(scene.areaManager.points);
            // The scene object is destroyed and the reactive system deactivated so that neither
            // lingers into later tests.
            Object.DestroyImmediate(scene.gameObject);
            system.Deactivate();
        }

        [Fact]
        public void AudioEventsBeyondTheLimitOfAFrameAreHandledInTheNextFrames()
        {
            var system = new AudioEventSystem(contexts);
            var events = new List<GameEntity>();
            // Sixty events are more than one frame handles. The assertions expect the first
            // Execute to consume 50 and the second to consume the remaining 10.
            for (int i = 0; i < 60; i++)
            {
                var e = contexts.game.CreateEntity();
                e.AddAudioStateEvent("gs_group", "gs_state_" + i);
                events.Add(e);
            }

            system.Execute();
            Assert.Equal(50, events.FindAll(e => e.isDestroyed).Count);
            system.Execute();
            Assert.True(events.TrueForAll(e => e.isDestroyed));
            system.Deactivate();
        }

        [Fact]
        public void AHideableTurnsItsElementsToTheVisibleRotationWhenShownAndBackWhenHidden()
        {
            var hideable = new GameObject("gs_hideable").AddComponent<UIHideable>();
            // The element animates its rotation, with 90 degrees about z as its visible rotation.
            // The test expects hiding it to bring z back to 0.
            var element = new UIHideableElement { transform = new GameObject("gs_element").transform, animateRotation = true, rotationVisible = new Vector3(0f, 0f, 90f) };
            hideable.elements.Add(element);

            // With instant: true the end state is applied at once, so the angle can be read
            // without stepping frames. Comparing to 3 decimal places absorbs float error.
            hideable.SetVisible(true, instant: true);
            Assert.Equal(90f, element.transform.localEulerAngles.z, 3);
            hideable.SetVisible(false, instant: true);
            Assert.Equal(0f, element.transform.localEulerAngles.z, 3);
            Object.DestroyImmediate(element.transform.gameObject);
            Object.DestroyImmediate(hideable.gameObject);
        }

        [Fact]
        public void AHideableShownAgainWhileItsDelayedShowWaitsStillShowsOnceTheDelayPasses()
        {
            var hideable = new GameObject("gs_hideable").AddComponent<UIHideable>();
            var panel = new GameObject("gs_panel").AddComponent<UIPanel>();
            hideable.elements.Add(new UIHideableElement { panel = panel });

            // A show with a 0.05 second delay is queued, and a second show with no delay arrives
            // while the first is still waiting. The test checks that the panel still ends fully
            // visible and the hideable stops animating.
            hideable.SetVisible(true, delayBeforeAnimation: 0.05f);
            hideable.SetVisible(true);
            // The delay is waited on the real clock.
            System.Threading.Thread.Sleep(100);
            // Ten steps of 0.05 seconds give the animation half a second of frames in which to
            // finish.
            for (int i = 0; i < 10; i++)
                PlayerLoopRunner.Step(0.05f);
            Assert.False(hideable.IsAnimating());
            Assert.Equal(1f, panel.alpha);
            Object.DestroyImmediate(panel.gameObject);
            Object.DestroyImmediate(hideable.gameObject);
        }

        [Fact]
        public void ALinkedTransformTurnsAboutItsOwnAxisToFollowItsReferenceUntilOneIsGone()
        {
            var reference = new GameObject("gs_reference").transform;
            var target = new GameObject("gs_target").transform;
            // The reference is turned 90 degrees about y and the target is rolled 20 degrees about
            // z. The target's up vector is saved so the test can show that the link turns the
            // target only about its own Y axis.
            reference.rotation = Quaternion.Euler(0f, 90f, 0f);
            target.rotation = Quaternion.Euler(0f, 0f, 20f);
            Vector3 up = target.up;
            var link = contexts.game.CreateEntity();
            link.AddReferenceTransform(reference);
            link.AddTargetTransform(target);
            link.AddRotationAxisLink(RootMotion.Axis.Y);
            var system = new PhantomBrigade.Game.Systems.RotationLinkSystem(contexts);

            // After one LateExecute, the target's up has moved by less than 0.01 degree. Seen from
            // the target's space, the reference's forward has no x part and a positive z part, so
            // the target now faces the reference's direction.
            system.LateExecute();
            Assert.True(Vector3.Angle(up, target.up) < 0.01f);
            Assert.Equal(0f, target.InverseTransformDirection(reference.forward).x, 3);
            Assert.True(target.InverseTransformDirection(reference.forward).z > 0f);

            // Once the reference is destroyed, the next LateExecute destroys the link entity.
            Object.DestroyImmediate(reference.gameObject);
            system.LateExecute();
            Assert.True(link.isDestroyed);
            Object.DestroyImmediate(target.gameObject);
        }

        [Fact]
        public void GameEventsReachTheirSubscribersInOrderUntilCleared()
        {
            // The mech blueprint is loaded so that building a unit below can raise the
            // stats-refresh event.
            MechLibrary();
            var heard = new List<string>();
            System.Action<object> onStats = unit => heard.Add(((PersistentEntity)unit).nameInternal.s);
            GameEventUtility.SubscribeToEventOnObject(GameEventObject.UnitStatsRefresh, onStats);
            // A null handler is subscribed alongside the real one. The expected list shows that
            // delivery to the other subscribers still goes through.
            GameEventUtility.SubscribeToEventOnObject(GameEventObject.UnitStatsRefresh, null);
            GameEventUtility.SubscribeToEventGeneral(GameEventGeneral.CampaignExit, () => heard.Add("exit 1"));
            GameEventUtility.SubscribeToEventGeneral(GameEventGeneral.CampaignExit, () => heard.Add("exit 2"));

            // Building a unit refreshes its stats, which the game announces.
            UnitUtilities.CreatePersistentUnit("gs_unit", "eq_mech", null, "Player", true, 1);
            // CampaignExit reaches both of its handlers in the order they subscribed, and
            // CampaignStart has no handlers. After ClearActions, a second CampaignExit reaches
            // nobody, so heard ends with exactly three entries.
            GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignExit);
            GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignStart);
            GameEventUtility.ClearActions();
            GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignExit);

            Assert.Equal(new[] { "gs_unit", "exit 1", "exit 2" }, heard);
        }

        [Fact]
        public void EachContextNumbersItsEntitiesAndLinksAreFollowedAcrossContexts()
        {
            var unit = contexts.persistent.CreateEntity();
            var site = contexts.overworld.CreateEntity();
            var combatUnit = contexts.combat.CreateEntity();
            unit.ReplaceNameInternal("gs_unit");
            unit.ReplaceContextLinkOverworld(site.id.id);
            unit.ReplaceContextLinkCombat(combatUnit.id.id);
            site.ReplaceContextLinkPersistent(unit.id.id);
            combatUnit.ReplaceContextLinkPersistent(unit.id.id);

            // The first entity created in each freshly emptied context gets the same id, so an id
            // alone does not tell which context it belongs to. The ContextLink components name the
            // context that an id refers to.
            Assert.Equal(unit.id.id, site.id.id);
            Assert.Equal(unit.id.id, combatUnit.id.id);
            // A further entity in the same context gets a new id.
            Assert.NotEqual(unit.id.id, contexts.persistent.CreateEntity().id.id);
            Assert.Same(site, unit.GetLinkedOverworldEntity());
            Assert.Same(combatUnit, unit.GetLinkedCombatEntity());
            Assert.Same(unit, site.GetLinkedPersistentEntity());
            Assert.Same(unit, combatUnit.GetLinkedPersistentEntity());
            Assert.Same(unit, "gs_unit".GetPersistentEntity());
            combatUnit.isUnitTag = true;
            // Two AI entities link to the combat unit, but only the second is flagged as Agent.
            // GetLinkedAIAgent must return that one rather than the first entity linked.
            contexts.aI.CreateEntity().ReplaceContextLinkCombat(combatUnit.id.id);
            var agent = contexts.aI.CreateEntity();
            agent.ReplaceContextLinkCombat(combatUnit.id.id);
            agent.Agent = true;
            Assert.Same(agent, combatUnit.GetLinkedAIAgent());
            Assert.True(IDUtility.IsPersistentIDValid(unit.id.id) && IDUtility.IsCombatIDValid(combatUnit.id.id));

            // The sentinel, empty names and missing links resolve to nothing.
            Assert.False(IDUtility.IsPersistentIDValid(IDUtility.invalidID) || IDUtility.IsCombatIDValid(IDUtility.invalidID));
            Assert.Null(IDUtility.invalidID.ToCombatEntity());
            Assert.Null("".GetPersistentEntity());
            Assert.Null(contexts.persistent.CreateEntity().GetLinkedOverworldEntity());
            // The selection is stored as a combat id and resolved through the combat unit's link
            // to its persistent entity. Once the combat unit is destroyed, the selected id reads
            // as invalidID.
            contexts.combat.ReplaceUnitSelected(combatUnit.id.id);
            Assert.Same(unit, IDUtility.GetSelectedPersistentEntity());
            combatUnit.Destroy();
            Assert.Equal(IDUtility.invalidID, IDUtility.GetSelectedCombatEntityID());
        }

        [Fact]
        public void APlayerBaseIsFoundOnlyInALoadedCampaignAndForgottenWithIt()
        {
            // In the overworld state with no player base yet, the game does not count as loaded
            // and the cached base is null.
            contexts.game.ReplaceGameControllerStateCurrent("overworld");
            Assert.False(IDUtility.IsGameLoaded());
            Assert.Null(IDUtility.playerBasePersistent);

            // PlayerBase sets a save key and links a persistent entity to an overworld entity.
            // After that, both cached base entities resolve to them.
            var playerBase = PlayerBase(contexts);
            Assert.True(IDUtility.IsGameLoaded());
            Assert.Same(playerBase, IDUtility.playerBasePersistent);
            Assert.Same(playerBase.GetLinkedOverworldEntity(), IDUtility.playerBaseOverworld);

            // A requested teardown and a switch to the main menu each make IsGameLoaded false on
            // their own.
            contexts.game.isTeardownOfCampaignRequested = true;
            Assert.False(IDUtility.IsGameLoaded());
            contexts.game.isTeardownOfCampaignRequested = false;
            contexts.game.ReplaceGameControllerStateCurrent("mainmenu");
            Assert.False(IDUtility.IsGameLoaded());

            // Another save's base is found once the cache is reset.
            var next = PlayerBase(FreshContexts());
            Assert.Same(next, IDUtility.playerBasePersistent);
        }

        [Fact]
        public void ACombatRequestIsTakenAndRememberedButCancelledWithoutItsSiteOrThePlayerBase()
        {
            contexts.persistent.ReplaceDataKeySave("gs_save");
            var site = Campaign.Site("gs_site", "Invaders");
            // The persistent systems are initialized once and then stepped by hand through Execute
            // and Cleanup.
            var systems = new PersistentSystems(contexts);
            systems.Initialize();

            // As the assertions read them back, the arguments give the scenario key, seed 7, the
            // host's persistent id, one modifier and optional set to true.
            contexts.persistent.ReplaceCombatRequest(false, "gs_scenario", 7, null, site.id.id, new HashSet<string> { "gs_mod" }, true);
            systems.Execute();
            // The context holds no player base. The assertions expect the request to be consumed
            // and recorded, but no combat site link to be made and the site not to be marked as a
            // participant.
            var last = CombatRequestSystem.combatRequestLast;
            Assert.False(contexts.persistent.hasCombatRequest);
            Assert.Equal(("gs_scenario", 7, site.id.id, true), (last.scenarioKey, last.scenarioSeed, last.hostPersistentID, last.optional));
            Assert.Equal(new[] { "gs_mod" }, last.modifiersActive);
            Assert.False(site.isCombatParticipant || contexts.persistent.hasCombatSiteLink);

            // A request from a host that is gone is dropped too; a destroyed entity goes at cleanup.
            site.isDestroyed = true;
            // The second request has invalidID as its host and null modifiers. The record captured
            // earlier is read again and shows the second request's values: invalidID and zero
            // modifiers.
            contexts.persistent.ReplaceCombatRequest(false, "gs_scenario", 0, null, IDUtility.invalidID, null, false);
            systems.Execute();
            // Cleanup removes the entity flagged as destroyed, after which it is no longer
            // enabled.
            systems.Cleanup();
            Assert.False(contexts.persistent.hasCombatRequest || contexts.persistent.hasCombatSiteLink);
            Assert.Equal((IDUtility.invalidID, 0), (last.hostPersistentID, last.modifiersActive.Count));
            Assert.False(site.isEnabled);
            // The reactive systems are deactivated so they stop collecting changes from the shared
            // contexts in later tests.
            systems.DeactivateReactiveSystems();
        }

        [Fact]
        public void TheChosenLanguageIsKeptInTheSettingsAndSwitchesTheTextOfLoadedLibraries()
        {
            string folder = Path.Combine(Application.dataPath, "Configs", "Text");
            // The English text sits under Library. The Francais localization under Localizations
            // overrides only the header, so the description exists only in English.
            Write(Path.Combine(folder, "Library"), "core", "name: English\n");
            Write(Path.Combine(folder, "Library", "Sectors"), "resources", "entries:\n  gs_fuel__header:\n    text: Fuel\n  gs_fuel__text:\n    text: Burns\n");
            Write(Path.Combine(folder, "Localizations", "Francais"), "core", "name: Francais\n");
            Write(Path.Combine(folder, "Localizations", "Francais", "Sectors"), "resources", "entries:\n  gs_fuel__header:\n    text: Carburant\n");
            Write("resource", "gs_fuel", "priority: 1\n");
            Write("game_setting", "game_language", "mode: String\nvalueDefault: English\n");
            DataManagerText.LoadLibrary();
            DataMultiLinker<DataContainerResource>.LoadData();
            DataMultiLinker<DataContainerGameSetting>.LoadData();
            var fuel = DataMultiLinker<DataContainerResource>.GetEntry("gs_fuel");
            // A label is bound to the header key of the resources sector. One loop step lets it
            // fill in its text.
            var label = new GameObject("gs_label");
            label.AddComponent<UILabel>();
            var text = label.AddComponent<CILabel>();
            (text.textSector, text.textKey) = ("resources", "gs_fuel__header");
            PlayerLoopRunner.Step(0f);
            Assert.Equal(("Fuel", "Fuel"), (fuel.textName, text.label.text));

            // The selections are loaded, the language is changed, and the result is written to the
            // settings file.
            SettingUtility.LoadData();
            SettingUtility.GetSelections()["game_language"] = "Francais";
            SettingUtility.SaveData();
            // The next run reads the choice back and applies it.
            SettingUtility.LoadData();
            SettingUtility.ApplyOption("game_language", true);
            // The resource's name and the on-screen label switch to the French header. The
            // description is absent from the localization, so it keeps its English text.
            Assert.Equal(("Carburant", "Burns", "Carburant"), (fuel.textName, fuel.textDesc, text.label.text));
            // The same language in other letters is not loaded again; one with no files keeps the text.
            SettingUtility.ApplyOption("game_language", "francais");
            SettingUtility.ApplyOption("game_language", "Nowhere");
            Assert.Equal(("Francais", "Carburant"), (DataManagerText.localizationKeyLast, fuel.textName));

            // Choosing english in lower case returns to the base library. The last localization
            // key is cleared to null and both texts read Fuel again.
            SettingUtility.ApplyOption("game_language", "english");
            Assert.Null(DataManagerText.localizationKeyLast);
            Assert.Equal(("Fuel", "Fuel"), (fuel.textName, text.label.text));
            Object.Destroy(label);
            // The language setting file is deleted so that later tests which load game settings do
            // not pick it up.
            File.Delete(Path.Combine(Application.dataPath, "Configs", "Data", "game_setting", "game_language.yaml"));
        }
    }
}
