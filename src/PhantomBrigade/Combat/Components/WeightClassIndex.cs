/*
 * Stores one integer value per entity as a Combat component.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class WeightClassIndex : IComponent
	{
		public int i;
	}
}
