using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Passes when the unit matches the unit check, as the checked unit functions test it. Units
    /// outside combat fail; no check passes any unit in combat.
    /// </summary>
    [Serializable]
    public class CombatUnitCheck : ICombatUnitValidationFunction
    {
        public DataBlockScenarioSubcheckUnit unitCheck = new DataBlockScenarioSubcheckUnit();

        public bool IsValid(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent != null ? unitPersistent.GetLinkedCombatEntity() : null;
            if (unitCombat == null)
                return false;

            return ScenarioUtility.IsUnitMatchingCheck(unitPersistent, unitCombat, unitCheck);
        }
    }
}
