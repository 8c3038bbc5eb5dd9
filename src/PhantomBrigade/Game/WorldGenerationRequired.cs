/*
 * Field-less flag that is unique in the Persistent context, so at most one entity holds it.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Unique]
    [Persistent]
    public sealed class WorldGenerationRequired : IComponent
    {

    }
}
