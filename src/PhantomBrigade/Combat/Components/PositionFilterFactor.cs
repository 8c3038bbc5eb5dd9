/*
 * Stores one float value per entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class PositionFilterFactor : IComponent
	{
		public float f;
	}
}
