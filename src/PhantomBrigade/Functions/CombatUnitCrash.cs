/*
 * Crashes a unit through CombatActionEvent.CrashUnit, passing null as the second argument. Units
 * without a combat entity, units not flagged crashable, and units carrying a composite link are
 * left alone.
 */
using System;
using PhantomBrigade.Data;
using PhantomBrigade.Combat;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitCrash : ICombatFunctionTargeted
    {
        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            if (!unitCombat.isCrashable || unitCombat.hasUnitCompositeLink)
                return;
            
            CombatActionEvent.CrashUnit(unitCombat, null);
        }
    }
}
