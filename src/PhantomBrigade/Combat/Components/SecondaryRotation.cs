using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// Stores one Quaternion rotation on an entity in the Combat context.
	/// </summary>
	[Combat]
	public sealed class SecondaryRotation : IComponent
	{
		public Quaternion q;
	}
}
