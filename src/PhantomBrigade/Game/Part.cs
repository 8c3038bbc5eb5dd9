/*
 * Field-less flag component in the Equipment context with no data.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Part : IComponent
    {
        
    }
}
