/*
 * Reacts to the ScenarioMemoryDisplayed component being added to or removed from combat entities;
 * no collected entity is filtered out, and Execute receives them as one batch.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatScenarioMemorySystem : ReactiveSystem<CombatEntity>
	{
		public CombatScenarioMemorySystem(Contexts contexts) : base(contexts.combat)
		{}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector(CombatMatcher.ScenarioMemoryDisplayed.AddedOrRemoved());
		}

		protected override bool Filter(CombatEntity entity)
		{
			return true;
		}

		protected override void Execute(List<CombatEntity> entities)
		{}
	}
}
