/*
 * Saves a unit's combat entity to the global blackboard under the configured key through
 * ScenarioUtility. A unit without a combat entity, or a null or empty key, results in no write.
 */
using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitBlackboardSet : ICombatFunctionTargeted
    {
        public string key = string.Empty;

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity combat = unitPersistent.GetLinkedCombatEntity();
            if (combat == null)
                return;

            if (string.IsNullOrEmpty(key))
                return;

            ScenarioUtility.SaveEntityToGlobalBlackboard(key, combat);
        }
    }
}
