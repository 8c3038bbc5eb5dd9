/*
 * Equipment-context component with its own int, i, kept separately from Level.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class LevelOriginal : IComponent
    {
        public int i;
    }
}
