/*
 * Field-less flag component in the Persistent context, marking entities by presence.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class OverworldTag : IComponent
    {

    }
}
