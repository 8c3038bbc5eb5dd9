/*
 * Resolves the inherited values of unit presets. Loading the library calls ProcessLibrary, which
 * sends each preset through ProcessRecursive with one shared set of finished keys and a fresh
 * chain of keys for each starting preset. ProcessRecursive seeds the processed fields from the
 * preset's own values. It then processes each named parent before reading that parent's processed
 * fields, and finally writes the preset's own parts and tag preferences over the merged ones.
 * Finished presets are skipped, so a parent named by many presets is merged once per load.
 */
using System.Collections.Generic;
using PhantomBrigade.Functions;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A unit preset: the blueprint it builds, the AI it runs, its parts per socket (or the tags
    /// preferred per socket group), animation overrides and functions run on spawn. A preset may
    /// name parents: values it leaves out are taken from the first parent that has them, parts and
    /// tag preferences are merged over the parents', and the results are kept in the processed
    /// fields. Presets embedded in scenarios process on their own.
    /// </summary>
    public class DataContainerUnitPreset : DataContainerWithText
    {
        /// <summary>
        /// The first preset read registers the processing of the whole library, which runs after
        /// every load of it.
        /// </summary>
        static DataContainerUnitPreset ()
        {
            // Merging after the load lets a preset name a parent that appears later in the
            // library.
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (typeof (DataContainerUnitPreset), ProcessLibrary);
        }

        public bool listed = true;
        public List<string> parents;

        public string blueprint;
        public string aiBehavior;
        public string aiTargeting;
        public DataBlockUnitAnimationOverrides animationOverrides;
        public List<ICombatFunctionTargeted> functions;
        public SortedDictionary<string, DataBlockUnitPartOverride> parts;
        public SortedDictionary<string, List<DataBlockPartTagFilter>> partTagPreferences;
        public DataBlockStringNonSerialized textType;

        /// <summary>
        /// Inherited values live only in these fields; the declared fields above keep just what the
        /// preset itself sets.
        /// </summary>
        [YamlIgnore] public string blueprintProcessed;
        [YamlIgnore] public string aiBehaviorProcessed;
        [YamlIgnore] public string aiTargetingProcessed;
        [YamlIgnore] public DataBlockUnitAnimationOverrides animationOverridesProcessed;
        [YamlIgnore] public List<ICombatFunctionTargeted> functionsProcessed;
        [YamlIgnore] public SortedDictionary<string, DataBlockUnitPartOverride> partsProcessed;
        [YamlIgnore] public SortedDictionary<string, List<DataBlockPartTagFilter>> partTagPreferencesProcessed;
        [YamlIgnore] public DataBlockStringNonSerialized textTypeProc;

        /// <summary>
        /// Processes a preset embedded in a scenario, over the library presets it names as parents.
        /// </summary>
        public void OnAfterDeserializationEmbedded ()
        {
            // Fresh sets mean the library parents are walked again and their processed fields
            // rewritten.
            ProcessRecursive (this, new HashSet<string> (), new HashSet<string> ());
        }

        public override void ResolveText ()
        {
            if (textType != null)
                textType.s = DataManagerText.GetText ("unit_presets", key + "__type", false);
        }

        private static void ProcessLibrary ()
        {
            var processed = new HashSet<string> ();
            foreach (var kvp in DataMultiLinker<DataContainerUnitPreset>.data)
                ProcessRecursive (kvp.Value, processed, new HashSet<string> ());
        }

        private static void ProcessRecursive (DataContainerUnitPreset entry, HashSet<string> processed, HashSet<string> chain)
        {
            // A preset with a null key never enters either set, so it is processed again on every
            // call.
            if (entry == null || (entry.key != null && processed.Contains (entry.key)))
                return;

            if (entry.key != null)
                chain.Add (entry.key);

            entry.blueprintProcessed = entry.blueprint;
            entry.aiBehaviorProcessed = entry.aiBehavior;
            entry.aiTargetingProcessed = entry.aiTargeting;
            entry.animationOverridesProcessed = entry.animationOverrides;
            entry.functionsProcessed = entry.functions;
            entry.textTypeProc = entry.textType;
            // New dictionaries on each pass keep entries from an earlier merge from lingering.
            entry.partsProcessed = new SortedDictionary<string, DataBlockUnitPartOverride> ();
            entry.partTagPreferencesProcessed = new SortedDictionary<string, List<DataBlockPartTagFilter>> ();

            if (entry.parents != null)
            {
                foreach (var parentKey in entry.parents)
                {
                    var parent = !string.IsNullOrEmpty (parentKey) ? DataMultiLinker<DataContainerUnitPreset>.GetEntry (parentKey, false) : null;
                    // The chain gains every key visited since the starting preset and never loses
                    // one; a parent already in it is skipped with a warning and contributes
                    // nothing.
                    if (parent == null || chain.Contains (parent.key))
                    {
                        Debug.LogWarning ($"Unit preset {entry.key} names a missing or looping parent {parentKey}");
                        continue;
                    }

                    // Processing the parent first makes its processed fields final before they are
                    // read below.
                    ProcessRecursive (parent, processed, chain);
                    // Each value is filled only while still empty, so the first listed parent that
                    // has it wins: parents [A, B] with blueprints "x" and "y" give "x".
                    if (string.IsNullOrEmpty (entry.blueprintProcessed))
                        entry.blueprintProcessed = parent.blueprintProcessed;
                    if (string.IsNullOrEmpty (entry.aiBehaviorProcessed))
                        entry.aiBehaviorProcessed = parent.aiBehaviorProcessed;
                    if (string.IsNullOrEmpty (entry.aiTargetingProcessed))
                        entry.aiTargetingProcessed = parent.aiTargetingProcessed;
                    entry.animationOverridesProcessed ??= parent.animationOverridesProcessed;
                    entry.functionsProcessed ??= parent.functionsProcessed;
                    entry.textTypeProc ??= parent.textTypeProc;

                    // Parts merge by key, and later parents overwrite earlier ones: with parents
                    // [A, B] both setting socket "arm", B's part is kept unless the preset names
                    // "arm" itself. The merged dictionary holds the parents' own part objects.
                    foreach (var kvp in parent.partsProcessed)
                    {
                        if (entry.parts == null || !entry.parts.ContainsKey (kvp.Key))
                            entry.partsProcessed[kvp.Key] = kvp.Value;
                    }
                    foreach (var kvp in parent.partTagPreferencesProcessed)
                    {
                        if (entry.partTagPreferences == null || !entry.partTagPreferences.ContainsKey (kvp.Key))
                            entry.partTagPreferencesProcessed[kvp.Key] = kvp.Value;
                    }
                }
            }

            // The preset's own parts go in last so they replace any inherited entry with the same
            // key.
            if (entry.parts != null)
            {
                foreach (var kvp in entry.parts)
                    entry.partsProcessed[kvp.Key] = kvp.Value;
            }
            if (entry.partTagPreferences != null)
            {
                foreach (var kvp in entry.partTagPreferences)
                    entry.partTagPreferencesProcessed[kvp.Key] = kvp.Value;
            }

            if (entry.key != null)
                processed.Add (entry.key);
        }
    }
}
