using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How an overworld entity sends reinforcements.
    /// </summary>
    public class DataBlockOverworldEntityReinforcements
    {
        public float threatMultiplier = 1f;
        public List<string> reinforcementKeys;
    }
}
