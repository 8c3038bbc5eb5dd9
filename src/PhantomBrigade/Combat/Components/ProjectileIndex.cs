/*
 * Pairs two integers, index and generation, on an entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class ProjectileIndex : IComponent
    {
	    public int index;
	    public int generation;
    }
}
