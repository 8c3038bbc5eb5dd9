/*
 * Builds a save container from the live ECS state. It reads the game, persistent, overworld,
 * combat, action and overworld-action contexts, along with static UI, camera, weather and scenario
 * helpers, and fills the static data container one section at a time: metadata, core, world,
 * pilots, units, combat, provinces and overworld. Guards at the start return without writing
 * anything unless a save key is loaded and the controller state is overworld, basecrawler or
 * combat. Links that are numeric IDs at runtime are written as internal names. Counters gathered
 * in the pilot, unit, province and overworld passes feed both the stats block and the metadata
 * stat strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Entitas;
using PhantomBrigade;
using PhantomBrigade.Game;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Combat.Components;
using Content.Code.Utility;

namespace PhantomBrigade.Data
{
    public partial class DataManagerSave : MonoBehaviour
    {
        /// <summary>
        /// The two parameters go into the metadata unchanged; everything else is read from global
        /// state. The result is left in the static data field and nothing is returned, so code that
        /// writes the container out has to run after this call.
        /// </summary>
        public static void SaveFromECS(string autosaveTextKey, int autosaveIndex)
        {
            // Converts a map of role key to persistent ID into a map of role key to internal name,
            // matching how the rest of the save refers to entities. An ID whose entity can't be
            // found, or that has no internal name, is dropped rather than saved as null. For
            // example, {"a": 12, "b": 99} where entity 99 no longer exists gives only {"a": name
            // of 12}.
            Dictionary<string, string> SaveActorsAsNames(Dictionary<string, int> persistentIDs)
            {
                var result = new Dictionary<string, string>();

                foreach (KeyValuePair<string, int> kvp in persistentIDs)
                {
                    var pe = IDUtility.GetPersistentEntity(kvp.Value);
                    // The keys come from a dictionary, so they are already unique and Add cannot
                    // collide here.
                    if (pe != null && pe.hasNameInternal)
                    {
                        result.Add(kvp.Key, pe.nameInternal.s);
                    }
                }

                return result;
            }

            // Each context comes from the shared Contexts instance, so the save reflects whatever
            // world is live at the moment of the call.
            var contexts = Contexts.sharedInstance;
            var game = contexts.game;
            var persistent = contexts.persistent;
            var overworld = contexts.overworld;
            var combat = contexts.combat;
            var input = contexts.input;

            // Without a save data key there is no loaded campaign. Returning here leaves the
            // existing static container exactly as it was.
            if (!persistent.hasDataKeySave)
            {
                Debug.LogWarning("There is nothing to save from ECS since no state is loaded");
                return;
            }

            if (!game.hasGameControllerStateCurrent)
            {
                Debug.LogWarning("Can't save since game state is unavailable");
                return;
            }

            var gameControllerState = game.gameControllerStateCurrent.s;
            // The comparison is an exact, case-sensitive string match. Any controller state other
            // than these three aborts before the container is touched.
            if (gameControllerState != "overworld" && gameControllerState != "basecrawler" && gameControllerState != "combat")
            {
                Debug.LogWarning("The game has an unsupported state " + gameControllerState + ", aborting save");
                return;
            }

            // An existing container is reused between calls. Each section below assigns a new
            // sub-container, so most previous content is replaced rather than merged.
            if (data == null)
            {
                data = new DataContainerSave();
            }

            ////
            ///  METADATA
            //

            var d = data;

            // Metadata is rebuilt on every save, so stats added through AddStat in earlier saves
            // do not carry over.
            var dMetadata = new DataContainerSavedMetadata();
            d.metadata = dMetadata;
            
            string buildInfo = BuildInfoHelper.GetBuildInfo();

            dMetadata.saveFormat = 3;
            // DateTime.Now.ToFileTime converts local time to a Windows file time: a count of
            // 100-nanosecond intervals since 1601 in UTC, stored as a long.
            dMetadata.timeInSystem = DateTime.Now.ToFileTime();
            // Real time elapsed since the "campaign_creation" stamp, measured by the loading
            // helper's stamp table rather than by session time.
            dMetadata.realtimeSinceStart = DataHelperLoading.GetTimeRealSinceStamp("campaign_creation");
            dMetadata.buildInfo = buildInfo;
            dMetadata.loadIDLast = DataHelperLoading.loadID;
            dMetadata.campaignID = DataHelperLoading.campaignID;
            dMetadata.autosaveTextKey = autosaveTextKey;
            dMetadata.autosaveIndex = autosaveIndex;

            // An experimental build writes its own build info under lastExperimentalBuild. Any
            // other build writes the value already held in the static lastExperimentalBuild when
            // that value has text, so the stat persists across later saves.
            if (BuildInfoHelper.IsBuildExperimental())
            {
                dMetadata.AddStat("lastExperimentalBuild", buildInfo);
            }
            else
            {
                if (lastExperimentalBuild != "")
                {
                    dMetadata.AddStat("lastExperimentalBuild", lastExperimentalBuild);
                }
            }

            ////
            ///  CORE
            //

            var dCore = new DataContainerSavedCore();
            // Core, world and crawler sections are attached to the container before they are
            // filled, so later code can reach them either through d or through the local
            // variables.
            d.core = dCore;

            var dWorld = new DataContainerSavedWorld();
            d.world = dWorld;

            var dCrawler = new DataContainerSavedCrawler();
            d.crawler = dCrawler;

            // Installed base parts are copied into a sorted dictionary only when the component
            // exists and holds at least one entry. Otherwise the field keeps the default of the
            // new crawler container.
            var partsInstalled = overworld.hasBasePartsInstalled ? overworld.basePartsInstalled.s : null;
            if (partsInstalled != null && partsInstalled.Count > 0)
            {
                d.crawler.partsInstalled = new SortedDictionary<string, int>(partsInstalled);
            }

            // The static favourite livery set is copied element by element into a new set. This
            // decouples the save from later edits made in the loadout view. A null static set is
            // saved as an empty set, not as null.
            var updatedFavoriteLiveryKeys = new HashSet<string>();
            if (CIViewBaseLoadout.liveryKeysFavorite != null)
            {
                var enumerator = CIViewBaseLoadout.liveryKeysFavorite.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string id = enumerator.Current;
                    updatedFavoriteLiveryKeys.Add(id);
                }
            }
            d.crawler.liveryKeysFavorite = updatedFavoriteLiveryKeys;

            // In the base state, location records a numeric code for whichever base view is
            // entered. It stays 0 when none of the checked views is open. The checks run in order,
            // so if several views report entered, the first match wins.
            if (gameControllerState == "basecrawler")
            {
                dCrawler.location = 0;

                if (CIViewBasePilots.ins.IsEntered())
                {
                    dCrawler.location = 1;
                }
                else if (CIViewBaseUnits.ins.IsEntered() || CIViewBaseCustomizationRoot.ins.IsEntered())
                {
                    dCrawler.location = 2;
                }
                else if (CIViewBaseInventory.ins.IsEntered())
                {
                    dCrawler.location = 3;
                }
                else if (CIViewBaseWorkshopV2.ins.IsEntered())
                {
                    dCrawler.location = 4;
                }
                else if (CIViewBaseParts.ins.IsEntered())
                {
                    dCrawler.location = 6;
                }
            }

            var dStats = new DataContainerSavedStats();
            d.stats = dStats;

            dCore.state = gameControllerState;
            // These three values are read without has-checks, so each of these components is
            // expected to exist on the persistent context whenever a save key is loaded.
            dCore.combatLevelReached = persistent.combatLevelLast.i;
            dCore.workshopLevel = persistent.workshopLevel.level;
            dCore.baseProvinceLevel = persistent.baseProvinceLevel.level;

            // The squad list is always created, and it stays empty when there is no composition
            // component. Each slot is rebuilt as a new SquadSlot that carries only the unit and
            // pilot internal names.
            dCore.squadSlots = new List<SquadSlot>();
            if (persistent.hasSquadComposition)
            {
                var squadSlots = persistent.squadComposition.slots;
                foreach (var slot in squadSlots)
                {
                    dCore.squadSlots.Add(new SquadSlot() { unitNameInternal = slot.unitNameInternal, pilotNameInternal = slot.pilotNameInternal });
                }
            }

            // The chained assignment attaches a new difficulty block whether or not difficulty
            // exists. Its data dictionary is created only when the game context has a difficulty
            // component, and stays null otherwise.
            var groupDifficulty = d.difficulty = new DataContainerSavedDifficulty();
            if (game.hasDifficulty)
            {
                var difficulty = game.difficulty.data;
                groupDifficulty.data = new SortedDictionary<string, string>();
                var enumerator = difficulty.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var kvp = enumerator.Current;
                    groupDifficulty.data.Add(kvp.Key, kvp.Value);
                }
            }

            ////
            ///  WORLD
            //

            dWorld.generated = persistent.isWorldGenerated;
            // A missing generation seed is saved as 0, the same value an explicit seed of 0 would
            // produce.
            dWorld.seed = persistent.hasWorldGenerationSeed ? persistent.worldGenerationSeed.i : 0;
            dWorld.generationVersion = 6;

            // Activated tutorial types are gathered into a new set, so a repeated type in the
            // source appears only once in the save.
            var tutorialTypes = new HashSet<string>();
            if (persistent.hasTutorialsActivated)
            {
                var enumerator = persistent.tutorialsActivated.types.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var type = enumerator.Current;
                    if (!tutorialTypes.Contains(type))
                    {
                        tutorialTypes.Add(type);
                    }
                }
            }
            dCore.tutorialsActivated = tutorialTypes;

            // The combat setup is cleared first so that a reused container can't keep a setup from
            // an earlier save when no setup data exists now.
            d.combatSetup = null;
            if (persistent.hasCombatSetupData)
            {
                Debug.LogWarning("Persistent context has combat setup data | SKP: " + persistent.combatSetupData.spawnKeyPlayer);

                var dCombatSetup = new DataContainerSavedCombatSetup();
                d.combatSetup = dCombatSetup;

                // The combat site is stored by the internal name of the linked persistent entity.
                // If that entity is gone, sitePersistentNameInternal stays unset.
                if (persistent.hasCombatSiteLink)
                {
                    var linkedPersistentEntity = IDUtility.GetPersistentEntity(persistent.combatSiteLink.persistentID);
                    if (linkedPersistentEntity != null)
                    {
                        dCombatSetup.sitePersistentNameInternal = linkedPersistentEntity.nameInternal.s;
                    }
                }

                // The scenario key and its seed are saved together from the same component, so a
                // scenario can be restored with the same seed.
                if (persistent.hasCombatScenarioKey)
                {
                    dCombatSetup.scenarioKey = persistent.combatScenarioKey.s;
                    dCombatSetup.scenarioSeed = persistent.combatScenarioKey.seed;
                }

                if (persistent.hasCombatAreaKey)
                {
                    dCombatSetup.areaKey = persistent.combatAreaKey.s;
                }

                // The biome comes from the static last-used biome of the material helper rather
                // than from an ECS component. It is saved only when one has been set.
                if (CombatMaterialHelper.biomeLast != null)
                {
                    dCombatSetup.biomeKey = CombatMaterialHelper.biomeLast.key;
                }

                if (persistent.hasCombatSetupData)
                {
                    var combatSetupData = persistent.combatSetupData;

                    dCombatSetup.spawnKeyPlayer = combatSetupData.spawnKeyPlayer;
                    dCombatSetup.optional = combatSetupData.optional;

                    // Rebuilt as step key, then slot index, then slot. Each slot becomes a new
                    // CombatSetupStepSlot with its four fields copied, so the saved tree holds no
                    // slot objects from the live component.
                    if (combatSetupData.spawnsAndGroupsPerStep != null)
                    {
                        dCombatSetup.spawnsAndGroupsPerStep = new SortedDictionary<string, SortedDictionary<int, CombatSetupStepSlot>>();

                        foreach (var kvpStep in combatSetupData.spawnsAndGroupsPerStep)
                        {
                            var dkvpStep = new SortedDictionary<int, CombatSetupStepSlot>();
                            dCombatSetup.spawnsAndGroupsPerStep.Add(kvpStep.Key, dkvpStep);

                            foreach (var kvpIndex in kvpStep.Value)
                            {
                                var slotData = kvpIndex.Value;

                                dkvpStep.Add(kvpIndex.Key, new CombatSetupStepSlot()
                                {
                                    spawnGroupKey = slotData.spawnGroupKey,
                                    unitGroupSaved = slotData.unitGroupSaved,
                                    unitGroupKey = slotData.unitGroupKey,
                                    unitGroupGrade = slotData.unitGroupGrade
                                });
                            }
                        }
                    }

                    if (combatSetupData.spawnsAndGroupsPerState != null)
                    {
                        // This tree is one level deeper than the per-step one: state key, then
                        // activation index, then slot index, then slot. The slots are copied the
                        // same way as in the per-step tree.
                        var dGroupsPerState = new SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>>();
                        dCombatSetup.spawnsAndGroupsPerState = dGroupsPerState;

                        foreach (var groupPerState in combatSetupData.spawnsAndGroupsPerState)
                        {
                            var dActivations = new SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>();
                            dGroupsPerState.Add(groupPerState.Key, dActivations);

                            foreach (var activation in groupPerState.Value)
                            {
                                var dSlots = new SortedDictionary<int, CombatSetupStepSlot>();
                                dActivations.Add(activation.Key, dSlots);

                                foreach (var slot in activation.Value)
                                {
                                    var combatSetupStepSlot = slot.Value;
                                    dSlots.Add(slot.Key, new CombatSetupStepSlot()
                                    {
                                        spawnGroupKey = combatSetupStepSlot.spawnGroupKey,
                                        unitGroupSaved = combatSetupStepSlot.unitGroupSaved,
                                        unitGroupKey = combatSetupStepSlot.unitGroupKey,
                                        unitGroupGrade = combatSetupStepSlot.unitGroupGrade
                                    });
                                }
                            }
                        }

                    }

                    if (combatSetupData.spawnPointsUsed != null)
                    {
                        // Spawn point usage counts are copied into a sorted dictionary keyed by
                        // spawn point name.
                        dCombatSetup.spawnPointsUsed = new SortedDictionary<string, int>(combatSetupData.spawnPointsUsed);
                    }
                }

                if (combat.hasScenarioStateLocations)
                {
                    // State locations and volumes come from the combat context rather than the
                    // persistent one, and are copied only when those components exist.
                    dCombatSetup.stateLocations = new SortedDictionary<string, string>(combat.scenarioStateLocations.s);
                }

                if (combat.hasScenarioStateVolume)
                {
                    dCombatSetup.stateVolumes = new SortedDictionary<string, string>(combat.scenarioStateVolume.s);
                }

                // Active combat modifiers are fetched from the scenario utility and saved as a
                // set. A null result leaves the field unset.
                var modifiers = ScenarioUtility.GetCombatModifiers();
                if (modifiers != null)
                {
                    dCombatSetup.modifiers = new HashSet<string>(modifiers);
                }
            }

            // A missing simulation time or time scale is saved as 0, and a missing movement mode
            // as "normal".
            dWorld.time = overworld.hasSimulationTime ? overworld.simulationTime.f : 0f;
            dWorld.timeScale = overworld.hasSimulationTimeScale ? overworld.simulationTimeScale.f : 0f;
            dWorld.movementMode = overworld.hasActiveMovementMode ? overworld.activeMovementMode.key : "normal";

            // The in-game time stat is the readable form of the world time just stored, so it
            // matches dWorld.time exactly.
            dMetadata.AddStat("timeInGame", OverworldTimeUtility.GetReadableTime(dWorld.time, false));
            dMetadata.AddStat("state", gameControllerState);

            // Each event evaluation cooldown falls back to its configured base value from the
            // overworld shortcuts when the component is absent, so a missing cooldown is saved as
            // a full cooldown rather than 0.
            dWorld.eventCooldownShort = overworld.hasEventEvaluationCooldownShort ? overworld.eventEvaluationCooldownShort.f : DataShortcuts.overworld.eventEvaluationCooldownShortBase;
            dWorld.eventCooldownMedium = overworld.hasEventEvaluationCooldownMedium ? overworld.eventEvaluationCooldownMedium.f : DataShortcuts.overworld.eventEvaluationCooldownMediumBase;
            dWorld.eventCooldownLong = overworld.hasEventEvaluationCooldownLong ? overworld.eventEvaluationCooldownLong.f : DataShortcuts.overworld.eventEvaluationCooldownLongBase;

            // The time stamp dictionary is always created, even when empty. Only the real-time
            // part of each stamp is rebased below; the simulation time is stored as it stands.
            var dTimeStamps = new Dictionary<string, TimeStamp>();
            dWorld.timeStamps = dTimeStamps;
            if (persistent.hasTimeStamps)
            {
                var enumerator = persistent.timeStamps.s.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var kvp = enumerator.Current;
                    var timeRealWritten = kvp.Value.timeReal;
                    // The realtime clock is read again for each entry rather than once for the
                    // whole loop.
                    var timeRealActual = Time.realtimeSinceStartupAsDouble;
                    // Converts each stamp into an offset relative to now, so it can be re-based on
                    // load against a fresh realtime clock. Example: written 120.4 at now 500.7
                    // gives 120.4 - 500.7 = -380.3, floored to -381. A written -30 at now 500.7
                    // gives -530.7, floored to -531.
                    var delta = timeRealWritten - timeRealActual;
                    delta = Math.Floor(delta);
                    dTimeStamps.Add(kvp.Key, new TimeStamp() { timeReal = delta, timeSimulation = kvp.Value.timeSimulation });
                }
            }

            // The province at war is stored by internal name. The null-conditional lookup yields a
            // null name when the persistent entity is missing, but the war block is still created.
            if (overworld.hasProvinceAtWar)
            {
                var provinceEntity = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
                var provinceName = provinceEntity?.nameInternal.s;
                dWorld.war = new DataBlockSavedWar() { provinceNameInternal = provinceName };
            }

            dWorld.hope = new DataBlockSavedInt(overworld.hope.i);

            // Both war scores default to 0 when the component is missing, so a war score block is
            // always written.
            var warScores = overworld.hasWarScores ? overworld.warScores : null;
            var scorePlayer = warScores?.playerWarScore ?? 0f;
            var scoreEnemy = warScores?.enemyWarScore ?? 0f;
            dWorld.warScores = new DataBlockSavedWarScores() { scorePlayer = scorePlayer, scoreEnemy = scoreEnemy };

            // Each timer is wrapped in its own block only when its component exists. This lets a
            // load tell "no timer" (null block) apart from "timer at zero" (block with f = 0).
            if (overworld.hasProvinceSleepTimer)
            {
                dWorld.timerProvinceSleep = new DataBlockFloat() { f = overworld.provinceSleepTimer.timerLeft };
            }

            if (overworld.hasAlliedScoreDecayTimer)
            {
                dWorld.timerAlliedScoreDecay = new DataBlockFloat() { f = overworld.alliedScoreDecayTimer.timerLeft };
            }

            if (overworld.hasConvoySpawningTimer)
            {
                dWorld.timerSpawnConvoy = new DataBlockFloat() { f = overworld.convoySpawningTimer.timerLeft };
            }

            if (overworld.hasPatrolSpawningTimer)
            {
                dWorld.timerSpawnPatrol = new DataBlockFloat() { f = overworld.patrolSpawningTimer.timerLeft };
            }

            if (overworld.hasBattleSiteSpawningTimer)
            {
                dWorld.timerSpawnBattleSite = new DataBlockFloat() { f = overworld.battleSiteSpawningTimer.timerLeft };
            }

            if (overworld.hasWarObjectiveTimer)
            {
                dWorld.timerSpawnWarObjective = new DataBlockFloat() { f = overworld.warObjectiveTimer.timerLeft };
            }

            if (overworld.hasWarBaseSpawningTimer)
            {
                dWorld.timerSpawnWarBase = new DataBlockFloat() { f = overworld.warBaseSpawningTimer.timerLeft };
            }

            if (overworld.hasRecaptureTimer)
            {
                dWorld.timerRecapture = new DataBlockFloat() { f = overworld.recaptureTimer.timerLeft };
            }

            if (overworld.hasTimeOfLastUpkeep)
            {
                // Time of last upkeep is stored as the raw component value, not relative to the
                // current time.
                dWorld.timeOfLastUpkeep = new DataBlockFloat() { f = overworld.timeOfLastUpkeep.f };
            }

            // When the player base has the rain sensor component, the saved value is the
            // simulation time elapsed since the "ability_rain_sensor_start" stamp, not the
            // component's own value.
            if (IDUtility.playerBaseOverworld.hasAbilityRainSensorTime)
            {
                var rainSensorTimer = DataHelperLoading.GetTimeSimulationSinceStamp("ability_rain_sensor_start");
                dWorld.timerRainSensorAbility = new DataBlockFloat() { f = rainSensorTimer };
            }

            // Camera values are targets rather than the current interpolated pose, so a load
            // restores where the camera was heading.
            var cameraPositionTarget = GameCameraSystem.GetPositionTarget();
            var cameraRotationX = GameCameraSystem.GetRotationX();
            var cameraRotationY = GameCameraSystem.GetRotationY();
            var cameraZoomTarget = GameCameraSystem.GetZoomTarget();

            // Weather saves its own state through the weather manager.
            dWorld.weather = WeatherManager.GetSavedState();

            dWorld.cameraState = new DataBlockSavedCameraState()
            {
                position = cameraPositionTarget,
                rotationX = cameraRotationX,
                rotationY = cameraRotationY,
                zoom = cameraZoomTarget
            };

            // The event target is resolved from an overworld ID to an internal name, which is null
            // if the entity is gone. Actor maps for world, unit and pilot roles are added only
            // when their components exist, each through SaveActorsAsNames.
            if (overworld.hasEventInProgress)
            {
                var eventTargetOverworldEntity = IDUtility.GetOverworldEntity(overworld.eventInProgress.targetOverworldID);
                var nameInternalTarget = eventTargetOverworldEntity?.nameInternal.s;
                dWorld.eventInProgress = new DataBlockSavedOverworldEvent()
                {
                    key = overworld.eventInProgress.key,
                    step = overworld.eventInProgress.step,
                    targetNameInternal = nameInternalTarget
                };

                if (overworld.hasEventInProgressActorWorld)
                {
                    dWorld.eventInProgress.actorsWorld = SaveActorsAsNames(overworld.eventInProgressActorWorld.persistentIDs);
                }

                if (overworld.hasEventInProgressActorUnits)
                {
                    dWorld.eventInProgress.actorsUnits = SaveActorsAsNames(overworld.eventInProgressActorUnits.persistentIDs);
                }

                if (overworld.hasEventInProgressActorPilots)
                {
                    dWorld.eventInProgress.actorsPilots = SaveActorsAsNames(overworld.eventInProgressActorPilots.persistentIDs);
                }
            }

            // The province key at the player base goes into both the stats block and the metadata,
            // so save lists can show it without reading the full world.
            var nameCurrentProvince = DataHelperProvince.GetProvinceKeyAtEntity(IDUtility.playerBaseOverworld);
            dStats.province = nameCurrentProvince;
            dMetadata.AddStat("provinceCurrent", nameCurrentProvince);

            // Only demo builds get a buildType stat; other builds write none.
            if (SettingUtility.demoMode)
            {
                dMetadata.AddStat("buildType", "demo");
            }

            ////
            ///  PILOTS
            //

            var pilots = persistent.GetGroup(PersistentMatcher.PilotTag).GetEntities();
            // Pilots are keyed by internal name, and Add throws on a duplicate key, so every pilot
            // entity must have a distinct internal name.
            d.pilots = new SortedDictionary<string, DataContainerSavedPilot>();
            var pilotCountAlly = 0;
            for (int i = 0, iLimit = pilots.Length; i < iLimit; i++)
            {
                var p = pilots[i];

                var dPilot = new DataContainerSavedPilot();
                d.pilots.Add(p.nameInternal.s, dPilot);

                if (p.hasPilotIdentification)
                {
                    var pi = p.pilotIdentification;
                    // Identification is rebuilt field by field into a new PilotIdentification
                    // instead of storing the component.
                    dPilot.id = new PilotIdentification() { callsignIndex = pi.callsignIndex, callsignOverride = pi.callsignOverride, nameIndexPrimary = pi.nameIndexPrimary, nameIndexSecondary = pi.nameIndexSecondary, nameOverride = pi.nameOverride };
                }

                dPilot.personality = p.pilotPersonality.key;
                dPilot.faction = p.faction.s;

                if (p.hasPilotAppearance)
                {
                    dPilot.appearance = new DataBlockPilotAppearance(p.pilotAppearance.data);
                }

                if (p.hasPilotHealth)
                {
                    dPilot.health = p.pilotHealth.f;
                }

                if (p.hasPilotStats)
                {
                    dPilot.healthLimit = p.pilotStats.healthLimit;
                    dPilot.concussionOffset = p.pilotStats.concussionOffset;
                }

                dPilot.knockedOut = p.isKnockedOut;
                dPilot.ejected = p.isEjected;

                // Bio and origin default to empty strings rather than null when the pilot lacks
                // those components.
                dPilot.bio = p.hasPilotBio ? p.pilotBio.s : string.Empty;
                dPilot.homeSettlement = p.hasPilotOrigin ? p.pilotOrigin.homeSettlement : string.Empty;
                dPilot.homeProvince = p.hasPilotOrigin ? p.pilotOrigin.homeProvince : string.Empty;

                // The parent is stored by name. A pilot counts as allied only if its faction is
                // friendly and its parent is the player base or a unit entity. For example, a
                // friendly pilot seated in a unit counts, and an enemy pilot with the same parent
                // does not.
                if (p.hasEntityLinkPersistentParent)
                {
                    var parentUnit = IDUtility.GetPersistentEntity(p.entityLinkPersistentParent.persistentID);
                    if (parentUnit != null)
                    {
                        dPilot.parentEntityName = parentUnit.nameInternal.s;

                        if (CombatUIUtility.IsFactionFriendly(p.faction.s))
                        {
                            if (parentUnit == IDUtility.playerBasePersistent || parentUnit.isUnitTag)
                            {
                                pilotCountAlly++;
                            }
                        }
                    }
                }

                if (p.hasEventMemory)
                {
                    // Event memory is copied entry by entry into a new sorted dictionary, so the
                    // saved memory keeps key order and is separate from the live store.
                    var dictionary = new SortedDictionary<string, float>();
                    var store = p.eventMemory.s;
                    dPilot.eventMemory = dictionary;

                    var enumerator = store.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }

                if (p.hasCustomMemory)
                {
                    // Custom memory entries go into a new sorted dictionary keyed the same way as
                    // the live store.
                    var dictionary = new SortedDictionary<string, CustomMemoryValue>();
                    dPilot.customMemory = dictionary;

                    var enumerator = p.customMemory.s.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            ////
            ///  UNITS
            //

            var unitStepsToSlots = persistent.isCombatInProgress && combat.hasScenarioUnitLookup ? combat.scenarioUnitLookup.stepsToSlots : null;
            var unitStatesToSlots = persistent.isCombatInProgress && combat.hasScenarioUnitLookupStates ? combat.scenarioUnitLookupStates.statesToActivationsToSlots : null;

            var units = persistent.GetGroup(PersistentMatcher.UnitTag).GetEntities();
            d.units = new SortedDictionary<string, DataContainerSavedUnit>();
            var unitCountAlly = 0;
            var unitLevelSum = 0f;
            for (int i = 0, iLimit = units.Length; i < iLimit; i++)
            {
                var p = units[i];

                // Destroyed units and units disposable outside cutscenes are skipped entirely, so
                // they have no entry in the unit map.
                if (p.isDestroyed || p.isDisposableOutsideCutscene)
                {
                    continue;
                }

                var dUnit = new DataContainerSavedUnit();

                var parts = EquipmentUtility.GetPartsInUnit(p);
                // Units are keyed by internal name, and Add throws on a duplicate key.
                d.units.Add(p.nameInternal.s, dUnit);

                if (p.hasUnitIdentification)
                {
                    var pi = p.unitIdentification;
                    dUnit.id = new UnitIdentification() { nameSerial = pi.nameSerial, nameIndex = pi.nameIndex, nameOverride = pi.nameOverride, role = pi.role };
                }

                // A unit without a preset saves null, while the blueprint key is read
                // unconditionally.
                dUnit.preset = p.hasDataKeyUnitPreset ? p.dataKeyUnitPreset.s : null;
                dUnit.blueprint = p.dataKeyUnitBlueprint.s;

                // The part dictionary is pre-sized to the number of parts fetched above.
                dUnit.parts = new Dictionary<string, DataBlockSavedPart>(parts.Count);

                dUnit.faction = p.faction.s;

                dUnit.salvageable = p.isUnitSalvageable;
                dUnit.wrecked = p.isWrecked;
                dUnit.livery = p.hasDataKeyEquipmentLivery ? p.dataKeyEquipmentLivery.s : null;

                if (p.hasRepairStatus)
                {
                    dUnit.repairStatus = new DataBlockRepairSaved() { paused = p.repairStatus.paused, ehpNormalized = p.repairStatus.ehpNormalized };
                }

                // The pilot is resolved with the persistent context's own ID lookup and saved by
                // name. If the pilot is missing, pilotName stays unset.
                if (p.hasEntityLinkPilot)
                {
                    var pilot = persistent.GetEntityWithId(p.entityLinkPilot.persistentID);
                    if (pilot != null)
                    {
                        dUnit.pilotName = pilot.nameInternal.s;
                    }
                }

                // Parts are keyed by the socket of their parent unit, so two parts reporting the
                // same socket would make Add throw.
                var enumeratorParts = parts.GetEnumerator();
                while (enumeratorParts.MoveNext())
                {
                    var part = enumeratorParts.Current;
                    var equipmentSocket = part.partParentUnit.socket;
                    var item = CreateSavedPart(part);
                    dUnit.parts.Add(equipmentSocket, item);
                }

                // Combat status is written only during combat and only for units that still have a
                // linked combat entity.
                if (persistent.isCombatInProgress)
                {
                    var combatUnit = IDUtility.GetLinkedCombatEntity(p);
                    if (combatUnit != null)
                    {
                        var dCombatStatus = new DataBlockSavedCombatStatus();
                        dUnit.combatStatus = dCombatStatus;

                        dCombatStatus.disposable = p.isDisposableOutsideCombat;
                        // The saved flag is the inverse of the hidden flag.
                        dCombatStatus.visible = !combatUnit.isHidden;
                        dCombatStatus.playerControllable = combatUnit.isPlayerControllable;
                        dCombatStatus.aiControllable = combatUnit.isAIControllable;

                        if (combatUnit.hasAIBehaviorKey)
                        {
                            dCombatStatus.aiBehavior = combatUnit.aIBehaviorKey.key;
                        }

                        if (combatUnit.hasAITargetingProfileKey)
                        {
                            dCombatStatus.aiTargeting = combatUnit.aITargetingProfileKey.key;
                        }

                        dCombatStatus.position = combatUnit.position.v;
                        // Rotation is stored as Euler angles taken from the quaternion.
                        dCombatStatus.rotation = combatUnit.rotation.q.eulerAngles;

                        // Animation is saved only when a mech animation view exists. Layer 0 of
                        // the animator gives the current state's short name hash and normalized
                        // time, where for example 1.5 means one and a half loops.
                        var unitView = combatUnit.hasMechAnimationView ? combatUnit.mechAnimationView.view : null;
                        if (unitView != null)
                        {
                            var stateInfo = unitView.animator.GetCurrentAnimatorStateInfo(0);
                            dCombatStatus.animation = new DataBlockSavedCombatAnimation();
                            dCombatStatus.animation.stateHash = stateInfo.shortNameHash;
                            dCombatStatus.animation.time = stateInfo.normalizedTime;
                        }

                        if (combatUnit.hasUnitStatusStates)
                        {
                            // Each status state becomes a new saved record with its key, start and
                            // update times, and both durations.
                            var states = new List<DataBlockSavedUnitStatusState>();
                            var enumeratorStates = combatUnit.unitStatusStates.s.GetEnumerator();
                            while (enumeratorStates.MoveNext())
                            {
                                var statusState = enumeratorStates.Current;
                                states.Add(new DataBlockSavedUnitStatusState()
                                {
                                    key = statusState.key,
                                    timeOnStart = statusState.timeOnStart,
                                    timeOnUpdate = statusState.timeOnUpdate,
                                    durationFull = statusState.durationFull,
                                    durationUpdate = statusState.durationUpdate
                                });
                            }

                            dCombatStatus.statusStates = states;
                        }

                        if (combatUnit.hasUnitStatusBuildups)
                        {
                            // Each buildup is packed into a Vector3 as (amount, decay rate,
                            // application threshold). For example, amount 40, decay 5 and
                            // threshold 100 give (40, 5, 100).
                            var buildups = new Dictionary<string, Vector3>();
                            var enumeratorBuildups = combatUnit.unitStatusBuildups.s.GetEnumerator();
                            while (enumeratorBuildups.MoveNext())
                            {
                                var kvp = enumeratorBuildups.Current;
                                var key = kvp.Key;
                                var status = kvp.Value;
                                var data = new Vector3(status.amount, status.decayRate, status.applicationThreshold);
                                buildups.Add(key, data);
                            }

                            dCombatStatus.statusBuildups = buildups;
                        }

                        if (combatUnit.hasUnitScenarioTags)
                        {
                            // Scenario tags are saved only when the set is non-empty, so an empty
                            // tag set and a missing component both leave the field null.
                            if (combatUnit.unitScenarioTags.tags.Count > 0)
                            {
                                var tags = new HashSet<string>(combatUnit.unitScenarioTags.tags);
                                dCombatStatus.scenarioTags = tags;
                            }
                        }

                        // The AI destination is saved only when the linked AI agent exists and has
                        // a behaviour destination.
                        var aiAgent = IDUtility.GetLinkedAIAgent(combatUnit);
                        if (aiAgent != null && aiAgent.hasAgentBehaviorDestination)
                        {
                            dCombatStatus.aiDestination = aiAgent.agentBehaviorDestination.v;
                        }

                        // Deployed units record their arrival time, or -1 when they have no
                        // arrival time component.
                        if (p.isUnitDeployed)
                        {
                            dCombatStatus.deployed = true;
                            dCombatStatus.arrivalTime = combatUnit.hasArrivalTime ? combatUnit.arrivalTime.f : -1f;
                        }

                        // The movement speed override comes from the persistent entity, and the
                        // rotation override from the combat entity.
                        if (p.hasMovementSpeedOverride)
                        {
                            dCombatStatus.movementSpeedOverride = new DataBlockFloat() { f = p.movementSpeedOverride.f };
                        }

                        if (combatUnit.hasRotationSpeedPrimaryOverride)
                        {
                            dCombatStatus.rotationSpeedPrimaryOverride = new DataBlockFloat() { f = combatUnit.rotationSpeedPrimaryOverride.f };
                        }

                        if (combatUnit.hasLandingData)
                        {
                            var landingData = combatUnit.landingData;
                            dCombatStatus.landingDataMain = new DataBlockSavedCombatLandingDataMain()
                            {
                                started = landingData.started,
                                positionFinal = landingData.positionFinal,
                                directionFinal = landingData.directionFinal
                            };
                        }

                        // Repair charges are read from the persistent unit, not from the combat
                        // entity.
                        if (p.hasUnitBarrierRepairCharges)
                        {
                            var repairCharges = p.unitBarrierRepairCharges;
                            dCombatStatus.repairCharges = new DataBlockSavedUnitBarrierRepairCharges()
                            {
                                amount = repairCharges.amount,
                                max = repairCharges.max,
                                costMultiplier = repairCharges.costMultiplier
                            };
                        }

                        if (combatUnit.hasLandingDataCustom)
                        {
                            var landingDataCopy = combatUnit.landingDataCustom;
                            dCombatStatus.landingDataCustom = new DataBlockSavedCombatLandingDataCustom()
                            {
                                duration = landingDataCopy.duration,
                                positionStart = landingDataCopy.positionStart,
                                directionStart = landingDataCopy.directionStart,
                                easing = landingDataCopy.easing,
                                convertToAction = landingDataCopy.convertToAction
                            };
                        }

                        if (combatUnit.isUnitUncrewed)
                        {
                            dCombatStatus.unitUncrewed = true;
                        }

                        if (combatUnit.hasUnitCompositeLink)
                        {
                            var compositeLink = combatUnit.unitCompositeLink;
                            dCombatStatus.unitCompositeLink = new UnitCompositeLink()
                            {
                                compositeInstanceKey = compositeLink.compositeInstanceKey,
                                blueprintKey = compositeLink.blueprintKey,
                                unitKey = compositeLink.unitKey
                            };
                        }

                        // The damage receiver is resolved from combat ID to combat entity to
                        // persistent entity, and is saved by name only when the whole chain
                        // resolves.
                        if (combatUnit.hasUnitCompositeDamageSender)
                        {
                            var sender = combatUnit.unitCompositeDamageSender;
                            var senderReceiverEntity = IDUtility.GetCombatEntity(sender.combatIDReceiver);
                            var senderReceiverPersistentEntity = IDUtility.GetLinkedPersistentEntity(senderReceiverEntity);
                            if (senderReceiverPersistentEntity != null)
                            {
                                dCombatStatus.unitCompositeDamageSender = senderReceiverPersistentEntity.nameInternal.s;
                            }
                        }

                        if (combatUnit.hasUnitCompositeEventsAssignedDeath)
                        {
                            var assignedDeathEvents = combatUnit.unitCompositeEventsAssignedDeath;
                            dCombatStatus.unitCompositeEventsAssignedDeath = new HashSet<string>(assignedDeathEvents.s);
                        }

                        if (combatUnit.isUnitCompositeParent)
                        {
                            dCombatStatus.unitCompositeParent = true;
                        }

                        // Node states are rebuilt as new records. Each activation array is copied
                        // element by element into a fresh array, so the saved root holds no arrays
                        // shared with the live component. A null source list or map saves as
                        // empty.
                        if (combatUnit.hasUnitCompositeRoot)
                        {
                            var compositeRoot = combatUnit.unitCompositeRoot;
                            var nodeStates = new List<UnitDirectorNodeState>();
                            var conditionalLinkActivations = new Dictionary<string, int[]>();

                            if (compositeRoot.directorNodeStates != null)
                            {
                                foreach (var nodeState in compositeRoot.directorNodeStates)
                                {
                                    nodeStates.Add(new UnitDirectorNodeState()
                                    {
                                        started = nodeState.started,
                                        evaluated = nodeState.evaluated,
                                        startTurn = nodeState.startTurn
                                    });
                                }
                            }

                            if (compositeRoot.conditionalLinkActivations != null)
                            {
                                foreach (var kvp in compositeRoot.conditionalLinkActivations)
                                {
                                    var activations = kvp.Value;
                                    var activationsCopy = new int[activations.Length];
                                    for (var j = 0; j < activations.Length; j++)
                                    {
                                        activationsCopy[j] = activations[j];
                                    }

                                    conditionalLinkActivations.Add(kvp.Key, activationsCopy);
                                }
                            }

                            dCombatStatus.unitCompositeRoot = new UnitCompositeRoot()
                            {
                                identificationIndex = compositeRoot.identificationIndex,
                                directorNavigationOptionIndex = compositeRoot.directorNavigationOptionIndex,
                                directorNavigationPointIndex = compositeRoot.directorNavigationPointIndex,
                                directorNodeStates = nodeStates,
                                conditionalLinkActivations = conditionalLinkActivations
                            };
                        }

                        // The child is resolved through its combat ID to a persistent name. Its
                        // local position and rotation are saved only when that name resolves.
                        if (combatUnit.hasUnitCompositeChild)
                        {
                            var child = combatUnit.unitCompositeChild;
                            var childUnitEntity = IDUtility.GetCombatEntity(child.combatID);
                            var childUnitPersistentEntity = IDUtility.GetLinkedPersistentEntity(childUnitEntity);
                            if (childUnitPersistentEntity != null)
                            {
                                dCombatStatus.unitCompositeChild = new DataBlockSavedUnitCompositeChild()
                                {
                                    unitPersistentName = childUnitPersistentEntity.nameInternal.s,
                                    position = child.position,
                                    rotation = child.rotation
                                };
                            }
                        }

                        if (combatUnit.hasUnitCompositeChildAnimation)
                        {
                            var animation = combatUnit.unitCompositeChildAnimation;
                            dCombatStatus.unitCompositeChildAnimation = new UnitCompositeChildAnimation()
                            {
                                startTime = animation.startTime,
                                duration = animation.duration,
                                positionTarget = animation.positionTarget,
                                rotationTarget = animation.rotationTarget
                            };
                        }

                        // These searches find which scenario group holds this unit's combat ID and
                        // record the index together with its step, or its state and activation
                        // index. A match in the state lookup overwrites unitGroupIndex set by the
                        // step lookup.
                        var unitID = combatUnit.id.id;
                        if (unitStepsToSlots != null)
                        {
                            foreach (var kvpStepData in unitStepsToSlots)
                            {
                                var step = kvpStepData.Key;
                                foreach (var kvpIndexData in kvpStepData.Value)
                                {
                                    var index = kvpIndexData.Key;
                                    var idArray = kvpIndexData.Value;
                                    if (idArray.Contains(unitID))
                                    {
                                        dCombatStatus.unitGroupIndex = index;
                                        dCombatStatus.parentStep = step;
                                        break;
                                    }
                                }
                            }
                        }

                        if (unitStatesToSlots != null)
                        {
                            foreach (var kvpStateData in unitStatesToSlots)
                            {
                                var state = kvpStateData.Key;
                                foreach (var kvpActivationData in kvpStateData.Value)
                                {
                                    var activation = kvpActivationData.Key;
                                    foreach (var kvpIndexData in kvpActivationData.Value.slotData)
                                    {
                                        var index = kvpIndexData.Key;
                                        var idArray = kvpIndexData.Value;
                                        if (idArray.Contains(unitID))
                                        {
                                            dCombatStatus.unitGroupIndex = index;
                                            dCombatStatus.parentState = state;
                                            dCombatStatus.parentStateActivationIndex = activation;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // A unit counts as allied only when its parent is the player base persistent
                // entity. Its average unit level is then added to the running sum used below.
                if (p.hasEntityLinkPersistentParent)
                {
                    var parentUnit = IDUtility.GetPersistentEntity(p.entityLinkPersistentParent.persistentID);
                    if (parentUnit != null)
                    {
                        dUnit.parentEntityName = parentUnit.nameInternal.s;

                        if (parentUnit == IDUtility.playerBasePersistent)
                        {
                            unitCountAlly++;
                            unitLevelSum += DataHelperStats.GetAverageUnitLevel(p, false);
                        }
                    }
                }

                if (p.hasEventMemory)
                {
                    var dictionary = new SortedDictionary<string, float>();
                    var store = p.eventMemory.s;
                    dUnit.eventMemory = dictionary;

                    var enumerator = store.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }

                if (p.hasCustomMemory)
                {
                    var dictionary = new SortedDictionary<string, CustomMemoryValue>();
                    dUnit.customMemory = dictionary;

                    var enumerator = p.customMemory.s.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // The summed levels are turned into a mean and passed to Truncate with 1. For example,
            // levels 3.0, 4.0 and 4.5 sum to 11.5, and 11.5 / 3 gives 3.833. With no allied units
            // the sum stays 0.
            if (unitCountAlly > 0)
            {
                unitLevelSum /= unitCountAlly;
                unitLevelSum = UtilityMath.Truncate(unitLevelSum, 1);
            }

            dStats.pilots = pilotCountAlly;
            dStats.units = unitCountAlly;
            dStats.unitsLevelAverage = unitLevelSum;
            dMetadata.AddStat("pilots", pilotCountAlly.ToString());
            dMetadata.AddStat("units", unitCountAlly.ToString());
            // The level stat is the floored average clamped to at least 1. For example, 3.833
            // gives "3", and 0 with no allied units gives "1".
            dMetadata.AddStat("level", Mathf.Max(1, Mathf.FloorToInt(unitLevelSum)).ToString());

            ////
            ///  COMBAT
            //

            if (persistent.isCombatInProgress)
            {
                // This block runs only during combat.
                d.combat = new DataContainerSavedCombat();
                var dCombat = d.combat;

                dCombat.time = combat.simulationTime.f;
                dCombat.turn = combat.currentTurn.i;
                dCombat.stepCurrent = combat.hasScenarioStepCurrent ? combat.scenarioStepCurrent.s : null;
                // Elapsed real time in the current step is unscaled time minus the step's start.
                // For example, 812.5 - 790.0 gives 22.5 seconds, and it is 0 with no start stamp.
                dCombat.stepElapsedRealTime = combat.hasRealTimeAtStepStart ? TimeCustom.unscaledTime - combat.realTimeAtStepStart.f : 0f;
                dCombat.destructionCount = combat.hasDestructionCount ? combat.destructionCount.i : 0;
                // Each scenario collection is copied into a new collection when its component
                // exists and saved as null otherwise. A load can therefore tell a missing
                // component from an empty one.
                dCombat.stateValues = combat.hasScenarioStateValues ? new SortedDictionary<string, bool>(combat.scenarioStateValues.s) : null;
                dCombat.statesInScope = combat.hasScenarioStateScope ? new Dictionary<string, ScenarioStateScopeMetadata>(combat.scenarioStateScope.s) : null;
                dCombat.stateTriggerCount = combat.hasScenarioStateTriggerCounts ? new SortedDictionary<string, int>(combat.scenarioStateTriggerCounts.s) : null;
                dCombat.stateCallsDelayed = persistent.hasCombatScenarioStateCallsDelayed ? new List<ScenarioStateCallDescription>(persistent.combatScenarioStateCallsDelayed.s) : null;
                dCombat.stateRewardsDelayed = persistent.hasCombatScenarioStateRewardsDelayed ? new Dictionary<string, int>(persistent.combatScenarioStateRewardsDelayed.s) : null;

                dCombat.memoriesDisplayed = combat.hasScenarioMemoryDisplayed ? new HashSet<string>(combat.scenarioMemoryDisplayed.s) : null;
                dCombat.unitTagsDisplayed = combat.hasScenarioUnitTagsDisplayed ? new HashSet<string>(combat.scenarioUnitTagsDisplayed.s) : null;

                if (combat.hasScenarioStepsStartInfo)
                {
                    // Step start info is rebuilt per step from its start time, start real time and
                    // start turn.
                    dCombat.stepsStartInfo = new Dictionary<string, ScenarioStepStartInfo>();
                    var enumerator = combat.scenarioStepsStartInfo.lookup.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dCombat.stepsStartInfo.Add(kvp.Key, new ScenarioStepStartInfo(kvp.Value.startTime, kvp.Value.startRealtime, kvp.Value.startTurn));
                    }
                }

                // Audio playback queues are copied into new lists in their current queue order.
                dCombat.queueAudioEvents = combat.hasScenarioPlaybackQueueAudioEvent ? new List<DataBlockScenarioAudioEvent>(combat.scenarioPlaybackQueueAudioEvent.queue) : null;
                dCombat.queueAudioStates = combat.hasScenarioPlaybackQueueAudioState ? new List<DataBlockScenarioAudioState>(combat.scenarioPlaybackQueueAudioState.queue) : null;
                dCombat.queueAudioSyncs = combat.hasScenarioPlaybackQueueAudioSync ? new List<DataBlockScenarioAudioSync>(combat.scenarioPlaybackQueueAudioSync.queue) : null;

                var areaIntegritySystem = CombatSceneHelper.ins.areaManager;
                dCombat.areaIntegrity = new List<DataBlockAreaIntegrity>();
                // The area manager writes its integrity data into the list created just above.
                Area.AreaUtility.SaveIntegrityToList(areaIntegritySystem, dCombat.areaIntegrity);

                // The camera is read again at this point so that the combat section has its own
                // camera block.
                cameraPositionTarget = GameCameraSystem.GetPositionTarget();
                cameraRotationX = GameCameraSystem.GetRotationX();
                cameraRotationY = GameCameraSystem.GetRotationY();
                cameraZoomTarget = GameCameraSystem.GetZoomTarget();

                dCombat.cameraState = new DataBlockSavedCameraState()
                {
                    position = cameraPositionTarget,
                    rotationX = cameraRotationX,
                    rotationY = cameraRotationY,
                    zoom = cameraZoomTarget
                };

                if (combat.hasUnitSelected)
                {
                    // The selected unit is stored by persistent name, resolved through the combat
                    // context's ID lookup.
                    var unitCombatLinked = combat.GetEntityWithId(combat.unitSelected.id);
                    var unitPersistentLinked = IDUtility.GetLinkedPersistentEntity(unitCombatLinked);
                    if (unitPersistentLinked != null)
                    {
                        dCombat.unitSelected = unitPersistentLinked.nameInternal.s;
                    }
                }

                var actions = contexts.action.GetGroup(ActionMatcher.ActionOwner).GetEntities();
                // Combat actions are keyed as "<action key>_<action id>", for example "attack_57",
                // so actions sharing a blueprint stay distinct.
                d.combatActions = new SortedDictionary<string, DataContainerSavedAction>();
                for (int i = 0, iLimit = actions.Length; i < iLimit; i++)
                {
                    var a = actions[i];

                    // An action whose owner has no combat entity is logged and skipped, so it gets
                    // no entry.
                    var ownerCombat = IDUtility.GetCombatEntity(a.actionOwner.combatID);
                    if (ownerCombat == null)
                    {
                        Debug.LogWarning(string.Format("Failed to fetch combat entity {0} owning action {1}", a.actionOwner.combatID, a.id.id));
                        continue;
                    }

                    var ownerName = IDUtility.GetLinkedPersistentEntity(ownerCombat);
                    var dAction = new DataContainerSavedAction();
                    var idCustom = string.Format("{0}_{1}", a.dataKeyAction.s, a.id.id);
                    d.combatActions.Add(idCustom, dAction);

                    dAction.blueprint = a.dataKeyAction.s;
                    dAction.ownerName = ownerName.nameInternal.s;
                    dAction.startTime = a.startTime.f;
                    dAction.duration = a.duration.f;

                    // The "used" flags mark which target kinds were set, so a target of zero is
                    // not mistaken for no target.
                    if (a.hasTargetedPoint)
                    {
                        dAction.targetedPointUsed = true;
                        dAction.targetedPoint = a.targetedPoint.v;
                    }

                    if (a.hasTargetedDirection)
                    {
                        dAction.targetedDirectionUsed = true;
                        dAction.targetedDirection = a.targetedDirection.v;
                    }

                    // The target is saved by persistent name. When the name can't be resolved, a
                    // warning is logged and the field stays unset.
                    if (a.hasTargetedEntity)
                    {
                        var targetCombatEntity = IDUtility.GetCombatEntity(a.targetedEntity.combatID);
                        var targetPersistentEntity = targetCombatEntity != null ? IDUtility.GetLinkedPersistentEntity(targetCombatEntity) : null;
                        if (targetPersistentEntity != null)
                        {
                            dAction.targetedEntityName = targetPersistentEntity.nameInternal.s;
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("Failed to fetch target entity {0} for action {1}", a.targetedEntity.combatID, a.id.id));
                        }
                    }

                    if (a.hasTargetedPart)
                    {
                        // A targeted part is saved as the socket name of its parent unit.
                        var targetEquipmentEntity = IDUtility.GetEquipmentEntity(a.targetedPart.equipmentID);
                        if (targetEquipmentEntity != null)
                        {
                            dAction.targetedSocketName = targetEquipmentEntity.partParentUnit.socket;
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("Failed to fetch target part {0} for action {1}", a.targetedPart.equipmentID, a.id.id));
                        }
                    }

                    if (a.hasTargetedSystem)
                    {
                        dAction.targetedHardpointName = a.targetedSystem.hardpoint;
                    }

                    // The movement path is stored when present and null otherwise.
                    dAction.movementPath = a.hasMovementPath ? a.movementPath : null;

                    // Each melee interpolant gets its own float block only when its component
                    // exists.
                    if (a.hasMovementMeleeDirectionInterpolant)
                    {
                        dAction.directionInterpolant = new DataBlockSavedFloat() { f = a.movementMeleeDirectionInterpolant.f };
                    }

                    if (a.hasMovementMeleeOffsetInterpolant)
                    {
                        dAction.offsetInterpolant = new DataBlockSavedFloat() { f = a.movementMeleeOffsetInterpolant.f };
                    }

                    // Melee attacker settings are saved as offset side, shockwave key and the part
                    // used.
                    if (a.hasMovementMeleeAttacker)
                    {
                        var mma = a.movementMeleeAttacker;
                        dAction.melee = new DataBlockSavedActionMelee()
                        {
                            isOffsetRight = mma.isOffsetRight,
                            shockwaveKey = mma.shockwaveKey,
                            partUsed = mma.partUsed,
                        };
                    }

                    // Dash settings keep the durations of both dash phases.
                    if (a.hasMovementDash)
                    {
                        var mma = a.movementDash;
                        dAction.dash = new DataBlockSavedActionDash()
                        {
                            durationDashOut = mma.durationDashOut,
                            durationDashAlign = mma.durationDashAlign
                        };
                    }
                }
            }

            ////
            ///  PROVINCES
            //

            var provinces = overworld.GetGroup(OverworldMatcher.DataKeyOverworldProvince).GetEntities();
            // Provinces are keyed by internal name.
            d.provinces = new SortedDictionary<string, DataContainerSavedOverworldProvince>();
            var provincesFriendlyCount = 0;
            for (int i = 0; i < provinces.Length; i++)
            {
                var province = provinces[i];
                var dataProvince = province.dataLinkOverworldProvince.data;
                // Provinces whose data is marked unused, or that have no linked persistent entity,
                // are skipped, so they don't appear in the save and don't count toward the
                // controlled total.
                if (!dataProvince.used) continue;

                var persistentProvince = IDUtility.GetLinkedPersistentEntity(province);
                if (persistentProvince == null) continue;

                var dProvince = new DataContainerSavedOverworldProvince();
                d.provinces.Add(province.nameInternal.s, dProvince);

                // The faction comes from the persistent province, not from the overworld entity.
                var faction = persistentProvince.faction.s;

                dProvince.faction = faction;
                dProvince.simulationAwake = province.isProvinceSimulationAwake;
                // Level, escalation and escalation level default to 0 when their components are
                // absent.
                dProvince.provinceLevel = province.hasProvinceLevel ? province.provinceLevel.level : 0;
                dProvince.escalation = province.hasProvinceEscalation ? province.provinceEscalation.escalation : 0f;
                dProvince.escalationLevel = province.hasProvinceEscalationLevel ? province.provinceEscalationLevel.level : 0;

                // Only provinces with a friendly faction are counted toward the controlled total.
                if (CombatUIUtility.IsFactionFriendly(faction))
                {
                    provincesFriendlyCount++;
                }

                if (persistentProvince.hasEventMemory)
                {
                    var dictionary = new SortedDictionary<string, float>();
                    var store = persistentProvince.eventMemory.s;
                    dProvince.eventMemory = dictionary;

                    var enumerator = store.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            dStats.provincesControlled = provincesFriendlyCount;
            dMetadata.AddStat("provincesControlled", provincesFriendlyCount.ToString());

            ////
            ///  OVERWORLD
            //

            var supplies = 0;
            // Every overworld entity with a blueprint link is a candidate. Ones without a linked
            // persistent entity are skipped, and the rest are keyed by their overworld internal
            // name.
            var entitiesOverworld = overworld.GetGroup(OverworldMatcher.DataLinkOverworldEntityBlueprint).GetEntities();
            d.overworldEntities = new SortedDictionary<string, DataContainerSavedOverworldEntity>();
            for (int i = 0; i < entitiesOverworld.Length; i++)
            {
                var overworldEntity = entitiesOverworld[i];

                var persistentEntity = IDUtility.GetLinkedPersistentEntity(overworldEntity);
                if (persistentEntity == null) continue;

                var dOverworldEntity = new DataContainerSavedOverworldEntity();
                d.overworldEntities.Add(overworldEntity.nameInternal.s, dOverworldEntity);

                // The path destination is the last path point, flattened to (x, z). For example, a
                // path of 5 points uses index 4, and a point (10, 2, 30) gives (10, 30). Without a
                // path, the destination stays zero and the destination name stays empty.
                var hasPath = overworldEntity.hasPath;
                var partsCount = hasPath ? overworldEntity.path.points.Count : 0;
                var partsCountMinusOne = Mathf.Max(0, partsCount - 1);
                var destination = Vector2.zero;
                var destinationEntityName = string.Empty;
                if (hasPath)
                {
                    var p = overworldEntity.path.points[partsCountMinusOne];
                    destination = new Vector2(p.x, p.z);
                    if (overworldEntity.hasDestinationEntity)
                    {
                        var destinationEntity = IDUtility.GetOverworldEntity(overworldEntity.destinationEntity.id);
                        if (destinationEntity != null)
                        {
                            destinationEntityName = destinationEntity.nameInternal.s;
                        }
                    }
                }

                // AI data is saved for AI-controllable entities and for entities with an agent
                // behaviour.
                if (overworldEntity.isAiControllable || overworldEntity.hasAgentBehavior)
                {
                    SaveAIData(overworldEntity, dOverworldEntity);
                }

                var intel = new DataBlockIntel()
                {
                    known = overworldEntity.isPlayerKnown,
                    recognized = overworldEntity.isPlayerRecognized
                };

                if (overworldEntity.hasPlayerSensorContactTimestamp)
                {
                    // Sensor contact is stored as the time since contact. For example, world time
                    // 500 minus timestamp 420 gives 80 seconds.
                    intel.sensorContactSeconds = dWorld.time - overworldEntity.playerSensorContactTimestamp.timeStamp;
                }

                // The detected position is wrapped in its own block and is null when the entity
                // was never detected.
                var transform = new DataBlockTransform()
                {
                    position = overworldEntity.position.v,
                    rotation = overworldEntity.rotation.q.eulerAngles,
                    positionDetected = overworldEntity.hasPositionDetectedLast ? new DataBlockSavedVector3() { v = overworldEntity.positionDetectedLast.v } : null
                };

                // Resources and workshop charges are copied into sorted dictionaries, or saved as
                // null when absent. Part and subsystem inventories are built by helpers.
                var inventory = new DataBlockInventory()
                {
                    resources = persistentEntity.hasInventoryResources ? new SortedDictionary<string, float>(persistentEntity.inventoryResources.s) : null,
                    charges = persistentEntity.hasInventoryWorkshopCharges ? new SortedDictionary<string, int>(persistentEntity.inventoryWorkshopCharges.s) : null,
                    parts = CreatedSavedPartInventory(persistentEntity),
                    subsystems = CreatedSavedSubsystemInventory(persistentEntity)
                };

                // The supplies stat comes only from the entity named "squad_mobilebase", using its
                // rounded supply count.
                if (overworldEntity.nameInternal.s == "squad_mobilebase")
                {
                    supplies = EquipmentUtility.GetResourceInInventoryRounded(persistentEntity, "supplies");
                }

                var virtualPilots = CreatedSavedVirtualPilots(persistentEntity);
                // -1 stands for "no variant index". The prefab match further down can replace it.
                var visualIndex = overworldEntity.hasOverworldViewVariantIndex ? overworldEntity.overworldViewVariantIndex.i : -1;

                dOverworldEntity.nameInternalPersistent = persistentEntity.nameInternal.s;
                // The name index and serial default to -1 and are overwritten only when object
                // identification exists.
                dOverworldEntity.nameIndex = -1;
                dOverworldEntity.nameSerial = -1;
                if (overworldEntity.hasObjectIdentification)
                {
                    dOverworldEntity.nameIndex = overworldEntity.objectIdentification.nameIndex;
                    dOverworldEntity.nameSerial = overworldEntity.objectIdentification.nameSerial;
                }
                dOverworldEntity.intel = intel;
                dOverworldEntity.transform = transform;
                dOverworldEntity.blueprint = overworldEntity.dataKeyOverworldEntityBlueprint.s;
                dOverworldEntity.visualIndex = visualIndex;
                dOverworldEntity.provinceOfOrigin = persistentEntity.hasProvinceOfOrigin ? persistentEntity.provinceOfOrigin.s : null;
                dOverworldEntity.provinceSpawnOwner = overworldEntity.hasProvinceSpawnOwner ? overworldEntity.provinceSpawnOwner.provinceNameInternal : null;
                dOverworldEntity.unitsPresent = persistentEntity.hasCombatUnits;
                // A missing combat unit level is saved as 1 rather than 0.
                dOverworldEntity.unitLevel = persistentEntity.hasCombatUnitLevel ? persistentEntity.combatUnitLevel.i : 1;
                dOverworldEntity.faction = persistentEntity.faction.s;
                dOverworldEntity.factionBranch = persistentEntity.hasFactionBranch ? persistentEntity.factionBranch.s : null;
                dOverworldEntity.combatParticipant = persistentEntity.isCombatParticipant;
                dOverworldEntity.deployed = overworldEntity.isDeployed;
                dOverworldEntity.interacting = overworldEntity.isInteractingCurrently;
                if (overworldEntity.hasInteractionCooldown)
                {
                    dOverworldEntity.interactionCooldown = new DataBlockSavedFloat() { f = overworldEntity.interactionCooldown.f };
                }
                if (overworldEntity.hasRecoveryCooldown)
                {
                    dOverworldEntity.recoveryCooldown = new DataBlockSavedFloat() { f = overworldEntity.recoveryCooldown.f };
                }
                // Production values are saved only for producers. Other entities save 0 even if
                // the components exist.
                dOverworldEntity.productionOutputStored = (overworldEntity.isProducer && overworldEntity.hasProductionOutputStored) ? overworldEntity.productionOutputStored.i : 0;
                dOverworldEntity.productionCountdown = (overworldEntity.isProducer && overworldEntity.hasProductionCountdown) ? overworldEntity.productionCountdown.f : 0f;
                dOverworldEntity.hopeOnDefeat = persistentEntity.hasHopeOnDefeat ? persistentEntity.hopeOnDefeat.i : 0;
                dOverworldEntity.threatRatingBase = persistentEntity.hasThreatRatingBase ? persistentEntity.threatRatingBase.f : 0;
                // The spawn group and index are written only when spawn info exists.
                dOverworldEntity.spawnUsed = overworldEntity.hasProvinceResidentSpawnInfo;
                if (dOverworldEntity.spawnUsed)
                {
                    dOverworldEntity.spawnGroup = overworldEntity.provinceResidentSpawnInfo.group;
                    dOverworldEntity.spawnIndex = overworldEntity.provinceResidentSpawnInfo.index;
                }
                dOverworldEntity.pathUsed = hasPath;
                dOverworldEntity.pathDestinationEntityName = destinationEntityName;
                dOverworldEntity.pathDestinationPosition = destination;
                dOverworldEntity.virtualPilots = virtualPilots;
                dOverworldEntity.inventory = inventory;
                dOverworldEntity.objective = overworldEntity.isWarObjective;
                dOverworldEntity.objectiveDecisive = overworldEntity.isWarObjectiveDecisive;
                // Battle site and recapture progress store the time remaining, each in its own
                // block only when present.
                if (overworldEntity.hasBattleSite)
                {
                    dOverworldEntity.battleSite = new DataBlockFloat() { f = overworldEntity.battleSite.timeRemaining };
                }
                if (overworldEntity.hasRecaptureProgress)
                {
                    dOverworldEntity.recaptureProgress = new DataBlockFloat() { f = overworldEntity.recaptureProgress.timeRemaining };
                }
                if (persistentEntity.hasBatteryLastUsed)
                {
                    // Battery use is stored relative to the current simulation time. For example,
                    // last used at 300 with the time now 450 gives -150.
                    var diff = persistentEntity.batteryLastUsed.timestamp - overworld.simulationTime.f;
                    dOverworldEntity.batteryLastUsed = new DataBlockFloat() { f = diff };
                }

                if (persistentEntity.hasEventMemory)
                {
                    var dictionary = new SortedDictionary<string, float>();
                    var store = persistentEntity.eventMemory.s;
                    dOverworldEntity.eventMemory = dictionary;

                    var enumerator = store.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }

                if (persistentEntity.hasCustomMemory)
                {
                    var dictionary = new SortedDictionary<string, CustomMemoryValue>();
                    dOverworldEntity.customMemory = dictionary;

                    var enumerator = persistentEntity.customMemory.s.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var kvp = enumerator.Current;
                        dictionary.Add(kvp.Key, kvp.Value);
                    }
                }

                if (overworldEntity.hasEventsAvailable)
                {
                    // Available events are saved as a list, while entered and completed events are
                    // saved as sets.
                    var events = new List<string>();
                    var enumeratorEvents = overworldEntity.eventsAvailable.keys.GetEnumerator();
                    while (enumeratorEvents.MoveNext())
                    {
                        var eventKey = enumeratorEvents.Current;
                        events.Add(eventKey);
                    }
                    dOverworldEntity.eventsAvailable = events;
                }

                if (overworldEntity.hasEventsEntered)
                {
                    var events = new HashSet<string>();
                    var enumeratorEvents = overworldEntity.eventsEntered.keys.GetEnumerator();
                    while (enumeratorEvents.MoveNext())
                    {
                        var eventKey = enumeratorEvents.Current;
                        events.Add(eventKey);
                    }
                    dOverworldEntity.eventsEntered = events;
                }

                if (overworldEntity.hasEventsCompleted)
                {
                    var events = new HashSet<string>();
                    var enumeratorEvents = overworldEntity.eventsCompleted.keys.GetEnumerator();
                    while (enumeratorEvents.MoveNext())
                    {
                        var eventKey = enumeratorEvents.Current;
                        events.Add(eventKey);
                    }
                    dOverworldEntity.eventsCompleted = events;
                }

                if (overworldEntity.hasEventHistory)
                {
                    // The event history records are copied into a new list.
                    dOverworldEntity.eventHistory = new List<PhantomBrigade.Overworld.Components.EventHistory.Record>(overworldEntity.eventHistory.records);
                }

                if (overworldEntity.hasPlayerDetectionMeter)
                {
                    var detectionTarget = IDUtility.GetOverworldEntity(overworldEntity.playerDetectionMeter.idOverworld);
                    // The detection target is saved by name, null if missing. A missing detection
                    // status saves the enum's default state.
                    var detectionTargetName = detectionTarget != null ? detectionTarget.nameInternal.s : null;
                    var meter = overworldEntity.playerDetectionMeter;
                    var detectionState = overworldEntity.hasPlayerDetectionStatus ? overworldEntity.playerDetectionStatus.state : default(PlayerDetectionStatus.DetectionState);
                    dOverworldEntity.detectionData = new DataBlockDetection()
                    {
                        targetNameInternal = detectionTargetName,
                        tickTimer = meter.tickTimer,
                        detectionAmount = meter.detectionAmount,
                        state = detectionState
                    };
                }

                if (overworldEntity.hasObserverVisionRangeMultiplier)
                {
                    // Vision and visibility multipliers keep both their current and target values,
                    // so a transition in progress can resume.
                    dOverworldEntity.visionMultiplier = new DataBlockFloatCurrentTarget()
                    {
                        current = overworldEntity.observerVisionRangeMultiplier.current,
                        target = overworldEntity.observerVisionRangeMultiplier.target
                    };
                }

                if (overworldEntity.hasAITargetableVisibilityMultiplier)
                {
                    dOverworldEntity.visibilityMultiplier = new DataBlockFloatCurrentTarget()
                    {
                        current = overworldEntity.aITargetableVisibilityMultiplier.current,
                        target = overworldEntity.aITargetableVisibilityMultiplier.target
                    };
                }

                {
                    // The entity's current asset path is matched against the blueprint's prefab
                    // paths using an exact string comparison. The first match wins, and empty or
                    // null entries are ignored.
                    var dataBlueprintEntity = overworldEntity.dataLinkOverworldEntityBlueprint.data;
                    var prefabPaths = dataBlueprintEntity.visualProcessed?.visualPrefabs;

                    var assetPath = overworldEntity.hasAsset ? overworldEntity.asset.s : null;
                    if
                    (
                        assetPath != null && overworldEntity.hasOverworldView &&
                        prefabPaths != null
                    )
                    {
                        var index = -1;
                        for (int p = 0, pLimit = prefabPaths.Count; p < pLimit; p++)
                        {
                            var dataPath = prefabPaths[p];
                            if (dataPath != null && !string.IsNullOrEmpty(dataPath.path) && string.Equals(dataPath.path, assetPath))
                            {
                                index = p;
                                break;
                            }
                        }

                        // With no match, the raw asset path is saved as an override. With a match,
                        // the prefab index replaces the visual index set earlier.
                        if (index < 0)
                        {
                            dOverworldEntity.assetPathOverride = assetPath;
                        }
                        else
                        {
                            dOverworldEntity.visualIndex = index;
                        }
                    }
                }
            }

            // Supplies are 0 when no "squad_mobilebase" entity was found.
            dMetadata.AddStat("supplies", supplies.ToString());

            // Overworld actions are keyed as "<action key>_<action id>".
            var actionEntities = contexts.overworldAction.GetGroup(OverworldActionMatcher.DataKeyOverworldAction).GetEntities();
            d.overworldActions = new SortedDictionary<string, DataContainerSavedOverworldAction>();
            for (int i = 0; i < actionEntities.Length; i++)
            {
                var action = actionEntities[i];
                // Completed or destroyed actions, and actions with no owner, are left out of the
                // save.
                if (action.isCompleted || action.isDestroyed) continue;

                var actionOwner = IDUtility.GetOverworldActionOwner(action);
                if (actionOwner == null) continue;

                var id = string.Format("{0}_{1}", action.dataKeyOverworldAction.s, action.id.id);

                var targetWorld = IDUtility.GetOverworldActionOverworldTarget(action);
                var persistentTarget = IDUtility.GetOverworldActionPersistentTarget(action);

                // Progress and duration default to -1 when absent. Targets are saved by internal
                // name, or null when they can't be resolved.
                var dAction = new DataContainerSavedOverworldAction()
                {
                    active = action.isActive,
                    blueprint = action.dataKeyOverworldAction.s,
                    ownerOverworld = actionOwner.nameInternal.s,
                    targetOverworld = targetWorld != null ? targetWorld.nameInternal.s : null,
                    targetPersistent = persistentTarget != null ? persistentTarget.nameInternal.s : null,
                    progress = action.hasProgress ? action.progress.f : -1f,
                    startTime = action.startTime.f,
                    duration = action.hasDuration ? action.duration.f : -1f,
                    investedCharges = action.hasInvestedCharges ? action.investedCharges.s : null,
                    investedResources = action.hasInvestedResources ? action.investedResources.s : null
                };

                // A workshop project payload is saved as its project key and its primary and
                // secondary variant keys.
                if (action.hasPayloadWorkshopProject)
                {
                    var project = action.payloadWorkshopProject;
                    dAction.payloadWorkshop = new DataBlockSavedOverworldActionWorkshop()
                    {
                        projectKey = project.projectKey,
                        variantPrimaryKey = project.variantPrimaryKey,
                        variantSecondaryKey = project.variantSecondaryKey
                    };
                }

                // Add throws on a duplicate key, so each key and ID combination must be unique.
                d.overworldActions.Add(id, dAction);
            }
        }
    }
}
