/*
 * Declares an action flag whose entities Entitas' generated cleanup destroys, with FlagPrefix("")
 * dropping the usual "is" name prefix.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [Cleanup(CleanupMode.DestroyEntity), FlagPrefix("")]
    [OverworldAction]
    public sealed class InteractionRangeEvent : IComponent
    {
    }
}
