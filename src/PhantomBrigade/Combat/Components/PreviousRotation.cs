/*
 * Holds one Quaternion rotation on an entity in the Combat context.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class PreviousRotation : IComponent
	{
		public Quaternion q;
	}
}
