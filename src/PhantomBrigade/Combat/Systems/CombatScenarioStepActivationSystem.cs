/*
 * Runs the entry work of a scenario step whenever the combat context's current step changes.
 * Execute decides whether a cutscene video plays first, passing ActivateStepDelayed as its
 * callback, and otherwise calls that method directly. ActivateStepDelayed records the step's start
 * timing and applies state, retreat, atmosphere, camera, selection, audio, music, function and
 * unit changes. It then reveals the step's unit groups through ActivateUnitsInStep and ends combat
 * last if the step has an outcome. Static and instance collections are reused as scratch space
 * between calls.
 */
using System.Linq;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game.Systems;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatScenarioStepActivationSystem : ReactiveSystem<CombatEntity>
	{
		readonly CombatContext combat;

		/// <summary>
		/// Set by the constructor, so it refers to the most recently built instance.
		/// </summary>
		public static CombatScenarioStepActivationSystem instance;

		public CombatScenarioStepActivationSystem (Contexts contexts) : base (contexts.combat)
		{
			instance = this;
			combat = contexts.combat;
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.ScenarioStepCurrent.Added ());
		}

		protected override bool Filter (CombatEntity entity)
		{
			return true;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			if (!IDUtility.IsGameState (GameStates.combat))
				return;

			Debug.LogWarning ("Responding to current step changing to " + combat.scenarioStepCurrent.s);

			ScenarioUtility.GetCurrentScenarioAndStep (out var step);
			if (step == null)
				return;

			// True when the outcome is null or instant, so a step with a non-instant outcome never
			// plays its start video. Example: a null outcome with a video set plays the video and
			// hands activation to it as a callback.
			if (step.outcome?.instant != false)
			{
				if (step.cutsceneVideoOnStart != null)
				{
					var key = step.cutsceneVideoOnStart.key;
					CutsceneService.TryPlayingCutsceneVideo (key, true, ActivateStepDelayed);
				}
				else
				{
					ActivateStepDelayed ();
				}
			}
			else
			{
				ActivateStepDelayed ();
			}
		}

		/// <summary>
		/// Executes step activation tasks that need to be delayed after other important events have taken place such as a raw video playing or the combat "bundle" boot up finishing.
		/// </summary>
		private void ActivateStepDelayed ()
		{
			// Checked again because this may run later from a video callback, when the game may no
			// longer be in combat.
			if (!IDUtility.IsGameLoaded () || !IDUtility.IsGameState (GameStates.combat))
				return;

			var scenario = ScenarioUtility.GetCurrentScenarioAndStep (out var step);
			if (scenario == null || step == null)
				return;

			Debug.Log ("Triggering delayed part of step activation: " + step.key);

			var combat = Contexts.sharedInstance.combat;
			// CombatScenarioTransitionRealtimeSystem measures elapsed real time for real-time
			// transitions from this stamp.
			combat.ReplaceRealTimeAtStepStart (TimeCustom.unscaledTime);

			CombatUtilities.AddScenarioStateRefreshContext (ScenarioStateRefreshContext.OnStepEntry);

			float simulationTimeStart = combat.simulationTime.f;
			int turnIndex = combat.currentTurn.i;
			var timestampLookup = combat.scenarioStepsStartInfo.lookup;
			// Only the first entry into a step is recorded, so re-entering a step keeps its
			// original simulation time, real time and turn.
			if (!timestampLookup.ContainsKey (step.key))
				timestampLookup.Add (step.key, new ScenarioStepStartInfo (simulationTimeStart, TimeCustom.unscaledTime, turnIndex));

			ScenarioUtility.ApplyStateScopeChanges (step.stateScopeChanges);
			ScenarioUtility.ApplyStateValueChanges (step.stateValueChanges);

			// When the step requests it, every state that a state-based transition depends on is
			// brought into scope with this step's entry metadata, unless transitions are evaluated
			// on real time.
			if (step.transitions != null &&
				step.transitions.transitionMode != ScenarioTransitionEvaluation.OnRealTime &&
				step.transitions.transitionsStateBased?.Count > 0 &&
				step.transitions.transitionBasedScope)
			{
				var stateScopes = combat.scenarioStateScope.s;
				bool modified = false;

				foreach (var branch in step.transitions.transitionsStateBased)
				{
					if (branch == null)
						continue;
					if (branch.stateRequirements == null || branch.stateRequirements.Count == 0)
						continue;
					foreach (var kvp in branch.stateRequirements)
					{
						var key = kvp.Key;
						bool existsInScope = stateScopes.ContainsKey (key);
						if (!existsInScope)
						{
							Debug.Log ("State " + key + " is now in scope | Triggered implicitly due to step requesting scoping of all transition dependencies");
							modified = true;
							stateScopes.Add (key, new ScenarioStateScopeMetadata ()
							{
								entryStepKey = step.key,
								entryTurn = turnIndex,
								entrySimulationTime = simulationTimeStart,
								entryRealTime = TimeCustom.unscaledTime
							});
						}
					}
				}

				// The scope component is replaced only when at least one key was added.
				if (modified)
					combat.ReplaceScenarioStateScope (stateScopes);
			}

			if (step.retreat != null)
			{
				Debug.Log (step.retreat.GetReport ());
				// Every retreat state key in the scenario is marked out of scope here, and these
				// entries are applied together with the current step's retreat state below.
				stateScopeChangesRetreat.Clear ();
				foreach (var kvpStepKey in scenario.stepsProc)
				{
					var stepSync = kvpStepKey.Value;
					if (stepSync.retreat != null)
					{
						if (!string.IsNullOrEmpty (stepSync.retreat.stateKey))
						{
							stateScopeChangesRetreat[stepSync.retreat.stateKey] = false;
						}
					}
				}

				// The indexer overwrites, so the current step's key ends true even though the loop
				// above set it false.
				stateScopeChangesRetreat[step.retreat.stateKey] = true;
				ScenarioUtility.ApplyStateScopeChanges (stateScopeChangesRetreat);

				if (step.retreat.stateValueModified)
				{
					// The static dictionary is cleared so only this retreat key's value is
					// applied.
					stateValueChangesRetreat.Clear ();
					stateValueChangesRetreat[step.retreat.stateKey] = step.retreat.stateValue;
					ScenarioUtility.ApplyStateValueChanges (stateValueChangesRetreat);
				}
			}

			if (step.atmosphereOnStart != null)
			{
				var atmosphere = step.atmosphereOnStart;
				PostprocessingHelper.SetFogProgressionSpeed (atmosphere.fogSpeed);
				PostprocessingHelper.SetFogTarget (atmosphere.fogTarget, false);
			}

			if (step.camera != null)
			{
				step.camera.ApplyToCamera ();
			}

			if (step.unitSelection != null)
			{
				var persistentEntity = Contexts.sharedInstance.persistent.GetEntityWithNameInternal (step.unitSelection.nameInternal);
				var combatEntity = IDUtility.GetLinkedCombatEntity (persistentEntity);
				if (combatEntity != null)
				{
					Contexts.sharedInstance.combat.ReplaceUnitSelected (combatEntity.id.id);
					GameCameraSystem.MoveToUnit (combatEntity, false);
				}
				else
				{
					Contexts.sharedInstance.combat.RemoveUnitSelected ();
				}
			}

			// Existing queue lists are reused when present. All three are cleared so audio queued
			// by the previous step is dropped, then refilled and written back with Replace.
			var queueEvents = combat.hasScenarioPlaybackQueueAudioEvent ? combat.scenarioPlaybackQueueAudioEvent.queue : new List<DataBlockScenarioAudioEvent> ();
			var queueStates = combat.hasScenarioPlaybackQueueAudioState ? combat.scenarioPlaybackQueueAudioState.queue : new List<DataBlockScenarioAudioState> ();
			var queueSyncs = combat.hasScenarioPlaybackQueueAudioSync ? combat.scenarioPlaybackQueueAudioSync.queue : new List<DataBlockScenarioAudioSync> ();
			queueEvents.Clear ();
			queueStates.Clear ();
			queueSyncs.Clear ();

			if (step.commsOnStart != null && step.commsOnStart.Count > 0)
				CIViewCombatComms.ScheduleMessageGroup (step.commsOnStart);

			if (step.audioEventsOnStart != null && step.audioEventsOnStart.Count > 0)
				foreach (var audioinfo in step.audioEventsOnStart)
					queueEvents.Add (audioinfo);

			if (step.audioStatesOnStart != null && step.audioStatesOnStart.Count > 0)
				foreach (var audioinfo in step.audioStatesOnStart)
					queueStates.Add (audioinfo);

			if (step.audioSyncsOnStart != null && step.audioSyncsOnStart.Count > 0)
				foreach (var audioinfo in step.audioSyncsOnStart)
					queueSyncs.Add (audioinfo);

			combat.ReplaceScenarioPlaybackQueueAudioEvent (queueEvents);
			combat.ReplaceScenarioPlaybackQueueAudioState (queueStates);
			combat.ReplaceScenarioPlaybackQueueAudioSync (queueSyncs);

			if (queueEvents.Count > 0 || queueStates.Count > 0 || queueSyncs.Count > 0)
				Debug.Log ($"Scheduled queues for step {step.key} | {queueEvents.Count} events, {queueStates.Count} states, {queueSyncs.Count} syncs");

			if (step.musicMood != null && scenario.coreProc.musicDynamic)
			{
				string moodStateKey = step.musicMood.key;
				string contextStateKey = "music_cinematic_state";
				// Mood key k becomes k_cine while simulating and k_turns otherwise; the audio
				// state is skipped during a cutscene, but the mood is still stored and a refresh
				// is flagged.
				string suffix = combat.Simulating ? "_cine" : "_turns";
				combat.ReplaceMusicDynamicMood (moodStateKey);
				combat.isMusicDynamicExecutionAllowed = step.musicMood.executionAllowed;
				if (!Contexts.sharedInstance.game.isCutsceneInProgress)
					AudioUtility.CreateAudioStateEvent (contextStateKey, moodStateKey + suffix);
				combat.isMusicRefreshRequired = true;
			}

			if (step.musicIntensity != null)
			{
				// The audio sync gets the value clamped to 0..1 and the component stores the raw
				// one; which sync parameter is used depends on whether the scenario uses dynamic
				// music.
				float intensity = Mathf.Clamp01 (step.musicIntensity.f);
				combat.ReplaceMusicDynamicIntensity (step.musicIntensity.f);
				if (!Contexts.sharedInstance.game.isCutsceneInProgress)
				{
					if (scenario.coreProc.musicDynamic)
						AudioUtility.CreateAudioSyncUpdate ("music_combat_cinematic_intensity", intensity);
					else
						AudioUtility.CreateAudioSyncUpdate ("music_combat_linear_intensity", intensity);
				}
				combat.isMusicRefreshRequired = true;
			}

			if (step.musicReactive != null && combat.hasMusicReactiveStatus)
			{
				// A modifier component is stored only when the turn count is positive; progress
				// itself is set right away in either mode.
				if (step.musicReactive.numberOfTurns > 0)
					combat.ReplaceMusicReactiveModifier (step.musicReactive.mode, step.musicReactive.value,
						step.musicReactive.numberOfTurns, step.musicReactive.pauseEvaluation);

				if (step.musicReactive.mode == MusicReactiveModifier.Mode.Absolute)
				{
					ReactiveMusicUtility.SetProgress (step.musicReactive.value);
				}
				else if (step.musicReactive.mode == MusicReactiveModifier.Mode.Relative)
				{
					var eval = ReactiveMusicUtility.CalcBalanceOfPower ();
					// Example: progress 2 plus value -3 gives -1, which is raised to the
					// configured minimum when enough friendly units remain.
					int value = combat.musicReactiveStatus.progress + step.musicReactive.value;
					if (eval.numFriendlies >= DataShortcuts.music.teamIntactThreshold)
						value = Mathf.Max (value, DataShortcuts.music.minProgressWhileTeamIntact);
					ReactiveMusicUtility.SetProgress (value);
				}

				Debug.Log ($"ReactiveMusic | MusicReactiveModifier | new progress: <b>{combat.musicReactiveStatus.progress}</b>");
			}

			if (step.functions != null)
			{
				ScenarioUtility.QueueFunctions (step.functions);
			}

			if (step.unitChanges != null && step.unitChanges.Count > 0)
			{
				ScenarioUtility.ApplyUnitChanges (step.unitChanges);
			}

			if (step.memoryDisplayChanges != null)
			{
				ScenarioUtility.ApplyMemoryDisplayChanges (step.memoryDisplayChanges);
			}

			if (step.unitTagDisplayChanges != null)
			{
				ScenarioUtility.ApplyUnitTagDisplayChanges (step.unitTagDisplayChanges);
			}

			// These rechecks follow the state and unit changes above, so they evaluate against the
			// new step.
			ScenarioUtility.RecheckExecutionAvailability (false);
			ScenarioUtility.RecheckConditionalHints (false);

			CIViewCombatScenarioStatus.ins.Refresh (true);
			CIViewCombatComms.ResetTimeShiftInStep ();

			// Units are revealed after the status refresh and before the unit tabs redraw, so the
			// tabs include new arrivals.
			ActivateUnitsInStep (scenario, step);

			CIViewCombatMode.ins.RedrawUnitTabs ();

			// Combat ends only after every other effect of the step has been applied.
			if (step.outcome != null)
			{
				ScenarioUtility.EndCombatWithOutcome (step.outcome.type, true, step.outcome.instant);
			}
		}

		/// <summary>
		/// Shared by all instances, reused across calls and cleared before each use in retreat
		/// handling.
		/// </summary>
		static SortedDictionary<string, bool> stateScopeChangesRetreat = new SortedDictionary<string, bool> ();
		static SortedDictionary<string, bool> stateValueChangesRetreat = new SortedDictionary<string, bool> ();

		private void ActivateUnitsInStep (DataContainerScenario scenario, DataBlockScenarioStep step)
		{
			if (step.unitGroups == null || step.unitGroups.Count == 0)
				return;

			// The lookup maps a step key to a map from unit group index to registered unit IDs, so
			// slot i is the group's position in step.unitGroups.
			var slotsProcessedIDs = combat.scenarioUnitLookup.stepsToSlots;
			var slotsProcessed = slotsProcessedIDs.ContainsKey (step.key) ? slotsProcessedIDs[step.key] : null;
			if (slotsProcessed == null || slotsProcessed.Count == 0)
			{
				Debug.LogWarning ($"Skipping unit activation for step {step.key} in scenario {scenario.key} due to lack of registered units for it");
				return;
			}

			int unitsActivated = 0;
			int unitsFriendly = 0;
			int unitsEnemy = 0;

			unitIDsActivated.Clear ();
			for (int i = 0, iCount = step.unitGroups.Count; i < iCount; i++)
			{
				var checkGroup = step.unitGroups[i];
				// A group whose check fails is skipped entirely, and its units stay hidden.
				if (checkGroup.check != null && !checkGroup.check.IsPassed ())
					continue;

				var slotUnitIDs = slotsProcessed.ContainsKey (i) ? slotsProcessed[i] : null;
				if (slotUnitIDs == null || slotUnitIDs.Count == 0)
				{
					Debug.LogWarning ($"Step {step.key} in scenario {scenario.key}: no unit ID list found for slot {i}");
					continue;
				}

				for (int j = 0, jCount = slotUnitIDs.Count; j < jCount; j++)
				{
					int unitID = slotUnitIDs[j];
					var combatEntity = IDUtility.GetCombatEntity (unitID);
					if (combatEntity == null)
					{
						// j is the index within the slot, not the unit ID.
						Debug.LogWarning ($"Unit {j} in step {step.key} in scenario {scenario.key} was registered in the lookup but wasn't present when step was activated");
						continue;
					}

					unitsActivated += 1;

					// Each activated unit is unhidden, stamped with the current simulation time as
					// its arrival, marked deployed on its persistent entity and reported to the
					// replay and overlay helpers.
					combatEntity.isHidden = false;
					combatEntity.AddArrivalTime (combat.simulationTime.f);
					CombatReplayHelper.OnUnitVisibilityChange (combatEntity);

					var persistentEntity = IDUtility.GetLinkedPersistentEntity (combatEntity);
					persistentEntity.isUnitDeployed = true;
					CIHelperOverlays.OnUnitEligibilityChange (persistentEntity);

					ScenarioUtility.UpdateArrivalTime (combatEntity, true);

					// Friendly and enemy counts feed the arrival notification, and only enemies
					// trigger the new wave sound.
					bool isPlayer = CombatUIUtility.IsUnitFriendly (persistentEntity);
					if (isPlayer)
						unitsFriendly += 1;
					else
						unitsEnemy += 1;

					unitIDsActivated.Add (unitID);

					if (combatEntity.hasMechAnimationView)
					{
						Debug.Log ($"Unit {j} in step {step.key} in scenario {scenario.key} now unhidden, forcing animation update");
						// A unit that already has an animation view gets an immediate forced
						// update when unhidden.
						MechAnimationSystem.UpdateAnimationsForUnitForced (combatEntity, 1f);
					}
				}
			}

			// Sound of new enemies joining the combat if not calling this at the end of combat
			if (unitsEnemy > 0 && !Contexts.sharedInstance.persistent.hasCombatResolved)
				AudioUtility.CreateAudioEvent ("ui_new_wave");

			ScenarioUtility.PostArrivalNotification (unitsFriendly, unitsEnemy);

			// Optionally shift revealed status
			if (step.core != null && step.core.unitsRevealed)
			{
				RevealUnitsInStep (unitIDsActivated);
			}
		}

		Coroutine unitRevealCoroutine;
		/// <summary>
		/// Cleared at the start of each ActivateUnitsInStep call and filled with the units it
		/// activates.
		/// </summary>
		List<int> unitIDsActivated = new List<int> ();
		WaitForSecondsRealtimeCustom wait = new WaitForSecondsRealtimeCustom (2f);
		/// <summary>
		/// Replaced in full by RevealUnitsInStep with the latest activated IDs.
		/// </summary>
		List<int> unitIDsRevealed = new List<int> ();

		private void RevealUnitsInStep (List<int> unitIDsInStep)
		{
			if (unitIDsInStep == null || unitIDsInStep.Count == 0)
				return;

			// Replace list of revealed units
			unitIDsRevealed.Clear ();
			// Copied rather than aliased, because unitIDsActivated is cleared on the next
			// activation.
			unitIDsRevealed.AddRange (unitIDsInStep);
		}
	}
}
