using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A library of containers of type T keyed by their file names, read from one folder with one
    /// YAML file per entry (see Paths.GetMultiLinkerFolder). The library loads on first use and
    /// is shared by every caller; LoadData reads it again. The linker component of a type (the
    /// subclass declared for T) registers its hooks when constructed, so loading makes sure one
    /// exists before the hooks run.
    /// </summary>
    public class DataMultiLinker<T> : MonoBehaviour where T : DataContainer, new()
    {
        public static readonly Type dataType = typeof(T);

        /// <summary>
        /// The text library sectors this type's text lives in; linkers fill it in their constructors.
        /// </summary>
        public static List<string> textSectorKeys = new List<string>();

        /// <summary>
        /// Set when entries were changed in memory (e.g. a repaired link) and differ from the files.
        /// </summary>
        public static bool unsavedChangesPossible = false;

        private static SortedDictionary<string, T> dataInternal = new SortedDictionary<string, T>();
        private static SortedDictionary<string, string> keyUpgrades = new SortedDictionary<string, string>();
        private static bool loadedOnce = false;
        private static List<DataMultiLinker<T>> linkers;
        private static readonly List<T> dataListTemp = new List<T>();

        public static SortedDictionary<string, T> data
        {
            get
            {
                if (!loadedOnce)
                    LoadData();
                return dataInternal;
            }
        }

        /// <summary>
        /// Loads only when the library has not been read yet.
        /// </summary>
        public static void LoadDataChecked()
        {
            if (!loadedOnce)
                LoadData();
        }

        public static void LoadData()
        {
            loadedOnce = true;
            EnsureLinker();

            string folder = Paths.GetMultiLinkerFolder(dataType);
            dataInternal = UtilitiesYAML.LoadDecomposedDictionary<T>(folder, true, true, true);
            Mods.ModManager.ProcessConfigMods(dataInternal, LoadData);
            keyUpgrades = UtilitiesYAML.LoadDataFromFile<SortedDictionary<string, string>>(Paths.keyUpgrades, Paths.GetDataName(dataType) + Paths.extension, false, true)
                ?? new SortedDictionary<string, string>();
            unsavedChangesPossible = false;

            if (typeof(DataContainerWithText).IsAssignableFrom(dataType))
            {
                DataMultiLinkerUtility.RegisterTextResolution(dataType, ResolveText);
                ResolveText();
            }

            DataMultiLinkerUtility.OnAfterDeserialization(dataType);
            Debug.Log($"Loaded {dataInternal.Count} {dataType.Name} entries from {folder}");
        }

        /// <summary>
        /// Writes every entry back to its file, removing files of entries no longer present.
        /// </summary>
        public static void SaveData()
        {
            UtilitiesYAML.SaveDecomposedDictionary(Paths.GetMultiLinkerFolder(dataType), data, true, true, true);
            Debug.Log($"Saved {dataInternal.Count} {dataType.Name} entries to {Paths.GetMultiLinkerFolder(dataType)}");
            unsavedChangesPossible = false;
        }

        private static void ResolveText()
        {
            foreach (var kvp in dataInternal)
            {
                if (kvp.Value is DataContainerWithText entry)
                    entry.ResolveText();
            }
        }

        /// <summary>
        /// Creates the linker components declared for T once, as loading the scene holding the data
        /// linkers would; their constructors register the hooks of the type.
        /// </summary>
        private static void EnsureLinker()
        {
            if (linkers != null)
                return;

            linkers = new List<DataMultiLinker<T>>();
            foreach (var typeLinker in DataMultiLinkerUtility.FindLinkerTypes(typeof(DataMultiLinker<>), dataType))
                linkers.Add((DataMultiLinker<T>)Activator.CreateInstance(typeLinker));
        }

        /// <summary>
        /// Returns null for an empty or unknown key, with a warning when log is set.
        /// </summary>
        public static T GetEntry(string key, bool log = true)
        {
            if (string.IsNullOrEmpty(key))
            {
                if (log)
                    Debug.LogWarning($"Can't find {dataType.Name} entry: null or empty key");
                return null;
            }

            if (data.TryGetValue(key, out T entry))
                return entry;

            if (log)
                Debug.LogWarning($"Can't find {dataType.Name} entry with key {key}");
            return null;
        }

        /// <summary>
        /// The entries in key order, in a list reused by every call.
        /// </summary>
        public static List<T> GetDataList()
        {
            dataListTemp.Clear();
            foreach (var kvp in data)
                dataListTemp.Add(kvp.Value);
            return dataListTemp;
        }

        /// <summary>
        /// The current key of an entry saved under an older key: keys still present are kept, renamed
        /// ones are replaced per the key upgrade file of this type.
        /// </summary>
        public static string GetUpgradedKey(string key, out bool upgraded)
        {
            upgraded = false;
            if (string.IsNullOrEmpty(key) || data.ContainsKey(key))
                return key;

            if (keyUpgrades.TryGetValue(key, out string keyNew) && !string.IsNullOrEmpty(keyNew) && keyNew != key)
            {
                upgraded = true;
                Debug.LogWarning($"Upgraded {dataType.Name} key {key} to {keyNew}");
                return keyNew;
            }
            return key;
        }

        public static string GetUpgradedKey(string key)
        {
            return GetUpgradedKey(key, out _);
        }
    }
}
