/*
 * Restores a campaign from the static save snapshot by rebuilding Entitas state across the
 * persistent, overworld and combat contexts. The one static method first validates the snapshot
 * and then decides whether the world must be regenerated. It then creates entities in dependency
 * order: provinces, overworld entities in two passes so cross-references resolve by name, pilots,
 * units, a pilot-parenting pass, squad slots, events and overworld actions, and finally combat
 * setup and difficulty. Older-format fields are converted along the way, partly keyed off the year
 * and month parsed from the build info. Control is then handed to DataHelperLoading with the
 * resolved target state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;

using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld;

using Newtonsoft.Json;
using UnityEngine.Analytics;

using Entitas;

using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Mods;

namespace PhantomBrigade.Data
{
    public partial class DataManagerSave : MonoBehaviour
    {
        /// <summary>
        /// Returns false without touching any context in these cases: the snapshot is missing,
        /// another save key is already loaded, the core or world block is absent, the state string
        /// is not one of the three accepted values, or a combat state lacks its combat block. Once
        /// these checks pass, every remaining path returns true, even when individual entities,
        /// pilots, units or actions are skipped with warnings. Callers therefore cannot use the
        /// result to detect a partial load.
        /// </summary>
        public static bool TryLoadingOverworldEntities()
        {
            // Both statics are read once into locals, but saveName is still read directly by
            // several log messages below. The delayed camera callback near the end also reads
            // DataManagerSave.data again at the moment it fires.
            var name = saveName;
            var save = data;
            if (save == null)
            {
                return false;
            }

            var metadata = save.metadata;

            // The parsed year and month gate legacy conversions further down. AI data is applied
            // only for year 0 with month 19 or lower. For year 0, the player base gets its battery
            // and repair resources topped up when the month is at most 14 and 17 respectively.
            Content.Code.Utility.BuildInfoHelper.GetVersionNumbersFromString(metadata.buildInfo, out var year, out var month, out var day);

            Debug.Log($"Attempting to load game state from save named {name} | Version: {year}.{month}.{day}\nBuild used for save: {metadata.buildInfo}");

            // The persistent save key is claimed only after validation succeeds, further down. Its
            // presence here therefore means the contexts are already populated. Loading on top of
            // them would create a second set of province, pilot and unit entities, because those
            // are created unconditionally, so the call is refused.
            if (Contexts.sharedInstance.persistent.hasDataKeySave)
            {
                var keyLoaded = Contexts.sharedInstance.persistent.dataKeySave.s;
                Debug.LogWarning("Can't load save " + name + " - the game currently has another persistent state loaded: " + keyLoaded);
                return false;
            }

            if (save == null)
            {
                return false;
            }

            if (save.core == null)
            {
                Debug.LogWarning("Given save has no core data, aborting");
                return false;
            }

            if (save.world == null)
            {
                Debug.LogWarning("Given save has no world data, aborting");
                return false;
            }

            // The state string chooses the destination, and at most one of the three flags can be
            // true. Any other value, including null, rejects the save. stateOverworld and
            // stateBasecrawler may be rewritten near the end when combat or briefing data fails to
            // load, which redirects the load to the overworld.
            var state = save.core.state;
            bool stateOverworld = state == "overworld";
            bool stateBasecrawler = state == "basecrawler";
            bool stateCombat = state == "combat";

            if (!stateBasecrawler && !stateOverworld && !stateCombat)
            {
                Debug.LogWarning("Given save has invalid overworld state " + state + ", aborting");
                return false;
            }

            // A combat state cannot be restored without its combat data block, so that combination
            // is rejected before any context is modified.
            if (save.combat == null & stateCombat)
            {
                Debug.LogError("Failed to load save " + saveName + " to combat due to missing combat data block");
                return false;
            }

            // Generate a unique id for this save load
            DataHelperLoading.GenerateLoadID();
            // A campaign ID of zero or below is treated as not recorded, and a fresh one is
            // generated. A positive ID from the metadata is carried over unchanged.
            DataHelperLoading.campaignID = metadata.campaignID;
            if (DataHelperLoading.campaignID <= 0)
                DataHelperLoading.GenerateCampaignID();

            // Replace save data key and game state
            Contexts.sharedInstance.persistent.ReplaceDataKeySave(name);

            // These resets run after the save key is claimed and before the first entity is
            // created below. As a result, ID lookups and name serial counters start empty. Each
            // loaded overworld entity's serial is later fed back through AdjustMaxSerial.
            IDUtility.ResetCache();
            DataHelperStats.ClearSerials();
            OverworldUtility.ClearSerials();

            var p = Contexts.sharedInstance.persistent;
            var o = Contexts.sharedInstance.overworld;
            var c = Contexts.sharedInstance.combat;

            var core = save.core;
            var world = save.world;

            var crawler = save.crawler;
            var combatSetup = save.combatSetup;
            var difficulty = save.difficulty;

            // applyImmediateResourcesOnly becomes true only when an already generated world has to
            // be rebuilt. That happens when the generation version is not 6 and
            // forceWorldPreservation is off, or when forceWorldGeneration is set. In that mode the
            // load skips entities from generated blueprints, escalation, war state, event
            // progress, weather, camera and combat setup. It also restores part integrity to 1 and
            // relocates the player base. A world that was never generated only needs generation,
            // so the flag stays false for it.
            var applyImmediateResourcesOnly = false;
            var isWorldGenerationRequired = false;

            if (!world.generated)
            {
                // Generate overworld if world generation wasn't done for this campaign
                isWorldGenerationRequired = true;
            }
            else
            {
                // Example: a file with generationVersion 5 and forceWorldPreservation off sets
                // both flags. With that debug flag on, the world is kept as saved and only a
                // warning is logged.
                if (6 != world.generationVersion)
                {
                    // Generate overworld if world generation version in file is outdated
                    if (DataShortcuts.debug.forceWorldPreservation)
                    {
                        Debug.LogWarning($"Loading save {saveName}: world generation version in the file ({world.generationVersion}) is different from expected version (6) | World will not be regenerated due to debug.yaml flag - forceWorldPreservation: true");
                    }
                    else
                    {
                        Debug.LogWarning($"Loading save {saveName}: world generation version in the file ({world.generationVersion}) is different from expected version (6) | World will be regenerated.");
                        isWorldGenerationRequired = true;
                        applyImmediateResourcesOnly = true;
                    }
                }

                // This check runs after the version check and can only raise the flags.
                // forceWorldGeneration therefore wins even when forceWorldPreservation is also
                // set.
                if (DataShortcuts.debug.forceWorldGeneration)
                {
                    Debug.LogWarning("Loading save " + saveName + ": world generation forced to run based on forceWorldGeneration flag in debug.yaml");
                    isWorldGenerationRequired = true;
                    applyImmediateResourcesOnly = true;
                }

                // The seed is restored only on this branch, so a never-generated world takes no
                // seed from the file. An already generated world passes its saved seed to weather
                // even when regeneration is requested.
                p.ReplaceWorldGenerationSeed(world.seed);
                WeatherManager.OnWorldGenerationSeed(world.seed);
            }

            // Exactly one of the two persistent flags is raised, according to the decision made
            // above.
            if (isWorldGenerationRequired)
            {
                Debug.LogWarning("Requesting world generation");
                p.isWorldGenerationRequired = true;
            }
            else
            {
                p.isWorldGenerated = true;
            }

            p.ReplaceCombatLevelLast(core.combatLevelReached);

            // A negative baseProvinceLevel is read as missing level data. Both the workshop level
            // and the base province level are then derived from the highest combat level reached,
            // floored at 1. Example: combatLevelReached 0 gives 1 for both, and 6 gives 6. With
            // baseProvinceLevel 3, the saved workshopLevel and 3 are used unchanged. Province
            // levels are recomputed for this case after saved province data is applied.
            var workshopAndProvinceLevelsUpdateNeeded = core.baseProvinceLevel < 0;
            p.ReplaceWorkshopLevel(workshopAndProvinceLevelsUpdateNeeded ? Mathf.Max(1, core.combatLevelReached) : core.workshopLevel);
            p.ReplaceBaseProvinceLevel(workshopAndProvinceLevelsUpdateNeeded ? Mathf.Max(1, core.combatLevelReached) : core.baseProvinceLevel);

            // Collecting keys into a HashSet collapses duplicates from the file. A missing list
            // still installs an empty set instead of leaving the component absent.
            var tutorials = new HashSet<string>();
            if (core.tutorialsActivated != null)
                foreach (var tutorialKey in core.tutorialsActivated)
                {
                    if (!tutorials.Contains(tutorialKey))
                        tutorials.Add(tutorialKey);
                }
            p.ReplaceTutorialsActivated(tutorials);

            // Apply world entity data

            // Replace (or add, if it isn't serialized yet) the overworld movement mode
            o.ReplaceActiveMovementMode(world.movementMode);
            // Negative saved time is clamped to 0 and the time scale to the 0..1 range. Example: a
            // time of -3 becomes 0 and a scale of 2.5 becomes 1. Sensor contact, battery use,
            // upkeep and the rain sensor all read o.simulationTime later, so this must stay ahead
            // of them.
            o.ReplaceSimulationTime(Mathf.Max(world.time, 0f));
            o.ReplaceSimulationTimeScale(Mathf.Clamp01(world.timeScale));

            // The three event evaluation cooldowns are copied unchanged, without the clamping
            // applied to the time values above.
            o.ReplaceEventEvaluationCooldownShort(world.eventCooldownShort);
            o.ReplaceEventEvaluationCooldownMedium(world.eventCooldownMedium);
            o.ReplaceEventEvaluationCooldownLong(world.eventCooldownLong);

            // Load timestamps which enable tracking campaign time outside of approximation provided by world.time
            // Timestamps from save count off from the last point in time the campaign was active, this assumes the application was restarted between saving and loading
            // Timestamps which are currently supported:
            // Note that due to limitations above, they may be invalid if campaign was reloaded in the same application instance
            // 0. "campaign_creation" - time when it was created from a ui request, stored for statistical purposes
            // 1. "campaign_load" - time when it was loaded from a ui request
            var timeStampsDict = new Dictionary<string, TimeStamp>();

            // Attach empty timestamp before filling it (in case the block is missing from the save file)
            p.ReplaceTimeStamps(timeStampsDict);

            if (world.timeStamps != null)
            {
                foreach (var kvp in world.timeStamps)
                {
                    // Each saved real time is rebased against the current application uptime and
                    // then rounded down. Example: a saved timeReal of 3600.0 read at an uptime of
                    // 120.7 gives 3479.3, floored to 3479. Simulation time is copied as is.
                    // Entries go in with Add, which works because the dictionary was created empty
                    // just above.
                    var timeReal = kvp.Value.timeReal;
                    var timeRealCurrent = Time.realtimeSinceStartupAsDouble;
                    var timeRealDuration = timeReal - timeRealCurrent;
                    timeRealDuration = Math.Floor(timeRealDuration);
                    timeStampsDict.Add(kvp.Key, new TimeStamp() { timeReal = timeRealDuration, timeSimulation = kvp.Value.timeSimulation });
                }
            }

            // This runs only after the saved stamps are in place. If campaign_creation is absent,
            // it is reconstructed much later, once the player base entity is known, because that
            // estimate reads the base's memory.
            DataHelperLoading.UpdateTimeStamp("campaign_load");

            // Each timer is replaced only when its block exists in the file. A missing block
            // leaves whatever the overworld context already holds, or no component at all.
            if (world.timerProvinceSleep != null)
                o.ReplaceProvinceSleepTimer(world.timerProvinceSleep.f);
            if (world.timerAlliedScoreDecay != null)
                o.ReplaceAlliedScoreDecayTimer(world.timerAlliedScoreDecay.f);
            if (world.timerSpawnConvoy != null)
                o.ReplaceConvoySpawningTimer(world.timerSpawnConvoy.f);
            if (world.timerSpawnPatrol != null)
                o.ReplacePatrolSpawningTimer(world.timerSpawnPatrol.f);
            if (world.timerSpawnBattleSite != null)
                o.ReplaceBattleSiteSpawningTimer(world.timerSpawnBattleSite.f);
            if (world.timerSpawnWarObjective != null)
                o.ReplaceWarObjectiveTimer(world.timerSpawnWarObjective.f);
            if (world.timerSpawnWarBase != null)
                o.ReplaceWarObjectiveTimer(world.timerSpawnWarBase.f);
            if (world.timerRecapture != null)
                o.ReplaceRecaptureTimer(world.timerRecapture.f);

            // War scores start at the configured maximums for both sides. The saved scores replace
            // them further down only outside regeneration, so a regenerated world keeps these
            // maximums.
            o.ReplaceWarScores(DataLinker<DataContainerSettingsEscalation>.data.playerMaxWarScore, DataLinker<DataContainerSettingsEscalation>.data.enemyMaxWarScore);

            CIViewBaseCustomizationSelector.ins.ResetFilterHistory();
            HQHelperRoot.ins.OnMovementUsed(false);

            // Load upgraded base parts
            // 1.) Install decided base upgrades per save, make sure the save has at least default record
            SortedDictionary<string, int> partsInstalled = null;
            // Saved part counts are copied into a new SortedDictionary, ordered by key. A missing
            // or empty record starts from an empty dictionary and relies on the mandatory list
            // below.
            if (crawler != null && crawler.partsInstalled != null && crawler.partsInstalled.Count > 0)
            {
                partsInstalled = new SortedDictionary<string, int>(crawler.partsInstalled);
            }
            else
            {
                partsInstalled = new SortedDictionary<string, int>();
            }

            // 2.) Add mandatory upgrades to the list if they're missing, those should included at least minimal/simplest versions of each tab
            var baseParts = DataMultiLinker<DataContainerBasePart>.data;
            var basePartMandatory = DataMultiLinkerBasePart.dataKeysPreinstalled;
            // Only missing mandatory keys are added, each with a value of 1; a mandatory part
            // already in the save keeps its stored value. This guarantees every preinstalled key
            // is present before effects and base stats are refreshed. The legacy battery and
            // repair top-ups further down read those base stats.
            foreach (var upgradeKey in basePartMandatory)
            {
                if (!partsInstalled.ContainsKey(upgradeKey))
                {
                    Debug.LogWarning("Installing mandatory base upgrade " + upgradeKey);
                    partsInstalled.Add(upgradeKey, 1);
                }
            }
            o.ReplaceBasePartsInstalled(partsInstalled);

            // 3.) Call effect procs after both are loaded in overworld world context
            // Manually doing this here because system hookup during save loading doesn't currently work even when executed before the system is fully loaded
            // Failure to do this will result in base statues calculated with default values (e.g. workshop price multiplier)
            BasePartUtility.RefreshEffectsOnLoad();

            // 4.) Initialize part related stats that may or may not depend on the effects applied during step 3
            BasePartUtility.RefreshBaseStats();

            // Favorite liveries are rebuilt into a new set and assigned to the static field every
            // time. A save without crawler data therefore clears favorites left from a previous
            // load instead of inheriting them.
            var favLiveries = new HashSet<string>();
            if (crawler != null && crawler.liveryKeysFavorite != null)
            {
                foreach (var liveryKey in crawler.liveryKeysFavorite)
                {
                    favLiveries.Add(liveryKey);
                }
            }
            CIViewBaseLoadout.liveryKeysFavorite = favLiveries;

            // Add overworld province entities on the persistent and overworld sides

            foreach (var kvp in DataMultiLinker<DataContainerOverworldProvinceBlueprint>.data)
            {
                var key = kvp.Key;
                var entry = kvp.Value;
                // Every used province blueprint gets a pair of entities named by its key. The
                // overworld entity holds level, escalation, position and spawn availability. The
                // persistent entity holds faction, access status and event memory. The defaults
                // set here (level 1, escalation 0, faction Invaders) remain only for provinces the
                // save doesn't mention.
                if (entry.used)
                {
                    // Create overworld entity tracking province state
                    OverworldEntity entityOW = o.CreateEntity();
                    entityOW.ReplaceNameInternal(key);
                    entityOW.AddDataKeyOverworldProvince(key);
                    entityOW.AddDataLinkOverworldProvince(entry);
                    entityOW.ReplaceProvinceLevel(1);
                    entityOW.AddProvinceEscalation(0f);
                    entityOW.AddProvinceEscalationLevel(0);
                    entityOW.ReplacePosition(entry.position);

                    var provinceSpawns = new Dictionary<string, HashSet<int>>(); // key is group name, hashset contains the indexes already occupied or removed from usage for this spawn group
                    entityOW.AddProvinceSpawnAvailability(provinceSpawns);
                    // One empty index set is created per spawn group in the blueprint. Only groups
                    // registered here can later record claimed spawn indexes, because the resident
                    // loading code checks ContainsKey before claiming.
                    if (entry.spawns != null)
                    {
                        foreach (var spawnSiteKey in entry.spawns)
                        {
                            var siteKey = spawnSiteKey.Key;
                            var indexesOfUsedSpawnsInGroup = new HashSet<int>();
                            provinceSpawns.Add(siteKey, indexesOfUsedSpawnsInGroup);
                        }
                    }

                    // Create corresponding persistent entity tracking event memory
                    PersistentEntity entityPE = p.CreateEntity();
                    entityPE.ReplaceNameInternal(key);
                    entityPE.isProvinceTag = true;
                    entityPE.ReplaceFaction("Invaders");
                    entityPE.AddAccessStatus(0);

                    // Link up the entities

                    LinkEntities(entityOW, entityPE);

                    // Load starting province memory

                    if (entry.startingMemory != null && entry.startingMemory.Count > 0)
                    {
                        // Starting memory from the blueprint is written first, so saved memory
                        // loaded for the same province below is applied on top of it.
                        foreach (var kvpSave in entry.startingMemory)
                        {
                            OverworldUtility.SetMemoryFloat(entityPE, kvpSave.Key, kvpSave.Value);
                        }
                    }
                }
            }

            // This second pass registers provinces with the overlay view only after all pairs
            // exist and are linked, looking each one up again by name. Blueprints with used set to
            // false get neither entities nor overlays.
            foreach (var kvp in DataMultiLinker<DataContainerOverworldProvinceBlueprint>.data)
            {
                var key = kvp.Key;
                var entry = kvp.Value;
                if (entry.used)
                {
                    var entityPE = IDUtility.GetPersistentEntity(key);
                    var entityOW = IDUtility.GetOverworldEntity(key);
                    CIViewOverworldOverlays.ins.RegisterProvince(entityPE, entityOW, entry);
                }
            }

            // Apply province data from save file

            if (save.provinces != null)
            {
                foreach (var kvp in save.provinces)
                {
                    string key = kvp.Key;
                    DataContainerSavedOverworldProvince saveProvince = kvp.Value;
                    // Saved provinces are matched by key to the entities created above. An entry
                    // whose blueprint is missing or unused has no entities and is skipped without
                    // a warning.
                    var entityOW = IDUtility.GetOverworldEntity(key);
                    var entityPE = IDUtility.GetPersistentEntity(key);
                    if (entityOW != null && entityPE != null)
                    {
                        var blueprint = entityOW.dataLinkOverworldProvince.data;

                        entityPE.ReplaceFaction(saveProvince.faction);
                        // During regeneration the province keyed province_00 is forced to the
                        // Phantoms faction whatever its saved owner. The same key is used later as
                        // the relocation target for the player base.
                        if (applyImmediateResourcesOnly && blueprint.key == "province_00")
                        {
                            entityPE.ReplaceFaction("Phantoms");
                        }

                        // Memory loading receives the regeneration flag to decide what it keeps.
                        // Awake state and province level are always restored, but escalation and
                        // escalation level only outside regeneration, so a regenerated world keeps
                        // the defaults of 0.
                        LoadMemoryToPersistentEntity(entityPE, saveProvince.eventMemory, applyImmediateResourcesOnly);

                        entityOW.isProvinceSimulationAwake = saveProvince.simulationAwake;
                        entityOW.ReplaceProvinceLevel(saveProvince.provinceLevel);

                        if (!applyImmediateResourcesOnly)
                        {
                            entityOW.ReplaceProvinceEscalation(saveProvince.escalation);
                            entityOW.ReplaceProvinceEscalationLevel(saveProvince.escalationLevel);
                        }
                    }
                }
            }

            // Apply data to the newly added entities
            if (workshopAndProvinceLevelsUpdateNeeded)
                OverworldUtility.UpdateProvinceLevels();

            // Hope defaults to 0 when its block is absent. The upkeep time falls back to the
            // simulation time set above, which is why that assignment must come first.
            Contexts.sharedInstance.overworld.ReplaceHope(save.world.hope?.i ?? 0);
            Contexts.sharedInstance.overworld.ReplaceTimeOfLastUpkeep(save.world.timeOfLastUpkeep?.f ?? Contexts.sharedInstance.overworld.simulationTime.f);

            if (!applyImmediateResourcesOnly)
            {
                if (world.warScores != null)
                    o.ReplaceWarScores(world.warScores.scorePlayer, world.warScores.scoreEnemy);

                if (world.war != null)
                {
                    // The province at war is resolved by name through its persistent entity, then
                    // through the linked overworld entity whose ID is sent to the overlay. An
                    // unknown name only logs a warning and leaves no province at war.
                    var entityWar = IDUtility.GetPersistentEntity(world.war.provinceNameInternal);
                    if (entityWar != null)
                    {
                        o.ReplaceProvinceAtWar(entityWar.id.id);
                        var entityWarOverworld = IDUtility.GetLinkedOverworldEntity(entityWar);
                        CIViewOverworldOverlays.ins.OnProvinceWarStart(entityWarOverworld.id.id);
                    }
                    else
                    {
                        Debug.LogWarning("Save specifies province at war is " + world.war.provinceNameInternal + " but no such persistent entity could be found");
                    }
                }
            }

            // Load world grid entities here

            var aiPlayerBase = 0;
            // entityPlayerBase is captured in the entity loop below. It is later used for the
            // creation timestamp estimate and for parenting pilots outside combat. It stays null
            // if no loaded entity carries the player base flag.
            PersistentEntity entityPlayerBase = null;

            if (save.overworldEntities != null)
            {
                // Overworld entities are loaded in two passes. This pass instantiates every entity
                // and applies its own data. The second pass resolves references to other entities
                // by name (path destinations, AI blackboard targets, detection targets). That
                // requires every target to exist first, whatever order the dictionary enumerates
                // in.
                foreach (var kvpEntities in save.overworldEntities)
                {
                    string key = kvpEntities.Key;
                    var entityStored = kvpEntities.Value;

                    var blueprintName = entityStored.blueprint;
                    var entityDataLink = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry(blueprintName, true);
                    if (entityDataLink == null)
                    {
                        Debug.LogWarning("Failed to find world entity blueprint used by saved entity " + key + ": [" + blueprintName + "]");
                    }
                    else
                    {
                        // During regeneration any entity built from a generated blueprint is
                        // dropped. The second pass applies the same test, so it does not look
                        // these entities up.
                        if (applyImmediateResourcesOnly && entityDataLink.coreProcessed.generated)
                        {
                            continue;
                        }

                        // Use various parts of saved data to set up the position/rotation of the entity and parent it if necessary
                        var position = entityStored.transform.position;
                        var rotation = Quaternion.Euler(entityStored.transform.rotation);
                        var visualIndex = entityStored.visualIndex;

                        var provinceOfOrigin = entityStored.provinceOfOrigin;

                        // Instantiate the scene object

                        var entity = OverworldUtility.InstantiateFromBlueprint(entityDataLink, position, rotation, visualIndex, entityStored.nameInternalPersistent, key, provinceOfOrigin);
                        // The persistent side is reached through the link from the freshly
                        // instantiated overworld entity. If either side is missing, the saved
                        // entity is skipped, and the second pass later reports it as not fully
                        // loaded.
                        var entityPersistent = IDUtility.GetLinkedPersistentEntity(entity);
                        if (entity == null || entityPersistent == null)
                        {
                            Debug.Log("Skipping loading of overworld entity " + key);
                            continue;
                        }

                        // Apply stored data onto it

                        entity.ReplaceObjectIdentification(entityStored.nameIndex, entityStored.nameSerial);
                        // The serial tracking was cleared before loading, so each loaded serial is
                        // passed back for the blueprint's text identifier group.
                        OverworldUtility.AdjustMaxSerial(entityDataLink.textIdentifierGroupProcessed, entityStored.nameSerial);

                        if (entityStored.threatRatingBase > 0)
                            entityPersistent.ReplaceThreatRatingBase(entityStored.threatRatingBase);

                        entity.isPlayerKnown = entityStored.intel.known;
                        entity.isPlayerRecognized = entityStored.intel.recognized;

                        // Sensor contact is stored as an age in seconds and turned back into an
                        // absolute timestamp. Example: at simulation time 500, a stored 30 gives
                        // 470. Zero or negative ages leave the component unset.
                        if (entityStored.intel.sensorContactSeconds > 0f)
                        {
                            entity.ReplacePlayerSensorContactTimestamp(o.simulationTime.f - entityStored.intel.sensorContactSeconds);
                        }

                        if (entityStored.transform.positionDetected != null)
                            entity.ReplacePositionDetectedLast(entityStored.transform.positionDetected.v);
                        entityPersistent.ReplaceFaction(entityStored.faction);
                        if (!string.IsNullOrEmpty(entityStored.factionBranch))
                            entityPersistent.ReplaceFactionBranch(entityStored.factionBranch);
                        entityPersistent.hasCombatUnits = entityStored.unitsPresent;
                        // Unit level is floored at 1, so a stored 0 or negative level loads as 1.
                        entityPersistent.ReplaceCombatUnitLevel(Mathf.Max(1, entityStored.unitLevel));
                        // The player base flag is not read from the file here; it is already on
                        // the persistent entity after instantiation. The base is always made
                        // known, recognized and marked as having units, overriding the saved intel
                        // values just applied.
                        if (entityPersistent.isPlayerBase)
                        {
                            entity.isPlayerKnown = true;
                            entity.isPlayerRecognized = true;
                            entityPersistent.hasCombatUnits = true;
                            entityPlayerBase = entityPersistent;
                        }
                        entityPersistent.isCombatParticipant = entityStored.combatParticipant;

                        if (entityStored.combatParticipant)
                        {
                            aiPlayerBase += 1;
                        }

                        // Controllability follows the saved faction string exactly. Invaders
                        // become AI controllable, Phantoms become player controllable, and any
                        // other faction gets neither flag.
                        entity.isAiControllable = entityStored.faction == "Invaders";
                        entity.isPlayerControllable = entityStored.faction == "Phantoms";

                        if (entityStored.aiData != null)
                        {
                            // AI data is loaded whenever it is present. applyAIdata is true only
                            // for build info parsed as year 0 with month 19 or lower, and
                            // LoadAIData decides what that flag changes.
                            var applyAIdata = year == 0 && month <= 19;
                            LoadAIData(entityStored, entity, applyAIdata);
                        }

                        if (entityStored.recoveryCooldown != null)
                        {
                            entity.ReplaceRecoveryCooldown(entityStored.recoveryCooldown.f);
                        }

                        if (entityStored.deployed)
                        {
                            entity.isDeployed = true;
                        }

                        if (entityStored.interactionCooldown != null)
                        {
                            entity.ReplaceInteractionCooldown(entityStored.interactionCooldown.f);
                        }

                        if (entityStored.interacting)
                        {
                            entity.isInteractingCurrently = true;
                        }

                        if (entity.isProducer)
                        {
                            var productionOutputStored = entityStored.productionOutputStored;
                            var productionCountdown = entityStored.productionCountdown;

                            // A producer is treated as stalled when its completion events include
                            // create_pilot but it has no saved virtual pilots. Its stored output
                            // is then reset to 0 and its countdown restarted at the full
                            // production duration. Example: with a duration of 120 and a saved
                            // countdown of 15, the countdown becomes 120.
                            var stalledCreatePilot = (entityStored.virtualPilots == null || entityStored.virtualPilots.Count == 0) &&
                                (entityDataLink.productionProcessed.eventsOnCompletion != null && entityDataLink.productionProcessed.eventsOnCompletion.Contains("create_pilot"));
                            if (stalledCreatePilot)
                            {
                                productionOutputStored = 0;
                                productionCountdown = entityDataLink.productionProcessed.duration;
                            }

                            entity.ReplaceProductionOutputStored(productionOutputStored);
                            entity.ReplaceProductionCountdown(productionCountdown);
                        }

                        if (entityStored.hopeOnDefeat > 0)
                            entityPersistent.ReplaceHopeOnDefeat(entityStored.hopeOnDefeat);

                        // A saved spawn slot is reclaimed only if its group exists on the province
                        // and the index is still free. When two saved entities claim the same
                        // index, the first one loaded keeps the spawn info and the second loads
                        // without it. Each claim is added to the group's set, and the province's
                        // availability component is then replaced with the updated map.
                        if (entity.hasProvinceResidentStatic && entityStored.spawnUsed)
                        {
                            var groupName = entityStored.spawnGroup;
                            var index = entityStored.spawnIndex;
                            var provinceEntity = IDUtility.GetOverworldEntity(entity.provinceResidentStatic.provinceNameInternal);
                            var provinceSpawnIndexes = provinceEntity.provinceSpawnAvailability.indexesPerGroup;
                            if (!string.IsNullOrEmpty(groupName) && provinceSpawnIndexes.ContainsKey(groupName))
                            {
                                var provinceSpawnIndexesForGroup = provinceSpawnIndexes[groupName];
                                if (!provinceSpawnIndexesForGroup.Contains(index))
                                {
                                    entity.ReplaceProvinceResidentSpawnInfo(groupName, index);
                                    provinceSpawnIndexesForGroup.Add(index);
                                    provinceEntity.ReplaceProvinceSpawnAvailability(provinceSpawnIndexes);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(entityStored.provinceSpawnOwner))
                        {
                            entity.ReplaceProvinceSpawnOwner(entityStored.provinceSpawnOwner);
                        }

                        // Objectives, decisive objectives and battle sites all force full player
                        // visibility and lock intel, overriding the saved known and recognized
                        // flags. A decisive objective also sets the plain objective flag itself,
                        // so the result is the same whether or not objective was saved as true.
                        if (entityStored.objective)
                        {
                            entity.isWarObjective = true;
                            entity.isPlayerKnown = true;
                            entity.isPlayerRecognized = true;
                            entity.isInPlayerVisionRange = true;
                            entity.isIntelLocked = true;
                        }

                        if (entityStored.objectiveDecisive)
                        {
                            entity.isWarObjective = true;
                            entity.isWarObjectiveDecisive = true;
                            entity.isPlayerKnown = true;
                            entity.isPlayerRecognized = true;
                            entity.isInPlayerVisionRange = true;
                            entity.isIntelLocked = true;
                        }

                        if (entityStored.battleSite != null)
                        {
                            entity.ReplaceBattleSite(entityStored.battleSite.f);
                            entity.isPlayerKnown = true;
                            entity.isPlayerRecognized = true;
                            entity.isInPlayerVisionRange = true;
                            entity.isIntelLocked = true;
                        }

                        if (entityStored.recaptureProgress != null)
                        {
                            entity.ReplaceRecaptureProgress(entityStored.recaptureProgress.f);
                        }

                        // Memory is loaded after faction and intel are set. Custom memory goes
                        // through a separate loader that is not given the regeneration flag.
                        LoadMemoryToPersistentEntity(entityPersistent, entityStored.eventMemory, applyImmediateResourcesOnly);
                        LoadCustomMemoryToPersistentEntity(entityPersistent, entityStored.customMemory);

                        // Event state is restored only outside regeneration. Each collection is
                        // copied into a new list or set, so the components do not share
                        // collections with the save data. A null collection leaves that component
                        // as instantiation left it.
                        if (!applyImmediateResourcesOnly)
                        {
                            // Restore event data

                            if (entityStored.eventsAvailable != null)
                            {
                                List<string> eventsAvailable = new List<string>(entityStored.eventsAvailable);
                                entity.ReplaceEventsAvailable(eventsAvailable);
                            }
                            if (entityStored.eventsEntered != null)
                            {
                                HashSet<string> eventsEntered = new HashSet<string>(entityStored.eventsEntered);
                                entity.ReplaceEventsEntered(eventsEntered);
                            }
                            if (entityStored.eventsCompleted != null)
                            {
                                HashSet<string> eventsCompleted = new HashSet<string>(entityStored.eventsCompleted);
                                entity.ReplaceEventsCompleted(eventsCompleted);
                            }
                            if (entityStored.eventHistory != null)
                            {
                                List<EventHistory.Record> eventHistory = new List<EventHistory.Record>(entityStored.eventHistory);
                                entity.ReplaceEventHistory(eventHistory);
                            }
                        }

                        // Inventory
                        if (entityStored.inventory != null)
                        {
                            DataBlockInventory inventory = entityStored.inventory;

                            // Apply resource data
                            if (inventory.resources != null && inventory.resources.Count > 0)
                            {
                                // Resources and charges are copied into new sorted dictionaries
                                // only when non-empty. Empty saved dictionaries leave the
                                // instantiated inventory untouched.
                                var inventoryResources = new SortedDictionary<string, float>(inventory.resources);
                                entityPersistent.ReplaceInventoryResources(inventoryResources);
                            }

                            if (inventory.charges != null && inventory.charges.Count > 0)
                            {
                                var inventoryCharges = new SortedDictionary<string, int>(inventory.charges);
                                entityPersistent.ReplaceInventoryWorkshopCharges(inventoryCharges);
                            }

                            // Apply leftover old format resource data
                            if (inventory.supplies > 0)
                            {
                                Debug.LogWarning(string.Format("Upgraded supplies from old format | Amount converted: {0}", inventory.supplies));
                                // The legacy supplies field is applied through
                                // ModifyResourceInInventory after the saved resource dictionary,
                                // so it acts on top of any supplies entry already present.
                                // Clamping runs once below, after resources, converted supplies,
                                // parts and subsystems are all in place.
                                EquipmentUtility.ModifyResourceInInventory(entityPersistent, "supplies", inventory.supplies, false);
                            }

                            // Load part entities

                            if (inventory.parts != null)
                            {
                                foreach (var dataSaved in inventory.parts)
                                {
                                    // Inventory parts load at full integrity and barrier (1 and
                                    // 1), unlike parts on units, which use saved values. Parts
                                    // that fail to load are dropped without a warning here.
                                    EquipmentEntity part = LoadPartEntity(dataSaved, 1f, 1f, key);
                                    if (part != null)
                                        EquipmentUtility.AttachPartToInventory(part, entityPersistent, false, false);
                                }
                            }

                            // Load subsystem entities

                            if (inventory.subsystems != null)
                            {
                                foreach (var dataSaved in inventory.subsystems)
                                {
                                    // A subsystem is created from its blueprint, livery, time
                                    // added and serial. A null result skips the entry. The livery
                                    // and favorite flags are applied only to subsystems that were
                                    // actually created.
                                    var entityNew = UnitUtilities.CreateSubsystemEntity(dataSaved.blueprint, dataSaved.livery, dataSaved.inventoryAdded, dataSaved.serial);
                                    if (entityNew != null)
                                    {
                                        if (!string.IsNullOrEmpty(dataSaved.livery))
                                            entityNew.ReplaceDataKeyEquipmentLivery(dataSaved.livery);
                                        if (dataSaved.favorite)
                                            entityNew.isFavorite = true;
                                        EquipmentUtility.AttachSubsystemToInventory(entityNew, entityPersistent, false, false);
                                    }
                                }
                            }

                            // Clamp resources

                            EquipmentUtility.ClampResourcesInInventory(entityPersistent);
                        }

                        if (entityStored.batteryLastUsed != null)
                        {
                            // The stored battery value is an offset added to the current
                            // simulation time. Example: at simulation time 500, a stored -20 gives
                            // a last-use time of 480.
                            var timeBatteryUsed = o.simulationTime.f + entityStored.batteryLastUsed.f;
                            entityPersistent.ReplaceBatteryLastUsed(timeBatteryUsed);
                        }

                        //Init pilots
                        var pilots = entityStored.virtualPilots;
                        // Virtual pilots from the file replace any group the entity got at
                        // instantiation. When the file has none, an existing group is removed so
                        // it doesn't survive the load.
                        if (pilots != null && pilots.Count > 0)
                        {
                            entityPersistent.ReplaceVirtualPilotGroup(pilots);
                        }
                        else if (entityPersistent.hasVirtualPilotGroup)
                        {
                            entityPersistent.RemoveVirtualPilotGroup();
                        }

                        if (entityPersistent.isPlayerBase)
                        {
                            // For build info of year 0, a base with no battery gets energy_limit
                            // when the month is 14 or lower. A base with no repair_juice gets
                            // unit_repair_resource_limit when the month is 17 or lower. Both
                            // limits come from base stats refreshed earlier from installed parts,
                            // so that refresh must stay before this loop.
                            if (year == 0)
                            {
                                if (month <= 14 && EquipmentUtility.GetResourceInInventory(entityPersistent, "battery") <= 0f)
                                {
                                    var batteryAmount = BasePartUtility.GetBaseStat("energy_limit");
                                    EquipmentUtility.SetResourceInInventory(entityPersistent, "battery", batteryAmount, false);
                                }

                                if (month <= 17 && EquipmentUtility.GetResourceInInventory(entityPersistent, "repair_juice") <= 0f)
                                {
                                    var repairJuiceAmount = BasePartUtility.GetBaseStat("unit_repair_resource_limit");
                                    EquipmentUtility.SetResourceInInventory(entityPersistent, "repair_juice", repairJuiceAmount, false);
                                }
                            }

                            // When regenerating, the base is taken out of combat participation and
                            // deployment and loses any recovery cooldown. It is relocated to the
                            // home province later in this method.
                            if (applyImmediateResourcesOnly)
                            {
                                entityPersistent.isCombatParticipant = false;

                                entity.isDeployed = false;
                                if (entity.hasRecoveryCooldown)
                                    entity.RemoveRecoveryCooldown();
                            }
                        }

                        // Asset override
                        if (!string.IsNullOrEmpty(entityStored.assetPathOverride))
                        {
                            // The asset path override is applied last on the entity. An empty
                            // value keeps the blueprint's asset.
                            entity.ReplaceAsset(entityStored.assetPathOverride);
                        }
                    }
                }

                // Go through entities again and fix/verify pathing and blackboards
                foreach (var kvpEntities in save.overworldEntities)
                {
                    string key = kvpEntities.Key;
                    var entityStored = kvpEntities.Value;
                    var entityDataLink = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry(entityStored.blueprint, true);
                    if (entityDataLink != null)
                    {
                        if (applyImmediateResourcesOnly && entityDataLink.coreProcessed.generated)
                        {
                            continue;
                        }

                        var entity = IDUtility.GetOverworldEntity(key);
                        var entityP = IDUtility.GetLinkedPersistentEntity(entity);
                        // Entities whose instantiation or link failed in the first pass are not
                        // found here and are reported as not fully loaded.
                        if (entity == null || entityP == null)
                        {
                            Debug.LogWarning("Failed to fully load entity " + key);
                            continue;
                        }

                        //Set valid pathing info if available
                        if (entityStored.pathUsed && entity.isMovable)
                        {
                            // A destination equal to Vector3.zero is treated as no stored
                            // destination. All path data is ignored for entities that aren't
                            // movable, even when pathUsed is set.
                            if (entityStored.pathDestinationPosition != Vector3.zero)
                                entity.AddPathfindingRequest(entityStored.transform.position, entityStored.pathDestinationPosition, -1);

                            if (!string.IsNullOrEmpty(entityStored.pathDestinationEntityName))
                            {
                                // Destination entities are resolved by name now that every entity
                                // exists. A name that no longer resolves is ignored without a
                                // warning.
                                var sceneObj = IDUtility.GetOverworldEntity(entityStored.pathDestinationEntityName);
                                if (sceneObj != null)
                                    entity.ReplaceDestinationEntity(sceneObj.id.id);
                            }
                        }

                        if (entityStored.aiData != null)
                        {
                            // Blackboard keys are kept even when their target can't be found;
                            // those map to IDUtility.invalidID, so the key set matches the save.
                            // An aiData block without names still installs an empty blackboard.
                            var blackboardIDS = new Dictionary<string, int>();

                            if (entityStored.aiData.entityBlackboardNames != null)
                            {
                                foreach (var kvp in entityStored.aiData.entityBlackboardNames)
                                {
                                    var target = IDUtility.GetOverworldEntity(kvp.Value);
                                    blackboardIDS.Add(kvp.Key, target != null ? target.id.id : IDUtility.invalidID);
                                }
                            }

                            entity.ReplaceAgentEntityBlackboard(blackboardIDS);
                        }

                        if (entityStored.detectionData != null)
                        {
                            var detectionData = entityStored.detectionData;

                            // The detection target is resolved by name. A missing target stores
                            // invalidID, while the detection amount, tick timer and state are
                            // still restored.
                            var playerEntity = IDUtility.GetOverworldEntity(detectionData.targetNameInternal);
                            var playerEntityID = playerEntity != null ? playerEntity.id.id : IDUtility.invalidID;
                            entity.ReplacePlayerDetectionMeter(playerEntityID, detectionData.detectionAmount, detectionData.tickTimer);
                            entity.ReplacePlayerDetectionStatus(detectionData.state);
                        }

                        if (entityStored.visionMultiplier != null)
                        {
                            // Both multipliers restore their current and target values exactly as
                            // saved.
                            var multiplier = entityStored.visionMultiplier;
                            entity.ReplaceObserverVisionRangeMultiplier(multiplier.current, multiplier.target);
                        }

                        if (entityStored.visibilityMultiplier != null)
                        {
                            var multiplier = entityStored.visibilityMultiplier;
                            entity.ReplaceAITargetableVisibilityMultiplier(multiplier.current, multiplier.target);
                        }
                    }
                }
            }

            if (!timeStampsDict.ContainsKey("campaign_creation"))
            {
                // Timestamp for a newly created campaign is stored only since 0.4.10
                // This is an imperfect estimation based on world.time which tended to have about half as much time than what was actually passed in ideal time progression
                var timeRealCurrent = Time.realtimeSinceStartupAsDouble;
                // Example: world.time 1004.25 with 3 auto combat encounters in the base's memory
                // gives a duration of (1004.25 - 4.25) * 2 = 2000 s and compensation of 3 * 15 *
                // 60 = 2700 s, 4700 s in total. At an uptime of 120 s, the creation time becomes
                // 120 - 4700 = -4580. A world time below 4.25 gives a duration of 0.
                var duration = Mathf.Max(0f, world.time - 4.25f) * 2f;
                OverworldUtility.TryGetMemoryRounded(entityPlayerBase, "world_auto_combat_encounters", out var autoCombatEncounters);
                var durationCompensated = (double)autoCombatEncounters * 15f * 60f;
                var durationTotal = duration + durationCompensated;
                var timeRealCreation = timeRealCurrent - durationTotal;
                timeRealCreation = Math.Floor(timeRealCreation);
                Debug.Log($"No campaign start timestamp discovered, trying to reconstruct it | Overworld time: {world.time:F0} -> ~{duration:F0}s | Combat encounters: {autoCombatEncounters} x 15m -> ~{durationCompensated:F0} | Total: {durationTotal:F0} | Time since application startup: {timeRealCurrent:F0} | Final adjusted: {timeRealCreation:F0}");
                timeStampsDict.Add("campaign_creation", new TimeStamp() { timeReal = timeRealCreation, timeSimulation = 0f });
            }

            if (save.pilots != null)
            {
                var pilotCreated = 0;
                foreach (var kvpPilots in save.pilots)
                {
                    string key = kvpPilots.Key;
                    var e = kvpPilots.Value;

                    // Null pilot records are skipped here and again in the parenting pass, so no
                    // entity is created under that key.
                    if (e == null)
                    {
                        Debug.LogWarning("Pilot data loaded from file " + key + " is null, skipping it");
                        continue;
                    }

                    // Save file data -> persistent entity
                    PersistentEntity entity = p.CreateEntity();
                    entity.AddNameInternal(key);
                    entity.isPilotTag = true;
                    entity.AddFaction(e.faction);

                    // Values for identification or their overrides can be loaded from save in three ways (in order of loading priority which is also current -> old serialization):
                    // 1. Saved index for callsigns (version ~0.5.09+), index and/or name override for names
                    // 2. Saved callsign or name override strings (0.4.09-0.5.08)
                    // 3. N/A (pre-0.4.09)

                    var callsignIndex = -1;
                    string callsignOverride = null;
                    var nameIndexPrimary = -1;
                    var nameIndexSecondary = -1;
                    string nameOverride = null;

                    // An id block in the file is used as is and skips the legacy string lookups.
                    // Without it, callsign and name strings are matched against the text
                    // collections, and the position of a match becomes the index.
                    if (e.id != null)
                    {
                        var id = e.id;
                        callsignIndex = id.callsignIndex;
                        callsignOverride = id.callsignOverride;
                        nameIndexPrimary = id.nameIndexPrimary;
                        nameIndexSecondary = id.nameIndexSecondary;
                        nameOverride = id.nameOverride;
                    }
                    else
                    {
                        // The callsign is matched case-insensitively, and the first match wins. If
                        // the collection is missing or no entry matches, the original string is
                        // kept as an override instead.
                        if (!string.IsNullOrEmpty(e.callsign))
                        {
                            var textCallsigns = DataManagerText.GetTextCollectionByTag("pilot_names_callsigns");
                            var textCallsignsCount = textCallsigns != null ? textCallsigns.Count : 0;
                            if (textCallsignsCount > 0)
                            {
                                for (int i = 0; i < textCallsignsCount; i++)
                                {
                                    var textEntry = textCallsigns[i];
                                    if (string.Equals(textEntry, e.callsign, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        callsignIndex = i;
                                        break;
                                    }
                                }
                            }

                            if (callsignIndex < 0)
                            {
                                Debug.LogWarning(string.Format("Pilot {0} will retain callsign {1} as an override, failed to find a match in a collection of {2}",
                                    key, e.callsign, textCallsignsCount));
                                callsignOverride = e.callsign;
                            }
                            else
                            {
                                Debug.LogWarning(string.Format("Pilot {0} upgraded to using index {1} for the callsign {2}",
                                    key, callsignIndex, e.callsign));
                            }
                        }

                        if (!string.IsNullOrEmpty(e.name))
                        {
                            var textNamesPrimary = DataManagerText.GetTextCollectionByTag("pilot_names_given");
                            var textNamesPrimaryCount = textNamesPrimary != null ? textNamesPrimary.Count : 0;
                            var textNamesSecondary = DataManagerText.GetTextCollectionByTag("pilot_names_family");
                            var textNamesSecondaryCount = textNamesSecondary != null ? textNamesSecondary.Count : 0;

                            Debug.LogWarning(string.Format("Encountered legacy string name in pilot {0}, attempting to upgrade to index based name: {1} | Primary/secondary names available: {2}/{3}",
                                key, e.name, textNamesPrimaryCount, textNamesSecondaryCount));

                            if (textNamesPrimaryCount > 0 && textNamesSecondaryCount > 0)
                            {
                                // The legacy name must split on spaces into exactly two parts,
                                // given name then family name. A one-word or three-word name fails
                                // the split and is kept as an override. Each part is looked up
                                // case-insensitively in its own collection.
                                var nameParts = e.name.Split(' ');
                                if (nameParts.Length == 2)
                                {
                                    var namePrimary = nameParts[0];
                                    for (int i = 0; i < textNamesPrimaryCount; i++)
                                    {
                                        var textEntry = textNamesPrimary[i];
                                        if (string.Equals(textEntry, namePrimary, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            nameIndexPrimary = i;
                                            break;
                                        }
                                    }
                                    if (nameIndexPrimary < 0)
                                    {
                                        Debug.LogWarning(string.Format("Failed to find primary name part {0} in a collection of {1}", namePrimary, textNamesPrimaryCount));
                                    }

                                    var nameSecondary = nameParts[1];
                                    for (int i = 0; i < textNamesSecondaryCount; i++)
                                    {
                                        var textEntry = textNamesSecondary[i];
                                        if (string.Equals(textEntry, nameSecondary, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            nameIndexSecondary = i;
                                            break;
                                        }
                                    }
                                    if (nameIndexSecondary < 0)
                                    {
                                        Debug.LogWarning(string.Format("Failed to find secondary name part {0} in a collection of {1}", nameSecondary, textNamesSecondaryCount));
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning($"Failed to split name {e.name} into two pieces to upgrade it to indexes");
                                }
                            }

                            // If either part failed to match, the whole string becomes the
                            // override, while a part that did match keeps its index. After this,
                            // names without an override that miss either index get both indexes
                            // regenerated together. Example: primary 5 and secondary -1 with no
                            // override yields two new random indexes, losing the 5. The callsign
                            // takes only the third random output, so it is filled independently of
                            // the name.
                            if (nameIndexPrimary < 0 || nameIndexSecondary < 0)
                            {
                                Debug.LogWarning($"Pilot {key} will retain name {e.name} as an override");
                                nameOverride = e.name;
                            }
                            else
                            {
                                Debug.LogWarning(string.Format("Pilot {0} upgraded to using indexes {1}/{2} for the name {3}",
                                    key, nameIndexPrimary, nameIndexSecondary, e.name));
                            }
                        }
                    }

                    // Fill out identification fully if no override is present for names
                    if (string.IsNullOrEmpty(nameOverride) && (nameIndexPrimary < 0 || nameIndexSecondary < 0))
                        TextUtility.GetRandomPilotIdentificationIndexes(out nameIndexPrimary, out nameIndexSecondary, out var _);

                    // Fill out identification fully if neither index nor override is present for callsigns
                    if (string.IsNullOrEmpty(callsignOverride) && callsignIndex < 0)
                        TextUtility.GetRandomPilotIdentificationIndexes(out var _, out var _, out callsignIndex);

                    // Apply the identification
                    entity.ReplacePilotIdentification(callsignIndex, callsignOverride, nameIndexPrimary, nameIndexSecondary, nameOverride);
                    
                    if (!string.IsNullOrEmpty(e.bio))
                        entity.AddPilotBio(e.bio);

                    // Load the appearance

                    if (e.appearance == null || string.IsNullOrEmpty(e.appearance.model) || e.appearance.version < 1)
                    {
                        // Appearance is rebuilt when it is missing, has no model or has a version
                        // below 1. The portraitOverride key then picks a preset from pilot
                        // settings. Only when no preset with appearance data is found is the
                        // appearance randomized. A valid saved appearance is wrapped in a new
                        // block before being attached.
                        DataContainerPilotAppearancePreset appearancePreset = null;
                        if (!string.IsNullOrEmpty(e.portraitOverride))
                            DataLinker<DataContainerSettingsPilot>.data.appearancePresets.TryGetValue(e.portraitOverride, out appearancePreset);

                        if (appearancePreset != null && appearancePreset.appearance != null)
                        {
                            Debug.LogWarning(string.Format("Pilot {0} has no appearance or old appearance version {1}, will get appearance based on portrait {2}",
                                IDUtility.ToLog(entity), e.appearance?.version, e.portraitOverride));
                            var appearance = new DataBlockPilotAppearance(appearancePreset.appearance);
                            entity.AddPilotAppearance(appearance);
                        }
                        else
                        {
                            UnitUtilities.RandomizePilotAppearance(entity);
                            Debug.LogWarning(string.Format("Pilot {0} has no appearance or old appearance version {1} that is outdated and can't be loaded, randomizing... | No portrait based appearance preset found ({2})",
                                IDUtility.ToLog(entity), e.appearance?.version, e.portraitOverride));
                        }
                    }
                    else
                    {
                        DataBlockPilotAppearance appearance = new DataBlockPilotAppearance(e.appearance);
                        entity.AddPilotAppearance(appearance);
                    }

                    if (string.IsNullOrEmpty(e.personality))
                    {
                        // A pilot without a saved personality gets a random one, chosen according
                        // to whether its faction counts as friendly.
                        string personality = UnitUtilities.GetPilotPersonalityRandom(CombatUIUtility.IsFactionFriendly(e.faction));
                        entity.AddPilotPersonality(personality);
                    }
                    else
                    {
                        entity.AddPilotPersonality(e.personality);
                    }

                    // Fix health limit and concussion offset if they aren't valid (could be invalid in older saves)
                    var healthLimit = e.healthLimit;
                    var concussionOffset = e.concussionOffset;
                    // A non-positive health limit or concussion offset marks the stats as
                    // unusable, and both are reset to defaults. Otherwise current health is
                    // clamped into 0..limit: with a limit of 100, a health of 130 loads as 100 and
                    // -5 loads as 0. Concussion inputs are then refreshed from the restored
                    // values.
                    if (healthLimit <= 0f || concussionOffset <= 0f)
                    {
                        UnitUtilities.ResetPilotStats(entity);
                    }
                    else
                    {
                        var healthCurrent = Mathf.Clamp(e.health, 0f, healthLimit);
                        entity.ReplacePilotHealth(healthCurrent);
                        entity.ReplacePilotStats(healthLimit, concussionOffset);
                        UnitUtilities.UpdatePilotConcussionInputs(entity);
                    }
                    // Death is derived from the health just set rather than read from the file, so
                    // it covers both the reset branch and the clamped branch. A pilot at exactly 0
                    // health is marked deceased.
                    if (entity.pilotHealth.f <= 0f)
                    {
                        entity.isDeceased = true;
                    }

                    entity.isKnockedOut = e.knockedOut;
                    entity.isEjected = e.ejected;

                    LoadMemoryToPersistentEntity(entity, e.eventMemory, applyImmediateResourcesOnly);
                    LoadCustomMemoryToPersistentEntity(entity, e.customMemory);

                    // The pronoun default is applied only after both memory loaders have run, so a
                    // pronoun stored in memory is never overwritten.
                    if (!OverworldUtility.IsMemoryPresent(entity, "pronoun"))
                    {
                        UnitUtilities.SetPilotPronounsDefault(entity);
                    }

                    // Origin needs both settlement and province. If either is missing, the origin
                    // is reset instead of being partially restored.
                    if (string.IsNullOrEmpty(e.homeProvince) || string.IsNullOrEmpty(e.homeSettlement))
                        UnitUtilities.ResetPilotOrigin(entity);
                    else
                        entity.AddPilotOrigin(e.homeSettlement, e.homeProvince);


                    // Each loaded pilot is queued for rendering in the combatSelection pilot view.
                    PilotView.Get("combatSelection").AddPilotToRenderQueue(entity);

                    pilotCreated += 1;
                }
            }

            if (save.units != null)
            {
                foreach (var kvpUnits in save.units)
                {
                    string key = kvpUnits.Key;
                    var e = kvpUnits.Value;

                    if (e == null)
                    {
                        Debug.LogWarning("Unit data loaded from file " + key + " is null, skipping it");
                        continue;
                    }

                    // A unit whose blueprint can't be found is skipped entirely, including its
                    // parts and pilot link.
                    var entryUnit = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry(e.blueprint, false);
                    if (entryUnit == null)
                    {
                        Debug.LogWarning("Couldn't retrieve blueprint " + e.blueprint + " for unit " + key);
                        continue;
                    }

                    // Generate/load identification data

                    var id = e.id;
                    var nameSerial = -1;
                    var nameIndex = -1;
                    string nameOverride = null;
                    string role = null;

                    // An id block takes precedence; otherwise the older identifiable block
                    // supplies only an override name and a role. When neither yields a name index
                    // or an override, a random serial and index are generated. An id block with
                    // index -1 and no override is also randomized, but keeps its saved role.
                    if (id != null)
                    {
                        nameSerial = id.nameSerial;
                        nameIndex = id.nameIndex;
                        nameOverride = id.nameOverride;
                        role = id.role;
                    }
                    else if (e.identifiable != null)
                    {
                        if (!string.IsNullOrEmpty(e.identifiable.name))
                        {
                            nameOverride = e.identifiable.name;
                        }
                        if (!string.IsNullOrEmpty(e.identifiable.role))
                        {
                            role = e.identifiable.role;
                        }
                    }

                    if (nameIndex < 0 && string.IsNullOrEmpty(nameOverride))
                    {
                        Debug.LogWarning("Unit " + key + " has no saved identification, generating one randomly...");
                        TextUtility.GetRandomUnitIdentification(out nameSerial, out nameIndex);
                    }

                    // Create basic properties and identification

                    PersistentEntity entityUnit = UnitUtilities.CreatePersistentUnit(key, e.blueprint, e.parentEntityName, e.faction);
                    entityUnit.ReplaceUnitIdentification(nameSerial, nameIndex, nameOverride, role);

                    // Add preset to be able to kill it
                    if (!string.IsNullOrEmpty(e.preset))
                        entityUnit.ReplaceDataKeyUnitPreset(e.preset);

                    // Salvageable component
                    if (e.salvageable)
                        entityUnit.isUnitSalvageable = true;

                    // Wrecked component
                    if (e.wrecked)
                        entityUnit.isWrecked = true;

                    // Set unique unit livery if it was saved (otherwise default blueprint based one is kept)
                    if (!string.IsNullOrEmpty(e.livery) && DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(e.livery, true) != null)
                    {
                        // A saved livery is applied only if it still exists in the livery data. An
                        // unknown key leaves the blueprint default in place.
                        entityUnit.ReplaceDataKeyEquipmentLivery(e.livery);
                    }

                    // Create + attach parts
                    foreach (var kvpPart in e.parts)
                    {
                        var socketName = kvpPart.Key;
                        // Parts in sockets the current blueprint doesn't define are skipped with a
                        // warning instead of being attached.
                        if (!entryUnit.sockets.ContainsKey(socketName))
                        {
                            Debug.LogWarning($"Encountered invalid socket name {socketName} in saved unit {key}, verify save data or blueprint");
                            continue;
                        }

                        var dataSaved = kvpPart.Value;

                        // During regeneration, integrity and barrier are restored to 1. Otherwise
                        // saved values are used, and a NaN in either is replaced by 1 with an
                        // error logged. Example: outside regeneration, a saved integrity of NaN
                        // and barrier of 0.4 load as 1 and 0.4.
                        var restoreIntegrity = applyImmediateResourcesOnly ? 1f : dataSaved.integrity;
                        var restoreBarrier = applyImmediateResourcesOnly ? 1f : dataSaved.barrier;

                        if (float.IsNaN(restoreIntegrity))
                        {
                            Debug.LogError($"Loaded part on unit {IDUtility.ToLog(entityUnit)} has NaN integrity, ignoring that value in save");
                            restoreIntegrity = 1f;
                        }

                        if (float.IsNaN(restoreBarrier))
                        {
                            Debug.LogError($"Loaded part on unit {IDUtility.ToLog(entityUnit)} has NaN barrier, ignoring that value in save");
                            restoreBarrier = 1f;
                        }

                        EquipmentEntity part = LoadPartEntity(dataSaved, restoreIntegrity, restoreBarrier, key);
                        if (part != null)
                            EquipmentUtility.AttachPartToUnit(part, entityUnit, socketName, false);
                    }

                    // The stat cache is refreshed once, after every part is attached and before
                    // the repair status is restored.
                    DataHelperStats.RefreshStatCacheForUnit(entityUnit, false);

                    if (e.repairStatus != null)
                    {
                        entityUnit.ReplaceRepairStatus(e.repairStatus.paused, e.repairStatus.ehpNormalized);
                    }

                    // Link to the pilot
                    if (!string.IsNullOrEmpty(e.pilotName))
                    {
                        // All pilots were created before units, so this name lookup can succeed. A
                        // linked unit takes its faction from the pilot, and the pilot is parented
                        // to the unit regardless of game state. The parenting pass below may
                        // change that parent again.
                        var entity = Contexts.sharedInstance.persistent.GetEntityWithNameInternal(e.pilotName);
                        if (entity != null && entity.isPilotTag)
                        {
                            entityUnit.ReplaceEntityLinkPilot(entity.id.id);
                            entityUnit.ReplaceFaction(entity.faction.s);
                            entity.ReplaceEntityLinkPersistentParent(entityUnit.id.id);
                        }
                        else
                        {
                            Debug.LogWarning("Failed to find pilot for unit " + entityUnit.nameInternal.s + " named " + e.pilotName);
                        }
                    }

                    LoadMemoryToPersistentEntity(entityUnit, e.eventMemory, applyImmediateResourcesOnly);
                    LoadCustomMemoryToPersistentEntity(entityUnit, e.customMemory);

                    if (!entityUnit.hasEntityLinkPersistentParent)
                    {
                        Debug.LogWarning("Found an unparented unit " + IDUtility.ToLog(entityUnit));
                    }
                }
            }

            if (stateOverworld || stateBasecrawler)
            {
                // Repair values are refreshed from parts only when loading into the overworld or
                // the base. Combat loads skip this step.
                EquipmentUtility.RefreshUnitRepairFromParts();
            }

            if (save.pilots != null)
            {
                // This pass runs after units exist, so a pilot's saved parent can be resolved. A
                // unit parent is honored only in combat, where pilot and unit are linked both
                // ways. In any other state the pilot is parented to the player base captured
                // earlier. Parents that aren't units are applied directly.
                var isCombat = core.state == "combat";
                foreach (var kvpPilots in save.pilots)
                {
                    // Verify pilot, verify unit then pair them up
                    string key = kvpPilots.Key;
                    var e = kvpPilots.Value;

                    if (e == null)
                        continue;

                    var entityPilot = IDUtility.GetPersistentEntity(key);

                    if (entityPilot != null)
                    {
                        if (!string.IsNullOrEmpty(e.parentEntityName))
                        {
                            var entityParent = IDUtility.GetPersistentEntity(e.parentEntityName);
                            if (entityParent != null)
                            {
                                if (entityParent.isUnitTag)
                                {
                                    if (isCombat)
                                    {
                                        entityPilot.ReplaceEntityLinkPersistentParent(entityParent.id.id);
                                        entityParent.ReplaceFaction(entityPilot.faction.s);
                                        entityParent.ReplaceEntityLinkPilot(entityPilot.id.id);
                                        Debug.LogWarning($"Assigned pilot {IDUtility.ToLog(entityPilot)} to parent {e.parentEntityName}");
                                    }
                                    else
                                    {
                                        Debug.LogWarning($"Pilot {IDUtility.ToLog(entityPilot)} saves unit parent {e.parentEntityName} but parenting to units is not allowed in state {core.state}, parenting to base instead");
                                        entityPilot.ReplaceEntityLinkPersistentParent(entityPlayerBase.id.id);
                                    }
                                }
                                else
                                {
                                    entityPilot.ReplaceEntityLinkPersistentParent(entityParent.id.id);
                                }
                            }
                            else
                            {
                                Debug.LogWarning($"Failed to load parent of pilot {IDUtility.ToLog(entityPilot)} named {e.parentEntityName}");
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Found an unparented pilot " + IDUtility.ToLog(entityPilot));
                        }
                    }
                }
            }

            if (core.squadSlots != null)
            {
                // Squad slots keep their saved order and count, including empty slots. A null slot
                // or blank names produce a slot with null names, and a name that no longer
                // resolves is logged and also stored as null. Without saved slots, an empty list
                // with capacity 4 is installed.
                var squadCompositionEntities = new List<SquadSlot>(core.squadSlots.Count);
                p.ReplaceSquadComposition(squadCompositionEntities);

                for (int i = 0; i < core.squadSlots.Count; i++)
                {
                    var storedSquadSlot = core.squadSlots[i];

                    var isRestoringUnit = !string.IsNullOrEmpty(storedSquadSlot?.unitNameInternal);
                    var entityUnit = isRestoringUnit ? p.GetEntityWithNameInternal(storedSquadSlot.unitNameInternal) : null;
                    if (isRestoringUnit && entityUnit == null)
                    {
                        Debug.LogWarning(string.Format("Failed to find unit {0} used in saved squad slot {1}", storedSquadSlot.unitNameInternal, i));
                    }

                    var isRestoringPilot = !string.IsNullOrEmpty(storedSquadSlot?.pilotNameInternal);
                    var entityPilot = isRestoringPilot ? p.GetEntityWithNameInternal(storedSquadSlot.pilotNameInternal) : null;
                    if (isRestoringPilot && entityPilot == null)
                    {
                        Debug.LogWarning(string.Format("Failed to find pilot {0} used in saved squad slot {1}", storedSquadSlot.pilotNameInternal, i));
                    }

                    squadCompositionEntities.Add(new SquadSlot()
                    {
                        unitNameInternal = entityUnit?.nameInternal.s,
                        pilotNameInternal = entityPilot?.nameInternal.s
                    });
                }
            }
            else
            {
                p.ReplaceSquadComposition(new List<SquadSlot>(4));
            }

            // Weather state is not restored while regenerating, even when the file has it.
            if (!applyImmediateResourcesOnly && world.weather != null)
            {
                WeatherManager.ApplySavedState(world.weather);
            }

            // Camera position/rotation/zoom
            if (!applyImmediateResourcesOnly && world.cameraState != null)
            {
                var cameraState = world.cameraState;
                GameCameraSystem.EnableOverworldCameraMode();
                GameCameraSystem.OverrideInputs(cameraState.position, cameraState.rotationY, cameraState.rotationX, cameraState.zoom);
                Debug.Log($"Loading world camera at position {cameraState.position:F2}, rotation {cameraState.rotationX:F2}/{cameraState.rotationY:F2}, zoom {cameraState.zoom:F2}");
            }

            // Loading an event in progress
            if (!applyImmediateResourcesOnly && world.eventInProgress != null)
            {
                // The event target is resolved by name, with invalidID as the fallback. The three
                // static actor maps are cleared unconditionally, so actors from an earlier event
                // never persist. The context components are replaced only when at least one actor
                // resolved.
                OverworldEntity entityTarget = IDUtility.GetOverworldEntity(world.eventInProgress.targetNameInternal);
                var targetEntityID = entityTarget != null ? entityTarget.id.id : IDUtility.invalidID;
                o.ReplaceEventInProgress(world.eventInProgress.key, world.eventInProgress.step, targetEntityID);
                OverworldEventUtility.actorIDsWorld.Clear();
                if (world.eventInProgress.actorsWorld != null)
                {
                    var actorsWorldResolved = ResolveEntityLinkBackDictionary(world.eventInProgress.actorsWorld);
                    if (actorsWorldResolved.Count > 0)
                        o.ReplaceEventInProgressActorWorld(actorsWorldResolved);
                    foreach (var kvp in actorsWorldResolved)
                        OverworldEventUtility.actorIDsWorld.Add(kvp.Key, kvp.Value);
                }
                OverworldEventUtility.actorIDsUnits.Clear();
                if (world.eventInProgress.actorsUnits != null)
                {
                    var actorsUnitsResolved = ResolveEntityLinkBackDictionary(world.eventInProgress.actorsUnits);
                    if (actorsUnitsResolved.Count > 0)
                        o.ReplaceEventInProgressActorUnits(actorsUnitsResolved);
                    foreach (var kvp in actorsUnitsResolved)
                        OverworldEventUtility.actorIDsUnits.Add(kvp.Key, kvp.Value);
                }
                OverworldEventUtility.actorIDsPilots.Clear();
                if (world.eventInProgress.actorsPilots != null)
                {
                    var actorsPilotsResolved = ResolveEntityLinkBackDictionary(world.eventInProgress.actorsPilots);
                    if (actorsPilotsResolved.Count > 0)
                        o.ReplaceEventInProgressActorPilots(actorsPilotsResolved);
                    foreach (var kvp in actorsPilotsResolved)
                        OverworldEventUtility.actorIDsPilots.Add(kvp.Key, kvp.Value);
                }
            }

            // Load overworld actions serialized in persistent flow states, e.g. tactical deployment
            if (save.overworldActions != null)
            {
                foreach (var kvp in save.overworldActions)
                {
                    var entryAction = kvp.Value;
                    // A saved action is rebuilt only if all of these hold: its blueprint exists,
                    // it isn't discarded on world change during regeneration, its owner exists,
                    // and any named overworld or persistent target resolves. The first failing
                    // check skips the action with a warning.
                    var entryActionBlueprint = DataMultiLinker<DataContainerOverworldAction>.GetEntry(entryAction.blueprint, false);
                    if (entryActionBlueprint == null)
                    {
                        Debug.LogWarning($"Discarding overworld action {entryAction.key} due to failure to find blueprint");
                        continue;
                    }

                    if (applyImmediateResourcesOnly && entryActionBlueprint.discardOnWorldChange)
                    {
                        Debug.LogWarning($"Discarding overworld action {entryAction.key} due to world regeneration");
                        continue;
                    }

                    var owner = IDUtility.GetOverworldEntity(entryAction.ownerOverworld);
                    if (owner == null)
                    {
                        Debug.LogWarning($"Failed to load overworld action {entryAction.key} due to overworld owner entity {entryAction.ownerOverworld} not being found");
                        continue;
                    }

                    OverworldEntity targetOverworld = null;
                    if (!string.IsNullOrEmpty(entryAction.targetOverworld))
                    {
                        targetOverworld = IDUtility.GetOverworldEntity(entryAction.targetOverworld);
                        if (targetOverworld == null)
                        {
                            Debug.LogWarning($"Failed to load overworld action {entryAction.key} due to overworld target entity {entryAction.targetOverworld} not being found");
                            continue;
                        }
                    }

                    PersistentEntity targetPersistent = null;
                    if (!string.IsNullOrEmpty(entryAction.targetPersistent))
                    {
                        targetPersistent = IDUtility.GetPersistentEntity(entryAction.targetPersistent);
                        if (targetPersistent == null)
                        {
                            Debug.LogWarning($"Failed to load overworld action {entryAction.key} due to persistent target entity {entryAction.targetPersistent} not being found");
                            continue;
                        }
                    }

                    // The saved duration is passed at instantiation, and then active state and
                    // start time are set. Progress is restored only for blueprints with time data.
                    // Invested charges and resources are restored only when non-empty, each copied
                    // into a new dictionary.
                    var actionEntity = OverworldActionUtility.InstantiateOverworldAction(owner, entryAction.blueprint, targetOverworld, targetPersistent, null, true, entryAction.duration);
                    if (actionEntity != null)
                    {
                        actionEntity.isActive = entryAction.active;
                        actionEntity.ReplaceStartTime(entryAction.startTime);
                        if (actionEntity.dataLinkOverworldAction.data.time != null)
                            actionEntity.ReplaceProgress(entryAction.progress);

                        if (entryAction.investedCharges != null && entryAction.investedCharges.Count > 0)
                        {
                            actionEntity.ReplaceInvestedCharges(new Dictionary<string, int>(entryAction.investedCharges));
                        }

                        if (entryAction.investedResources != null && entryAction.investedResources.Count > 0)
                        {
                            actionEntity.ReplaceInvestedResources(new Dictionary<string, int>(entryAction.investedResources));
                        }

                        if (entryAction.payloadWorkshop != null)
                        {
                            var payload = entryAction.payloadWorkshop;
                            actionEntity.ReplacePayloadWorkshopProject(payload.projectKey, payload.variantPrimaryKey, payload.variantSecondaryKey);
                        }
                    }
                    else
                    {
                        var ownerName = owner.hasNameInternal ? owner.nameInternal.s : owner.id.id.ToString();
                        Debug.LogError($"Failed to instantiate serialized action {entryAction.blueprint} on entity {ownerName}");
                        continue;
                    }
                }
            }

            if (!applyImmediateResourcesOnly && !p.isCombatIncoming && world.cameraState != null)
            {
                // Camera rotation/position, set again because transition into combat resets it and combat incoming is skipped here
                var cameraState = world.cameraState;
                GameCameraSystem.EnableOverworldCameraMode();
                GameCameraSystem.OverrideInputs(cameraState.position, cameraState.rotationY, cameraState.rotationX, cameraState.zoom);
            }

            if (applyImmediateResourcesOnly)
            {
                // Regeneration cleanup starts here. If a player base exists, the camera focuses on
                // it and selects it. It is then moved to the blueprint position of province_00,
                // and the generation_notification_reset event is started. Every saved province
                // then requests its faction to be applied again.
                var baseOverworld = IDUtility.playerBaseOverworld;
                var baseProvinceOverworld = IDUtility.GetOverworldEntity("province_00");
                var baseProvinceDataLink = baseProvinceOverworld != null ? baseProvinceOverworld.dataLinkOverworldProvince.data : null;
                var eventDataLink = DataMultiLinker<DataContainerOverworldEvent>.GetEntry("generation_notification_reset", true);
                if (eventDataLink == null)
                {
                    Debug.LogError("Unable to locate critical event : generation_notification_reset Check for renaming");
                }

                // Focus and selection are applied only when a player base exists.
                if (baseOverworld != null)
                {
                    o.ReplaceCameraFocusRequest(baseOverworld.position.v);
                    o.ReplaceSelectedEntity(baseOverworld.id.id);
                }

                if (baseOverworld != null && baseProvinceDataLink != null)
                {
                    Debug.LogWarning("Relocating player base due to world generation changes and sending a noticiation event");
                    baseOverworld.isPositionUnchecked = true;
                    baseOverworld.ReplacePosition(baseProvinceDataLink.position);
                    o.ReplaceEventInProgress(eventDataLink.key, eventDataLink.stepOnStart, IDUtility.invalidID);
                }
                else
                {
                    Debug.LogWarning("Failed to relocate player base due to world generation changes: " +
                        "province " + baseProvinceOverworld.ToStringNullCheck() +
                        ", blueprint " + eventDataLink.ToStringNullCheck() +
                        ", base " + baseOverworld.ToStringNullCheck());
                }

                // Each request passes the faction already on the persistent entity, except
                // province_00, which is requested as Phantoms.
                foreach (var kvpProvinces in save.provinces)
                {
                    var provinceNameInternal = kvpProvinces.Key;
                    var entityOW = IDUtility.GetOverworldEntity(provinceNameInternal);
                    var entityPE = IDUtility.GetPersistentEntity(provinceNameInternal);
                    if (entityOW != null && entityPE != null)
                    {
                        var faction = entityPE.faction.s;
                        if (entityOW == baseProvinceOverworld)
                            faction = "Phantoms";
                        entityOW.ReplaceProvinceFactionApplicationRequest(faction, true, false);
                    }
                }
            }

            // Activate ownership refresh
            o.isProvinceOwnershipRefresh = true;

            // Combat readiness runs here, once all units, pilots and squad slots exist.
            PersistentCombatReadinessSystem.ForceExecute();
            CIViewOverworldNav.ins.SetCombatMode(false);

            // Abilities:

            // Rain sensor ability
            if (world.timerRainSensorAbility != null)
            {
                // Remaining rain sensor time is the configured duration minus the saved timer
                // value. Example: a duration of 60 with a saved 25 leaves 35, starting from the
                // current simulation time.
                var durationRemaining = DataShortcuts.overworld.abilityRainSensorDuration - world.timerRainSensorAbility.f;
                IDUtility.playerBaseOverworld.ReplaceAbilityRainSensorTime(o.simulationTime.f, durationRemaining);
            }

            if (!applyImmediateResourcesOnly)
            {
                // Combat setup (may need to load more than the briefing itself)
                if (combatSetup != null)
                {
                    Debug.LogWarning("Combat setup data present in loaded save, which indicates we're loading into briefing or combat. Attempting to load all dependencies...");

                    // The combat site is found by persistent name, then its overworld entity, then
                    // the province that owns its spawn. Scenario and area entries are looked up
                    // only when that owner exists. A broken link leaves them null, which makes the
                    // setup fail the check below.
                    var sitePersistent = IDUtility.GetPersistentEntity(combatSetup.sitePersistentNameInternal);
                    var siteOverworld = IDUtility.GetLinkedOverworldEntity(sitePersistent);

                    OverworldEntity ownerOverworld = null;
                    DataContainerScenario entryScenario = null;
                    DataContainerCombatArea entryCombatArea = null;

                    if (siteOverworld != null)
                    {
                        ownerOverworld = siteOverworld.hasProvinceSpawnOwner ? IDUtility.GetOverworldEntity(siteOverworld.provinceSpawnOwner.provinceNameInternal) : null;
                        if (ownerOverworld != null)
                        {
                            OverworldUtility.UpdateThreatRatingEscalated(siteOverworld, sitePersistent, ownerOverworld);
                            p.ReplaceCombatSiteLink(sitePersistent.id.id);
                            entryScenario = DataMultiLinker<DataContainerScenario>.GetEntry(combatSetup.scenarioKey, true);
                            entryCombatArea = DataMultiLinker<DataContainerCombatArea>.GetEntry(combatSetup.areaKey, true);
                        }
                        else
                        {
                            Debug.LogWarning($"Bailing out of step depending on overworld province hosting combat site - it doesn't exist | Overworld site: {IDUtility.ToLog(siteOverworld)}");
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"Bailing out of step depending on overworld combat site - it doesn't exist | Persistent counterpart: {IDUtility.ToLog(sitePersistent)}");
                    }

                    // This call to TrySelection is ONLY meant to make the combat area proc load all the necessary data and assets for briefing,
                    // that also modifies the proc loading state so that it won't re-run mid-combat and mess up references to field objects etc.
                    var combatAreaLoadSuccess = false;
                    if (entryCombatArea != null)
                    {
                        combatAreaLoadSuccess = entryCombatArea.TrySelection(false);
                    }

                    DataContainerCombatBiome entryCombatBiome = null;
                    if (!string.IsNullOrEmpty(combatSetup.biomeKey))
                    {
                        entryCombatBiome = DataMultiLinker<DataContainerCombatBiome>.GetEntry(combatSetup.biomeKey, true);
                    }
                    // A missing or unknown biome key falls back to mossy_neutral. The biome is
                    // applied only when a combat scene helper exists.
                    if (entryCombatBiome == null)
                    {
                        entryCombatBiome = DataMultiLinker<DataContainerCombatBiome>.GetEntry("mossy_neutral", true);
                    }
                    if (entryCombatBiome != null && CombatSceneHelper.ins != null)
                    {
                        CombatSceneHelper.ins.materialHelper.ApplyBiome(entryCombatBiome, stateBasecrawler);
                    }
                    else
                    {
                        Debug.LogWarning("Failed to find biome, all material helper properties are at default values");
                    }

                    var hasSiteOW = siteOverworld != null;
                    var hasCoreP = sitePersistent != null;
                    var hasOwnerOW = ownerOverworld != null;
                    var hasScenario = entryScenario != null;
                    var hasAreaProc = entryCombatArea != null;
                    // The spawn check passes when the scenario doesn't use the squad or when a
                    // player spawn key is saved. Holding Left Shift during the load bypasses it.
                    var spawnCheck = !(hasScenario && entryScenario.entryProc.squadUsed) || !string.IsNullOrEmpty(combatSetup.spawnKeyPlayer);
                    var playerSpawnableOk = spawnCheck;
                    if (UnityEngine.Input.GetKey(KeyCode.LeftShift))
                        playerSpawnableOk = true;
                    // Restoration needs every part: site, persistent host, owner province,
                    // scenario, area, a successful area load and the spawn check. On success the
                    // nested per-step and per-state slot maps are copied field by field into new
                    // sorted dictionaries before being attached.
                    if (hasSiteOW && hasCoreP && hasOwnerOW && hasScenario && hasAreaProc && combatAreaLoadSuccess && playerSpawnableOk)
                    {
                        p.ReplaceCombatScenarioKey(combatSetup.scenarioKey, combatSetup.scenarioSeed);
                        p.ReplaceCombatAreaKey(entryCombatArea.key);

                        var storedSlots1 = new SortedDictionary<string, SortedDictionary<int, CombatSetupStepSlot>>();
                        if (combatSetup.spawnsAndGroupsPerStep != null)
                        {
                            foreach (var kvpStep in combatSetup.spawnsAndGroupsPerStep)
                            {
                                var phaseSlot = new SortedDictionary<int, CombatSetupStepSlot>();
                                storedSlots1.Add(kvpStep.Key, phaseSlot);
                                foreach (var kvpGroup in kvpStep.Value)
                                {
                                    var valueSaved = kvpGroup.Value;
                                    phaseSlot.Add(kvpGroup.Key, new CombatSetupStepSlot()
                                    {
                                        spawnGroupKey = valueSaved.spawnGroupKey,
                                        unitGroupSaved = valueSaved.unitGroupSaved,
                                        unitGroupKey = valueSaved.unitGroupKey,
                                        unitGroupGrade = valueSaved.unitGroupGrade
                                    });
                                }
                            }
                        }

                        var storedSlots2 = new SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>>();
                        if (combatSetup.spawnsAndGroupsPerState != null)
                        {
                            foreach (var kvpStep in combatSetup.spawnsAndGroupsPerState)
                            {
                                var phaseSlot = new SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>();
                                storedSlots2.Add(kvpStep.Key, phaseSlot);
                                foreach (var kvpGroup in kvpStep.Value)
                                {
                                    var phaseSlot2 = new SortedDictionary<int, CombatSetupStepSlot>();
                                    phaseSlot.Add(kvpGroup.Key, phaseSlot2);
                                    foreach (var kvpSlot in kvpGroup.Value)
                                    {
                                        var valueSaved = kvpSlot.Value;
                                        phaseSlot2.Add(kvpSlot.Key, new CombatSetupStepSlot()
                                        {
                                            spawnGroupKey = valueSaved.spawnGroupKey,
                                            unitGroupSaved = valueSaved.unitGroupSaved,
                                            unitGroupKey = valueSaved.unitGroupKey,
                                            unitGroupGrade = valueSaved.unitGroupGrade
                                        });
                                    }
                                }
                            }
                        }

                        var spawnPointsUsed = new SortedDictionary<string, int>(combatSetup.spawnPointsUsed);
                        var stateLocations = new SortedDictionary<string, string>(combatSetup.stateLocations);
                        var stateVolumes = new SortedDictionary<string, string>(combatSetup.stateVolumes);
                        var compositionOptional = combatSetup.optional;

                        p.ReplaceCombatSetupData(combatSetup.spawnKeyPlayer, storedSlots1, storedSlots2, spawnPointsUsed, compositionOptional);
                        c.ReplaceScenarioStateLocations(stateLocations);
                        c.ReplaceScenarioStateVolume(stateVolumes);

                        ScenarioUtility.spawnGroupPlayerLast = null;
                        if (!string.IsNullOrEmpty(combatSetup.spawnKeyPlayer))
                        {
                            // The last player spawn group is resolved from the area's processed
                            // spawn groups. The enemy spawn group comes from the first entry of
                            // the first saved step, in that collection's enumeration order. Both
                            // are reset to null first, so values from an earlier combat don't
                            // linger.
                            entryCombatArea.spawnGroupsProc.TryGetValue(combatSetup.spawnKeyPlayer, out ScenarioUtility.spawnGroupPlayerLast);
                        }

                        ScenarioUtility.spawnGroupEnemyLast = null;
                        if (combatSetup.spawnsAndGroupsPerStep != null && combatSetup.spawnsAndGroupsPerStep.Count > 0)
                        {
                            var firstState = combatSetup.spawnsAndGroupsPerStep.First();
                            if (firstState.Value != null)
                            {
                                var firstStep = firstState.Value.First();
                                if (firstStep.Value != null && !string.IsNullOrEmpty(firstStep.Value.spawnGroupKey))
                                {
                                    entryCombatArea.spawnGroupsProc.TryGetValue(firstStep.Value.spawnGroupKey, out ScenarioUtility.spawnGroupEnemyLast);
                                }
                            }
                        }

                        ScenarioUtility.UpdateCombatModifiers(combatSetup.modifiers);
                        ScenarioUtility.RegenerateCurrentScenario(combatSetup.scenarioKey, combatSetup.scenarioSeed);

                        // Only base crawler loads enter the briefing here; other states continue
                        // through ContinueLoadingWorld.
                        if (stateBasecrawler)
                        {
                            ScenarioUtility.EnterCombatBriefing();
                        }
                    }
                    else
                    {
                        // On failure, the site link set earlier is removed. Combat setup data is
                        // never attached on this path, so the redirection below applies.
                        if (p.hasCombatSiteLink)
                            p.RemoveCombatSiteLink();
                        Debug.LogWarning($"Save contains combat setup data but it is incomplete and can not be used | Host: {hasCoreP} | Scenario: {hasScenario} | Area: {hasAreaProc} | Area load success: {combatAreaLoadSuccess} | Squad spawnable: {spawnCheck} | Other: {playerSpawnableOk}");
                    }
                }

                // If combat data wasn't restored, send player back to overworld/reset camera
                if (!p.hasCombatSetupData)
                {
                    // A combat state, or a briefing location without combat setup, falls back to
                    // the overworld and centers the camera on the player base. The local state
                    // flags change here so the final ContinueLoadingWorld call receives the
                    // redirected target.
                    if (stateCombat)
                    {
                        Debug.LogWarning("Save indicates it needs to load to combat, but combat setup data was not loaded by this point | Redirecting to overworld...");
                        stateOverworld = true;
                        stateBasecrawler = false;
                        stateCombat = false;

                        var entityX = IDUtility.playerBaseOverworld;
                        if (entityX != null)
                        {
                            GameCameraSystem.MoveToLocation(entityX.position.v, true);
                            GameCameraSystem.SetTargetOverworldEntity(entityX.id.id);
                        }
                    }
                    else if (stateBasecrawler && crawler != null && crawler.location == PhantomLocation.Briefing)
                    {
                        Debug.LogWarning("Save indicates it needs to load to briefing, but combat setup data was not loaded by this point | Redirecting to overworld...");
                        stateOverworld = true;
                        stateBasecrawler = false;

                        var entityX = IDUtility.playerBaseOverworld;
                        if (entityX != null)
                        {
                            GameCameraSystem.MoveToLocation(entityX.position.v, true);
                            GameCameraSystem.SetTargetOverworldEntity(entityX.id.id);
                        }
                    }

                    // For base crawler loads away from the briefing, the callback pans the camera
                    // to the mesh position of the province linked to the saved combat site. It
                    // reads DataManagerSave.data when it fires. It does nothing when no combat
                    // site link exists or the province has no backdrop mesh position.
                    if (stateBasecrawler && crawler != null && crawler.location != PhantomLocation.Briefing)
                    {
                        // Waiting 2 frames to run these to ensure other callbacks execute on initializing BC scene AFTER game event (GotoBaseCrawler) is executed and scene (Base) loads up
                        Co.DelayFrames(2, delegate ()
                        {
                            // Pan the camera to briefing site position to avoid directly seeing its level load
                            if (Contexts.sharedInstance.persistent.hasCombatSiteLink)
                            {
                                // Make sure base mesh (visible from briefing location) isn't hidden
                                GameCameraSystem.overworldLayersShowBase = true;

                                var sitePersistent = IDUtility.GetPersistentEntity(DataManagerSave.data.combatSetup.sitePersistentNameInternal);
                                var provinceOverworld = IDUtility.GetLinkedOverworldEntity(sitePersistent);
                                var provinceData = DataMultiLinkerOverworldProvince.GetEntry(provinceOverworld.dataKeyOverworldProvince.s);
                                var positionX = provinceData.backdrops?.mesh?.positionMesh;
                                if (positionX != null)
                                {
                                    GameCameraSystem.OverrideInputs(positionX.Value);
                                }
                            }
                        });
                    }
                }
            }

            // Load saved difficulty settings
            if (difficulty != null && difficulty.data != null)
            {
                // Difficulty selections are rebuilt from scratch. Saved keys unknown to the
                // current settings are dropped, and settings missing from the save get their
                // default with a warning, leaving exactly one value per known setting. Without a
                // difficulty block, nothing is cleared or applied.
                var difficultySelections = DifficultyUtility.GetDifficultySelections();
                difficultySelections.Clear();
                foreach (var kvp in difficulty.data)
                {
                    var key = kvp.Key;
                    var entry = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(key, true);
                    if (entry != null)
                    {
                        difficultySelections[key] = kvp.Value;
                    }
                }

                foreach (var kvp in DataMultiLinker<DataContainerDifficultySetting>.data)
                {
                    var key = kvp.Key;
                    var entry = kvp.Value;

                    if (!difficultySelections.ContainsKey(key))
                    {
                        Debug.LogWarning("Save contains no difficulty selection for " + key + ", setting value to default: " + entry.valueDefault);
                        difficultySelections.Add(key, entry.valueDefault);
                    }
                }

                DifficultyUtility.ApplyDifficultySelections();
            }

            Debug.LogWarning("Main (overworld/persistent) data loading finished, attempting to go to game state " + core.state);

            // The campaign start event and the analytics report are sent only after all data above
            // is in place.
            GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignStart);

            AnalyticsWrapper.CampaignStart(metadata.loadIDLast);

            // The first argument is true for an overworld target or during regeneration, so a
            // regenerated world always continues into the overworld. The second argument still
            // carries the base crawler flag.
            DataHelperLoading.ContinueLoadingWorld(stateOverworld || applyImmediateResourcesOnly, stateBasecrawler);
            return true;
        }
    }
}
