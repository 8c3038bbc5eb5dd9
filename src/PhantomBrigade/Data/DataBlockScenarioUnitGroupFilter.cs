/*
 * Unit group chosen by a tag filter rather than by listed units. It holds filtered group links
 * that YAML ignores, a flag for adding a faction branch tag, and the tag map. GetDescription
 * prints the tags as key-value pairs.
 */
using YamlDotNet.Serialization;
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockScenarioUnitGroupFilter : DataBlockScenarioUnitGroup
    {
        [YamlIgnore]
        public List<DataContainerLink<DataContainerCombatUnitGroup>> groupsFiltered;

        public bool tagsFromFactionBranch = true; // if true, a tag for target faction branch key will be added
        private string branchKey = "branch_army";

        public SortedDictionary<string, bool> tags = new SortedDictionary<string, bool>();

        /// <summary>
        /// Static, so one map is shared by every instance.
        /// </summary>
        private static SortedDictionary<string, bool> tagsCombined = new SortedDictionary<string, bool>();

        public override void OnAfterDeserialization()
        {
        }

        public override string GetDescription()
        {
            return $"filter {UtilityString.ToStringFormattedKeyValuePairs(tags)}";
        }
    }
}
