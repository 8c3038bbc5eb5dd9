using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerAssetPools : DataMultiLinker<DataContainerAssetPool>
    {
        /// <summary>
        /// Static, so every pool lookup reads the same debug switch and the key it applies to.
        /// </summary>
        public class Presentation
        {
            public static bool debug = false;
            public static string debugKey = string.Empty;
        }
    }
}
