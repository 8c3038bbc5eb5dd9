/*
 * A field-less Combat component, which Entitas generates as an is-prefixed boolean flag.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class PlayerControllable : IComponent { }
}
