using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// A unique string-to-string SortedDictionary that the Combat context holds once and keeps
	/// sorted by key.
	/// </summary>
	[Unique]
	[Combat]
	public sealed class ScenarioStateVolume : IComponent
	{
		public SortedDictionary<string, string> s;
	}
}
