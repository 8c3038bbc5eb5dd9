/*
 * Field-less flag in the Equipment context, marking an entity by its presence alone.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Favorite : IComponent
    {

    }
}
