using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Data;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioAudio
    {
        /// <summary>
        /// Set realtime to false to measure time in scaled time, which changes when game speed
        /// changes.
        /// </summary>
        public float time; // measured from the start of the scenario
        public bool realtime = true; // use realtime instead of scaled time
    }

    public class DataBlockScenarioAudioEvent : DataBlockScenarioAudio
    {
        public string key;
    }

    public class DataBlockScenarioAudioState : DataBlockScenarioAudio
    {
        public string key;
        /// <summary>
        /// Sets the named audio state to this state value.
        /// </summary>
        public string state;
    }

    public class DataBlockScenarioAudioSync : DataBlockScenarioAudio
    {
        public string key;
        /// <summary>
        /// Syncs the named audio parameter to this value.
        /// </summary>
        public float value;
    }
}
