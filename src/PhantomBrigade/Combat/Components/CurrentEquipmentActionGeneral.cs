/*
 * Holds a single integer actionID as a component on a Combat entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class CurrentEquipmentActionGeneral : IComponent
    {
	    public int actionID;
    }
}
