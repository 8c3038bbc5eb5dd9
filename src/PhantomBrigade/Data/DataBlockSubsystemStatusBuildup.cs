using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Describes a status buildup by key, with amount 1 by default and an optional stat multiplier
    /// name.
    /// </summary>
    public class DataBlockSubsystemStatusBuildup
    {
        public string key;
        public float amount = 1f;
        public string statMultiplier;
    }
}
