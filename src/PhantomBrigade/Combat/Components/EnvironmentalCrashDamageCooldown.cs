/*
 * Stores a single float per entity as a Combat component.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class EnvironmentalCrashDamageCooldown : IComponent
    {
        public float f;
    }
}
