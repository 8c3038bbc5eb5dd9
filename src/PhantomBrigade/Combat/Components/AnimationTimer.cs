/*
 * Holds one float value on an entity in the Entitas Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class AnimationTimer : IComponent
    {
        public float f;
    }
}
