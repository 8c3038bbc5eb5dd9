using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// What the player knows about an overworld entity. sensorContactSeconds is the time since
    /// the last sensor contact, measured at saving.
    /// </summary>
    [Serializable]
    public class DataBlockIntel
    {
        public bool known;
        public bool recognized;
        public float sensorContactSeconds;
    }
}
