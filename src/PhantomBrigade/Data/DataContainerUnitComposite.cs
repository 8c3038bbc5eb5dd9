using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A composite unit built of several units (a root and its limbs): its core movement, layout,
    /// interface texts, events and director. A composite may name parents: every block it leaves
    /// out is taken from the first parent that has it, and the results are kept in the processed
    /// fields once the library is loaded.
    /// </summary>
    public class DataContainerUnitComposite : DataContainerWithText
    {
        /// <summary>
        /// The first composite read registers the processing of the whole library, which runs
        /// after every load of it.
        /// </summary>
        static DataContainerUnitComposite ()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (typeof (DataContainerUnitComposite), ProcessLibrary);
        }

        public List<DataBlockUnitCompositeParent> parents;

        public DataBlockUnitCompositeCore core;
        public DataBlockUnitCompositeLayout layout;
        public DataBlockUnitCompositeUI ui;
        public DataBlockUnitCompositeEvents events;
        public DataBlockUnitCompositeDirector director;

        [YamlIgnore] public DataBlockUnitCompositeCore coreProcessed;
        [YamlIgnore] public DataBlockUnitCompositeLayout layoutProcessed;
        [YamlIgnore] public DataBlockUnitCompositeUI uiProcessed;
        [YamlIgnore] public DataBlockUnitCompositeEvents eventsProcessed;
        [YamlIgnore] public DataBlockUnitCompositeDirector directorProcessed;

        public override void ResolveText ()
        {
            if (ui == null)
                return;
            if (ui.textName != null)
                ui.textName.s = DataManagerText.GetText ("unit_composites", key + "__name", false);
            if (ui.textType != null)
                ui.textType.s = DataManagerText.GetText ("unit_composites", key + "__type", false);
        }

        private static void ProcessLibrary ()
        {
            var processed = new HashSet<string> ();
            foreach (var kvp in DataMultiLinker<DataContainerUnitComposite>.data)
                ProcessRecursive (kvp.Value, processed, new HashSet<string> ());
        }

        private static void ProcessRecursive (DataContainerUnitComposite entry, HashSet<string> processed, HashSet<string> chain)
        {
            if (entry == null || processed.Contains (entry.key))
                return;

            chain.Add (entry.key);
            entry.coreProcessed = entry.core;
            entry.layoutProcessed = entry.layout;
            entry.uiProcessed = entry.ui;
            entry.eventsProcessed = entry.events;
            entry.directorProcessed = entry.director;

            if (entry.parents != null)
            {
                foreach (var link in entry.parents)
                {
                    if (link == null || string.IsNullOrEmpty (link.key))
                        continue;

                    var parent = DataMultiLinker<DataContainerUnitComposite>.GetEntry (link.key, false);
                    if (parent == null || chain.Contains (parent.key))
                    {
                        Debug.LogWarning ($"Unit composite {entry.key} names a missing or looping parent {link.key}");
                        continue;
                    }

                    ProcessRecursive (parent, processed, chain);
                    link.hierarchy = parent.key;
                    entry.coreProcessed ??= parent.coreProcessed;
                    entry.layoutProcessed ??= parent.layoutProcessed;
                    entry.uiProcessed ??= parent.uiProcessed;
                    entry.eventsProcessed ??= parent.eventsProcessed;
                    entry.directorProcessed ??= parent.directorProcessed;
                }
            }

            if (entry.layout != null)
                entry.layout.parent = entry;
            entry.directorProcessed?.UpdateNodeData ();
            processed.Add (entry.key);
        }
    }
}
