/*
 * A field-less Combat component, which Entitas generates as an is-prefixed boolean flag on
 * entities.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class AIControllable : IComponent { }
}
