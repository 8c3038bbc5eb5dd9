/*
 * Each time the combat context's simulation time changes, this advances area damage animation,
 * instanced positions and prop animation. Nothing runs until the scene helper singleton exists, so
 * ticks that come before it are skipped.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class AreaManagerUpdateSystem : ReactiveSystem<CombatEntity>
	{
		readonly CombatContext combat;

		public AreaManagerUpdateSystem (Contexts contexts) : base (contexts.combat)
		{
			combat = contexts.combat;
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SimulationTime);
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasSimulationTime;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			var helper = CombatSceneHelper.ins;
			if (helper == null)
				return;

			helper.areaManager.UpdateDamageAnimation ();
			helper.areaManager.UpdateInstancedPositions ();
			// Prop animation reads the context's current time rather than anything from the
			// triggering entities.
			AreaAnimationSystem.UpdatePropAnimation (combat.simulationTime.f, true);
		}
	}
}
