using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A kind of convoy: the tags of the squad it spawns, and the tags its start and destination
    /// sites must have.
    /// </summary>
    public class DataBlockOverworldConvoy : DataContainer
    {
        public Dictionary<string, bool> convoyTags = new Dictionary<string, bool> ();
        public List<DataBlockOverworldSpawningSubcheckTag> startLocationTags;
        public List<DataBlockOverworldSpawningSubcheckTag> destinationLocationTags;
    }
}
