/*
 * Turns a newly added combat request into a prepared combat setup, spread over two frames. Execute
 * first copies the request into a static record and removes it from the persistent context. It
 * then checks the host site and the player base, marks both as combat participants and stops their
 * movement. Next it links the site, resolves the scenario and the area, stores their keys and
 * applies weather. One frame later, DelayedStep assigns location and volume keys to scenario
 * states and fills fresh combat setup data with the player spawn group and with unit groups per
 * step and per state reaction. It then either starts loading, where LoadCombatDelayed pushes the
 * combat game state after a one second delay, or opens the briefing. The static CancelLoading
 * undoes the context state and participant flags, and static fields carry state such as optional,
 * skipEntry and the occupied key sets between these methods and outside callers.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	/// <summary>
	/// Reactive system over the persistent context. The request is a singleton component, so
	/// Execute reads it from the context rather than from the collected entity list.
	/// </summary>
	public class CombatRequestSystem : ReactiveSystem<PersistentEntity>
	{
		public CombatRequestSystem(Contexts contexts) : base(contexts.persistent)
		{
			persistent = contexts.persistent;
			// Both groups go into static fields so the static CancelLoading can enumerate them;
			// constructing another instance of this system replaces them.
			participantsGroupDirect = persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.OverworldTag, PersistentMatcher.CombatParticipant));
			participantsGroupIndirect = persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.OverworldTag, PersistentMatcher.CombatParticipantIndirect));
		}
		
		protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
		{
			// The request component is removed during Execute, so each later request is added
			// afresh and collected again.
			return context.CreateCollector(PersistentMatcher.CombatRequest.Added());
		}
		
		protected override bool Filter(PersistentEntity entity)
		{
			// No collected entity is filtered out; Execute does not use the list anyway.
			return true;
		}
		
		protected override void Execute(List<PersistentEntity> entities)
		{
			// Gather useful data
			CombatRequest combatRequest = persistent.combatRequest;
			// The request component is removed further down, so every field needed later is copied
			// into locals first.
			string scenarioKey = combatRequest.scenarioKey;
			int scenarioSeed = combatRequest.scenarioSeed;
			string areaOverrideKey = combatRequest.areaOverrideKey;
			int hostPersistentID = combatRequest.hostPersistentID;
			HashSet<string> modifiersActive = combatRequest.modifiersActive;
			// Kept in a static field because DelayedStep, which runs a frame later, passes it into
			// the new combat setup data.
			optional = combatRequest.optional;
			
			if (DataShortcuts.sim.logCombatRequests)
			{
				Debug.Log
				(
					"Received combat request" +
					" | Scenario: " + scenarioKey +
					" | Seed: " + scenarioSeed +
					" | Area: " + areaOverrideKey +
					" | Modifiers: " + modifiersActive.ToStringFormatted() +
					" | Optional: " + optional
				);
			}

			ScenarioUtility.UpdateCombatModifiers(modifiersActive);
			// A step preview override left from an earlier combat does not carry into this one.
			combatStepPreviewOverride = null;

			// Store combat request data that was used to initiate loading process
			combatRequestLast.createCombatSite = combatRequest.createCombatSite;
			combatRequestLast.scenarioKey = scenarioKey;
			combatRequestLast.scenarioSeed = scenarioSeed;
			combatRequestLast.areaOverrideKey = areaOverrideKey;
			combatRequestLast.optional = optional;
			combatRequestLast.hostPersistentID = hostPersistentID;
			// combatRequestLast keeps its own set, cleared and refilled by copying, so modifiers
			// of an older request never linger and later edits to the request's set do not reach
			// the record; a null set leaves it empty.
			combatRequestLast.modifiersActive.Clear();
			if (modifiersActive != null)
			{
				foreach (var mod in modifiersActive)
				{
					combatRequestLast.modifiersActive.Add(mod);
				}
			}
			
			// Delete the request which kicked off this process
			persistent.RemoveCombatRequest();

			// Get combat site entity
			PersistentEntity combatSitePersistent = IDUtility.GetPersistentEntity(hostPersistentID);
			OverworldEntity combatSiteOverworld = combatSitePersistent.GetLinkedOverworldEntity();
			// A missing site or overworld counterpart aborts before any participant flag or link
			// is set, so nothing has to be undone here.
			if (combatSitePersistent == null || combatSiteOverworld == null)
			{
				UnityEngine.Debug.LogWarning($"Combat request cancelled | Persistent entity for combat site couldn\'t be found using ID {hostPersistentID}, or its overworld counterpart couldn\'t be found");
				return;
			}
			
			// Get player base entity
			PersistentEntity playerPersistent = IDUtility.playerBasePersistent;
			OverworldEntity playerOverworld = IDUtility.playerBaseOverworld;
			// Like the site check, this aborts before any state has been changed.
			if (playerPersistent == null || playerOverworld == null)
			{
				UnityEngine.Debug.LogWarning("Combat request cancelled | Persistent or overworld entity for player base couldn't be found");
				return;
			}

			// Globally mark these units as participating in combat; this has to be done to prevent events like machine death from triggering
			// Such events interfere with the clean combat setup process and cause scenario-related issues
			combatSitePersistent.isCombatParticipant = true;
			// Both the site and the player base are halted so neither moves on the overworld while
			// combat is being prepared.
			combatSiteOverworld.StopMovement();
			playerPersistent.isCombatParticipant = true;
			playerOverworld.StopMovement();

			// Link persistent combat site to overworld site;
			// Do it here to allow effects like weather generation which occur before combat setup generation to function
			persistent.ReplaceCombatSiteLink(combatSitePersistent.id.id);
			
			// Combat area tags selected in partial/event request
			DataContainerOverworldEntityBlueprint areaData = combatSiteOverworld.dataLinkOverworldEntityBlueprint.data;
			// Site tags are used only when the processed set exists and is non-empty; otherwise
			// null is kept, so the biased area getter gets no preference.
			SortedDictionary<string, bool> areStagTagsFromSite = (areaData.areasProcessed != null && areaData.areasProcessed.tags != null && areaData.areasProcessed.tags.Count > 0) ? areaData.areasProcessed.tags : null;

			if (DataShortcuts.sim.logCombatRequests)
			{
				Debug.Log
				(
					"Combat request accepted | Used existing entity for combat site" + 
					" | Persistent: " + combatSitePersistent.ToLog() +
					" | Overworld: " + combatSiteOverworld.ToLog()
				);
			}

			// Get scenario data
			DataContainerScenario scenario = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKey, false);
			// Only the site link set above is undone on this path.
			if (scenario == null)
			{
				Debug.LogWarning("Failed to find combat scenario for key " + scenarioKey + ", aborting combat");
				persistent.RemoveCombatSiteLink();
				return;
			}
			
			// Refresh scenario properties so that random parameters can be picked using clientside generator and used to 
			// choose location data later and select an area to initiate combat in
			ScenarioUtility.RegenerateCurrentScenario(scenarioKey, scenarioSeed);
			if (!ScenarioUtility.IsScenarioValid(scenario))
			{
				return;
			}
			
			// Pick the target combat area
			string combatAreaKey = null;

			// Selection order is a non-empty override key, then the tag filter, then a random
			// direct key. If none applies, combatAreaKey stays null and the lookup below fails
			// with a warning.
			if (!string.IsNullOrEmpty(areaOverrideKey))
			{
				// Area has been picked for this combat directly (e.g. loaded from save or request was issued with a direct select)
				combatAreaKey = areaOverrideKey;
				if (DataShortcuts.sim.logCombatRequests)
				{
					Debug.Log("Selected area " + combatAreaKey + " for scenario " + scenario.key + " based on area override passed to combat request");
				}
			}
			else if (scenario.areasProc.tagFilterUsed)
			{
				// Area selection preferences use tags, select a matching area, with preference to one with more traits/subset matches
				// If event area tags are set, pass them to the biased area key getter function
				SortedDictionary<string, bool> tagsPreferred = scenario.areasProc.tagFilterFromSite ? areStagTagsFromSite : null;
				// tagsPreferred is null either when the scenario does not ask for site tags or
				// when the site had none.
				combatAreaKey = ScenarioUtility.GetAreaKeyBiased(scenario.areasProc.tagFilter, tagsPreferred);
				// Area lists that face this code are expected to include only compliant areas; no further filtering is done from this point
			}
			else if (scenario.areasProc.keys != null)
			{
				// No selective preferences, try to select an area directly from the key list; this list is also typically 
				// expected to be filtered by validity already but an additional filter is available in the scenario areasProc.filter field
				combatAreaKey = scenario.areasProc.keys.GetRandomEntry();
				Debug.Log("Selected area " + combatAreaKey + " for scenario " + scenario.key + " based on direct key preference");
			}
			
			// Get the area container from its data multilinker
			DataContainerCombatArea areaContainer = DataMultiLinker<DataContainerCombatArea>.GetEntry(combatAreaKey, true);
			// This also covers a null key left over when no selection branch ran.
			if (areaContainer == null)
			{
				Debug.LogWarning("Failed to retrieve combat area data for scenario " + scenario.key + " using key " + combatAreaKey);
				return;
			}
			
			// Make sure the selected area is valid
			if (!ScenarioUtility.IsAreaValid(areaContainer))
			{
				return;
			}
			
			// Store keys of the selected combat area
			persistent.ReplaceCombatAreaKey(combatAreaKey);
			persistent.ReplaceCombatScenarioKey(scenarioKey, scenarioSeed);
			
			// Replicate scenario and area change to views
			DataMultiLinkerCombatArea.selectedArea = areaContainer;
			
			// Validate squad 
			ScenarioUtility.ValidateSquad();

			// With altitude-based temperature, a baseline of 100 gives an altitude of 120 the
			// value -1 and an altitude of 80 the value 1. A scenario override replaces either
			// value, clamped to [-1, 1], so 1.5 becomes 1.
			if (WeatherManager.instance.temperatureFromAltitude)
			{
				float alt = playerOverworld.position.v.y;
				float altBase = DataShortcuts.overworld.snowAltitudeBaseline;
				float temp = altBase <= alt ? -1f : 1f;

				if (scenario.coreProc.weatherOverrideTemperature != null)
				{
					temp = Mathf.Clamp(scenario.coreProc.weatherOverrideTemperature.f, -1f, 1f);
				}
				    
				WeatherManager.instance.temperature = temp;
				Debug.Log($"Combat altitude: {alt} | Temperature: {temp}");
			}

			// A precipitation override switches the weather into override mode before setting the
			// intensity.
			if (scenario.coreProc.weatherOverridePrecipitation != null)
			{
				WeatherManager.instance.SetOverrideWeather(true);
				WeatherManager.instance.SetPrecipitationIntensity(scenario.coreProc.weatherOverridePrecipitation.f);
			}

			// The rest of the setup runs on the next frame; DelayedStep reaches the contexts
			// through Contexts.sharedInstance and the values Execute stored.
			Co.DelayFrames(1, DelayedStep);
		}

		/// <summary>
		/// Second phase of setup. It relies on the scenario, area key and site link stored by
		/// Execute and on the static optional, skipEntry and occupied key sets.
		/// </summary>
		private void DelayedStep()
		{
			PersistentContext persistentContext = Contexts.sharedInstance.persistent;
			CombatContext combatContext = Contexts.sharedInstance.combat;

			// The scenario is looked up again from current state rather than carried over from
			// Execute.
			DataContainerScenario scenario = ScenarioUtility.GetCurrentScenario(true);
			if (scenario == null)
			{
				Debug.LogError("Failed to initialize combat: no scenario found in the delayed combat request system step");
				return;
			}

			DataContainerCombatArea areaContainer = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistentContext.combatAreaKey.s, true);
			PersistentEntity combatSitePersistent = IDUtility.GetPersistentEntity(persistentContext.combatSiteLink.persistentID);

			// The state dictionaries are created only if missing and then cleared, so existing
			// instances are reused instead of replaced.
			if (!combatContext.hasScenarioStateLocations)
			{
				combatContext.ReplaceScenarioStateLocations(new SortedDictionary<string, string>());
			}

			if (!combatContext.hasScenarioStateVolume)
			{
				combatContext.ReplaceScenarioStateVolume(new SortedDictionary<string, string>());
			}

			var locationData = combatContext.scenarioStateLocations.s;
			var volumeData = combatContext.scenarioStateVolume.s;
			
			locationData.Clear();
			volumeData.Clear();
			
			// The occupied sets are static and shared across combats, so they are emptied before
			// each new assignment.
			locationKeysOccupied.Clear();
			volumeKeysOccupied.Clear();
			
			// States are resolved in two passes over stateKeys. The first pass handles providers
			// that pick their own keys and claims each key in the occupied sets, so later states
			// avoid it. The second pass handles providers that take data from another state; they
			// run only after every other state is filled in, and their keys are not added to the
			// occupied sets.
			List<string> stateKeys = scenario.stateKeysSortedGeneration;
			if (stateKeys != null && stateKeys.Count > 0 && scenario.statesProc != null)
			{
				foreach (string stateKey in stateKeys)
				{
					if (scenario.statesProc.TryGetValue(stateKey, out DataBlockScenarioState state) && state != null)
					{
						if (state.location != null && !(state.location.locationProvider is DataBlockAreaLocationFromState))
						{
							if (state.location.locationProvider.TryGetLocationData(stateKey, locationKeysOccupied, locationData, out string locationKey))
							{
								// Dictionary.Add throws if stateKeys lists the same state twice.
								locationData.Add(stateKey, locationKey);
								locationKeysOccupied.Add(locationKey);
							}
							else
							{
								Debug.LogWarning($"Failed to find location data for state {stateKey} in scenario {scenario.key} | {state.location.locationProvider}");
							}
						}

						if (state.volume != null && !(state.volume.volumeProvider is DataBlockAreaVolumeFromState))
						{
							if (state.volume.volumeProvider.TryGetVolumeData(volumeKeysOccupied, volumeData, out string volumeKey))
							{
								volumeData.Add(stateKey, volumeKey);
								volumeKeysOccupied.Add(volumeKey);
							}
							else
							{
								Debug.LogWarning($"Failed to find volume data for state {stateKey} in scenario {scenario.key} | {state.volume.volumeProvider}");
							}
						}
					}
				}

				foreach (string stateKey in stateKeys)
				{
					if (scenario.statesProc.TryGetValue(stateKey, out DataBlockScenarioState state) && state != null)
					{
						if (state.location != null && state.location.locationProvider is DataBlockAreaLocationFromState)
						{
							if (state.location.locationProvider.TryGetLocationData(stateKey, locationKeysOccupied, locationData, out string locationKey))
							{
								locationData.Add(stateKey, locationKey);
							}
							else
							{
								Debug.LogWarning($"Failed to find location data for state {stateKey} in scenario {scenario.key} | {state.location.locationProvider}");
							}
						}

						if (state.volume != null && state.volume.volumeProvider is DataBlockAreaVolumeFromState)
						{
							if (state.volume.volumeProvider.TryGetVolumeData(volumeKeysOccupied, volumeData, out string volumeKey))
							{
								volumeData.Add(stateKey, volumeKey);
							}
							else
							{
								Debug.LogWarning($"Failed to find volume data for state {stateKey} in scenario {scenario.key} | {state.volume.volumeProvider}");
							}
						}
					}
				}
			}

			// Replacing with the same dictionaries raises a component replacement, so systems
			// watching these components see the new contents.
			combatContext.ReplaceScenarioStateLocations(locationData);
			combatContext.ReplaceScenarioStateVolume(volumeData);

			// The last selected spawn groups are cleared so they only ever refer to groups picked
			// for this combat.
			ScenarioUtility.spawnGroupPlayerLast = null;
			ScenarioUtility.spawnGroupEnemyLast = null;
			
			//  Reset combat setup only data that was prepared earlier to base stability on the previous combat setup
			string keyConsistency = null;
			SortedDictionary<string, SortedDictionary<int, CombatSetupStepSlot>> unitGroupSavedPerStep = new SortedDictionary<string, SortedDictionary<int, CombatSetupStepSlot>>();
			SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>> unitGroupSavedPerState = new SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>>();
			SortedDictionary<string, int> spawnPointsUsed = new SortedDictionary<string, int>();
			// Every combat starts with empty setup data. The optional flag saved from the request
			// is stored alongside it, and the spawn points map is shared by the player and all
			// unit group selections below.
			persistentContext.ReplaceCombatSetupData(keyConsistency, unitGroupSavedPerStep, unitGroupSavedPerState, spawnPointsUsed, optional);

			SelectSpawnForPlayer(scenario, areaContainer);
			
			// SelectSpawnForPlayer leaves spawnKeyPlayer null when it finds no group. That is
			// fatal only for scenarios that deploy the player squad.
			if (scenario.entryProc.squadUsed && persistentContext.combatSetupData.spawnKeyPlayer == null)
			{
				CancelLoading("Failed to select player spawn group");
				return;
			}

			SelectSpawnsAndUnitsForSteps(scenario, areaContainer, combatSitePersistent);
			SelectSpawnsAndUnitsForStates(scenario, areaContainer, combatSitePersistent);
			
			// Success! Data has been selected fully at this point, either start combat loading process or report scenario details to player in popup
			if (skipEntry)
			{
				return;
			}
			
			// Immediate loading halts the overworld, fades the screen out and closes overworld UIs
			// before the delayed state push; otherwise the briefing takes over.
			if (scenario.coreProc.loadImmediately)
			{
				persistentContext.isCombatLoading = true;
				
				if (scenario.entryProc.squadUsed)
				{
					OverworldUtility.AutofillPlayerSquad(scenario);
				}
				
				PostprocessingHelper.SetFadeTarget(1f, false);
				PostprocessingHelper.SetBlackoutTarget(1f, false);
				OverworldContext overworldContext = Contexts.sharedInstance.overworld;
				// The backup scale is set to 1 before the live scale drops to 0.
				overworldContext.ReplaceSimulationTimeScaleBackUp(1f);
				overworldContext.ReplaceSimulationTimeScale(0);
				if (overworldContext.hasSelectedEntity)
				{
					overworldContext.RemoveSelectedEntity();
				}
                
				// Close and lock various UIs that should not operate during this transition, just in case (e.g. some things
				// update per frame, this may waste cycles at minimum and might also have undesirable effects if left alone)
				CIViewOverworldNav.ins.TryExit();
				CIViewOverworldRoot.ins.TryExit();
				CIViewOverworldSelectionInfo.ins.TryExit();
				CIViewOverworldProcess.ins.TryExit();
				CIViewPauseRoot.ins.TryExit();
				
				// Give the player time to watch the scene and collect audio, set up combat content configuration using structs,
				// then chose game state push event which will destroy overworld state and load combat content
				Co.Delay(1f, LoadCombatDelayed);
			}
			else
			{
				ScenarioUtility.EnterCombatBriefing();
			}
		}

		private void LoadCombatDelayed()
		{
			GameContext game = Contexts.sharedInstance.game;
			// The combat state push is requested through the game context rather than performed
			// directly.
			game.ReplaceGameControllerStatePushRequest("combat");
		}
		
		/// <summary>
		/// Every removal is guarded by a has check, so this works whatever part of the setup
		/// exists, and a second call changes nothing more.
		/// </summary>
		public static void CancelLoading(string log)
		{
			if (!string.IsNullOrEmpty(log))
			{
				Debug.LogWarning("Cancelling combat request | Reason: " + log);
			}
			
			CombatContext combatContext = Contexts.sharedInstance.combat;
			PersistentContext persistentContext = Contexts.sharedInstance.persistent;
			
			if (persistentContext.isCombatIncoming)
			{
				persistentContext.isCombatIncoming = false;
			}

			if (persistentContext.hasCombatSetupData)
			{
				persistentContext.RemoveCombatSetupData();
			}
			
			if (persistentContext.hasCombatSiteLink)
			{
				persistentContext.RemoveCombatSiteLink();
			}
			
			if (persistentContext.hasCombatScenarioKey)
			{
				persistentContext.RemoveCombatScenarioKey();
			}
			
			if (persistentContext.hasCombatAreaKey)
			{
				persistentContext.RemoveCombatAreaKey();
			}

			if (combatContext.hasScenarioStateLocations)
			{
				combatContext.RemoveScenarioStateLocations();
			}

			if (combatContext.hasScenarioStateVolume)
			{
				combatContext.RemoveScenarioStateVolume();
			}
			
			// Group members are first copied into a list because unsetting the flag removes an
			// entity from the group, which would change the collection while it is being
			// enumerated.
			participantsToClearDirect.Clear();
			foreach (PersistentEntity entity in participantsGroupDirect)
			{
				participantsToClearDirect.Add(entity);
			}

			foreach (PersistentEntity entity in participantsToClearDirect)
			{
				entity.isCombatParticipant = false;
			}

			participantsToClearIndirect.Clear();
			// Same copy-then-modify pattern for indirect participants, whose component is removed
			// rather than unflagged.
			foreach (PersistentEntity entity in participantsGroupIndirect)
			{
				participantsToClearIndirect.Add(entity);
			}

			foreach (PersistentEntity entity in participantsToClearIndirect)
			{
				entity.RemoveCombatParticipantIndirect();
			}
		}

		/// <summary>
		/// Picks one spawn group for the player squad and records its key and point usage in the
		/// combat setup data.
		/// </summary>
		private void SelectSpawnForPlayer(DataContainerScenario scenario, DataContainerCombatArea area)
		{
			// Skip if the scenario doesn't use the player squad or the player base entity is missing
			if (!scenario.entryProc.squadUsed || IDUtility.playerBasePersistent == null)
			{
				Debug.LogWarning($"Skipping player unit spawning due to missing player base entity or scenario {scenario.key} not permitting deployment");
				return;
			}

			// Squad size is kept within 1 to 5, so 0 becomes 1 and 8 becomes 5.
			int squadSize = Mathf.Clamp(scenario.entryProc.squadSize, 1, 5);
			string context = "Scenario " + scenario.key + ", area " + area.key + ", player";
			DataBlockAreaSpawnGroup group = null;
			if (scenario.entryProc.squadSlotCustom != null)
			{
				group = ScenarioUtility.GetSpawnGroup(area, scenario.entryProc.squadSlotCustom, squadSize, context, true, null);
			}
			else
			{
				// Without a custom slot, the fallback slot with the player and perimeter_outer
				// spawn tags is used.
				group = ScenarioUtility.GetSpawnGroup(area, spawnSlotFallbackPlayer, squadSize, context, true, null);
			}

			if (group == null)
			{
				// A failed pick leaves spawnKeyPlayer null, which DelayedStep treats as a cancel
				// reason when the squad is used.
				return;
			}
			
			if (DataShortcuts.sim.logScenarioGeneration)
			{
				Debug.Log("Selected spawn group " + group.key + " for the player unit group");
			}
			
			ScenarioUtility.spawnGroupPlayerLast = group;
			
			CombatSetupData combatSetupData = persistent.combatSetupData;
			combatSetupData.spawnKeyPlayer = group.key;
			// The player group books its full point count, not the squad size. spawnPointsUsed is
			// fresh at this point, so Add cannot meet a duplicate key.
			combatSetupData.spawnPointsUsed.Add(group.key, group.points.Count);
		}

		/// <summary>
		/// Gives every step that has unit groups its own slot dictionary in the setup data and
		/// fills it slot by slot.
		/// </summary>
		private void SelectSpawnsAndUnitsForSteps(DataContainerScenario scenario, DataContainerCombatArea area, PersistentEntity combatSitePersistent)
		{
			if (scenario.stepsProc == null)
			{
				return;
			}
			
			CombatSetupData combatSetupData = persistent.combatSetupData; 
			foreach (KeyValuePair<string, DataBlockScenarioStep> stepEntry in scenario.stepsProc)
			{
				string key = stepEntry.Key;
				DataBlockScenarioStep step = stepEntry.Value;

				if (step == null || step.unitGroups == null || step.unitGroups.Count == 0)
				{
					continue;
				}

				string context = "step " + key;
				
				// Allocate per-step dictionary for holding unit group data
				SortedDictionary<int, CombatSetupStepSlot> slotDataGenerated = new SortedDictionary<int, CombatSetupStepSlot>();
				// The dictionary is registered before slots are processed, so a step whose slots
				// all fail still has an empty entry.
				combatSetupData.spawnsAndGroupsPerStep.Add(step.key, slotDataGenerated);
				
				if (DataShortcuts.sim.logScenarioGeneration)
				{
					Debug.Log($"Scenario {scenario.key} step {key} unit generation | {step.unitGroups.Count} groups");
				}

				for (int i = 0; i < step.unitGroups.Count; i++)
				{
					DataBlockScenarioUnitGroup slot = step.unitGroups[i];
					// The list index doubles as the slot key, so a failed slot leaves a gap. For
					// example, groups 0, 1 and 2 with group 1 failing give keys 0 and 2.
					ProcessUnitGroupSlot(scenario, area, combatSitePersistent, combatSetupData.spawnPointsUsed, slotDataGenerated, slot, i, context);
				}
			}
		}
		
		/// <summary>
		/// Same as the step pass, but slot dictionaries are nested per state key and then per
		/// reaction increment.
		/// </summary>
		private void SelectSpawnsAndUnitsForStates(DataContainerScenario scenario, DataContainerCombatArea area, PersistentEntity combatSitePersistent)
		{
			if (scenario.statesProc == null)
			{
				return;
			}
			
			CombatSetupData combatSetupData = persistent.combatSetupData; 
			foreach (KeyValuePair<string, DataBlockScenarioState> stateEntry in scenario.statesProc)
			{
				string key = stateEntry.Key;
				DataBlockScenarioState state = stateEntry.Value;
				if (state == null) continue;
				if (state.reactions == null) continue;
				Dictionary<int, DataBlockScenarioStateReaction> reactions = state.reactions.effectsPerIncrement;
				if (reactions == null || reactions.Count == 0) continue;

				string context = "state " + key;
				
				foreach (KeyValuePair<int, DataBlockScenarioStateReaction> reactionEntry in reactions)
				{
					int increment = reactionEntry.Key;
					DataBlockScenarioStateReaction reaction = reactionEntry.Value;
					if (reaction == null) continue;
					if (reaction.unitGroups == null || reaction.unitGroups.Count == 0) continue;
					
					// The outer dictionary for a state is created only once one of its reactions
					// has unit groups, so states without any get no entry.
					if (!combatSetupData.spawnsAndGroupsPerState.ContainsKey(key))
					{
						combatSetupData.spawnsAndGroupsPerState.Add(key, new SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>>());
					}

					var spawnsAndGroupsPerReaction = combatSetupData.spawnsAndGroupsPerState[key];
					SortedDictionary<int, CombatSetupStepSlot> slotDataGenerated = new SortedDictionary<int, CombatSetupStepSlot>();
					spawnsAndGroupsPerReaction.Add(increment, slotDataGenerated);

					for (int i = 0; i < reaction.unitGroups.Count; i++)
					{
						DataBlockScenarioUnitGroup slot = reaction.unitGroups[i];
						ProcessUnitGroupSlot(scenario, area, combatSitePersistent, combatSetupData.spawnPointsUsed, slotDataGenerated, slot, i, context);
					}
				}
			}
		}

		/// <summary>
		/// Picks units and a spawn group for one slot. On success it books spawn points and adds a
		/// slot record under index; on failure it logs and adds nothing.
		/// </summary>
		private void ProcessUnitGroupSlot(DataContainerScenario scenario, DataContainerCombatArea area, PersistentEntity combatSitePersistent, SortedDictionary<string, int> spawnPointsUsed, SortedDictionary<int, CombatSetupStepSlot> slotDataGenerated, DataBlockScenarioUnitGroup slot, int index, string context)
		{
			if (slot == null)
			{
				return;
			}

			// unitCount decides the spawn group size below, and the key and grade are kept only
			// when unitGroupSaved is set.
			ScenarioUtility.PickUnitGroup(scenario, area, index, slot, combatSitePersistent, out bool unitGroupSaved, out string unitGroupOutput, out int unitGroupQualityOutput, out int unitCount);
			
			// If unit count is zero, log a warning and skip this group								
			if (unitCount == 0)
			{
				Debug.LogWarning($"Failed to select unit spawn group in scenario {scenario.key} slot {index} ({context}): returned unit count was {unitCount} (key {unitGroupOutput})");
				return;
			}

			DataBlockAreaSpawnGroup group = ScenarioUtility.GetSpawnGroup(area, slot, unitCount, $"Scenario {scenario.key}, area {area.key}, unit group {index} ({context})", true, null);
			if (group == null)
			{
				Debug.LogWarning($"Failed to select unit spawn group in scenario {scenario.key} slot {index} ({context}) using unit count {unitCount}");
				return;
			}

			ScenarioUtility.spawnGroupEnemyLast = group;

			// Points are booked per spawn group key. For example, with 3 units in a group of 5
			// points, an occupied slot books 5 and a normal slot books 3; if 2 were already
			// booked, the total becomes 7 or 5.
			int pointCount = unitCount;
			if (slot.spawnGroupOccupied)
			{
				// If group has to be filled up completely, then add group's entire point count to the points used value
				// to make sure no two groups overlap, even if they're supposed to have less units than the points count
				pointCount = group.points.Count;
			}
			
			if (!spawnPointsUsed.ContainsKey(group.key))
			{
				spawnPointsUsed.Add(group.key, pointCount);
			}
			else
			{
				spawnPointsUsed[group.key] += pointCount;
			}

			CombatSetupStepSlot stepSlotData = new CombatSetupStepSlot(); 
			slotDataGenerated.Add(index, stepSlotData);
			stepSlotData.spawnGroupKey = group.key;
			
			stepSlotData.unitGroupSaved = unitGroupSaved;
			// Without a saved unit group, the key and grade keep their defaults.
			if (unitGroupSaved)
			{
				stepSlotData.unitGroupKey = unitGroupOutput;
				stepSlotData.unitGroupGrade = unitGroupQualityOutput;
			}

			if (DataShortcuts.sim.logScenarioGeneration)
			{
				Debug.Log($"Successfully processed unit spawn group in scenario {scenario.key} slot {index} ({context}) | Unit count: {unitCount} | Spawn group: {group.key}");
			}
		}

		// Cached structures
		private static List<PersistentEntity> participantsToClearDirect = new List<PersistentEntity>();
		/// <summary>
		/// Reusable buffers for CancelLoading's copy of group members before their flags are
		/// cleared.
		/// </summary>
		private static List<PersistentEntity> participantsToClearIndirect = new List<PersistentEntity>();
		private static SortedDictionary<string, bool> areaRequirementsCombined = new SortedDictionary<string, bool>();
		
		private static IGroup<PersistentEntity> participantsGroupDirect;
		private static IGroup<PersistentEntity> participantsGroupIndirect;

		/// <summary>
		/// Checked in DelayedStep after setup data is built; when true, entry is not started.
		/// </summary>
		public static bool skipEntry = false;
		public static bool escalationOverrideUsed = false;
		public static int escalationOverrideThreat = 0;
		public static int escalationOverrideLevel = 0;
		/// <summary>
		/// Reset to null on each new request in Execute.
		/// </summary>
		public static string combatStepPreviewOverride= null;
		/// <summary>
		/// Record of the last accepted request. It persists after the request component is removed
		/// and owns its own modifier set.
		/// </summary>
		public static CombatRequest combatRequestLast = new CombatRequest
		{
			modifiersActive = new HashSet<string>()
		};

		private readonly PersistentContext persistent;
		
		private List<DataBlockAreaSpawnGroup> spawnGroupCandidatesFallback = new List<DataBlockAreaSpawnGroup>();

		private List<DataBlockAreaSpawnGroup> spawnGroupCandidates = new List<DataBlockAreaSpawnGroup>();

		/// <summary>
		/// Spawn slot used for the player when the scenario defines no custom squad slot.
		/// </summary>
		private DataBlockScenarioSlot spawnSlotFallbackPlayer = new DataBlockScenarioSlot
		{
			spawnTagsUsed = true,
			spawnTags = new SortedDictionary<string, bool>
			{
				{"player", true},
				{"perimeter_outer", true},
			}
		};

		/// <summary>
		/// Location and volume keys already claimed by states, used in DelayedStep's first pass so
		/// that no two states share a key.
		/// </summary>
		private static HashSet<string> locationKeysOccupied = new HashSet<string>();
		private static HashSet<string> volumeKeysOccupied = new HashSet<string>();

		/// <summary>
		/// Defaults to true and is overwritten by every request Execute handles.
		/// </summary>
		private static bool optional = true;
	}
}
