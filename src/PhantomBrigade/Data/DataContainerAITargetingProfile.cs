/*
 * Keyed AI targeting profile that holds a priority and one float value for each targeting stat
 * type.
 */
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerAITargetingProfile : DataContainer
    {
        public int priority = 0;
        /// <summary>
        /// Starts empty, and each stat type maps to at most one value.
        /// </summary>
        public Dictionary<AI.CombatAITargetingUtils.StatType, float> values = new Dictionary<AI.CombatAITargetingUtils.StatType, float>();
    }
}
