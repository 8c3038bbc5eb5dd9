/*
 * Holds a position vector and a direction vector together on a Combat entity.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class CurrentMovementActionOutput : IComponent
	{
		public Vector3 position;
		public Vector3 direction;
	}
}
