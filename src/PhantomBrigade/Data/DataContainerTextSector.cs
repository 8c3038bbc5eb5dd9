/*
 * Defines the two sector containers, one for main text and one for localized text, each holding a
 * sorted dictionary of entries keyed by text key. Serialization hooks walk the entries in key
 * order, skipping null values: before saving, each entry cleans its own text; after loading,
 * textProcessed is rebuilt using settings from the parent library's core. The parent reference is
 * excluded from YAML, so it must be assigned before OnAfterDeserialization runs, or the core
 * settings fall back to false. Both containers also format a stored sync time for display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerTextSectorMain : DataContainer
    {
        [HideInInspector]
        [YamlIgnore]
        public DataContainerTextLibrary parent;

        [YamlIgnore]
        public string timeSinceSync
        {
            get
            {
                // timeLastSync is stored in whole seconds and scaled to ticks from 0001-01-01; for
                // example a stored value of 90 gives 0001-01-01 00:01:30. The elapsed span is
                // taken against UtcNow.
                DateTime dateTime = new DateTime(timeLastSync * TimeSpan.TicksPerSecond);
                TimeSpan timeSpan = DateTime.UtcNow - dateTime;
                // Hour and minute are not zero-padded, so 09:05 prints as "9:5".
                string timeString = $"{dateTime.Year:0000}-{dateTime.Month:00}-{dateTime.Day:00}, {dateTime.Hour}:{dateTime.Minute} — {timeSpan.Days}d, {timeSpan.Hours}h, {timeSpan.Minutes}m ago";
                return timeString;
            }
        }

        // Format and export

        [HideInInspector]
        public long timeLastSync;

        /// <summary> Tells us if there's localized text for this sector. </summary>
        public bool localized;
        
        public TextSectorExportMode exportMode;

        /// <summary> Sector name used for export path and display purposes. </summary>
        public string name;
        [TextArea]
        public string description;
        public List<DataBlockTextSectorSplitInfo> splits = new List<DataBlockTextSectorSplitInfo>();

        public DataBlockTextCollectionLibrary collection;
        /// <summary>
        /// Iteration follows the default string comparer's key order, so both serialization hooks
        /// visit entries in the same order every time.
        /// </summary>
        public SortedDictionary<string, DataBlockTextEntryMain> entries = new SortedDictionary<string, DataBlockTextEntryMain>();

        [YamlIgnore]
        private SortedDictionary<string, DataBlockTextEntryMain> entriesTempInternal = new SortedDictionary<string, DataBlockTextEntryMain>();

        [YamlIgnore]
        private SortedDictionary<string, DataBlockTextEntryMain> entriesTemp
        {
            get
            {
                // The same backing dictionary is cleared and refilled on every read, so a result
                // held from an earlier read changes when the property is read again.
                entriesTempInternal.Clear();

                if (entries != null)
                {
                    foreach (var kvp in entries)
                    {
                        if (kvp.Value.temp)
                        {
                            entriesTempInternal.Add(kvp.Key, kvp.Value);
                        }
                    }
                }

                return entriesTempInternal;
            }
            set
            {
                entriesTempInternal = value;
            }
        }

        /// <summary>
        /// Each non-null entry cleans its own text, and its key is passed along for the warning
        /// message.
        /// </summary>
        public override void OnBeforeSerialization()
        {
            if (entries == null) return;
            foreach (var kvp in entries)
            {
                var entry = kvp.Value;
                if (entry == null)
                {
                    continue;
                }
                entry.OnBeforeSerialization(kvp.Key);
            }
        }

        public override void OnAfterDeserialization(string key)
        {
            base.OnAfterDeserialization(key);

            if (entries != null)
            {
                // If the parent or its core is absent, newline insertion is off.
                bool insertNewlines = parent != null && parent.core != null && parent.core.insertNewLines;

                foreach (var kvp in entries)
                {
                    var entry = kvp.Value;
                    if (entry == null)
                    {
                        continue;
                    }

                    entry.OnAfterDeserialization(kvp.Key, insertNewlines);
                }
            }
        }

        private void MarkAllTemporary() { Mark(true); }

        private void MarkAllFinal() { Mark(false); }

        /// <summary>
        /// Sets the flag on every non-null entry, which decides which entries the entriesTemp view
        /// returns.
        /// </summary>
        private void Mark(bool temp)
        {
            if (entries == null) return;
            foreach (var kvp in entries)
            {
                var entry = kvp.Value;
                if (entry == null)
                {
                    continue;
                }
                entry.temp = temp;
            }
        }
    }

    /// <summary>
    /// Unlike the main sector, this container builds textProcessed for each entry inline instead of
    /// delegating to the entry.
    /// </summary>
    [Serializable]
    public class DataContainerTextSectorLocalization : DataContainer
    {
        [HideInInspector]
        public long timeLastSync;

        [YamlIgnore]
        public string timeSinceSync
        {
            get
            {
                DateTime dateTime = new DateTime(timeLastSync * TimeSpan.TicksPerSecond);
                TimeSpan timeSpan = DateTime.UtcNow - dateTime;
                string timeString = $"{dateTime.Year:0000}-{dateTime.Month:00}-{dateTime.Day:00}, {dateTime.Hour}:{dateTime.Minute} — {timeSpan.Days}d, {timeSpan.Hours}h, {timeSpan.Minutes}m ago";
                return timeString;
            }
        }

        [HideInInspector, YamlIgnore]
        public DataContainerTextLocalization parent;
        
        public DataBlockTextCollectionLocalized collection;
        public SortedDictionary<string, DataBlockTextEntryLocalization> entries = new SortedDictionary<string, DataBlockTextEntryLocalization>();

        public override void OnBeforeSerialization()
        {
            if (entries == null) return;
            foreach (var kvp in entries)
            {
                var entry = kvp.Value;
                if (entry == null)
                {
                    continue;
                }
                entry.OnBeforeSerialization(kvp.Key);
            }
        }

        public override void OnAfterDeserialization(string key)
        {
            base.OnAfterDeserialization(key);

            if (entries != null)
            {
                // Without a core, allowItalic is false, so italic tags are stripped by default.
                bool hasCore = parent != null && parent.core != null;
                bool insertNewlines = hasCore && parent.core.insertNewLines;
                bool allowItalic = hasCore && parent.core.allowItalic;

                foreach (var kvp in entries)
                {
                    var entry = kvp.Value;
                    if (entry == null)
                    {
                        continue;
                    }

                    // Empty or null text is cleared and skips further processing.
                    if (string.IsNullOrEmpty(entry.text))
                    {
                        entry.textProcessed = string.Empty;
                        continue;
                    }

                    entry.textProcessed = entry.text;

                    // Newlines are inserted before tags are removed, so insertion sees the text
                    // with its [i] markers still present.
                    if (insertNewlines)
                    {
                        entry.textProcessed = TextLibraryHelper.FindAndInsertNewlines(entry.textProcessed);
                    }

                    // Removes only the literal markers; for example "[i]Stop[/i] now" becomes
                    // "Stop now".
                    if (!allowItalic)
                    {
                        entry.textProcessed = entry.textProcessed.Replace("[i]", string.Empty);
                        entry.textProcessed = entry.textProcessed.Replace("[/i]", string.Empty);
                    }
                }
            }
        }
    }
}
