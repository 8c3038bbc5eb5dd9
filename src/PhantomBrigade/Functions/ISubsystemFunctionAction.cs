using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function tied to an action of the part the subsystem sits in.
    /// </summary>
    [TypeHinted]
    public interface ISubsystemFunctionAction
    {
        void OnPartEventAction(EquipmentEntity part, PhantomBrigade.Data.DataContainerSubsystem subsystem, string context, ActionEntity action);
    }
}
