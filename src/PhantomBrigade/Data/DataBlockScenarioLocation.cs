using UnityEngine;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioLocationVisual
    {
        /// <summary>
        /// Placeholder prop that appears when the location becomes active.
        /// </summary>
        public string key = "obj_prop_loot_01";
        public bool reactionAnimation = true;
    }

    public class DataBlockScenarioStateLocationRetreat 
    {
        public bool commsUsed;
    }

    public class DataBlockScenarioStateLocation 
    {
        public IDataBlockAreaLocationProvider locationProvider;
        public DataBlockScenarioLocationVisual visual; // visual to serve as a placeholder and reaction to location becoming active
        public bool visibleInWorld = true;
    }
    
    public class DataBlockScenarioSubcheckLocationOccupied 
    {
        public string locationSourceName;
        /// <summary>
        /// Leaving this unset searches all locations, as the field comment says.
        /// </summary>
        public CombatLocationSource locationSource; // if null, search among all locations
        public DataBlockOverworldEventSubcheckBool occupied;
        public DataBlockOverworldEventSubcheckFloat distance; // used only when distance filter has been specified, otherwise the entire location is checked for occupancy
    }
}
