/*
 * Defines the object tree of a saved game: a root container with single blocks for metadata, core
 * progress, stats, world, crawler, combat setup, combat and difficulty, plus string-keyed sorted
 * dictionaries of units, pilots, provinces, overworld entities, overworld actions and combat
 * actions. Once the tree has been filled by deserialization, the root's OnAfterDeserialization
 * visits the blocks that are present, then every dictionary entry along with its key, and finally
 * passes the combat actions dictionary to the combat block. The metadata block also keeps a
 * string-to-string stats table with null-tolerant add and lookup helpers. The other classes hold
 * fields only.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Game;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerSave : DataContainerUnique
    {
        public DataContainerSavedMetadata metadata;

        public DataContainerSavedCore core;

        public DataContainerSavedStats stats;

        public DataContainerSavedWorld world;

        public DataContainerSavedCrawler crawler;

        public DataContainerSavedCombatSetup combatSetup;

        public DataContainerSavedCombat combat;

        public DataContainerSavedDifficulty difficulty;

        /// <summary>
        /// Sorted dictionaries enumerate in key order, so the per-entry passes in
        /// OnAfterDeserialization visit entries in that order, whatever order they were loaded in.
        /// </summary>
        public SortedDictionary<string, DataContainerSavedUnit> units;

        public SortedDictionary<string, DataContainerSavedPilot> pilots;

        public SortedDictionary<string, DataContainerSavedOverworldProvince> provinces;

        public SortedDictionary<string, DataContainerSavedOverworldEntity> overworldEntities;

        public SortedDictionary<string, DataContainerSavedOverworldAction> overworldActions;

        public SortedDictionary<string, DataContainerSavedAction> combatActions;

        /// <summary>
        /// Expects the whole tree to be filled in already, because it reads every block and
        /// dictionary. The base pass runs first, then the single blocks, then the keyed
        /// collections. A block or dictionary absent from the save stays null and is skipped;
        /// nothing is created here.
        /// </summary>
        public override void OnAfterDeserialization()
        {
            base.OnAfterDeserialization();

            if (metadata != null)
                metadata.OnAfterDeserialization();

            if (core != null)
                core.OnAfterDeserialization();

            if (stats != null)
                stats.OnAfterDeserialization();

            if (world != null)
                world.OnAfterDeserialization();

            if (crawler != null)
                crawler.OnAfterDeserialization();

            if (combatSetup != null)
                combatSetup.OnAfterDeserialization();

            if (combat != null)
                combat.OnAfterDeserialization();

            if (provinces != null)
            {
                // Passes each entry the key it is stored under; units, pilots, overworld entities
                // and both action dictionaries follow the same pattern below.
                foreach (var kvp in provinces)
                    kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            if (units != null)
            {
                foreach (var kvp in units)
                    kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            if (pilots != null)
            {
                foreach (var kvp in pilots)
                    kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            if (overworldEntities != null)
            {
                foreach (var kvp in overworldEntities)
                    kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            if (overworldActions != null)
            {
                foreach (var kvp in overworldActions)
                    kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            if (combatActions != null)
            {
                foreach (var kvp in combatActions)
                    kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            // Runs after the combat actions loop and assigns even when combatActions is null, in
            // which case combat's own combatActions is overwritten with null.
            if (combat != null)
                combat.combatActions = combatActions;
        }
    }

    public class DataContainerSavedMetadata : DataContainerUnique
    {
        /// <summary>
        /// YamlDotNet neither writes this field to the save text nor reads it back, so it is not
        /// restored by loading.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public string key;

        /// <summary>
        /// A field missing from the save text keeps its initializer, so campaignID, loadIDLast and
        /// autosaveIndex start at -1 and autosaveTextKey at an empty string.
        /// </summary>
        public int campaignID = -1;

        public int saveFormat;

        public int loadIDLast = -1;

        public long timeInSystem;

        public double realtimeSinceStart;

        public string autosaveTextKey = "";

        public int autosaveIndex = -1;

        public string buildInfo;

        /// <summary>
        /// Created up front so a new instance can take stats at once, but the helpers below still
        /// cope with it being null: AddStat recreates it and the readers treat it as empty.
        /// </summary>
        public SortedDictionary<string, string> stats = new SortedDictionary<string, string>();

        /// <summary>
        /// Ignores a null or empty key; otherwise it inserts or overwrites, so AddStat("units",
        /// "4") followed by AddStat("units", "6") leaves "6". A null value is stored as given.
        /// </summary>
        public void AddStat(string statKey, string statValue)
        {
            if (string.IsNullOrEmpty(statKey))
                return;

            if (stats == null)
                stats = new SortedDictionary<string, string>();

            if (stats.ContainsKey(statKey))
                stats[statKey] = statValue;
            else
                stats.Add(statKey, statValue);
        }

        /// <summary>
        /// Returns the dash placeholder for a null table, empty key, missing key or empty value, so
        /// callers always get displayable text. For example, after AddStat("units", "")
        /// GetStat("units") returns "—" even though the key exists.
        /// </summary>
        public string GetStat(string statKey)
        {
            if (stats == null || string.IsNullOrEmpty(statKey) || stats.ContainsKey(statKey) == false)
                return "—";

            string statValue = stats[statKey];
            if (string.IsNullOrEmpty(statValue))
                return "—";

            return statValue;
        }

        /// <summary>
        /// Tests key presence only and ignores the value, so it returns true in the empty-value
        /// case where GetStat still returns the dash.
        /// </summary>
        public bool StatExists(string statKey)
        {
            return stats != null && stats.ContainsKey(statKey);
        }
    }

    [Serializable]
    public class DataContainerSavedCore : DataContainerUnique
    {
        public string state;

        public int combatLevelReached;

        /// <summary>
        /// workshopLevel and baseProvinceLevel start at -1 when the save omits them, whereas
        /// combatLevelReached starts at 0.
        /// </summary>
        public int workshopLevel = -1;

        public int baseProvinceLevel = -1;

        /// <summary>
        /// Both collections start empty rather than null, so a new core block can be added to
        /// straight away.
        /// </summary>
        public List<SquadSlot> squadSlots = new List<SquadSlot>();

        public HashSet<string> tutorialsActivated = new HashSet<string>();
    }

    [Serializable]
    public class DataContainerSavedStats : DataContainerUnique
    {
        public int pilots;

        public int units;

        public float unitsLevelAverage;

        public string province;

        public int provincesControlled;
    }

    [Serializable]
    public class DataContainerSavedCrawler : DataContainerUnique
    {
        public int location;

        /// <summary>
        /// Unlike the core block, these collections have no initializer and stay null when the save
        /// omits them.
        /// </summary>
        public SortedDictionary<string, int> partsInstalled;

        public HashSet<string> liveryKeysFavorite;
    }

    [Serializable]
    public class DataContainerSavedWorld : DataContainerUnique
    {
        public bool generated;

        public int generationVersion;

        /// <summary>
        /// Defaults to "normal" when the save does not supply a value.
        /// </summary>
        public string movementMode = "normal";

        public int seed;

        public float time;

        public float timeScale;

        public float eventCooldownShort;

        public float eventCooldownMedium;

        public float eventCooldownLong;

        public DataBlockSavedInt hope;

        public DataBlockSavedWarScores warScores;

        public DataBlockSavedWar war;

        public DataBlockSavedOverworldEvent eventInProgress;

        public DataBlockSavedCameraState cameraState;

        public DataBlockSavedWeather weather;

        public DataBlockFloat timerProvinceSleep;

        public DataBlockFloat timerAlliedScoreDecay;

        public DataBlockFloat timerSpawnConvoy;

        public DataBlockFloat timerSpawnPatrol;

        public DataBlockFloat timerSpawnBattleSite;

        public DataBlockFloat timerSpawnWarObjective;

        public DataBlockFloat timerSpawnWarBase;

        public DataBlockFloat timerRecapture;

        public DataBlockFloat timerRainSensorAbility;

        public DataBlockFloat timeOfLastUpkeep;

        public HashSet<string> baseActionsActive;

        public Dictionary<string, TimeStamp> timeStamps;
    }

    [Serializable]
    public class DataContainerSavedOverworldEntity : DataContainer
    {
        public string nameInternalPersistent;

        public int nameIndex;

        public int nameSerial;

        /// <summary>
        /// transform and intel are created along with the entity; every other reference field stays
        /// null unless the save supplies it.
        /// </summary>
        public DataBlockTransform transform = new DataBlockTransform();

        public DataBlockDetection detectionData;

        public DataBlockFloatCurrentTarget visionMultiplier;

        public DataBlockFloatCurrentTarget visibilityMultiplier;

        public string blueprint;

        public int visualIndex;

        public string assetPathOverride;

        public string faction;

        public string factionBranch;

        public bool combatParticipant;

        public bool deployed;

        public bool interacting;

        public bool objective;

        public bool objectiveDecisive;

        public DataBlockSavedFloat interactionCooldown;

        public DataBlockSavedFloat recoveryCooldown;

        public DataBlockFloat batteryLastUsed;

        public DataBlockFloat recaptureProgress;

        public DataBlockFloat battleSite;

        public int productionOutputStored;

        public float productionCountdown;

        public int threatRatingBase;

        public int hopeOnDefeat;

        public DataBlockIntel intel = new DataBlockIntel();

        public bool pathUsed;

        public bool spawnUsed;

        public string spawnGroup;

        public int spawnIndex;

        public DataBlockAI aiData;

        public string provinceOfOrigin;

        public string provinceSpawnOwner;

        public bool unitsPresent;

        public int unitLevel;

        public string pathDestinationEntityName;

        public Vector3 pathDestinationPosition;

        public List<DataBlockVirtualPilots> virtualPilots;

        public DataBlockInventory inventory;

        public SortedDictionary<string, float> eventMemory;

        public SortedDictionary<string, CustomMemoryValue> customMemory;

        public List<string> eventsAvailable;

        public HashSet<string> eventsEntered;

        public HashSet<string> eventsCompleted;

        public List<PhantomBrigade.Overworld.Components.EventHistory.Record> eventHistory;
    }

    [Serializable]
    public class DataBlockSavedWarScores
    {
        /// <summary>
        /// Two floats declared together, one score per side.
        /// </summary>
        public float scorePlayer, scoreEnemy;
    }

    [Serializable]
    public class DataBlockSavedWar
    {
        public string provinceNameInternal;
    }

    [Serializable]
    public class DataBlockSavedOverworldEvent
    {
        /// <summary>
        /// Three strings declared on one line; each actor dictionary maps a string to a string.
        /// </summary>
        public string key, step, targetNameInternal;

        public Dictionary<string, string> actorsWorld;

        public Dictionary<string, string> actorsUnits;

        public Dictionary<string, string> actorsPilots;
    }

    [Serializable]
    public class DataBlockSavedCameraState
    {
        public Vector3 position;

        public float rotationX;

        public float rotationY;

        public float zoom;
    }

    [Serializable]
    public class DataContainerSavedOverworldProvince : DataContainer
    {
        public string faction;

        public int provinceLevel;

        public float escalation;

        public int escalationLevel;

        public SortedDictionary<string, float> eventMemory;

        public bool simulationAwake;
    }

    public class DataBlockSavedOverworldActionWorkshop
    {
        public string projectKey;
        public string variantPrimaryKey;
        public string variantSecondaryKey;
    }

    [Serializable]
    public class DataContainerSavedOverworldAction : DataContainer
    {
        public bool active;
        public string blueprint;
        public string ownerOverworld;
        public string targetOverworld;
        public string targetPersistent;
        public float progress;

        public float startTime;
        public float duration;

        /// <summary>
        /// Null unless the save holds a workshop payload for this action.
        /// </summary>
        public DataBlockSavedOverworldActionWorkshop payloadWorkshop;

        public Dictionary<string, int> investedCharges;

        public Dictionary<string, int> investedResources;
    }

    [Serializable]
    public class DataBlockDependencies
    {
        public List<string> entityNames = new List<string>();
    }

    [Serializable]
    public class DataBlockSavedComms
    {
        /// <summary>
        /// timeRemaining is held as a string, not as a number.
        /// </summary>
        [Serializable]
        public class CommsEntry
        {
            public string timeRemaining;
            public string key;
        }

        public List<CommsEntry> queue;

        public float blockedDuration;
    }

    [Serializable]
    public class DataContainerSavedCombatSetup : DataContainerUnique
    {
        public string sitePersistentNameInternal;

        public string scenarioKey;

        public int scenarioSeed;

        public string areaKey;

        public string biomeKey;

        /// <summary>
        /// Set explicitly to false, which is also the bool default.
        /// </summary>
        public bool optional = false;

        public string spawnKeyPlayer;

        public HashSet<string> modifiers;

        /// <summary>
        /// Two levels: a string key, then an int key, leading to a slot; the inner dictionary sorts
        /// by the int.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, CombatSetupStepSlot>> spawnsAndGroupsPerStep;

        /// <summary>
        /// Three levels: a string key, then two nested int keys, leading to a slot, with every
        /// level kept sorted.
        /// </summary>
        public SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>> spawnsAndGroupsPerState;

        public SortedDictionary<string, int> spawnPointsUsed;

        public SortedDictionary<string, string> stateLocations;

        public SortedDictionary<string, string> stateVolumes;
    }
}
