/*
 * A field-less Combat flag component that can be set on or cleared from an entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class AIControllableNextTurn : IComponent { }
}
