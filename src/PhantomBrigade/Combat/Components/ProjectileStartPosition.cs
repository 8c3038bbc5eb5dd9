/*
 * Holds a single Vector3 value on an entity as a Combat component.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileStartPosition : IComponent
	{
		public Vector3 v;
	}
}
