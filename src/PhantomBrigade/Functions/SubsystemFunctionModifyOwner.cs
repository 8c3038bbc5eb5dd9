/*
 * The general, targeted and action part events all lead to one Run that ignores the context,
 * positions, targets and action. It finds the unit owning the part and runs each targeted function
 * on that unit in list order.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function that applies its unit functions to the unit owning the subsystem.
    /// </summary>
    [Serializable]
    public class SubsystemFunctionModifyOwner : ISubsystemFunctionGeneral, ISubsystemFunctionTargeted, ISubsystemFunctionAction
    {
        public List<ICombatFunctionTargeted> functions;

        public void OnPartEventGeneral(EquipmentEntity part, DataContainerSubsystem subsystem, string context)
        {
            Run(part);
        }

        public void OnPartEventTargeted(EquipmentEntity part, DataContainerSubsystem subsystem, string context, Vector3 position, Vector3 direction, Vector3 targetPosition, CombatEntity targetUnitCombat, CombatEntity projectile)
        {
            Run(part);
        }

        public void OnPartEventAction(EquipmentEntity part, DataContainerSubsystem subsystem, string context, ActionEntity action)
        {
            Run(part);
        }

        private void Run(EquipmentEntity part)
        {
            var unitPersistent = EquipmentUtility.GetPartParentUnit(part);
            // A part with no parent unit, or a missing function list, does nothing.
            if (unitPersistent == null || functions == null)
                return;

            // Null entries are skipped, so an empty slot doesn't stop the later functions.
            foreach (var function in functions)
                function?.Run(unitPersistent);
        }
    }
}
