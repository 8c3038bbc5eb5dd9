/*
 * Holds overworld entity blueprints from the data files and, after each load of the library,
 * resolves inheritance between them. ProcessLibrary walks every entry, and ProcessRecursive
 * finishes a parent before its child. ProcessFromParent then builds the processed fields from the
 * entry's own values over its parent's processed ones. Inherited values live only in those
 * processed fields, which are not read from YAML, and the tag filter tests only the processed
 * tags.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A blueprint of overworld entities (bases, convoys, patrols, battle sites...). A blueprint
    /// may name a parent: every block it leaves out is taken from the parent, tags are merged over
    /// the parent's, and the results are kept in the processed fields once the library is loaded.
    /// </summary>
    public class DataContainerOverworldEntityBlueprint : DataContainerWithText, IDataContainerTagged
    {
        /// <summary>
        /// The first blueprint read registers the processing of the whole library, which runs
        /// after every load of it.
        /// </summary>
        static DataContainerOverworldEntityBlueprint ()
        {
            // Static constructors run once per type, so the callback is registered a single time
            // however many blueprints are read.
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (typeof (DataContainerOverworldEntityBlueprint), ProcessLibrary);
        }

        /// <summary>
        /// Key of another blueprint in the same library; null or empty means the blueprint is
        /// processed with no parent.
        /// </summary>
        public string parent;
        public bool hidden;
        public HashSet<string> tags;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public string textIdentifierGroup;
        public string image;

        /// <summary>
        /// Unit groups this entity adds to the scenarios it starts (those carrying their tags).
        /// </summary>
        public List<DataBlockScenarioUnits> scenarioUnits;
        public DataBlockFloat salvageBudget;
        public DataBlockStringNonSerialized textName;
        public DataBlockStringNonSerializedLong textDesc;

        public DataBlockOverworldEntityCore core;
        public DataBlockOverworldEntityVisual visual;
        public DataBlockOverworldEntityFactionBranch factionBranch;
        public DataBlockOverworldEntityMovement movement;
        public DataBlockOverworldEntityIntel intel;
        public DataBlockOverworldEntityUnits units;
        public DataBlockOverworldEntityRanges ranges;
        public DataBlockOverworldEntityProduction production;
        public DataBlockOverworldEntityAI ai;
        public DataBlockOverworldEntityBattleSite battleSite;
        public DataBlockOverworldEntityDetection detection;
        public DataBlockOverworldEntityEscalation escalation;
        public DataBlockOverworldEntityAreas areas;
        public DataBlockOverworldEntityScenarios scenarios;
        public DataBlockOverworldEntityInteractionEffects interactionEffects;
        public DataBlockOverworldEntityReinforcements reinforcements;
        public DataBlockOverworldEntityRewards rewards;
        public DataBlockOverworldEntitySpawning spawning;
        public DataBlockOverworldEntityThreatLevel threatLevel;

        /// <summary>
        /// Union of every ancestor's tags and the own tags; it only grows down a chain, so a child
        /// cannot drop a tag its parent has.
        /// </summary>
        [YamlIgnore] public HashSet<string> tagsProcessed;

        /// <summary>
        /// Callers choose between own and inherited tags; the processed set is null until the
        /// library has been processed.
        /// </summary>
        public HashSet<string> GetTags (bool processed) => processed ? tagsProcessed : tags;
        /// <summary>
        /// Reads only the own flag; hidden is not inherited from the parent.
        /// </summary>
        public bool IsHidden () => hidden;

        [YamlIgnore] public string iconProcessed;
        [YamlIgnore] public string textIdentifierGroupProcessed;
        [YamlIgnore] public string imageProcessed;
        [YamlIgnore] public List<DataBlockScenarioUnits> scenarioUnitsProcessed;
        [YamlIgnore] public DataBlockFloat salvageBudgetProcessed;
        [YamlIgnore] public DataBlockStringNonSerialized textNameProcessed;
        [YamlIgnore] public DataBlockStringNonSerializedLong textDescProcessed;
        /// <summary>
        /// Blocks are taken whole rather than merged field by field, and a processed field refers
        /// to the same instance as its source block, so a change made through it is seen by every
        /// blueprint that inherited it.
        /// </summary>
        [YamlIgnore] public DataBlockOverworldEntityCore coreProcessed;
        [YamlIgnore] public DataBlockOverworldEntityVisual visualProcessed;
        [YamlIgnore] public DataBlockOverworldEntityFactionBranch factionBranchProcessed;
        [YamlIgnore] public DataBlockOverworldEntityMovement movementProcessed;
        [YamlIgnore] public DataBlockOverworldEntityIntel intelProcessed;
        [YamlIgnore] public DataBlockOverworldEntityUnits unitsProcessed;
        [YamlIgnore] public DataBlockOverworldEntityRanges rangesProcessed;
        [YamlIgnore] public DataBlockOverworldEntityProduction productionProcessed;
        [YamlIgnore] public DataBlockOverworldEntityAI aiProcessed;
        [YamlIgnore] public DataBlockOverworldEntityBattleSite battleSiteProcessed;
        [YamlIgnore] public DataBlockOverworldEntityDetection detectionProcessed;
        [YamlIgnore] public DataBlockOverworldEntityEscalation escalationProcessed;
        [YamlIgnore] public DataBlockOverworldEntityAreas areasProcessed;
        [YamlIgnore] public DataBlockOverworldEntityScenarios scenariosProcessed;
        [YamlIgnore] public DataBlockOverworldEntityInteractionEffects interactionEffectsProcessed;
        [YamlIgnore] public DataBlockOverworldEntityReinforcements reinforcementsProcessed;
        [YamlIgnore] public DataBlockOverworldEntityRewards rewardsProcessed;
        [YamlIgnore] public DataBlockOverworldEntitySpawning spawningProcessed;
        [YamlIgnore] public DataBlockOverworldEntityThreatLevel threatLevelProcessed;

        /// <summary>
        /// Fills the processed fields from this blueprint over the processed parent (null for none).
        /// </summary>
        public void ProcessFromParent (DataContainerOverworldEntityBlueprint p)
        {
            // A new set on each call keeps a repeated load from piling tags onto the set left by
            // the previous pass.
            tagsProcessed = new HashSet<string> ();
            if (p?.tagsProcessed != null)
                tagsProcessed.UnionWith (p.tagsProcessed);
            if (tags != null)
                tagsProcessed.UnionWith (tags);

            // An empty string counts as unset here, unlike the blocks below, which fall back only
            // on null.
            iconProcessed = !string.IsNullOrEmpty (icon) ? icon : p?.iconProcessed;
            textIdentifierGroupProcessed = !string.IsNullOrEmpty (textIdentifierGroup) ? textIdentifierGroup : p?.textIdentifierGroupProcessed;
            imageProcessed = !string.IsNullOrEmpty (image) ? image : p?.imageProcessed;

            // Parent's entries come first, then the own ones, and nothing is removed: with parent
            // [A] and own [B] the result is [A, B].
            scenarioUnitsProcessed = new List<DataBlockScenarioUnits> ();
            if (p?.scenarioUnitsProcessed != null)
                scenarioUnitsProcessed.AddRange (p.scenarioUnitsProcessed);
            if (scenarioUnits != null)
                scenarioUnitsProcessed.AddRange (scenarioUnits);
            salvageBudgetProcessed = salvageBudget ?? p?.salvageBudgetProcessed;
            textNameProcessed = textName ?? p?.textNameProcessed;
            textDescProcessed = textDesc ?? p?.textDescProcessed;
            coreProcessed = core ?? p?.coreProcessed;
            visualProcessed = visual ?? p?.visualProcessed;
            factionBranchProcessed = factionBranch ?? p?.factionBranchProcessed;
            movementProcessed = movement ?? p?.movementProcessed;
            intelProcessed = intel ?? p?.intelProcessed;
            unitsProcessed = units ?? p?.unitsProcessed;
            rangesProcessed = ranges ?? p?.rangesProcessed;
            productionProcessed = production ?? p?.productionProcessed;
            aiProcessed = ai ?? p?.aiProcessed;
            battleSiteProcessed = battleSite ?? p?.battleSiteProcessed;
            detectionProcessed = detection ?? p?.detectionProcessed;
            escalationProcessed = escalation ?? p?.escalationProcessed;
            areasProcessed = areas ?? p?.areasProcessed;
            scenariosProcessed = scenarios ?? p?.scenariosProcessed;
            interactionEffectsProcessed = interactionEffects ?? p?.interactionEffectsProcessed;
            reinforcementsProcessed = reinforcements ?? p?.reinforcementsProcessed;
            rewardsProcessed = rewards ?? p?.rewardsProcessed;
            spawningProcessed = spawning ?? p?.spawningProcessed;
            threatLevelProcessed = threatLevel ?? p?.threatLevelProcessed;
        }

        /// <summary>
        /// Whether the processed tags match the filter: with RequireAll every entry must hold (a
        /// true entry present, a false entry absent), with RequireOne a single one is enough. An
        /// empty filter matches when emptyFilterPasses is set.
        /// </summary>
        public bool AreContainerTagsMatchingFilter (SortedDictionary<string, bool> filter, EntityCheckMethod method, bool emptyFilterPasses = true)
        {
            if (filter == null || filter.Count == 0)
                return emptyFilterPasses;

            // Any method other than RequireAll behaves as require-one.
            bool requireAll = method == EntityCheckMethod.RequireAll;
            foreach (var kvp in filter)
            {
                // A null processed set makes every tag count as absent.
                bool present = tagsProcessed != null && tagsProcessed.Contains (kvp.Key);
                // Example: tags {a, b}, filter {a: true, c: false}. a is present and wanted, c is
                // absent and unwanted, so RequireAll returns true at the end, while require-one
                // returns true at a.
                bool matching = present == kvp.Value;
                if (requireAll && !matching)
                    return false;
                if (!requireAll && matching)
                    return true;
            }
            // Reaching the end means RequireAll found no mismatch (true) or require-one found no
            // match (false); with tags {a, b} and filter {c: true} both give false.
            return requireAll;
        }

        public override void ResolveText ()
        {
            // Only blocks set in this blueprint's own data are filled; a child without one shows
            // its parent's block through the processed field, holding whatever text was resolved
            // there under the parent's key.
            if (textName != null)
                textName.s = DataManagerText.GetText ("overworld_entities", key + "__name", false);
            if (textDesc != null)
                textDesc.s = DataManagerText.GetText ("overworld_entities", key + "__text", false);
        }

        private static void ProcessLibrary ()
        {
            var processed = new HashSet<string> ();
            // A new chain per walk matters: the loop test runs before the parent's processed
            // check, so a parent finished in an earlier walk would otherwise be reported as
            // looping.
            foreach (var kvp in DataMultiLinker<DataContainerOverworldEntityBlueprint>.data)
                ProcessRecursive (kvp.Value, processed, new HashSet<string> ());
        }

        private static void ProcessRecursive (DataContainerOverworldEntityBlueprint entry, HashSet<string> processed, HashSet<string> chain)
        {
            // Already processed entries return at once, which also stops recursion at parents
            // finished earlier.
            if (entry == null || processed.Contains (entry.key))
                return;

            // A parent chain that loops back is cut where it closes.
            chain.Add (entry.key);
            DataContainerOverworldEntityBlueprint parentEntry = null;
            if (!string.IsNullOrEmpty (entry.parent))
            {
                parentEntry = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry (entry.parent, false);
                // Example: A names B and B names A. Walking from A the chain is {A}; B recurses
                // with {A, B}, finds A in the chain, warns and is processed with no parent; A then
                // inherits from B.
                if (parentEntry == null || chain.Contains (parentEntry.key))
                {
                    Debug.LogWarning ($"Overworld entity blueprint {entry.key} names a missing or looping parent {entry.parent}");
                    parentEntry = null;
                }
                else
                    ProcessRecursive (parentEntry, processed, chain);
            }

            // Runs only after the parent's recursion has returned, so the parent's processed
            // fields are already set.
            entry.ProcessFromParent (parentEntry);
            // Marked done only once its fields are set, so a later walk reaching it through a
            // child reads complete data.
            processed.Add (entry.key);
        }
    }
}
