/*
 * Stores a single float value on an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UnitCrashDamageCooldown : IComponent
    {
        public float f;
    }
}
