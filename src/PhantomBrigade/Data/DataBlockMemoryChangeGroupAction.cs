/*
 * Groups float memory changes under an action context and a province key, and the changes list
 * starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockMemoryChangeGroupAction
    {
        public MemoryChangeContextAction context;
        public string provinceKey;
        public List<DataBlockMemoryChangeFloat> changes = new List<DataBlockMemoryChangeFloat>();
    }
}
