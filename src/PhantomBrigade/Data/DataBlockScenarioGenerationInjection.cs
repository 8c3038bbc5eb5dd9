/*
 * Data block for injecting a scenario during generation. It holds an on-by-default switch, a group
 * name defaulting to "default", a tag filter that starts empty, and two lists of overworld
 * validation functions that stay null until filled.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioGenerationInjection
    {
        // Primary fields
        public System.Boolean enabled = true;
        public System.String group = "default";
        public System.Collections.Generic.SortedDictionary<System.String, System.Boolean> tagFilter = new System.Collections.Generic.SortedDictionary<System.String, System.Boolean>();
        /// <summary>
        /// The base and site lists hold the same interface type but are kept separate.
        /// </summary>
        public System.Collections.Generic.List<IOverworldValidationFunction> functionsBase = default;
        public System.Collections.Generic.List<IOverworldValidationFunction> functionsSite = default;

        // Empty constructor for serialization/interface purposes
        public DataBlockScenarioGenerationInjection()
        {
        }
    }
}
