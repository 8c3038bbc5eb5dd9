    /*
     * Equipment-context component that stores a single float, f, for an entity.
     */
    using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class BarrierLimitUnscaled : IComponent
    {
        public float f;
    }
}
