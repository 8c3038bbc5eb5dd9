using Rewired;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Bundles the activation's visual, audio, light, recoil, timing and hit reaction blocks; each
    /// is null until set, so any of them can be absent.
    /// </summary>
    public class DataBlockSubsystemActivation_V2
    {
        public DataBlockSubsystemActivationVisual visual;
        public DataBlockSubsystemActivationAudio audio;
        public DataBlockSubsystemActivationLight light;
        public DataBlockSubsystemActivationRecoil recoil;
        public DataBlockSubsystemActivationTiming timing;
        public DataBlockSubsystemActivationHitReaction hitReaction;
    }
}
