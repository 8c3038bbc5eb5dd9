/*
 * A field-less Combat flag component that carries no data.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitCompositeLinkRefresh : IComponent { }
}
