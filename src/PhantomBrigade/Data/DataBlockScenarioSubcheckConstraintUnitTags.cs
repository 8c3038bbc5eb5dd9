/*
 * A tag filter, stored as a sorted map of tag keys to bools.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSubcheckConstraintUnitTags
    {
        public SortedDictionary<string, bool> filter;
    }
}
