/*
 * Groups four floats on an entity: two rotation speeds and secondary yaw and pitch limits.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitAnimationOverrides : IComponent
	{
		public float primaryRotationSpeed;
		public float secondaryRotationSpeed;

		public float secondaryYawLimit;
		public float secondaryPitchLimit;
	}
}
