/*
 * Holds a start time, a duration and a direction, so the suspension interval ends at timeStart
 * plus duration, for example 2 plus 0.5 giving 2.5.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileGuidanceSuspended : IComponent
	{
		public float timeStart;
		public float duration;
		public Vector3 direction;
	}
}
