using Entitas;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// Holds a single float value as a Combat component on an entity.
	/// </summary>
	[Combat]
	public sealed class SecondaryRotationSpeedCurrent : IComponent
	{
		public float f;
	}
}
