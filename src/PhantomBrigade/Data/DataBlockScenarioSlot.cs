using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSlot
    {
        /// <summary>
        /// Ignored by YAML and Unity serialization; the owning scenario has to set it again after
        /// loading, and GetReport prints "-" until it does.
        /// </summary>
        [HideInInspector, YamlIgnore, System.NonSerialized]
        public DataContainerScenario parentScenario;
        
        public string spawnGroupKey;
        public DataBlockOverworldEventSubcheckFloat filterDistancePlayer; // distance to player base without further filtering
        public DataBlockOverworldEventSubcheckFloat filterDistanceEnemy; // distance to combat site without further filtering
        public DataBlockOverworldEventSubcheckFloatKeyGeneric filterDistanceSpawn; // distance to spawn group
        public DataBlockOverworldEventSubcheckFloatKeyGeneric filterDistanceLocation; // distance to location
        public DataBlockOverworldEventSubcheckFloatKeyGeneric filterDistanceVolume; // distance to volume
        public DataBlockOverworldEventSubcheckFloatForStates filterDistanceState; // distance tied to a team state
        public DataBlockOverworldEventSubcheckFloatForRetreats filterDistanceRetreat; // distance tied to retreat state
        
        public DataBlockScenarioSlotSorting sorting;
        public DataBlockScenarioSlotRegistration spawnRegistration;
        public bool spawnTagsUsed = true;
        /// <summary>
        /// The default requires the outer perimeter tag, so a slot that sets no tags of its own
        /// still only matches outer perimeter spawn groups.
        /// </summary>
        public SortedDictionary<string, bool> spawnTags = new SortedDictionary<string, bool>()
        {
            { "perimeter_outer", true }
        };
        
        /// <summary>
        /// Ignored by YAML, so origin is empty after loading unless code fills it.
        /// </summary>
        [HideInInspector, YamlIgnore]
        public string origin;

        /// <summary>
        /// Subclasses override this; the base returns "?" so a slot of unknown kind still prints
        /// something.
        /// </summary>
        public virtual string GetDescription()
        {
            return "?";
        }
        
        public virtual string GetReport()
        {
            return $"Parent scenario: {(parentScenario != null ? parentScenario.key : "-")} | Origin: {origin}";
        }
    }
}
