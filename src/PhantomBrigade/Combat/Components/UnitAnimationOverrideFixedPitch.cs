/*
 * Stores a single float angle on an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitAnimationOverrideFixedPitch : IComponent
	{
		public float angle;
	}
}
