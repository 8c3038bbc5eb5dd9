/*
 * Equipment-context component keeping two int counts, turns and activations.
 */
using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class PartUsage : IComponent
    {
        public int turns;
        public int activations;
    }
}
