using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Linking;
using Object = System.Object;


namespace PhantomBrigade.Overworld
{
	public static class OverworldUtility
	{
		#region Player stat calculation
		/// <summary>
		/// Scratch buffer reused by RefreshPlayerCombatStats: cleared at the start of each call,
		/// filled with the average levels of combat-ready units, then sorted descending so the top
		/// four can be summed.
		/// </summary>
		static List<float> unitLevelsAverage = new List<float>();

		/// <summary>
		/// Runs when the first province is finished; in demo mode only, it opens the demo outro
		/// view, otherwise it just logs.
		/// </summary>
		public static void OnFirstProvinceEnd()
		{
			bool demoMode = SettingUtility.demoMode;
			Debug.Log($"End of first province | DM: {demoMode}");

			if (demoMode)
			{
				CIViewDemoOutro.ins.TryEntry();
			}
		}
		
		/// <summary>
		/// Cancels pending overworld audio right away and hands the rest to a callback: an exit
		/// autosave when allowed, a request to tear down the campaign, a request to pop the game
		/// controller state to the main menu, and closing the loading background.
		/// </summary>
		public static void OnCampaignShutdownRequested()
		{
			DataHelperLoading.CancelDelayedAudioOverworld();
			
			Co.Delay(0.5f, () =>
			{
				// The save is skipped when CanSave refuses, in demo mode or when the game state is
				// combat; in each case a warning is logged and the teardown steps below still run.
				if (DataManagerSave.CanSave() && !SettingUtility.demoMode && !IDUtility.IsGameState("combat"))
				{
					Debug.Log("Creating an autosave on campaign shutdown");
					DataManagerSave.DoSave("autosave_campaign_exit", DataManagerSave.SaveLocation.Normal, "save_name_campaign_exit");
				}
				else
				{
					Debug.LogWarning("Could not make an autosave on campaign shutdown");
				}

				Co.DelayFrames(1, () =>
				{
					CIViewPauseRoot.ins.TryEntryAsMain(true);
				});

				// These requests come after the save call, so the autosave is written before
				// campaign teardown is flagged.
				Contexts.sharedInstance.game.isTeardownOfCampaignRequested = true;
				Contexts.sharedInstance.game.ReplaceGameControllerStatePopRequest("mainmenu");

				CIViewBackgroundLoading.ins.TryExit();
			});
		}

		/// <summary>
		/// Builds a "name: value" label for one memory key. Any missing piece (null entity, no
		/// memory component, empty key, key not stored, or no memory data entry) gives "key: -".
		/// Example: stored 0.253 with UI multiplier 100, format "0.#" and suffix "%" gives "Name:
		/// 25.3%", while an Int-typed key with the same data gives "Name: 25%".
		/// </summary>
		public static string TryGetMemoryTextCombined(this PersistentEntity entity, string key)
		{
            if (entity == null || !entity.hasEventMemory || string.IsNullOrEmpty(key))
				return $"{key}: -";

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				return $"{key}: -";

            var data = DataMultiLinker<DataContainerOverworldMemory>.GetEntry(key);
            if (data == null)
				return $"{key}: -";

            // Defaults used when the memory data has no UI block: the raw key as name, the stored
            // value unscaled, and up to two decimals.
            string nameObject = key;
            string nameValue = null;
            string format = "0.##";
            float memoryValue = dataMemory[key];
            if (data.ui != null)
            {
				nameObject = data.ui.textName;
				memoryValue *= data.ui.multiplier;
				format = data.ui.format;
			}

			// Get string that contains value
			if (data.type == DataContainerOverworldMemory.ValueType.Int)
            {
	            // Int-typed memory is rounded after the UI multiplier is applied, so the format
	            // string does not affect it.
	            nameValue = Mathf.RoundToInt(memoryValue).ToString();
            }
			else
            {
	            nameValue = memoryValue.ToString(format);
			}

			// If memory has a suffix, use it to format the value
			if (data.ui != null && !string.IsNullOrEmpty(data.ui.suffix))
            {
	            nameValue += data.ui.suffix;
			}

			return $"{nameObject}: {nameValue}";
		}
		
		/// <summary>
		/// Same lookup and formatting as TryGetMemoryTextCombined, but returns only the value with
		/// its suffix; each failure case gives "-".
		/// </summary>
		public static string TryGetMemoryTextValue(this PersistentEntity entity, string key)
		{
            if (entity == null || !entity.hasEventMemory || string.IsNullOrEmpty(key))
				return $"-";

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				return $"-";

            var data = DataMultiLinker<DataContainerOverworldMemory>.GetEntry(key);
            if (data == null)
				return $"-";

            string nameValue = null;
            string format = "0.##";
            float memoryValue = dataMemory[key];
            if (data.ui != null)
            {
				memoryValue *= data.ui.multiplier;
				format = data.ui.format;
			}

			// Get string that contains value
			if (data.type == DataContainerOverworldMemory.ValueType.Int)
            {
	            nameValue = Mathf.RoundToInt(memoryValue).ToString();
            }
			else
            {
	            nameValue = memoryValue.ToString(format);
			}

			// If memory has a suffix, use it to format the value
			if (data.ui != null && !string.IsNullOrEmpty(data.ui.suffix))
            {
	            nameValue += data.ui.suffix;
			}

			return $"{nameValue}";
		}
		
		/// <summary>
		/// Reads the raw stored value without any UI scaling. On any miss, value stays 0 and false
		/// is returned, so callers can tell an absent key from a stored zero.
		/// </summary>
		public static bool TryGetMemoryFloat(this PersistentEntity entity, string key, out float value)
		{
			value = 0f;
			
            if (entity == null || !entity.hasEventMemory || string.IsNullOrEmpty(key))
				return false;

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				return false;

            value = dataMemory[key];
            return true;
		}
		
		/// <summary>
		/// Like TryGetMemoryFloat but rounds with Mathf.RoundToInt, which sends halves to the even
		/// neighbour: a stored 2.5 reads as 2 and 3.5 reads as 4.
		/// </summary>
		public static bool TryGetMemoryRounded(this PersistentEntity entity, string key, out int value)
		{
			value = 0;
			
            if (entity == null || !entity.hasEventMemory || string.IsNullOrEmpty(key))
				return false;

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				return false;
			
            value = Mathf.RoundToInt(dataMemory[key]);
            return true;
		}

		/// <summary>
		/// Creates the memory component on first write, then adds or overwrites the key. The
		/// dictionary is edited in place and written back through ReplaceEventMemory, so the
		/// component change is raised to Entitas observers even though the instance is the same.
		/// </summary>
		public static void SetMemoryFloat(this PersistentEntity entity, string key, float value)
		{
            if (entity == null || string.IsNullOrEmpty(key))
				return;

			if (!entity.hasEventMemory)
				entity.AddEventMemory(new SortedDictionary<string, float>());

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				dataMemory.Add(key, value);
			else
				dataMemory[key] = value;

			entity.ReplaceEventMemory(dataMemory);
		}

		/// <summary>
		/// Reports only whether the key exists, so a key stored as 0 still counts as present.
		/// </summary>
		public static bool IsMemoryPresent(this PersistentEntity entity, string key)
		{
            if (entity == null || !entity.hasEventMemory || string.IsNullOrEmpty(key))
				return false;

			if (!entity.hasEventMemory)
				return false;

			return entity.eventMemory.s.ContainsKey(key);
		}

		/// <summary>
		/// Sets the key to 0 on the player base persistent entity, which holds world-level memory
		/// here; the key stays present rather than being removed. Does nothing without a player
		/// base.
		/// </summary>
		public static void ResetWorldMemory(string key)
		{
            var provincePersistent = IDUtility.playerBasePersistent;
            if (provincePersistent == null)
				return;

			SetMemoryFloat(provincePersistent, key, 0f);
		}

		/// <summary>
		/// Adds 1 to a key on the player base persistent entity; a missing key starts at 1. Does
		/// nothing without a player base.
		/// </summary>
		public static void IncrementWorldMemory(string key)
		{
            var provincePersistent = IDUtility.playerBasePersistent;
            if (provincePersistent == null)
				return;

			IncrementMemory(provincePersistent, key);
		}

		public static void IncrementMemory(this PersistentEntity entity, string key)
		{
			OffsetMemoryFloat(entity, key, 1f);
		}

		/// <summary>
		/// A missing key is stored as the offset itself, i.e. counted from 0. Example: offset 2 on
		/// an absent key stores 2, and a second call gives 4.
		/// </summary>
		public static void OffsetMemoryFloat(this PersistentEntity entity, string key, float offset)
		{
            if (entity == null || string.IsNullOrEmpty(key))
				return;

			if (!entity.hasEventMemory)
				entity.AddEventMemory(new SortedDictionary<string, float>());

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				dataMemory.Add(key, offset);
			else
				dataMemory[key] += offset;

			entity.ReplaceEventMemory(dataMemory);
		}

		/// <summary>
		/// A missing key is stored as the multiplier itself, which matches starting from 1.
		/// Example: multiplier 3 on an absent key stores 3, while an existing 2 becomes 6.
		/// </summary>
		public static void MultiplyMemoryFloat(this PersistentEntity entity, string key, float multiplier)
		{
            if (entity == null || string.IsNullOrEmpty(key))
				return;

			if (!entity.hasEventMemory)
				entity.AddEventMemory(new SortedDictionary<string, float>());

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				dataMemory.Add(key, multiplier);
			else
				dataMemory[key] *= multiplier;

			entity.ReplaceEventMemory(dataMemory);
		}

		/// <summary>
		/// Removes one key. Once the dictionary is empty, the whole component is dropped instead of
		/// keeping an empty dictionary, so hasEventMemory is false for entities with no entries.
		/// </summary>
		public static void RemoveMemoryFloat(this PersistentEntity entity, string key)
		{
            if (entity == null || string.IsNullOrEmpty(key))
				return;

			if (!entity.hasEventMemory)
				return;

            var dataMemory = entity.eventMemory.s;
            if (!dataMemory.ContainsKey(key))
				return;

			dataMemory.Remove(key);

			// The other memory writers recreate the component on the next write, so removing it
			// here loses nothing.
			if (dataMemory.Count == 0)
				entity.RemoveEventMemory();
			else
				entity.ReplaceEventMemory(dataMemory);
		}

		/// <summary>
		/// True only when the last feature snapshot exists and holds the feature_check marker key.
		/// </summary>
		public static bool AreFeaturesChecked()
		{
			var values = EventMemoryFeatureFlag.featureValuesLast;
			if (values == null)
				return false;

			return values.ContainsKey("feature_check");
		}

		/// <summary>
		/// Discards the stored value; the two-argument overload holds the rules.
		/// </summary>
		public static bool IsFeatureUnlocked(string key)
        {
			return IsFeatureUnlocked(key, out int _);
        }

		public static bool AreAnyFeaturesChecked()
		{
			var values = EventMemoryFeatureFlag.featureValuesLast;
			if (values == null)
				return true;

			return values.ContainsKey("feature_check");
		}

		/// <summary>
		/// Returns true, with memoryValue 10, when there is no feature snapshot, when the snapshot
		/// lacks feature_check, or when key is empty, so features count as unlocked until a check
		/// has run. Otherwise the result is whether the key exists in the snapshot, and memoryValue
		/// is its value, or 0 when it is absent.
		/// </summary>
		public static bool IsFeatureUnlocked(string key, out int memoryValue)
        {
			memoryValue = 10;

			var values = EventMemoryFeatureFlag.featureValuesLast;
			if (values == null)
				return true;

			// NOTE: This key should always be present in normal circumstances
			if (!values.ContainsKey("feature_check"))
				return true;

			if (string.IsNullOrEmpty(key))
				return true;

			var isKeyPresent = values.TryGetValue(key, out memoryValue);
			return isKeyPresent;
        }

		/// <summary>
		/// Recomputes the combat prediction flag and asks the overworld and combat views to refresh
		/// their feature-dependent parts.
		/// </summary>
		public static void RefreshFeatureDependentUI()
        {
			bool isUnlocked = IsFeatureUnlocked("feature_combat_prediction", out int memoryValue);

			// A key that is present but holds 0 or less counts as locked. Example:
			// feature_combat_prediction = 0 disables prediction even though IsFeatureUnlocked
			// returned true.
			if (isUnlocked && memoryValue <= 0)
				isUnlocked = false;

			ScenarioUtility.predictionEnabled = isUnlocked;

			CIViewOverworldNav.ins.RefreshElementVisibility();
			CIViewOverworldRoot.ins.RefreshElementVisibility();
			CIViewOverworldRoster.ins.RefreshElementVisibility();
			CIViewOverworldHotbar.ins.RefreshElementVisibility();
			WorldUIOverworld.RefreshFeatureDependentUI();

			CIViewCombatUnitData.instanceSelection.RefreshFeatureDependentUI();
			CIViewCombatUnitData.instanceTarget.RefreshFeatureDependentUI();
			CIViewCombatTimeline.ins.RefreshFeatureDependentUI();
			CIViewCombatMode.ins.RefreshFeatureDependentUI();
			CIViewCombatExecution.ins.RefreshFeatureDependentUI();
			CIViewCombatScenarioStatus.ins.RefreshFeatureDependentUI();
			CIViewCombatTimeControl.ins.RefreshFeatureDependentUI();
			CIViewCombatAction.ins.RefreshFeatureDependentUI();
        }

		/// <summary>
		/// Resolves which persistent entity receives an action's memory changes. Source and Target
		/// return the given entity. The province variants start from it and then move to the
		/// province it stands in. SpecificProvince looks up provinceKey and discards any result
		/// that is not province-tagged. An unhandled context or a failed lookup returns null.
		/// </summary>
		static PersistentEntity GetHostForMemoryChangesForAction(PersistentEntity sourcePersistent, PersistentEntity targetPersistent, MemoryChangeContextAction context, string provinceKey)
        {
			PersistentEntity hostPersistent = null;
			bool takeProvinceOwner = false;

            if (context == MemoryChangeContextAction.Source)
            {
	            hostPersistent = sourcePersistent;
            }
            else if (context == MemoryChangeContextAction.Target)
            {
	            hostPersistent = targetPersistent;
            }
			else if (context == MemoryChangeContextAction.SourceProvince)
            {
	            hostPersistent = sourcePersistent;
				takeProvinceOwner = true;
            }
			else if (context == MemoryChangeContextAction.TargetProvince)
            {
	            hostPersistent = targetPersistent;
				takeProvinceOwner = true;
            }
			else if (context == MemoryChangeContextAction.SpecificProvince)
            {
	            hostPersistent = IDUtility.GetPersistentEntity(provinceKey);
				if (hostPersistent != null && !hostPersistent.isProvinceTag)
					hostPersistent = null;
            }
            
            // The province lookup goes from the persistent entity to its linked overworld entity,
            // then to the province key at its position, the province overworld entity and its
            // persistent entity. When the starting entity has no overworld link, the host stays
            // the starting entity itself rather than becoming null.
            if (takeProvinceOwner && hostPersistent != null)
            {
	            var overworldForProvincePersistent = IDUtility.GetLinkedOverworldEntity(hostPersistent);
				if (overworldForProvincePersistent != null)
                {
					string provinceKeyForTargetUnit = DataHelperProvince.GetProvinceKeyAtEntity(overworldForProvincePersistent);
					overworldForProvincePersistent = IDUtility.GetOverworldEntity(provinceKeyForTargetUnit);
					hostPersistent = IDUtility.GetLinkedPersistentEntity(overworldForProvincePersistent);
                }
            }

			return hostPersistent;
		}

		/// <summary>
		/// Event variant of the host lookup. It has the same source, target, province and
		/// specific-province cases as the action version, plus three actor cases. These map
		/// actorKey to a persistent ID through the actor tables of the event in progress in the
		/// overworld context.
		/// </summary>
		static PersistentEntity GetHostForMemoryChangesForEvent(DataContainerOverworldEvent eventData, PersistentEntity sourcePersistent, PersistentEntity targetPersistent, MemoryChangeContextEvent context, string actorKey, string provinceKey)
        {
			PersistentEntity hostPersistent = null;
			bool takeProvinceOwner = false;

            if (context == MemoryChangeContextEvent.Source)
            {
	            hostPersistent = sourcePersistent;
            }
            else if (context == MemoryChangeContextEvent.Target)
            {
	            hostPersistent = targetPersistent;
            }
			else if (context == MemoryChangeContextEvent.SourceProvince)
            {
	            hostPersistent = sourcePersistent;
				takeProvinceOwner = true;
            }
			else if (context == MemoryChangeContextEvent.TargetProvince)
            {
	            hostPersistent = targetPersistent;
				takeProvinceOwner = true;
            }
			else if (context == MemoryChangeContextEvent.SpecificProvince)
            {
	            hostPersistent = IDUtility.GetPersistentEntity(provinceKey);
				if (hostPersistent != null && !hostPersistent.isProvinceTag)
					hostPersistent = null;
            }
            else if (context == MemoryChangeContextEvent.ActorUnit)
			{
				// The actor unit table is optional on the context. When it is absent, or the key
				// is empty or unknown, the host stays null and only a log line is written.
				var mapPersistentID = Contexts.sharedInstance.overworld.hasEventInProgressActorUnits ? Contexts.sharedInstance.overworld.eventInProgressActorUnits.persistentIDs : null;

				if (mapPersistentID != null && !string.IsNullOrEmpty(actorKey) && mapPersistentID.ContainsKey(actorKey))
				{
					int idPersistent = mapPersistentID[actorKey];
					hostPersistent = IDUtility.GetPersistentEntity(idPersistent);
					Debug.Log($"Successfully selected unit actor for memory changes using key {actorKey} for {eventData.key}: {IDUtility.ToLog(hostPersistent)}");
				}
				else
					Debug.Log($"Failed to select unit actor for memory changes using key {actorKey} for {eventData.key}");
			}
			else if (context == MemoryChangeContextEvent.ActorPilot)
			{
				var mapPersistentID = Contexts.sharedInstance.overworld.hasEventInProgressActorPilots ? Contexts.sharedInstance.overworld.eventInProgressActorPilots.persistentIDs : null;

				if (mapPersistentID != null && !string.IsNullOrEmpty(actorKey) && mapPersistentID.ContainsKey(actorKey))
				{
					int idPersistent = mapPersistentID[actorKey];
					hostPersistent = IDUtility.GetPersistentEntity(idPersistent);
					Debug.Log($"Successfully selected pilot actor for memory changes using key {actorKey} for {eventData.key}: {IDUtility.ToLog(hostPersistent)}");
				}
				else
					Debug.Log($"Failed to select pilot actor for memory changes using key {actorKey} for {eventData.key}");
			}
			else if (context == MemoryChangeContextEvent.ActorWorld)
			{
				var mapPersistentID = Contexts.sharedInstance.overworld.hasEventInProgressActorWorld ? Contexts.sharedInstance.overworld.eventInProgressActorWorld.persistentIDs : null;

				if (mapPersistentID != null && !string.IsNullOrEmpty(actorKey) && mapPersistentID.ContainsKey(actorKey))
				{
					int idPersistent = mapPersistentID[actorKey];
					hostPersistent = IDUtility.GetPersistentEntity(idPersistent);
					// The world actor's display name is resolved only for the log line; it does
					// not affect which host is chosen.
					string actorName = OverworldUIIntelService.GetEntityName(IDUtility.GetLinkedOverworldEntity(hostPersistent), false);
					Debug.Log($"Successfully selected world actor for memory changes using key {actorKey} for {eventData.key} ({IDUtility.ToLog(hostPersistent)}): {actorName}");
				}
				else
					Debug.Log($"Failed to select world actor for memory changes using key {actorKey} for {eventData.key}");
			}

            // Same province resolution as the action version; a host without an overworld link is
            // kept as is.
            if (takeProvinceOwner && hostPersistent != null)
            {
	            var overworldForProvincePersistent = IDUtility.GetLinkedOverworldEntity(hostPersistent);
				if (overworldForProvincePersistent != null)
                {
					string provinceKeyForTargetUnit = DataHelperProvince.GetProvinceKeyAtEntity(overworldForProvincePersistent);
					overworldForProvincePersistent = IDUtility.GetOverworldEntity(provinceKeyForTargetUnit);
					hostPersistent = IDUtility.GetLinkedPersistentEntity(overworldForProvincePersistent);
                }
            }

			return hostPersistent;
		}

		/// <summary>
		/// Applies a list of changes straight to the host's memory dictionary and writes it back
		/// once at the end. Changes run in order, so a later change sees earlier ones, including a
		/// valueFromMemory read. Example: memory {a: 2} with "Offset a by 3" then "Set b to 1"
		/// gives {a: 5, b: 1}.
		/// </summary>
		public static void ApplyEventMemoryChangeFloat(this PersistentEntity hostPersistent, List<DataBlockMemoryChangeFloat> changes)
		{
            if (hostPersistent == null || changes == null)
				return;

			// This is the component's own dictionary, so every case below edits it in place. Null
			// means the host has no memory yet; the first Add, Set or Offset then creates a new
			// dictionary.
			var dataOriginal = hostPersistent.hasEventMemory ? hostPersistent.eventMemory.s : null;

			foreach (var change in changes)
			{
				string key = change.key;
				if (string.IsNullOrEmpty(key))
				{
					Debug.LogWarning($"Encountered a null or empty event memory change key");
					continue;
				}

				// Computed per change from the current dictionary, so a key added earlier in the
				// same list counts as present here.
				bool dictionaryContainsKey = dataOriginal != null && dataOriginal.ContainsKey(key);
				var valueChangeDataFoundKey = change.value;

				// A big unique case used when we need a memory value to formulate a change
				if (change.valueFromMemory)
				{
					// The value stored under valueFromMemoryKey is added to the change value; an
					// absent key or a missing dictionary adds 0. Example: value 2 with 5 stored
					// under the other key gives 7 for the Set or Offset below.
					var valueFromMemoryNew = 0f;
					bool valueFromMemoryKeyPresent = dataOriginal != null ? dataOriginal.TryGetValue(change.valueFromMemoryKey, out valueFromMemoryNew) : false;
					valueChangeDataFoundKey += valueFromMemoryNew;
				}

                switch (change.change)
                {
                    // Remove ignores the value and does nothing for an absent key.
                    case DictionaryEntryChangeFloat.Remove:
                    {
                        if (dictionaryContainsKey)
							dataOriginal.Remove(key);

						break;
                    }
                    // Add only makes sure the key exists with 0. It does not use the change value,
                    // and an existing key is left untouched.
                    case DictionaryEntryChangeFloat.Add:
                    {
                        if (dataOriginal != null)
                        {
                            if (dataOriginal.ContainsKey(key))
								break;

							dataOriginal.Add(key, 0f);
						}
						else
						{
                            dataOriginal = new SortedDictionary<string, float>()
                            {
                                { key, 0f }
                            };
                        }
                        
						break;
                    }
                    // Set overwrites an existing key or inserts the computed value, creating the
                    // dictionary if needed.
                    case DictionaryEntryChangeFloat.Set:
                    {
                        if (dictionaryContainsKey)
                        {
                            dataOriginal[key] = valueChangeDataFoundKey;
                        }
                        else if (dataOriginal != null)
                        {
                            dataOriginal.Add(key, valueChangeDataFoundKey);
                        }
						else 
						{ 
                            dataOriginal = new SortedDictionary<string, float>()
                            {
                                { key, valueChangeDataFoundKey }
                            };
                        }

						break;
                    }
                    // Offset on an absent key inserts the value, so it behaves as if the key
                    // started at 0.
                    case DictionaryEntryChangeFloat.Offset:
                    {
                        if (dictionaryContainsKey)
                        {
                            dataOriginal[key] += valueChangeDataFoundKey;
						}
                        else if (dataOriginal != null)
                        {
                            dataOriginal.Add(key, valueChangeDataFoundKey);
						}
						else 
						{ 
                            dataOriginal = new SortedDictionary<string, float>()
                            {
                                { key, valueChangeDataFoundKey }
                            };
						}

						break;
                    }
                }
			}
            
			// An empty result, for example after removing the last key, removes the component
			// instead of storing an empty dictionary.
			if (dataOriginal != null && dataOriginal.Count > 0)
				hostPersistent.ReplaceEventMemory(dataOriginal);
			else
			{
				if (hostPersistent.hasEventMemory)
					hostPersistent.RemoveEventMemory();
			}
		}

		/// <summary>
		/// Plays the choice music cue only for options that have a mood. The mood enum's integer
		/// value is passed as the sync value of that cue.
		/// </summary>
		public static void ApplyOptionMusic(DataContainerOverworldEventOption optionData)
        {
            if (optionData == null || optionData.optionMood == EventOptionMood.None)
	            return;

			AudioUtility.CreateAudioEvent("music_event_choice");
			AudioUtility.CreateAudioSyncUpdate("music_event_choice", (int)optionData.optionMood);
        }
		
		/// <summary>
		/// Changes hope by an offset clamped to the escalation min and max, logs the change that
		/// actually happened and writes it. Example: hope 8, offset +5 and max 10 give 10, and the
		/// log shows +2. When hope is already at the limit, the clamped difference is 0 and nothing
		/// is logged or written. Requires a player base overworld entity.
		/// </summary>
		public static void ApplyHopeChange(DataBlockOverworldEventHopeChange change)
        {
			if (change == null)
				return;
            
			if (change.offset == 0)
				return;

			var overworld = Contexts.sharedInstance.overworld;
            var playerBase = IDUtility.playerBaseOverworld;
			if (playerBase == null)
				return;

			int hope = overworld.hope.i;
			int hopeNew = hope + change.offset;
			hopeNew = Mathf.Clamp(hopeNew, DataShortcuts.escalation.minHope, DataShortcuts.escalation.maxHope);
			int hopeDifferenceActual = hopeNew - hope;

			if (hopeDifferenceActual == 0)
				return;

            if (hopeDifferenceActual > 0)
				CIViewOverworldLog.AddMessage($"{Txt.Get("ui_overworld", "log_war_hope_increase")}: {hopeDifferenceActual}");
			else
				CIViewOverworldLog.AddMessage($"{Txt.Get("ui_overworld", "log_war_hope_decrease")}: {hopeDifferenceActual}");
			
			overworld.ReplaceHope(hopeNew);
        }

		/// <summary>
		/// Adds the offset to one side's war score, clamped at 0 from below only; for example, an
		/// enemy score of 3 with offset -5 becomes 0. The other side's score is passed through
		/// unchanged.
		/// </summary>
		public static void ApplyWarScoreChange(DataBlockOverworldEventWarScoreChange change)
		{
            if (change == null || change.offset == 0f)
	            return;

            var overworld = Contexts.sharedInstance.overworld;
            if (change.faction == DataBlockOverworldEventWarScoreChange.TargetFaction.Player)
            {
				overworld.ReplaceWarScores(Mathf.Max(0f, overworld.warScores.playerWarScore + change.offset), overworld.warScores.enemyWarScore);
			}
			else
			{
				overworld.ReplaceWarScores(overworld.warScores.playerWarScore, Mathf.Max(0f, overworld.warScores.enemyWarScore + change.offset));
			}
		}

		/// <summary>
		/// Only a checked negative offset is tested; sets, gains and unchecked costs count as
		/// possible, as does a null inventory or change. Example: value -30 against 25 held
		/// (rounded) returns false.
		/// </summary>
		public static bool IsResourceChangePossible(DataBlockResourceChange change, PersistentEntity inventoryPersistent)
        {
			if (inventoryPersistent == null || change == null)
				return true;

			if (!change.offset || change.value >= 0 || !change.check)
                return true;

			int resourceCostValue = Mathf.Abs(change.value);
			int resourceValueAtInventory = EquipmentUtility.GetResourceInInventoryRounded(inventoryPersistent, change.key);

			return resourceValueAtInventory >= resourceCostValue;
        }

		/// <summary>
		/// Applies each non-null change in list order. Offsets go through
		/// ModifyResourceInInventory; the others set the amount outright. A null inventory logs a
		/// warning and applies nothing.
		/// </summary>
		public static void ApplyResourceChanges(List<DataBlockResourceChange> changes, PersistentEntity inventory)
		{
            if (changes == null || changes.Count == 0)
	            return;

            if (inventory == null)
			{
				Debug.LogWarning($"Failed to modify resources due to missing player base");
				return;
			}

            foreach (var change in changes)
            {
	            if (change == null)
		            continue;

	            if (change.offset)
	            {
		            EquipmentUtility.ModifyResourceInInventory(inventory, change.key, change.value);
	            }
	            else
	            {
		            EquipmentUtility.SetResourceInInventory(inventory, change.key, change.value);
	            }
            }
		}

		/// <summary>
		/// Memory changes are applied before the change's functions run, so any function that reads
		/// memory sees the updated values.
		/// </summary>
		public static void ApplyChangesForAction(OverworldActionEntity overworldAction, DataBlockOverworldActionChange change, string logContext)
		{
            if (overworldAction == null || !overworldAction.hasDataLinkOverworldAction || change == null)
	            return;

            ApplyMemoryChangesForAction(overworldAction, change.memoryChanges, logContext);

            if (change.functions != null)
            {
	            foreach (var function in change.functions)
	            {
		            function.Run(overworldAction);
	            }
            }
		}
		
		/// <summary>
		/// Derives source and target for an action. Source is the persistent entity linked to the
		/// action owner. Target is the one linked to the overworld target, falling back to the
		/// action's persistent target when that gives null.
		/// </summary>
		public static void ApplyMemoryChangesForAction(OverworldActionEntity overworldAction, List<DataBlockMemoryChangeGroupAction> memoryChanges, string logContext)
		{
            if (overworldAction == null || !overworldAction.hasDataLinkOverworldAction)
	            return;

            var actionData = overworldAction.dataLinkOverworldAction.data;
			var sourcePersistent = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldActionOwner(overworldAction));
			var targetPersistent = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldActionOverworldTarget(overworldAction));
			if (targetPersistent == null)
				targetPersistent = IDUtility.GetOverworldActionPersistentTarget(overworldAction);

			ApplyMemoryChangesForAction(actionData, memoryChanges, sourcePersistent, targetPersistent, logContext);
		}

		/// <summary>
		/// Resolves a host for each change group and applies that group's changes to it, in list
		/// order.
		/// </summary>
		public static void ApplyMemoryChangesForAction(DataContainerOverworldAction actionData, List<DataBlockMemoryChangeGroupAction> changeGroups, PersistentEntity sourcePersistent, PersistentEntity targetPersistent, string logContext)
		{
            if (changeGroups == null)
				return;

            foreach (var changeGroup in changeGroups)
            {
				if (changeGroup == null)
					return;
								
				var memoryHost = GetHostForMemoryChangesForAction(sourcePersistent, targetPersistent, changeGroup.context, changeGroup.provinceKey);
				if (memoryHost == null)
				{
					Debug.LogWarning($"Overworld action {actionData.key} memory changes | {logContext} | Failed to find persistent entity to modify flags | Context: {changeGroup.context}");
					return;
				}

                ApplyEventMemoryChangeFloat(memoryHost, changeGroup.changes);
			}
		}

		/// <summary>
		/// Event version of the loop: null groups are skipped, groups whose host can't be found are
		/// logged and skipped, and the remaining groups still run.
		/// </summary>
		public static void ApplyMemoryChangesForEvent(DataContainerOverworldEvent eventData, List<DataBlockMemoryChangeGroupEvent> changeGroups, PersistentEntity sourcePersistent, PersistentEntity targetPersistent, string logContext)
		{
            if (changeGroups == null)
				return;

            foreach (var changeGroup in changeGroups)
            {
				if (changeGroup == null)
					continue;

				var memoryHost = GetHostForMemoryChangesForEvent(eventData, sourcePersistent, targetPersistent, changeGroup.context, changeGroup.actorKey, changeGroup.provinceKey);
				if (memoryHost == null)
				{
					Debug.LogWarning($"Overworld event {eventData.key} memory changes in {logContext} | Failed to find persistent entity to modify flags | Context: {changeGroup.context}");
					continue;
				}

				ApplyEventMemoryChangeFloat(memoryHost, changeGroup.changes);
			}
		}

        /// <summary>
        /// Pairs a unit's internal name with its average level, so autofill can sort units by level
        /// and still write the name into a squad slot.
        /// </summary>
        private struct UnitNameAndLevel
        {
			public string nameInternal;
			public float level;
        }

        /// <summary>
        /// Pairs a pilot's internal name with health, so pilots can be sorted from healthiest down.
        /// </summary>
        private struct PilotNameAndHealth
        {
			public string nameInternal;
			public float health;
		}

		/// <summary>
		/// Scratch lists for AutofillPlayerSquad, cleared each time it gets past the limit check.
		/// </summary>
		static List<UnitNameAndLevel> unitsReadyNamesAndLevels = new List<UnitNameAndLevel>();
		static List<PilotNameAndHealth> pilotsReadyNamesAndHealth = new List<PilotNameAndHealth>();
    
		/// <summary>
		/// Counts ready pilots and units among entities parented to the player base, then stores a
		/// strength rating and average level from the best four ready units. Example: ready unit
		/// levels 3, 5, 1, 4, 2 sort to 5, 4, 3, 2, 1. The top four average (5+4+3+2)/4 = 3.5, and
		/// the rating is 20 × (2.25 + 2 + 1.75 + 1.5) = 150.
		/// </summary>
		public static void RefreshPlayerCombatStats()
		{
			unitLevelsAverage.Clear();
			int countReadyPilots = 0;
			int countReadyUnits = 0;
			float maxUnitLevelAverage = 0f;
			float maxStrengthRating = 0f;

			var playerPersistent = IDUtility.playerBasePersistent;
			if (playerPersistent == null)
			{
				Debug.LogWarning($"Failed to evaluate combat readiness due to missing persistent player base entity");
				return;
			}

			int settlementID = playerPersistent.id.id;

			var group = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(settlementID);
			foreach (var entity in group)
			{
				if (entity.isDestroyed || !entity.isEnabled)
					continue;

                // Validation runs before the issues are read, so pilotIssues reflects the current
                // state; a pilot is ready if not deceased and it has no issues or their severity
                // is below 2.
                if (entity.isPilotTag)
				{
					SquadValidation.RunPilotChecks(entity);

                    if (!entity.isDeceased && (!entity.hasPilotIssues || entity.pilotIssues.keys.Count == 0 || entity.pilotIssues.severity < 2))
						countReadyPilots++;
				}
				else if (entity.isUnitTag)
				{
					SquadValidation.RunUnitChecks(entity);

					// A unit is ready if not wrecked and it has no issues or their severity is
					// below 2; the level is computed for every unit but kept only for ready ones.
					bool isUnitCombatReady = !entity.isWrecked && (!entity.hasUnitIssues || entity.unitIssues.keys.Count == 0 || entity.unitIssues.severity < 2);
					float unitAverageLevel =  DataHelperStats.GetAverageUnitLevel(entity);

                    if (isUnitCombatReady)
                    {
						unitLevelsAverage.Add(unitAverageLevel);
						countReadyUnits++;
                    }
                    
					// Pilots linked to units are validated and counted here as well as pilots
					// parented directly to the base.
					var entityPilot = IDUtility.GetLinkedPilot(entity);
					if (entityPilot != null)
					{
						SquadValidation.RunPilotChecks(entityPilot);

                        if (!entityPilot.isDeceased && (!entityPilot.hasPilotIssues || entityPilot.pilotIssues.keys.Count == 0 || entityPilot.pilotIssues.severity < 2))
							countReadyPilots++;
					}
				}
			}

            if (countReadyUnits > 0)
            {
				unitLevelsAverage.Sort((float x, float y) =>
				{
					return y.CompareTo(x);
				});

				float unitLevelsSummed = 0f;
				// At most four units contribute; with fewer ready units, the average divides by
				// that smaller count. With no ready units, both stats stay 0.
				int countMax = Mathf.Min(4, countReadyUnits);

				for (int i = 0; i < countMax; i++)
                {
					float unitAverageLevel = unitLevelsAverage[i];

					unitLevelsSummed += unitAverageLevel;
					maxStrengthRating += 20f * (1f + 0.25f * unitAverageLevel);
				}

				maxUnitLevelAverage = unitLevelsSummed / countMax;
			}

			Contexts.sharedInstance.persistent.ReplacePlayerCombatStats(maxStrengthRating, maxUnitLevelAverage, countReadyUnits, countReadyPilots);
		}

		/// <summary>
		/// Squad size comes from the scenario's entry settings only when it uses a squad; otherwise
		/// the limit is 0, which clears the squad without filling it.
		/// </summary>
		public static void AutofillPlayerSquad(DataContainerScenario scenario)
		{
			int slotLimit = 0;
			if (scenario != null && scenario.entryProc.squadUsed)
				slotLimit = scenario.entryProc.squadSize;

			AutofillPlayerSquad(slotLimit);
		}

		/// <summary>
		/// Rebuilds the squad composition: it is cleared first, then the healthiest ready pilots
		/// are paired with the highest-level ready units, slot by slot. Example: limit 4 with 3
		/// ready units and 5 ready pilots creates 4 slots, fills the first 3 with pairs of the same
		/// rank and leaves the fourth empty.
		/// </summary>
		public static void AutofillPlayerSquad(int limit)
        {
            var persistent = Contexts.sharedInstance.persistent;
            int idPersistentForPlayerBase = IDUtility.playerBasePersistent.id.id;

			// The existing slot list is cleared in place and written back before any check, so a
			// zero limit or an early return leaves an empty squad.
			var squadCompositionData = persistent.squadComposition.slots;
			squadCompositionData.Clear();
            persistent.ReplaceSquadComposition(squadCompositionData);

			if (limit <= 0)
				return;
            
			unitsReadyNamesAndLevels.Clear();
			pilotsReadyNamesAndHealth.Clear();
            var group = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(idPersistentForPlayerBase);

            foreach (var entity in group)
            {
	            if (entity.isDestroyed || !entity.isEnabled)
		            continue;

	            if (entity.isPilotTag)
	            {
		            SquadValidation.RunPilotChecks(entity);
		            
		            float pilotHealth = entity.hasPilotHealth ? entity.pilotHealth.f : 0f;

		            // Pilots here also need health above 0, a condition RefreshPlayerCombatStats
		            // does not apply.
		            if (!entity.isDeceased && pilotHealth > 0f && (!entity.hasPilotIssues || entity.pilotIssues.keys.Count == 0 || entity.pilotIssues.severity < 2))
		            {
			            string nameInternal = entity.nameInternal.s;
			            pilotsReadyNamesAndHealth.Add(new PilotNameAndHealth() { nameInternal = nameInternal, health = pilotHealth });
		            }
	            }
	            else if (entity.isUnitTag)
	            {
		            SquadValidation.RunUnitChecks(entity);
		            
		            if (!entity.isWrecked && (!entity.hasUnitIssues || entity.unitIssues.keys.Count == 0 || entity.unitIssues.severity < 2))
		            {
			            string nameInternal = entity.nameInternal.s;
			            float unitLevel =  DataHelperStats.GetAverageUnitLevel(entity);
			            unitsReadyNamesAndLevels.Add(new UnitNameAndLevel() {nameInternal = nameInternal, level = unitLevel});
		            }
	            }
            }

            int unitsCount = unitsReadyNamesAndLevels.Count;
            if (unitsCount == 0)
            {
				Debug.LogWarning($"Failed to find any combat ready units to autofill player squad");
				return;
            }
            
            int pilotsCount = pilotsReadyNamesAndHealth.Count;
            if (pilotsCount == 0)
            {
				Debug.LogWarning($"Failed to find any combat ready pilots to autofill player squad");
				return;
            }

            unitsReadyNamesAndLevels.Sort((UnitNameAndLevel x, UnitNameAndLevel y) => 
			{
				return y.level.CompareTo(x.level);
			});
			Debug.Log($"Autofilling squad... | Ready units: {unitsCount}\n{unitsReadyNamesAndLevels.ToStringFormatted(true, (x) => $"- L: {x.level} / {x.nameInternal}")}");

			pilotsReadyNamesAndHealth.Sort((PilotNameAndHealth x, PilotNameAndHealth y) => 
			{
				return y.health.CompareTo(x.health);
			});
			Debug.Log($"Autofilling squad... | Ready pilots: {pilotsCount}\n{pilotsReadyNamesAndHealth.ToStringFormatted(true, (x) => $"- HP: {x.health} / {x.nameInternal}")}");

			// Slots are created up to the limit even when pilots or units run out. Only a slot
			// whose rank has both a pilot and a unit gets names.
			for (int i = 0; i < limit; i++)
			{
                var slot = new Game.SquadSlot();
				squadCompositionData.Add(slot);

				if (i >= pilotsCount || i >= unitsCount)
					continue;
                
				slot.pilotNameInternal = pilotsReadyNamesAndHealth[i].nameInternal;
				slot.unitNameInternal = unitsReadyNamesAndLevels[i].nameInternal;
            }

            Debug.Log($"Autofilled squad for {limit} slots:\n{squadCompositionData.ToStringFormatted(true, x => "- Pilot: " + x.pilotNameInternal + " / Unit: " + x.unitNameInternal)}");
		}
    
		/// <summary>
		/// Counts pilots parented to the player base plus units that carry a pilot link. Returns 0
		/// with a warning when there is no player base.
		/// </summary>
		public static int GetPilotCount()
		{
			var playerPersistent = IDUtility.playerBasePersistent;
			if (playerPersistent == null)
			{
				Debug.LogWarning($"Failed to evaluate combat readiness due to missing persistent player base entity");
				return 0;
			}

			int count = 0;

			int settlementID = playerPersistent.id.id;

			var group = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(settlementID);
			foreach (var entity in group)
			{
				if (entity.isDestroyed || !entity.isEnabled)
					continue;

				if (entity.isPilotTag)
				{
					count++;
				}
				else if (entity.isUnitTag)
				{
					if (!entity.hasEntityLinkPilot)
						continue;

					var entityPilot = IDUtility.GetLinkedPilot(entity);
					count++;
				}
			}

			return count;
		}
		#endregion

        /// <summary>
        /// Prepends a record so index 0 is the newest, then trims from the end down to
        /// eventHistorySize. Example: size 3 with records [c, b, a] and new key d gives [d, c, b].
        /// A repeated key is kept as a separate record.
        /// </summary>
        public static void AddToEventHistory(this OverworldEntity entity, string key, float simulationTime)
		{
			if (entity == null || string.IsNullOrEmpty(key))
				return;

			var list = entity.hasEventHistory ? entity.eventHistory.records : new List<Components.EventHistory.Record>();
			list.Insert(0, new Components.EventHistory.Record() { key = key, simulationTime = simulationTime });

			while (list.Count > DataShortcuts.overworld.eventHistorySize)
			{
				list.RemoveAt(list.Count - 1);
			}

			entity.ReplaceEventHistory(list);
		}

		/// <summary>
		/// Records each key once. Replace is called only when the set actually grew, so a repeated
		/// entry raises no component change.
		/// </summary>
		public static void AddToEventEntryHistory(this OverworldEntity entity, string key)
		{
			if (entity == null || string.IsNullOrEmpty(key))
				return;

			var keys = entity.hasEventsEntered ? entity.eventsEntered.keys : new HashSet<string>();
			var add = false;
			
			if (!keys.Contains(key))
			{
				keys.Add(key);
				add = true;
			}

			if (add)
			{
				entity.ReplaceEventsEntered(keys);
			}
		}

		/// <summary>
		/// Does nothing unless the key is present; the set is edited in place and written back. An
		/// emptied set keeps its component.
		/// </summary>
		public static void RemoveFromEventEntryHistory(this OverworldEntity entity, string key)
		{
			if (entity == null || string.IsNullOrEmpty(key) || !entity.hasEventsEntered)
				return;
			var keys = entity.eventsEntered.keys;
			
			if (!keys.Contains(key))
				return;

			keys.Remove(key);
			entity.ReplaceEventsEntered(keys);
		}

		/// <summary>
		/// With no group given, the whole entry history component is removed. With a group, only
		/// keys whose event data has that evaluation group are dropped, and keys without event data
		/// stay.
		/// </summary>
		public static void ResetEventEntryHistory(this OverworldEntity entity, string eventEvaluationGroup = null)
		{
            if (entity == null)
				return;

            if (entity.hasEventsEntered)
            {
	            if (string.IsNullOrEmpty(eventEvaluationGroup))
		            entity.RemoveEventsEntered();
	            else
	            {
		            // Matches are gathered first and removed afterwards, because a HashSet can't
		            // be changed while it is being enumerated.
		            var keysToRemove = new List<string>();
		            foreach (var key in entity.eventsEntered.keys)
		            {
			            if (!DataMultiLinker<DataContainerOverworldEvent>.data.ContainsKey(key))
				            continue;

			            var eventData = DataMultiLinker<DataContainerOverworldEvent>.data[key];
			            if (eventData.evaluationGroup == eventEvaluationGroup)
				            keysToRemove.Add(key);
		            }

		            foreach (var key in keysToRemove)
		            {
			            entity.eventsEntered.keys.Remove(key);
		            }
	            }
            }
		}

		public static bool IsInEventEntryHistory(this OverworldEntity entity, string key)
		{
			if (entity == null)
				return false;

			if (string.IsNullOrEmpty(key))
				return false;

			if (!entity.hasEventsEntered)
				return false;
            
			var keys = entity.eventsEntered.keys;
			return keys.Contains(key);
		}

		/// <summary>
		/// Same add-once rule as AddToEventEntryHistory, applied to completed events.
		/// </summary>
		public static void AddToEventCompletionHistory(this OverworldEntity entity, string key)
		{
			if (entity == null || string.IsNullOrEmpty(key))
				return;

			var keys = entity.hasEventsCompleted ? entity.eventsCompleted.keys : new HashSet<string>();
			var add = false;
			
			if (!keys.Contains(key))
			{
				keys.Add(key);
				add = true;
			}

			if (add)
			{
				entity.ReplaceEventsCompleted(keys);
			}
		}

		public static void RemoveFromEventCompletionHistory(this OverworldEntity entity, string key)
		{
			if (entity == null || string.IsNullOrEmpty(key) || !entity.hasEventsCompleted)
				return;
			var keys = entity.eventsCompleted.keys;
			
			if (!keys.Contains(key))
				return;

			keys.Remove(key);
			entity.ReplaceEventsCompleted(keys);
		}

		/// <summary>
		/// Removes the whole completion set at once; unlike entry history, there is no per-group
		/// variant.
		/// </summary>
		public static void ResetEventCompletionHistory(this OverworldEntity entity)
		{
            if (entity == null)
				return;

            if (entity.hasEventsCompleted)
	            entity.RemoveEventsCompleted();
		}

		public static bool IsInEventCompletionHistory(this OverworldEntity entity, string key)
		{
			if (entity == null)
				return false;

			if (string.IsNullOrEmpty(key))
				return false;

			if (!entity.hasEventsCompleted)
				return false;
            
			var keys = entity.eventsCompleted.keys;
			return keys.Contains(key);
		}

		/// <summary>
		/// Moves entityMoved away from entityTarget along the flattened line between them, to twice
		/// the sum of both interaction ranges. Example: ranges 10 and 5 place it 30 units from the
		/// target, on the side it was already on. Movement is stopped first, and position and
		/// target are set to the same point so the entity stays there.
		/// </summary>
		public static void OffsetFromInteraction(OverworldEntity entityMoved, OverworldEntity entityTarget)
        {
			var posMoved = entityMoved.position.v;
			var posTarget = entityTarget.position.v;

			Vector3 dirPlayerBaseToTargetFlat = (posMoved - posTarget).FlattenAndNormalize();

			float rangeInteractionMoved = entityMoved.dataLinkOverworldEntityBlueprint.data.coreProcessed.interactionRange;
			float rangeInteractionTarget = entityTarget.dataLinkOverworldEntityBlueprint.data.coreProcessed.interactionRange;
			float distanceOffset = (rangeInteractionMoved + rangeInteractionTarget) * 2f;

			var posOffset = posTarget + dirPlayerBaseToTargetFlat * distanceOffset;

			StopMovement(entityMoved);

			entityMoved.ReplacePosition(posOffset);
			entityMoved.ReplacePositionTarget(posOffset);
			entityMoved.isPositionUnchecked = true;
        }

		/// <summary>
		/// Removes the path, pathfinding and destination components and the drawn path for this
		/// entity ID. With moveToTarget, the target position is reset to the current position so
		/// the entity halts in place. For the player base, it also plays the stop sound, flags base
		/// abilities for refresh and notifies its view and the HQ helper.
		/// </summary>
		public static void StopMovement(this OverworldEntity entity, bool moveToTarget = false)
		{
            if (entity == null)
				return;

			CIHelperVectorLinesWorld.OnPathRemoved(entity.id.id);
			WorldUIOverworld.OnPathRemoved(entity.id.id);

			if (moveToTarget && entity.hasPositionTarget && entity.hasPosition)
				entity.ReplacePositionTarget(entity.position.v);

			if (entity.hasPath)
				entity.RemovePath();

			if (entity.hasPathfindingRequest)
				entity.RemovePathfindingRequest();
			
			if (entity.hasPathfindingLink)
				entity.RemovePathfindingLink();

			if (entity.hasPathLength)
				entity.RemovePathLength();

			if (entity.hasDestinationPosition)
				entity.RemoveDestinationPosition();
			
			if (entity.hasDestinationEntity)
				entity.RemoveDestinationEntity();
			
			if (entity.hasDestinationNodeId)
				entity.RemoveDestinationNodeId();

			if (entity.isDestinationReached)
				entity.isDestinationReached = false;

            if (entity == IDUtility.playerBaseOverworld)
            {
	            AudioUtility.CreateAudioEvent("ui_map_movement_mode_stop");
	            Contexts.sharedInstance.overworld.isBaseAbilitiesAvailableRefresh = true;
				entity.overworldView.view.OnMovementChange();
	            HQHelperRoot.ins.OnMovementUsed(false);
            }
        }
		
		/// <summary>
		/// Stops the base, then sets both position and target to pos, so no movement resumes toward
		/// the old target.
		/// </summary>
		public static void TeleportBaseToPosition(Vector3 pos)
		{
            var overworldEntity = IDUtility.playerBaseOverworld;
            if (overworldEntity == null)
				return;

			StopMovement(overworldEntity);

			overworldEntity.ReplacePosition(pos);
			overworldEntity.ReplacePositionTarget(pos);

			var overworld = Contexts.sharedInstance.overworld;
			if (overworld.simulationTimeScale.f <= 0f)
				overworld.ReplaceSimulationTime(overworld.simulationTime.f); // Force view updates
		}

		/// <summary>
		/// Scratch list of candidate IDs reused by TeleportBaseToType.
		/// </summary>
		static List<int> entityCandidateIDs = new List<int>();

		/// <summary>
		/// Picks a random entity that is not destroyed or hidden and uses the given blueprint, then
		/// places the player base on the line from it toward the base's current position. The
		/// distance is half the sum of both interaction ranges with inContactRange, otherwise one
		/// and a half times that sum; for example, ranges 10 and 6 give 8 or 24. The chosen site is
		/// made known, recognized and in vision, then selected and focused by the camera.
		/// </summary>
		public static void TeleportBaseToType(string blueprintKey, bool inContactRange, bool logToConsole = false)
		{
            var overworldEntityPlayer = IDUtility.playerBaseOverworld;
            if (overworldEntityPlayer == null)
				return;
			
			DebugHelper.logToConsole = true;

			var blueprintSite = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry(blueprintKey);
			if (blueprintSite == null)
			{
				DebugHelper.Log($"Can't find an overworld entity blueprint named {blueprintKey}!");
				return;
			}

			var overworld = Contexts.sharedInstance.overworld;
            var overworldEntities = overworld.GetEntities();
			entityCandidateIDs.Clear();

            foreach (var entity in overworldEntities)
			{
				if (entity.isDestroyed || entity.isHidden)
					continue;
				
				if (!entity.hasDataKeyOverworldEntityBlueprint || !entity.hasPosition)
					continue;
				
				// Blueprints are compared by instance, so only entities linked to the same data
				// entry match.
				if (entity.dataLinkOverworldEntityBlueprint.data != blueprintSite)
					continue;

				entityCandidateIDs.Add(entity.id.id);
			}

			if (entityCandidateIDs.Count == 0)
			{
				DebugHelper.Log($"Can't find any overworld entities using blueprint {blueprintKey}. Blueprint exists, but nothing is currently placed on the map using it.");
				return;
			}

			int indexSelected = UnityEngine.Random.Range(0, entityCandidateIDs.Count);
			int entitySelectedID = entityCandidateIDs[indexSelected];
			var entitySelected = IDUtility.GetOverworldEntity(entitySelectedID);
			var blueprintSiteSelected = entitySelected.dataLinkOverworldEntityBlueprint.data;

			var posPlayerBase = overworldEntityPlayer.position.v;
			var posTarget = entitySelected.position.v;
			var dirTargetToPlayerBaseFlat = (posPlayerBase - posTarget).FlattenAndNormalize();

			float rangeInteractionPlayerBase = overworldEntityPlayer.dataLinkOverworldEntityBlueprint.data.coreProcessed.interactionRange;
			float rangeInteractionTarget = blueprintSiteSelected.coreProcessed.interactionRange;
			float distanceOffsetTotal = rangeInteractionPlayerBase + rangeInteractionTarget;
			float distanceOffsetActual = inContactRange ? distanceOffsetTotal * 0.5f : distanceOffsetTotal * 1.5f;

			var posOffset = posTarget + dirTargetToPlayerBaseFlat * distanceOffsetActual;

			StopMovement(overworldEntityPlayer);
            overworldEntityPlayer.ReplacePosition(posOffset);
            overworldEntityPlayer.ReplacePositionTarget(posOffset);
            overworldEntityPlayer.isPositionUnchecked = true;

			entitySelected.isPlayerKnown = true;
			entitySelected.isPlayerRecognized = true;
			entitySelected.isInPlayerVisionRange = true;

			DebugHelper.Log($"Moving the base to site with blueprint {blueprintKey} | Selection ({indexSelected + 1}/{entityCandidateIDs.Count}): {IDUtility.ToLog(entitySelected)}, {(inContactRange ? "in" : "outside")} contact range, at ({posOffset.x:F1}, {posOffset.y:F1})");

			if (overworld.simulationTimeScale.f <= 0f)
			{
				overworld.ReplaceSimulationTime(overworld.simulationTime.f); // Force view updates
			}

			overworld.ReplaceSelectedEntity(entitySelectedID);
			GameCameraSystem.SetTargetOverworldEntity(entitySelectedID);
		}

		/// <summary>
		/// Starts equal interaction and recovery cooldowns. Mobile entities, those with a movement
		/// block, use aiRecoveryDuration, and static ones use aiRecoveryDurationStatic.
		/// </summary>
		public static void ForceRecovery(this OverworldEntity entity)
        {
			if (entity == null || !entity.hasDataLinkOverworldEntityBlueprint)
				return;

			bool mobile = entity.dataLinkOverworldEntityBlueprint.data.movementProcessed != null;
			float cooldown = mobile ? DataShortcuts.overworld.aiRecoveryDuration : DataShortcuts.overworld.aiRecoveryDurationStatic;

            Debug.LogWarning($"Starting recovery cooldown on {(mobile ? "mobile" : "static")} entity {IDUtility.ToLog(entity)} | Duration: {cooldown}");

            // isDeployed is set together with the cooldowns, and GetReinforcementProviderList
            // skips deployed entities.
            entity.isDeployed = true;
			entity.ReplaceInteractionCooldown(cooldown);
			entity.ReplaceRecoveryCooldown(cooldown);
        }

		/// <summary>
		/// Marks the linked persistent entity and the site as destroyed, clears the site's war
		/// objective flag and battle site component, and lets its view react through
		/// IOnDestroyLink. A null or already destroyed site is ignored.
		/// </summary>
		public static void TryDestroySite(OverworldEntity siteOverworld)
        {
			if (siteOverworld == null || siteOverworld.isDestroyed)
				return;

            var sitePersistent = IDUtility.GetLinkedPersistentEntity(siteOverworld);
            if (sitePersistent != null)
				sitePersistent.isDestroyed = true;

			if (siteOverworld.isWarObjective)
				siteOverworld.isWarObjective = false;

			if (siteOverworld.hasBattleSite)
				siteOverworld.RemoveBattleSite();

			siteOverworld.isDestroyed = true;
            
			if (siteOverworld.hasOverworldView)
				((IOnDestroyLink)siteOverworld.overworldView.view)?.OnDestroyLink();
        }

		static List<Vector3> randomPositionOrigins = new List<Vector3>();

		/// <summary>
		/// Resets the shared origin list to the single blueprint position of the province.
		/// </summary>
		private static void UpdateRandomPositionOrigins(DataContainerOverworldProvinceBlueprint provinceBlueprint, OverworldEntity provinceOverworld)
		{
			randomPositionOrigins.Clear();
			randomPositionOrigins.Add(provinceBlueprint.position);
		}

		/// <summary>
		/// Picks an origin, then tries up to 20 random headings for one whose border clearance is
		/// at least minOffset. The point lands at a random distance between minOffset and the
		/// smaller of maxOffset and that clearance. If no heading passes, the last heading is used
		/// and the distance lies between the clearance and minOffset. An unknown province logs a
		/// warning and returns Vector3.zero.
		/// </summary>
		public static Vector3 GetRandomPositionInProvince(System.Random randomizer, string provinceName, float minOffset, float maxOffset)
		{
			var blueprintProvince = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provinceName);
			var overworldProvince = IDUtility.GetOverworldEntity(provinceName);
			if (blueprintProvince == null || overworldProvince == null)
			{
				Debug.LogWarning($"Failed to get a position, name {provinceName} not found in province DB or in overworld context");
				return Vector3.zero;
			}

			UpdateRandomPositionOrigins(blueprintProvince, overworldProvince);

			int indexPositionOrigin = randomizer.Next(0, randomPositionOrigins.Count);
			Vector3 posOriginRandom = randomPositionOrigins[indexPositionOrigin];
			float offsetAngleRandom = 0f;
			Vector3 dirOffsetRandom = Vector3.forward;
			float offsetBoundaryMaximum = maxOffset;

			int rollCount = 20;
			for (int r = 0; r < rollCount; r++)
			{
				offsetAngleRandom = (float)randomizer.NextDouble() * 360f;
				dirOffsetRandom = Quaternion.Euler(0, offsetAngleRandom, 0) * Vector3.forward;

				offsetBoundaryMaximum = GetSafeDistanceToBorder(blueprintProvince, posOriginRandom, dirOffsetRandom);
				if (offsetBoundaryMaximum >= minOffset)
					break;
			}

			// When no border point lies ahead, the clearance is float.MaxValue and maxOffset alone
			// bounds the distance.
			float offsetRandomActual = Mathf.Lerp(minOffset, Mathf.Min(maxOffset, offsetBoundaryMaximum), (float)randomizer.NextDouble());
			return posOriginRandom + dirOffsetRandom * Mathf.Min(offsetRandomActual);
        }
		
		/// <summary>
		/// Returns the distance to the nearest border point inside the direction's cone, or
		/// float.MaxValue when no point is inside it. direction must be a unit vector for the 0.75
		/// threshold to act as a cosine.
		/// </summary>
		public static float GetSafeDistanceToBorder(DataContainerOverworldProvinceBlueprint provinceData, Vector3 position, Vector3 direction)
		{
			float distanceMinimum = float.MaxValue;
			
			// Iterate through points that make up the province border and check if the direction is roughly towards this point
			// If direction is mostly towards a point on the border, that point becomes a candidate for maximum offset measurement
			foreach (var point in provinceData.border)
			{
				Vector3 dirPosToPoint = Utilities.GetDirection(position, point);
				float dot = Vector3.Dot(direction, dirPosToPoint);

				// Skip point if the direction isn't roughly pointing at it (cos(angle) = 0.75, or approximately 41.4 degrees)
				if (dot < 0.75f)
					continue;

				float distanceToPoint = Vector3.Distance(point, position);

				// If this distance is larger than the minimum value found so far, skip point
				// The minimum becomes the safe distance since we want to avoid nearby points, not the ones that are farther out
				if (distanceToPoint >= distanceMinimum)
					continue;
                
				distanceMinimum = distanceToPoint;
			}

			return distanceMinimum;
		}

		/// <summary>
		/// Scratch list of free spawn indexes, rebuilt on each call.
		/// </summary>
		static List<int> spawnIndexesAvailable = new List<int>();

		/// <summary>
		/// Reserves a random unoccupied spawn point in a named group of the province and records it
		/// as occupied on the province's spawn availability component. Example: 5 points with {1,
		/// 3} occupied leave [0, 2, 4]; a roll of 1 picks index 2, which is then added to the
		/// occupied set. Fails with a warning when data is missing, the group is absent or empty,
		/// or all points are taken.
		/// </summary>
		public static bool TryGetSpawnPointInProvince(OverworldEntity province, string spawnGroupKey, out Vector3 spawnPoint, out int spawnPointIndex, System.Random randomizer = null)
		{
			spawnPointIndex = -1;
			spawnPoint = Vector3.zero;

            if (province == null || !province.hasDataKeyOverworldProvince || !province.hasDataLinkOverworldProvince || province.dataLinkOverworldProvince.data == null)
            {
				Debug.LogWarning($"Failed to instantiate an entity in province due to missing province data or entity");
				return false;
            }

            var blueprintProvince = province.dataLinkOverworldProvince.data;

            if (string.IsNullOrEmpty(spawnGroupKey) || blueprintProvince.spawns == null || !blueprintProvince.spawns.ContainsKey(spawnGroupKey))
            {
				Debug.LogWarning($"Failed to find spawn group {spawnGroupKey} in province {blueprintProvince.key}");
				return false;
			}

            var spawns = blueprintProvince.spawns[spawnGroupKey];
			if (spawns == null || spawns.Count == 0)
			{
				Debug.LogWarning($"Failed to utilize spawn group {spawnGroupKey} in province {blueprintProvince.key} due to null or empty list");
				return false;
			}
            
			
            var indexesOccupiedPerSpawnGroup = province.provinceSpawnAvailability.indexesPerGroup;
            var indexesOccupied = indexesOccupiedPerSpawnGroup[spawnGroupKey];
			
            if (indexesOccupied.Count == spawns.Count)
            {
				Debug.LogWarning($"Failed to utilize spawn group {spawnGroupKey} in province {blueprintProvince.key} due to all {spawns.Count} points being occupied");
				return false;
            }


			spawnIndexesAvailable.Clear();

			// Query list of free indexes within the group
			for (int i = 0; i < spawns.Count; i++)
            {
				if (indexesOccupied.Contains(i))
					continue;

				spawnIndexesAvailable.Add(i);
            }

            // Uses the given randomizer when one is passed, else Unity's random. The roll picks a
            // position in the free list, which is then mapped to the real spawn index.
            int indexSelected = randomizer != null ? randomizer.Next(0, spawnIndexesAvailable.Count) : UnityEngine.Random.Range(0, spawnIndexesAvailable.Count);
			indexSelected = spawnIndexesAvailable[indexSelected];

			var spawnData = spawns[indexSelected];
			spawnPoint = spawnData.position;

			indexesOccupied.Add(indexSelected);
			province.ReplaceProvinceSpawnAvailability(indexesOccupiedPerSpawnGroup);

            return true;
        }

		/// <summary>
		/// Spawns an entity chosen by tags at a reserved spawn point. It then marks the entity as a
		/// generated site resident in the province, records its spawn group and index, and sets the
		/// faction on its persistent entity when one is given. Returns null if no point or matching
		/// blueprint is found.
		/// </summary>
		public static OverworldEntity InstantiateFromTagsInProvince(
			OverworldEntity province, 
			Dictionary<string, bool> tagFilter, 
			string spawnGroupKey, 
			string faction, 
			System.Random randomizer = null,
			string nameInternal = null)
        {
			if (tagFilter == null)
            {
				Debug.LogWarning($"Failed to instantiate an entity in province {IDUtility.ToLog(province)} due to missing tag filter");
				return null;
            }

			Vector3 position;
			int spawnPointIndex;
			if (!TryGetSpawnPointInProvince(province, spawnGroupKey, out position, out spawnPointIndex, randomizer))
				return null;

			var entity = InstantiateFromTags(tagFilter, position, default, randomizer, $"instantiation in province {IDUtility.ToLog(province)}", null, nameInternal, province.dataKeyOverworldProvince.s);
			if (entity == null)
				return null;

			// Update province resident data
			entity.ReplaceProvinceResidentSpawnInfo(spawnGroupKey, spawnPointIndex);
			entity.isGeneratedSite = true;

			// Register overworld entity as a resident in the province
			entity.ReplaceParent(province.id.id);
			entity.ReplaceProvinceResidentStatic(province.dataKeyOverworldProvince.s);

			var persistent = IDUtility.GetLinkedPersistentEntity(entity);
			if (!string.IsNullOrEmpty(faction))
				persistent.ReplaceFaction(faction);
			return entity;
		}

		/// <summary>
		/// Blueprint-key counterpart of InstantiateFromTagsInProvince, with the same spawn
		/// reservation and resident registration; nameInternal is passed as both the persistent and
		/// the overworld name.
		/// </summary>
		public static OverworldEntity InstantiateFromBlueprintInProvince(
			OverworldEntity province, 
			string blueprintKey, 
			string spawnGroupKey, 
			string faction, 
			System.Random randomizer = null,
			string nameInternal = null)
        {
            if (string.IsNullOrEmpty(blueprintKey))
            {
				Debug.LogWarning($"Failed to instantiate an entity in province {IDUtility.ToLog(province)} due to missing blueprint key");
				return null;
            }
            
			Vector3 position;
			int spawnPointIndex;
			if (!TryGetSpawnPointInProvince(province, spawnGroupKey, out position, out spawnPointIndex, randomizer))
				return null;

			var entity = InstantiateFromBlueprint(blueprintKey, position, default, -1, nameInternal, nameInternal, province.dataKeyOverworldProvince.s);
			if (entity == null)
				return null;

			// Update province resident data
			entity.ReplaceProvinceResidentSpawnInfo(spawnGroupKey, spawnPointIndex);
			entity.isGeneratedSite = true;

			// Register overworld entity as a resident in the province
			entity.ReplaceParent(province.id.id);
			entity.ReplaceProvinceResidentStatic(province.dataKeyOverworldProvince.s);

			var persistent = IDUtility.GetLinkedPersistentEntity(entity);
			if (!string.IsNullOrEmpty(faction))
				persistent.ReplaceFaction(faction);
			return entity;
        }

		/// <summary>
		/// Simpler variant: a random heading from the province origin at a fixed distance, using
		/// Unity's random and no border check.
		/// </summary>
		public static Vector3 GetRandomPositionInProvince(string provinceName, float offsetFromOrigin = 50f)
		{
			var blueprintProvince = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provinceName);
			var overworldProvince = IDUtility.GetOverworldEntity(provinceName);
			if (blueprintProvince == null || overworldProvince == null)
			{
				Debug.LogWarning($"Failed to get a position, name {provinceName} not found in province DB or in overworld context");
				return Vector3.zero;
			}

			UpdateRandomPositionOrigins(blueprintProvince, overworldProvince);
			var posOriginRandom = randomPositionOrigins.GetRandomEntry();

			var offsetAngleRandom = UnityEngine.Random.Range(0f, 360f);
			var dirOffsetRandom = Quaternion.Euler(0, offsetAngleRandom, 0) * Vector3.forward;
			return posOriginRandom + dirOffsetRandom * offsetFromOrigin;
		}

		/// <summary>
		/// Collects blueprints matching the tag filter and drops hidden ones; when at least two
		/// remain, it also drops one entry whose key equals blueprintKeyLast. It then picks one at
		/// random and instantiates it. Example: matches A, B (hidden) and C with last key C leave
		/// only A. Returns null with a warning when nothing matches or nothing remains.
		/// </summary>
		public static OverworldEntity InstantiateFromTags(IDictionary<string, bool> tags, Vector3 position, Quaternion rotation = default, System.Random randomizer = null, string context = null, string blueprintKeyLast = null, string nameInternal = null, string provinceOfOrigin = null)
        {
			var entities = DataTagUtility.GetContainersWithTags(DataMultiLinker<DataContainerOverworldEntityBlueprint>.data, tags, true);

            if (entities.Count == 0)
            {
	            if (context != null)
		            Debug.LogWarning($"Failed to create overworld entity using tags {tags.ToStringFormattedKeyValuePairs()} - no match found | Context: {context}");
	            else
		            Debug.LogWarning($"Failed to create overworld entity using tags {tags.ToStringFormattedKeyValuePairs()} - no match found");
				
                return null;
            }

            int hiddenSkipped = 0;
			var entitiesValid = new List<DataContainerOverworldEntityBlueprint>();
			foreach (var container in entities)
			{
				var blueprint = container as DataContainerOverworldEntityBlueprint;
				if (blueprint == null)
					continue;

				if (blueprint.hidden)
					hiddenSkipped += 1;
				else
					entitiesValid.Add(blueprint);
            }

            // The two-entry minimum keeps the previous blueprint available when it is the only
            // candidate.
            if (entitiesValid.Count >= 2 && !string.IsNullOrEmpty(blueprintKeyLast))
            {
				// Remove a blueprint with the designated key if possible since it was used last time
				for (int i = entitiesValid.Count - 1; i >= 0; i--)
                {
					if (string.Equals(entitiesValid[i].key, blueprintKeyLast))
                    {
						entitiesValid.RemoveAt(i);
						break;
                    }
                }
            }

			if (entitiesValid.Count == 0)
			{
				if (context != null)
					Debug.LogWarning($"Failed to create overworld entity using tags {tags.ToStringFormattedKeys()} - no matches left after filtering {entities.Count} | Hidden blueprints skipped: {hiddenSkipped} | Context: {context}");
				else
					Debug.LogWarning($"Failed to create overworld entity using tags {tags.ToStringFormattedKeys()} - no matches left after filtering {entities.Count} | Hidden blueprints skipped: {hiddenSkipped}");

				return null;
			}

			int indexEntity = randomizer != null ? randomizer.Next(0, entitiesValid.Count) : UnityEngine.Random.Range(0, entitiesValid.Count);
			return InstantiateFromBlueprint(entitiesValid[indexEntity], position, rotation, -1, nameInternal, nameInternal, provinceOfOrigin);
        }

		/// <summary>
		/// Looks up the blueprint by key; an unknown key reaches the overload as null, which logs
		/// an error there.
		/// </summary>
		public static OverworldEntity InstantiateFromBlueprint(string blueprintKey, Vector3 position, Quaternion rotation = default, int visualIndexPreference = -1, string nameInternalPersistent = null, string nameInternalOverworld = null, string provinceOfOrigin = null)
		{
            var blueprint = DataMultiLinker<DataContainerOverworldEntityBlueprint>.GetEntry(blueprintKey);
            return InstantiateFromBlueprint(blueprint, position, rotation, visualIndexPreference, nameInternalPersistent, nameInternalOverworld, provinceOfOrigin);
        }

		/// <summary>
		/// Creates a linked pair of persistent and overworld entities and fills them from the
		/// blueprint's processed blocks. Explicit internal names are strict: if either is already
		/// in use, nothing is created and null is returned, while missing names are generated from
		/// the blueprint key. The last step computes the escalated threat rating from the origin
		/// province.
		/// </summary>
		public static OverworldEntity InstantiateFromBlueprint(DataContainerOverworldEntityBlueprint blueprint, Vector3 position, Quaternion rotation = default, int visualIndexPreference = -1, string nameInternalPersistent = null, string nameInternalOverworld = null, string provinceOfOrigin = null)
		{
			if (blueprint == null)
			{
				Debug.LogError("Received null blueprint, failed to instantiate overworld entity");
				return null;
			}

			if (blueprint.coreProcessed == null)
            {
				Debug.LogWarning($"Blueprint {blueprint.key} contains no core data");
				return null;
            }

			bool nameInternalPersistentIsStrict = !string.IsNullOrEmpty(nameInternalPersistent);
			string nameInternalPersistentActual = nameInternalPersistentIsStrict ? nameInternalPersistent : UnitUtilities.GetSafePersistentInternalName(blueprint.key);
			
			bool nameInternalOverworldIsStrict = !string.IsNullOrEmpty(nameInternalOverworld);
			string nameInternalOverworldActual = nameInternalOverworldIsStrict ? nameInternalOverworld : UnitUtilities.GetSafeOverworldInternalName(blueprint.key);
			
			// Name conflicts are checked before any entity is created, so an abort leaves no
			// half-built entities behind.
			if (nameInternalPersistentIsStrict)
            {
				var entityConflictPersistent = Contexts.sharedInstance.persistent.GetEntityWithNameInternal(nameInternalPersistent);
				if (entityConflictPersistent != null)
				{
					Debug.LogWarning($"Aborting setup of overworld entity with strict internal name {nameInternalPersistent}: another entity already exists: {IDUtility.ToLog(entityConflictPersistent)}");
					return null;
				}
			}

			if (nameInternalOverworldIsStrict)
            {
				var entityConflictOverworld = Contexts.sharedInstance.overworld.GetEntityWithNameInternal(nameInternalOverworld);
				if (entityConflictOverworld != null)
				{
					Debug.LogWarning($"Aborting setup of overworld entity with strict internal name {nameInternalOverworld}: another entity already exists: {IDUtility.ToLog(entityConflictOverworld)}");
					return null;
				}
			}

            var persistentEntity = Contexts.sharedInstance.persistent.CreateEntity();
			var overworldEntity = Contexts.sharedInstance.overworld.CreateEntity();
			
            // Each side stores the other's ID; TryGetPersistentEntity and TryGetOverworldEntity
            // below follow these links.
            persistentEntity.ReplaceContextLinkOverworld(overworldEntity.id.id);
			overworldEntity.ReplaceContextLinkPersistent(persistentEntity.id.id);
			
			persistentEntity.ReplaceNameInternal(nameInternalPersistentActual);
			overworldEntity.ReplaceNameInternal(nameInternalOverworldActual);

			var coreBlock = blueprint.coreProcessed;
			var visualBlock = blueprint.visualProcessed;
			var factionBranchBlock = blueprint.factionBranchProcessed;
			var movementBlock = blueprint.movementProcessed;
			var intelBlock = blueprint.intelProcessed;
            var unitsBlock = blueprint.unitsProcessed;
			var rangesBlock = blueprint.rangesProcessed;
			var productionBlock = blueprint.productionProcessed;
			var aiBlock = blueprint.aiProcessed;
			var battleSiteBlock = blueprint.battleSiteProcessed;
			// The player base is recognised only by this exact blueprint key.
			bool isBase = blueprint.key == "squad_mobilebase";

			var nameparts = blueprint.textIdentifierGroupProcessed;
			// The identification index comes from the text group, and the serial counts up per
			// group through GetNextSerial.
			int indexIdentification = TextUtility.GetRandomOverworldEntityIdentificationFromGroup(nameparts);
			int serialID = GetNextSerial(nameparts);

			overworldEntity.ReplaceObjectIdentification(indexIdentification, serialID);
			
            persistentEntity.isOverworldTag = true;
			overworldEntity.AddDataKeyOverworldEntityBlueprint(blueprint.key);
			overworldEntity.AddDataLinkOverworldEntityBlueprint(blueprint);
			
			overworldEntity.ReplacePosition(position);
			overworldEntity.ReplacePositionDetectedLast(position);
			overworldEntity.ReplaceRotation(rotation);
			overworldEntity.ReplaceFacing(rotation * Vector3.forward);
			overworldEntity.isPositionUnchecked = true;

			overworldEntity.ReplacePositionTarget(position);
			overworldEntity.ReplaceDirectionTarget(overworldEntity.facing.v);
				
			overworldEntity.isDetectable = coreBlock.detectable;
			overworldEntity.isRecognisable = coreBlock.recognizable;
			overworldEntity.isObservable = coreBlock.observable;
			overworldEntity.isIntelLocked = coreBlock.intelLocked;
			overworldEntity.isSelectable = coreBlock.selectable;
			overworldEntity.isInteractable = coreBlock.interactable;

            if (rangesBlock != null && rangesBlock.observerData != null)
            {
				overworldEntity.isObserver = true;
				overworldEntity.ReplaceObserverVisionRangeMultiplier(1f, 1f);
			}

			// The base becomes a primary AI target and observers become secondary ones; other
			// entities get no targetable component.
			if (isBase || overworldEntity.isObserver)
            {
				overworldEntity.ReplaceAITargetable(isBase ? (int)AITargetable.Primary : (int)AITargetable.Secondary);
				overworldEntity.ReplaceAITargetableVisibilityMultiplier(1f, 1f);
			}

			if (blueprint.threatLevelProcessed != null && blueprint.threatLevelProcessed.baseThreatLevel > 0f)
				persistentEntity.ReplaceThreatRatingBase(Mathf.RoundToInt(blueprint.threatLevelProcessed.baseThreatLevel));

            var blueprintTags = blueprint.tagsProcessed;
            var tagResupply = DataShortcuts.overworld.entityTagResupplyPoint;
            if (blueprintTags != null && blueprintTags.Contains(tagResupply))
				overworldEntity.isResupplySite = true;

            // With no province given, the province is found from the position. An entity outside
            // any known province gets no level, origin or spawn owner here.
            string provinceOrigin = !string.IsNullOrEmpty(provinceOfOrigin) ? provinceOfOrigin : DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
			var overworldEntityProvinceOrigin = IDUtility.GetOverworldEntity(provinceOrigin);
            if (overworldEntityProvinceOrigin != null)
            {
                var provinceBlueprint = overworldEntityProvinceOrigin.dataLinkOverworldProvince.data;
                // The entity takes the origin province's level as its combat unit level.
                persistentEntity.ReplaceCombatUnitLevel(overworldEntityProvinceOrigin.provinceLevel.level);
                persistentEntity.ReplaceProvinceOfOrigin(provinceOrigin);
                overworldEntity.ReplaceProvinceSpawnOwner(provinceOrigin);
                persistentEntity.ReplaceFactionBranch(provinceBlueprint.factionBranch);
            }
            
			if (coreBlock.interactable)
				overworldEntity.AddEventsAvailable(new List<string>());

			persistentEntity.isEquipmentInventory = coreBlock.inventory;

			persistentEntity.ReplaceFaction(coreBlock.faction);
			bool isFriendly = String.Equals(coreBlock.faction, "Phantoms");
			
			overworldEntity.isAiControllable = false;
			// Player control needs both no AI block and the Phantoms faction. AI control is
			// switched on further down only when an AI block exists.
			overworldEntity.isPlayerControllable = aiBlock == null && isFriendly;
			overworldEntity.isPermanent = coreBlock.permanent;

            string assetPathControl = string.Empty;
            int visualAssetIndex = -1;
            // A valid preferred visual index is used as given; an invalid one falls back to index
            // 0 with a warning, and no preference picks a random prefab with Unity's random.
            if (visualBlock != null && visualBlock.visualPrefabs != null && visualBlock.visualPrefabs.Count > 0)
            {
                if (visualIndexPreference >= 0)
                {
                    if (visualBlock.visualPrefabs.IsValidIndex(visualIndexPreference))
                    {
						assetPathControl = visualBlock.visualPrefabs[visualIndexPreference].path;
						visualAssetIndex = visualIndexPreference;
                    }
					else
                    {
						assetPathControl = visualBlock.visualPrefabs.Count > 0 ? visualBlock.visualPrefabs[0].path : null;
						if (assetPathControl != null)
							visualAssetIndex = 0;
						
						Debug.LogWarning($"Failed to apply preferred visual index {visualIndexPreference} on overworld entity {IDUtility.ToLog(overworldEntity)} using visual collection sized at {visualBlock.visualPrefabs.Count}");
					}
                }
                else
                {
					int index = UnityEngine.Random.Range(0, visualBlock.visualPrefabs.Count);
					assetPathControl = visualBlock.visualPrefabs[index].path;
					visualAssetIndex = index;
				}
            }

			if (!string.IsNullOrEmpty(assetPathControl))
            {
				overworldEntity.ReplaceAsset(assetPathControl);
				overworldEntity.ReplaceOverworldViewVariantIndex(visualAssetIndex);
            }
			else
            {
				Debug.LogWarning($"Failed to attach asset to overworld entity {IDUtility.ToLog(overworldEntity)}");
            }

			// A faction branch from the blueprint wins; otherwise the origin province's blueprint
			// supplies it.
			if (factionBranchBlock == null || string.IsNullOrEmpty(factionBranchBlock.factionBranch))
            {
				var provinceBlueprint = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provinceOrigin);
				if (provinceBlueprint != null)
					persistentEntity.ReplaceFactionBranch(provinceBlueprint.factionBranch);
			}
			else
            {
				persistentEntity.ReplaceFactionBranch(factionBranchBlock.factionBranch);
			}

			// Movable entities get their speed limit and current speed from the blueprint;
			// stationary ones inside a province are registered as its static residents.
			if (movementBlock != null)
			{
				overworldEntity.isMovable = true;
				overworldEntity.isRotateToFacing = movementBlock.rotateToFacing;
				overworldEntity.ReplaceMovementSpeedLimit(movementBlock.speed);
				overworldEntity.ReplaceMovementSpeedCurrent(movementBlock.speed);
			}
			else if (overworldEntityProvinceOrigin != null)
            {
				overworldEntity.ReplaceProvinceResidentStatic(provinceOrigin);
			}

            if (intelBlock != null)
            {
				overworldEntity.isPlayerKnown = intelBlock.detected;
				overworldEntity.isPlayerRecognized = intelBlock.recognized;
				overworldEntity.isInPlayerVisionRange = intelBlock.inVisibleRange;
			}

            // AI entities start on the static_site state machine with empty blackboards.
            if (aiBlock != null)
			{
				overworldEntity.isAiControllable = true;
				overworldEntity.isAIAgent = true;
				overworldEntity.ReplaceAgentStateMachine(DataHelperOverworldFSM.GetFSM("static_site"), FastFSM.InvalidID, 0);
				overworldEntity.ReplaceAgentDataBlackboard(new Dictionary<string, float>(), new Dictionary<string, Vector3>());
				overworldEntity.ReplaceAgentEntityBlackboard(new Dictionary<string, int>());
			}

            if (battleSiteBlock != null)
            {
	            overworldEntity.ReplaceBattleSite(battleSiteBlock.timeLimit);
            }

			if (unitsBlock != null)
				persistentEntity.hasCombatUnits = true;

			if (productionBlock != null)
            {
				overworldEntity.isProducer = true;
				overworldEntity.AddProductionOutputStored(0);
				overworldEntity.AddProductionCountdown(productionBlock.duration);
			}
            
            // The player base is fully known and holds combat units. It starts with fixed resource
            // and workshop entries: battery and repair_juice at the base stat limits, supplies at
            // 0.
            if (isBase)
			{
				persistentEntity.isPlayerBase = true;
				overworldEntity.isPlayerKnown = true;
				overworldEntity.isPlayerRecognized = true;
				overworldEntity.isInPlayerVisionRange = true;
				persistentEntity.hasCombatUnits = true;
				
				float energyLimit = BasePartUtility.GetBaseStat("energy_limit");
				float repairJuiceLimit = BasePartUtility.GetBaseStat("unit_repair_resource_limit");

				persistentEntity.ReplaceInventoryResources(new SortedDictionary<string, float>()
				{
					{"supplies", 0f},
					{"battery", energyLimit},
					{"repair_juice", repairJuiceLimit}
				});

				persistentEntity.ReplaceInventoryWorkshopCharges(new SortedDictionary<string, int>()
				{
					{"prt_item_assault_02", 0},
					{"prt_body_elbrus_m", 0},
					{"utl_unit_frame", 0}
				});
			}
			
            // Uses the origin province's escalation level; when no province was found, this step
            // is skipped and no escalated rating is set.
            UpdateThreatRatingEscalated(overworldEntity, persistentEntity, overworldEntityProvinceOrigin);

			return overworldEntity;
        }

		/// <summary>
		/// Highest serial handed out per name group. It is static and shared by all calls;
		/// ClearSerials resets every group so each starts again at 1.
		/// </summary>
		static Dictionary<string, int> serialsMaxPerGroup = new Dictionary<string, int>();
		
		public static void ClearSerials()
        {
			serialsMaxPerGroup.Clear();
        }

		/// <summary>
		/// Returns the next serial for the group and stores it. Example: the first call for a group
		/// returns 1 and the next returns 2; after AdjustMaxSerial(group, 7), the next is 8. An
		/// empty group name returns -1 and stores nothing.
		/// </summary>
		public static int GetNextSerial(string nameGroup)
        {
            if (string.IsNullOrEmpty(nameGroup))
				return -1;

            int serialPlaceholder = serialsMaxPerGroup.ContainsKey(nameGroup) ? serialsMaxPerGroup[nameGroup] : 0;
            serialPlaceholder += 1;
			serialsMaxPerGroup[nameGroup] = serialPlaceholder;
            return serialPlaceholder;
        }

		/// <summary>
		/// Raises the stored maximum to serialOverride but never lowers it; for example, stored 5
		/// with override 3 stays 5.
		/// </summary>
		public static void AdjustMaxSerial(string nameGroup, int serialOverride)
        {
            if (string.IsNullOrEmpty(nameGroup))
				return;

            int serialMaxPrev = serialsMaxPerGroup.ContainsKey(nameGroup) ? serialsMaxPerGroup[nameGroup] : 0;
			int serialMaxCurrent = Mathf.Max(serialMaxPrev, serialOverride);
			serialsMaxPerGroup[nameGroup] = serialMaxCurrent;
		}

		/// <summary>
		/// Tag filter requiring site_crashed_pod, used to choose the ejection site blueprint.
		/// </summary>
		private static Dictionary<string, bool> pilotSiteRequirements = new Dictionary<string, bool>()
        {
	        {"site_crashed_pod", true}
        };

		/// <summary>
		/// Creates a crash site, reparents the pilot under it and gives the site the pilot's
		/// faction. The pilot must carry a faction component.
		/// </summary>
		public static OverworldEntity InstantiateEjectionSite(PersistentEntity pilot, Vector3 position, Quaternion rotation = default)
		{
            var overworldEntityForPilotSite = InstantiateFromTags(pilotSiteRequirements, position, rotation, null, "ejection site creation");
            if (overworldEntityForPilotSite == null)
				return null;

            var siteEntityPersistent = IDUtility.GetLinkedPersistentEntity(overworldEntityForPilotSite);
			pilot.ReplaceEntityLinkPersistentParent(siteEntityPersistent.id.id);
            siteEntityPersistent.ReplaceFaction(pilot.faction.s);

            return overworldEntityForPilotSite;
        }

		/// <summary>
		/// Tag filter requiring site_battlefield, used by InstantiateBattleSite.
		/// </summary>
		private static Dictionary<string, bool> battleSiteRequirements = new Dictionary<string, bool>()
        {
	        {"site_battlefield", true}
        };

		public static OverworldEntity InstantiateBattleSite(Vector3 position, Quaternion rotation)
		{
            var battleSite = InstantiateFromTags(battleSiteRequirements, position, rotation, null, "battle site creation");

			return battleSite;
        }

		/// <summary>
		/// Resupply needs a Phantoms-faction overworld persistent entity at a resupply site, whose
		/// origin province is either friendly or has escalation disabled. Without an origin
		/// province neither holds, so the result is false.
		/// </summary>
		public static bool IsResupplyAvailableAt(PersistentEntity entityPersistent, OverworldEntity entityOverworld)
		{
            if (entityPersistent == null || !entityPersistent.isOverworldTag || entityOverworld == null || !entityOverworld.isResupplySite)
				return false;

            bool factionsMatch = entityPersistent.hasFaction && entityPersistent.faction.s == "Phantoms";
            string provinceOrigin = entityPersistent.hasProvinceOfOrigin ? entityPersistent.provinceOfOrigin.s : null;
			var provincePersistent = !string.IsNullOrEmpty(provinceOrigin) ? IDUtility.GetPersistentEntity(provinceOrigin) : null;
			var provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
			bool escalationDisabled = provinceOverworld != null && provinceOverworld.hasDataLinkOverworldProvince && provinceOverworld.dataLinkOverworldProvince.data.escalationDisabled;
			bool provinceFactionsMatch = provincePersistent != null && provincePersistent.faction.s == "Phantoms";

			return factionsMatch && (provinceFactionsMatch || escalationDisabled);
		}

		/// <summary>
		/// Stores the escalated threat: the base rating plus the province escalation level times
		/// the per-level increase. A province without an escalation level counts as 0.
		/// </summary>
		public static void UpdateThreatRatingEscalated(OverworldEntity entityOverworld, PersistentEntity entityPersistent, OverworldEntity provinceOverworld)
        {
			if (entityOverworld == null || entityPersistent == null || provinceOverworld == null)
				return;

			int escalationLevel = provinceOverworld.hasProvinceEscalationLevel ? provinceOverworld.provinceEscalationLevel.level : 0;
			int ratingBaseNew = GetThreatLevel(entityOverworld, entityPersistent, escalationLevel);
			entityPersistent.ReplaceThreatRatingEscalated(ratingBaseNew);
        }

		/// <summary>
		/// Example: base 10, escalation 2 and a threatIncreasePerLevel of 5 give 20. An entity
		/// without a base rating returns 0 regardless of escalation.
		/// </summary>
		public static int GetThreatLevel(OverworldEntity entityOverworld, PersistentEntity entityPersistent, int escalationLevel)
        {
			if (entityOverworld == null || entityPersistent == null)
				return 0;

			if (!entityPersistent.hasThreatRatingBase)
				return 0;

            int ratingResult = Mathf.RoundToInt(entityPersistent.threatRatingBase.f + escalationLevel * DataShortcuts.escalation.threatIncreasePerLevel);
            return ratingResult;
        }

		public static int GetThreatLevel(float threatBase, int escalationLevel)
		{
			int ratingResult = Mathf.RoundToInt(threatBase + escalationLevel * DataShortcuts.escalation.threatIncreasePerLevel);
			return ratingResult;
		}

		/// <summary>
		/// Uses the entity's combat level, or 1 when it has none, and the escalation of its origin
		/// province.
		/// </summary>
		public static int GetThreatLevelScaled(OverworldEntity entityOverworld)
		{
			var entityPersistent = IDUtility.GetLinkedPersistentEntity(entityOverworld);
			int entityLevel = entityPersistent.hasCombatUnitLevel ? entityPersistent.combatUnitLevel.i : 1;
			int escalationLevel = GetEntityEscalationLevel(entityPersistent);
			return GetThreatLevelScaled(entityOverworld, entityPersistent, escalationLevel, entityLevel);
		}

		/// <summary>
		/// Scales the threat by 1 + 0.25 × level, with the level raised to at least 1; for example,
		/// threat 20 at level 3 gives round(20 × 1.75) = 35.
		/// </summary>
		public static int GetThreatLevelScaled(OverworldEntity entityOverworld, PersistentEntity entityPersistent, int escalationLevel, int entityLevel)
		{
			entityLevel = Mathf.Max(1, entityLevel);
			return Mathf.RoundToInt(GetThreatLevel(entityOverworld, entityPersistent, escalationLevel) * (1f + 0.25f * entityLevel));
		}

		/// <summary>
		/// Reads escalation from the origin province's overworld entity; no origin or no escalation
		/// component gives 0.
		/// </summary>
		public static int GetEntityEscalationLevel(PersistentEntity entityPersistent)
		{
			int escalationLevel = 0;
			var provincePersistent = entityPersistent.hasProvinceOfOrigin ? IDUtility.GetOverworldEntity(entityPersistent.provinceOfOrigin.s) : null;
			if (provincePersistent != null && provincePersistent.hasProvinceEscalationLevel)
				escalationLevel = provincePersistent.provinceEscalationLevel.level;

			return escalationLevel;
		}

		/// <summary>
		/// Result list returned by GetReinforcementProviderList. It is cleared on every call, so
		/// callers must finish with one result before asking again.
		/// </summary>
		static List<OverworldEntity> reinforcementProviderList = new List<OverworldEntity>();
		/// <summary>
		/// Created lazily on first use from the overworld context and kept for later calls.
		/// </summary>
		static IGroup<OverworldEntity> reinforcementProviderGroup = null;

		/// <summary>
		/// Keeps entities that are not the excepted one, not deployed, interactable, and known when
		/// limitToKnown is set. They must also have reinforcement keys, link to a persistent entity
		/// that has combat units and is not a combat participant, and be detected in some way.
		/// </summary>
		public static List<OverworldEntity> GetReinforcementProviderList(OverworldEntity entityExcepted = null, bool limitToKnown = true, bool log = false)
		{
			reinforcementProviderList.Clear();

			if (reinforcementProviderGroup == null)
				reinforcementProviderGroup = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.PlayerDetectionStatus));

			foreach (var overworldEntity in reinforcementProviderGroup)
            {
				if (entityExcepted != null && overworldEntity == entityExcepted)
					continue;

				if (overworldEntity.isDeployed)
					continue;

				if (!overworldEntity.isInteractable)
					continue;

				if (limitToKnown && !overworldEntity.isPlayerKnown)
					continue;

				var blueprint = overworldEntity.dataLinkOverworldEntityBlueprint.data;
				var reinforcementData = blueprint.reinforcementsProcessed;

                if (reinforcementData == null || reinforcementData.reinforcementKeys == null || reinforcementData.reinforcementKeys.Count == 0)
					continue;

                var persistentEntity = IDUtility.GetLinkedPersistentEntity(overworldEntity);
                if (persistentEntity == null || persistentEntity.isCombatParticipant || !persistentEntity.hasCombatUnits)
					continue;

                // An entity without a detection status counts as not detected and is skipped.
                var detectionState = overworldEntity.hasPlayerDetectionStatus ? (Components.PlayerDetectionStatus.DetectionState)overworldEntity.playerDetectionStatus.state : Components.PlayerDetectionStatus.DetectionState.NotDetected;
                if (detectionState == Components.PlayerDetectionStatus.DetectionState.NotDetected)
					continue;
				
				reinforcementProviderList.Add(overworldEntity);

				if (log && DataShortcuts.sim.logCombatRequests)
				{
					Debug.Log($"Detected entity that can be added to combat: {IDUtility.ToLog(overworldEntity)} | Detection state: {detectionState}");
				}
            }

			if (log && reinforcementProviderList.Count > 0 && DataShortcuts.sim.logCombatRequests)
            {
				Debug.Log($"Entities that can be added to combat: {reinforcementProviderList.Count} | Excepted entity: {IDUtility.ToLog(entityExcepted)}");
            }

			return reinforcementProviderList;
		}

		/// <summary>
		/// Sums each entity's escalated threat times its blueprint's reinforcement multiplier,
		/// rounded per entity. Example: escalated 40 with multiplier 0.5 gives 20; for display at
		/// unit level 2, that becomes round(20 × 1.5) = 30. Entities without an escalated rating or
		/// reinforcement data add nothing.
		/// </summary>
		public static int GetReinforcementThreat(List<OverworldEntity> entityList, bool leveledForDisplay)
		{
            int threatTotal = 0;

			foreach (var entity in entityList)
            {
				if (entity == null || !entity.hasDataLinkOverworldEntityBlueprint)
					continue;
                
				var persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
				if (persistentEntity == null || !persistentEntity.hasThreatRatingEscalated)
					continue;

                var blueprint = entity.dataLinkOverworldEntityBlueprint.data;
                if (blueprint.reinforcementsProcessed == null)
					continue;

				float threatMultiplier = blueprint.reinforcementsProcessed.threatMultiplier;
				int threatRating = Mathf.RoundToInt(persistentEntity.threatRatingEscalated.f * threatMultiplier);

				if (leveledForDisplay)
                {
					int unitLevel = persistentEntity.hasCombatUnitLevel ? persistentEntity.combatUnitLevel.i : 1;
					threatRating = Mathf.RoundToInt(threatRating * (1f + 0.25f * unitLevel));
                }

				threatTotal += threatRating;
            }

			return threatTotal;
		}

		public static int GetReinforcementProviderCount(OverworldEntity entityExcepted = null, bool limitToKnown = true, bool log = false)
		{
			return GetReinforcementProviderList(entityExcepted, limitToKnown, log).Count;
		}

		/// <summary>
		/// True when the persistent entity of the base's current province has the Phantoms faction;
		/// no current province gives false.
		/// </summary>
		public static bool IsCurrentProvinceFriendly()
        {
            var overworldEntityBase = IDUtility.playerBaseOverworld;
            var provincePersistent = overworldEntityBase.hasProvinceCurrent ? IDUtility.GetPersistentEntity(overworldEntityBase.provinceCurrent.persistentID) : null;

            bool isCurrentProvinceFriendly = provincePersistent != null && provincePersistent.hasFaction && provincePersistent.faction.s == "Phantoms";
            return isCurrentProvinceFriendly;
        }

        /// <summary>
        /// True as soon as one pilot-tagged child that is neither destroyed nor deceased is found.
        /// </summary>
        public static bool HasPilots(PersistentEntity targetEntity)
        {
            var group = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(targetEntity.id.id);
			bool hasPilot = false;
			foreach (var entity in group)
			{
				if (entity.isDestroyed || entity.isDeceased)
					continue;

				if (!entity.isPilotTag)
					continue;

				hasPilot = true;
				break;
			}

			return hasPilot;
		}

		/// <summary>
		/// Exact faction string match; a missing faction on either side gives false.
		/// </summary>
		public static bool IsFriendlyFaction(PersistentEntity self, PersistentEntity other)
		{
			if (self == null || other == null || !self.hasFaction || !other.hasFaction)
				return false;

			return self.faction.s.Equals(other.faction.s);
		}

		public static void CaptureProvince(string provinceKey, bool captureEverything)
		{
            var provincePersistent = IDUtility.GetPersistentEntity(provinceKey);
            CaptureProvince(provincePersistent, captureEverything);
        }

        /// <summary>
        /// Does nothing for a province already held by Phantoms. Otherwise it logs the victory,
        /// switches the faction, requests the faction application on the overworld side and zeroes
        /// escalation when that component exists. It also sets the province victory flag, and sets
        /// the world-level flag on the player base unless setMemoryFlags is false.
        /// </summary>
        public static void CaptureProvince(PersistentEntity provincePersistent, bool captureEverything = false, bool setMemoryFlags = true)
        {
            var provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
            if (provinceOverworld == null || !provinceOverworld.hasDataLinkOverworldProvince)
				return;
			var blueprint = provinceOverworld.dataLinkOverworldProvince.data;

			if (provincePersistent.hasFaction && provincePersistent.faction.s == "Phantoms")
            {
				return;
            }

			CIViewOverworldLog.AddMessage($"{blueprint.textName}: {Txt.Get("ui_overworld", "log_war_victory")}", true);
            Debug.Log($"{blueprint.textName}: Province liberated!");

            provincePersistent.ReplaceFaction("Phantoms");
			provinceOverworld.ReplaceProvinceFactionApplicationRequest("Phantoms", captureEverything, true);

            if (provinceOverworld.hasProvinceEscalation)
				provinceOverworld.ReplaceProvinceEscalation(0f);
            
			SetMemoryFloat(provincePersistent, "province_auto_war_victory", 1f);

            if (setMemoryFlags)
				SetMemoryFloat(IDUtility.playerBasePersistent, "world_auto_war_victory", 1f);
        }

        /// <summary>
        /// Starts a war in the base's current province when no war is running, the base has a
        /// current province and that province is a war candidate. It clears the candidate flag and
        /// the war objective UI, resets both war scores to their maximums and the objective timer
        /// to 0, increments the war counter and zeroes the per-war counters. It then stops
        /// recapture of that province's static residents and tops up enemy war bases.
        /// </summary>
        public static bool TryDeclareWar()
		{
			var overworld = Contexts.sharedInstance.overworld;
			var playerBase = IDUtility.playerBaseOverworld;
			
			if (overworld.hasProvinceAtWar)
            {
				Debug.LogWarning($"Overworld already has a province at war ({overworld.provinceAtWar.persistentID}), can't start a new one - this button shouldn't be available");
				return false;
			}

            if (!playerBase.hasProvinceCurrent)
			{
				Debug.LogWarning($"Overworld doesn't have a current province, can't start - this button shouldn't be available");
				return false;
            }

            var provincePersistent = IDUtility.GetPersistentEntity(playerBase.provinceCurrent.persistentID);
			var provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
			if (!provinceOverworld.isProvinceAtWarCandidate)
            {
				Debug.LogWarning($"Current province isn't a candidate, can't start - this button shouldn't be available");
				return false;
			}

            provinceOverworld.isProvinceAtWarCandidate = false;

			CIViewOverworldState.ins.OnWarObjectivesCleared();
			CIViewOverworldState.ins.OnWarBattleSitesCleared();

			overworld.ReplaceProvinceAtWar(provincePersistent.id.id);
			overworld.ReplaceWarScores(DataShortcuts.escalation.playerMaxWarScore, DataShortcuts.escalation.enemyMaxWarScore);
			overworld.ReplaceWarObjectiveTimer(0f);

			var blueprint = provinceOverworld.dataLinkOverworldProvince.data;
			
            var playerPersistent = IDUtility.playerBasePersistent;
            IncrementWorldMemory("world_auto_province_war");
			SetMemoryFloat(playerPersistent, "world_auto_war", 1f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_objectives_created", 0f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_objectives_won", 0f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_battles_created", 0f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_battles_won", 0f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_battles_lost", 0f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_combat_entered", 0f);
			SetMemoryFloat(playerPersistent, "world_auto_province_war_combat_won", 0f);

			GameEventUtility.OnEventGeneral(GameEventGeneral.OverworldWarStart);
			AnalyticsWrapper.OverworldWarStart(blueprint.key);
			DataHelperLoading.UpdateTimeStamp("war_start");

			CIViewOverworldLog.AddMessage($"{blueprint.textName}: {Txt.Get("ui_overworld", "log_war_start")}", true);
            Debug.Log($"{blueprint.textName}: War started!");

            if (groupRecaptured == null)
				groupRecaptured = overworld.GetGroup(OverworldMatcher.RecaptureProgress);

            // Entities are copied into entityCache first, because RemoveRecaptureProgress takes
            // them out of the group being walked.
            foreach (var entity in groupRecaptured.GetEntities(entityCache))
			{
				if (!entity.isEnabled || entity.isDestroyed)
					continue;

				if (entity.hasProvinceResidentStatic && entity.provinceResidentStatic.provinceNameInternal == blueprint.key)
				{
					Debug.Log($"Stopping recapture of entity {IDUtility.ToLog(entity)}");
					entity.RemoveRecaptureProgress();
				}
			}

			SetMemoryFloat(provincePersistent, "province_auto_war", 1f);

            TrySpawnWarBases(provincePersistent, provinceOverworld, blueprint);
			return true;
		}

		/// <summary>
		/// Marks each live static resident of the province whose blueprint carries the war base tag
		/// as destroyed, on both the persistent and overworld side, and logs once if any were
		/// found. Matches are gathered into sitesToRemove first and marked in a second pass.
		/// </summary>
		public static void RemoveTemporaryWarSites(PersistentEntity provincePersistent, DataContainerOverworldProvinceBlueprint provinceBlueprint)
		{
			var overworld = Contexts.sharedInstance.overworld;
			string provinceKey = provincePersistent.nameInternal.s;

			var overworldEntities = overworld.GetEntitiesWithProvinceResidentStatic(provinceKey);
			string tagToCheck = DataShortcuts.overworld.entityTagWarBase;
			sitesToRemove.Clear();
			foreach (var overworldEntity in overworldEntities)
			{
				if (overworldEntity.isDestroyed)
					continue;

				var blueprint = overworldEntity.dataLinkOverworldEntityBlueprint.data;
				var tags = blueprint.tagsProcessed;
                if (!tags.Contains(tagToCheck))
					continue;

				sitesToRemove.Add(overworldEntity);
				continue;
			}

			foreach (var entity in sitesToRemove)
            {
				var entityPersistent = IDUtility.GetLinkedPersistentEntity(entity);
				entityPersistent.isDestroyed = true;
				entity.isDestroyed = true;
			}

			if (sitesToRemove.Count > 0)
				CIViewOverworldLog.AddMessage($"{provinceBlueprint.textName}: {Txt.Get("ui_overworld", "log_war_fob_removal")}", "faction_enemy", UIColorType.Hover, true);
		}

		/// <summary>
		/// Fills and returns the shared sitesFromTag list with static residents whose blueprint has
		/// the tag; the next call overwrites it.
		/// </summary>
		public static List<OverworldEntity> GetSitesWithTag(string tag)
        {
			var groupInstantiatedMapObjects = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.ProvinceResidentStatic, OverworldMatcher.DataLinkOverworldEntityBlueprint));

			sitesFromTag.Clear();
            foreach (var entity in groupInstantiatedMapObjects)
            {
				if (entity.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains(tag))
					sitesFromTag.Add(entity);
            }

			return sitesFromTag;
        }

        /// <summary>
        /// Overload for the province currently at war: it resolves that province's entities and
        /// blueprint and delegates.
        /// </summary>
        public static void TrySpawnWarBases()
		{
			var overworld = Contexts.sharedInstance.overworld;

			if (!overworld.hasProvinceAtWar)
			{
				Debug.LogWarning($"Can't validate population for purposes of war: overworld has no province at war");
				return;
			}

			var provincePersistent = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
			var provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
			var blueprint = provinceOverworld != null ? provinceOverworld.dataLinkOverworldProvince.data : null;

			TrySpawnWarBases(provincePersistent, provinceOverworld, blueprint);
		}
		
		/// <summary>
		/// Counts Invader static residents of the province that carry the military spawn or war
		/// base tag. If there are fewer than warBaseSitesMin, it creates the difference at
		/// battlesite spawn points using the war_base generation settings; for example, a minimum
		/// of 3 with 1 present creates 2. Nothing happens when war base spawns are disabled or for
		/// province_00.
		/// </summary>
		public static void TrySpawnWarBases(PersistentEntity provincePersistent, OverworldEntity provinceOverworld, DataContainerOverworldProvinceBlueprint provinceBlueprint)
		{
            var overworld = Contexts.sharedInstance.overworld;

            if (provincePersistent == null || provinceOverworld == null || provinceBlueprint == null)
            {
				Debug.LogWarning($"Can't validate population for purposes of war: failed to find persistent entity or overworld entity or blueprint");
				return;
			}

			if (!overworld.hasProvinceAtWar)
			{
				Debug.LogWarning($"Can't validate population for purposes of war: expected tag is null or empty");
				return;
			}

			if (!DataShortcuts.escalation.warBaseSpawns)
				return;

			string provinceKey = provincePersistent.nameInternal.s;
			if (provinceKey == "province_00")
				return;
				
			string tagCheckPatrolSpawn = DataShortcuts.overworld.entityTagMilitarySpawn;
			string tagCheckBase = DataShortcuts.overworld.entityTagWarBase;

			var overworldEntities = overworld.GetEntitiesWithProvinceResidentStatic(provinceKey);
			int countSpawns = 0;
            foreach (var entity in overworldEntities)
			{
				var entityPersistent = IDUtility.GetLinkedPersistentEntity(entity);
				// && binds tighter than ||, so an entity is skipped when it has no faction, is not
				// Invaders, or has neither tag.
				if (!entityPersistent.hasFaction || entityPersistent.faction.s != "Invaders" || !entity.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains(tagCheckPatrolSpawn) && !entity.dataLinkOverworldEntityBlueprint.data.tagsProcessed.Contains(tagCheckBase))
					continue;

				countSpawns += 1;
            }

			int siteCountMin = DataShortcuts.escalation.warBaseSitesMin;
			if (countSpawns >= siteCountMin)
			{
				Debug.Log($"Validated spawn sites in contested province: {countSpawns} present, limit of {siteCountMin} satisfied, no additional sites will be created");
				return;
			}
			
			int countToCreate = siteCountMin - countSpawns;
			Debug.LogWarning($"Validated spawn sites in contested province: {countSpawns} present, under limit of {siteCountMin}: {countToCreate} additional sites will be created");

			var spawnpointsWarBase = "battlesite";
			var settingsRoaming = DataMultiLinker<DataContainerOverworldSiteGenerationSettings>.GetEntry("war_base");

			// Clear up some host capacity for war base entities if option is enabled and it's needed
			bool objectivesForced = DataShortcuts.escalation.warBaseObjectivesForced;
			// With forced objectives, existing objectives are demoted to make room within
			// warObjectiveQuota. Example: quota 4, 3 current objectives and 2 to create leave 1
			// free slot, so one objective that is not a war base is demoted and its speed limit is
			// reset to its blueprint speed.
			if (objectivesForced)
            {
				if (groupWarObjectives == null)
					groupWarObjectives = overworld.GetGroup(OverworldMatcher.WarObjective);

				var objectiveEntities = groupWarObjectives.GetEntities(entityBufferWarObjectives);
				int quota = DataShortcuts.escalation.warObjectiveQuota;
				int slotsAvailable = quota - objectiveEntities.Count;
				int countToRemove = countToCreate - slotsAvailable;
				
				// If removal is possible, take all current objectives to temporarily put them back onto normal difficulty curve
				if (countToRemove > 0 && objectiveEntities.Count > 0)
                {
					Debug.LogWarning($"{countToRemove} war objectives need to be removed to make space for temporary bases as objectives | Total current objectives: {objectiveEntities.Count} | Quota: {quota} | Slots available initially: {slotsAvailable}");

					foreach (var entity in objectiveEntities)
                    {
						if (!entity.isEnabled || !entity.hasId || entity.isDestroyed)
							continue;

						var blueprint = entity.dataLinkOverworldEntityBlueprint.data;

						// Don't erase temporary war site objectives that were created previously
						if (blueprint.tagsProcessed.Contains(tagCheckBase))
							continue;

						entity.isWarObjective = false;

						if (entity.hasMovementSpeedLimit)
						{
							float speedBase = blueprint.movementProcessed != null ? blueprint.movementProcessed.speed : entity.movementSpeedLimit.f;
							entity.ReplaceMovementSpeedLimit(speedBase);
						}

						countToRemove -= 1;
						if (countToRemove <= 0)
							break;
					}
				}
			}

			int countCreated = 0;
			// Failed spawns are skipped without retry, so fewer sites than countToCreate can
			// appear; the spawn timer is reset only when at least one site was created.
			for (int i = 0; i < countToCreate; i++)
			{
				var entity = InstantiateFromTagsInProvince(provinceOverworld, settingsRoaming.siteTags, spawnpointsWarBase, "Invaders");
				if (entity == null)
					continue;

				countCreated += 1;
				entity.isPlayerKnown = true;
				entity.isPlayerRecognized = true;
				entity.ReplacePositionDetectedLast(entity.position.v);

                // Forced objectives are shown and intel-locked, and they carry a memory flag on
                // their persistent entity.
                if (objectivesForced)
                {
					entity.isWarObjective = true;
					entity.isInPlayerVisionRange = true;
					entity.isIntelLocked = true;
					var persistent = IDUtility.GetLinkedPersistentEntity(entity);
					SetMemoryFloat(persistent, "world_auto_war_objective", 1f);
				}
			}

			if (countCreated > 0)
			{
				CIViewOverworldLog.AddMessage($"{provinceBlueprint.textName}: {Txt.Get("ui_overworld", "log_war_fob_added")}", "faction_enemy", UIColorType.Hover, true);
				overworld.ReplaceWarBaseSpawningTimer(DataShortcuts.escalation.warBaseSpawnInterval);
			}
		}

		/// <summary>
		/// Finds the nearest patrol squad owned by the province at tgtPos, by squared distance,
		/// writes tgtPos into its blackboard under player_position and queues the call_for_help
		/// message. Returns null when the position is outside any province, no patrol exists, or
		/// the nearest patrol lacks a state machine.
		/// </summary>
		public static OverworldEntity SummonPatrol(Vector3 tgtPos)
        {
            string key = DataHelperProvince.GetProvinceKeyAtPositionExpensive(tgtPos);
            if (string.IsNullOrEmpty(key))
				return null;

            var entities = Contexts.sharedInstance.overworld.GetEntitiesWithProvinceSpawnOwner(key);
			OverworldEntity owPatrol = null;
			float distPatrol = float.MaxValue;
            foreach (var owEntity in entities)
            {
				if (!owEntity.isPatrolSquad || !owEntity.hasPosition)
					continue;

				var owPos = owEntity.position.v;
				float distanceSP = (tgtPos - owPos).sqrMagnitude;
				// Skipping only on > means a later patrol at equal distance replaces the earlier
				// one.
				if (distanceSP > distPatrol)
					continue;

				owPatrol = owEntity;
				distPatrol = distanceSP;
            }

			if (owPatrol == null || !owPatrol.hasAgentStateMachine)
				return null;

			owPatrol.agentDataBlackboard.vectorData["player_position"] = tgtPos;
			OverworldFSMUtil.QueueMessage(owPatrol, "call_for_help");
			OverworldUIIntelService.OnPatrolSummon(owPatrol);

			return owPatrol;
        }

		/// <summary>
		/// Follows the context link to the persistent entity; returns false when there is no link
		/// or the ID does not resolve. entity must not be null.
		/// </summary>
		public static bool TryGetPersistentEntity(this OverworldEntity entity, out PersistentEntity persistentEntity)
        {
			persistentEntity = null;
            if (entity.hasContextLinkPersistent)
            {
				persistentEntity = IDUtility.GetPersistentEntity(entity.contextLinkPersistent.id);
            }

			return persistentEntity != null;
        }

		/// <summary>
		/// Mirror of TryGetPersistentEntity for the persistent-to-overworld link; entity must not
		/// be null.
		/// </summary>
		public static bool TryGetOverworldEntity(PersistentEntity entity, out OverworldEntity overworldEntity)
        {
			overworldEntity = null;
            if (entity.hasContextLinkOverworld)
            {
				overworldEntity = IDUtility.GetOverworldEntity(entity.contextLinkOverworld.id);
            }

			return overworldEntity != null;
		}

		/// <summary>
		/// Assigns province levels by a breadth-first spread. province_00 and Phantoms provinces
		/// start at the base level, other provinces start at int.MaxValue, and each step outward
		/// adds provinceLevelPerDistance. Example: base 1 with 2 per step gives 1 for a friendly
		/// province, 3 for its neighbours and 5 one step further.
		/// </summary>
		public static void UpdateProvinceLevels()
        {
            int levelBase = Contexts.sharedInstance.persistent.baseProvinceLevel.level;

			var entities = new List<PersistentEntity>();
			Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.ProvinceTag).GetEntities(entities);

			var queue = new Queue<OverworldEntity>();
            foreach (var entityPersistent in entities)
            {
				OverworldEntity entityOverworld;
                if (TryGetOverworldEntity(entityPersistent, out entityOverworld))
                {
	                if (entityPersistent.nameInternal.s == "province_00" || entityPersistent.faction.s == "Phantoms")
	                {
		                entityOverworld.ReplaceProvinceLevel(levelBase);
		                queue.Enqueue(entityOverworld);
	                }
	                else
		                entityOverworld.ReplaceProvinceLevel(int.MaxValue);
                }
            }

			while (queue.Count > 0)
            {
				var provinceOverworld = queue.Dequeue();
                int levelNeighbor = provinceOverworld.provinceLevel.level + DataShortcuts.overworld.provinceLevelPerDistance;
				var neighbors = provinceOverworld.dataLinkOverworldProvince.data.neighbourData;
				foreach (var kvp in neighbors)
				{
					var neighborKey = kvp.Key;
                    foreach (var entityPersistent in entities)
                    {
                        OverworldEntity owE;
                        // A neighbour is lowered only when the new level is smaller, and it is
                        // queued only when not already waiting, so a province can be lowered more
                        // than once but sits in the queue once at a time.
                        if (entityPersistent.nameInternal.s == neighborKey && TryGetOverworldEntity(entityPersistent, out owE) && owE.provinceLevel.level > levelNeighbor)
                        {
                            owE.ReplaceProvinceLevel(levelNeighbor);

                            if (!queue.Contains(owE))
								queue.Enqueue(owE);
						}
                    }
                }
            }

			// Set the levels for each entity with a random per-province offset applied
			foreach (var entityPersistent in entities)
            {
				OverworldEntity owE;
				if (TryGetOverworldEntity(entityPersistent, out owE))
				{
					var blueprint = owE.dataLinkOverworldProvince.data;
					// Unity's int Range excludes the maximum, hence the +1 that makes
					// maxLevelOffset reachable. The offset level is then copied as combat level to
					// the province's static residents and spawned entities.
					int levelOffset = UnityEngine.Random.Range(blueprint.minLevelOffset, blueprint.maxLevelOffset + 1);

					owE.ReplaceProvinceLevel(owE.provinceLevel.level + levelOffset);

					var provinceResidents = Contexts.sharedInstance.overworld.GetEntitiesWithProvinceResidentStatic(blueprint.key);
					foreach (var resident in provinceResidents)
					{
						PersistentEntity entityResidentPersistent;
						if (TryGetPersistentEntity(resident, out entityResidentPersistent))
						{
							entityResidentPersistent.ReplaceCombatUnitLevel(owE.provinceLevel.level);
						}
					}
					
					var provinceSpawns = Contexts.sharedInstance.overworld.GetEntitiesWithProvinceSpawnOwner(blueprint.key);
					foreach (var resident in provinceSpawns)
					{
						PersistentEntity entityResidentPersistent;
						if (TryGetPersistentEntity(resident, out entityResidentPersistent))
						{
							entityResidentPersistent.ReplaceCombatUnitLevel(owE.provinceLevel.level);
						}
					}
				}
            }
        }

		/// <summary>
		/// Group of entities with recapture progress, created lazily by TryDeclareWar.
		/// </summary>
		static IGroup<OverworldEntity> groupRecaptured;
		/// <summary>
		/// Buffer the recapture group is copied into before components are removed from its
		/// entities.
		/// </summary>
		static List<OverworldEntity> entityCache = new List<OverworldEntity>();
		/// <summary>
		/// Buffer of war base sites gathered by RemoveTemporaryWarSites before they are marked
		/// destroyed.
		/// </summary>
		static List<OverworldEntity> sitesToRemove = new List<OverworldEntity>();
		static List<OverworldEntity> sitesFromTag = new List<OverworldEntity>();

		/// <summary>
		/// War objective group and its copy buffer, both used by TrySpawnWarBases.
		/// </summary>
		static IGroup<OverworldEntity> groupWarObjectives;
		static List<OverworldEntity> entityBufferWarObjectives = new List<OverworldEntity>();

		/// <summary>
		/// Re-evaluates the war candidate flag of each province in the given group, unless a war is
		/// already running or loading is in progress. A province qualifies when the player war
		/// score has reached playerMaxWarScore, war is not disabled for it, its escalation meets
		/// warThreshold (unless that check is off globally or for the province), it is held by
		/// Invaders, and the base is currently in it. It must also be always vulnerable or have a
		/// war-allowed neighbour held by a friendly faction.
		/// </summary>
		public static void UpdateWarCandidates(OverworldContext overworld, PersistentContext persistent, IGroup<PersistentEntity> provinces)
		{
            if (overworld.hasProvinceAtWar)
                return;

			// Escalation screen moves between provinces which changes score while it's hovered, we don't want candidate updates to happen while that's in progress
			if (Contexts.sharedInstance.game.isLoadingInProgress)
				return;

			var settings = DataShortcuts.escalation;
            float limit = settings.playerMaxWarScore;
			float warScorePlayer = overworld.hasWarScores ? overworld.warScores.playerWarScore : 0f;
			bool scoreRequirementSatisfied = warScorePlayer >= limit;
			bool candidatesUpdated = false;
			int thresholdEscalation = settings.contestWithoutEscalation ? 0 : settings.warThreshold;

			string provinceKeyCurrent = DataHelperProvince.GetProvinceKeyAtEntity(IDUtility.playerBaseOverworld);

			foreach (var entityPersistent in provinces)
			{
				var overworldEntity = IDUtility.GetLinkedOverworldEntity(entityPersistent);
				var blueprint = overworldEntity.dataLinkOverworldProvince.data;

				bool isCandidate = scoreRequirementSatisfied && !blueprint.warDisabled;

				if (isCandidate && !settings.contestWithoutEscalation && !blueprint.escalationDisabled)
				{
					// Escalation is read only when both escalation components exist; otherwise it
					// counts as 0, which fails any positive threshold.
					var escalationLevel = overworldEntity.hasProvinceEscalation && overworldEntity.hasProvinceEscalationLevel ? overworldEntity.provinceEscalationLevel.level : 0;
                    if (escalationLevel < thresholdEscalation)
                    {
						isCandidate = false;
                    }
				}

                if (isCandidate && entityPersistent.faction.s != "Invaders")
				{
					isCandidate = false;
				}

				if (isCandidate && blueprint.key != provinceKeyCurrent)
				{
					isCandidate = false;
				}

                bool hasConnections = false;
                if (isCandidate)
                {
					if (blueprint.alwaysVulnerable)
                    {
						hasConnections = true;
                    }
					else if (blueprint.neighbourData != null)
					{
						foreach (var data in blueprint.neighbourData)
						{
							if (!data.Value.allowWar)
								continue;

							var provincePersistent = IDUtility.GetPersistentEntity(data.Key);
							if (provincePersistent == null || !provincePersistent.hasFaction || !CombatUIUtility.IsFactionFriendly(provincePersistent.faction.s))
								continue;

							hasConnections = true;
							break;
						}
					}
				}

				bool isCandidateNew = isCandidate && hasConnections;

				if (isCandidateNew != overworldEntity.isProvinceAtWarCandidate)
				{
					overworldEntity.isProvinceAtWarCandidate = isCandidateNew;
					candidatesUpdated = true;
					Debug.Log($"Province {blueprint.key} is {(isCandidateNew ? "now a candidate for contest" : "no longer a candidate for context")}");

                    // An automatic declaration ends the pass at once, so later provinces and the
                    // UI refresh below wait for the next call.
                    if (isCandidateNew && blueprint.warAutomated && settings.contestAutomatically)
                    {
						Debug.Log($"Attempting to declare province {blueprint.key} as contested automatically...");
						OverworldUtility.TryDeclareWar();
						return;
                    }
                }
			}

            // The war button is refreshed only when some flag changed, and it uses the candidate
            // flag of the base's current province.
            if (candidatesUpdated)
			{
				var overworldEntityBase = IDUtility.playerBaseOverworld;
				if (overworldEntityBase.hasProvinceCurrent)
				{
					var provinceOverworld = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(overworldEntityBase.provinceCurrent.persistentID));
					if (provinceOverworld != null)
						CIViewOverworldRoot.ins.OnWarAvailable(provinceOverworld.isProvinceAtWarCandidate);
				}
			}
		}
	}
}
