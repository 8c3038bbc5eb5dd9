using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// What an overworld entity produces over time and the events run when it is done.
    /// </summary>
    public class DataBlockOverworldEntityProduction
    {
        public float duration;
        public HashSet<string> eventsOnCompletion;
    }
}
