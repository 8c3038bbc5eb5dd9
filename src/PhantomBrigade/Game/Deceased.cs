/*
 * Field-less flag component in the Persistent context; its presence on an entity is the only
 * state.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class Deceased : IComponent
    {
        
    }
}
