using System;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Adds the unit status named by key to the unit, with its definition's durations. Units
    /// outside combat are left alone.
    /// </summary>
    [Serializable]
    public class CombatUnitStatusAdd : ICombatFunctionTargeted
    {
        public string key;

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            UnitStatusUtility.AddStatus(unitCombat, key, UnitStatusSource.Function);
        }
    }
}
