/*
 * Equipment-context component storing one int, i, for each entity.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Serial : IComponent
    {        
        public int i;
    }
}
