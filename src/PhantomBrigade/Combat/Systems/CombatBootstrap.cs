/*
 * Sets up combat state when combat is enabled and winds it down when it is disabled. Enable
 * switches audio, input, camera, UI views and postprocessing to combat. It then either loads
 * simulation state from a save in progress or resets time to turn zero, seeds shared stats, input
 * state and lighting, and raises CombatContextEnabled. Disable closes combat UI, stops combat
 * audio unless a load is under way, and leaves the CombatMain input context that Enable entered.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatBootstrap : ISystem, IDisableSystem, IEnableSystem
	{
		public void Enable()
		{
			Debug.LogWarning("Combat game state enabled");
			CombatTriggerListener.ResetListenerLookup();
			DataHelperLoading.CancelDelayedAudioOverworld();
			AudioUtility.CreateAudioEvent("stop_all");
			AudioUtility.CreateAudioEvent("time_scrub");
			InputHelper.EnterInputContext("CombatMain");
			GameCameraSystem.SetContext("CombatMain");
			CombatSceneHelper.SetActive(true);
			CIViewInternalBuildInfo.ins.RefreshPosition();
			CIViewOverworldNav.ins.TryExit(null);
			CIViewOverworldInternalTools.ins.TryExit(null);
			CIViewOverworldRoot.ins.TryExit(null);
			CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Combat);
			CIViewPauseRoot.ins.RefreshInputText("combat_general");
			CIViewCombatEventLog.ins.LogClear();
			ProjectileUtility.OnCombatStart();
			CIViewOverlayButtons.ins.SetPosition(CIViewOverlayButtons.Position.Corner);
			CIViewOverlayButtons.ins.TryEntry();
			CIViewCombatPopups.ins.TryEntry();
			GameContext game = Contexts.sharedInstance.game;
			CombatContext combat = Contexts.sharedInstance.combat;
			PersistentContext persistent = Contexts.sharedInstance.persistent;
			InputContext input = Contexts.sharedInstance.input;
			// The area is looked up by the key held in the persistent context. Only its ground
			// height is used here, which falls back to 0 when the area has no atmosphereProc.
			DataContainerCombatArea entry = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.combatAreaKey.s, true);
			PostprocessingHelper.OnStateChange("combat");
			PostprocessingHelper.SetFogProgressionUnscaled(false);
			PostprocessingHelper.SetFogProgressionSpeed(0.2f);
			PostprocessingHelper.SetGroundHeight((entry.atmosphereProc != null) ? entry.atmosphereProc.groundHeight : 0f);
			// While a load is in progress, the saved combat state goes into the ECS in place of
			// the defaults below. Otherwise time starts at turn 0 with simulation time -1 and both
			// time scales at 1.
			if (game.isLoadingInProgress)
			{
				Debug.LogWarning("Bypassing part of standard combat bootstrap due to ongoing loading...");
				DataManagerSave.LoadToECSCombat();
			}
			else
			{
				combat.ReplaceCurrentTurn(0);
				combat.ReplacePredictionTime(0f);
				combat.ReplacePredictionTimeTarget(0f);
				combat.ReplaceTurnLength(DataShortcuts.sim.turnLength);
				combat.ReplaceSimulationTime(-1f);
				combat.ReplaceSimulationDeltaTime(0f);
				combat.ReplaceSimulationTimeScale(1f);
				combat.ReplaceSimulationTargetTime(0f);
				combat.ReplaceSimulationTargetTimeScale(1f);
				combat.ReplaceSimulationStandardTimeScale(DataShortcuts.sim.timeScaleMain);
			}
			// Everything from here on runs on both paths. Shared stats restart with a single
			// duration entry of 0, and the turn length is set from the sim settings again even
			// after a load.
			persistent.ReplaceCombatStatsShared(new Dictionary<string, float>
			{
				{
					"duration",
					0f
				}
			});
			combat.ReplaceTurnLength(DataShortcuts.sim.turnLength);
			// Setting isUpdateReflection is what triggers ReflectionSyncSystem to refresh the
			// sky's reflection.
			combat.isUpdateSettings = true;
			combat.isUpdateReflection = true;
			input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
			input.ReplacePathPaintOrigin(Vector3.zero);
			input.ReplacePathPaintTarget(Vector3.zero);
			input.ReplaceTimeWithoutInput(0f);
			input.ReplaceSelectedDirectionInterpolant(0.5f);
			input.ReplaceCurrentDirectionInterpolant(0.5f);
			input.ReplaceTargetPaintPoint(Vector3.zero);
			UPGEN_LightingCustom_Renderer.SetBoundsAndRadius(0, new Vector3(150f, 150f, 0f), 10000f);
			UPGEN_LightingCustom_Renderer.SetBoundsOpacity(0f);
			CIViewCombatMode.ins.TryEntry();
			GameCameraSystem.RecheckInputState();
			GameCameraSystem.SetMovementSyncEnabled(true);
			GameCameraSystem.ClearTarget();
			TOD_Sky tod_Sky = TOD_Sky.Instance;
			if (tod_Sky != null)
			{
				tod_Sky.Components.Panorama.SetActive(true);
			}
			GameEventUtility.OnEventGeneral(GameEventGeneral.CombatContextEnabled);
		}

		public void Disable()
		{
			Debug.LogWarning("Combat game state disabled");
			CombatReplayHelper.SetReplayActive(false);
			CombatSceneHelper.SetActive(false);
			CombatUIUtility.ClosePrincipalUI();
			CIViewCombatEnd.ins.TryExit(null);
			CIViewCombatPopups.ins.TryExit(null);
			// Skipped during a load, so the audio stop and the overworld audio scheduled after 2
			// seconds only happen on a normal exit from combat.
			if (!Contexts.sharedInstance.game.isLoadingInProgress)
			{
				AudioUtility.CreateAudioSyncUpdate("smoke_strength", 0f);
				AudioUtility.CreateAudioEvent("stop_all");
				DataHelperLoading.ScheduleDelayedAudioOverworld(2f);
			}
			InputHelper.ExitInputContext("CombatMain");
			GameEventUtility.OnEventGeneral(GameEventGeneral.CombatContextDisabled);
		}
	}
}
