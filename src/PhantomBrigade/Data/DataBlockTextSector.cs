using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockTextSectorColumnInfo
    {
        public string suffix;

        /// <summary> Display name of the unit in the editor. </summary>
        public string suffixDisplayName;

        /// <summary>
        /// The export relies on suffix never being null or empty, which this check and message
        /// describe.
        /// </summary>
        private bool IsStringValid(string input) { return !string.IsNullOrEmpty(input); }
        private string invalidMessage = "This field should never be null or empty to ensure correct export";
    }

    [Serializable]
    public class DataBlockTextSectorSplitInfo
    {
        /// <summary> Display name of the split in the editor. </summary>
        public string displayName;
        
        public string prefix;

        /// <summary>
        /// The same non-empty rule applies to prefix, which the export depends on.
        /// </summary>
        private bool IsStringValid(string input) { return !string.IsNullOrEmpty(input); }
        private string invalidMessage = "This field should never be null or empty to ensure correct export";
    }

    [Serializable]
    public class DataBlockTextSectorSuffixInfo
    {
        public string suffix;
        [TextArea]
        public string info;
    }
}
