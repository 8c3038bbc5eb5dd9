/*
 * Holds how an overworld memory value is displayed, with a private helper that resolves its combat
 * color.
 */
using System;
using PhantomBrigade.Data.UI;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldMemoryUI
    {
        /// <summary>
        /// YamlIgnore keeps this field out of YAML serialization.
        /// </summary>
        [YamlIgnore]
        public string textName;
        public string suffix;
        
        public string combatColorOverride;
        public DataBlockVector2 combatDisplayRange;
        
        /// <summary>
        /// The "0.##" pattern shows at most two decimals and drops trailing zeros.
        /// </summary>
        public string format = "0.##";
        public float multiplier = 1;
        public bool showInEventOptions = true;

        Color GetColorOverride()
        {
            // A null or empty override falls back to opaque white.
            if (String.IsNullOrEmpty(combatColorOverride))
            {
                return new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                return DataHelperUI.GetColor(combatColorOverride);
            }
        }
    }
}
