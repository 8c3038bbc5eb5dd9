/*
 * Persistent-context link holding a persistentID, initially IDUtility.invalidID, indexed so
 * entities can be found by it.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
	[Persistent]
	public sealed class EntityLinkPersistentParent : IComponent
	{
	    [EntityIndex]
		public int persistentID = IDUtility.invalidID;
	}
}
