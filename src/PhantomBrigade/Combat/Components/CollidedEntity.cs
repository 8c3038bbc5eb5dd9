/*
 * Holds an integer combatID, and the generated cleanup system strips the component whenever
 * cleanup runs.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Cleanup(CleanupMode.RemoveComponent)]
	[Combat]
	public sealed class CollidedEntity : IComponent
    {
	    public int combatID;
    }
}
