/*
 * Groups float memory changes under a scenario context and a province key, starting with an empty
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockMemoryChangeGroupScenario
    {
        public MemoryChangeContextScenario context;
        public string provinceKey;
        public List<DataBlockMemoryChangeFloat> changes = new List<DataBlockMemoryChangeFloat>();
    }
}
