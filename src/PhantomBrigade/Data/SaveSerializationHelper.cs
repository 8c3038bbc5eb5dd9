/*
 * Loads a save folder into one of three static containers, picking the reader by save format
 * number through the implementations table, where formats 2 and 3 share one reader. Each reader
 * first creates a fresh container in its static field, then reads single YAML files and per-item
 * subfolders through the YAML utility wrappers. A reader returns false at the first required piece
 * that fails to load, leaving a partly filled container in its field. Otherwise it loads the
 * remaining optional pieces, calls OnAfterDeserialization and returns true.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public static class SaveSerializationHelper
    {
        /// <summary>
        /// Only one of these three fields is written per load: format 0 fills data_V0, format 1
        /// fills data_V1, and formats 2 and 3 fill data. The other fields keep whatever an earlier
        /// load left in them.
        /// </summary>
        public static DataContainerSave_V0 data_V0;
        public static DataContainerSave_V1 data_V1;
        public static DataContainerSave data;

        /// <summary>
        /// Each key is a save format number. Each value takes the save folder path and returns true
        /// once that format's container is filled.
        /// </summary>
        public static Dictionary<int, System.Func<string, bool>> implementations;

        static SaveSerializationHelper()
        {
            implementations = new Dictionary<int, System.Func<string, bool>>();
            implementations.Add(0, LoadDataFromFormat0);
            implementations.Add(1, LoadDataFromFormat1);
            // Formats 2 and 3 are read with the same layout, so both keys point at one method.
            implementations.Add(2, LoadDataFromFormatExpected);
            implementations.Add(3, LoadDataFromFormatExpected);
        }
        
        /// <summary>
        /// Passes warnIfMissing through to the YAML loader, so optional files can be absent without
        /// a warning. The fourth argument is always false here.
        /// </summary>
        private static T GetContainer<T>(string savePath, string filename, bool warnIfMissing = true)
        {
            var container = UtilitiesYAML.LoadDataFromFile<T>(savePath, filename, warnIfMissing, false);
            
            return container;
        }

        /// <summary>
        /// The subfolder is appended to savePath with no separator, so savePath must already end in
        /// one. For example, "Saves/slot1/" plus "Units" gives "Saves/slot1/Units".
        /// </summary>
        private static SortedDictionary<string, T> GetContainers<T>(string savePath, string subfolder) where T : DataContainer
        {
            SortedDictionary<string, T> containers =
                UtilitiesYAML.LoadDecomposedDictionary<T>(savePath + subfolder, false, false, false);
            
            return containers;
        }

        /// <summary>
        /// Writes one object to savePath and filename, mirroring GetContainer. The trailing
        /// argument is fixed to false.
        /// </summary>
        private static void SaveContainer<T>(string savePath, string filename, T savedObject)
        {
            UtilitiesYAML.SaveDataToFile(savePath, filename, savedObject, false);
        }

        /// <summary>
        /// Writes each dictionary entry under savePath + subfolder, so the same trailing-separator
        /// rule as GetContainers applies.
        /// </summary>
        private static void SaveContainers<T>(string savePath, string subfolder, SortedDictionary<string, T> savedDictionary) where T : DataContainer
        {
            UtilitiesYAML.SaveDecomposedDictionary(savePath + subfolder, savedDictionary, false, false, false);
        }
        
        ///returns false on failure
        private static bool LoadDataFromFormat0(string savePath) {
            // The field is replaced before any file is read, so a failed load still leaves a new,
            // partly filled container here.
            data_V0 = new DataContainerSave_V0();

            data_V0.campaign = GetContainer<DataContainerSavedCampaign_V0>(savePath, "campaign.yaml");
            if (data_V0.campaign == null) {
                Debug.LogError("Failed to load campaign data in save " + savePath);
                return false;
            }
            // An empty provinces folder counts as a failure, the same as a missing one.
            data_V0.provinces = GetContainers<DataContainerSavedOverworldProvince>(savePath, "OverworldProvinces");
            if (data_V0.provinces == null || data_V0.provinces.Count == 0) {
                Debug.LogError("Failed to load provinces in save " + savePath);
                return false;
            }
            data_V0.overworldEntities = GetContainers<DataContainerSavedOverworldEntity>(savePath, "OverworldEntities");
            if (data_V0.overworldEntities == null || data_V0.provinces.Count == 0) {
                Debug.LogError("Failed to load overworldEntities in save " + savePath);
                return false;
            }
            // After this point nothing is checked: combat and the four dictionaries may come back
            // null without stopping the load.
            data_V0.combat = GetContainer<DataContainerSavedCombat_V0>(savePath, "combat.yaml");
            data_V0.units = GetContainers<DataContainerSavedUnit>(savePath, "Units");
            data_V0.pilots = GetContainers<DataContainerSavedPilot>(savePath, "Pilots");
            data_V0.overworldActions = GetContainers<DataContainerSavedOverworldAction>(savePath, "OverworldActions");
            data_V0.combatActions = GetContainers<DataContainerSavedAction>(savePath, "CombatActions");

            // Runs only once every required piece has loaded, so post-processing never sees an
            // aborted container.
            data_V0.OnAfterDeserialization();
            Debug.Log("Finished deserializing save " + savePath + " in format 0");
            return true;
        }

        ///returns false on failure
        private static bool LoadDataFromFormat1(string savePath) {
            // Format 1 requires core, stats and world in place of format 0's single campaign file.
            // After that it reads the same province, entity, combat and dictionary pieces.
            data_V1 = new DataContainerSave_V1();

            data_V1.core = GetContainer<DataContainerSavedCore>(savePath, "core.yaml");
            if (data_V1.core == null) {
                Debug.LogError("Failed to load core data in save " + savePath);
                return false;
            }
            data_V1.stats = GetContainer<DataContainerSavedStats>(savePath, "stats.yaml");
            if (data_V1.stats == null) {
                Debug.LogError("Failed to load stat data in save " + savePath);
                return false;
            }
            data_V1.world = GetContainer<DataContainerSavedWorld>(savePath, "world.yaml");
            if (data_V1.world == null) {
                Debug.LogError("Failed to load stat data in save " + savePath);
                return false;
            }
            data_V1.provinces = GetContainers<DataContainerSavedOverworldProvince>(savePath, "OverworldProvinces");
            if (data_V1.provinces == null || data_V1.provinces.Count == 0) {
                Debug.LogError("Failed to load provinces in save " + savePath);
                return false;
            }
            data_V1.overworldEntities = GetContainers<DataContainerSavedOverworldEntity>(savePath, "OverworldEntities");
            if (data_V1.overworldEntities == null || data_V1.provinces.Count == 0) {
                Debug.LogError("Failed to load overworldEntities in save " + savePath);
                return false;
            }
            data_V1.combat = GetContainer<DataContainerSavedCombat_V0>(savePath, "combat.yaml");
            data_V1.units = GetContainers<DataContainerSavedUnit>(savePath, "Units");
            data_V1.pilots = GetContainers<DataContainerSavedPilot>(savePath, "Pilots");
            data_V1.overworldActions = GetContainers<DataContainerSavedOverworldAction>(savePath, "OverworldActions");
            data_V1.combatActions = GetContainers<DataContainerSavedAction>(savePath, "CombatActions");
            data_V1.OnAfterDeserialization();
            Debug.Log("Finished deserializing save " + savePath + " in format 1");
            return true;
        }

        ///returns false on failure
        private static bool LoadDataFromFormatExpected(string savePath) {
            // Only core, stats and world can fail this format. Every later piece is loaded without
            // a check.
            data = new DataContainerSave();

            data.core = GetContainer<DataContainerSavedCore>(savePath, "core.yaml");
            if (data.core == null) {
                Debug.LogError("Failed to load core data in save " + savePath);
                return false;
            }
            data.stats = GetContainer<DataContainerSavedStats>(savePath, "stats.yaml");
            if (data.stats == null) {
                Debug.LogError("Failed to load stat data in save " + savePath);
                return false;
            }
            data.world = GetContainer<DataContainerSavedWorld>(savePath, "world.yaml");
            if (data.world == null) {
                Debug.LogError("Failed to load stat data in save " + savePath);
                return false;
            }
            // Passing false means a missing crawler.yaml is not warned about, and data.crawler may
            // stay null.
            data.crawler = GetContainer<DataContainerSavedCrawler>(savePath, "crawler.yaml", false /* Optionally saved */);
            
            // Unlike formats 0 and 1, empty or missing province and entity folders do not abort
            // the load here.
            data.provinces = GetContainers<DataContainerSavedOverworldProvince>(savePath, "OverworldProvinces");
            data.overworldEntities = GetContainers<DataContainerSavedOverworldEntity>(savePath, "OverworldEntities");
            data.combatSetup = GetContainer<DataContainerSavedCombatSetup>(savePath, "combat_setup.yaml", false /* Optionally saved */);
            data.combat = GetContainer<DataContainerSavedCombat>(savePath, "combat.yaml", false /*Optionally saved*/);
            data.difficulty = GetContainer<DataContainerSavedDifficulty>(savePath, "difficulty.yaml", false);
            data.units = GetContainers<DataContainerSavedUnit>(savePath, "Units");
            data.pilots = GetContainers<DataContainerSavedPilot>(savePath, "Pilots");
            data.overworldActions = GetContainers<DataContainerSavedOverworldAction>(savePath, "OverworldActions");
            data.combatActions = GetContainers<DataContainerSavedAction>(savePath, "CombatActions");
            // Any of the optional parts above may be null when this runs.
            data.OnAfterDeserialization();
            Debug.Log("Finished deserializing save " + savePath + " in format 2");
            return true;
        }
    }
}
