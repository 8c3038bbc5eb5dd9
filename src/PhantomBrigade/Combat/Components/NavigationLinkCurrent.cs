/*
 * Pairs an integer id with an AreaNavLinkType value from the Area namespace.
 */
using Area;
using Entitas;

namespace PhantomBrigade.Combat.Components
{
    [Combat]
    public sealed class NavigationLinkCurrent : IComponent
    {
	    public int id;
	    public AreaNavLinkType e;
    }
}
