using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// DestroyEntity cleanup means the generated system destroys every entity carrying this flag,
    /// not just the flag itself.
    /// </summary>
    [Combat]
    [FlagPrefix("")]
    [Cleanup(CleanupMode.DestroyEntity)]
    public sealed class TriggerEnter : IComponent { }
}
