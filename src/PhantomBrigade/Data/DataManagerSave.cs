/*
 * Loads, saves, deletes and lists saved games, each stored as a folder of YAML files, while the
 * live save is held in SaveSerializationHelper.data. LoadData refreshes the header lists and reads
 * metadata.yaml to learn the stored format. It picks the deserializer for that format, unpacks
 * data.zip into the temporary folder when one is present, then runs upgrade steps one format at a
 * time until the format reaches 3, and finally attaches the metadata to the loaded data. SaveData
 * writes each non-null part of the live data under the folder named by the static saveName, then
 * calls NewFormatSave and refreshes the headers. LoadData, SaveData and GetSavePath read saveName
 * instead of taking it as an argument, so it must be set before they are called. CanSave gates
 * saving on game state, and the data getter and Update load the internal new-game save when
 * nothing is loaded yet.
 */
using System.IO;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;
using System;
using Unity.SharpZipLib.Zip;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public partial class DataManagerSave : MonoBehaviour
    {
        /// <summary>
        /// Set by a successful LoadData and by Update when autoloading is enabled. Once it is true,
        /// neither the data getter nor Update triggers the new-game load again.
        /// </summary>
        [System.NonSerialized] private static bool loadedOnce;
        /// <summary>
        /// Cleared by LoadData and SaveData, and set by ValidateData when data exists.
        /// </summary>
        [System.NonSerialized] private static bool unsavedChangesPossible;

        /// <summary>
        /// Base path used to list internal save headers; it is passed with the
        /// append-application-path flag set to true, unlike the user save folder.
        /// </summary>
        public static string folderSuffixInternal;
        public static string folderPathUser;
        /// <summary>
        /// Folder name of the current save; paths are built as folder path + saveName + "/", so
        /// both the data getter and Update overwrite it with the new-game save name before loading.
        /// </summary>
        public static string saveName;

        /// <summary>
        /// Recomputed on every LoadData that gets past format lookup; it also decides whether the
        /// temporary folder is deleted after deserialization.
        /// </summary>
        public static bool containZip; //Indicates whether the save file possesses a zip
        /// <summary>
        /// Location used by TestLoadData and TestSaveData, together with the current saveName.
        /// </summary>
        public static SaveLocation testingSaveLocation;
        /// <summary>
        /// Update reads autoloadInEditor when the application is not playing and autoloadInGame
        /// otherwise.
        /// </summary>
        public static bool autoloadInEditor;
        public static bool autoloadInGame;
        /// <summary>
        /// When true, the target path is logged on delete, load and write.
        /// </summary>
        public static bool log = false;

        /// <summary>
        /// Both header maps are replaced by new dictionaries on each refresh and are keyed by save
        /// folder name; only the user map is handed out by GetSaveHeaders.
        /// </summary>
        private static Dictionary<string, DataContainerSavedMetadata> saveHeadersUser;
        private static Dictionary<string, DataContainerSavedMetadata> saveHeadersInternal;

        /// <summary>
        /// Copied from the loaded metadata's "lastExperimentalBuild" stat, or set to an empty
        /// string when that stat is absent.
        /// </summary>
        public static string lastExperimentalBuild;

        // Upgrade helpers

        private static Dictionary<string, int> partPresetRatingSuffixes =
            new Dictionary<string, int>
            {
                {"rating_all_01_a", 1},
                {"_1_a", 1},
                {"rating_all_01_b", 2},
                {"_1_b", 2},
                {"rating_all_01_c", 3},
                {"_1_c", 3},
                {"rating_all_02_a", 4},
                {"_2_a", 4},
                {"rating_all_02_b", 5},
                {"_2_b", 5},
                {"rating_all_02_c", 6},
                {"_2_c", 6},
                {"rating_all_03_a", 7},
                {"_3_a", 7},
                {"rating_all_03_b", 8},
                {"_3_b", 8},
                {"rating_all_03_c", 9},
                {"_3_c", 9},
                {"rating_all_04_a", 10},
                {"_4_a", 10},
                {"rating_all_04_b", 11},
                {"_4_b", 11},
                {"rating_all_04_c", 12},
                {"_4_c", 12},

                {"rating_municipal_01_a", 1},
                {"rating_municipal_01_b", 2},
                {"rating_municipal_01_c", 3},
                {"rating_municipal_02_a", 4},
                {"rating_municipal_02_b", 5},
                {"rating_municipal_02_c", 6},
                {"rating_municipal_03_a", 7},
                {"rating_municipal_03_b", 8},
                {"rating_municipal_03_c", 9},
                {"rating_municipal_04_a", 10},
                {"rating_municipal_04_b", 11},
                {"rating_municipal_04_c", 12},

                {"rating_civilian_01_a", 1},
                {"rating_civilian_01_b", 2},
                {"rating_civilian_01_c", 3},
                {"rating_civilian_02_a", 4},
                {"rating_civilian_02_b", 5},
                {"rating_civilian_02_c", 6},
                {"rating_civilian_03_a", 7},
                {"rating_civilian_03_b", 8},
                {"rating_civilian_03_c", 9},
                {"rating_civilian_04_a", 10},
                {"rating_civilian_04_b", 11},
                {"rating_civilian_04_c", 12},

                {"identifier_power_electric", 101},
                {"identifier_engine_jet", 102},
                {"_electric_", 101},
                {"_jet_", 102},
                {"police_identifier_stormcrow", 200},
            };

        /// <summary>
        /// Shared scratch map for TryMemoryUpgrading; it is cleared at the start of each use, so
        /// its contents only hold until the next call.
        /// </summary>
        private static Dictionary<string, string> keysToReplace = new Dictionary<string, string>();
        private static HashSet<string> keysToRemove = new HashSet<string>();
        private static List<int> indexesToRemove = new List<int>();

        private static FastZip Zip = new FastZip();
        /// <summary>
        /// A file with this name inside a save folder marks the save as packed, which makes
        /// LoadData extract it before deserializing.
        /// </summary>
        private static string zipFolderName = "data.zip";

        private static string[] fileFilters = {
            "^core\\.yaml$",
            "^combat\\.yaml$",
            "^combat_setup\\.yaml$",
            "^crawler\\.yaml$",
            "^world\\.yaml$",
            "^stats\\.yaml$",
            "^metadata\\.yaml$",
            "^assets\\.yaml$",
            "^difficulty\\.yaml$",
            "^\\.tracked$", // The assets tracking file must be ignored

            // Subfolder grouped information
            @"Actions",
            @"Units",
            @"Groups",
            @"Pilots",
            @"OverworldProvinces",
            @"CombatActions",
            @"OverworldEntities",
        };

        /// <summary>
        /// In edit mode, the first read with nothing loaded and no earlier load loads the internal
        /// new-game save and overwrites saveName. A failed load leaves loadedOnce false, so the
        /// next read in edit mode tries again; the getter can still return null.
        /// </summary>
        public static DataContainerSave data
        {
            get
            {
                if (!Application.isPlaying && SaveSerializationHelper.data == null && !loadedOnce)
                {
                    saveName = "save_internal_newgame";
                    LoadData(SaveLocation.Internal);
                }

                return SaveSerializationHelper.data;
            }
            set
            {
                SaveSerializationHelper.data = value;
            }
        }

        // Check if saving the game is possible in the current state, defaults to true when checking player's ability to save
        public static bool CanSave(bool playerFacingSave = true)
        {
            // Outside play mode nothing can be saved. In play mode each check below returns false
            // at the first failing condition, and the method returns true only when all pass.
            if (!Application.isPlaying)
            {
                return false;
            }

            // Saving is only allowed in the combat, base crawler and overworld states; these flags
            // are computed once and reused by the later checks.
            bool isCombat = IDUtility.IsGameState("combat");
            bool isCrawler = IDUtility.IsGameState("basecrawler");
            bool isOverworld = IDUtility.IsGameState("overworld");

            CombatContext cc = Contexts.sharedInstance.combat;
            PersistentContext pc = Contexts.sharedInstance.persistent;
            OverworldContext oc = Contexts.sharedInstance.overworld;
            GameContext gc = Contexts.sharedInstance.game;

            // The debug flag for combat saves only applies to player-facing saves, so a call with
            // false can save in combat as long as the remaining checks pass, such as the
            // simulation not running.
            if (playerFacingSave)
            {
                if (isCombat && !DataShortcuts.debug.allowCombatSaves)
                {
                    return false;
                }
            }

            // Saving is disabled while the game is loading
            if (gc.isLoadingInProgress)
            {
                return false;
            }

            if (!pc.hasDataKeySave)
            {
                return false;
            }

            if (!(isCombat || isCrawler || isOverworld))
            {
                return false;
            }

            // The player base entity must exist; its cloaked flag further down also blocks saving.
            OverworldEntity poe = IDUtility.playerBaseOverworld;
            if (poe == null)
            {
                return false;
            }

            // Saving is disabled during active combat while simulating
            if (isCombat && cc.Simulating)
            {
                return false;
            }

            if (pc.hasCombatResolved)
            {
                return false;
            }

            if (gc.isCutsceneInProgress || cc.isScenarioIntroInProgress)
            {
                return false;
            }

            // An active simulation lock countdown on the overworld or a cloaked player base both
            // block saving.
            if (oc.hasSimulationLockCountdown || poe.isCloaked)
            {
                return false;
            }

            // Saving is disabled during tutorial the prompt for overwriting save file
            if (CIViewTutorial.ins.IsEntered() || CIViewDebriefingSalvage.ins.IsEntered())
            {
                return false;
            }

            return true;
        }

        void OnEnable()
        {
        }

        void Update()
        {
            // Update runs per frame, and because of ExecuteInEditMode also in the editor.
            // loadedOnce is set before loading, so reading data below does not trigger the
            // getter's own load, and a failed load is not retried here.
            if (!loadedOnce)
            {
                if (UtilityECS.IsApplicationNotPlaying() ? autoloadInEditor : autoloadInGame)
                {
                    loadedOnce = true;

                    // When data is already present, only the flag is set and nothing is reloaded.
                    if (data == null)
                    {
                        saveName = "save_internal_newgame";
                        LoadData(SaveLocation.Internal);
                    }
                }
            }
        }

        public static void SetSaveName(string saveNameArg)
        {
            saveName = saveNameArg;
        }

        /// <summary>
        /// Internal saves sit under Configs/Saves in the application folder, while the other three
        /// locations come from DataPathHelper. Any other enum value throws NotImplementedException.
        /// </summary>
        public static string GetSaveFolderPath(SaveLocation saveLocation)
        {
            switch (saveLocation)
            {
                case SaveLocation.Normal:
                    return DataPathHelper.GetSaveFolder();
                case SaveLocation.Internal:
                    return DataPathHelper.GetApplicationFolder() + "/Configs/Saves/";
                case SaveLocation.Reporter:
                    return DataPathHelper.GetSaveReportingFolder();
                case SaveLocation.Temporary:
                    return DataPathHelper.GetTemporaryFolder();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The saveName parameter shadows the static field, so the folder deleted is the one named
        /// by the argument, not the current save. Internal saves are refused with an error.
        /// </summary>
        public static void DeleteSaveData(string saveName, SaveLocation saveLocation)
        {
            if(saveLocation == SaveLocation.Internal)
            {
                Debug.LogError($"Failed to delete saved game - invalid save location {saveLocation}");
                return;
            }

            string folderPath = GetSaveFolderPath(saveLocation);

            if (string.IsNullOrEmpty(folderPath))
            {
                Debug.LogError($"Failed to delete saved game due to null or empty folder path");
                return;
            }

            if (string.IsNullOrEmpty(saveName))
            {
                Debug.LogError("Failed to delete saved game due to null or empty save name on object");
                return;
            }

            string savePath = folderPath + saveName + "/";

            if (log)
            {
                Debug.Log("Deleting saved game from " + savePath);
            }

            // A missing folder logs an error and returns before the header refresh, so the cached
            // lists stay as they were.
            if (!Directory.Exists(savePath))
            {
                Debug.LogError($"Failed to delete saved game, directory {savePath} does not exist");
                return;
            }

            // Recursive delete removes the save folder with all files and subfolders; the headers
            // are then rebuilt so listings drop it.
            Directory.Delete(savePath, true);

            RefreshSaveHeaders();
        }

        public static bool TestLoadData()
        {
            return LoadData(testingSaveLocation);
        }

        /// <summary>
        /// Reads only metadata.yaml and returns true only when the buildType stat equals "demo" and
        /// provinceCurrent equals "province_00", both compared case-insensitively. For example,
        /// buildType "Demo" with provinceCurrent "PROVINCE_00" passes, while buildType "release"
        /// fails. Any missing path, name, file or stat returns false with a warning.
        /// </summary>
        public static bool IsLoadingAllowedInDemo(string saveName, SaveLocation saveLocation)
        {
            string folderPath = GetSaveFolderPath(saveLocation);

            if (string.IsNullOrEmpty(folderPath))
            {
                Debug.LogWarning($"Failed to check saved game due to null or empty folder path");
                return false;
            }

            if (string.IsNullOrEmpty(saveName))
            {
                Debug.LogWarning("Failed to check saved game due to null or empty save name on object");
                return false;
            }

            string savePath = folderPath + saveName + "/";

            DataContainerSavedMetadata metadataContainer = UtilitiesYAML.LoadDataFromFile<DataContainerSavedMetadata>(savePath, "metadata.yaml", true, false);
            if (metadataContainer == null)
            {
                Debug.LogWarning("Failed to check saved game due to missing metadata.yaml");
                return false;
            }

            // Check if the save was created by a demo build
            if (!metadataContainer.StatExists("buildType"))
            {
                Debug.LogWarning($"Failed to check saved game due to missing build type");
                return false;
            }
            else if (!string.Equals(metadataContainer.GetStat("buildType"), "demo", StringComparison.InvariantCultureIgnoreCase))
            {
                Debug.LogWarning($"Save can not be loaded in the demo, build type is not demo");
                return false;
            }

            // Check if demo has progressed past the first province
            if (!metadataContainer.StatExists("provinceCurrent"))
            {
                Debug.LogWarning($"Failed to check saved game due to missing current province data");
                return false;
            }
            else if (!string.Equals(metadataContainer.GetStat("provinceCurrent"), "province_00", StringComparison.InvariantCultureIgnoreCase))
            {
                Debug.LogWarning($"Save can not be loaded in the demo, created past the first province");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when deserialization and every needed upgrade step succeed; each
        /// failure logs an error and returns false.
        /// </summary>
        public static bool LoadData(SaveLocation saveLocation)
        {
            // Must refresh metadata and check for upgrades
            RefreshSaveHeaders();

            string folderPath = GetSaveFolderPath(saveLocation);

            if (string.IsNullOrEmpty(folderPath))
            {
                Debug.LogError($"Failed to load saved game due to null or empty folder path");
                return false;
            }

            if (string.IsNullOrEmpty(saveName))
            {
                Debug.LogError("Failed to load saved game due to null or empty save name on object" );
                return false;
            }

            string savePath = folderPath + saveName + "/";

            if (log)
            {
                Debug.Log("Loading saved game from " + savePath);
            }

            DataContainerSavedMetadata metadataContainer = UtilitiesYAML.LoadDataFromFile<DataContainerSavedMetadata>(savePath, "metadata.yaml", true, false);
            // A save without metadata is treated as format 0, so it is read by the format 0
            // deserializer and then passes through every upgrade step from 0 up to 3.
            if (metadataContainer == null)
            {
                Debug.LogWarning($"Saved game named {saveName} has no metadata, which makes the format unknown | Assuming format 0, attempting loading...");

                metadataContainer = new DataContainerSavedMetadata();
                metadataContainer.saveFormat = 0;
            }
            else
            {
                Debug.Log($"Save {saveName} has metadata version {metadataContainer.saveFormat}");
            }

            // Set on every load attempt that reaches this point, even if a later step fails.
            if(metadataContainer.StatExists("lastExperimentalBuild"))
            {
                lastExperimentalBuild = metadataContainer.GetStat("lastExperimentalBuild");
            }
            else
            {
                lastExperimentalBuild = "";
            }

            // iterationMax is the target format: upgrades repeat until saveFormat equals 3. For
            // example, a format 1 save runs the upgrades for 1 and 2 and stops at 3. A format
            // above 3 counts away from 3, so it ends at a missing upgrade or at the 100-pass
            // guard.
            int iterationGuard = 0;
            int iterationMax = 3;

            int currentFormat = metadataContainer.saveFormat;
            // The deserializer is chosen by the format stored on disk, not the current one; the
            // upgrade loop then brings the loaded data forward.
            if (!SaveSerializationHelper.implementations.ContainsKey(currentFormat))
            {
                Debug.LogError($"Failed to find any loading implementations for save in {saveName} (format {currentFormat}), aborting loading");

                return false;
            }

            Func<string, bool> loadImplementation = SaveSerializationHelper.implementations[currentFormat];


            // Check if the saved game files need to be unzipped before being able to load them

            containZip = File.Exists(savePath + zipFolderName);
            // When a zip is present, savePath is redirected to the extracted copy in the temporary
            // folder, and the deserializer reads from there.
            if (containZip)
            {
                try
                {
                    savePath = GetTemporaryExtractedDataPath(savePath);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to unpack saved game {saveName} | {e.Message}");
                    return false;
                }
            }


            if (!loadImplementation(savePath))
            {
                Debug.LogError($"Failed loading of save {saveName} (format {currentFormat}) | Deserialization method reported failure, aborting loading");

                return false;
            }

            // Cleans up the extracted files created for loading
            if (containZip) 
                Directory.Delete(GetSaveFolderPath(SaveLocation.Temporary), true);

            while (metadataContainer.saveFormat != iterationMax)
            {
                // Escape loop if something went wrong

                iterationGuard += 1;

                if (iterationGuard > 100)
                {
                    Debug.LogError($"Something went wrong with iterative format update for saved game {saveName}, aborting loading | Current format: {metadataContainer.saveFormat}");

                    return false;
                }

                int saveFormatPrevious = metadataContainer.saveFormat;
                // Each step is looked up by the format it upgrades from; a missing key or a null
                // entry both stop loading.
                if (!SaveUpgradeHelper.implementations.ContainsKey(saveFormatPrevious) || SaveUpgradeHelper.implementations[saveFormatPrevious] == null)
                {
                    Debug.LogError($"Failed iterative format update for saved game {saveName} due to missing upgrade implementation for format {saveFormatPrevious}, aborting loading");

                    return false;
                }

                if (!SaveUpgradeHelper.implementations[saveFormatPrevious].Invoke(savePath))
                {
                    Debug.LogError($"Failed iterative format update for saved game {saveName} | Upgrade implementation for format {saveFormatPrevious} reported failure, aborting loading");

                    return false;
                }

                // Format gets incremented to be able to match information read from metadata
                metadataContainer.saveFormat += 1;
            }

            if (metadataContainer.saveFormat != iterationMax)
            {
                Debug.LogError($"Failed iterative format update for saved game {saveName} | The loop was skipped without reaching expected save format");

                return false;
            }

            // The attached metadata carries the upgraded format number, 3, rather than the number
            // read from disk.
            SaveSerializationHelper.data.metadata = metadataContainer;

            // A successful load marks the data as unchanged and counts as the first load, which
            // stops later autoloading.
            unsavedChangesPossible = false;
            loadedOnce = true;

            return true;
        }

        public static void TestSaveData()
        {
            SaveData(testingSaveLocation);
        }

        /// <summary>
        /// Nothing is written when the live data is null or the path cannot be built; otherwise
        /// each part is written only if it is non-null.
        /// </summary>
        public static void SaveData(SaveLocation saveLocation)
        {
            DataContainerSave saveData = SaveSerializationHelper.data;
            if (SaveSerializationHelper.data == null)
            {
                Debug.LogError("Failed to save due to missing internal data");
                return;
            }

            string savePath = GetSavePath(saveLocation);

            // Discontinue saving process if path was malformed
            if (savePath == null)
            {
                return;
            }

            if (log)
            {
                Debug.Log("Writing saved game to path " + savePath);
            }

            // Runs before any file is written, so every container is serialized in its prepared
            // state.
            saveData.OnBeforeSerialization();

            if (saveData.metadata != null)
            {
                SaveContainer(savePath, "metadata.yaml", saveData.metadata);
            }

            if (saveData.core != null)
            {
                SaveContainer(savePath, "core.yaml", saveData.core);
            }

            if (saveData.stats != null)
            {
                SaveContainer(savePath, "stats.yaml", saveData.stats);
            }

            if (saveData.world != null)
            {
                SaveContainer(savePath, "world.yaml", saveData.world);
            }

            if (saveData.crawler != null)
            {
                SaveContainer(savePath, "crawler.yaml", saveData.crawler);
            }

            if (saveData.combatSetup != null)
            {
                SaveContainer(savePath, "combat_setup.yaml", saveData.combatSetup);
            }

            if (saveData.combat != null)
            {
                SaveContainer(savePath, "combat.yaml", saveData.combat);
            }

            if (saveData.difficulty != null)
            {
                SaveContainer(savePath, "difficulty.yaml", saveData.difficulty);
            }

            // Dictionary-backed parts are written through SaveDecomposedDictionary into a
            // subfolder named after the group, rather than into a single YAML file.
            if(saveData.units != null)
            {
                SaveContainers(savePath, "Units", saveData.units);
            }

            if(saveData.pilots != null)
            {
                SaveContainers(savePath, "Pilots", saveData.pilots);
            }

            if (saveData.provinces != null)
            {
                SaveContainers(savePath, "OverworldProvinces", saveData.provinces);
            }

            if (saveData.overworldEntities != null)
            {
                SaveContainers(savePath, "OverworldEntities", saveData.overworldEntities);
            }

            if (saveData.overworldActions != null)
            {
                SaveContainers(savePath, "OverworldActions", saveData.overworldActions);
            }

            if (saveData.combatActions != null)
            {
                SaveContainers(savePath, "CombatActions", saveData.combatActions);
            }

            // NewFormatSave receives the folder only after every YAML file is written, and the
            // headers are refreshed last so listings show the new metadata.
            unsavedChangesPossible = false;

            NewFormatSave(savePath);
            RefreshSaveHeaders();
        }

        #region IO

        /// <summary>
        /// These wrappers fix the UtilitiesYAML flag arguments, so every save read and write uses
        /// the same options.
        /// </summary>
        private static T GetContainer<T>(string savePath, string filename)
        {
            return UtilitiesYAML.LoadDataFromFile<T>(savePath, filename, true, false);
        }

        private static SortedDictionary<string, T> GetContainers<T>(string savePath, string subfolder)
            where T : DataContainer
        {
            return UtilitiesYAML.LoadDecomposedDictionary<T>(savePath + subfolder, false, false, false);
        }

        private static void SaveContainer<T>(string savePath, string filename, T savedObject)
        {
            UtilitiesYAML.SaveDataToFile<T>(savePath, filename, savedObject, false);
        }

        private static void SaveContainers<T>(string savePath, string subfolder, SortedDictionary<string, T> savedDictionary)
            where T : DataContainer
        {
            UtilitiesYAML.SaveDecomposedDictionary<T>(savePath + subfolder, savedDictionary, false, false, false);
        }

        /// <summary>
        /// Uses the same validation as LoadData but returns null on failure, which SaveData takes
        /// as a signal to stop without writing.
        /// </summary>
        private static string GetSavePath(SaveLocation saveLocation)
        {
            string folderPath = GetSaveFolderPath(saveLocation);

            if (string.IsNullOrEmpty(folderPath))
            {
                Debug.LogError("Failed to process saved game due to null or empty folder path");
                return null;
            }

            if (string.IsNullOrEmpty(saveName))
            {
                Debug.LogError("Failed to process saved game due to null or empty save name");
                return null;
            }

            return folderPath + saveName + "/";
        }
        #endregion

        /// <summary>
        /// Marks possible unsaved changes only when live data exists.
        /// </summary>
        public void ValidateData()
        {
            if (SaveSerializationHelper.data == null)
                return;

            unsavedChangesPossible = true;
        }

        #region Metadata

        /// <summary>
        /// New dictionaries are built on each call, so a map obtained earlier from GetSaveHeaders
        /// keeps its old contents. User headers come from the save folder's path as given, while
        /// internal ones are read with the application-path flag.
        /// </summary>
        private static void RefreshSaveHeaders()
        {
            string savePathBase = DataPathHelper.GetSaveFolder();

            // User saves
            saveHeadersUser = new Dictionary<string, DataContainerSavedMetadata>();
            LoadSaveHeaders(UtilitiesYAML.GetDirectoryList(savePathBase, false), saveHeadersUser, savePathBase, false);

            // Internal saves
            saveHeadersInternal = new Dictionary<string, DataContainerSavedMetadata>();
            LoadSaveHeaders(UtilitiesYAML.GetDirectoryList(folderSuffixInternal, true), saveHeadersInternal, folderSuffixInternal, true);
        }

        /// <summary>
        /// Every listed folder gets an entry; one without readable metadata gets an empty metadata
        /// object with only its key set, so it still appears in listings. Add throws if a name
        /// appears twice in the list.
        /// </summary>
        private static void LoadSaveHeaders(List<string> saveList, Dictionary<string, DataContainerSavedMetadata> saveHeaders, string savePathBase, bool appendApplicationPath)
        {
            foreach (string name in saveList)
            {
                DataContainerSavedMetadata saved = UtilitiesYAML.LoadDataFromFile<DataContainerSavedMetadata>(savePathBase + name + "/", "metadata.yaml", false, appendApplicationPath);

                if (saved != null)
                {
                    // The key is overwritten with the folder name, so the map key and the metadata
                    // key always match whatever the file stored.
                    saved.OnAfterDeserialization();
                    saved.key = name;
                    saveHeaders.Add(name, saved);
                }
                else
                {
                    saved = new DataContainerSavedMetadata();
                    saved.key = name;
                    saveHeaders.Add(name, saved);
                }
            }
        }

        /// <summary>
        /// Returns only the user headers. With refresh set to false it returns the map from the
        /// last refresh, which is null if no refresh has happened yet.
        /// </summary>
        public static Dictionary<string, DataContainerSavedMetadata> GetSaveHeaders(bool refresh = true)
        {
            // Refresh the headers unless requested not to - sometimes this is necessary to avoid repeated loading of files
            if (refresh)
            {
                RefreshSaveHeaders();
            }

            return saveHeadersUser;
        }

        #endregion

        #region Upgrade
        /// <summary>
        /// Upgraded keys are gathered first and applied afterwards by ProcessReplacement, because
        /// changing a dictionary while enumerating it throws InvalidOperationException. For
        /// example, a key "a" whose upgrade is "b" adds a → b to the map, while keys with no
        /// upgrade stay as they are. A null dictionary is left untouched.
        /// </summary>
        private static void TryMemoryUpgrading(ref SortedDictionary<string, float> eventMemory)
        {
            if (eventMemory != null)
            {
                keysToReplace.Clear();
                foreach (KeyValuePair<string, float> kvp in eventMemory)
                {
                    string eventMemoryKey = kvp.Key;
                    bool upgradeFound;
                    string upgradedKey = DataMultiLinker<DataContainerOverworldMemory>.GetUpgradedKey(eventMemoryKey, out upgradeFound);
                    if (upgradeFound)
                    {
                        keysToReplace.Add(eventMemoryKey, upgradedKey);
                    }
                }

                // Use produced list of outdated keys to update the older save
                ProcessReplacement<float>(eventMemory, keysToReplace);
            }
        }
        #endregion
    }
}
