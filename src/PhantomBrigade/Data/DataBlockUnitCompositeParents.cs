using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockUnitCompositeParent
    {
        public string key;

        /// <summary>
        /// Not read from or written to YAML, so a loaded entry has no hierarchy until something
        /// fills it in.
        /// </summary>
        [YamlIgnore]
        [HideInInspector]
        public string hierarchy;

        /// <summary>
        /// Returns empty text while the part preset showHierarchy flag is off, hiding the value
        /// without clearing it.
        /// </summary>
        [HideInInspector]
        [YamlIgnore]
        private string hierarchyProperty
        {
            get
            {
                if (!DataMultiLinkerPartPreset.Presentation.showHierarchy)
                    return string.Empty;

                return hierarchy;
            }
        }
    }

    // Collection of data blocks for body-related UI
    public class DataBlockUnitCompositeUI
    {
        // Name (shown as static template text but stored as expression for consistency)
        public DataBlockStringNonSerialized textName = null;

        // Type (shown as static template text but stored as expression for consistency)
        public DataBlockStringNonSerialized textType = null;
    }

    
}
