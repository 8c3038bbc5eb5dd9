/*
 * Redraws the combat time control panel whenever the simulation time scale component is added or
 * replaced. The collected entities are not read, so the panel redraws once per run however many
 * changed.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class SimulationTimeScaleUISystem : ReactiveSystem<CombatEntity>
	{
		public SimulationTimeScaleUISystem (Contexts contexts) : base (contexts.combat)
		{

		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SimulationTimeScale);
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasSimulationTimeScale;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			CIViewCombatTimeControl.ins.RedrawStatus();
		}
	}
}
