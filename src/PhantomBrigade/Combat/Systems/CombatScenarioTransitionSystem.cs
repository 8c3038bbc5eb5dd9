/*
 * Performs state-based scenario transitions when the transition refresh flag is set on the combat
 * context. It takes the selected state-based branch, optionally passes that branch's requirement
 * keys for cleanup and invokes the transition. For steps evaluated at execution end, it then
 * queues a scenario state refresh context.
 */
using System.Linq;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatScenarioTransitionSystem : ReactiveSystem<CombatEntity>
	{
		readonly CombatContext combat;
		readonly PersistentContext persistent;

		public CombatScenarioTransitionSystem (Contexts contexts) : base (contexts.combat)
		{
			combat = contexts.combat;
			persistent = contexts.persistent;
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.ScenarioTransitionRefresh.Added ());
		}

		protected override bool Filter (CombatEntity entity)
		{
			return true;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			// Cleared first, even when a check below returns early, so setting the flag again
			// later raises a fresh trigger.
			combat.isScenarioTransitionRefresh = false;

			if (!IDUtility.IsGameState (GameStates.combat))
				return;

			if (persistent.hasCombatResolved)
				return;

			var scenarioStep = ScenarioUtility.GetCurrentScenarioAndStep (out var step);
			if (scenarioStep == null || step == null)
				return;

			var branch = ScenarioUtility.GetSelectedTransitionStateBased (false);
			if (branch == null)
				return;

			var nextStepKey = branch.stepKey;
			List<string> cleanupStates = null;

			if (branch != null && branch.stateCleanupOnUse && branch.stateRequirements != null && branch.stateRequirements.Count > 0)
				cleanupStates = branch.stateRequirements.Keys.ToList ();

			ScenarioUtility.InvokeTransition (nextStepKey, cleanupStates);

			// This reads the step that was current before the transition was invoked.
			if (step.transitions != null && step.transitions.transitionMode == ScenarioTransitionEvaluation.OnExecutionEnd)
			{
				CombatUtilities.AddScenarioStateRefreshContext (ScenarioStateRefreshContext.OnExecutionEnd);
			}
		}
	}
}
