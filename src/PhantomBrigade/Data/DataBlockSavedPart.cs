using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Saved part: its preset, generation values, condition and the subsystems installed in it,
    /// keyed by the hardpoint each occupies. Missing serial, rating and level are saved as -1.
    /// </summary>
    [Serializable]
    public class DataBlockSavedPart
    {
        public int version;
        public int serial = -1;
        public int rating = -1;
        public int level = -1;
        public int levelOriginal = -1;
        public bool favorite;
        public string preset;
        public string livery;
        public bool salvageable;
        public bool inventoryAdded;
        public int charges;

        /// <summary>
        /// Normalized integrity and barrier; a part is saved whole (1) when the value is unknown.
        /// </summary>
        public float integrity = 1f;
        public float barrier = 1f;

        public HashSet<string> sockets;
        public HashSet<string> hardpoints;
        public Dictionary<string, DataBlockSavedSubsystem> systems;
    }
}
