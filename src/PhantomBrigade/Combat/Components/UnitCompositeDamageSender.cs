/*
 * EntityIndex on combatIDReceiver lets Entitas find all entities that name a given receiver.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitCompositeDamageSender : IComponent
    {
	    [EntityIndex]
	    public int combatIDReceiver;
    }
}
