    /*
     * Equipment-context component that stores a single float, f, per entity.
     */
    using Entitas;

namespace PhantomBrigade.Game
{
    [Equipment]
    public sealed class DestructionTime : IComponent
    {
        public float f;
    }
}
