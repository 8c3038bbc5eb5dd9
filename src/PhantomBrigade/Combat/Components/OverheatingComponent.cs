/*
 * Holds two float times, timeOnStart and timeOnTick, on a Combat entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class OverheatingComponent : IComponent
	{
		public float timeOnStart;
		public float timeOnTick;
	}
}
