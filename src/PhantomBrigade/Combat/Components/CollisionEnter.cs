/*
 * A cleanup-removed flag whose empty FlagPrefix drops the usual "is" from its generated property.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	[FlagPrefix("")]
	[Cleanup(CleanupMode.RemoveComponent)]
	public sealed class CollisionEnter : IComponent { }
}
