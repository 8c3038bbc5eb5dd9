/*
 * Stores one integer value per entity in the Combat context.
 */
using Entitas;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class Level : IComponent
    {
	    public int i;
    }
}
