/*
 * Sets who may control a unit in combat by writing both flags straight onto its combat entity,
 * independently of each other, so both or neither can be enabled; the defaults give AI control
 * only.
 */
using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitControlChange : ICombatFunctionTargeted
    {
        public bool ai = true;
        public bool player = false;

        public void Run(PersistentEntity unitPersistent)
        {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            unitCombat.isAIControllable = ai;
            unitCombat.isPlayerControllable = player;
        }
    }
}
