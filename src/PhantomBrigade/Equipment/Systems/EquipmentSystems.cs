/*
 * Groups equipment systems into one Entitas feature, adding only the equipment cleanup systems
 * built from the shared contexts.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Equipment.Systems
{
    public class EquipmentSystems : Feature
    {
        public EquipmentSystems(Contexts contexts)
        {
            Add(new EquipmentCleanupSystems(contexts));
        }
    }
}
