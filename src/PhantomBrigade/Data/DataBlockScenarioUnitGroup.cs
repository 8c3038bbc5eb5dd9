using YamlDotNet.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockScenarioUnitGroup : DataBlockScenarioSlot
    {
        /// <summary>
        /// Not serialized; the parent step sets it when it builds its groups.
        /// </summary>
        [HideInInspector, YamlIgnore, System.NonSerialized]
        public DataBlockScenarioStep parentStep; // source of the generated scenario unit group
       
        [HideInInspector, YamlIgnore]
        public int index;
        /// <summary>
        /// Controls whether other groups must use a different spawn group. With strict count on,
        /// the number of spawns has to match the block count exactly.
        /// </summary>
        public bool spawnGroupOccupied = true; // true if other groups need to use a different spawn group
        [HideInInspector] public bool spawnCountStrict = true; // true if number of spawns has to exactly match the count in the data block
        /// <summary>
        /// Only takes effect when the spawn count differs from the count in the data block.
        /// </summary>
        public bool spawnOrderRandom = true; // only used when number of spawns doesn't match the count in the data block
        public DataBlockScenarioSlotCheck check;

        public HashSet<string> combatTags;
        public bool factionBranchOverride;
        public string factionBranchKey;

        public int baseGrade;
        /// <summary>
        /// Together with baseGrade this gives the grade range; defaults are 0 to 2.
        /// </summary>
        public int maxGrade = 2;
        public bool cloneable = true;
        public List<PhantomBrigade.Functions.ICombatFunctionTargeted> functions;

        /// <summary>
        /// Empty hook that subclasses override to finish setup after YAML loading.
        /// </summary>
        public virtual void OnAfterDeserialization()
        {

        }

        /// <summary>
        /// What the group spawns, for logs; subclasses describe their own source of units.
        /// </summary>
        public virtual string GetDescription()
        {
            return GetReport();
        }

        public override string GetReport()
        {
            string baseText = base.GetReport();
            return $"{baseText} | Parent step: {(parentStep != null ? parentStep.key : "-")} | Index: {index}";
        }
    }
}
