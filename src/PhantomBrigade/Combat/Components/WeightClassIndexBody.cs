/*
 * Holds a single integer value on an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class WeightClassIndexBody : IComponent
	{
		public int i;
	}
}
