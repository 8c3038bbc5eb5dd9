/*
 * Data holder bundling target subchecks: tags paired with their own check method, event memory,
 * AI, resources, pilots, units, faction and resupply point.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventCheckTarget
    {
        public EntityCheckMethod tagsMethod;
        public List<DataBlockOverworldEventSubcheckTag> tags;
        public DataBlockOverworldMemoryCheckGroup eventMemory;
        public DataBlockOverworldEventSubcheckAI ai;
        /// <summary>
        /// Resource subchecks are keyed by string, each entry holding an integer subcheck.
        /// </summary>
        public Dictionary<string, DataBlockOverworldEventSubcheckInt> resources;
        public DataBlockOverworldEventSubcheckPilots pilots;
        public DataBlockOverworldEventSubcheckBool units;
        public DataBlockOverworldEventSubcheckFaction faction;
        public DataBlockOverworldEventSubcheckBool resupplyPoint;
    }
}
