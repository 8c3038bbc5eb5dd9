/*
 * Holds an integer actionID and a float countdown on an entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UpcomingEquipmentActionGeneral : IComponent
    {
        public int actionID;
        public float countdown;
    }
}
