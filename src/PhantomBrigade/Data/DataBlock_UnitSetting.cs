/*
 * Data blocks used to configure unit presets: tag filters over parts and subsystems, a parent
 * preset reference, animation rotation overrides, an Entitas component carrying a preset key, and
 * an option list of part preset keys. Context fields such as parent socket group, blueprint,
 * faction branch, hierarchy and socket are excluded from YAML and hidden in the inspector. They
 * therefore start empty after loading and must be assigned at runtime before the filter preview or
 * the candidate key list can reflect the right socket. The preview and key helpers read shared
 * static data through DataHelperUnitEquipment and DataMultiLinker.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Functions;
using YamlDotNet.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Data
{
    public class DataBlockPartTagFilter
    {
        /// <summary>
        /// These three context fields are never saved to YAML, so the preview below uses whatever
        /// values runtime code last assigned.
        /// </summary>
        [HideInInspector]
        [YamlIgnore]
        public string parentSocketGroup;

        [YamlIgnore]
        [HideInInspector]
        public string parentUnitBlueprint;

        [HideInInspector]
        [YamlIgnore]
        public string parentFactionBranch;

        public SortedDictionary<string, bool> tags;

        private static bool AreFilterPreviewsVisible => DataMultiLinkerUnitPreset.Presentation.showFilterPreviews;

        private string filterPreview
        {
            get
            {
                // The preview asks the equipment helper for part presets that match the tags under
                // the parent socket group, blueprint and faction branch. It then formats them with
                // a "- " line prefix below a header giving the count, for example "3 filtered
                // parts:" followed by the list.
                List<string> keys = DataHelperUnitEquipment.FilterPartPresetsForSocketGroup(this.parentSocketGroup, this.tags, this.parentUnitBlueprint, this.parentFactionBranch);
                string formatted = UtilityString.ToStringFormatted(keys, true, null, true, "- ");
                return $"{keys.Count} filtered parts:\n{formatted}";
            }
        }
    }

    public class DataBlockSubsystemTagFilter
    {
        public SortedDictionary<string, bool> tags;
    }

    public class DataBlockUnitPresetParent
    {
        public string key;

        [HideInInspector]
        [YamlIgnore]
        public string hierarchy;
    }

    public class DataBlockUnitAnimationOverrides
    {
        public float primaryRotationSpeed;
        public float secondaryRotationSpeed;
        public float secondaryYawLimit;
        public float secondaryPitchLimit;
    }

    /// <summary>
    /// Entitas component whose single string field holds a unit preset key.
    /// </summary>
    [PersistentAttribute]
    public sealed class DataKeyUnitPreset: IComponent
    {
        public string s;
    }

    public class DataBlockUnitPresetOption
    {
        [HideInInspector]
        [YamlIgnore]
        public string socket;

        public List<string> keys = new List<string>();

        /// <summary>
        /// With a non-empty socket, candidates are the part presets the helper returns for that
        /// socket. With a null or empty socket, every loaded part preset key is offered.
        /// </summary>
        private IEnumerable<string> GetPresetKeys()
        {
            if (!string.IsNullOrEmpty(socket))
            {
                return DataHelperUnitEquipment.GetPartPresetsForSocket(socket, true);
            }
            else
            {
                return DataMultiLinker<DataContainerPartPreset>.data.Keys;
            }
        }

        private void Sort()
        {
            // keys can be null despite its initializer if it is assigned null, and the check
            // avoids calling Sort on null.
            if (keys != null)
            {
                keys.Sort();
            }
        }
    }
}
