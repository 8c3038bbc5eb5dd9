/*
 * Unit group that refers to another group by key. Its description is "link" followed by that key.
 */
using YamlDotNet.Serialization;
using System;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockScenarioUnitGroupLink : DataBlockScenarioUnitGroup
    {
        public string key;

        public override string GetDescription()
        {
            return $"link {key}";
        }
    }
}
