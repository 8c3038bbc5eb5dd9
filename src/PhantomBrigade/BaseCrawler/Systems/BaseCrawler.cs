/*
 * Enters and leaves the base game state. BaseCrawlerSystems groups the bootstrap with time, base
 * level and escalation systems. On Enable, the bootstrap turns on automatic physics, sets
 * overworld simulation time scale to zero, moves input to the BaseMain context and may apply a
 * biome. After a delay, or at once while loading, EnableLate turns on base visuals, camera
 * settings, post-processing, weather and the sky. Disable fades out and leaves BaseMain at once.
 * It then hides the base and equipment visuals after the same kind of delay.
 */
using System.Collections;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Functions;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Systems;

using System;
using Random = UnityEngine.Random;

namespace PhantomBrigade.BaseCrawler.Systems
{
    public class BaseCrawlerBootstrap: IInitializeSystem, IEnableSystem, IDisableSystem
    {
        /// <summary>
        /// contexts is not stored. Enable reads Contexts.sharedInstance instead.
        /// </summary>
        public BaseCrawlerBootstrap(Contexts contexts)
        {
        }

        public void Initialize()
        {
        }

        public void Enable()
        {
            Physics.autoSimulation = true;
            Physics.autoSyncTransforms = true;
            
            Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);

            // If the tutorial context is active, it is exited before BaseMain is entered and
            // entered again afterwards, so it is entered after BaseMain.
            bool inputDisableTutorial = InputHelper.IsInputAvailableInContext("SharedTutorial", true);

            if (inputDisableTutorial)
            {
                InputHelper.ExitInputContext("SharedTutorial");
            }

            InputHelper.EnterInputContext("BaseMain");
            
            if (inputDisableTutorial)
            {
                InputHelper.EnterInputContext("SharedTutorial");
            }

            // While loading, the delay is skipped and EnableLate runs in the same call.
            if (Contexts.sharedInstance.game.isLoadingInProgress)
            {
                Debug.LogWarning("Bypassing delay in base state enabling due to ongoing loading...");
                EnableLate();
            }
            else
            {
                // Started under the key "stateEntry". EnableDelay clears that key itself when the
                // wait ends, then runs EnableLate.
                SceneCoroutineRunner.StartCoroutine("stateEntry", EnableDelay());
            }

            CIViewOverworldRoot.ins.RecheckUIVisibility();
            CIViewOverworldProcess.ins.OnDetailsClosed();
            CIViewPauseRoot.ins.RefreshInputText("base_general");
            
            // The biome is applied only when no combat is incoming. A missing scene helper,
            // material helper or biome entry skips it without error.
            if (!Contexts.sharedInstance.persistent.isCombatIncoming)
            {
                var sceneHelper = CombatSceneHelper.ins;
                if (sceneHelper != null)
                {
                    var materialHelper = sceneHelper.materialHelper;
                    if (materialHelper != null)
                    {
                        DataContainerCombatBiome dataBiome = DataMultiLinker<DataContainerCombatBiome>.GetEntry("mossy_neutral", false);
                        if (dataBiome != null)
                        {
                            materialHelper.ApplyBiome(dataBiome, true);
                        }
                    }
                }
            }
            
            ScenarioUtility.UpdateIsolines();
        }

        IEnumerator EnableDelay()
        {
            yield return new WaitForSecondsRealtimeCustom(DataShortcuts.sim.stateChangeDelay);
            SceneCoroutineRunner.ClearExistingCoroutine("stateEntry");
            EnableLate();
        }
        
        void EnableLate()
        {
            // Sets Unity's global time scale to normal speed. The overworld simulation time scale
            // set to 0 in Enable is separate and stays 0.
            Time.timeScale = 1f;
            
            HQHelperRoot.SetActive(true);

            UtilityCameraLinker.OnShadowDistanceChange(DataShortcuts.cam.shadowDistanceBase, DataShortcuts.cam.shadowOffsetBase);

            CIViewOverworldNav.ins.TryEntry();
            CIViewOverworldNav.OnBaseEntry();

            CIViewInternalBuildInfo.ins.RefreshPosition();
            
            HQHelperRoot.ins.helperUnitVisualBriefing.HideAllLinks();

            PostprocessingHelper.OnStateChange("basecrawler");
            PostprocessingHelper.SetFadeAndBlackoutActive(false, false);
            PostprocessingHelper.SetFogTarget(0.66f, true);
            PostprocessingHelper.SetFogProgressionUnscaled(true);
            PostprocessingHelper.SetFogProgressionSpeed(2f);

            WeatherManager.OnGameStateChange("basecrawler");

            GameCameraSystem.ClearInputTargets();
            GameCameraSystem.SetMovementSyncEnabled(false);
            
            OverworldSceneHelper.ins.SetOverworldVFXActive(false);

            Shader.SetGlobalFloat("_MechOverheadLightIntensity", 0.25f);

            // The sky instance can be null. The panorama is only turned on when a sky exists.
            var sky = TOD_Sky.Instance;
            if (sky != null)
            {
                sky.Components.Panorama.SetActive(true);
            }

            GameEventUtility.OnEventGeneral(GameEventGeneral.BaseContextEnabled);
        }

        public void Disable()
        {
            // The fade, nav exit and input exit happen at once. Only the hiding of base visuals
            // waits for the delay.
            PostprocessingHelper.SetFadeAndBlackoutActive(true, false);
            
            CIViewOverworldNav.OnBaseExit();
            
            InputHelper.ExitInputContext("BaseMain");

            AudioUtility.CreateAudioSyncUpdate("briefingroom", 0f);
            
            if (Contexts.sharedInstance.game.isLoadingInProgress)
            {
                Debug.LogWarning("Bypassing delay in base state disabling due to ongoing loading...");
                DisableLate();
            }
            else
            {
                // Uses its own key, "stateExit", separate from the entry coroutine.
                SceneCoroutineRunner.StartCoroutine("stateExit", DisableDelay());
            }

            // The disabled event fires right away, before DisableLate whenever the delay path is
            // taken.
            GameEventUtility.OnEventGeneral(GameEventGeneral.BaseContextDisabled);
        }

        IEnumerator DisableDelay()
        {
            yield return new WaitForSecondsRealtimeCustom(DataShortcuts.sim.stateChangeDelay);
            SceneCoroutineRunner.ClearExistingCoroutine("stateExit");
            DisableLate();
        }

        void DisableLate()
        {
            HQHelperRoot.SetActive(false);
            EquipmentVisualHelper.Hide();
        }
    }

    public class BaseCrawlerSystems: Feature
    {
        public BaseCrawlerSystems(Contexts contexts)
        {
            // Entitas runs a Feature's systems in the order they are added, so the bootstrap comes
            // before the time and escalation systems.
            Add(new BaseCrawlerBootstrap(contexts));

            Add(new BaseCrawlerTimeSystem(contexts));
            Add(new OverworldBaseLevelSystem(contexts));
            Add(new OverworldEscalationLevelSystem(contexts));
            Add(new OverworldThreatRefreshFromEscalationSystem(contexts));
            Add(new OverworldUILinkEscalationSystem(contexts));
            Add(new OverworldUILinkEscalationLevelSystem(contexts));
        }
    }
}
