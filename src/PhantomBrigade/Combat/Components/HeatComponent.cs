/*
 * Holds a single float on an entity in the Entitas Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class HeatComponent : IComponent
	{
		public float f;
	}
}
