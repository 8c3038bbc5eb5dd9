/*
 * Field-less flag component declared for both the Persistent and Equipment contexts.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    [Equipment]
    public sealed class Functional : IComponent
    {
        
    }
}
