/*
 * Main menu music data: a track tempo and a list of timed cues, each placed at a bar.
 */
using System.Collections.Generic;

using UnityEngine;

namespace PhantomBrigade.Data.UI
{
    public class DataBlockMainMenuTrackCue
    {
        public int bar;
        public float time;
        public float duration;
    }

    public class DataBlockMainMenuTrack
    {
        public int trackBPM;
        public List<DataBlockMainMenuTrackCue> cues;
    }
}
