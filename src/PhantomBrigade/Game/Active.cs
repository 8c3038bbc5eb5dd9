/*
 * Field-less flag component in the Equipment context, so an entity either has it or does not.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Active : IComponent
    {

    }
}
