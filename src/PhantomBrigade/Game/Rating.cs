/*
 * Equipment-context component holding a single int, i, for an entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Rating : IComponent
    {
        public int i;
    }
}
