using System;
using static PhantomBrigade.Overworld.Components.PlayerDetectionStatus;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Saved detection meter of an overworld entity; the target is stored by internal name.
    /// </summary>
    [Serializable]
    public class DataBlockDetection
    {
        public string targetNameInternal;
        public float detectionAmount;
        public float tickTimer;
        public DetectionState state;
    }
}
