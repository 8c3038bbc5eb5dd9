/*
 * Field-less flag in the Equipment context, meaningful only by its presence.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Salvageable : IComponent
    {

    }
}
