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
        public SortedDictionary<string, DataBlockAnimationStateAudioEvent> animationAudioEvents = new SortedDictionary<string, DataBlockAnimationStateAudioEvent> ();
    }
}
