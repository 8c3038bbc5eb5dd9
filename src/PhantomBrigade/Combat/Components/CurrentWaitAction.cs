/*
 * Attaches one integer actionID to a Combat entity.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class CurrentWaitAction : IComponent
    {
        public int actionID;
    }
}
