/*
 * Field-less Persistent-context flag, separate from UnitSalvageExempted.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class UnitSalvageable : IComponent
    {

    }
}
