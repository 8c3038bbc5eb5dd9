/*
 * A unique Combat-context map from a string key to integer keys, where each integer key leads to a
 * UnitGroupsPerStateActivation.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	[Unique]
	[Combat]
	public sealed class ScenarioUnitLookupStates : IComponent
	{
		public Dictionary<string, Dictionary<int, UnitGroupsPerStateActivation>> statesToActivationsToSlots;
	}

	/// <summary>
	/// Wraps an int-to-int-list map so that each activation entry owns its own slotData dictionary.
	/// </summary>
	public class UnitGroupsPerStateActivation
	{
		public Dictionary<int, List<int>> slotData;
	}
}
