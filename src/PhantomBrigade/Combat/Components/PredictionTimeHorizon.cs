/*
 * Stores a single float value as a component on a Combat entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class PredictionTimeHorizon : IComponent
	{
		public float f;
	}
}
