/*
 * Pairs an integer layerMask with a float radius on a Combat entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileCollision : IComponent
	{
		public int layerMask;
		public float radius;
	}
}
