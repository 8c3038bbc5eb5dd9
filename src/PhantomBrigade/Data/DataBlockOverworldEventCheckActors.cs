/*
 * Data holder of three string-keyed boolean maps, one each for world, unit and pilot presence.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventCheckActors
    {
        public Dictionary<string, bool> actorsWorldPresent;
        public Dictionary<string, bool> actorsUnitsPresent;
        public Dictionary<string, bool> actorsPilotsPresent;
    }
}
