/*
 * Holds a subsystem blueprint and resolves inheritance between blueprints once the library is
 * loaded. A static registration hooks ProcessLibrary into loading. ProcessLibrary walks every
 * entry and recurses to each parent before its child, so ProcessFromParent always sees a filled
 * parent, while a shared set keeps any entry from being processed twice. ResolveText fills only
 * the blueprint's own text blocks, which processed text of descendants may share.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A subsystem blueprint. A blueprint may name a parent: every block it leaves out is taken from
    /// the parent, tags and stats are merged over the parent's, and the results are kept in the
    /// processed fields once the library is loaded.
    /// </summary>
    public class DataContainerSubsystem : DataContainerWithText, IDataContainerTagged
    {
        /// <summary>
        /// The first blueprint read registers the processing of the whole library, which runs
        /// after every load of it.
        /// </summary>
        static DataContainerSubsystem ()
        {
            // C# runs this static constructor before the first instance is made or a static member
            // is used, so the hook is registered only once the type has been touched.
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (typeof (DataContainerSubsystem), ProcessLibrary);
        }

        private static void ProcessLibrary ()
        {
            // Shared by the whole pass, so an entry already reached as a parent is not processed
            // again when the loop reaches it directly.
            var processed = new HashSet<string> ();
            foreach (var kvp in DataMultiLinker<DataContainerSubsystem>.data)
                ProcessRecursive (kvp.Value, processed, new HashSet<string> ());
        }

        private static void ProcessRecursive (DataContainerSubsystem entry, HashSet<string> processed, HashSet<string> chain)
        {
            if (entry == null || processed.Contains (entry.key))
                return;

            // A parent chain that loops back is cut where it closes.
            chain.Add (entry.key);
            // Stays null for a root, a missing parent or a loop, and in each case the entry is
            // processed as if it had no parent.
            DataContainerSubsystem parentEntry = null;
            if (!string.IsNullOrEmpty (entry.parent))
            {
                parentEntry = DataMultiLinker<DataContainerSubsystem>.GetEntry (entry.parent, false);
                if (parentEntry == null)
                    Debug.LogWarning ($"Subsystem {entry.key} names a missing parent {entry.parent}");
                else if (chain.Contains (parentEntry.key))
                {
                    // Example: A names B and B names A. Processing A puts A in the chain and
                    // recurses to B; B finds A in the chain, drops its parent and is processed
                    // alone, then A inherits from B.
                    Debug.LogWarning ($"Subsystem {entry.key} has a parent loop through {entry.parent}");
                    parentEntry = null;
                }
                else
                    ProcessRecursive (parentEntry, processed, chain);
            }

            // The parent was processed either by the recursive call above or earlier in the pass,
            // so its processed fields are already set when this reads them.
            entry.ProcessFromParent (parentEntry);
            processed.Add (entry.key);
        }

        public string parent;
        public bool hidden;
        public int rating = 1;
        public HashSet<string> groupFilterKeys;

        public DataBlockStringNonSerialized textName;
        public DataBlockStringNonSerializedLong textDesc;

        public HashSet<string> tags;
        public HashSet<string> hardpoints;
        public SortedDictionary<string, DataBlockSubsystemStat> stats;
        public DataBlockPartCustom custom;
        public List<string> visuals;
        public Dictionary<string, DataBlockSubsystemAttachment> attachments;
        public DataBlockSubsystemActivation_V2 activation;
        public DataBlockSubsystemProjectile_V2 projectile;
        public DataBlockSubsystemBeam_V2 beam;
        public DataBlockSubsystemFunctions functions;

        [YamlIgnore] public DataBlockStringNonSerialized textNameProcessed;
        [YamlIgnore] public DataBlockStringNonSerializedLong textDescProcessed;
        [YamlIgnore] public HashSet<string> tagsProcessed;

        public HashSet<string> GetTags (bool processed) => processed ? tagsProcessed : tags;
        public bool IsHidden () => hidden;

        [YamlIgnore] public List<string> hardpointsProcessed;
        [YamlIgnore] public SortedDictionary<string, DataBlockSubsystemStat> statsProcessed;
        [YamlIgnore] public DataBlockPartCustom customProcessed;
        [YamlIgnore] public List<string> visualsProcessed;
        [YamlIgnore] public Dictionary<string, DataBlockSubsystemAttachment> attachmentsProcessed;
        [YamlIgnore] public DataBlockSubsystemActivation_V2 activationProcessed;
        [YamlIgnore] public DataBlockSubsystemProjectile_V2 projectileProcessed;
        [YamlIgnore] public DataBlockSubsystemBeam_V2 beamProcessed;
        [YamlIgnore] public DataBlockSubsystemFunctions functionsProcessed;

        /// <summary>
        /// Fills the processed fields from this blueprint over the processed parent (null for none).
        /// </summary>
        public void ProcessFromParent (DataContainerSubsystem parentProcessed)
        {
            var p = parentProcessed;
            // Own text wins whole; otherwise the nearest ancestor's block is used by reference, so
            // text later resolved into that ancestor's block shows here too.
            textNameProcessed = textName ?? p?.textNameProcessed;
            textDescProcessed = textDesc ?? p?.textDescProcessed;

            // Tags are the union of the ancestor chain and this blueprint's own, so a child can
            // add tags but cannot remove inherited ones.
            tagsProcessed = new HashSet<string> ();
            if (p?.tagsProcessed != null)
                tagsProcessed.UnionWith (p.tagsProcessed);
            if (tags != null)
                tagsProcessed.UnionWith (tags);

            // Hardpoints are replaced, not merged: an own set, even an empty one, hides the
            // parent's. The result is a new list, so its order follows the set's enumeration.
            hardpointsProcessed = hardpoints != null ? new List<string> (hardpoints) : p?.hardpointsProcessed != null ? new List<string> (p.hardpointsProcessed) : new List<string> ();

            // Stats merge per key: the parent's entries go in first and own entries overwrite
            // them. For parent {a, b} and own {b, c}, the result takes a from the parent, b from
            // this blueprint and c from this blueprint.
            statsProcessed = new SortedDictionary<string, DataBlockSubsystemStat> ();
            if (p?.statsProcessed != null)
            {
                foreach (var kvp in p.statsProcessed)
                    statsProcessed[kvp.Key] = kvp.Value;
            }
            if (stats != null)
            {
                foreach (var kvp in stats)
                    statsProcessed[kvp.Key] = kvp.Value;
            }

            // Each block from here down is taken whole from this blueprint or, failing that, from
            // the parent's processed block; fields inside the blocks are not merged.
            customProcessed = custom ?? p?.customProcessed;
            visualsProcessed = visuals != null ? new List<string> (visuals) : p?.visualsProcessed != null ? new List<string> (p.visualsProcessed) : new List<string> ();
            attachmentsProcessed = attachments != null ? new Dictionary<string, DataBlockSubsystemAttachment> (attachments) :
                p?.attachmentsProcessed != null ? new Dictionary<string, DataBlockSubsystemAttachment> (p.attachmentsProcessed) : new Dictionary<string, DataBlockSubsystemAttachment> ();
            activationProcessed = activation ?? p?.activationProcessed;
            projectileProcessed = projectile ?? p?.projectileProcessed;
            beamProcessed = beam ?? p?.beamProcessed;
            functionsProcessed = functions ?? p?.functionsProcessed;
        }

        public bool IsFlagPresent (string flag)
        {
            return customProcessed != null && customProcessed.IsFlagPresent (flag);
        }

        public bool TryGetInt (string valueKey, out int result, int fallback = 0)
        {
            // When the lookup fails, whatever it wrote to result is overwritten with fallback, so
            // callers always get fallback and false on a miss; the three getters below follow the
            // same rule.
            if (customProcessed != null && customProcessed.TryGetInt (valueKey, out result))
                return true;
            result = fallback;
            return false;
        }

        public bool TryGetFloat (string valueKey, out float result, float fallback = 0f)
        {
            if (customProcessed != null && customProcessed.TryGetFloat (valueKey, out result))
                return true;
            result = fallback;
            return false;
        }

        public bool TryGetVector (string valueKey, out Vector3 result, Vector3 fallback = default)
        {
            if (customProcessed != null && customProcessed.TryGetVector (valueKey, out result))
                return true;
            result = fallback;
            return false;
        }

        public bool TryGetString (string valueKey, out string result, string fallback = null)
        {
            if (customProcessed != null && customProcessed.TryGetString (valueKey, out result))
                return true;
            result = fallback;
            return false;
        }

        /// <summary>
        /// Fills only the blocks this blueprint declares itself; a child that inherits its text
        /// reads the ancestor's block once that ancestor has resolved its own.
        /// </summary>
        public override void ResolveText ()
        {
            if (textName != null)
                textName.s = DataManagerText.GetText ("equipment_subsystems", key + "__name", false);
            if (textDesc != null)
                textDesc.s = DataManagerText.GetText ("equipment_subsystems", key + "__text", false);
        }
    }
}
