/*
 * Sets the simulation target time when the current turn changes, and the time system then advances
 * toward that target. A turn change that arrives while simulating is ignored. Before the target is
 * set, the target and standard time scales are reset to the configured main scale.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

using Cinemachine;

namespace PhantomBrigade.Combat.Systems
{
	public class TurnSystem : ReactiveSystem<CombatEntity>
	{
		/// <summary>
		/// Static handle set in the constructor, so the last constructed instance is the one
		/// stored.
		/// </summary>
		public static TurnSystem instance;
		private readonly CombatContext combat;
		
		public TurnSystem (Contexts contexts) : base(contexts.combat)
		{
			instance = this;
			combat = contexts.combat;
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector(CombatMatcher.CurrentTurn);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.hasCurrentTurn;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			if (combat.Simulating)
			{
				return;
			}

			// The target is the turn index times the turn length. For example, turn 3 with length
			// 5 targets time 15. The integer product is stored as the float target time.
			int simulationTargetTime = combat.currentTurn.i * combat.turnLength.i;

			ResetToDefaultTimeScale();

			combat.ReplaceSimulationTargetTime(simulationTargetTime);
		}

		private void RestoreTimeScale()
		{
			float timeScale = combat.simulationStandardTimeScale.f;
			combat.ReplaceSimulationTargetTimeScale(timeScale);
		}

		private void ResetToDefaultTimeScale()
		{
			float timeScale = DataShortcuts.sim.timeScaleMain;
			combat.ReplaceSimulationTargetTimeScale(timeScale);
			combat.ReplaceSimulationStandardTimeScale(timeScale);
		}
	}
}
