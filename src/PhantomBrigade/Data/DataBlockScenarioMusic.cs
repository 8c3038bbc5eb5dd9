/*
 * Music settings for scenario steps. A mood is a key plus an execution flag. Reactive music is a
 * modifier mode with a value, a turn count and a pause flag.
 */
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioMusicMood
    {
        public string key;
        public bool executionAllowed = true;
    }

    public class DataBlockScenarioReactiveMusic
    {
        public MusicReactiveModifier.Mode mode;
        public int value;
        public int numberOfTurns;
        public bool pauseEvaluation;
    }
}
