/*
 * Equipment-context component storing a single int, i, per entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class Level : IComponent
    {
        public int i;
    }
}
