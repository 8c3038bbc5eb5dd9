/*
 * Holds one cutscene subtitle: its start time, its duration, and display text that is not read
 * from or written to YAML.
 */
using System;
using YamlDotNet.Serialization;

using UnityEngine;
using Random = System.Random;

namespace PhantomBrigade.Data
{
    public class DataBlockCutsceneSubtitle
    {
        public float time;
        public float duration;

        [YamlIgnore]
        [TextArea]
        public string textContent = string.Empty;
    }
}
