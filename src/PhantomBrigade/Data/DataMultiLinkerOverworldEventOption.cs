using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldEventOption : DataMultiLinker<DataContainerOverworldEventOption>
    {
        /// <summary>
        /// Reading the list below loads the library first, which fills it.
        /// </summary>
        static DataMultiLinkerOverworldEventOption()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerOverworldEventOption()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// The options offered in every event step besides the step's own (those marked injected),
        /// in key order; rebuilt after every load.
        /// </summary>
        public static List<DataContainerOverworldEventOption> optionsInjected = new List<DataContainerOverworldEventOption>();

        public static void OnAfterDeserialization()
        {
            optionsInjected.Clear();
            foreach (var kvp in data)
            {
                if (kvp.Value != null && kvp.Value.injected)
                    optionsInjected.Add(kvp.Value);
            }
        }
    }
}
