/*
 * Pairs an integer actionID with a float countdown in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class UpcomingMeleeAction : IComponent
    {
	    public int actionID;
	    public float countdown;
    }
}
