/*
 * References a Unity Transform; because of the RemoveComponent cleanup attribute, the component
 * does not persist past cleanup.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	[Cleanup(CleanupMode.RemoveComponent)]
	public sealed class CollisionOther : IComponent
	{
		public Transform t;
	}
}
