/*
 * Linker for DataContainerCombatBiome that, after each deserialization, hands the loaded data
 * together with a static tag set and tag map to DataTagUtility.RegisterTags. The constructor
 * registers that callback, and the static constructor loads the data.
 */
using System.Collections.Generic;
using FilterMode = UnityEngine.FilterMode;
using TextureWrapMode = UnityEngine.TextureWrapMode;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatBiome : DataMultiLinker <DataContainerCombatBiome>
    {
        /// <summary>
        /// Reading the collections this linker derives loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerCombatBiome()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerCombatBiome()
        {
            // The callback is static, so every instance registers the same method, and it updates
            // the shared collections.
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }
        public static void OnAfterDeserialization()
        {
            DataTagUtility.RegisterTags(data, ref tags, ref tagsMap);
        }

        /// <summary>
        /// Static, so all instances share it; only OnAfterDeserialization passes it to
        /// RegisterTags.
        /// </summary>
        public static HashSet<string> tags = new HashSet<string>();
        public static Dictionary<string, HashSet<string>> tagsMap = new Dictionary<string, HashSet<string>>();

        public class Presentation
        {
            /// <summary>
            /// Static flag shared by all Presentation instances; it starts false.
            /// </summary>
            public static bool showTagCollections = false;
        }

        public Presentation presentation = new Presentation();
    }
}
