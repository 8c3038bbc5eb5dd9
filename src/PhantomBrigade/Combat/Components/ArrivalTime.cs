/*
 * Holds a single float per entity as a component in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ArrivalTime : IComponent
	{
		public float f;
	}
}
