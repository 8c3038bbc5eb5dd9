/*
 * Field-less flag component in the Equipment context with no fields.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Subsystem: IComponent
    {
        
    }
}
