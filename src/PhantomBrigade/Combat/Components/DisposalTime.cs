/*
 * Holds one float value on an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class DisposalTime : IComponent
    {
        public float f;
    }
}
