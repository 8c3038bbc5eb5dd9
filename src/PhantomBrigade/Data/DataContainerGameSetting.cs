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
        /// The base step runs first. Each group name is then looked up with its dictionary key, so
        /// "audio" reads "audio__header". A null dictionary is skipped, but a null group value
        /// would throw.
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
        /// <summary>
        /// Both default to true when the data omits them.
        /// </summary>
        public bool audioPaused = true;
        public bool backgroundUsed = true;
    }

    [Serializable]
    public class OptionLevel
    {
        [YamlIgnore]
        public string textName;
        
        /// <summary>
        /// textName is not saved; textCustom and valueRaw are.
        /// </summary>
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
