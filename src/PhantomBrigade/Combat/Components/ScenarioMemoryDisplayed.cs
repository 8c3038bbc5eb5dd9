/*
 * A unique HashSet of strings, so the Combat context holds one set and adding an existing string
 * has no effect.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	[Unique]
	public sealed class ScenarioMemoryDisplayed : IComponent
	{
		public HashSet<string> s;
	}
}
