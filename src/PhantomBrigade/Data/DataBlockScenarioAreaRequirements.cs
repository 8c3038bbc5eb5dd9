/*
 * Plain data holder for a scenario's area requirements: two switches on by default, plus a tag
 * filter and a key list that both start empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioAreaRequirements
    {
        // Primary fields
        public System.Boolean tagFilterFromSite = true;
        public System.Boolean tagFilterUsed = true;
        /// <summary>
        /// Keeps tag names sorted by key, each mapped to a boolean.
        /// </summary>
        public System.Collections.Generic.SortedDictionary<System.String, System.Boolean> tagFilter = new System.Collections.Generic.SortedDictionary<System.String, System.Boolean>();
        public System.Collections.Generic.List<System.String> keys = new System.Collections.Generic.List<System.String>();

        // Empty constructor for serialization/interface purposes
        public DataBlockScenarioAreaRequirements()
        {
        }
    }
}
