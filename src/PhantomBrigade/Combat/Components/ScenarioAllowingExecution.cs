/*
 * A unique flag, so at most one Combat entity carries it and the context exposes it as a single
 * boolean.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	[Unique]
	[Combat]
	public sealed class ScenarioAllowingExecution : IComponent { }
}
