/*
 * Maps string keys, kept sorted, to lists of part tag filters for serialization.
 */
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockFactionPartFilters
    {
        public SortedDictionary<string, List<DataBlockPartTagFilter>> filters;
    }
}
