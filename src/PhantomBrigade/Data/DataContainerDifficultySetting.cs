using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One difficulty setting: how it is edited (mode), its default and range as raw strings, and
    /// its named levels.
    /// </summary>
    public class DataContainerDifficultySetting : DataContainerWithText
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
        public SortedDictionary<string, OptionLevelDifficulty> levels;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("ui_difficulty_settings", key + "__header", false);
            textDesc = DataManagerText.GetText ("ui_difficulty_settings", key + "__text", false);

            if (levels != null && levelsLocalized)
            {
                foreach (var kvp in levels)
                {
                    if (kvp.Value != null)
                        kvp.Value.textName = DataManagerText.GetText ("ui_difficulty_settings", key + "__level_" + kvp.Key, false);
                }
            }
        }
    }
}
