/*
 * Stores a single Vector3 that the Entitas-generated cleanup system removes whenever cleanup
 * executes.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Cleanup(CleanupMode.RemoveComponent)]
	[Combat]
	public sealed class CollisionRelativeVelocity : IComponent
	{
		public Vector3 v;
	}
}
