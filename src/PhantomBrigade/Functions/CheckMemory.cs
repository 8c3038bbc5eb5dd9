using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Passes when the memory of the checked entity (base, site or province) meets the checks.
    /// </summary>
    [Serializable]
    public class CheckMemory : IOverworldValidationFunction
    {
        public DataBlockOverworldMemoryCheckGroup memory = new DataBlockOverworldMemoryCheckGroup();

        public bool IsValid(PersistentEntity entityPersistent)
        {
            return entityPersistent != null && (memory == null || memory.IsPassed(entityPersistent));
        }
    }
}
