using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Counts the deployed, visible and intact combat units the unit check selects (running its
    /// memory and blackboard exports) and passes by the count rule, or, with no count rule, when
    /// any unit is found. A missing check never passes, as with the state's own unit checks.
    /// </summary>
    [Serializable]
    public class CombatUnitCountCheck : ICombatStateValidationFunction
    {
        public DataBlockScenarioSubcheckUnitCounted unitCheck;

        public bool IsValid(string stateKey, DataBlockScenarioState state)
        {
            if (unitCheck == null)
                return false;

            int count = unitCheck.GetFilteredUnits().Count;
            return unitCheck.count != null ? unitCheck.count.IsPassed(true, count) : count > 0;
        }
    }
}
