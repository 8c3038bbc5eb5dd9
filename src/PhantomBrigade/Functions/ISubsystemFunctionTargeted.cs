using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A subsystem function run against a target unit.
    /// </summary>
    [TypeHinted]
    public interface ISubsystemFunctionTargeted
    {
    }
}
