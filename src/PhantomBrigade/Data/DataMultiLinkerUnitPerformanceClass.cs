using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerUnitPerformanceClass : DataMultiLinker<DataContainerUnitPerformanceClass>
    {
        private const string groupWeight = "weight";
        private const string groupSpeed = "speed";
        private const string groupDash = "dash";

        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerUnitPerformanceClass()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerUnitPerformanceClass()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// The classes of each group (mass, speed, dash distance) by ascending threshold; the
        /// index of a weight class is its place here. Rebuilt after every load.
        /// </summary>
        public static List<DataContainerUnitPerformanceClass> classesWeight = new List<DataContainerUnitPerformanceClass>();
        public static List<DataContainerUnitPerformanceClass> classesSpeed = new List<DataContainerUnitPerformanceClass>();
        public static List<DataContainerUnitPerformanceClass> classesDash = new List<DataContainerUnitPerformanceClass>();

        public static void OnAfterDeserialization()
        {
            classesWeight.Clear();
            classesSpeed.Clear();
            classesDash.Clear();

            foreach (var kvp in data)
            {
                var entry = kvp.Value;
                if (entry == null)
                    continue;

                if (entry.group == groupWeight)
                    classesWeight.Add(entry);
                else if (entry.group == groupSpeed)
                    classesSpeed.Add(entry);
                else if (entry.group == groupDash)
                    classesDash.Add(entry);
            }

            classesWeight.Sort((x, y) => x.threshold.CompareTo(y.threshold));
            classesSpeed.Sort((x, y) => x.threshold.CompareTo(y.threshold));
            classesDash.Sort((x, y) => x.threshold.CompareTo(y.threshold));
        }

        /// <summary>
        /// The class with the highest threshold the value reaches, or the lowest class when it reaches
        /// none; null for an empty list.
        /// </summary>
        public static DataContainerUnitPerformanceClass GetPerformanceClass(List<DataContainerUnitPerformanceClass> classes, float value)
        {
            if (classes == null || classes.Count == 0)
                return null;

            var result = classes[0];
            for (int i = 1; i < classes.Count; i++)
            {
                if (value >= classes[i].threshold)
                    result = classes[i];
                else
                    break;
            }
            return result;
        }
    }
}
