/*
 * Holds a HashSet of strings per entity; the Transform alias does not affect the component.
 */
using Entitas;
using System.Collections.Generic;

using Transform = UnityEngine.Transform;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitCompositeEventsAssignedDeath : IComponent
	{
		public HashSet<string> s;
	}
}
