/*
 * Equipment-context component carrying a single int, i, for each entity that has it.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class ChargeCount : IComponent
    {
        public int i;
    }
}
