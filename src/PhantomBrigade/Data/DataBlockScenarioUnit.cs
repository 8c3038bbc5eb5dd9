/*
 * Serializable unit references for scenarios: an empty base type with three subclasses (a tag
 * filter, a preset link by key, and a whole embedded preset), so one base-typed field can hold any
 * of them.
 */
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Has no members and serves only as the common base type.
    /// </summary>
    [Serializable]
    public class DataBlockScenarioUnit
    {
        
    }

    [Serializable]
    public class DataBlockScenarioUnitFilter : DataBlockScenarioUnit
    {
        public bool tagsFromOverworld = true;
        public SortedDictionary<string, bool> tags = new SortedDictionary<string, bool>();
    }

    [Serializable]
    public class DataBlockScenarioUnitPresetLink : DataBlockScenarioUnit
    {
        public string preset;
    }

    [Serializable]
    public class DataBlockScenarioUnitPresetEmbedded : DataBlockScenarioUnit
    {
        public DataContainerUnitPreset preset = new DataContainerUnitPreset();
    }
}
