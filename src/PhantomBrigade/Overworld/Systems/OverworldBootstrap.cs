/*
 * Enters and leaves the overworld game state. Enable immediately configures physics, input,
 * camera, audio, simulation time and the first UI views. It then runs EnableLate either at once,
 * while loading or resolving combat, or after a delay through the "stateEntry" coroutine.
 * EnableLate selects and focuses the player base, enters the remaining views and, unless a
 * cutscene is running, turns on world visuals and raises the enabled event. Disable resets Unity
 * time and exits views and input, then hides the scene either at once while loading or after a
 * fade and the same delay. The two visuals methods are static and need no instance.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldBootstrap : IEnableSystem, IDisableSystem
    {
        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;

        public OverworldBootstrap(Contexts contexts)
        {
            overworld = contexts.overworld;
            persistent = contexts.persistent;
        }

        public void Enable()
        {
            // EnableLate reads this flag again, since it may run later, after the value has
            // changed.
            bool combatResolveActive = persistent.hasCombatResolved;

            Debug.Log($"Overworld bootstrap / Enable | Combat resolved: {combatResolveActive}");

            Physics.autoSimulation = true;
            Physics.autoSyncTransforms = true;
            InputHelper.EnterInputContext("OverworldMain");
            GameCameraSystem.SetContext("OverworldMain");
            GameCameraSystem.SetContext("OverworldMain");

            // Update audio

            AudioUtility.CreateAudioSyncUpdate("smoke_strength", 0f);

            // Reset simulation timekeeping including negative time accumulation from escalation previews during base entry

            if (overworld.hasSimulationTimeScale)
            {
                overworld.ReplaceSimulationTimeScale(combatResolveActive ? 0f : overworld.simulationTimeScale.f);  // start with paused time during combat resolve to prevent evac popups - cutscene context reenable unfreezes time anyway
            }

            if (overworld.hasSimulationTime)
            {
                // Replacing SimulationTime with its own value re-triggers collectors on it, such
                // as the battle site systems, without advancing time.
                overworld.ReplaceSimulationTime(overworld.simulationTime.f);
            }

            // Show overworld window

            CIViewInternalBuildInfo.ins.RefreshPosition();

            CIViewOverworldRoot.ins.TryEntry();
            CIViewOverworldRoot.ins.RecheckUIVisibility();
            CIViewOverworldNav.ins.TryEntry();
            CIViewOverworldNav.OnWorldEntry();

            CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Overworld);

            CIViewPauseRoot.ins.RefreshInputText("overworld_general");
            CIViewOverworldProcess.ins.OnDetailsClosed();
            CIViewOverworldState.ins.TryEntry();

            var overworldEntity = IDUtility.playerBaseOverworld;
            if (overworldEntity != null)
            {
                CIViewOverworldOverlays.ins.OnEntityChange(overworldEntity);
            }

            // Loading and combat resolution skip the delay, so late setup and visuals happen in
            // this same call.
            if (Contexts.sharedInstance.game.isLoadingInProgress || combatResolveActive)
            {
                Debug.LogWarning("Bypassing delay in overworld state enabling due to ongoing loading or resolved combat...");
                EnableLate();
            }
            else
            {
                // Named "stateEntry" so EnableDelay can clear its own entry before calling
                // EnableLate.
                SceneCoroutineRunner.StartCoroutine("stateEntry", EnableDelay());
            }

            if (overworld.isBaseAbilitiesUnlockedRefresh)
            {
                // Setting the flag false then true removes and re-adds it, so systems reacting to
                // the flag run again even though it was already set.
                overworld.isBaseAbilitiesUnlockedRefresh = false;
                overworld.isBaseAbilitiesUnlockedRefresh = true;
            }

            if (overworld.isBaseAbilitiesAvailableRefresh)
            {
                overworld.isBaseAbilitiesAvailableRefresh = false;
                overworld.isBaseAbilitiesAvailableRefresh = true;
            }

            ScenarioUtility.UpdateIsolines();
        }

        private IEnumerator EnableDelay()
        {
            yield return new WaitForSecondsRealtimeCustom(DataShortcuts.sim.stateChangeDelay);
            SceneCoroutineRunner.ClearExistingCoroutine("stateEntry");
            EnableLate();
        }
        
        private void EnableLate()
        {
            bool combatResolveActive = persistent.hasCombatResolved;

            Debug.Log($"Overworld bootstrap / EnableLate | Combat resolved: {combatResolveActive}");
            
            // The selection and camera focus need the base's overworld entity; without it, both
            // are skipped and the rest of the setup still runs.
            if (IDUtility.playerBaseOverworld != null)
            {
                overworld.ReplaceSelectedEntity(IDUtility.playerBaseOverworld.id.id);
                overworld.ReplaceCameraFocusRequest(IDUtility.playerBaseOverworld.position.v);
            }

            GameCameraSystem.RecheckInputState();
            GameCameraSystem.SetMovementSyncEnabled(true);

            CIViewOverworldProcess.ins.OnOverworldEntry();
            CIViewOverworldOverlays.ins.TryEntry();
            CIViewOverworldPopups.ins.TryEntry();
            CIViewOverworldHotbar.ins.TryEntry();
            CIViewOverworldRoster.ins.TryEntry();

            // An early return here skips vector lines, world UI, the readiness flag, visuals and
            // the OverworldContextEnabled event.
            if (Contexts.sharedInstance.game.isCutsceneInProgress)
            {
                // Basic setup only because cutscene context will deal with the vector line stuff etc.
                return;
            }

            CIHelperVectorLinesWorld.SetVisible(true);
            WorldUIOverworld.SetActive(true);
            WorldUIOverworld.OnProvinceAtWarChanged();

            // Save in case the state is going to be changed later on
            if (!CIViewDebriefingSalvage.ins.IsEntered())
            {
                // The readiness flag is set only when the debriefing salvage view is not entered.
                persistent.isPlayerCombatReadinessChecked = true;
            }

            // Enable visuals

            EnableVisuals();
            UtilityCameraLinker.OnShadowDistanceChange(DataShortcuts.cam.shadowDistanceOverworld, DataShortcuts.cam.shadowOffsetOverworld);

            GameEventUtility.OnEventGeneral(GameEventGeneral.OverworldContextEnabled);
        }

        public void Disable()
        {
            // Restores a time scale of 1 and a fixed step of 0.02 s (50 Hz), undoing any overworld
            // time changes.
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            CIViewDebriefingSalvage.ins.TryExit();

            CIViewOverworldNav.OnWorldExit();
            CIViewOverworldLog.ins.TryExit();
            CIViewOverworldSelectionInfo.ins.TryExit();
            CIViewOverworldProcess.ins.TryExit();
            CIHelperVectorLinesWorld.SetVisible(false);
            WorldUIOverworld.SetActive(false);
            CIViewOverworldPopups.ins.TryExit();
            CIViewOverworldOverlays.ins.TryExit();
            CIViewOverworldEvent.ins.TryExit();
            CIViewOverworldRestart.ins.TryExit();
            CIViewOverworldLoot.ins.TryExit();
            CIViewOverworldHotbar.ins.TryExit();
            CIViewOverworldState.ins.TryExit();
            CIViewOverworldRoster.ins.TryExit();
            CIViewOverworldWarEnd.ins.TryExit();
            InputHelper.ExitInputContext("OverworldMain");

            if (Contexts.sharedInstance.game.isLoadingInProgress)
            {
                Debug.LogWarning("Bypassing delay in overworld state disabling due to ongoing loading...");
                DisableVisuals();
            }
            else
            {
                // Named "stateExit"; DisableDelay clears it before hiding the scene.
                SceneCoroutineRunner.StartCoroutine("stateExit", DisableDelay());
            }

            GameEventUtility.OnEventGeneral(GameEventGeneral.OverworldContextDisabled);
        }

        private IEnumerator DisableDelay()
        {
            // Fade and blackout are turned on before the wait; EnableVisuals turns them off on the
            // next entry.
            PostprocessingHelper.SetFadeAndBlackoutActive(true);
            yield return new WaitForSecondsRealtimeCustom(DataShortcuts.sim.stateChangeDelay);
            SceneCoroutineRunner.ClearExistingCoroutine("stateExit");
            DisableVisuals();
        }
        
        public static void EnableVisuals()
        {
            OverworldSceneHelper.SetActive(true);
            OverworldSceneHelper.ins.SetProvinceLayerActive(true);

            PostprocessingHelper.OnStateChange("overworld");
            PostprocessingHelper.SetOutlineTarget(1f);
            PostprocessingHelper.SetFadeAndBlackoutActive(false);

            PostprocessingHelper.SetFogProgressionUnscaled(false);
            PostprocessingHelper.SetFogProgressionSpeed(0.2f);
            PostprocessingHelper.SetFogTarget(0.3334f, true);
            PostprocessingHelper.SetFogTargetVirtual(0f, true);

            // Defaults to hour 6 when no time of day is stored.
            float timeOfDay = Contexts.sharedInstance.overworld.hasTimeOfDay ? Contexts.sharedInstance.overworld.timeOfDay.f : 6f;
            Contexts.sharedInstance.overworld.ReplaceTimeOfDay(timeOfDay);
            // Set one below the current time so the last-rendered value differs from the current
            // one.
            Contexts.sharedInstance.overworld.ReplaceTimeOfDayRenderedLast(timeOfDay - 1);

            WeatherManager.OnGameStateChange("overworld");

            OverworldSceneHelper.ins.SetOverworldVFXActive(true);

            Shader.SetGlobalFloat("_MechOverheadLightIntensity", 0.25f);
            GameCursorSystem.OnOverworldEntry();

            RenderSettings.ambientMode = AmbientMode.Skybox;

            // The ambient mode is switched to skybox first; then, if the sky instance exists, its
            // panorama is hidden, ambient and reflection are refreshed, and its light is enabled.
            TOD_Sky sky = TOD_Sky.Instance;
            if (sky != null)
            {
                sky.Components.Panorama.SetActive(false);
                sky.UpdateAmbient();
                sky.UpdateReflection();
                sky.Components.Light.gameObject.SetActive(true);
            }
        }

        public static void DisableVisuals()
        {
            // Only the scene helper is deactivated; postprocessing, fog and sky settings are left
            // as they were.
            OverworldSceneHelper.SetActive(false);
        }
    }
}
