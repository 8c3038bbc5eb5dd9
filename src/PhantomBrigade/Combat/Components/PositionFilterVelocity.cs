/*
 * Holds a single Vector3 on an entity as a Combat component.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class PositionFilterVelocity : IComponent
	{
		public Vector3 v;
	}
}
