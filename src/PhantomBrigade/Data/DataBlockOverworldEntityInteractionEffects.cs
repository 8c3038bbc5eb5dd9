using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Effects on the player on entering the range of an overworld entity and while staying in it.
    /// </summary>
    public class DataBlockOverworldEntityInteractionEffects
    {
        public HashSet<string> effectsOnEntry;
        public HashSet<string> effectsOverTime;
    }
}
