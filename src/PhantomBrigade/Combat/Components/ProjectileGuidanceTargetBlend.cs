/*
 * Stores a single float value on an entity in the Entitas Combat context.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileGuidanceTargetBlend : IComponent
	{
		public float f;
	}
}
