/*
 * Holds a float countdown together with a Vector3 direction on an entity in the Combat context.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UpcomingStop : IComponent
	{
		public float countdown;
		public Vector3 direction;
	}
}
