/*
 * Records a combat turn as timestamped keyframes while it executes, then plays it back over a
 * fixed five-second local window. Between OnExecutionStart and OnExecutionEnd, recordingAllowed
 * lets the gameplay hooks append samples to the static unit, asset-track, level and UI stores.
 * OnExecutionEnd closes each track and sets activationAllowed. SetReplayActive then swaps live
 * visuals for replay control, and Update or the UI moves previewTime, which ApplyTime maps to
 * startTime + previewTime to rebuild every store at that moment. Deactivating applies the end
 * state and hands still-running visual assets back to the live simulation.
 */
using Area;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Overworld;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene instance supplies only the replay root transforms and a target for ApplyTime. All
/// recorded data and playback state are static, so one recording exists at a time and it outlives
/// the instance.
/// </summary>
public class CombatReplayHelper : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. SetReplayActive returns early while it is null, but the time-setting entry
	/// points dereference it without a check.
	/// </summary>
	private static CombatReplayHelper ins;

	/// <summary>
	/// Invoked with the new activeLast value at the end of every SetReplayActive call that gets
	/// past its guards.
	/// </summary>
	private static Action<bool> callbacksOnActivation;

	/// <summary>
	/// Substring filter for asset log lines. When it is null or empty, every asset key is logged
	/// while logAssets is on.
	/// </summary>
	public static string logAssetsFilter;

	/// <summary>
	/// Root object of the replay; SetReplayActive switches its active state together with the
	/// replay.
	/// </summary>
	public Transform holder;

	public Transform holderAssetsProjectiles;

	public Transform holderAssetsStandalone;

	/// <summary>
	/// Simulation time when recording began. Local replay time 0 maps to this value and local 5
	/// maps to startTime + 5.
	/// </summary>
	public static float startTime;

	/// <summary>
	/// Created on the first GetProjectiles call and reused afterwards.
	/// </summary>
	private static IGroup<CombatEntity> projectileGroup;

	/// <summary>
	/// Each nudge handler offsets previewTime by its fixed step of plus or minus 0.1, 0.01 or 0.001
	/// seconds. OnPreviewTimeOffset clamps the sum to 0..5 and applies it at once.
	/// </summary>
	private void ShiftTimeMin1()
	{
		OnPreviewTimeOffset(-0.1f);
	}

	private void ShiftTimeMin01()
	{
		OnPreviewTimeOffset(-0.01f);
	}

	private void ShiftTimeMin001()
	{
		OnPreviewTimeOffset(-0.001f);
	}

	private void ShiftTimeAdd001()
	{
		OnPreviewTimeOffset(0.001f);
	}

	private void ShiftTimeAdd01()
	{
		OnPreviewTimeOffset(0.01f);
	}

	private void ShiftTimeAdd1()
	{
		OnPreviewTimeOffset(0.1f);
	}

	private void Awake()
	{
		// Replay stays blocked until OnExecutionEnd finishes a recording.
		ins = this;
		activationAllowed = false;
	}

	public static bool IsRecordingAllowed()
	{
		return recordingAllowed;
	}

	/// <summary>
	/// Replay can start only when all of these hold: a finished recording exists, the combat UI is
	/// in unit selection, the current scenario enables replay, and the feature_combat_replay unlock
	/// is present. A null scenario disallows it.
	/// </summary>
	public static bool IsReplayAllowed()
	{
		InputContext input = Contexts.sharedInstance.input;
		bool isUnitSelectionMode = input.hasCombatUIMode && input.combatUIMode.e == CombatUIModes.Unit_Selection;
		DataContainerScenario currentScenario = ScenarioUtility.GetCurrentScenario();
		bool isReplayUsed = currentScenario != null && currentScenario.coreProc.replayUsed;
		return activationAllowed && isUnitSelectionMode && isReplayUsed && OverworldUtility.IsFeatureUnlocked("feature_combat_replay");
	}

	public static bool IsReplayActive()
	{
		return activeLast;
	}

	public static void ClearData()
	{
		// Drops both permission flags and every recorded store. autoplayMode goes to Once here,
		// while the field itself starts as Repeat.
		activationAllowed = false;
		recordingAllowed = false;
		assetsStandalone.Clear();
		assetsProjectiles.Clear();
		assetsBeams.Clear();
		units.Clear();
		level.snapshotsDamageEnd.Clear();
		level.snapshotsDamageStart.Clear();
		level.keyframesDamage.Clear();
		level.keyframesInteriorReveal.Clear();
		levelPropDestructions.Clear();
		level.modifiedPointIndexes.Clear();
		level.modifiedSpotIndexes.Clear();
		level.modifiedSpotIndexesList.Clear();
		level.simulatedStructures.Clear();
		ui.keyframesPopupsText.Clear();
		ui.keyframesPopups.Clear();
		autoplayMode = ReplayAutoplayMode.Once;
	}

	public static void OnExecutionStart(CombatEntity[] unitEntities)
	{
		// Recording begins and activation is blocked until OnExecutionEnd. An open replay is
		// closed first, so live visuals are restored before any new samples are taken.
		activationAllowed = false;
		recordingAllowed = true;
		if (activeLast)
		{
			SetReplayActive(active: false);
		}
		// Asset tracks that ended before this turn starts are pruned; tracks still running across
		// the boundary survive. List indexes are collected from the end, so each RemoveAt leaves
		// the remaining collected indexes valid. Example: entries 1 and 4 expire, giving [4, 1];
		// removing 4 first keeps 1 pointing at the same entry.
		startTime = GetSimulationTime();
		indexesToRemove.Clear();
		for (int i = assetsStandalone.Count - 1; i >= 0; i--)
		{
			if (assetsStandalone[i].timeEnd < startTime)
			{
				indexesToRemove.Add(i);
			}
		}
		foreach (int index in indexesToRemove)
		{
			assetsStandalone.RemoveAt(index);
		}
		// The same scratch list now holds dictionary keys. They are gathered before any removal
		// because changing a dictionary during enumeration throws.
		indexesToRemove.Clear();
		foreach (KeyValuePair<int, ReplayEntityAssetProjectile> projectileEntry in assetsProjectiles)
		{
			if (projectileEntry.Value.timeEnd < startTime)
			{
				indexesToRemove.Add(projectileEntry.Key);
			}
		}
		foreach (int index in indexesToRemove)
		{
			assetsProjectiles.Remove(index);
		}
		indexesToRemove.Clear();
		foreach (KeyValuePair<int, ReplayEntityAssetBeam> beamEntry in assetsBeams)
		{
			if (beamEntry.Value.timeEnd < startTime)
			{
				indexesToRemove.Add(beamEntry.Key);
			}
		}
		foreach (int index in indexesToRemove)
		{
			assetsBeams.Remove(index);
		}
		// Unit tracks restart each turn. Destroyed or hidden units get no track, so later hooks
		// for them log a missing ID and record nothing.
		units.Clear();
		foreach (CombatEntity combatEntity in unitEntities)
		{
			if (combatEntity == null || combatEntity.isDestroyed || combatEntity.isHidden)
			{
				continue;
			}
			ReplayUnit replayUnit = new ReplayUnit();
			// Seeding timeRecordedLast with startTime makes OnUnitSnapshot wait one sampling
			// interval before its first throttled sample. The pose and transform keyframes at
			// startTime give interpolation a left anchor.
			replayUnit.timeRecordedLast = startTime;
			units.Add(combatEntity.id.id, replayUnit);
			ReplayKeyframeUnitPose replayKeyframeUnitPose = new ReplayKeyframeUnitPose();
			replayUnit.keyframesPoses.Add(replayKeyframeUnitPose);
			replayKeyframeUnitPose.time = startTime;
			RecordUnitPose(combatEntity, replayKeyframeUnitPose);
			ReplayKeyframeTransform replayKeyframeTransform = new ReplayKeyframeTransform();
			replayUnit.keyframesTransform.Add(replayKeyframeTransform);
			replayKeyframeTransform.time = startTime;
			replayKeyframeTransform.position = combatEntity.position.v;
			replayKeyframeTransform.rotation = combatEntity.rotation.q;
			if (!combatEntity.hasCombatView)
			{
				continue;
			}
			UnitVisualManager unitVisualManager = combatEntity.combatView.view.visualManager as UnitVisualManager;
			if (unitVisualManager != null)
			{
				// Clears any leftover melee shockwave visual on the live unit before the turn is
				// recorded.
				unitVisualManager.vfx.OnMeleeShockwaveClear();
			}
		}
		_ = CombatSceneHelper.ins.areaManager.points;
		level.snapshotsDamageEnd.Clear();
		level.snapshotsDamageStart.Clear();
		level.keyframesDamage.Clear();
		level.keyframesInteriorReveal.Clear();
		levelPropDestructions.Clear();
		level.modifiedPointIndexes.Clear();
		level.modifiedSpotIndexes.Clear();
		level.modifiedSpotIndexesList.Clear();
		level.simulatedStructures.Clear();
		ui.keyframesPopupsText.Clear();
		ui.keyframesPopups.Clear();
		// The start snapshot holds every non-empty level point already damaged before the turn.
		// Playback rebuilds level state from this snapshot plus keyframesDamage.
		RecordLevelDamageSnapshots(level.snapshotsDamageStart);
	}

	public static void OnExecutionEnd()
	{
		// Without an open recording there is nothing to close, and activation stays blocked.
		if (!recordingAllowed)
		{
			recordingAllowed = false;
			return;
		}
		// Closing pose and transform keyframes at the end time give each surviving unit a right
		// anchor. Units destroyed during the turn get none.
		float simulationTime = GetSimulationTime();
		foreach (KeyValuePair<int, ReplayUnit> unit in units)
		{
			CombatEntity combatEntity = IDUtility.GetCombatEntity(unit.Key);
			if (combatEntity == null || combatEntity.isDestroyed)
			{
				continue;
			}
			ReplayUnit replayUnit = unit.Value;
			ReplayKeyframeUnitPose replayKeyframeUnitPose = new ReplayKeyframeUnitPose();
			replayUnit.keyframesPoses.Add(replayKeyframeUnitPose);
			replayKeyframeUnitPose.time = simulationTime;
			RecordUnitPose(combatEntity, replayKeyframeUnitPose);
			ReplayKeyframeTransform replayKeyframeTransform = new ReplayKeyframeTransform();
			replayUnit.keyframesTransform.Add(replayKeyframeTransform);
			replayKeyframeTransform.time = simulationTime;
			replayKeyframeTransform.position = combatEntity.position.v;
			replayKeyframeTransform.rotation = combatEntity.rotation.q;
			// Each advanced particle block is bound to its live holder and system through the
			// unit's VFX manager. Child systems with a missing or disabled renderer are dropped,
			// and the emission modules of the kept ones are stored. Presimulate then runs with the
			// end time, even if no UnitVFXManager was found.
			foreach (KeyValuePair<int, ReplayAdvancedParticleBlock> advParticleSystem in replayUnit.advParticleSystems)
			{
				int key = advParticleSystem.Key;
				ReplayAdvancedParticleBlock particleBlock = advParticleSystem.Value;
				UnitVFXManager unitVFXManager = combatEntity.combatView.view.visualManager.GetVFXManager() as UnitVFXManager;
				if (unitVFXManager != null)
				{
					unitVFXManager.GetHolderAndSystem(key, out var holder, out var system);
					particleBlock.holder = holder;
					particleBlock.systemRoot = system;
					particleBlock.systemEmissionModules.Clear();
					particleBlock.systemsFull.Clear();
					particleBlock.systemsFull.AddRange(system.GetComponentsInChildren<ParticleSystem>());
					for (int systemIndex = particleBlock.systemsFull.Count - 1; systemIndex >= 0; systemIndex--)
					{
						ParticleSystem particleSystem = particleBlock.systemsFull[systemIndex];
						ParticleSystemRenderer particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
						if (particleRenderer == null || !particleRenderer.enabled)
						{
							particleBlock.systemsFull.RemoveAt(systemIndex);
						}
						else
						{
							particleBlock.systemEmissionModules.Add(particleSystem.emission);
						}
					}
				}
				particleBlock.Presimulate(simulationTime);
			}
		}
		// A forced sample for each live projectile closes its transform track at the end time.
		foreach (CombatEntity projectile in GetProjectiles())
		{
			OnProjectileTransform(projectile, skipTimeCheck: true);
		}
		float timeNow = GetSimulationTime();
		foreach (KeyValuePair<int, ReplayEntityAssetProjectile> projectileEntry in assetsProjectiles)
		{
			ReplayEntityAssetProjectile projectileTrack = projectileEntry.Value;
			// A track with no recorded end (timeEnd still 0 or below) is kept alive one second
			// past the end time. Example: an end time of 25 gives timeEnd 26. A projectile still
			// flying at the end is therefore inside its window at that time, so deactivation
			// re-attaches it instead of pooling it.
			if (projectileTrack.timeEnd <= 0f)
			{
				projectileTrack.timeEnd = timeNow + 1f;
			}
		}
		foreach (KeyValuePair<int, ReplayEntityAssetBeam> beamEntry in assetsBeams)
		{
			ReplayEntityAssetBeam beamTrack = beamEntry.Value;
			if (beamTrack.timeEnd <= 0f)
			{
				beamTrack.timeEnd = timeNow + 1f;
			}
		}
		// The end snapshot is what deactivation restores.
		RecordLevelDamageSnapshots(level.snapshotsDamageEnd);
		AreaManager areaManager = CombatSceneHelper.ins.areaManager;
		// Builds the spot set from every level point touched by damage or interior reveal. Each of
		// the 8 neighbouring spot points is added once if it has a spot and its damaged
		// configuration is not byte.MaxValue.
		level.modifiedSpotIndexes.Clear();
		foreach (int pointIndex in level.modifiedPointIndexes)
		{
			AreaVolumePoint areaVolumePoint = areaManager.points[pointIndex];
			if (areaVolumePoint == null || areaVolumePoint.pointsWithSurroundingSpots == null)
			{
				continue;
			}
			for (int i = 0; i < 8; i++)
			{
				AreaVolumePoint spotPoint = areaVolumePoint.pointsWithSurroundingSpots[i];
				if (spotPoint != null && spotPoint.spotPresent && spotPoint.spotConfigurationWithDamage != byte.MaxValue && !level.modifiedSpotIndexes.Contains(spotPoint.spotIndex))
				{
					level.modifiedSpotIndexes.Add(spotPoint.spotIndex);
				}
			}
		}
		// The list copy is extended with the spots around each index stored for a simulated
		// structure; Contains on the list keeps entries unique. ApplyTime refreshes shader
		// properties only for this list.
		level.modifiedSpotIndexesList.Clear();
		level.modifiedSpotIndexesList.AddRange(level.modifiedSpotIndexes);
		foreach (ReplayEntitySimulatedStructure simulatedStructure in level.simulatedStructures)
		{
			foreach (int pointIndex in simulatedStructure.points)
			{
				AreaVolumePoint structurePoint = areaManager.points[pointIndex];
				if (structurePoint == null || structurePoint.pointsWithSurroundingSpots == null)
				{
					continue;
				}
				for (int j = 0; j < 8; j++)
				{
					AreaVolumePoint spotPoint = structurePoint.pointsWithSurroundingSpots[j];
					if (spotPoint != null && spotPoint.spotPresent && spotPoint.spotConfigurationWithDamage != byte.MaxValue && !level.modifiedSpotIndexesList.Contains(spotPoint.spotIndex))
					{
						level.modifiedSpotIndexesList.Add(spotPoint.spotIndex);
					}
				}
			}
		}
		// Recording closes and replay becomes possible, subject to the other checks in
		// IsReplayAllowed.
		recordingAllowed = false;
		activationAllowed = true;
	}

	/// <summary>
	/// Absolute combat simulation time; every keyframe is stamped with it.
	/// </summary>
	private static float GetSimulationTime()
	{
		return Contexts.sharedInstance.combat.simulationTime.f;
	}

	private void Update()
	{
		// Autoplay advances only in play mode, while the replay is active and a game is loaded in
		// the combat state. Scrubbing from the UI clears playbackActive, which stops it here.
		if (!Application.isPlaying || !activeLast || !IDUtility.IsGameLoaded() || !IDUtility.IsGameState("combat") || !playbackActive)
		{
			return;
		}
		// Speed eases toward the clamped target on unscaled time, so playback moves regardless of
		// the game's time scale. Activation sets current to 0 and target to 0.6, so playback ramps
		// up instead of jumping.
		playbackSpeedTarget = Mathf.Clamp(playbackSpeedTarget, 0f, 1f);
		playbackSpeedCurrent = UtilityEasing.SmoothOverTime(playbackSpeedCurrent, playbackSpeedTarget, 1f, 0.01f, unscaled: true);
		if (playbackSpeedCurrent <= 0f)
		{
			return;
		}
		bool timeCheck = true;
		if (playbackForward)
		{
			// Example: at 60 frames per second (delta about 0.0167) and speed 0.6, previewTime
			// grows by about 0.01 per frame, so the five-second window takes a little over eight
			// real seconds.
			previewTime += Time.unscaledDeltaTime * playbackSpeedCurrent;
			if (previewTime > 5f)
			{
				// Once clamps at 5 and stops. Repeat wraps to 0 and passes timeCheck false, so
				// visibility, pod and prop state are reapplied after the jump back. PingPong turns
				// around at 5.
				if (autoplayMode == ReplayAutoplayMode.Once)
				{
					previewTime = 5f;
					playbackActive = false;
					CIViewCombatTimeControl.ins.RedrawStatusForReplay();
				}
				else if (autoplayMode == ReplayAutoplayMode.Repeat)
				{
					previewTime = 0f;
					timeCheck = false;
				}
				else if (autoplayMode == ReplayAutoplayMode.PingPong)
				{
					previewTime = 5f;
					playbackForward = false;
				}
			}
		}
		else
		{
			// Running backward always turns forward again at 0, whatever the autoplay mode.
			previewTime -= Time.unscaledDeltaTime * playbackSpeedCurrent;
			if (previewTime < 0f)
			{
				previewTime = 0f;
				playbackForward = true;
			}
		}
		ins.ApplyTime(previewTime, timeCheck);
	}

	private static void OnPreviewTimeOffset(float amount)
	{
		previewTime = Mathf.Clamp(previewTime + amount, 0f, 5f);
		ins.ApplyTime(previewTime);
	}

	private static void OnPreviewTimeChanged()
	{
		// Reapplies the current previewTime after clamping it into the 0..5 window.
		previewTime = Mathf.Clamp(previewTime, 0f, 5f);
		ins.ApplyTime(previewTime);
	}

	public static void SetPlaybackTimeFromUI(float timeInput, bool localizeTime = true)
	{
		// Any manual set stops autoplay first and redraws the time control status.
		if (playbackActive)
		{
			playbackActive = false;
			CIViewCombatTimeControl.ins.RedrawStatusForReplay();
		}
		// The timeline works in startTime + 5 + local units, as ApplyTime's OnTimeChange call
		// shows, so a localized input is shifted back. Example: startTime + 7 becomes local 2.
		// Values outside the window clamp to 0 or 5.
		if (localizeTime)
		{
			timeInput = timeInput - startTime - 5f;
		}
		previewTime = Mathf.Clamp(timeInput, 0f, 5f);
		ins.ApplyTime(previewTime);
	}

	public static void SubscribeToActivation(Action<bool> action)
	{
		// Removing before adding keeps each delegate subscribed once, even if a caller subscribes
		// repeatedly. A null action is ignored.
		if (action != null)
		{
			callbacksOnActivation -= action;
			callbacksOnActivation += action;
		}
	}

	private static void Activate()
	{
		SetReplayActive(active: true);
	}

	private static void Deactivate()
	{
		SetReplayActive(active: false);
	}

	public static void SetReplayActive(bool active)
	{
		// Nothing happens outside play mode, when the state would not change, or without a scene
		// instance. Turning on also requires IsReplayAllowed.
		if (!Application.isPlaying || activeLast == active || ins == null)
		{
			return;
		}
		if (active && !IsReplayAllowed())
		{
			return;
		}
		activeLast = active;
		ins.holder.gameObject.SetActive(active);
		CIControllerCombat.OnAnyPilotUpdate();
		ShapesDrawer.ClearAll();
		CIHelperOverlays.OnReplayEnabled(active);
		if (active)
		{
			// Audio cues and the replay sync parameter are used only when replay audio is enabled
			// in the data.
			if (DataShortcuts.audio.replayAudioUsed)
			{
				AudioUtility.CreateAudioEvent("ui_combat_replay_start");
				AudioUtility.CreateAudioSyncUpdate("replay", 1f);
			}
			// The UI switches to Replay mode, and the prediction target moves to the end of the
			// five-second window.
			Contexts.sharedInstance.input.ReplaceCombatUIMode(CombatUIModes.Replay);
			Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(startTime + 5f);
			InputCombatTargetingUtility.Cleanup();
			// Turned off for the whole replay; deactivation sets it again based on
			// experimentalUpdate.
			MechAnimationSystem.lateExecuteUnconditional = false;
			// Live-only visuals of each recorded unit are switched off. Projection and puppet
			// views are hidden; a mech's animator, puppet and full-body IK objects are disabled,
			// or a tank's effects are stopped; the VFX manager's effects are disabled. The combat
			// view is left for ApplyTime to drive.
			foreach (KeyValuePair<int, ReplayUnit> unit in units)
			{
				if (unit.Value == null)
				{
					continue;
				}
				CombatEntity combatEntity = IDUtility.GetCombatEntity(unit.Key);
				if (combatEntity == null || combatEntity.isDestroyed)
				{
					Debug.LogWarning($"Failed to prepare unit ID {unit.Key} for replay, entity doesn't exist");
					continue;
				}
				CombatView combatView = (combatEntity.hasCombatView ? combatEntity.combatView.view : null);
				ProjectedCombatView projectedCombatView = (combatEntity.hasProjectionView ? combatEntity.projectionView.view : null);
				CombatPuppetView combatPuppetView = (combatEntity.hasPuppetView ? combatEntity.puppetView.view : null);
				if (projectedCombatView != null)
				{
					projectedCombatView.OnVisibility(visible: false);
				}
				if (combatPuppetView != null)
				{
					combatPuppetView.OnVisibility(visible: false);
				}
				if (combatEntity.hasMechAnimationView && combatEntity.mechAnimationView.view != null)
				{
					CombatMechAnimationView view = combatEntity.mechAnimationView.view;
					view.animator.enabled = false;
					view.puppet.gameObject.SetActive(value: false);
					view.ikFullBodyIK.gameObject.SetActive(value: false);
				}
				else if (combatEntity.hasTankAnimationView && combatEntity.tankAnimationView.view != null)
				{
					combatEntity.tankAnimationView.view.SetEffectsActive(set: false);
				}
				if (combatView != null)
				{
					combatView.visualManager.GetVFXManager().SetEffectsActive(set: false);
				}
			}
			// The level is rewound to its pre-turn state. Simulated structures return to their
			// initial pose, and the start snapshot is applied with a full shader refresh.
			ApplyLevelSimulatedSturcture();
			ApplyLevelDamageSnapshots(level.snapshotsDamageStart, applyShaderProperties: true);
			// timeAppliedLast is preset to 5, and startTime + 10 localizes to 5. The ApplyTime
			// inside SetPlaybackTimeFromUI therefore returns at its time check; the call only
			// leaves previewTime at 5 and stops any running autoplay.
			timeAppliedLast = 5f;
			SetPlaybackTimeFromUI(startTime + 10f);
			// Pooled visuals attached to live projectiles, and then all remaining instances, are
			// returned. Replay asset tracks later check instances out through
			// ApplyTimeToActiveAssetTracks.
			ReturnPooledVisuals();
			// Autoplay starts from local 0. The forced ApplyTime shows the first recorded moment
			// at once instead of waiting for the speed ramp.
			playbackActive = true;
			playbackSpeedCurrent = 0f;
			playbackSpeedTarget = 0.6f;
			previewTime = 0f;
			ins.ApplyTime(0f, timeCheck: false);
			CIViewCombatTimeControl.ins.RedrawStatusForReplay();
			CIViewCombatTimeControl.ins.OnReplayActive(active: true);
		}
		else
		{
			if (DataShortcuts.audio.replayAudioUsed)
			{
				AudioUtility.CreateAudioEvent("ui_combat_replay_stop");
				AudioUtility.CreateAudioSyncUpdate("replay", 0f);
			}
			CIViewCombatTimeControl.ins.OnReplayActive(active: false);
			// Applying local 5 unconditionally puts every replay track into its end-of-turn state
			// before live control returns.
			ins.ApplyTime(5f, timeCheck: false);
			// experimentalUpdate selects late animator updates; otherwise unconditional late
			// execution is restored. The same flag decides below whether mech animators are
			// re-enabled.
			if (experimentalUpdate)
			{
				MechAnimationSystem.lateExecuteUnconditional = false;
				MechAnimationSystem.animatorUpdateLate = true;
			}
			else
			{
				MechAnimationSystem.lateExecuteUnconditional = true;
				MechAnimationSystem.animatorUpdateLate = false;
			}
			// `timeNow` is the live simulation time. Assets whose track spans it keep playing from their
			// offset instead of being pooled.
			float timeNow = Contexts.sharedInstance.combat.simulationTime.f;
			IDUtility.GetSelectedCombatEntityID();
			// Clears the past-time post-processing effect, which ApplyTime sets to 1 - local / 5
			// during playback.
			PostprocessingHelper.OnPastIntensity(0f);
			Contexts.sharedInstance.input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
			// For each unit: restores its last recorded pose, puts its live position and rotation
			// on the combat view, and sets visibility from its hidden flag. Hidden views,
			// animation components and particle blocks are also restored. Units whose combat or
			// persistent entity is gone are logged and skipped.
			foreach (KeyValuePair<int, ReplayUnit> unit in units)
			{
				ReplayUnit replayUnit = unit.Value;
				if (replayUnit == null)
				{
					continue;
				}
				CombatEntity combatEntity = IDUtility.GetCombatEntity(unit.Key);
				PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
				if (combatEntity == null || combatEntity.isDestroyed || linkedPersistentEntity == null || linkedPersistentEntity.isDestroyed)
				{
					Debug.LogWarning($"Failed to restore unit ID {unit.Key} after replay, entity doesn't exist");
					continue;
				}
				// The last pose keyframe is normally the closing one written by OnExecutionEnd.
				int count = replayUnit.keyframesPoses.Count;
				ReplayKeyframeUnitPose replayKeyframeUnitPose = ((count > 0) ? replayUnit.keyframesPoses[count - 1] : null);
				if (replayKeyframeUnitPose != null)
				{
					ApplyUnitPose(combatEntity, replayKeyframeUnitPose);
				}
				else
				{
					Debug.LogWarning("Failed to restore pose for unit ID " + IDUtility.ToLog(combatEntity) + " - no saved keyframe");
				}
				bool visible = !combatEntity.isHidden;
				CombatView combatView = (combatEntity.hasCombatView ? combatEntity.combatView.view : null);
				if (combatView != null)
				{
					Transform transform = combatView.transform;
					transform.position = combatEntity.position.v;
					transform.rotation = combatEntity.rotation.q;
					combatView.OnVisibility(visible);
				}
				ProjectedCombatView projectedCombatView = (combatEntity.hasProjectionView ? combatEntity.projectionView.view : null);
				if (projectedCombatView != null)
				{
					projectedCombatView.OnVisibility(visible);
				}
				CombatPuppetView combatPuppetView = (combatEntity.hasPuppetView ? combatEntity.puppetView.view : null);
				if (combatPuppetView != null)
				{
					combatPuppetView.OnVisibility(visible);
				}
				if (combatEntity.hasMechAnimationView && combatEntity.mechAnimationView.view != null)
				{
					CombatMechAnimationView view = combatEntity.mechAnimationView.view;
					// Mech animators stay disabled under experimentalUpdate.
					view.animator.enabled = !experimentalUpdate;
					view.puppet.gameObject.SetActive(value: true);
					view.ikFullBodyIK.gameObject.SetActive(value: true);
				}
				else if (combatEntity.hasTankAnimationView && combatEntity.tankAnimationView.view != null)
				{
					combatEntity.tankAnimationView.view.SetEffectsActive(set: true);
				}
				if (combatView != null)
				{
					UnitVFXManagerBase vfxManager = combatView.visualManager.GetVFXManager();
					// Wrecked units do not get their effects re-enabled. Overheat VFX is set to 1
					// instantly, so the visual comes back without replaying its effects.
					if (!linkedPersistentEntity.isWrecked)
					{
						vfxManager.SetEffectsActive(set: true);
						if (combatEntity.hasOverheating)
						{
							vfxManager.SetOverheatVFXAmount(1f, instant: true);
						}
					}
				}
				// Each advanced particle block is told that playback has ended.
				foreach (KeyValuePair<int, ReplayAdvancedParticleBlock> advParticleSystem in replayUnit.advParticleSystems)
				{
					advParticleSystem.Value.OnExit();
				}
				// Markers and overlays are refreshed with the live position, replacing the
				// interpolated one set during playback.
				CIHelperWorldMarkers.OnUnitChange(combatEntity);
				CIHelperOverlays.OnUnitPositionUpdate(combatEntity.id.id, combatEntity.position.v);
			}
			// Standalone assets that are still mid-life continue via PlayPastReplay(elapsed).
			// Example: started at 23 with timeNow = 25 gives an offset of 2.
			foreach (ReplayEntityAssetStandalone standaloneTrack in assetsStandalone)
			{
				if (standaloneTrack != null && standaloneTrack.IsAssetAssigned())
				{
					AssetLinker asset = standaloneTrack.GetAsset();
					standaloneTrack.UnlinkAsset(exclusive: false);
					if (standaloneTrack.timeStart < timeNow && standaloneTrack.timeEnd > timeNow)
					{
						float timePlayedIn = timeNow - standaloneTrack.timeStart;
						asset.PlayPastReplay(timePlayedIn);
					}
					else
					{
						asset.ReturnToPool();
					}
				}
			}
			foreach (KeyValuePair<int, ReplayEntityAssetProjectile> projectileEntry in assetsProjectiles)
			{
				ReplayEntityAssetProjectile projectileTrack = projectileEntry.Value;
				if (projectileTrack == null || !projectileTrack.IsAssetAssigned())
				{
					continue;
				}
				AssetLinker asset = projectileTrack.GetAsset();
				projectileTrack.UnlinkAsset(exclusive: false);
				// A projectile or beam still alive at timeNow is re-attached to its entity without a new
				// pool checkout. Its colours are restored because the replay instance may carry
				// different ones.
				if (projectileTrack.timeStart < timeNow && projectileTrack.timeEnd > timeNow)
				{
					// A projectile whose entity no longer exists has nothing to attach to, so its
					// instance goes back to the pool; unlike beams, this case is not logged.
					CombatEntity projectileEntity = IDUtility.GetCombatEntity(projectileEntry.Key);
					if (projectileEntity == null)
					{
						asset.ReturnToPool();
						continue;
					}
					AssetPoolUtility.AttachInstanceWithoutCheckout(projectileTrack.assetKey, asset, projectileEntity, play: false);
					asset.UpdateColors(projectileTrack.assetHueOffset, projectileTrack.assetColorOverride);
					float timePlayedIn = timeNow - projectileTrack.timeStart;
					asset.PlayPastReplay(timePlayedIn);
				}
				else
				{
					asset.ReturnToPool();
				}
			}
			foreach (KeyValuePair<int, ReplayEntityAssetBeam> beamEntry in assetsBeams)
			{
				ReplayEntityAssetBeam beamTrack = beamEntry.Value;
				if (beamTrack == null || !beamTrack.IsAssetAssigned())
				{
					continue;
				}
				AssetLinker asset = beamTrack.GetAsset();
				beamTrack.UnlinkAsset(exclusive: false);
				if (beamTrack.timeStart < timeNow && beamTrack.timeEnd > timeNow)
				{
					CombatEntity beamEntity = IDUtility.GetCombatEntity(beamEntry.Key);
					if (beamEntity == null)
					{
						Debug.LogWarning($"Failed to re-attach visual asset to beam {beamEntry.Key}: couldn't find an entity with this ID");
						asset.ReturnToPool();
						continue;
					}
					AssetPoolUtility.AttachInstanceWithoutCheckout(beamTrack.assetKey, asset, beamEntity, play: false);
					asset.UpdateColors(beamTrack.assetHueOffset, beamTrack.assetColorOverride);
					float timePlayedIn = timeNow - beamTrack.timeStart;
					asset.PlayPastReplay(timePlayedIn);
				}
				else
				{
					asset.ReturnToPool();
				}
			}
			// The end snapshot and a full shader refresh restore the live level damage state.
			ApplyLevelDamageSnapshots(level.snapshotsDamageEnd, applyShaderProperties: true);
		}
		// Subscribers run after either branch, receiving true on activation and false on
		// deactivation.
		callbacksOnActivation?.Invoke(activeLast);
	}

	/// <summary>
	/// Rebuilds every recorded store at local time timeRequestedLocal (0..5) from keyframes alone,
	/// so times can be visited in any order. timeCheck false forces edge-triggered updates such as
	/// visibility, pilot pod and prop animation even when nothing changed. blockAssetReuse is
	/// passed on to the asset pool.
	/// </summary>
	private void ApplyTime(float timeRequestedLocal, bool timeCheck = true, bool blockAssetReuse = true)
	{
		// Skips work when previewTime is within 0.0001 of the last applied local time.
		if (timeCheck && UtilityMath.RoughlyEqual(timeAppliedLast, previewTime, 0.0001f))
		{
			return;
		}
		if (DataShortcuts.audio.replayAudioUsed)
		{
			AudioUtility.CreateAudioSyncUpdate("replay_time", timeRequestedLocal);
		}
		// Example: startTime 20 and local 2 give timeRequested 22, a past intensity of 1 - 2/5 =
		// 0.6, and a timeline value of 27.
		float timeRequested = startTime + timeRequestedLocal;
		PostprocessingHelper.OnPastIntensity(1f - Mathf.Clamp01(timeRequestedLocal / 5f));
		// Shaders read the absolute replay time through _TimeSimulation.
		Shader.SetGlobalFloat(shaderID_TimeSimulation, timeRequested);
		CIViewCombatTimeline.ins.OnTimeChange(5f + timeRequested);
		CombatStrikeHelper.ins.UpdateAnimations(timeRequested);
		// Each asset kind runs its own pass: tracks outside their window give instances back
		// first, then active tracks get instances and the time. Because the passes are separate, a
		// track can take an instance only from another track of the same kind.
		if (assetsStandalone != null)
		{
			assetTracksActive.Clear();
			foreach (ReplayEntityAssetStandalone assetStandalone in assetsStandalone)
			{
				CheckAssetTrackActivation(assetStandalone, assetTracksActive, timeRequested);
			}
			ApplyTimeToActiveAssetTracks(assetTracksActive, timeRequested, blockAssetReuse);
		}
		if (assetsProjectiles != null)
		{
			assetTracksActive.Clear();
			foreach (KeyValuePair<int, ReplayEntityAssetProjectile> assetsProjectile in assetsProjectiles)
			{
				CheckAssetTrackActivation(assetsProjectile.Value, assetTracksActive, timeRequested);
			}
			ApplyTimeToActiveAssetTracks(assetTracksActive, timeRequested, blockAssetReuse);
		}
		if (assetsBeams != null)
		{
			assetTracksActive.Clear();
			foreach (KeyValuePair<int, ReplayEntityAssetBeam> assetsBeam in assetsBeams)
			{
				CheckAssetTrackActivation(assetsBeam.Value, assetTracksActive, timeRequested);
			}
			ApplyTimeToActiveAssetTracks(assetTracksActive, timeRequested, blockAssetReuse);
		}
		if (units != null)
		{
			IDUtility.GetSelectedCombatEntityID();
			foreach (KeyValuePair<int, ReplayUnit> unit in units)
			{
				ReplayUnit replayUnit = unit.Value;
				if (replayUnit == null)
				{
					continue;
				}
				CombatEntity combatEntity = IDUtility.GetCombatEntity(unit.Key);
				if (combatEntity == null || combatEntity.isDestroyed)
				{
					continue;
				}
				PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);
				if (linkedPersistentEntity == null)
				{
					continue;
				}
				if (!combatEntity.hasCombatView || combatEntity.combatView.view == null)
				{
					continue;
				}
				CombatView view = combatEntity.combatView.view;
				Transform transform = view.transform;
				IUnitVisualManager visualManager = view.visualManager;
				UnitLightManager lightManager = visualManager.GetLightManager();
				// Finds the first keyframe at or after the requested time and lerps from the one
				// before it. Example: keyframes at 20.0 and 20.1 with request 20.04 give t = 0.4.
				// Before the first keyframe t is negative, which Vector3.Lerp and Quaternion.Lerp
				// clamp to 0. After the last keyframe nothing matches and the transform stays as
				// it was. A zero-length segment is skipped and the search moves on.
				int transformCount = replayUnit.keyframesTransform.Count;
				if (transformCount >= 2)
				{
					for (int i = 1; i < transformCount; i++)
					{
						ReplayKeyframeTransform keyframeNext = replayUnit.keyframesTransform[i];
						if (keyframeNext.time < timeRequested)
						{
							continue;
						}
						ReplayKeyframeTransform keyframePrevious = replayUnit.keyframesTransform[i - 1];
						float duration = keyframeNext.time - keyframePrevious.time;
						if (!(duration <= 0f))
						{
							float t = (timeRequested - keyframePrevious.time) / duration;
							Vector3 position = Vector3.Lerp(keyframePrevious.position, keyframeNext.position, t);
							Quaternion rotation = Quaternion.Lerp(keyframePrevious.rotation, keyframeNext.rotation, t);
							transform.position = position;
							transform.rotation = rotation;
							CIHelperWorldMarkers.OnUnitChange(combatEntity);
							// Overlays get the interpolated position raised by the unit's center
							// offset.
							CIHelperOverlays.OnUnitPositionUpdate(combatEntity.id.id, position + combatEntity.GetCenterOffset());
							break;
						}
					}
				}
				// A keyframe time still in the future means that change has not happened yet.
				// Before the hide time the unit is shown; before the reveal time it is hidden.
				// Otherwise the live hidden flag decides. Only the latest hide and reveal are
				// stored.
				bool visible = !combatEntity.isHidden;
				if (replayUnit.keyframeHidden != null && replayUnit.keyframeHidden.time > timeRequested)
				{
					visible = true;
				}
				else if (replayUnit.keyframeReveal != null && replayUnit.keyframeReveal.time > timeRequested)
				{
					visible = false;
				}
				// The view is touched only when visibility changes, or on every forced apply.
				if (replayUnit.visibleLast != visible || !timeCheck)
				{
					replayUnit.visibleLast = visible;
					CombatView combatView = (combatEntity.hasCombatView ? combatEntity.combatView.view : null);
					if (combatView != null)
					{
						combatView.OnVisibility(visible);
					}
				}
				// Part integrities use the same bracket search and go to the visual manager per
				// socket. Mathf.Lerp clamps t, so a request before the first state keyframe shows
				// that keyframe's values.
				int stateCount = replayUnit.keyframesStates.Count;
				if (stateCount >= 2)
				{
					for (int i = 1; i < stateCount; i++)
					{
						ReplayKeyframeUnitState keyframeNext = replayUnit.keyframesStates[i];
						if (keyframeNext.time < timeRequested)
						{
							continue;
						}
						ReplayKeyframeUnitState keyframePrevious = replayUnit.keyframesStates[i - 1];
						float duration = keyframeNext.time - keyframePrevious.time;
						float t = (timeRequested - keyframePrevious.time) / duration;
						float integrityCore = Mathf.Lerp(keyframePrevious.partIntegrityCore, keyframeNext.partIntegrityCore, t);
						float integritySecondary = Mathf.Lerp(keyframePrevious.partIntegritySecondary, keyframeNext.partIntegritySecondary, t);
						float integrityLeftOptional = Mathf.Lerp(keyframePrevious.partIntegrityLeftOptional, keyframeNext.partIntegrityLeftOptional, t);
						float integrityRightOptional = Mathf.Lerp(keyframePrevious.partIntegrityRightOptional, keyframeNext.partIntegrityRightOptional, t);
						float integrityLeftEquipment = Mathf.Lerp(keyframePrevious.partIntegrityLeftEquipment, keyframeNext.partIntegrityLeftEquipment, t);
						float integrityRightEquipment = Mathf.Lerp(keyframePrevious.partIntegrityRightEquipment, keyframeNext.partIntegrityRightEquipment, t);
						view.visualManager.OnIntegrityChange("core", integrityCore);
						view.visualManager.OnIntegrityChange("secondary", integritySecondary);
						view.visualManager.OnIntegrityChange("optional_left", integrityLeftOptional);
						view.visualManager.OnIntegrityChange("optional_right", integrityRightOptional);
						view.visualManager.OnIntegrityChange("equipment_left", integrityLeftEquipment);
						view.visualManager.OnIntegrityChange("equipment_right", integrityRightEquipment);
						break;
					}
				}
				int poseCount = replayUnit.keyframesPoses.Count;
				// Bone poses run only when more than two pose keyframes exist. Each recorded bone
				// reads the joint at the same index, so every keyframe's joints array must be at
				// least as long as the visual manager's current bone list.
				if (poseCount > 2)
				{
					List<Transform> recordedBones = visualManager.GetRecordedBones();
					int boneCount = recordedBones.Count;
					for (int i = 1; i < poseCount; i++)
					{
						ReplayKeyframeUnitPose keyframeNext = replayUnit.keyframesPoses[i];
						if (keyframeNext.time < timeRequested)
						{
							continue;
						}
						ReplayKeyframeUnitPose keyframePrevious = replayUnit.keyframesPoses[i - 1];
						float duration = keyframeNext.time - keyframePrevious.time;
						float t = (timeRequested - keyframePrevious.time) / duration;
						ReplayKeyframeUnitJoint[] jointsPrevious = keyframePrevious.joints;
						ReplayKeyframeUnitJoint[] jointsNext = keyframeNext.joints;
						for (int boneIndex = 0; boneIndex < boneCount; boneIndex++)
						{
							Transform bone = recordedBones[boneIndex];
							ReplayKeyframeUnitJoint jointPrevious = jointsPrevious[boneIndex];
							ReplayKeyframeUnitJoint jointNext = jointsNext[boneIndex];
							Vector3 localPosition = Vector3.zero;
							Quaternion localRotation = Quaternion.identity;
							// Lerp and Slerp modes blend rotations. Any other mode steps, using
							// the next keyframe once t passes 0.5 and the previous one otherwise.
							if (poseAnimationMode == PoseAnimationMode.Lerp)
							{
								localPosition = Vector3.Lerp(jointPrevious.position, jointNext.position, t);
								localRotation = Quaternion.Lerp(jointPrevious.rotation, jointNext.rotation, t);
							}
							else if (poseAnimationMode == PoseAnimationMode.Slerp)
							{
								localPosition = Vector3.Lerp(jointPrevious.position, jointNext.position, t);
								localRotation = Quaternion.Slerp(jointPrevious.rotation, jointNext.rotation, t);
							}
							else if (t > 0.5f)
							{
								localPosition = jointNext.position;
								localRotation = jointNext.rotation;
							}
							else
							{
								localPosition = jointPrevious.position;
								localRotation = jointPrevious.rotation;
							}
							bone.localPosition = localPosition;
							bone.localRotation = localRotation;
							// Draws debug lines for one chosen joint: grey between the two
							// keyframe positions, red and green forward axes for previous and
							// next, and the blended axis tinted by t. Drawing happens only while
							// poseJointDisplayDuration is 0 or less.
							if (poseJointDisplay && boneIndex == poseJointIndex)
							{
								Transform parent = bone.parent;
								Vector3 positionPrevious = parent.TransformPoint(jointPrevious.position);
								Vector3 positionNext = parent.TransformPoint(jointNext.position);
								Vector3 end = parent.TransformPoint(localPosition);
								Vector3 forwardPrevious = parent.TransformDirection(jointPrevious.rotation * Vector3.forward);
								Vector3 forwardNext = parent.TransformDirection(jointNext.rotation * Vector3.forward);
								Vector3 forward = parent.TransformDirection(localRotation * Vector3.forward);
								if (poseJointDisplayDuration <= 0f)
								{
									Debug.DrawLine(positionPrevious, positionNext, Color.gray);
									Debug.DrawLine(positionPrevious, positionPrevious + forwardPrevious, Color.red);
									Debug.DrawLine(positionNext, positionNext + forwardNext, Color.green);
									Debug.DrawLine(end, end + forward, Color.Lerp(Color.red, Color.green, t));
								}
							}
						}
						// On mechs, weapons flagged in the next keyframe snap to their palm joints
						// after the bones are posed. Every path from here ends the keyframe
						// search.
						if (!combatEntity.hasMechAnimationView)
						{
							break;
						}
						CombatMechAnimationView mechAnimationView = combatEntity.mechAnimationView.view;
						if (keyframeNext.syncLeftEquipment)
						{
							mechAnimationView.lWeaponTransform.position = mechAnimationView.lWeaponJointPalmLocal.position;
							mechAnimationView.lWeaponTransform.rotation = mechAnimationView.lWeaponJointPalmLocal.rotation;
						}
						if (!keyframeNext.syncRightEquipment)
						{
							break;
						}
						mechAnimationView.rWeaponTransform.position = mechAnimationView.rWeaponJointPalmLocal.position;
						mechAnimationView.rWeaponTransform.rotation = mechAnimationView.rWeaponJointPalmLocal.rotation;
						break;
					}
				}
				if (lightManager != null)
				{
					// Lights replay from the latest reaction keyframe at or before the requested
					// time. Each weapon light uses its latest keyframe with the same socket.
					// OnTimeChange then moves the light manager to the requested time.
					for (int i = replayUnit.keyframesLightsReactions.Count - 1; i >= 0; i--)
					{
						ReplayKeyframe replayKeyframe = replayUnit.keyframesLightsReactions[i];
						if (replayKeyframe.time <= timeRequested)
						{
							lightManager.OnReactionPing(replayKeyframe.time);
							break;
						}
					}
					foreach (UnitVFXLight weaponLight in lightManager.weaponLights)
					{
						string socket = weaponLight.socket;
						for (int i = replayUnit.keyframesLightsWeapons.Count - 1; i >= 0; i--)
						{
							ReplayKeyframeUnitLight replayKeyframeUnitLight = replayUnit.keyframesLightsWeapons[i];
							if (replayKeyframeUnitLight.time <= timeRequested && string.Equals(replayKeyframeUnitLight.socket, socket))
							{
								lightManager.OnWeaponLight(replayKeyframeUnitLight.time, replayKeyframeUnitLight.firingTransform, replayKeyframeUnitLight.socket, replayKeyframeUnitLight.color, replayKeyframeUnitLight.intensity, replayKeyframeUnitLight.durationBuildup, replayKeyframeUnitLight.durationStable, replayKeyframeUnitLight.durationFade, replayKeyframeUnitLight.positionOffset);
								break;
							}
						}
					}
					lightManager.OnTimeChange(timeRequested);
				}
				if (replayUnit.advParticleSystems != null && replayUnit.advParticleSystems.Count > 0)
				{
					foreach (KeyValuePair<int, ReplayAdvancedParticleBlock> advParticleSystem in replayUnit.advParticleSystems)
					{
						// Particle blocks receive local time, while the other stores here use
						// absolute time.
						advParticleSystem.Value.Simulate(timeRequestedLocal);
					}
				}
				if (replayUnit.keyFramePilotPod != null)
				{
					// PodReplay receives true once the requested time reaches the pod keyframe and
					// false before it. It is called only on change or when forced, and only for
					// mechs.
					bool podIntact = replayUnit.keyFramePilotPod.time <= timeRequested;
					if (replayUnit.podIntactLast != podIntact || !timeCheck)
					{
						if (combatEntity.hasMechAnimationView)
						{
							CombatMechAnimationView mechAnimationView = combatEntity.mechAnimationView.view;
							replayUnit.podIntactLast = podIntact;
							mechAnimationView.visual.PodReplay(podIntact);
						}
					}
				}
				// Wrecked parts ease their destruction progress from 0 to 1 over 0.5 seconds after
				// their destruction time. Example: destroyed at 21.0 and requested at 21.25 gives
				// 0.5 before EaseOutSine. A part without a destruction time counts from 0, and
				// intact parts go to 0. A missing progress component reads as -1, so the first
				// pass always pushes a value.
				float progressDuration = 0.5f;
				foreach (EquipmentEntity part in EquipmentUtility.GetPartsInUnit(linkedPersistentEntity))
				{
					float progress = 0f;
					if (part.isWrecked)
					{
						float destructionTime = (part.hasDestructionTime ? part.destructionTime.f : 0f);
						progress = Mathf.Clamp01((timeRequested - destructionTime) / progressDuration);
						progress = UtilityMath.EaseOutSine(progress);
					}
					if (!UtilityMath.RoughlyEqual(part.hasDestructionProgress ? part.destructionProgress.f : (-1f), progress, 0.001f))
					{
						part.ReplaceDestructionProgress(progress);
						string partSocket = part.partParentUnit.socket;
						combatEntity.combatView.view.visualManager.OnSocketDestructionChange(partSocket, progress);
					}
				}
				// Melee trajectories active at the requested time rerun shockwave overlap checks
				// at the normalized progress t. When none is active, any shockwave visual left on
				// the unit is cleared.
				if (replayUnit.entitiesMelee == null)
				{
					continue;
				}
				DataContainerSettingsAnimation anim = DataShortcuts.anim;
				bool shockwaveActive = false;
				foreach (ReplayEntityMeleeTrajectory replayEntityMelee in replayUnit.entitiesMelee)
				{
					if (replayEntityMelee.timeStart <= timeRequested && replayEntityMelee.timeEnd >= timeRequested)
					{
						DataContainerEquipmentShockwave entry = DataMultiLinker<DataContainerEquipmentShockwave>.GetEntry(replayEntityMelee.shockwaveKey, false);
						AnimationCurve timeRemap = (replayEntityMelee.partUsed ? anim.timeRemapMeleeStandard : anim.timeRemapMeleeFallback);
						float t = (timeRequested - replayEntityMelee.timeStart) / (replayEntityMelee.timeEnd - replayEntityMelee.timeStart);
						shockwaveActive = true;
						MeleeUtility.CheckOverlapsWithShockwave(combatEntity, replayEntityMelee.posStart, replayEntityMelee.posEnd, entry, timeRemap, t);
					}
				}
				if (shockwaveActive)
				{
					continue;
				}
				UnitVFXManagerBase vfxManager = combatEntity.combatView.view.visualManager.GetVFXManager();
				if (!(vfxManager != null))
				{
					continue;
				}
				if (vfxManager is UnitVFXManager unitVFXManager)
				{
					unitVFXManager.OnMeleeShockwaveClear();
				}
			}
		}
		if (level != null)
		{
			// Level state is rebuilt from scratch on every call: structures are reset, the start
			// snapshot is reapplied without a shader refresh, then damage keyframes are replayed
			// in recorded order up to the requested time. The early break relies on
			// OnLevelDamageChange appending keyframes in time order.
			bool destructionAnimated = levelDestructionDuration > 0f;
			ApplyLevelSimulatedSturcture();
			ApplyLevelDamageSnapshots(level.snapshotsDamageStart, applyShaderProperties: false);
			AreaManager areaManager = CombatSceneHelper.ins.areaManager;
			List<AreaVolumePoint> points = areaManager.points;
			Unity.Entities.EntityManager entityManager = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager;
			bool keyframeFound = false;
			Vector3 structurePosition = Vector3.zero;
			Quaternion structureRotation = Quaternion.identity;
			for (int i = 0; i < level.keyframesDamage.Count; i++)
			{
				ReplayKeyframeLevelDamage replayKeyframeLevelDamage = level.keyframesDamage[i];
				if (replayKeyframeLevelDamage.time > timeRequested)
				{
					break;
				}
				AreaVolumePoint areaVolumePoint = points[replayKeyframeLevelDamage.index];
				areaVolumePoint.integrity = replayKeyframeLevelDamage.value;
				areaVolumePoint.integrityForDestructionAnimation = 1f;
				// Only a destructible point that is not indirectly indestructible and has
				// integrity 0 or less becomes destroyed. Any other point just takes the new
				// integrity.
				if (!areaVolumePoint.destructible || areaVolumePoint.indestructibleIndirect || !(replayKeyframeLevelDamage.value <= 0f))
				{
					continue;
				}
				areaVolumePoint.pointState = AreaVolumePointState.FullDestroyed;
				float integrityForDestructionAnimation = 0f;
				// The destruction animation fades over levelDestructionDuration. Example:
				// destroyed at 21.0, requested at 21.2, with the default 0.5, gives 1 - 0.4 = 0.6.
				// A duration of 0 shows the point fully destroyed at once.
				if (destructionAnimated)
				{
					float elapsed = timeRequested - replayKeyframeLevelDamage.time;
					integrityForDestructionAnimation = 1f - Mathf.Clamp01(elapsed / levelDestructionDuration);
				}
				areaVolumePoint.integrityForDestructionAnimation = integrityForDestructionAnimation;
			}
			foreach (KeyValuePair<int, ReplayKeyframeLevelInteriorReveal> revealEntry in level.keyframesInteriorReveal)
			{
				ReplayKeyframeLevelInteriorReveal reveal = revealEntry.Value;
				AreaVolumePoint revealPoint = points[reveal.index];
				// Interiors fade in over 0.2 seconds after their reveal; 0.1 seconds later gives
				// 0.5.
				if (timeRequested > reveal.time)
				{
					float elapsed = timeRequested - reveal.time;
					revealPoint.instanceVisibilityInterior = Mathf.Clamp01(elapsed * 5f);
				}
				else
				{
					revealPoint.instanceVisibilityInterior = 0f;
				}
			}
			foreach (ReplayEntitySimulatedStructure simulatedStructure in level.simulatedStructures)
			{
				keyframeFound = false;
				// Structure transforms use the same bracket search with a minimum duration of
				// 0.01. After the last keyframe, that keyframe is held. Each structure is created
				// with one keyframe, so the fallback always has an entry.
				for (int i = 1; i < simulatedStructure.keyframesTransform.Count; i++)
				{
					ReplayKeyframeTransform keyframeNext = simulatedStructure.keyframesTransform[i];
					if (keyframeNext.time < timeRequested)
					{
						continue;
					}
					ReplayKeyframeTransform keyframePrevious = simulatedStructure.keyframesTransform[i - 1];
					float duration = Mathf.Max(0.01f, keyframeNext.time - keyframePrevious.time);
					float t = (timeRequested - keyframePrevious.time) / duration;
					structurePosition = Vector3.Lerp(keyframePrevious.position, keyframeNext.position, t);
					structureRotation = Quaternion.Lerp(keyframePrevious.rotation, keyframeNext.rotation, t);
					keyframeFound = true;
					break;
				}
				if (!keyframeFound)
				{
					ReplayKeyframeTransform keyframeLast = simulatedStructure.keyframesTransform[simulatedStructure.keyframesTransform.Count - 1];
					structurePosition = keyframeLast.position;
					structureRotation = keyframeLast.rotation;
				}
				foreach (int point in simulatedStructure.points)
				{
					if (UtilityMath.IsValidIndex(point, areaManager.points))
					{
						AreaVolumePoint structurePoint = areaManager.points[point];
						if (structurePoint.simulatedHelper != null)
						{
							// Position and rotation are written as ECS Translation and Rotation on
							// the helper's root entity.
							entityManager.SetComponentData(structurePoint.simulatedHelper.entityRoot, new Unity.Transforms.Translation
							{
								Value = structurePosition
							});
							entityManager.SetComponentData(structurePoint.simulatedHelper.entityRoot, new Unity.Transforms.Rotation
							{
								Value = structureRotation
							});
						}
					}
				}
			}
			// Shader properties go only to the spot list built in OnExecutionEnd, not to the whole
			// level.
			areaManager.ApplyShaderPropertiesToIndexes(level.modifiedSpotIndexesList);
		}
		if (ui != null)
		{
			if (ui.keyframesPopupsText != null)
			{
				// Popups fire when time crosses them moving forward. A keyframe becomes activated
				// once the requested time reaches it, but spawns only if it is less than 0.5
				// seconds old, so scrubbing far past it marks it without spawning. Moving back
				// before its time clears the flag so it can fire again. Text popups also need a
				// live unit with a position.
				for (int i = 0; i < ui.keyframesPopupsText.Count; i++)
				{
					ReplayKeyframePopupText replayKeyframePopupText = ui.keyframesPopupsText[i];
					if (replayKeyframePopupText.activated)
					{
						if (timeRequested < replayKeyframePopupText.time)
						{
							replayKeyframePopupText.activated = false;
						}
					}
					else
					{
						if (!(timeRequested >= replayKeyframePopupText.time))
						{
							continue;
						}
						replayKeyframePopupText.activated = true;
						if (!(timeRequested - replayKeyframePopupText.time < 0.5f))
						{
							continue;
						}
						CombatEntity combatEntity = IDUtility.GetCombatEntity(replayKeyframePopupText.unitCombatID);
						if (combatEntity != null && combatEntity.isUnitTag && !combatEntity.isDestroyed && combatEntity.hasPosition)
						{
							CIViewCombatPopups.AddDamageText(combatEntity, replayKeyframePopupText.animKey, replayKeyframePopupText.value, replayKeyframePopupText.format, false);
						}
					}
				}
			}
			if (ui.keyframesPopups != null)
			{
				for (int i = 0; i < ui.keyframesPopups.Count; i++)
				{
					ReplayKeyframePopup replayKeyframePopup = ui.keyframesPopups[i];
					if (replayKeyframePopup.activated)
					{
						if (timeRequested < replayKeyframePopup.time)
						{
							replayKeyframePopup.activated = false;
						}
					}
					else
					{
						if (!(timeRequested >= replayKeyframePopup.time))
						{
							continue;
						}
						replayKeyframePopup.activated = true;
						if (!(timeRequested - replayKeyframePopup.time < 0.5f))
						{
							continue;
						}
						CIViewCombatPopups.AddPopup(replayKeyframePopup.animKey, replayKeyframePopup.anchored, null, replayKeyframePopup.position, false);
					}
				}
			}
		}
		// Prop animation receives the absolute time and the timeCheck flag. timeAppliedLast stores
		// the local value read by the next time check.
		AreaAnimationSystem.UpdatePropAnimation(timeRequested, timeCheck);
		timeAppliedLast = timeRequestedLocal;
	}

	/// <summary>
	/// A track whose inclusive window [timeStart, timeEnd] contains the time is added to
	/// tracksActive. Any other track returns its instance to the pool, with optional logging
	/// filtered by logAssetsFilter.
	/// </summary>
	private static void CheckAssetTrackActivation(ReplayEntityAsset track, List<ReplayEntityAsset> tracksActive, float timeRequested)
	{
		if (track == null)
		{
			return;
		}
		if (track.timeStart <= timeRequested && track.timeEnd >= timeRequested)
		{
			tracksActive.Add(track);
			return;
		}
		if (track.IsAssetAssigned())
		{
			AssetLinker asset = track.GetAsset();
			track.UnlinkAsset(exclusive: true);
			asset.ReturnToPool();
			if (logAssets && (string.IsNullOrEmpty(logAssetsFilter) || track.assetKey.Contains(logAssetsFilter)))
			{
				Debug.Log($"◄ Track at time {track.timeStart:0.##} returns asset {track.assetKey} | Instance ID: {asset.GetInstanceID()}");
			}
		}
	}

	private static void ApplyTimeToActiveAssetTracks(List<ReplayEntityAsset> tracksActive, float timeRequested, bool blockAssetReuse)
	{
		// An active track without an instance first tries the pool. If none is free, it takes one
		// from an earlier list entry with the same key hash. Walking from the end gives later
		// entries priority. Example: with one free instance and active tracks A then B of one key,
		// B takes the pool instance and A has no earlier track, so only B plays.
		for (int trackIndex = tracksActive.Count - 1; trackIndex >= 0; trackIndex--)
		{
			ReplayEntityAsset track = tracksActive[trackIndex];
			if (!track.IsAssetAssigned())
			{
				if (AssetPoolUtility.IsInstanceAvailable(track.assetKey, blockAssetReuse))
				{
					AssetLinker assetLinker = AssetPoolUtility.ActivateInstance(track.assetKey, Vector3.zero, Vector3.forward, Vector3.one, null, play: false, clearPS: true, replay: true, blockReuse: blockAssetReuse, track.assetHueOffset, track.assetColorOverride);
					track.AssignAsset(assetLinker);
					if (logAssets && (string.IsNullOrEmpty(logAssetsFilter) || track.assetKey.Contains(logAssetsFilter)))
					{
						Debug.Log($"► Standalone track at time {track.timeStart:0.##} gets asset {track.assetKey} from pool | Instance ID: {assetLinker.GetInstanceID()}");
					}
				}
				else if (trackIndex > 0)
				{
					for (int i = 0; i < trackIndex; i++)
					{
						ReplayEntityAsset trackEarlier = tracksActive[i];
						if (!trackEarlier.IsAssetAssigned() || trackEarlier.assetKeyHash != track.assetKeyHash)
						{
							continue;
						}
						AssetLinker asset = trackEarlier.GetAsset();
						trackEarlier.UnlinkAsset(exclusive: true);
						track.AssignAsset(asset);
						if (logAssets && (string.IsNullOrEmpty(logAssetsFilter) || track.assetKey.Contains(logAssetsFilter)))
						{
							Debug.Log($"► Standalone track at time {track.timeStart:0.##} gets asset {track.assetKey} from another standalone track at time {trackEarlier.timeStart:0.##} | Instance ID: {asset.GetInstanceID()}");
						}
						break;
					}
				}
			}
			// Only tracks that ended up holding an instance are set to the time.
			if (track.IsAssetAssigned())
			{
				track.ApplyTime(timeRequested);
			}
		}
	}

	public static void OnAssetStandaloneActivated(DataContainerAssetPool pool, Vector3 position, Quaternion rotation, Vector3 scale, DataBlockFloat01 hueOffset, DataBlockColorInterpolated colorOverride)
	{
		// Only pooled assets with a positive lifetime are recorded, as a track spanning [now, now
		// + lifetime] with their transform and colour settings.
		if (!recordingAllowed)
		{
			return;
		}
		if (pool == null)
		{
			Debug.LogWarning("OnAssetStandaloneActivated | Failed due to null asset pool reference");
			return;
		}
		if (!pool.lifetimeUsed || !(pool.lifetime > 0f))
		{
			return;
		}
		float simulationTime = GetSimulationTime();
		assetsStandalone.Add(new ReplayEntityAssetStandalone
		{
			timeStart = simulationTime,
			timeEnd = simulationTime + pool.lifetime,
			assetKey = pool.key,
			assetKeyHash = pool.key.GetHashCode(),
			assetHueOffset = hueOffset,
			assetColorOverride = colorOverride,
			position = position,
			rotation = rotation,
			scale = scale
		});
	}

	/// <summary>
	/// The first call for a projectile ID creates its track from the live asset link and always
	/// records a keyframe. Later calls are throttled: simple movers use
	/// projectileSamplingIntervalSimple, guided ones projectileSamplingIntervalGuided. Example:
	/// interval 0.2, last sample at 20.0 and a call at 20.15 records nothing.
	/// </summary>
	public static void OnProjectileTransform(CombatEntity entity, bool skipTimeCheck = false)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (entity == null || entity.isDestroyed || !entity.hasPosition || !entity.hasRotation || !entity.hasAssetLink)
		{
			Debug.LogWarning("OnProjectileTransform | Failed with " + IDUtility.ToLog(entity) + " - entity is null or lacks expected components");
			return;
		}
		int id = entity.id.id;
		if (!assetsProjectiles.ContainsKey(id))
		{
			AssetLink assetLink = entity.assetLink;
			Vector3 scale = (entity.hasScale ? entity.scale.v : Vector3.one);
			assetsProjectiles.Add(id, new ReplayEntityAssetProjectile
			{
				id = id,
				timeStart = GetSimulationTime(),
				assetKey = assetLink.key,
				assetKeyHash = assetLink.key.GetHashCode(),
				assetHueOffset = assetLink.instance.hueOffsetLast,
				assetColorOverride = assetLink.instance.colorOverrideLast,
				scale = scale,
				trailStartTimeOffset = 0f
			});
			skipTimeCheck = true;
		}
		ReplayEntityAssetProjectile replayEntityAssetProjectile = assetsProjectiles[id];
		float simulationTime = GetSimulationTime();
		float timeSinceRecorded = simulationTime - replayEntityAssetProjectile.timeRecordedLast;
		if (!skipTimeCheck)
		{
			float samplingInterval = (entity.SimpleMovement ? projectileSamplingIntervalSimple : projectileSamplingIntervalGuided);
			if (timeSinceRecorded < samplingInterval)
			{
				return;
			}
		}
		replayEntityAssetProjectile.timeRecordedLast = simulationTime;
		replayEntityAssetProjectile.keyframesTransform.Add(new ReplayKeyframeTransform
		{
			time = simulationTime,
			position = entity.position.v,
			rotation = entity.rotation.q
		});
	}

	/// <summary>
	/// Stamps the end time and forces a closing sample. IDs never seen by OnProjectileTransform are
	/// ignored.
	/// </summary>
	public static void OnProjectileEnd(CombatEntity entity)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (entity == null)
		{
			Debug.LogWarning("OnProjectileEnd | Failed - entity is null");
			return;
		}
		int id = entity.id.id;
		if (assetsProjectiles.TryGetValue(id, out var projectileTrack))
		{
			projectileTrack.timeEnd = GetSimulationTime();
			OnProjectileTransform(entity, skipTimeCheck: true);
		}
	}

	/// <summary>
	/// Trail points are stored only for projectiles that already have a track. Each point keeps its
	/// lifetime window [now, now + life] and its shape data; the list is created on first use.
	/// </summary>
	public static void OnTrailPointEmitted(int id, Ara.AraTrail.Point point)
	{
		if (!recordingAllowed || !assetsProjectiles.ContainsKey(id))
		{
			return;
		}
		ReplayEntityAssetProjectile replayEntityAssetProjectile = assetsProjectiles[id];
		float simulationTime = GetSimulationTime();
		if (replayEntityAssetProjectile.keyframesTrail == null)
		{
			replayEntityAssetProjectile.keyframesTrail = new List<ReplayKeyframeTrailPoint>(10);
		}
		ReplayKeyframeTrailPoint trailPoint = new ReplayKeyframeTrailPoint
		{
			timeStart = simulationTime,
			timeEnd = simulationTime + point.life,
			position = point.position,
			velocity = point.velocity,
			perlinDirection = point.perlinDirection,
			tangent = point.tangent,
			normal = point.normal,
			color = point.color,
			thickness = point.thickness,
			texcoord = point.texcoord
		};
		replayEntityAssetProjectile.keyframesTrail.Add(trailPoint);
	}

	/// <summary>
	/// Creates the beam track on first sight, then records keyframes throttled by
	/// beamSamplingInterval. Position and rotation come from the live asset instance; the helper's
	/// last parameters are packed as (axialSpeed, axialDragMultiplier, rotationalSpeedZ).
	/// </summary>
	public static void OnBeamTransform(CombatEntity entity, bool skipTimeCheck)
	{
		if (!recordingAllowed || entity == null)
		{
			return;
		}
		if (!entity.hasEnergyBeamProjection || !entity.hasBeamStats)
		{
			Debug.LogWarning($"OnBeamTransform | Failed with {IDUtility.ToLog(entity)} - entity is lacks expected components | Projection: {entity.hasEnergyBeamProjection} | Stats: {entity.hasBeamStats}");
			return;
		}
		int id = entity.id.id;
		if (!assetsBeams.ContainsKey(id))
		{
			AssetLink assetLink = entity.assetLink;
			assetsBeams.Add(id, new ReplayEntityAssetBeam
			{
				timeStart = GetSimulationTime(),
				assetKey = assetLink.key,
				assetKeyHash = assetLink.key.GetHashCode(),
				assetHueOffset = assetLink.instance.hueOffsetLast,
				assetColorOverride = assetLink.instance.colorOverrideLast
			});
			skipTimeCheck = true;
		}
		ReplayEntityAssetBeam replayEntityAssetBeam = assetsBeams[id];
		float simulationTime = GetSimulationTime();
		float timeSinceRecorded = simulationTime - replayEntityAssetBeam.timeRecordedLast;
		if (!skipTimeCheck)
		{
			if (timeSinceRecorded < beamSamplingInterval)
			{
				return;
			}
		}
		AssetLinker instance = entity.assetLink.instance;
		Transform transform = instance.transform;
		FXHelperBeam fxHelperBeam = instance.fxHelperBeam;
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		fxHelperBeam.GetLastParameters(out var axialSpeed, out var axialDragMultiplier, out var rotationalSpeedZ);
		replayEntityAssetBeam.timeRecordedLast = simulationTime;
		replayEntityAssetBeam.keyframes.Add(new ReplayKeyframeBeam
		{
			time = simulationTime,
			position = position,
			rotation = rotation,
			parameters = new Vector3(axialSpeed, axialDragMultiplier, rotationalSpeedZ)
		});
		// When the second keyframe arrives, the opening keyframe copies its rotation and has its
		// parameters zeroed.
		if (replayEntityAssetBeam.keyframes.Count == 2)
		{
			replayEntityAssetBeam.keyframes[0].rotation = replayEntityAssetBeam.keyframes[1].rotation;
			replayEntityAssetBeam.keyframes[0].parameters = Vector3.zero;
		}
	}

	/// <summary>
	/// Stamps the beam's end time and forces a closing sample; unknown IDs are ignored.
	/// </summary>
	public static void OnBeamEnd(CombatEntity entity)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (entity == null)
		{
			Debug.LogWarning("OnBeamEnd | Failed - entity is null");
			return;
		}
		int id = entity.id.id;
		if (assetsBeams.TryGetValue(id, out var beamTrack))
		{
			beamTrack.timeEnd = GetSimulationTime();
			OnBeamTransform(entity, skipTimeCheck: true);
		}
	}

	/// <summary>
	/// Stores a melee trajectory for a recorded unit, using the action's start time and duration
	/// and the first and last movement-path points. The path must hold at least one point.
	/// </summary>
	public static void OnMeleeStart(CombatEntity unitCombat, ActionEntity action)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (unitCombat == null || action == null || !action.hasMovementMeleeAttacker || !action.hasMovementPath)
		{
			return;
		}
		if (units == null || units.Count == 0)
		{
			return;
		}
		int id = unitCombat.id.id;
		if (!units.ContainsKey(id))
		{
			Debug.LogWarning("OnMeleeStart | Failed with " + IDUtility.ToLog(unitCombat) + " - no such ID found");
			return;
		}
		ReplayUnit replayUnit = units[id];
		List<Vector3> points = action.movementPath.points;
		Vector3 posStart = points[0];
		Vector3 posEnd = points[points.Count - 1];
		if (replayUnit.entitiesMelee == null)
		{
			replayUnit.entitiesMelee = new List<ReplayEntityMeleeTrajectory>();
		}
		replayUnit.entitiesMelee.Add(new ReplayEntityMeleeTrajectory
		{
			timeStart = action.startTime.f,
			timeEnd = action.startTime.f + action.duration.f,
			partUsed = action.movementMeleeAttacker.partUsed,
			shockwaveKey = action.movementMeleeAttacker.shockwaveKey,
			unitCombatID = unitCombat.id.id,
			posStart = posStart,
			posEnd = posEnd
		});
	}

	/// <summary>
	/// Example: 0.03 gives base 0.03, simple projectiles clamp(0.06, 0.1, 0.2) = 0.1, guided
	/// projectiles and beams 0.05, and units 0.03.
	/// </summary>
	public static void UpdateSamplingFrequency(float value)
	{
		baseSamplingInterval = Mathf.Clamp(value, 0.016f, 0.2f);
		projectileSamplingIntervalSimple = Mathf.Clamp(baseSamplingInterval * 2f, 0.1f, 0.2f);
		projectileSamplingIntervalGuided = Mathf.Clamp(baseSamplingInterval, 0.05f, 0.2f);
		beamSamplingInterval = Mathf.Clamp(baseSamplingInterval, 0.05f, 0.2f);
		unitSamplingInterval = Mathf.Clamp(baseSamplingInterval, 0.016f, 0.1f);
	}

	/// <summary>
	/// One sample writes a transform, a state and a pose keyframe, all stamped with the same time.
	/// Passing timeChecked false bypasses unitSamplingInterval.
	/// </summary>
	public static void OnUnitSnapshot(CombatEntity unitCombat, bool timeChecked = true)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (units == null || units.Count == 0)
		{
			return;
		}
		if (unitCombat == null || unitCombat.isDestroyed || !unitCombat.hasPosition || !unitCombat.hasRotation)
		{
			Debug.LogWarning("OnUnitSnapshot | Failed with " + IDUtility.ToLog(unitCombat) + " - entity is null or lacks expected components");
			return;
		}
		PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(unitCombat);
		if (linkedPersistentEntity == null)
		{
			Debug.LogWarning("OnUnitSnapshot | Failed with " + IDUtility.ToLog(unitCombat) + " - persistent entity missing");
			return;
		}
		int id = unitCombat.id.id;
		if (!units.ContainsKey(id))
		{
			Debug.LogWarning("OnUnitSnapshot | Failed with " + IDUtility.ToLog(unitCombat) + " - no such ID found");
			return;
		}
		ReplayUnit replayUnit = units[id];
		float simulationTime = GetSimulationTime();
		float timeSinceRecorded = simulationTime - replayUnit.timeRecordedLast;
		if (timeChecked)
		{
			if (timeSinceRecorded < unitSamplingInterval)
			{
				return;
			}
		}
		replayUnit.timeRecordedLast = simulationTime;
		replayUnit.keyframesTransform.Add(new ReplayKeyframeTransform
		{
			time = simulationTime,
			position = unitCombat.position.v,
			rotation = unitCombat.rotation.q
		});
		HashSet<EquipmentEntity> partsInUnit = EquipmentUtility.GetPartsInUnit(linkedPersistentEntity);
		ReplayKeyframeUnitState stateKeyframe = new ReplayKeyframeUnitState
		{
			time = simulationTime,
			heat = (unitCombat.hasHeat ? unitCombat.heat.f : 0f),
			partIntegrityCore = GetPartIntegrity("core", linkedPersistentEntity, partsInUnit),
			partIntegritySecondary = GetPartIntegrity("secondary", linkedPersistentEntity, partsInUnit),
			partIntegrityLeftOptional = GetPartIntegrity("optional_left", linkedPersistentEntity, partsInUnit),
			partIntegrityRightOptional = GetPartIntegrity("optional_right", linkedPersistentEntity, partsInUnit),
			partIntegrityLeftEquipment = GetPartIntegrity("equipment_left", linkedPersistentEntity, partsInUnit),
			partIntegrityRightEquipment = GetPartIntegrity("equipment_right", linkedPersistentEntity, partsInUnit)
		};
		replayUnit.keyframesStates.Add(stateKeyframe);
		ReplayKeyframeUnitPose replayKeyframeUnitPose = new ReplayKeyframeUnitPose();
		replayKeyframeUnitPose.time = simulationTime;
		replayUnit.keyframesPoses.Add(replayKeyframeUnitPose);
		RecordUnitPose(unitCombat, replayKeyframeUnitPose);
	}

	/// <summary>
	/// A missing part, or one without normalized integrity, reads as 0.
	/// </summary>
	private static float GetPartIntegrity(string socket, PersistentEntity unitPersistent, HashSet<EquipmentEntity> parts)
	{
		EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(unitPersistent, socket, logAbsence: false, parts);
		if (partInUnit == null || !partInUnit.hasIntegrityNormalized)
		{
			return 0f;
		}
		return partInUnit.integrityNormalized.f;
	}

	/// <summary>
	/// Copies each recorded bone's local position and rotation into keyframe.joints, reusing the
	/// array when its length matches. During a mech's equipment action, or any melee action, the
	/// acting part's socket sets the left or right weapon sync flag used by playback. The equipment
	/// action wins if both are present.
	/// </summary>
	private static void RecordUnitPose(CombatEntity unitCombat, ReplayKeyframeUnitPose keyframe)
	{
		if (unitCombat == null || unitCombat.isDestroyed || !unitCombat.hasCombatView)
		{
			return;
		}
		CombatView view = unitCombat.combatView.view;
		IUnitVisualManager unitVisualManager = ((view != null) ? view.visualManager : null);
		if (unitVisualManager == null || unitVisualManager.GetRecordedBones() == null)
		{
			Debug.LogWarning("Failed to record pose of unit " + IDUtility.ToLog(unitCombat) + ": no visual manager or no list of recorded bones");
			return;
		}
		List<Transform> recordedBones = unitVisualManager.GetRecordedBones();
		int count = recordedBones.Count;
		if (keyframe.joints == null || keyframe.joints.Length != count)
		{
			keyframe.joints = new ReplayKeyframeUnitJoint[count];
		}
		ReplayKeyframeUnitJoint[] joints = keyframe.joints;
		for (int i = 0; i < count; i++)
		{
			Transform transform = recordedBones[i];
			joints[i] = new ReplayKeyframeUnitJoint
			{
				position = transform.localPosition,
				rotation = transform.localRotation
			};
		}
		if (!((unitCombat.hasMechAnimationView && unitCombat.hasCurrentEquipmentAction) || unitCombat.hasCurrentMeleeAction))
		{
			return;
		}
		ActionEntity actionEntity = (unitCombat.hasCurrentEquipmentAction ? IDUtility.GetActionEntity(unitCombat.currentEquipmentAction.actionID) : IDUtility.GetActionEntity(unitCombat.currentMeleeAction.actionID));
		EquipmentEntity equipmentEntity = ((actionEntity != null && actionEntity.hasActiveEquipmentPart) ? IDUtility.GetEquipmentEntity(actionEntity.activeEquipmentPart.equipmentID) : null);
		if (!(equipmentEntity != null) || !equipmentEntity.hasPartParentUnit)
		{
			return;
		}
		string socket = equipmentEntity.partParentUnit.socket;
		if (socket == "equipment_left")
		{
			keyframe.syncLeftEquipment = true;
		}
		else if (socket == "equipment_right")
		{
			keyframe.syncRightEquipment = true;
		}
	}

	/// <summary>
	/// Writes a pose back to mechs only, and only when the joint count equals the current bone
	/// count; otherwise it returns silently.
	/// </summary>
	private static void ApplyUnitPose(CombatEntity unitCombat, ReplayKeyframeUnitPose keyframe)
	{
		if (unitCombat == null || unitCombat.isDestroyed || !unitCombat.hasMechAnimationView)
		{
			return;
		}
		CombatMechAnimationView view = unitCombat.mechAnimationView.view;
		UnitVisualManager unitVisualManager = ((view != null) ? view.visual : null);
		if (unitVisualManager == null || unitVisualManager.recordedBones == null)
		{
			Debug.LogWarning("Failed to record pose of unit " + IDUtility.ToLog(unitCombat) + ": no visual manager or no list of recorded bones");
			return;
		}
		ReplayKeyframeUnitJoint[] joints = keyframe.joints;
		List<Transform> recordedBones = unitVisualManager.recordedBones;
		int count = recordedBones.Count;
		if (keyframe.joints == null || keyframe.joints.Length != count)
		{
			return;
		}
		for (int i = 0; i < count; i++)
		{
			Transform transform = recordedBones[i];
			ReplayKeyframeUnitJoint replayKeyframeUnitJoint = joints[i];
			transform.localPosition = replayKeyframeUnitJoint.position;
			transform.localRotation = replayKeyframeUnitJoint.rotation;
		}
	}

	/// <summary>
	/// Records the time and socket of a destroyed part on a recorded unit.
	/// </summary>
	public static void OnUnitSocketDestruction(CombatEntity unitCombat, EquipmentEntity part)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (part == null || !part.isPart || !part.hasPartParentUnit)
		{
			return;
		}
		if (units == null || units.Count == 0)
		{
			return;
		}
		if (unitCombat == null || unitCombat.isDestroyed || !unitCombat.hasPosition || !unitCombat.hasRotation)
		{
			Debug.LogWarning("OnUnitSocketDestruction | Failed with " + IDUtility.ToLog(unitCombat) + " - entity is null or lacks expected components");
			return;
		}
		int id = unitCombat.id.id;
		if (!units.ContainsKey(id))
		{
			Debug.LogWarning("OnUnitSocketDestruction | Failed with " + IDUtility.ToLog(unitCombat) + " - no such ID found");
			return;
		}
		ReplayUnit replayUnit = units[id];
		float simulationTime = GetSimulationTime();
		string socket = part.partParentUnit.socket;
		replayUnit.keyframesDestructions.Add(new ReplayKeyframeUnitSocketDestruction
		{
			time = simulationTime,
			socket = socket
		});
	}

	/// <summary>
	/// Keeps only the latest hide time and the latest reveal time, since each call overwrites the
	/// previous one of its kind.
	/// </summary>
	public static void OnUnitVisibilityChange(CombatEntity unitCombat)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (units == null || units.Count == 0)
		{
			return;
		}
		if (unitCombat == null || unitCombat.isDestroyed)
		{
			Debug.LogWarning("OnUnitVisibilityChange | Failed with " + IDUtility.ToLog(unitCombat) + " - entity is null or lacks expected components");
			return;
		}
		int id = unitCombat.id.id;
		if (!units.ContainsKey(id))
		{
			Debug.LogWarning("OnUnitVisibilityChange | Failed with " + IDUtility.ToLog(unitCombat) + " - no such ID found");
			return;
		}
		ReplayUnit replayUnit = units[id];
		float simulationTime = GetSimulationTime();
		if (unitCombat.isHidden)
		{
			replayUnit.keyframeHidden = new ReplayKeyframe
			{
				time = simulationTime
			};
		}
		else
		{
			replayUnit.keyframeReveal = new ReplayKeyframe
			{
				time = simulationTime
			};
		}
	}

	/// <summary>
	/// Stores every weapon light event with all its parameters, for playback matching by socket.
	/// </summary>
	public static void OnUnitLightWeapon(CombatEntity unitCombat, string socket, Transform firingTransform, Color color, float intensity, float durationBuildup, float durationStable, float durationFade, float positionOffset)
	{
		ReplayUnit replayUnit = TryGetUnitTrack(unitCombat);
		if (replayUnit != null)
		{
			float simulationTime = GetSimulationTime();
			replayUnit.keyframesLightsWeapons.Add(new ReplayKeyframeUnitLight
			{
				time = simulationTime,
				socket = socket,
				firingTransform = firingTransform,
				color = color,
				intensity = intensity,
				durationBuildup = durationBuildup,
				durationStable = durationStable,
				durationFade = durationFade,
				positionOffset = positionOffset
			});
		}
	}

	/// <summary>
	/// Reaction keyframes are replayed by taking the latest one at or before the requested time.
	/// </summary>
	public static void OnUnitLightReaction(CombatEntity unitCombat)
	{
		ReplayUnit replayUnit = TryGetUnitTrack(unitCombat);
		if (replayUnit != null)
		{
			float simulationTime = GetSimulationTime();
			replayUnit.keyframesLightsReactions.Add(new ReplayKeyframe
			{
				time = simulationTime
			});
		}
	}

	/// <summary>
	/// Records a sliding keyframe holding only its time.
	/// </summary>
	public static void OnUnitSliding(CombatEntity unitCombat, bool sliding)
	{
		ReplayUnit replayUnit = TryGetUnitTrack(unitCombat);
		if (replayUnit != null)
		{
			float simulationTime = GetSimulationTime();
			replayUnit.keyframesEffectSliding.Add(new ReplayKeyframe
			{
				time = simulationTime
			});
		}
	}

	/// <summary>
	/// The first update for an index creates its block and records both an activation keyframe and
	/// a transform keyframe. After that, activation keyframes are written only when the state
	/// flips, and transforms only once the block's own sampleInterval has passed.
	/// </summary>
	public static void OnUnitAdvParticleUpdate(CombatEntity unitCombat, int index, bool active, Vector3 position, Quaternion rotation)
	{
		ReplayUnit replayUnit = TryGetUnitTrack(unitCombat);
		if (replayUnit == null)
		{
			return;
		}
		float simulationTime = GetSimulationTime();
		bool blockCreated = false;
		if (!replayUnit.advParticleSystems.ContainsKey(index))
		{
			replayUnit.advParticleSystems.Add(index, new ReplayAdvancedParticleBlock
			{
				index = index
			});
			blockCreated = true;
		}
		ReplayAdvancedParticleBlock replayAdvancedParticleBlock = replayUnit.advParticleSystems[index];
		if (blockCreated || replayAdvancedParticleBlock.activeLast != active)
		{
			replayAdvancedParticleBlock.activeLast = active;
			replayAdvancedParticleBlock.keyframesActivation.Add(new ReplayKeyframeActivation
			{
				time = simulationTime,
				active = active
			});
		}
		if (blockCreated || simulationTime - replayAdvancedParticleBlock.timeRecordedLast >= replayAdvancedParticleBlock.sampleInterval)
		{
			replayAdvancedParticleBlock.timeRecordedLast = simulationTime;
			replayAdvancedParticleBlock.keyframesTransform.Add(new ReplayKeyframeTransform
			{
				time = simulationTime,
				position = position,
				rotation = rotation
			});
		}
	}

	/// <summary>
	/// Shared guard for the unit hooks. Returns null while not recording, for a missing, destroyed
	/// or non-unit entity, or for an ID without a track.
	/// </summary>
	private static ReplayUnit TryGetUnitTrack(CombatEntity unitCombat)
	{
		if (!recordingAllowed)
		{
			return null;
		}
		if (unitCombat == null || unitCombat.isDestroyed || !unitCombat.isUnitTag)
		{
			Debug.LogWarning("Can't record data for unit " + IDUtility.ToLog(unitCombat) + " - entity is null");
			return null;
		}
		int id = unitCombat.id.id;
		if (!units.ContainsKey(id))
		{
			Debug.LogWarning("Can't record data for unit " + IDUtility.ToLog(unitCombat) + " - no such ID found");
			return null;
		}
		return units[id];
	}

	public static void OnUIPopupText(CombatEntity unitCombat, string animKey, float value, string format)
	{
		if (!recordingAllowed || unitCombat == null || unitCombat.isDestroyed || !unitCombat.isUnitTag)
		{
			return;
		}
		// Recording stops once the list holds more than uiPopupLimit entries, so with the default
		// 200 the list can reach 201.
		if (ui.keyframesPopupsText.Count > uiPopupLimit)
		{
			return;
		}
		float simulationTime = GetSimulationTime();
		ui.keyframesPopupsText.Add(new ReplayKeyframePopupText
		{
			time = simulationTime,
			unitCombatID = unitCombat.id.id,
			animKey = animKey,
			value = value,
			format = format
		});
	}

	public static void OnUIPopup(Vector3 position, string animKey, bool anchored)
	{
		if (recordingAllowed)
		{
			if (ui.keyframesPopups.Count > uiPopupLimit)
			{
				return;
			}
			float simulationTime = GetSimulationTime();
			ui.keyframesPopups.Add(new ReplayKeyframePopup
			{
				time = simulationTime,
				position = position,
				animKey = animKey,
				anchored = anchored
			});
		}
	}

	/// <summary>
	/// Damage keyframes are appended in simulation-time order. The point index is also kept for the
	/// spot list built at the end of the turn.
	/// </summary>
	public static void OnLevelDamageChange(int index, float value)
	{
		if (!recordingAllowed)
		{
			return;
		}
		float simulationTime = GetSimulationTime();
		level.keyframesDamage.Add(new ReplayKeyframeLevelDamage
		{
			time = simulationTime,
			index = index,
			value = value
		});
		if (!level.modifiedPointIndexes.Contains(index))
		{
			level.modifiedPointIndexes.Add(index);
		}
	}

	public static void OnLevelInteriorReveal(int index)
	{
		// Only the first reveal of each point is recorded.
		if (!recordingAllowed || level.keyframesInteriorReveal.ContainsKey(index))
		{
			return;
		}
		float simulationTime = GetSimulationTime();
		level.keyframesInteriorReveal.Add(index, new ReplayKeyframeLevelInteriorReveal
		{
			time = simulationTime,
			index = index
		});
		if (!level.modifiedPointIndexes.Contains(index))
		{
			level.modifiedPointIndexes.Add(index);
		}
	}

	/// <summary>
	/// Captures the integrity of every non-empty point below 1. Undamaged and empty points are left
	/// out.
	/// </summary>
	private static void RecordLevelDamageSnapshots(List<ReplaySnapshotLevelDamage> snapshots)
	{
		List<AreaVolumePoint> points = CombatSceneHelper.ins.areaManager.points;
		snapshots.Clear();
		for (int i = 0; i < points.Count; i++)
		{
			AreaVolumePoint areaVolumePoint = points[i];
			if (areaVolumePoint.pointState != AreaVolumePointState.Empty)
			{
				float integrity = areaVolumePoint.integrity;
				if (!(integrity >= 1f))
				{
					snapshots.Add(new ReplaySnapshotLevelDamage
					{
						index = i,
						value = integrity
					});
				}
			}
		}
	}

	/// <summary>
	/// Resets every non-empty point to full integrity before applying the snapshot, so applying it
	/// also undoes any damage from later in the turn.
	/// </summary>
	private static void ApplyLevelDamageSnapshots(List<ReplaySnapshotLevelDamage> snapshots, bool applyShaderProperties)
	{
		AreaManager areaManager = CombatSceneHelper.ins.areaManager;
		List<AreaVolumePoint> points = areaManager.points;
		for (int i = 0; i < points.Count; i++)
		{
			AreaVolumePoint areaVolumePoint = points[i];
			if (areaVolumePoint.pointState != AreaVolumePointState.Empty)
			{
				areaVolumePoint.pointState = AreaVolumePointState.Full;
				areaVolumePoint.integrity = 1f;
				areaVolumePoint.integrityForDestructionAnimation = 1f;
			}
		}
		for (int j = 0; j < snapshots.Count; j++)
		{
			ReplaySnapshotLevelDamage replaySnapshotLevelDamage = snapshots[j];
			AreaVolumePoint areaVolumePoint = points[replaySnapshotLevelDamage.index];
			areaVolumePoint.integrity = replaySnapshotLevelDamage.value;
			if (areaVolumePoint.destructible && !areaVolumePoint.indestructibleIndirect && !(areaVolumePoint.integrity > 0f))
			{
				areaVolumePoint.pointState = AreaVolumePointState.FullDestroyed;
				areaVolumePoint.integrityForDestructionAnimation = 0f;
			}
		}
		if (applyShaderProperties)
		{
			areaManager.ApplyShaderPropertiesEverywhere();
		}
	}

	public static void OnLevelPropDestruction(int indexPoint, int indexPlacement)
	{
		if (recordingAllowed)
		{
			float simulationTime = GetSimulationTime();
			levelPropDestructions.Add(new ReplayKeyframePropDestruction
			{
				time = simulationTime,
				point = indexPoint,
				placement = indexPlacement
			});
		}
	}

	/// <summary>
	/// Stores one pod time per recorded unit; a later call overwrites it.
	/// </summary>
	public static void OnPilotPod(CombatEntity unitCombat)
	{
		if (!recordingAllowed)
		{
			return;
		}
		if (units == null || units.Count == 0)
		{
			return;
		}
		if (unitCombat == null)
		{
			Debug.LogWarning("OnPilotEject | Failed with " + IDUtility.ToLog(unitCombat) + " - entity is null or lacks expected components");
			return;
		}
		int id = unitCombat.id.id;
		if (!units.ContainsKey(id))
		{
			Debug.LogWarning("OnPilotEject | Failed with " + IDUtility.ToLog(unitCombat) + " - no such ID found");
			return;
		}
		CombatMechAnimationView view = unitCombat.mechAnimationView.view;
		ReplayUnit replayUnit = units[id];
		float simulationTime = GetSimulationTime();
		replayUnit.keyFramePilotPod = new ReplayKeyframe
		{
			time = simulationTime
		};
	}

	/// <summary>
	/// The first call for a structure index creates its track with one keyframe and the set of spot
	/// indexes of the given points. areaVolumePoints must not be null on that call.
	/// </summary>
	public static void OnSimulatedStructures(int index, Vector3 pos, Quaternion rot, Vector3 initialPosition = default(Vector3), List<AreaVolumePoint> areaVolumePoints = null)
	{
		if (recordingAllowed)
		{
			float simulationTime = GetSimulationTime();
			if (level.simulatedStructures.Count == 0 || !level.simulatedStructures.Select((ReplayEntitySimulatedStructure info) => info.index).Contains(index))
			{
				List<ReplayKeyframeTransform> keyframes = new List<ReplayKeyframeTransform>
				{
					new ReplayKeyframeTransform
					{
						time = simulationTime,
						position = pos,
						rotation = rot
					}
				};
				HashSet<int> spotIndexes = new HashSet<int>();
				foreach (AreaVolumePoint areaVolumePoint in areaVolumePoints)
				{
					if (!spotIndexes.Contains(areaVolumePoint.spotIndex))
					{
						spotIndexes.Add(areaVolumePoint.spotIndex);
					}
				}
				level.simulatedStructures.Add(new ReplayEntitySimulatedStructure
				{
					timeStart = simulationTime,
					index = index,
					timeRecordedLast = simulationTime,
					initialPosition = initialPosition,
					points = spotIndexes,
					keyframesTransform = keyframes
				});
				return;
			}
			int structureIndex = level.simulatedStructures.FindIndex((ReplayEntitySimulatedStructure structure) => structure.index.Equals(index));
			// Existing structures are sampled at most every 0.1 seconds.
			if (!(simulationTime - level.simulatedStructures[structureIndex].timeRecordedLast < 0.1f))
			{
				level.simulatedStructures[structureIndex].timeRecordedLast = simulationTime;
				level.simulatedStructures[structureIndex].keyframesTransform.Add(new ReplayKeyframeTransform
				{
					time = simulationTime,
					position = pos,
					rotation = rot
				});
			}
		}
	}

	public static void OnSimulatedStructuresEnd(int id)
	{
		if (!recordingAllowed)
		{
			return;
		}
		// Expects a structure with this index. FindIndex returns -1 otherwise, and the indexer
		// then throws.
		int index = level.simulatedStructures.FindIndex((ReplayEntitySimulatedStructure structure) => structure.index.Equals(id));
		level.simulatedStructures[index].timeEnd = GetSimulationTime();
	}

	/// <summary>
	/// Puts every simulated structure's helper entities back at the initial position with identity
	/// rotation.
	/// </summary>
	private static void ApplyLevelSimulatedSturcture()
	{
		if (level.simulatedStructures == null)
		{
			return;
		}
		AreaManager areaManager = CombatSceneHelper.ins.areaManager;
		_ = areaManager.points;
		Unity.Entities.EntityManager entityManager = Unity.Entities.World.DefaultGameObjectInjectionWorld.EntityManager;
		foreach (ReplayEntitySimulatedStructure simulatedStructure in level.simulatedStructures)
		{
			foreach (int point in simulatedStructure.points)
			{
				if (!UtilityMath.IsValidIndex(point, areaManager.points))
				{
					continue;
				}
				AreaVolumePoint areaVolumePoint = areaManager.points[point];
				if (areaVolumePoint.simulatedHelper != null)
				{
					entityManager.SetComponentData(areaVolumePoint.simulatedHelper.entityRoot, new Unity.Transforms.Translation
					{
						Value = simulatedStructure.initialPosition
					});
					entityManager.SetComponentData(areaVolumePoint.simulatedHelper.entityRoot, new Unity.Transforms.Rotation
					{
						Value = Quaternion.identity
					});
				}
			}
		}
	}

	private static List<CombatEntity> GetProjectiles()
	{
		CombatContext combat = Contexts.sharedInstance.combat;
		if (projectileGroup == null)
		{
			// Matches entities that have a position, a projectile subsystem link and an asset key,
			// and are neither destroyed nor at their destruction position.
			projectileGroup = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.Position, CombatMatcher.DataLinkSubsystemProjectile, CombatMatcher.AssetKey).NoneOf(CombatMatcher.Destroyed, CombatMatcher.ProjectileDestructionPosition));
		}
		// Fills the shared projectileBuffer, so each call replaces the list returned by the
		// previous one.
		return projectileGroup.GetEntities(projectileBuffer);
	}

	private static void ReturnPooledVisuals()
	{
		// Attached projectile instances are returned first, then
		// AssetPoolUtility.ReturnAllInstances runs.
		int returnedCount = 0;
		foreach (CombatEntity projectile in GetProjectiles())
		{
			AssetPoolUtility.ReturnAttachedInstance(projectile);
			returnedCount++;
		}
		AssetPoolUtility.ReturnAllInstances();
	}

	private static void ForceAnimationUpdate()
	{
		MechAnimationSystem.UpdateAnimationsForAll(1f);
	}

	/// <summary>
	/// These properties read and write MechAnimationSystem's static flags directly.
	/// </summary>
	public static bool areAnimatorsUpdatedInMain
	{
		get
		{
			return MechAnimationSystem.animatorUpdateMain;
		}
		set
		{
			MechAnimationSystem.animatorUpdateMain = value;
		}
	}

	public static bool areAnimatorsUpdatedInLate
	{
		get
		{
			return MechAnimationSystem.animatorUpdateLate;
		}
		set
		{
			MechAnimationSystem.animatorUpdateLate = value;
		}
	}

	public static bool unconditionalLateUpdate
	{
		get
		{
			return MechAnimationSystem.lateExecuteUnconditional;
		}
		set
		{
			MechAnimationSystem.lateExecuteUnconditional = value;
		}
	}

	public static bool logAssets = false;

	/// <summary>
	/// Enables the joint debug lines drawn in ApplyTime for the bone at poseJointIndex.
	/// </summary>
	public static bool poseJointDisplay = true;

	public static int poseJointIndex = 0;

	public static float poseJointDisplayDuration = 0f;

	/// <summary>
	/// Lerp and Slerp blend; any other value steps between pose keyframes.
	/// </summary>
	public static PoseAnimationMode poseAnimationMode = PoseAnimationMode.Lerp;

	public static ReplayAutoplayMode autoplayMode = ReplayAutoplayMode.Repeat;

	/// <summary>
	/// True only between OnExecutionStart and OnExecutionEnd; every recording hook checks it first.
	/// </summary>
	private static bool recordingAllowed = false;

	private static bool activationAllowed = false;

	/// <summary>
	/// Current replay state, updated by SetReplayActive and reported by IsReplayActive.
	/// </summary>
	public static bool activeLast = false;

	public static bool experimentalUpdate = false;

	public static bool conservativeResimulation = true;

	/// <summary>
	/// Set when a replay activates, cleared by manual time setting or by Once mode at the end.
	/// </summary>
	public static bool playbackActive = false;

	/// <summary>
	/// Update clamps the target to 0..1 and eases the current speed toward it.
	/// </summary>
	public static float playbackSpeedTarget = 0f;

	public static float playbackSpeedCurrent = 1f;

	public static bool playbackForward = true;

	/// <summary>
	/// Local replay time, kept within 0..5 by every setter.
	/// </summary>
	public static float previewTime = 0f;

	/// <summary>
	/// Raised or lowered together with the derived intervals by UpdateSamplingFrequency.
	/// </summary>
	public static float baseSamplingInterval = 0.1f;

	public static float beamSamplingInterval = 0.1f;

	public static float projectileSamplingIntervalSimple = 0.2f;

	public static float projectileSamplingIntervalGuided = 0.1f;

	public static float unitSamplingInterval = 0.1f;

	/// <summary>
	/// Seconds over which a destroyed level point fades during playback; 0 or less shows it
	/// destroyed at once.
	/// </summary>
	public static float levelDestructionDuration = 0.5f;

	/// <summary>
	/// Standalone tracks live in a list, while projectile and beam tracks are keyed by entity ID.
	/// </summary>
	public static List<ReplayEntityAssetStandalone> assetsStandalone = new List<ReplayEntityAssetStandalone>();

	public static Dictionary<int, ReplayEntityAssetProjectile> assetsProjectiles = new Dictionary<int, ReplayEntityAssetProjectile>();

	public static Dictionary<int, ReplayEntityAssetBeam> assetsBeams = new Dictionary<int, ReplayEntityAssetBeam>();

	/// <summary>
	/// Unit tracks keyed by combat entity ID, rebuilt at each OnExecutionStart.
	/// </summary>
	public static Dictionary<int, ReplayUnit> units = new Dictionary<int, ReplayUnit>();

	public static ReplayLevelState level = new ReplayLevelState();

	public static ReplayUIState ui = new ReplayUIState();

	public static List<ReplayKeyframePropDestruction> levelPropDestructions = new List<ReplayKeyframePropDestruction>();

	/// <summary>
	/// Upper bound checked by both popup hooks.
	/// </summary>
	public static int uiPopupLimit = 200;

	/// <summary>
	/// Scratch list for pruning, holding list indexes or dictionary keys depending on the pass.
	/// </summary>
	private static List<int> indexesToRemove = new List<int>();

	/// <summary>
	/// Last applied local time. -1 means nothing has been applied yet, so the first time check
	/// always fails.
	/// </summary>
	private static float timeAppliedLast = -1f;

	private static readonly int shaderID_TimeSimulation = Shader.PropertyToID("_TimeSimulation");

	/// <summary>
	/// Scratch list reused by each asset pass in ApplyTime.
	/// </summary>
	private static List<ReplayEntityAsset> assetTracksActive = new List<ReplayEntityAsset>();

	private static List<CombatEntity> projectileBuffer = new List<CombatEntity>();
}
