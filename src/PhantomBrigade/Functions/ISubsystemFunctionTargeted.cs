using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function run against a target unit.
    /// </summary>
    [TypeHinted]
    public interface ISubsystemFunctionTargeted
    {
        void OnPartEventTargeted(EquipmentEntity part, PhantomBrigade.Data.DataContainerSubsystem subsystem, string context, UnityEngine.Vector3 position, UnityEngine.Vector3 direction, UnityEngine.Vector3 targetPosition, CombatEntity targetUnitCombat, CombatEntity projectile);
    }
}
