using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The tags of the combat scenarios an overworld entity starts.
    /// </summary>
    public class DataBlockOverworldEntityScenarios
    {
        public SortedDictionary<string, bool> tags;
    }
}
