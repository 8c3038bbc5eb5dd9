/*
 * A field-less flag that Entitas generates as an is-prefixed boolean.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class Retreated : IComponent { }
}
