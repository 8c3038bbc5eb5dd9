/*
 * Holds a single Vector3 value on an entity in the Combat context.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class VelocityDirection : IComponent
	{
		public Vector3 v;
	}
}
