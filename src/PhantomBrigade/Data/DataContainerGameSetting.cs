/*
 * Defines game option data: global option groups, and per-option containers with their levels and
 * section headers. Display text is never read from YAML. Group names are looked up in
 * OnAfterDeserialization, and option, header and level texts in ResolveText. Each key is built
 * from the dictionary key or the container key plus a suffix. Defaults, bounds and level values
 * are kept as raw strings.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerGameSettingGlobals : DataContainerUnique
    {
        public Dictionary<string, DataBlockOptionGroup> groups;

        /// <summary>
        /// Runs the base step first, then names each group from ui_setting_groups by its dictionary
        /// key; key "audio" reads "audio__header". textDesc is not set here.
        /// </summary>
        public override void OnAfterDeserialization()
        {
            base.OnAfterDeserialization();

            if (groups != null)
            {
                foreach (var kvp in groups)
                {
                    string k = kvp.Key;
                    var v = kvp.Value;
                    v.textName = DataManagerText.GetText("ui_setting_groups", k + "__header", false);
                }
            }
        }
    }

    [Serializable]
    public class DataBlockOptionGroup
    {
        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        [TextArea]
        public string textDesc;
        
        public string icon;
        public bool audioPaused = true;
        public bool backgroundUsed = true;
    }

    /// <summary>
    /// OptionLevel and OptionLevelDifficulty carry the same fields: textName is looked up from
    /// text, textCustom is authored, and valueRaw holds the level's value as a string.
    /// </summary>
    [Serializable]
    public class OptionLevel
    {
        [YamlIgnore]
        public string textName;
        
        public string textCustom;
        
        public string valueRaw;
    }
    
    [Serializable]
    public class OptionLevelDifficulty
    {
        [YamlIgnore]
        public string textName;
        
        public string textCustom;
        
        public string valueRaw;
    }

    public class DataBlockGameSettingHeader
    {
        [YamlIgnore]
        public string textHeader;
    }
}

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One game option: how it is edited (mode), its default and range as raw strings, and its
    /// named levels. upgrades maps values of older option files to current ones.
    /// </summary>
    public class DataContainerGameSetting : DataContainerWithText
    {
        public string group;
        public int priority;
        public bool hidden;
        public bool instant;
        public SettingMode mode;

        public string valueDefault;
        public string valueMin;
        public string valueMax;
        public string valueFormat;
        public string valueSuffix;
        public float valueVisualMultiplier = 1f;

        /// <summary>
        /// With levelsLocalized, level names come from the text; otherwise each level shows its
        /// textCustom. levelsUsedForUI and levelsUsedForInput make the levels the selectable values.
        /// </summary>
        public bool levelsLocalized;
        public bool levelsUsedForUI;
        public bool levelsUsedForInput;
        /// <summary>
        /// SortedDictionary keeps the levels ordered by string key with the default comparer, so
        /// level "10" comes before level "2".
        /// </summary>
        public SortedDictionary<string, OptionLevel> levels;
        public Dictionary<string, string> upgrades;
        public DataBlockGameSettingHeader header;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        /// <summary>
        /// For key "fov" the lookups read "fov__header", "fov__text" and "fov__section", and a
        /// level keyed "1" reads "fov__level_1".
        /// </summary>
        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("ui_settings", key + "__header", false);
            textDesc = DataManagerText.GetText ("ui_settings", key + "__text", false);

            if (header != null)
                header.textHeader = DataManagerText.GetText ("ui_settings", key + "__section", false);

            // When levelsLocalized is false, or levels is null, each level's textName is left
            // untouched.
            if (levels != null && levelsLocalized)
            {
                foreach (var kvp in levels)
                {
                    if (kvp.Value != null)
                        kvp.Value.textName = DataManagerText.GetText ("ui_settings", key + "__level_" + kvp.Key, false);
                }
            }
        }
    }
}
