/*
 * Maps string keys to integer values for each Combat entity that carries it.
 */
using Entitas;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class UnitBlackboardEntities : IComponent
	{
		public Dictionary<string, int> s;
	}
}
