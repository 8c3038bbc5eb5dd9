/*
 * A field-less flag that is removed from every entity carrying it when cleanup runs.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	[Cleanup(CleanupMode.RemoveComponent)]
	public sealed class CollisionPenetrating : IComponent { }
}
