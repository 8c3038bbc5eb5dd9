/*
 * Holds one float value as a component on a Combat entity.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileDestructionProgress : IComponent
	{
		public float f;
	}
}
