/*
 * Kills a unit by passing its combat entity to CombatActionEvent.OnDestruction with the flag
 * false; units without a combat entity are ignored.
 */
using PhantomBrigade.Combat;
using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitDestroy : ICombatFunctionTargeted
    {
        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            // Kill the unit

            CombatActionEvent.OnDestruction(unitCombat, false);
        }
    }
}
