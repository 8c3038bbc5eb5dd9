/*
 * Stores one integer actionID per entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class CurrentEquipmentAction : IComponent
    {
        public int actionID;
    }
}
