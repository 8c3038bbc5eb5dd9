using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerInputAction : DataMultiLinker<DataContainerInputAction>
    {
        /// <summary>
        /// Reading the collections below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerInputAction()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerInputAction()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// The actions per group key, each list by ascending priority then key, and the group keys
        /// in order; rebuilt after every load. Actions without a group are left out.
        /// </summary>
        public static Dictionary<string, List<DataContainerInputAction>> dataPerGroup = new Dictionary<string, List<DataContainerInputAction>>();
        public static List<string> dataGroupKeysSorted = new List<string>();

        public static void OnAfterDeserialization()
        {
            dataPerGroup.Clear();
            dataGroupKeysSorted.Clear();

            foreach (var kvp in data)
            {
                var action = kvp.Value;
                if (action == null || string.IsNullOrEmpty(action.group))
                    continue;

                if (!dataPerGroup.TryGetValue(action.group, out var actions))
                {
                    actions = new List<DataContainerInputAction>();
                    dataPerGroup.Add(action.group, actions);
                    dataGroupKeysSorted.Add(action.group);
                }
                actions.Add(action);
            }

            foreach (var kvp in dataPerGroup)
            {
                kvp.Value.Sort((x, y) =>
                {
                    int comparison = x.priority.CompareTo(y.priority);
                    return comparison != 0 ? comparison : string.CompareOrdinal(x.key, y.key);
                });
            }
            dataGroupKeysSorted.Sort(string.CompareOrdinal);
        }
    }
}
