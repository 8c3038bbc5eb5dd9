using PhantomBrigade.Overworld;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A check of one memory value of an entity against a value, or against another memory value
    /// of the same entity. An absent memory counts as 0; NoValueCheck only needs it present.
    /// </summary>
    public class DataBlockOverworldMemoryCheck
    {
        public string key;
        public MemoryValueCheckMode valueCheck = MemoryValueCheckMode.NoValueCheck;
        public float value;
        public bool valueFromMemory;
        public string valueFromMemoryKey;

        public bool IsPassed (PersistentEntity entity)
        {
            if (entity == null || string.IsNullOrEmpty (key))
                return false;

            bool present = entity.TryGetMemoryFloat (key, out float current);
            if (valueCheck == MemoryValueCheckMode.NoValueCheck)
                return present;

            float target = value;
            if (valueFromMemory)
                target = entity.TryGetMemoryFloat (valueFromMemoryKey, out float fromMemory) ? fromMemory : 0f;

            if (!present)
                current = 0f;

            switch (valueCheck)
            {
                case MemoryValueCheckMode.Less: return current < target;
                case MemoryValueCheckMode.LessEqual: return current <= target;
                case MemoryValueCheckMode.Equal: return UnityEngine.Mathf.Approximately (current, target);
                case MemoryValueCheckMode.GreaterEqual: return current >= target;
                case MemoryValueCheckMode.Greater: return current > target;
            }
            return false;
        }

        public override string ToString () => valueFromMemory ? $"{key} {valueCheck} {valueFromMemoryKey}" : $"{key} {valueCheck} {value}";
    }
}
