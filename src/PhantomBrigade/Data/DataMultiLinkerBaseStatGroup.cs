using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerBaseStatGroup : DataMultiLinker<DataContainerBaseStatGroup>
    {
        /// <summary> The group of base stats that name no group of their own. </summary>
        private const string groupOther = "z_other";

        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerBaseStatGroup()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerBaseStatGroup()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// The base stats per group key, groups and stats in key order; each group's children hold
        /// the keys of its stats. Rebuilt after every load.
        /// </summary>
        public static SortedDictionary<string, List<DataContainerBaseStat>> dataSortedByGroup = new SortedDictionary<string, List<DataContainerBaseStat>>();

        public static void OnAfterDeserialization()
        {
            dataSortedByGroup.Clear();
            foreach (var kvp in data)
            {
                if (kvp.Value != null)
                    kvp.Value.children = new List<string>();
            }

            foreach (var kvp in DataMultiLinker<DataContainerBaseStat>.data)
            {
                var stat = kvp.Value;
                if (stat == null)
                    continue;

                string groupKey = string.IsNullOrEmpty(stat.group) ? groupOther : stat.group;
                if (!dataSortedByGroup.TryGetValue(groupKey, out var stats))
                {
                    stats = new List<DataContainerBaseStat>();
                    dataSortedByGroup.Add(groupKey, stats);
                }
                stats.Add(stat);

                var group = GetEntry(groupKey, false);
                if (group != null)
                    group.children.Add(kvp.Key);
            }
        }
    }
}
