using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Resources given for dismantling equipment that carries all of the given tags.
    /// </summary>
    public class DataBlockDismantlingReward
    {
        public SortedDictionary<string, bool> tags;
        public SortedDictionary<string, float> resources;
    }
}
