/*
 * Export settings and subclasses of the unit subcheck. DataBlockScenarioSubcheckUnitFilter keeps
 * its own sort, limit and repeat settings and runs the limited filter with them. It then exports
 * the limited result to memory and the blackboard under its own keys, after the base filter has
 * already exported the unlimited set under the inherited keys. The remaining classes are plain
 * data: connected unit keys, a counted subcheck, and relative transform criteria.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using YamlDotNet.Serialization;

using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.Data
{
    public class DataBlockUnitFilterBlackboardExport
    {
        /// <summary>
        /// True saves every unit under the key; false saves only the first one.
        /// </summary>
        public bool indexed;
        public string key = "tgt";
    }
    
    public class DataBlockUnitFilterMemoryExport
    {
        public string key = "combat_sc_targets_present";
    }
    
    public class DataBlockScenarioSubcheckUnitFilter : DataBlockScenarioSubcheckUnit
    {
        public int unitLimit = -1; // using the calculation approach from actions, -1 means maximum
        public TargetSortMode sort;
        public bool unitRepeats;
        /// <summary>
        /// The list returned is one of the base class's shared static lists, so the next filter
        /// call on any instance overwrites it.
        /// </summary>
        public List<CombatEntity> GetFilteredUnitsUsingSettings(Vector3 originPosition = default(Vector3), Vector3 originDirection = default(Vector3), int desiredFactionOverride = -1)
        {
            List<CombatEntity> units = GetFilteredUnitsWithLimit(sort, unitLimit, unitRepeats, originPosition, originDirection, desiredFactionOverride);

            if (exportCountToMemoryLimited != null && !string.IsNullOrEmpty(exportCountToMemoryLimited.key))
            {
                // A null list exports a count of 0.
                int count = units != null ? units.Count : 0;
                PersistentEntity messageTarget = IDUtility.playerBasePersistent;
                OverworldUtility.SetMemoryFloat(messageTarget, exportCountToMemoryLimited.key, count);
            }
            
            if (units != null && exportEntitiesToBlackboardLimited != null && !string.IsNullOrEmpty(exportEntitiesToBlackboardLimited.key))
            {
                string key = exportEntitiesToBlackboardLimited.key;
                
                if (exportEntitiesToBlackboardLimited.indexed)
                    ScenarioUtility.SaveEntitiesToGlobalBlackboard(key, units);
                else
                    ScenarioUtility.SaveEntityToGlobalBlackboard(key, units.FirstOrDefault());
            }
            
            return units;
        }
        
        /// <summary>
        /// Kept separate from the inherited exports, so the full set and the limited set can go to
        /// different keys in the same call.
        /// </summary>
        public DataBlockUnitFilterBlackboardExport exportEntitiesToBlackboardLimited;
        public DataBlockUnitFilterMemoryExport exportCountToMemoryLimited;
    }
    
    public class DataBlockScenarioSubcheckUnitCompositeConnected : DataBlockScenarioSubcheckUnit
    {
        /// <summary>
        /// Starts as an empty set rather than null.
        /// </summary>
        public HashSet<string> unitKeys = new HashSet<string>();
    }
    
    public class DataBlockScenarioSubcheckUnitCounted : DataBlockScenarioSubcheckUnit
    {
        /// <summary>
        /// Integer subcheck, applied on top of the inherited unit criteria.
        /// </summary>
        public DataBlockOverworldEventSubcheckInt count;
    }
    
    public class DataBlockScenarioSubcheckUnitRelativeTransform 
    {
        public TargetFromSource origin;
        public Vector3 directionOriginRotation;

        public DataBlockOverworldEventSubcheckFloat directionDot;
        public DataBlockOverworldEventSubcheckFloat directionDotFlat;
        public DataBlockOverworldEventSubcheckFloat directionAngle;

        public SubsystemRetargetFilterRange distance;
    }
}
