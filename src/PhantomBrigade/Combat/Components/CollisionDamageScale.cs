/*
 * Carries a float value that the generated cleanup system removes again when cleanup runs.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Cleanup(CleanupMode.RemoveComponent)]
	[Combat]
	public sealed class CollisionDamageScale : IComponent
	{
		public float f;
	}
}
