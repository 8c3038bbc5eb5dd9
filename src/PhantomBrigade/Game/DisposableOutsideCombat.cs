/*
 * Field-less flag in the Persistent context that an entity either carries or does not.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class DisposableOutsideCombat : IComponent
    {

    }
}
