using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Sorted views of the unit stats (the entries of DataMultiLinkerUnitStat).
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitStats : DataMultiLinker<DataContainerUnitStat>
    {
        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerUnitStats()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerUnitStats()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary> The stats by ascending priority, then key; rebuilt after every load. </summary>
        public static List<DataContainerUnitStat> dataSorted = new List<DataContainerUnitStat>();

        /// <summary> Keys of the stats a part shows as its outputs, in the order of dataSorted. </summary>
        public static List<string> keysMarkedAsOutputs = new List<string>();

        public static void OnAfterDeserialization()
        {
            dataSorted.Clear();
            keysMarkedAsOutputs.Clear();

            foreach (var kvp in data)
            {
                if (kvp.Value != null)
                    dataSorted.Add(kvp.Value);
            }

            dataSorted.Sort((x, y) =>
            {
                int comparison = x.priority.CompareTo(y.priority);
                return comparison != 0 ? comparison : string.CompareOrdinal(x.key, y.key);
            });

            foreach (var stat in dataSorted)
            {
                if (stat.output)
                    keysMarkedAsOutputs.Add(stat.key);
            }
        }
    }
}
