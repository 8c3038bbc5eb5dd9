/*
 * Describes virtual contents by count ranges and either a fixed key or a tag selection: resource
 * amounts, pilots, parts, subsystems and workshop projects. The count-based types share a min, max
 * and random triple, and ToStringCount prints a single number unless randomness is on and the
 * bounds differ. The copy constructors copy fields one by one and rebuild the tag dictionary, so a
 * copy's tags can be edited without changing the source. ToString gives a compact label, while
 * ToStringExpanded resolves tag selections against loaded data and lists the matching keys.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Resource amounts use their own amount fields and do not derive from DataBlockVirtualEntity,
    /// so they get no count formatting.
    /// </summary>
    [System.Serializable]
    public class DataBlockVirtualResource
    {
        public bool amountRandom;
        public int amountMin = 1;
        public int amountMax = 1;
    }

    [System.Serializable]
    public class DataBlockVirtualEntity
    {
        public bool countRandom;
        public int countMin = 1;
        public int countMax = 1;

        /// <summary>
        /// Prints only countMin when not random or when both bounds match. For example, random with
        /// 2 and 4 gives "2-4", while 3 and 3 gives "3". Bounds are printed as stored, so a max
        /// below the min is not reordered.
        /// </summary>
        public string ToStringCount() => !countRandom || countMax == countMin ? $"{countMin}" : $"{countMin}-{countMax}";
    }

    public class DataBlockVirtualPilots : DataBlockVirtualEntity
    {
        public string faction = "Phantoms";

        public DataBlockVirtualPilots() { }

        /// <summary>
        /// The faction and the count fields are taken from the source.
        /// </summary>
        public DataBlockVirtualPilots(DataBlockVirtualPilots source)
        {
            // The source is read without a null check, so passing null throws a
            // NullReferenceException.
            countMin = source.countMin;
            countMax = source.countMax;
            countRandom = source.countRandom;
            this.faction = source.faction;
        }
    }

    public class DataBlockVirtualParts : DataBlockVirtualEntity
    {
        private IEnumerable<string> GetQualityTableKeys => DataMultiLinker<DataContainerQualityTable>.data.Keys;
        /// <summary>
        /// Falls back to white when no quality table key is set or the key is not among the loaded
        /// tables; otherwise it uses that table's UI colour.
        /// </summary>
        private UnityEngine.Color GetQualityTableColor => !string.IsNullOrEmpty(qualityTableKey) && DataMultiLinker<DataContainerQualityTable>.data.TryGetValue(qualityTableKey, out DataContainerQualityTable table) ? table.uiColor : UnityEngine.Color.white;

        public int levelMin = 1;
        public int levelMax = 1;
        public bool levelRandom;

        public string qualityTableKey;

        public string preset;

        public bool tagsUsed = true;
        public SortedDictionary<string, bool> tags;

        /// <summary>
        /// With tags in use, the label shows the tag selection; otherwise it shows the fixed
        /// preset. For example, countMin 2 with countRandom off and preset "x" gives "X2: x".
        /// </summary>
        public override string ToString() => this.tagsUsed ? "X" + ToStringCount() + ": " + UtilityString.ToStringFormattedKeyValuePairs(this.tags, false) : "X" + ToStringCount() + ": " + this.preset;

        /// <summary>
        /// The expanded form searches all loaded part presets for keys matching the tags and hands
        /// the result to the formatter. The literal flags and 6 are passed on unchanged to
        /// GetKeysWithTags.
        /// </summary>
        public string ToStringExpanded(bool multiline = false, string linePrefix = null) => this.tagsUsed ?
            "[ff]" + ToStringCount() + " random:" + (multiline ? "\n" : " ") + UtilityString.ToStringFormatted(DataTagUtility.GetKeysWithTags(DataMultiLinker<DataContainerPartPreset>.data, this.tags, true, false, true, 6), multiline, null, true, linePrefix) :
            "[ff]" + ToStringCount() + " fixed: " + this.preset;

        public DataBlockVirtualParts()
        {
        }

        public DataBlockVirtualParts(DataBlockVirtualParts source)
        {
            countMin = source.countMin;
            countMax = source.countMax;
            countRandom = source.countRandom;
            levelMin = source.levelMin;
            levelMax = source.levelMax;
            levelRandom = source.levelRandom;
            preset = source.preset;
            tagsUsed = source.tagsUsed;
            // The tag dictionary exists only when tags are used, so copying a fixed-preset entry
            // leaves tags null even if the source still holds some.
            tags = tagsUsed ? new SortedDictionary<string, bool>() : null;
            qualityTableKey = source.qualityTableKey;
            // A source with tags enabled but null tags produces an empty dictionary rather than
            // null.
            if (tagsUsed && source.tags != null)
            {
                foreach (var selection in source.tags)
                {
                    // Keys come from an existing dictionary and so are unique, which means Add
                    // cannot throw on duplicates here.
                    this.tags.Add(selection.Key, selection.Value);
                }
            }
        }
    }

    public class DataBlockVirtualSubsystems : DataBlockVirtualEntity
    {
        public DataBlockRangeInt ratingRange;

        public string blueprint;

        public bool tagsUsed = true;
        public SortedDictionary<string, bool> tags;

        public override string ToString() => this.tagsUsed ? "X" + ToStringCount() + ": " + UtilityString.ToStringFormattedKeyValuePairs(this.tags, false) : "X" + ToStringCount() + ": " + this.blueprint;

        /// <summary>
        /// Works like the parts version, but resolves tags against subsystem data and brackets the
        /// list or blueprint between "[aa]" and "[ff]".
        /// </summary>
        public string ToStringExpanded(bool multiline = false, string linePrefix = null) => this.tagsUsed ?
            "[ff]" + ToStringCount() + " random:[aa]" + (multiline ? "\n" : " ") + UtilityString.ToStringFormatted(DataTagUtility.GetKeysWithTags(DataMultiLinker<DataContainerSubsystem>.data, this.tags, true, false, true, 6), multiline, null, true, linePrefix) + "[ff]" :
            "[ff]" + ToStringCount() + " fixed:[aa] " + this.blueprint + "[ff]";

        public DataBlockVirtualSubsystems()
        {
        }

        public DataBlockVirtualSubsystems(DataBlockVirtualSubsystems source)
        {
            countMin = source.countMin;
            countMax = source.countMax;
            countRandom = source.countRandom;
            blueprint = source.blueprint;
            tagsUsed = source.tagsUsed;
            tags = tagsUsed ? new SortedDictionary<string, bool>() : null;
            if (tagsUsed && source.tags != null)
            {
                foreach (var selection in source.tags)
                {
                    this.tags.Add(selection.Key, selection.Value);
                }
            }
        }
    }

    /// <summary>
    /// Workshop projects repeat the count fields and count formatting instead of deriving from
    /// DataBlockVirtualEntity. tagsUsed defaults to false and is hidden in the inspector, so a new
    /// entry reports its fixed key.
    /// </summary>
    public class DataBlockVirtualWorkshopProject
    {
        public int countMin = 1;
        public int countMax = 1;
        public bool countRandom;

        [HideInInspector]
        public bool tagsUsed;
        public string key;
        public SortedDictionary<string, bool> tags;

        public string ToStringCount() => !countRandom || countMax == countMin ? $"{countMin}" : $"{countMin}-{countMax}";

        public override string ToString() => this.tagsUsed ? "X" + ToStringCount() + ": " + UtilityString.ToStringFormattedKeyValuePairs(this.tags, false) : "X" + ToStringCount() + ": " + this.key;

        /// <summary>
        /// Tag selections are resolved against loaded workshop project data; fixed entries print
        /// the key.
        /// </summary>
        public string ToStringExpanded(bool multiline = false, string linePrefix = null) => this.tagsUsed ?
            "[ff]" + ToStringCount() + " random:" + (multiline ? "\n" : " ") + UtilityString.ToStringFormatted(DataTagUtility.GetKeysWithTags(DataMultiLinker<DataContainerWorkshopProject>.data, this.tags, true, false, true, 6), multiline, null, true, linePrefix) :
            "[ff]" + ToStringCount() + " fixed: " + this.key;
    }
}
