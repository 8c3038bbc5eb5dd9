/*
 * Stores one integer equipmentID on an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class ParentPart : IComponent
    {
        public int equipmentID;
    }
}
