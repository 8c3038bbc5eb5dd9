using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// A unique HashSet of strings in the Combat context, where duplicate additions are ignored.
	/// </summary>
	[Combat]
	[Unique]
	public sealed class ScenarioUnitTagsDisplayed : IComponent
	{
		public HashSet<string> s;
	}
}
