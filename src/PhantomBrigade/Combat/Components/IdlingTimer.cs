/*
 * Stores one float value as a component on a Combat entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class IdlingTimer : IComponent
    {
        public float f;
    }
}
