/*
 * Holds per-socket integer scaling that is written to YAML, plus float proportions that YAML skips
 * and that start null.
 */
using System.Collections.Generic;

using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DirectionToSocket
    {
        [YamlDotNet.Serialization.YamlIgnore]
        public Dictionary<string, float> socketProportions;

        public SortedDictionary<string, int> socketScaling = new SortedDictionary<string, int>();
    }
}
