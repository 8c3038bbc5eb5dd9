using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Settings of the reactive combat music: how progress starts, how far it moves per step, and
    /// which music state each progress value plays.
    /// </summary>
    public class DataContainerSettingsMusic : DataContainerUnique
    {
        /// <summary>
        /// A progress value of the music and the state it plays. powerBalanceThreshold is the
        /// smallest balance of power (friendly to enemy) that selects it.
        /// </summary>
        public struct MusicReactThreshold
        {
            public int progress;
            public float powerBalanceThreshold;
            public string mood;

            /// <summary>
            /// The default value (no threshold found) has no mood to play.
            /// </summary>
            public bool IsValid => !string.IsNullOrEmpty (mood);
        }

        public int startingMusicProgress;
        public int maxStep = 1;

        /// <summary>
        /// While at least this many friendly units stand, progress doesn't fall below
        /// minProgressWhileTeamIntact.
        /// </summary>
        public int teamIntactThreshold;
        public int minProgressWhileTeamIntact;

        public List<MusicReactThreshold> reactiveMusicThresholds = new List<MusicReactThreshold> ();
    }
}
