/*
 * Works out what a workshop project costs, needs and yields once its chosen primary and secondary
 * variants are applied, and starts a build from it. ProcessProject is the core: it copies the
 * project's base values into a processed block and applies each variant in turn.
 * IsProjectBuildable checks a processed block against the player base's inventory, installed base
 * parts and base stats. GetProjectStats runs that check for every variant combination.
 * StartProjectBuild processes the project again, deducts the costs and creates the timed base
 * action. The text helpers resolve display strings from several data sources.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// Workshop projects: their texts, the effect of the chosen variants on costs, requirements
    /// and outputs, whether the player base can build them, and starting a build as a base action.
    /// </summary>
    public static class WorkshopUtility
    {
        /// <summary>
        /// Also used in StartProjectBuild to look up the action blueprint whose base duration
        /// scales the build time.
        /// </summary>
        public const string actionKeyBuild = "workshop_build";
        /// <summary>
        /// Text sector that Shared text sources are looked up in, with the source key as the entry
        /// key.
        /// </summary>
        private const string sectorShared = "workshop_shared";

        /// <summary>
        /// Scratch buffer that IsProjectBuildable fills when the caller passes no processed block;
        /// each such call overwrites it, so read it only before the next call.
        /// </summary>
        private static readonly DataBlockWorkshopProjectProcessed processedTemp = new DataBlockWorkshopProjectProcessed ();

        #region Text

        public static string GetProjectName (DataContainerWorkshopProject project)
        {
            if (project == null)
                return string.Empty;
            // When the text source resolves to nothing, the project's own textName is used
            // instead.
            string text = GetText (project.textSourceName, true);
            return !string.IsNullOrEmpty (text) ? text : project.textName;
        }

        public static string GetProjectSubtitle (DataContainerWorkshopProject project)
        {
            return project != null ? GetText (project.textSourceSubtitle, true) : string.Empty;
        }

        public static string GetProjectDescription (DataContainerWorkshopProject project)
        {
            // Passes false so Group, Part, Subsystem and Hardpoint sources return their
            // description text rather than their name.
            return project != null ? GetText (project.textSourceDesc, false) : string.Empty;
        }

        /// <summary>
        /// Text from where the source points: a shared workshop text, or the name (or description)
        /// of an equipment group, a part preset's main group, a subsystem or a hardpoint.
        /// </summary>
        private static string GetText (DataBlockWorkshopTextSource source, bool name)
        {
            // A missing source or empty key gives an empty string, whatever the source kind.
            if (source == null || string.IsNullOrEmpty (source.key))
                return string.Empty;

            switch (source.source)
            {
                case WorkshopTextSource.Shared:
                    // Shared texts ignore the name flag; the key alone picks the entry.
                    return DataManagerText.GetText (sectorShared, source.key, false);
                case WorkshopTextSource.Group:
                {
                    var group = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry (source.key, false);
                    return group == null ? string.Empty : name ? group.textName : group.textDesc;
                }
                case WorkshopTextSource.Part:
                {
                    var preset = DataMultiLinker<DataContainerPartPreset>.GetEntry (source.key, false);
                    // A part preset has no text of its own here, so its main equipment group
                    // supplies it; a missing preset or empty groupMainKey gives an empty string.
                    var group = preset != null && !string.IsNullOrEmpty (preset.groupMainKey) ? DataMultiLinker<DataContainerEquipmentGroup>.GetEntry (preset.groupMainKey, false) : null;
                    return group == null ? string.Empty : name ? group.textName : group.textDesc;
                }
                case WorkshopTextSource.Subsystem:
                {
                    var subsystem = DataMultiLinker<DataContainerSubsystem>.GetEntry (source.key, false);
                    // The null-conditional reads mean this can return null, not an empty string,
                    // when the processed text block is absent.
                    return subsystem == null ? string.Empty : name ? subsystem.textNameProcessed?.s : subsystem.textDescProcessed?.s;
                }
                case WorkshopTextSource.Hardpoint:
                {
                    var hardpoint = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry (source.key, false);
                    return hardpoint == null ? string.Empty : name ? hardpoint.textName : hardpoint.textDesc;
                }
            }

            // Any source kind not handled above gives an empty string.
            return string.Empty;
        }

        #endregion

        #region Processing

        /// <summary>
        /// Fills processed with the project as changed by its variants: rating override, duration
        /// and charge multipliers, resource multipliers (rounded up), extra base requirements, and
        /// the variants' tags added to every tag-filtered output.
        /// </summary>
        public static void ProcessProject (DataBlockWorkshopProjectProcessed processed, DataContainerWorkshopProject project, string variantPrimaryKey, string variantSecondaryKey)
        {
            // With either argument null, processed is left as it was.
            if (processed == null || project == null)
                return;

            var variantPrimary = project.GetVariantPrimary (variantPrimaryKey);
            var variantSecondary = project.GetVariantSecondary (variantSecondaryKey);

            // Base values are set first so the variant multipliers below apply on top of the
            // project's own numbers.
            processed.duration = project.duration;
            processed.rating = project.rating;
            processed.inputCharges = project.inputCharges;

            // Clearing matters because the same block may be reused, as with processedTemp.
            processed.inputResources.Clear ();
            if (project.inputResources != null)
            {
                foreach (var cost in project.inputResources)
                {
                    if (cost == null || string.IsNullOrEmpty (cost.key))
                        continue;
                    // Duplicate keys are summed: entries of 10 and 5 for one resource give 15. A
                    // missing key yields 0 from TryGetValue.
                    processed.inputResources.TryGetValue (cost.key, out int amount);
                    processed.inputResources[cost.key] = amount + cost.amount;
                }
            }

            processed.basePartRequirements.Clear ();
            // AddRange overwrites by key, so variant requirements added later replace the
            // project's entry for the same key.
            AddRange (processed.basePartRequirements, project.basePartRequirements);
            processed.baseStatRequirements.Clear ();
            AddRange (processed.baseStatRequirements, project.baseStatRequirements);

            processed.outputParts.Clear ();
            processed.outputSubsystems.Clear ();
            processed.outputUnits.Clear ();

            // Tags from both variants are pooled here and applied to outputs after the loop; for a
            // shared tag, the secondary variant's value wins because it is added last.
            var partTags = new SortedDictionary<string, bool> ();
            var subsystemTags = new SortedDictionary<string, bool> ();
            var unitTags = new SortedDictionary<string, bool> ();

            // Primary goes before secondary, so a secondary rating override wins and multipliers
            // compound. A duration of 10 with multipliers 1.5 and 2 becomes 30. Charges round up
            // after each step: 3 × 1.5 = 4.5, rounded to 5, then 5 × 1.5 = 7.5, rounded to 8.
            foreach (var variant in new[] { variantPrimary, variantSecondary })
            {
                if (variant == null)
                    continue;

                if (variant.ratingOverride != null)
                    processed.rating = variant.ratingOverride.i;
                if (variant.durationMultiplier != null)
                    processed.duration *= variant.durationMultiplier.f;
                if (variant.inputChargeMultiplier != null)
                    processed.inputCharges = Mathf.CeilToInt (processed.inputCharges * variant.inputChargeMultiplier.f);

                if (variant.inputResourceMultipliers != null)
                {
                    foreach (var kvp in variant.inputResourceMultipliers)
                    {
                        // Multipliers only change resources the project already costs; a
                        // multiplier for an absent key is ignored. Example: 7 × 1.2 = 8.4, rounded
                        // up to 9.
                        if (processed.inputResources.TryGetValue (kvp.Key, out int amount))
                            processed.inputResources[kvp.Key] = Mathf.CeilToInt (amount * kvp.Value);
                    }
                }

                AddRange (processed.basePartRequirements, variant.basePartRequirements);
                AddRange (processed.baseStatRequirements, variant.baseStatRequirements);
                AddRange (partTags, variant.outputPartTags);
                AddRange (subsystemTags, variant.outputSubsystemTags);
                AddRange (unitTags, variant.outputUnitTags);
            }

            if (project.outputParts != null)
            {
                foreach (var output in project.outputParts)
                {
                    if (output == null)
                        continue;
                    // Part outputs have no tagsUsed flag. Tags are built only if the output has
                    // some or the variants add some, otherwise they stay null. Merge copies the
                    // output's tags, so the project data is not changed.
                    var tags = output.tags != null || partTags.Count > 0 ? Merge (output.tags, partTags) : null;
                    processed.outputParts.Add (new DataBlockWorkshopPart { key = output.key, tags = tags, count = output.count });
                }
            }

            if (project.outputSubsystems != null)
            {
                foreach (var output in project.outputSubsystems)
                {
                    if (output == null)
                        continue;
                    // Variant tags turn tag selection on even for an output that used a fixed key.
                    // Without them the output's own tag dictionary is passed on as the same
                    // reference.
                    bool tagsUsed = output.tagsUsed || subsystemTags.Count > 0;
                    var tags = tagsUsed ? Merge (output.tags, subsystemTags) : output.tags;
                    processed.outputSubsystems.Add (new DataBlockWorkshopSubsystem { tagsUsed = tagsUsed, key = output.key, tags = tags, count = output.count });
                }
            }

            if (project.outputUnits != null)
            {
                foreach (var output in project.outputUnits)
                {
                    if (output == null)
                        continue;
                    // Same rule as subsystems; quality table and faction branch are carried over
                    // unchanged.
                    bool tagsUsed = output.tagsUsed || unitTags.Count > 0;
                    processed.outputUnits.Add (new DataBlockWorkshopUnit
                    {
                        tagsUsed = tagsUsed,
                        key = output.key,
                        tags = tagsUsed ? Merge (output.tags, unitTags) : output.tags,
                        qualityTable = output.qualityTable,
                        factionBranch = output.factionBranch
                    });
                }
            }
        }

        /// <summary>
        /// Whether the player base can build the project with these variants now: the variants
        /// exist when the project has any, the base holds the charges and resources, has (or
        /// lacks) the base parts required and passes the base stat requirements.
        /// </summary>
        public static bool IsProjectBuildable (DataContainerWorkshopProject project, string variantPrimaryKey, string variantSecondaryKey, DataBlockWorkshopProjectProcessed processed)
        {
            var basePersistent = IDUtility.playerBasePersistent;
            if (project == null || basePersistent == null)
                return false;

            var variantsPrimary = project.GetVariantsPrimary ();
            // A project with variants needs a key that resolves to one. A project without any
            // accepts any key, since none is looked up.
            if (variantsPrimary != null && variantsPrimary.Count > 0 && project.GetVariantPrimary (variantPrimaryKey) == null)
                return false;
            var variantsSecondary = project.GetVariantsSecondary ();
            if (variantsSecondary != null && variantsSecondary.Count > 0 && project.GetVariantSecondary (variantSecondaryKey) == null)
                return false;

            if (processed == null)
            {
                // Filling the shared buffer means the result is only valid until the next call
                // that passes null.
                processed = processedTemp;
                ProcessProject (processed, project, variantPrimaryKey, variantSecondaryKey);
            }

            if (processed.inputCharges > 0)
            {
                int charges = 0;
                // Charges are stored per project key in the base inventory; a missing inventory or
                // entry counts as 0.
                if (basePersistent.hasInventoryWorkshopCharges && basePersistent.inventoryWorkshopCharges.s != null)
                    basePersistent.inventoryWorkshopCharges.s.TryGetValue (project.key, out charges);
                if (charges < processed.inputCharges)
                    return false;
            }

            // skipCosts waives only the resource check; charges and the requirements below are
            // still enforced.
            if (!BasePartUtility.skipCosts)
            {
                foreach (var kvp in processed.inputResources)
                {
                    if (EquipmentUtility.GetResourceInInventory (basePersistent, kvp.Key) < kvp.Value)
                        return false;
                }
            }

            foreach (var kvp in processed.basePartRequirements)
            {
                bool installed = BasePartUtility.IsPartInstalled (kvp.Key);
                // A value above 0 means the part must be installed; 0 or below means it must not
                // be installed.
                if (installed != (kvp.Value > 0))
                    return false;
            }

            foreach (var kvp in processed.baseStatRequirements)
            {
                // Null stat requirements are ignored; each other one is tested against the base's
                // current stat value.
                if (kvp.Value != null && !kvp.Value.IsPassed (true, BasePartUtility.GetBaseStat (kvp.Key)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Counts the variant combinations of a project (statsMax, at least one) and how many of
        /// them the base can build now (stats).
        /// </summary>
        public static void GetProjectStats (DataContainerWorkshopProject project, out int stats, out int statsMax)
        {
            stats = 0;
            statsMax = 0;
            // A null project reports 0 and 0.
            if (project == null)
                return;

            // GetVariantKeys returns a single null key when there are no variants, so the nested
            // loop still runs. For example, 3 primary and no secondary variants give 3 × 1 = 3
            // combinations.
            var keysPrimary = GetVariantKeys (project.GetVariantsPrimary ());
            var keysSecondary = GetVariantKeys (project.GetVariantsSecondary ());

            foreach (var keyPrimary in keysPrimary)
            {
                foreach (var keySecondary in keysSecondary)
                {
                    statsMax += 1;
                    // Passing null makes each check reprocess the combination into processedTemp.
                    if (IsProjectBuildable (project, keyPrimary, keySecondary, null))
                        stats += 1;
                }
            }
        }

        /// <summary>
        /// Takes the charges and resources of the project from the player base and starts the
        /// workshop build action, carrying the project and its variants and what was invested in
        /// it, for the processed duration.
        /// </summary>
        public static OverworldActionEntity StartProjectBuild (DataContainerWorkshopProject project, string variantPrimaryKey, string variantSecondaryKey)
        {
            var basePersistent = IDUtility.playerBasePersistent;
            if (project == null || basePersistent == null)
                return null;

            // A fresh block, separate from processedTemp, so no other call can overwrite it while
            // the build is set up.
            var processed = new DataBlockWorkshopProjectProcessed ();
            ProcessProject (processed, project, variantPrimaryKey, variantSecondaryKey);

            var blueprint = DataMultiLinkerOverworldAction.GetEntry (actionKeyBuild, false);
            float durationBlueprint = blueprint?.time != null ? blueprint.time.duration : 0f;
            // The action takes a multiplier on its blueprint duration. A blueprint of 24 with a
            // processed duration of 36 gives 1.5. With no blueprint time, or a zero one, the
            // multiplier is 1 and the blueprint duration stands.
            float durationMultiplier = durationBlueprint > 0f ? processed.duration / durationBlueprint : 1f;
            var action = OverworldActionUtility.InstantiateOverworldActionForBase (actionKeyBuild, null, null, durationMultiplier);
            // Nothing has been deducted yet, so this failure leaves the base inventory unchanged.
            if (action == null)
            {
                Debug.LogWarning ($"Failed to start workshop project {project.key}: no {actionKeyBuild} action could be created");
                return null;
            }

            action.ReplacePayloadWorkshopProject (project.key, variantPrimaryKey, variantSecondaryKey);

            // Nothing here checks that the base holds enough; the processed amounts are subtracted
            // as they are and recorded on the action as invested.
            if (processed.inputCharges > 0)
            {
                EquipmentUtility.ModifyChargesInInventory (basePersistent, project.key, -processed.inputCharges);
                action.ReplaceInvestedCharges (new Dictionary<string, int> { { project.key, processed.inputCharges } });
            }

            if (!BasePartUtility.skipCosts)
            {
                foreach (var kvp in processed.inputResources)
                    EquipmentUtility.ModifyResourceInInventory (basePersistent, kvp.Key, -kvp.Value);
                if (processed.inputResources.Count > 0)
                    action.ReplaceInvestedResources (new Dictionary<string, int> (processed.inputResources));
            }

            AnalyticsWrapper.OverworldWorkshopStart (project.key, variantPrimaryKey, variantSecondaryKey);
            return action;
        }

        #endregion

        #region Outputs

        /// <summary>
        /// Level of the equipment the workshop produces: the campaign's workshop level.
        /// </summary>
        public static int GetWorkshopOutputLevel ()
        {
            // The level is clamped to at least 1, and is 1 when no workshop level is set.
            var persistent = Contexts.sharedInstance.persistent;
            if (persistent.hasWorkshopLevel)
                return Mathf.Max (1, persistent.workshopLevel.level);
            return 1;
        }

        /// <summary>
        /// The part preset of the first part output: its key, else the first preset its tags
        /// select.
        /// </summary>
        public static DataContainerPartPreset GetPartPresetFromOutput (List<DataBlockWorkshopPart> outputs)
        {
            if (outputs == null)
                return null;

            // Outputs are tried in order, and the first one that resolves to a preset wins.
            foreach (var output in outputs)
            {
                if (output == null)
                    continue;

                if (!string.IsNullOrEmpty (output.key))
                {
                    // For parts the key is tried first; tags are consulted only when the key is
                    // empty or finds no preset.
                    var preset = DataMultiLinker<DataContainerPartPreset>.GetEntry (output.key, false);
                    if (preset != null)
                        return preset;
                }

                if (output.tags != null && output.tags.Count > 0)
                {
                    // Only the first returned key is used.
                    var keys = DataMultiLinker<DataContainerPartPreset>.data.GetKeysWithTags (output.tags, true, false, true, 1);
                    if (keys.Count > 0)
                        return DataMultiLinker<DataContainerPartPreset>.GetEntry (keys[0], false);
                }
            }

            return null;
        }

        /// <summary>
        /// The subsystem blueprint of the first subsystem output: its key, else (when it uses
        /// tags) the first blueprint its tags select.
        /// </summary>
        public static DataContainerSubsystem GetSubsystemBlueprintFromOutput (List<DataBlockWorkshopSubsystem> outputs)
        {
            if (outputs == null)
                return null;

            foreach (var output in outputs)
            {
                if (output == null)
                    continue;

                // The opposite order from parts: when tags are used and present, the key is never
                // tried, even if the tags select nothing.
                if (output.tagsUsed && output.tags != null && output.tags.Count > 0)
                {
                    var keys = DataMultiLinker<DataContainerSubsystem>.data.GetKeysWithTags (output.tags, true, false, true, 1);
                    if (keys.Count > 0)
                        return DataMultiLinker<DataContainerSubsystem>.GetEntry (keys[0], false);
                }
                else if (!string.IsNullOrEmpty (output.key))
                {
                    var blueprint = DataMultiLinker<DataContainerSubsystem>.GetEntry (output.key, false);
                    if (blueprint != null)
                        return blueprint;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Returns a single null key for no variants, so callers iterating combinations still get
        /// one pass.
        /// </summary>
        private static List<string> GetVariantKeys (SortedDictionary<string, DataBlockWorkshopProjectVariant> variants)
        {
            var keys = new List<string> ();
            if (variants == null || variants.Count == 0)
                keys.Add (null);
            else
                keys.AddRange (variants.Keys);
            return keys;
        }

        /// <summary>
        /// Later entries overwrite earlier ones with the same key; a null source adds nothing.
        /// </summary>
        private static void AddRange<T> (SortedDictionary<string, T> target, IDictionary<string, T> source)
        {
            if (source == null)
                return;
            foreach (var kvp in source)
                target[kvp.Key] = kvp.Value;
        }

        private static SortedDictionary<string, bool> Merge (SortedDictionary<string, bool> a, SortedDictionary<string, bool> b)
        {
            // A new dictionary is always built, so neither input is changed and entries from b
            // override those from a.
            var result = a != null ? new SortedDictionary<string, bool> (a) : new SortedDictionary<string, bool> ();
            AddRange (result, b);
            return result;
        }
    }
}
