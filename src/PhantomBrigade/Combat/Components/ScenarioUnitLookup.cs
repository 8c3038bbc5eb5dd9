using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// A single Combat-context nested map from a string key to integer keys, and from each integer
	/// key to a list of ints.
	/// </summary>
	[Unique]
	[Combat]
	public sealed class ScenarioUnitLookup : IComponent
	{
		public Dictionary<string, Dictionary<int, List<int>>> stepsToSlots;
	}
}
