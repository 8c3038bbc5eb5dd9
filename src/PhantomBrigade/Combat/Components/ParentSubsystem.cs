/*
 * Holds a single integer equipmentID as a Combat component.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ParentSubsystem : IComponent
	{
		public int equipmentID;
	}
}
