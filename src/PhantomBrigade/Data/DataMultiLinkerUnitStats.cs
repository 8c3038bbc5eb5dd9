using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The library of unit stats, with the stats sorted for display and the keys of the stats
    /// shown as part outputs, rebuilt after every load. Text lives in the "unit_stats" sector.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitStats : DataMultiLinker<DataContainerUnitStat>
    {
        public static List<DataContainerUnitStat> dataSorted = new List<DataContainerUnitStat> ();
        public static List<string> keysMarkedAsOutputs = new List<string> ();

        public DataMultiLinkerUnitStats ()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "unit_stats");
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (dataType, OnAfterDeserialization);
        }

        public static void OnAfterDeserialization ()
        {
            dataSorted.Clear ();
            keysMarkedAsOutputs.Clear ();

            foreach (var kvp in data)
            {
                var stat = kvp.Value;
                if (stat == null)
                    continue;

                dataSorted.Add (stat);
                if (!string.IsNullOrEmpty (stat.uiIconOutput))
                    keysMarkedAsOutputs.Add (kvp.Key);
            }

            dataSorted.Sort ((x, y) => x.uiPriority.CompareTo (y.uiPriority));
        }
    }
}
