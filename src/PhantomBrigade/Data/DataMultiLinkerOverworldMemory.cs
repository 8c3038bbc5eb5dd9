using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldMemory : DataMultiLinker<DataContainerOverworldMemory>
    {
        /// <summary>
        /// Reading the set below loads the library first, which fills it.
        /// </summary>
        static DataMultiLinkerOverworldMemory()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerOverworldMemory()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// Keys of the memory values kept when the world is generated again (those marked
        /// persistedOnGeneration); the rest are pruned. Rebuilt after every load.
        /// </summary>
        public static HashSet<string> keysPersistedOnGeneration = new HashSet<string>();

        public static void OnAfterDeserialization()
        {
            keysPersistedOnGeneration.Clear();
            foreach (var kvp in data)
            {
                if (kvp.Value != null && kvp.Value.persistedOnGeneration)
                    keysPersistedOnGeneration.Add(kvp.Key);
            }
        }
    }
}
