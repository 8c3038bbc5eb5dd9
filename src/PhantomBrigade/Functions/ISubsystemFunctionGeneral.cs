using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function run on the general part events of its unit.
    /// </summary>
    [TypeHinted]
    public interface ISubsystemFunctionGeneral
    {
        void OnPartEventGeneral(EquipmentEntity part, PhantomBrigade.Data.DataContainerSubsystem subsystem, string context);
    }
}
