using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// Holds one Vector3 value on an entity in the Combat context.
	/// </summary>
	[Combat]
	public sealed class SimpleForce : IComponent
	{
		public Vector3 v;
	}
}
