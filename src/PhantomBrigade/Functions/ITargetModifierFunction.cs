using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A modifier applied to the target point that a TargetFromSource resolves.
    /// </summary>
    [TypeHinted]
    public interface ITargetModifierFunction
    {
    }
}
