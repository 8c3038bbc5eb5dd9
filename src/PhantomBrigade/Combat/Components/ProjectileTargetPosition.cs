/*
 * Stores a single Vector3 value per entity as a Combat component.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileTargetPosition : IComponent
	{
		public Vector3 v;
	}
}
