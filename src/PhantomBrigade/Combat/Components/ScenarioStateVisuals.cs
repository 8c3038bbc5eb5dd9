using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// A unique SortedDictionary from string keys to combatIDs, so enumerating it visits entries in
	/// key order.
	/// </summary>
	[Unique]
	[Combat]
	public sealed class ScenarioStateVisuals : IComponent
	{
		public SortedDictionary<string, int> combatIDs;
	}
}
