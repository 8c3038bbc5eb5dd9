/*
 * Serializable holders: a briefing group pairs a key with a counter, and unit counts hold
 * immediate and delayed group tallies.
 */
using System;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockScenarioBriefingGroup
    {
        public string key;
        public int counter;
    }

    [Serializable]
    public class DataBlockScenarioBriefingUnitCounts 
    {
        public int groupsImmediate;
        public int groupsDelayed;
    }
}
