using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioCommLink
    {
        /// <summary>
        /// Seconds from scenario start.
        /// </summary>
        public float time; // measured from the start of the scenario
        public bool hidden;
        public string key;
    }
}
