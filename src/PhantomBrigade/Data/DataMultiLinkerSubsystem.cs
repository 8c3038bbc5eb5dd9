using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The library of subsystem blueprints. After loading, every blueprint is processed over its
    /// parent chain; text lives in the "equipment_subsystems" sector.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerSubsystem : DataMultiLinker<DataContainerSubsystem>
    {
        public DataMultiLinkerSubsystem ()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "equipment_subsystems");
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (dataType, OnAfterDeserialization);
        }

        public static void OnAfterDeserialization ()
        {
            var processed = new HashSet<string> ();
            foreach (var kvp in data)
                ProcessRecursive (kvp.Value, processed, new HashSet<string> ());
        }

        /// <summary>
        /// Processes one blueprint again after its parent, e.g. after it was edited.
        /// </summary>
        public static void ProcessRelated (DataContainerSubsystem entry)
        {
            if (entry == null)
                return;
            var parent = !string.IsNullOrEmpty (entry.parent) ? GetEntry (entry.parent, false) : null;
            entry.ProcessFromParent (parent != null && parent != entry ? parent : null);
        }

        private static void ProcessRecursive (DataContainerSubsystem entry, HashSet<string> processed, HashSet<string> chain)
        {
            if (entry == null || processed.Contains (entry.key))
                return;

            // A parent chain that loops back is cut where it closes.
            chain.Add (entry.key);
            DataContainerSubsystem parent = null;
            if (!string.IsNullOrEmpty (entry.parent))
            {
                parent = GetEntry (entry.parent, false);
                if (parent == null)
                    Debug.LogWarning ($"Subsystem {entry.key} names a missing parent {entry.parent}");
                else if (chain.Contains (parent.key))
                {
                    Debug.LogWarning ($"Subsystem {entry.key} has a parent loop through {entry.parent}");
                    parent = null;
                }
                else
                    ProcessRecursive (parent, processed, chain);
            }

            entry.ProcessFromParent (parent);
            processed.Add (entry.key);
        }
    }
}
