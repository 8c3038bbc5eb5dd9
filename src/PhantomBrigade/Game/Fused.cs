/*
 * Field-less flag component in the Equipment context with no stored values.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Fused : IComponent
    {

    }
}
