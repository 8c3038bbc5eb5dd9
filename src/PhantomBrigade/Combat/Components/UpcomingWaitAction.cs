/*
 * Stores an integer actionID and a float countdown as one Combat component.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UpcomingWaitAction : IComponent
    {
        public int actionID;
        public float countdown;
    }
}
