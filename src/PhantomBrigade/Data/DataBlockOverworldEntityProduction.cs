using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// What an overworld entity produces over time and the events run when it is done.
    /// </summary>
    public class DataBlockOverworldEntityProduction
    {
        public float duration;
        public int limit;

        /// <summary>
        /// Only entities of these factions produce; none listed means every faction.
        /// </summary>
        public HashSet<string> controllingFactions;
        public HashSet<string> eventsOnCompletion;
    }
}
