/*
 * An unprefixed flag whose DestroyEntity cleanup destroys every entity that carries it.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    [FlagPrefix("")]
    [Cleanup(CleanupMode.DestroyEntity)]
    public sealed class TriggerStay : IComponent { }
}
