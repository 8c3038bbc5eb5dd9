/*
 * Declares an empty flag component in the OverworldAction context.
 */
using Entitas;

namespace PhantomBrigade.Overworld.Components
{
    [OverworldAction]
    public sealed class InteractionEvent : IComponent
    {
    }
}
