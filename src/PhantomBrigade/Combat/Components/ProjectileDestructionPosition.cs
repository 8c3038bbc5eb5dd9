/*
 * Stores a single Vector3 value on an entity in the Combat context.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileDestructionPosition : IComponent
	{
		public Vector3 v;
	}
}
