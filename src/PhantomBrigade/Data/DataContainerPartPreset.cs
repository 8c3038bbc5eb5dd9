using System.Collections.Generic;
using PhantomBrigade.Functions.Equipment;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A part preset: the sockets it fits, its tags and groups, its rating range, and the steps
    /// that generate the subsystems of a part from it. A preset may name parents: sockets and tags
    /// are merged over theirs, generation steps follow theirs, and the results are kept in the
    /// processed fields once the library is loaded.
    /// </summary>
    public class DataContainerPartPreset : DataContainer, IDataContainerTagged
    {
        /// <summary>
        /// The first preset read registers the processing of the whole library, which runs after
        /// every load of it.
        /// </summary>
        static DataContainerPartPreset ()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (typeof (DataContainerPartPreset), ProcessLibrary);
        }

        public bool hidden;
        public List<DataBlockPartPresetParent> parents;

        public string groupMainKey;
        public HashSet<string> groupFilterKeys;
        public DataBlockRangeInt ratingRange;

        public HashSet<string> sockets;
        public HashSet<string> tags;
        public List<DataBlockPartGenerationStep> genSteps;

        [YamlIgnore] public HashSet<string> socketsProcessed;
        [YamlIgnore] public HashSet<string> tagsProcessed;

        public HashSet<string> GetTags (bool processed) => processed ? tagsProcessed : tags;
        public bool IsHidden () => hidden;

        [YamlIgnore] public List<DataBlockPartGenerationStep> genStepsProcessed;

        /// <summary>
        /// Runs the generation steps whose checks pass for the rating, in order of priority as a
        /// part's creation does, and returns the generated layout as YAML text.
        /// </summary>
        public string GenerateToText (int rating, bool log)
        {
            var layout = UnitUtilities.GeneratePartLayout (this, rating, log);
            return UtilitiesYAML.SaveDataToString (layout);
        }

        private static void ProcessLibrary ()
        {
            var processed = new HashSet<string> ();
            foreach (var kvp in DataMultiLinker<DataContainerPartPreset>.data)
                ProcessRecursive (kvp.Value, processed, new HashSet<string> ());
        }

        private static void ProcessRecursive (DataContainerPartPreset entry, HashSet<string> processed, HashSet<string> chain)
        {
            if (entry == null || processed.Contains (entry.key))
                return;

            chain.Add (entry.key);
            entry.socketsProcessed = new HashSet<string> ();
            entry.tagsProcessed = new HashSet<string> ();
            entry.genStepsProcessed = new List<DataBlockPartGenerationStep> ();

            if (entry.parents != null)
            {
                foreach (var link in entry.parents)
                {
                    if (link == null || string.IsNullOrEmpty (link.key))
                        continue;

                    var parent = DataMultiLinker<DataContainerPartPreset>.GetEntry (link.key, false);
                    if (parent == null || chain.Contains (parent.key))
                    {
                        Debug.LogWarning ($"Part preset {entry.key} names a missing or looping parent {link.key}");
                        continue;
                    }

                    ProcessRecursive (parent, processed, chain);
                    link.hierarchy = parent.key;
                    entry.socketsProcessed.UnionWith (parent.socketsProcessed);
                    entry.tagsProcessed.UnionWith (parent.tagsProcessed);
                    entry.genStepsProcessed.AddRange (parent.genStepsProcessed);
                }
            }

            if (entry.sockets != null)
                entry.socketsProcessed.UnionWith (entry.sockets);
            if (entry.tags != null)
                entry.tagsProcessed.UnionWith (entry.tags);
            if (entry.genSteps != null)
                entry.genStepsProcessed.AddRange (entry.genSteps);

            processed.Add (entry.key);
        }
    }
}
