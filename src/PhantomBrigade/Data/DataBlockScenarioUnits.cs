using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Unit groups added to the scenarios carrying all of the given tags, in a step of their own
    /// when step is set.
    /// </summary>
    public class DataBlockScenarioUnits
    {
        public SortedDictionary<string, bool> tags;
        public bool step;
        public List<DataBlockScenarioUnitGroup> unitGroups;
    }
}
