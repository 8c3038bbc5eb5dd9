/*
 * Lets the player skip a scenario intro. Execute acts only while an intro is in progress and
 * either the CombatIntro or the SharedTutorial input context is available. The first of time
 * toggle, cancel or confirm that is pressed is consumed and requests the skip. OffsetTimeScale
 * moves the simulation time scale by whole steps on a fixed grid.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using Rewired;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class InputCombatExecution : IExecuteSystem
	{
		private InputContext input;

		private CombatContext combat;

		private GameContext game;

		public InputCombatExecution(Contexts contexts)
		{
			this.input = contexts.input;
			this.combat = contexts.combat;
			this.game = contexts.game;
		}

        public void Execute()
		{
			if (this.combat.isScenarioIntroInProgress)
			{
				if (InputHelper.IsInputAvailableInContext("CombatIntro") || InputHelper.IsInputAvailableInContext("SharedTutorial"))
				{
					this.ExecuteIntroContext();
				}
			}
		}

		private void ExecuteIntroContext()
		{
			// Each check consumes its action and returns, so at most one skip request is made per
			// frame.
			if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimeToggle, null, true))
			{
				CombatIntroStartupSystem.TrySkipIntro();
				return;
			}
			if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, null, true))
			{
				CombatIntroStartupSystem.TrySkipIntro();
				return;
			}
			if (InputHelper.CheckAndConsumeAction(InputAction.Confirm, null, true))
			{
				CombatIntroStartupSystem.TrySkipIntro();
			}
		}

		private void OffsetTimeScale(int tsOffset)
		{
			DataContainerSettingsSimulation sim = DataShortcuts.sim;
			float timeScaleMain = sim.timeScaleMain;
			float timeScaleCurrent = combat.simulationTargetTimeScale.f;
			// A step count of zero or less falls back to a single step.
			int steps = ((sim.timeScaleSteps > 0) ? sim.timeScaleSteps : 1);
			float stepSize = 1f / (float)steps;
			// The current scale is snapped to the grid, offset, clamped to 0..1 and rescaled. For
			// example, with a main scale of 1, 4 steps, a current scale of 0.5 and an offset of
			// +1: 0.5 × 4 = 2, 2 / 4 = 0.5, and 0.5 + 0.25 = 0.75.
			float timeScaleNew = Mathf.Clamp01(Mathf.Round(timeScaleCurrent / timeScaleMain * (float)steps) / (float)steps + (float)tsOffset * stepSize) * timeScaleMain;
			combat.ReplaceSimulationStandardTimeScale(timeScaleNew);
            combat.ReplaceSimulationTargetTimeScale(timeScaleNew);
        }
    }
}
