/*
 * Attaches a single string to an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ImpactSound : IComponent
	{
		public string s;
	}
}
