using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The tags of the combat areas an overworld entity fights in.
    /// </summary>
    public class DataBlockOverworldEntityAreas
    {
        public SortedDictionary<string, bool> tags;
    }
}
