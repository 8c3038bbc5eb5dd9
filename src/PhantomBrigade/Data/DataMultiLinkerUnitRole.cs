using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitRole : DataMultiLinker<DataContainerUnitRole>
    {
        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerUnitRole()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerUnitRole()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// Keys of the roles the player can pick, in key order (hidden roles left out); rebuilt after
        /// every load.
        /// </summary>
        public static List<string> dataKeysSelectable = new List<string>();

        public static void OnAfterDeserialization()
        {
            dataKeysSelectable.Clear();
            foreach (var kvp in data)
            {
                if (kvp.Value != null && !kvp.Value.hidden)
                    dataKeysSelectable.Add(kvp.Key);
            }
        }
    }
}
