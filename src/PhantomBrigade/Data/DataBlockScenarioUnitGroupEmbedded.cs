/*
 * Unit group whose units are listed inline. GetDescription reports the unit count, or "no units"
 * when the list is null or empty.
 */
using System;
using YamlDotNet.Serialization;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockScenarioUnitGroupEmbedded : DataBlockScenarioUnitGroup
    {
        public List<DataBlockScenarioUnitResolver> units = new List<DataBlockScenarioUnitResolver>();

        public override string GetDescription()
        {
            if (units != null && units.Count > 0)
                return $"embedded, { units.Count } units";

            return "embedded, no units";
        }
    }
}
