/*
 * Attaches a single string key to an entity in the Entitas Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class AIBehaviorKey : IComponent
	{
		public string key;
	}
}
