/*
 * Polled every frame, this moves the scenario to the next step once the current step's real-time
 * transition is due. It evaluates only in combat with no cutscene, intro or running simulation,
 * once simulation time has reached its target, and at most once per 0.1 seconds of unscaled time.
 * Elapsed time counts from the stamp set on step activation, plus the comms time shift.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatScenarioTransitionRealtimeSystem : IExecuteSystem
	{
		CombatContext combat;
		GameContext game;

		public CombatScenarioTransitionRealtimeSystem (Contexts contexts)
		{
			combat = contexts.combat;
			game = contexts.game;
		}

		float timeLast;
		float threshold = 0.1f;

		public void Execute ()
		{
			if (!IDUtility.IsGameState (GameStates.combat))
				return;

			if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress || combat.Simulating || !combat.hasRealTimeAtStepStart)
				return;

			float simulationTime = combat.simulationTime.f;
			float simulationTimeTarget = combat.simulationTargetTime.f;
			// Continues when the times are approximately equal or the current time is past the
			// target; otherwise the planned time has not been reached.
			if (!Mathf.Approximately (simulationTime, simulationTimeTarget) && simulationTime <= simulationTimeTarget)
				return;

			float ts = TimeCustom.unscaledTime;
			if (ts - timeLast < threshold)
				return;
			timeLast = ts;

			var scenario = ScenarioUtility.GetCurrentScenarioAndStep (out var step);
			if (scenario == null || step == null)
				return;

			var transitions = step.transitions;
			if (transitions == null || transitions.transitionMode != ScenarioTransitionEvaluation.OnRealTime || transitions.transitionTimeBased == null)
				return;

			var transitionTime = step.transitions.transitionTimeBased;
			var timeRequirement = step.transitions.transitionTimeBased.time;
			float simulationRealTime = combat.realTimeAtStepStart.f;
			float realTime = ts - simulationRealTime;
			double timeShift = CIViewCombatComms.GetTimeShiftInStep ();
			// Example: a step started at 100, now 107.5 and a shift of 2.5 give 10, which meets a
			// requirement of 10.
			bool passed = realTime + (float)timeShift >= timeRequirement;
			if (!passed)
				return;

			// An empty or unknown target key only logs a warning, and the check repeats on later
			// polls.
			var stepNext = !string.IsNullOrEmpty (transitionTime.stepKey) && scenario.stepsProc.ContainsKey (transitionTime.stepKey) ? scenario.stepsProc[transitionTime.stepKey] : null;
			if (stepNext == null)
			{
				Debug.LogWarning ("Step " + step.key + " time based transition contains invalid next step key " + transitionTime.stepKey);
				return;
			}

			ScenarioUtility.InvokeTransition (transitionTime.stepKey, null);
		}
	}
}
