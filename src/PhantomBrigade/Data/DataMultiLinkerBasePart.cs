using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerBasePart : DataMultiLinker<DataContainerBasePart>
    {
        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerBasePart()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerBasePart()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// Keys of the base parts every campaign has installed; rebuilt after every load.
        /// </summary>
        public static List<string> dataKeysPreinstalled = new List<string>();

        public static void OnAfterDeserialization()
        {
            dataKeysPreinstalled.Clear();
            foreach (var kvp in data)
            {
                if (kvp.Value != null && kvp.Value.preinstalled)
                    dataKeysPreinstalled.Add(kvp.Key);
            }
        }
    }
}
