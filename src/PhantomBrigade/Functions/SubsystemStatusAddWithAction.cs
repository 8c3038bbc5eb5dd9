using System;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// An action function of a subsystem: the unit status named by key comes with the action.
    /// </summary>
    [Serializable]
    public class SubsystemStatusAddWithAction : ISubsystemFunctionAction
    {
        public string key;

        public void OnPartEventAction(EquipmentEntity part, DataContainerSubsystem subsystem, string context, ActionEntity action)
        {
            var unitCombat = EquipmentUtility.GetPartParentUnit(part)?.GetLinkedCombatEntity();
            if (unitCombat != null)
                UnitStatusUtility.AddStatus(unitCombat, key, UnitStatusSource.Function);
        }
    }
}
