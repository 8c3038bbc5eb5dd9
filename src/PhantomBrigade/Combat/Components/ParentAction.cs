/*
 * Marking actionID with EntityIndex makes Entitas generate a lookup of entities sharing that
 * actionID.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ParentAction : IComponent
	{
		[EntityIndex]
		public int actionID;
	}
}
