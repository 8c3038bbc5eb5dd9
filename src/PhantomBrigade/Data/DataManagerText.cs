using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The game's text: the library (the original text, in sectors of keyed entries) and, when a
    /// language other than the library's is chosen, a localization with the same sectors. Text is
    /// read from the localization first and falls back to the library. Each is a folder holding
    /// core.yaml and one file per sector under Sectors/: the library in Paths.textLibrary, each
    /// localization in a folder named by its key under Paths.textLocalizations.
    /// </summary>
    public static class DataManagerText
    {
        /// <summary> The language of the library itself, which needs no localization. </summary>
        private const string languageLibrary = "English";

        /// <summary> The key of the localization applied last; null while the library is used. </summary>
        public static string localizationKeyLast;

        /// <summary> The languages to choose from, keyed by their raw setting value. </summary>
        public static SortedDictionary<string, OptionLevel> optionLevels = new SortedDictionary<string, OptionLevel>();

        private static DataContainerTextLibrary library;
        private static SortedDictionary<string, DataContainerTextSectorMain> sectorsLibrary = new SortedDictionary<string, DataContainerTextSectorMain>();
        private static DataContainerTextLocalization localization;
        private static SortedDictionary<string, DataContainerTextSectorLocalization> sectorsLocalization = new SortedDictionary<string, DataContainerTextSectorLocalization>();
        private static readonly List<CILabel> labels = new List<CILabel>();
        private static readonly HashSet<string> textsMissing = new HashSet<string>();

        /// <summary>
        /// Lists the languages: the library's own, then every localization folder holding a core file.
        /// </summary>
        public static void RefreshLocalizationListBuiltin()
        {
            optionLevels.Clear();

            var coreLibrary = UtilitiesYAML.LoadDataFromFile<DataContainerTextLibraryCore>(Paths.textLibrary, Paths.textCore, false, true);
            AddOptionLevel(languageLibrary, coreLibrary);

            foreach (var folder in UtilitiesYAML.GetDirectoryList(Paths.textLocalizations, true))
            {
                var core = UtilitiesYAML.LoadDataFromFile<DataContainerTextLibraryCore>(Paths.textLocalizations + "/" + folder, Paths.textCore, false, true);
                if (core == null || core.hidden || optionLevels.ContainsKey(folder))
                    continue;
                AddOptionLevel(folder, core);
            }
        }

        private static void AddOptionLevel(string valueRaw, DataContainerTextLibraryCore core)
        {
            string name = core != null && !string.IsNullOrEmpty(core.name) ? core.name : valueRaw;
            optionLevels[valueRaw] = new OptionLevel { valueRaw = valueRaw, textCustom = name, textName = name };
        }

        public static void LoadLibrary()
        {
            var core = UtilitiesYAML.LoadDataFromFile<DataContainerTextLibraryCore>(Paths.textLibrary, Paths.textCore, true, true) ?? new DataContainerTextLibraryCore();
            library = new DataContainerTextLibrary { core = core };

            sectorsLibrary = UtilitiesYAML.LoadDecomposedDictionary<DataContainerTextSectorMain>(Paths.textLibrary + "/" + Paths.textSectors, true, true, false);
            foreach (var kvp in sectorsLibrary)
            {
                // The parent's core decides the processing, so the entries are processed again
                // once the parent is known.
                kvp.Value.parent = library;
                kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            Mods.ModManager.ProcessLocalizationEdits(languageLibrary, TryAddingTextToLibrary);
            OnTextChanged();
        }

        public static void SaveLibrary()
        {
            if (library == null)
            {
                Debug.LogWarning("Can't save the text library: it is not loaded");
                return;
            }

            library.core.OnBeforeSerialization();
            UtilitiesYAML.SaveDataToFile(Paths.textLibrary, Paths.textCore, library.core, true);
            UtilitiesYAML.SaveDecomposedDictionary(Paths.textLibrary + "/" + Paths.textSectors, sectorsLibrary, true, false, true);
        }

        private static void EnsureLibrary()
        {
            if (library == null)
                LoadLibrary();
        }

        public static void LoadLocalizationFromKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogWarning("Can't load localization: null or empty key");
                return;
            }

            string folder = Paths.textLocalizations + "/" + key;
            var core = UtilitiesYAML.LoadDataFromFile<DataContainerTextLibraryCore>(folder, Paths.textCore, true, true);
            if (core == null)
            {
                Debug.LogWarning($"Can't load localization {key}: no core file in {folder}");
                return;
            }

            localization = new DataContainerTextLocalization { core = core };
            sectorsLocalization = UtilitiesYAML.LoadDecomposedDictionary<DataContainerTextSectorLocalization>(folder + "/" + Paths.textSectors, true, true, false);
            foreach (var kvp in sectorsLocalization)
            {
                kvp.Value.parent = localization;
                kvp.Value.OnAfterDeserialization(kvp.Key);
            }

            Mods.ModManager.ProcessLocalizationEdits(key, (sectorKey, textKey, text) =>
            {
                if (sectorsLocalization.TryGetValue(sectorKey, out var sector) && sector.entries != null)
                    sector.entries[textKey] = new DataBlockTextEntryLocalization { text = text, textProcessed = text };
            });
            localizationKeyLast = key;
            Debug.Log($"Loaded localization {key} with {sectorsLocalization.Count} sectors");
            OnTextChanged();
        }

        /// <summary>
        /// Drops the loaded localization: text comes from the library again.
        /// </summary>
        public static void FlushLocalization()
        {
            localization = null;
            sectorsLocalization = new SortedDictionary<string, DataContainerTextSectorLocalization>();
            localizationKeyLast = null;
            OnTextChanged();
        }

        /// <summary> The loaded localization; null while the library's own language is used. </summary>
        public static DataContainerTextLocalization GetLocalizationData()
        {
            return localization;
        }

        public static DataContainerTextSectorMain GetLibrarySector(string sectorKey)
        {
            EnsureLibrary();
            if (string.IsNullOrEmpty(sectorKey))
                return null;
            return sectorsLibrary.TryGetValue(sectorKey, out var sector) ? sector : null;
        }

        /// <summary>
        /// The display text of an entry: localized when the localization has it, else from the
        /// library; empty when neither has it (reported once per entry). With replaceTagsInText,
        /// the input tags in it show the current bindings (see TextLibraryHelper.ReplaceTags).
        /// </summary>
        public static string GetText(string sectorKey, string textKey, bool replaceTagsInText = true)
        {
            EnsureLibrary();
            if (string.IsNullOrEmpty(sectorKey) || string.IsNullOrEmpty(textKey))
                return string.Empty;

            string text = null;
            if (localization != null && sectorsLocalization.TryGetValue(sectorKey, out var sectorLocalized) && sectorLocalized.entries != null &&
                sectorLocalized.entries.TryGetValue(textKey, out var entryLocalized) && entryLocalized != null && !string.IsNullOrEmpty(entryLocalized.textProcessed))
                text = entryLocalized.textProcessed;
            else if (sectorsLibrary.TryGetValue(sectorKey, out var sector) && sector.entries != null &&
                sector.entries.TryGetValue(textKey, out var entry) && entry != null)
                text = entry.textProcessed;

            if (text == null)
            {
                if (textsMissing.Add(sectorKey + "/" + textKey))
                    Debug.LogWarning($"Can't find text {sectorKey}/{textKey}");
                return string.Empty;
            }

            return replaceTagsInText ? TextLibraryHelper.ReplaceTags(text) : text;
        }

        /// <summary>
        /// The texts of the collection of the first sector whose collection carries the tag, in
        /// collection order; null when no sector has it.
        /// </summary>
        public static List<string> GetTextCollectionByTag(string tag)
        {
            EnsureLibrary();
            if (string.IsNullOrEmpty(tag))
                return null;

            foreach (var kvp in sectorsLibrary)
            {
                var collection = kvp.Value.collection;
                if (collection == null || collection.tags == null || collection.entries == null || !collection.tags.Contains(tag))
                    continue;

                var result = new List<string>(collection.entries.Count);
                foreach (var textKey in collection.entries)
                    result.Add(GetText(kvp.Key, textKey, false));
                return result;
            }
            return null;
        }

        /// <summary>
        /// Writes text into a library sector, creating the sector or entry when missing; the entry is
        /// marked final, so an export in progress keeps it.
        /// </summary>
        public static void TryAddingTextToLibrary(string sectorKey, string textKey, string text)
        {
            EnsureLibrary();
            if (string.IsNullOrEmpty(sectorKey) || string.IsNullOrEmpty(textKey))
            {
                Debug.LogWarning($"Can't add text to the library: null or empty sector ({sectorKey}) or key ({textKey})");
                return;
            }

            if (!sectorsLibrary.TryGetValue(sectorKey, out var sector))
            {
                sector = new DataContainerTextSectorMain { name = sectorKey, parent = library };
                sector.key = sectorKey;
                sectorsLibrary.Add(sectorKey, sector);
            }

            if (sector.entries == null)
                sector.entries = new SortedDictionary<string, DataBlockTextEntryMain>();

            if (!sector.entries.TryGetValue(textKey, out var entry) || entry == null)
            {
                entry = new DataBlockTextEntryMain();
                sector.entries[textKey] = entry;
            }

            entry.temp = false;
            entry.text = text ?? string.Empty;
            entry.OnAfterDeserialization(textKey, library.core != null && library.core.insertNewLines);
        }

        /// <summary>
        /// Labels showing library text; they are filled again whenever the text changes.
        /// </summary>
        public static void RegisterLabel(CILabel label)
        {
            if (label != null && !labels.Contains(label))
                labels.Add(label);
        }

        private static void OnTextChanged()
        {
            labels.RemoveAll(label => label == null);
            foreach (var label in labels.ToArray())
                label.ApplyLibraryValue();

            DataMultiLinkerUtility.ResolveTextInLoadedData();
        }
    }
}
