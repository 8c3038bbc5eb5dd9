/*
 * Stores one string key per entity as a component in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class AITargetingProfileKey : IComponent
	{
		public string key;
	}
}
