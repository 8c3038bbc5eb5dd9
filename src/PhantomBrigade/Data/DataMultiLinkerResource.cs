using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerResource : DataMultiLinker<DataContainerResource>
    {
        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerResource()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerResource()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary> The resources by ascending priority, then key; rebuilt after every load. </summary>
        public static List<DataContainerResource> dataSorted = new List<DataContainerResource>();

        /// <summary>
        /// Per stat key, the resources a part yields from that stat when taken apart, with the yield
        /// per unit of the stat: gathered from each resource's statConversions after every load.
        /// </summary>
        public static Dictionary<string, List<DataMultiLinkerEquipmentLivery.ResourceConversionPath>> statsToResources =
            new Dictionary<string, List<DataMultiLinkerEquipmentLivery.ResourceConversionPath>>();

        public static void OnAfterDeserialization()
        {
            dataSorted.Clear();
            statsToResources.Clear();

            foreach (var kvp in data)
            {
                var resource = kvp.Value;
                if (resource == null)
                    continue;

                dataSorted.Add(resource);
                if (resource.statConversions == null)
                    continue;

                foreach (var conversion in resource.statConversions)
                {
                    if (!statsToResources.TryGetValue(conversion.Key, out var paths))
                    {
                        paths = new List<DataMultiLinkerEquipmentLivery.ResourceConversionPath>();
                        statsToResources.Add(conversion.Key, paths);
                    }
                    paths.Add(new DataMultiLinkerEquipmentLivery.ResourceConversionPath { resourceKey = kvp.Key, multiplier = conversion.Value });
                }
            }

            dataSorted.Sort((x, y) =>
            {
                int comparison = x.priority.CompareTo(y.priority);
                return comparison != 0 ? comparison : string.CompareOrdinal(x.key, y.key);
            });
        }
    }
}
