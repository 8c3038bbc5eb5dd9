    /*
     * Equipment-context component holding one float, f, for an entity.
     */
    using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class IntegrityNormalized : IComponent
    {
        public float f;
    }
}
