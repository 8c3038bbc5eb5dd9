/*
 * Holds an integer combatID and is removed by the generated cleanup system during each cleanup
 * pass.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    [Cleanup(CleanupMode.RemoveComponent)]
    public sealed class CollisionSource : IComponent
    {
        public int combatID;
    }
}
