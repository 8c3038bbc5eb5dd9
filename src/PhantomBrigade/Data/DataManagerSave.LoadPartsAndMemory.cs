/*
 * Rebuilds equipment part entities and persistent-entity memory from save data during a load.
 * LoadPartEntity checks a saved part's preset key and repairs legacy saves that lack a rating by
 * matching entries of partPresetRatingSuffixes. It then either regenerates the part from its
 * preset when its generation version is outdated, or rebuilds it from the saved sockets,
 * hardpoints, subsystems and charges. Both paths finish by stamping original level, integrity,
 * barrier and favorite state, then refreshing stats. The memory loaders copy saved float memory
 * into a persistent entity, pruning keys after a world generation change, and install a fresh copy
 * of custom memory.
 */
using Entitas;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Components;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Data
{
	public partial class DataManagerSave : MonoBehaviour
	{
        /// <summary>
        /// Returns null for a null record, an empty preset key, a preset that cannot be resolved
        /// even after legacy suffix stripping, or a failed entity creation; callers must handle
        /// null.
        /// </summary>
        private static EquipmentEntity LoadPartEntity(DataBlockSavedPart partSerialized, float integrity, float barrier, string context)
        {
            EquipmentEntity part = null;

            if (partSerialized == null)
            {
                return part;
            }

            int partRating = partSerialized.rating;
            string partPreset = partSerialized.preset;

            if (string.IsNullOrEmpty(partPreset))
            {
                Debug.LogWarning($"Loaded part (serial {partSerialized.serial}) in {context} contains no preset key and is impossible to load, skipping it");
                return part;
            }

            DataContainerPartPreset partPresetData = DataMultiLinkerPartPreset.GetEntry(partPreset);
            bool partPresetNull = partPresetData == null;
            // Any negative rating counts as missing, and so does a preset key that does not
            // resolve; both send the part through legacy repair.
            bool partRatingMissing = partRating < 0;

            // Attempt to apply changes to old parts created before the rating system

            if (partRatingMissing || partPresetNull)
            {
                // Only the first suffix found in the key is used, because the loop breaks after
                // it. For example, a key containing a suffix mapped to 3, with no saved rating,
                // gets rating 3, and the key without that suffix is looked up.
                foreach (KeyValuePair<string,int> kvp in partPresetRatingSuffixes)
                {
                    if (partSerialized.preset.Contains(kvp.Key))
                    {
                        // Handle blank rating in loaded part
                        if (partRatingMissing)
                        {
                            // A valid saved rating is kept even when the key carries a suffix.
                            partRating = kvp.Value;
                        }

                        // Update old preset names with legacy suffix in rating to their new names
                        string partPresetLegacyChanged = partPreset.Replace(kvp.Key, string.Empty);
                        // Replace strips every occurrence of the suffix, not just a trailing one.
                        DataContainerPartPreset partPresetDataLegacyChanged = DataMultiLinkerPartPreset.GetEntry(partPresetLegacyChanged);
                        // Hidden presets are refused, so the original lookup result is kept; if
                        // that was null, the part is skipped further down.
                        if (partPresetDataLegacyChanged != null && !partPresetDataLegacyChanged.hidden)
                        {
                            partPresetData = partPresetDataLegacyChanged;
                            partPreset = partPresetLegacyChanged;
                            Debug.LogWarning($"Loaded part {partSerialized.preset} in {context} had no rating | Rating from loaded preset name: {partRating} | Preset changed to {partPreset}");
                        }
                        else
                        {
                            Debug.LogWarning($"Loaded part {partSerialized.preset} in {context} had no rating | Rating from loaded preset name: {partRating} | Preset unchanged, shortened key {partPresetLegacyChanged} doesn't exist or is hidden");
                        }

                        break;
                    }
                }

                // Handle occurrences where parts were missing rating and preset isn't found or didn't contain rating

                if (partRating == -1)
                {
                    // A rating still at -1 here means no suffix matched, so rating 1 is the
                    // fallback.
                    partRating = 1;
                    Debug.LogWarning($"Loaded part {partSerialized.preset} in {context} had no rating | No rating in preset key, falling back to rating {partRating}");
                }
            }

            // Obtain level from part
            // Clamp the value to min 1 & max partLevelLimit

            int partLevel = partSerialized.level;
            // For example, a saved level of 0 becomes 1, and a level above partLevelLimit becomes
            // the limit.
            partLevel = Mathf.Clamp(partLevel, 1, DataShortcuts.sim.partLevelLimit);

            // Generate new part from preset or regenerate the old one based on things like generation version, if part generation version is behind, regenerate the part
            if (partPresetData == null)
            {
                // Reached when neither the saved key nor its suffix-stripped form resolves to a
                // preset.
                Debug.LogWarning($"Loaded part (serial {partSerialized.serial}) in {context} points to preset {partPreset} that can't be found, skipping it");
                return part;
            }

            // Outdated parts are rebuilt from preset, level and rating alone, so saved sockets,
            // hardpoints, subsystems, livery, charges and serial are not carried over.
            if (partSerialized.version < EquipmentUtility.generationVersionExpected)
            {
                if (DataShortcuts.sim.logEquipmentLoading)
                {
                    Debug.LogWarning($"Loaded part {partSerialized.preset} in {context} needs regenerating |" +
                        $" Version change: {partSerialized.version} → {EquipmentUtility.generationVersionExpected} |" +
                        $" Preset: {partPreset} | Level: {partLevel} | Rating: {partRating}");
                }
                part = UnitUtilities.CreatePartEntityFromPreset(partPreset, integrity, barrier, partLevel, partRating);
            }
            else
            {
                // Current-version parts keep their saved layout, livery, inventory flag and
                // serial.
                part = UnitUtilities.CreatePartEntityBase(partPreset, partSerialized.sockets, partSerialized.hardpoints, integrity, barrier, partPresetData, partSerialized.livery,
                    false, partSerialized.inventoryAdded, partSerialized.serial);

                if (part != null)
                {
                    // Rating and level are written after creation, so the repaired rating and
                    // clamped level take effect.
                    part.ReplaceRating(partRating);
                    part.ReplaceLevel(partLevel);
                    UnitUtilities.CreateSubsystemsFromSave(part, partSerialized.systems);

		            // Charges are applied only when positive; a saved 0 leaves whatever creation
		            // set.
		            if (partSerialized.charges > 0)
			            part.ReplaceChargeCount(partSerialized.charges);
                }
            }

            // Either creation path may yield null.
            if (part == null)
            {
                return null;
            }

            // When loading or generating a part, always handle its original level
            bool originalLevelMissing = partSerialized.levelOriginal <= 0;

            // For example, a levelOriginal of 0 with a clamped level of 5 records 5 as the
            // original level.
            int partLevelOriginal = originalLevelMissing ? partLevel : partSerialized.levelOriginal;
            part.ReplaceLevelOriginal(partLevelOriginal);

            part.ReplaceIntegrityNormalized(integrity);
            part.ReplaceBarrierNormalized(barrier);

            // This only ever sets the flag; a false in the save does not clear it.
            if (partSerialized.favorite)
            {
                part.isFavorite = true;
            }

            // Runs last so the cache reflects the final rating, level, subsystems and charges.
            DataHelperStats.RefreshStatCacheForPart(part, true);

            return part;
        }

        /// <summary>
        /// Turns event actors saved by internal name (the reverse of SaveActorsAsNames) back into
        /// the ids of the persistent entities of this session; actors whose entity no longer exists
        /// are left out.
        /// </summary>
        private static Dictionary<string, int> ResolveEntityLinkBackDictionary(Dictionary<string, string> namesInternal)
        {
            var result = new Dictionary<string, int>();
            foreach (var kvp in namesInternal)
            {
                // Only entities that exist and carry an id can be linked.
                var persistent = IDUtility.GetPersistentEntity(kvp.Value);
                if (persistent != null && persistent.hasId)
                    result.Add(kvp.Key, persistent.id.id);
                else
                    Debug.LogWarning($"Event actor {kvp.Key} not restored: no persistent entity named {kvp.Value}");
            }
            return result;
        }

        /// <summary>
        /// Does nothing for a null target or null memory. Pruning applies only when world
        /// generation changed and a survivor key set exists; with no set, every key is kept.
        /// </summary>
        private static void LoadMemoryToPersistentEntity(PersistentEntity targetPersistent, SortedDictionary<string, float> eventMemory, bool worldGenerationChanged)
        {
            if (targetPersistent == null)
            {
                return;
            }

            var containerMemoryDefinitions = DataMultiLinkerOverworldMemory.data;
            var generationSurvivors = DataMultiLinkerOverworldMemory.keysPersistedOnGeneration;

            bool pruneMemory = worldGenerationChanged && generationSurvivors != null;

            if (eventMemory != null)
            {
                foreach (var kvp in eventMemory)
                {
                    string key = kvp.Key;
                    if (pruneMemory && !generationSurvivors.Contains(key))
                    {
                        // Skip persisting the memory value
                        continue;
                    }

                    // Values are written key by key, and this method does not clear memory already
                    // on the entity.
                    OverworldUtility.SetMemoryFloat(targetPersistent, key, kvp.Value);
                }
            }
        }

        private static void LoadCustomMemoryToPersistentEntity(PersistentEntity targetPersistent, SortedDictionary<string, CustomMemoryValue> customMemorySerialized)
        {
            if (targetPersistent == null || customMemorySerialized == null)
            {
                return;
            }

            // The saved dictionary is copied into a new one, so the entity does not hold the
            // deserialized collection itself; keys are already unique, so Add cannot collide.
            var customMemory = new SortedDictionary<string, CustomMemoryValue>();

            foreach (var kvp in customMemorySerialized)
            {
                customMemory.Add(kvp.Key, kvp.Value);
            }

            // The whole component is replaced; a null input returns early and leaves existing
            // custom memory as it was.
            targetPersistent.ReplaceCustomMemory(customMemory);
        }
    }
}
