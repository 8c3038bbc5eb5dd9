/*
 * Links an entity to another one through the other entity's integer combatID.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class ParentEntityLink : IComponent
    {
        public int combatID;
    }
}
