/*
 * Groups a float duration, a start position, a start direction and two boolean options, easing and
 * convertToAction.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class LandingDataCustom : IComponent
	{
		public float duration;

		public Vector3 positionStart;
		public Vector3 directionStart;

		public bool easing;
		public bool convertToAction;
	}
}
