using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Sounds tied to animation states, by state name.
    /// </summary>
    public class DataContainerAnimationAudioSettings : DataContainerUnique
    {
        public bool cameraMovementSyncs;
        public float mechMassMax;
        public float mechMassMin;
        public bool replayAudioUsed;

        // A repeat of the same event within this many unscaled seconds and this distance is dropped
        public float lastPlayUnscaledTimeThreshold = 0.05f;
        public float lastPlayDistanceThreshold = 3f;
        public SortedDictionary<string, DataBlockAnimationStateAudioEvent> animationAudioEvents = new SortedDictionary<string, DataBlockAnimationStateAudioEvent> ();
    }
}
