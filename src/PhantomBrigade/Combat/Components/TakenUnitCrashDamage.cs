using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// A field-less flag that FlagPrefix("has") turns into a hasTakenUnitCrashDamage boolean
    /// property.
    /// </summary>
    [Combat]
    [FlagPrefix("has")]
    public sealed class TakenUnitCrashDamage : IComponent { }
}
