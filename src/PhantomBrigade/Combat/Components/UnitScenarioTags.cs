/*
 * Holds a HashSet of string tags per entity, so the same tag is never stored twice.
 */
using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitScenarioTags : IComponent
	{
		public HashSet<string> tags;
	}
}
