using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A pending state machine message. The timer is relative to the simulation time at saving:
    /// zero or less means the message is queued at once on load.
    /// </summary>
    [Serializable]
    public class DataBlockFSMMessage
    {
        public float timer;
        public string msg;
        public bool stateSpecific;
    }
}
