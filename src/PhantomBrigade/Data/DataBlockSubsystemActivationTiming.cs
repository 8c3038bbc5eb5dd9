using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Holds activation timing: timeFrom 0, timeTo 1 and exponent 1 by default.
    /// </summary>
    public class DataBlockSubsystemActivationTiming
    {
        public float timeFrom = 0f;
        public float timeTo = 1f;
        public float exponent = 1f;
    }
}
