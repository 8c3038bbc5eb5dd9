    /*
     * Equipment-context component holding one float, f, separate from BarrierLimitUnscaled.
     */
    using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class BarrierNormalized : IComponent
    {
        public float f;
    }
}
