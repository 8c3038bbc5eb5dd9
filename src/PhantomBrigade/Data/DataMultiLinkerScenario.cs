/*
 * Builds each scenario's processed blocks by layering its own blocks over copies of its parents'
 * processed blocks, recursing up the parent links. After every load, OnAfterDeserialization
 * empties all children lists and then runs ProcessRelated on each scenario; ProcessRelated
 * processes each parent before reading its blocks, records the child key on the parent and stores
 * the ancestor chain on the link. The keysInProcess set, shared by the whole recursion, stops a
 * parent cycle from looping forever.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The scenarios, each with its processed form: what it declares over what its parents give.
    /// </summary>
    [ExecuteInEditMode]
    public class DataMultiLinkerScenario : DataMultiLinker<DataContainerScenario>
    {
        /// <summary>
        /// Keys of the scenarios whose ProcessRelated call is still running; a key already here
        /// makes a nested call return at once.
        /// </summary>
        private static readonly HashSet<string> keysInProcess = new HashSet<string>();

        public DataMultiLinkerScenario()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        public class Presentation
        {
            public static bool showHierarchy = true;
        }

        /// <summary>
        /// Every scenario's children are listed again and its processed form rebuilt after a load.
        /// </summary>
        public static void OnAfterDeserialization()
        {
            // ProcessRelated only adds child keys, so the lists are emptied first; otherwise keys
            // from the last load would remain.
            foreach (var kvp in data)
            {
                if (kvp.Value != null)
                    kvp.Value.children.Clear();
            }

            foreach (var kvp in data)
            {
                if (kvp.Value != null)
                    ProcessRelated(kvp.Value);
            }
        }

        /// <summary>
        /// Rebuilds the processed blocks of a scenario from its parents (processed first, in list
        /// order) and its own blocks: a block it declares replaces the inherited one, tags add up,
        /// and states, steps and unit presets are merged by key with its own winning. Inherited
        /// blocks are copies, so what a scenario changes in them stays its own.
        /// </summary>
        public static void ProcessRelated(DataContainerScenario scenario)
        {
            // A repeated key means a parent cycle, for example A naming B and B naming A; the
            // inner call returns, and the outer one uses whatever processed blocks that scenario
            // already has.
            if (scenario == null || string.IsNullOrEmpty(scenario.key) || !keysInProcess.Add(scenario.key))
                return;

            try
            {
                var tagsProc = new HashSet<string>();
                var statesProc = new SortedDictionary<string, DataBlockScenarioState>();
                var stepsProc = new SortedDictionary<string, DataBlockScenarioStep>();
                var unitPresetsProc = new SortedDictionary<string, DataBlockScenarioUnit>();
                DataBlockScenarioCore coreProc = null;
                DataBlockScenarioAreaRequirements areasProc = null;
                DataBlockScenarioEntry entryProc = null;

                if (scenario.parents != null)
                {
                    foreach (var link in scenario.parents)
                    {
                        var parent = link != null ? GetEntry(link.key, false) : null;
                        if (parent == null)
                        {
                            if (link != null)
                                Debug.LogWarning($"Scenario {scenario.key} names missing parent {link.key}");
                            continue;
                        }

                        // A scenario may be processed several times per load, once for itself and
                        // once for each child, and the Contains check keeps its key in a parent's
                        // children once.
                        ProcessRelated(parent);
                        if (!parent.children.Contains(scenario.key))
                            parent.children.Add(scenario.key);
                        link.hierarchy = GetHierarchy(parent);

                        // With parents [A, B] that both have a core block, B's copy replaces A's.
                        // Tags from both are unioned, and keyed blocks from B overwrite A's
                        // entries with the same key.
                        if (parent.coreProc != null) coreProc = UtilitiesYAML.CloneThroughYaml(parent.coreProc);
                        if (parent.areasProc != null) areasProc = UtilitiesYAML.CloneThroughYaml(parent.areasProc);
                        if (parent.entryProc != null) entryProc = UtilitiesYAML.CloneThroughYaml(parent.entryProc);
                        if (parent.tagsProc != null) tagsProc.UnionWith(parent.tagsProc);
                        MergeCopies(parent.statesProc, statesProc);
                        MergeCopies(parent.stepsProc, stepsProc);
                        MergeCopies(parent.unitPresetsProc, unitPresetsProc);
                    }
                }

                // The scenario's own blocks go in as they are, not copied, so its processed form
                // shares them with its declared fields.
                if (scenario.core != null) coreProc = scenario.core;
                if (scenario.areas != null) areasProc = scenario.areas;
                if (scenario.entry != null) entryProc = scenario.entry;
                if (scenario.tags != null) tagsProc.UnionWith(scenario.tags);
                Merge(scenario.states, statesProc);
                Merge(scenario.steps, stepsProc);
                Merge(scenario.unitPresets, unitPresetsProc);

                // The processed fields change only after every block is built, so an exception
                // midway leaves the previous ones in place.
                scenario.coreProc = coreProc;
                scenario.areasProc = areasProc;
                scenario.entryProc = entryProc;
                scenario.tagsProc = tagsProc;
                scenario.statesProc = statesProc;
                scenario.stepsProc = stepsProc;
                scenario.unitPresetsProc = unitPresetsProc;
                scenario.RefreshNonSerializedDataProcessed();
            }
            finally
            {
                // Removing the key in finally means a failed call does not make later calls for
                // this scenario return early.
                keysInProcess.Remove(scenario.key);
            }
        }

        /// <summary>
        /// Later sources overwrite earlier ones by key; values are shared, not copied.
        /// </summary>
        private static void Merge<TBlock>(SortedDictionary<string, TBlock> source, SortedDictionary<string, TBlock> target)
        {
            if (source == null)
                return;
            foreach (var kvp in source)
                target[kvp.Key] = kvp.Value;
        }

        /// <summary>
        /// Each value is cloned through YAML, so a child changing an inherited block leaves the
        /// parent's block untouched.
        /// </summary>
        private static void MergeCopies<TBlock>(SortedDictionary<string, TBlock> source, SortedDictionary<string, TBlock> target)
        {
            if (source == null)
                return;
            foreach (var kvp in source)
                target[kvp.Key] = UtilitiesYAML.CloneThroughYaml(kvp.Value);
        }

        /// <summary> The chain of ancestors of a scenario, nearest first: "parent > grandparent". </summary>
        private static string GetHierarchy(DataContainerScenario scenario)
        {
            // Given parent P whose first parent is G, the result is "P > G". Only the first parent
            // of each ancestor is followed, and a key seen twice ends the walk.
            string hierarchy = scenario.key;
            var current = scenario;
            var visited = new HashSet<string> { scenario.key };
            while (current.parents != null && current.parents.Count > 0 && current.parents[0] != null)
            {
                current = GetEntry(current.parents[0].key, false);
                if (current == null || !visited.Add(current.key))
                    break;
                hierarchy += " > " + current.key;
            }
            return hierarchy;
        }
    }
}
