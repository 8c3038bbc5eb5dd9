/*
 * Moves the game into combat once a combat load has been requested and the game controller state
 * reads "combat". Execute runs every frame. When both conditions hold, it clears the request and
 * loads the area and scene settings through LoadEnvironment. Only if that succeeds does it mark
 * combat in progress, reset the scenario state, trigger, memory and simulation timing components
 * on the combat context, and freeze Unity time. TryForceExecute needs only a scenario key, skips
 * the request and state checks and those resets, and uses the same environment loading.
 * LoadEnvironment reports failure through its out flag before the biome, lighting, fog and weather
 * steps run.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatLoadingSystem : IExecuteSystem
    {
        private readonly PersistentContext persistent;
        private readonly CombatContext combat;
        private readonly OverworldContext overworld;
        private readonly GameContext game;

        public CombatLoadingSystem(Contexts contexts)
        {
            persistent = contexts.persistent;
            combat = contexts.combat;
            game = contexts.game;
            overworld = contexts.overworld;
        }

        public void Execute()
        {
            // Runs only while a load is requested and no combat is already in progress. On every
            // other frame the system does nothing.
            if (!persistent.isCombatLoading || persistent.isCombatInProgress)
                return;

            // The request waits here, frame after frame, until the game controller has switched to
            // the combat state.
            if (game.gameControllerStateCurrent.s != "combat")
                return;

            // The request is cleared before loading, so a failed load is not retried next frame.
            // It stays cancelled until the flag is set again.
            persistent.isCombatLoading = false;

            var scenario = ScenarioUtility.GetCurrentScenario(true);
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.combatAreaKey.s, true);

            Debug.Log("Standard combat loading routine | Scenario " + scenario?.key + ", area " + area?.key);

            CIViewPauseRoot.ins.TryExit();

            // Passing true makes LoadEnvironment defer its fog targets by 0.1 seconds.
            LoadEnvironment(scenario, area, true, out var success);
            if (!success)
            {
                Debug.LogWarning("Cancelled loading to combat: environment loading failed");
                CIViewDialogConfirmation.ins.Open("Failed to enter combat", "The game failed to load resources required for entering combat. This could be caused by missing files: make sure to send the bug report using Shift+Tab and verify integrity of your installation");
                return;
            }

            // Reached only after a successful load, which also guarantees that scenario is
            // non-null for the statesProc read below.
            persistent.isCombatInProgress = true;

            persistent.ReplaceCombatScenarioStateCallsDelayed(new List<ScenarioStateCallDescription>());
            persistent.ReplaceCombatScenarioStateRewardsDelayed(new Dictionary<string, int>());

            // When these collections already exist they are reused and emptied in place rather
            // than replaced, so any code still holding the references sees them cleared. New ones
            // are made only when the component is absent.
            var stateValues = combat.hasScenarioStateValues ? combat.scenarioStateValues.s : new SortedDictionary<string, bool>();
            if (combat.hasScenarioStateValues)
                stateValues.Clear();

            var scope = combat.hasScenarioStateScope ? combat.scenarioStateScope.s : new Dictionary<string, ScenarioStateScopeMetadata>();
            if (combat.hasScenarioStateScope)
                scope.Clear();

            // Every processed scenario state is registered as false; for example, two entries in
            // statesProc give two keys, both false. Add throws on a key that is already present,
            // and the clear above removes keys left from an earlier combat.
            if (scenario.statesProc != null && scenario.statesProc.Count > 0)
            {
                foreach (var pair in scenario.statesProc)
                {
                    string processedKey = pair.Key;
                    stateValues.Add(processedKey, false);
                }
            }

            combat.ReplaceScenarioStateValues(stateValues);
            combat.ReplaceScenarioStateValuesLast(new SortedDictionary<string, bool>());

            combat.ReplaceScenarioStateScope(scope);
            combat.ReplaceScenarioStateScopeLast(new Dictionary<string, ScenarioStateScopeMetadata>());

            combat.ReplaceScenarioStateTriggerCounts(new SortedDictionary<string, int>());
            combat.ReplaceScenarioStepsStartInfo(new Dictionary<string, ScenarioStepStartInfo>());

            combat.ReplaceScenarioMemoryDisplayed(new HashSet<string>());
            combat.ReplaceScenarioUnitTagsDisplayed(new HashSet<string>());

            // Entity IDs stored on the shared blackboard by the previous scenario are dropped
            // before the new one starts.
            ScenarioUtility.combatEntityIDBlackboard.Clear();

            combat.ReplaceTurnLength(DataShortcuts.sim.turnLength);
            combat.ReplaceSimulationStandardTimeScale(DataShortcuts.sim.timeScaleMain);

            combat.ReplaceDestructionCount(0);
            combat.ReplaceSimulationTime(-1f);
            combat.ReplaceSimulationTargetTime(0f);
            combat.ReplaceSimulationDeltaTime(0f);
            combat.ReplaceSimulationTimeScale(1f);
            combat.ReplaceSimulationTargetTimeScale(1f);
            combat.ReplaceCurrentTurn(0);
            combat.ReplacePredictionTime(0f);
            combat.ReplacePredictionTimeTarget(0f);

            // A time scale of zero makes Time.deltaTime zero, pausing scaled-time updates until
            // something else changes it.
            Time.timeScale = 0f;

            combat.isScenarioActivated = true;
        }

        /// <summary>
        /// Returns false without loading when no scenario key exists, and also when environment
        /// loading fails. Unlike Execute, it checks no controller state, resets no scenario or
        /// simulation components and opens no dialog.
        /// </summary>
        public static bool TryForceExecute()
        {
            var persistentContext = Contexts.sharedInstance.persistent;
            var combatContext = Contexts.sharedInstance.combat;

            if (!persistentContext.hasCombatScenarioKey)
            {
                Debug.LogWarning("Failed to force-load combat due to missing scenario key");
                return false;
            }

            persistentContext.isCombatLoading = false;

            var scenario = ScenarioUtility.GetCurrentScenario(true);
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistentContext.combatAreaKey.s, true);

            Debug.Log("Forced combat loading routine | Scenario " + scenario?.key + ", area " + area?.key);

            // Fog targets are applied immediately here instead of after a delay.
            LoadEnvironment(scenario, area, false, out var success);
            if (!success)
            {
                Debug.LogWarning("Cancelled loading to combat: environment loading failed");
                return false;
            }

            persistentContext.isCombatInProgress = true;
            Time.timeScale = 0f;
            return true;
        }

        private static void LoadEnvironment(DataContainerScenario scenario, DataContainerCombatArea area, bool delayFog, out bool success)
        {
            // Starts false so that every early return reports failure.
            success = false;
            var combat = Contexts.sharedInstance.combat;
            var sceneHelper = CombatSceneHelper.ins;
            // All three are required; the warning reports each one so the missing one can be
            // identified.
            if (scenario == null || area == null || sceneHelper == null)
            {
                Debug.LogWarning("Failed to load environment | Scenario: " + scenario.ToStringNullCheck() + " | Area: " + area.ToStringNullCheck() + " | Scene helper: " + sceneHelper.ToStringNullCheck());
                return;
            }

            // The area config load can itself fail, which aborts with success still false.
            sceneHelper.LoadAreaConfig(area, out var areaLoaded);
            if (!areaLoaded)
                return;

            ScenarioUtility.RefreshBiome(area);
            AudioUtility.CreateAudioEvent("ambience_settlement");

            // Defaults to 8 when the overworld has no simulation time. Otherwise the overworld
            // clock is wrapped into one day, e.g. 50.5 gives 2.5.
            float timeOfDay = 8f;
            if (Contexts.sharedInstance.overworld.hasSimulationTime)
                timeOfDay = Contexts.sharedInstance.overworld.simulationTime.f % 24f;

            success = true;
            // A scenario with a locked time uses its own time instead of the overworld-derived
            // one.
            combat.ReplaceTimeOfDay(scenario.coreProc.timeLocked ? scenario.coreProc.time : timeOfDay);
            combat.isUpdateReflection = true;
            combat.isUpdateAmbient = true;
            combat.isPathRescanRequest = true;
            WeatherManager.OnGameStateChange("combat");
            OverworldSceneHelper.ins.SetOverworldVFXActive(false);

            Shader.SetGlobalFloat("_MechOverheadLightIntensity", 1f);
            UtilityCameraLinker.OnShadowDistanceChange(DataShortcuts.cam.shadowDistanceCombat, DataShortcuts.cam.shadowOffsetCombat);
            PostprocessingHelper.SetFogCustomActive(false);
            // Execute passes true, so the fog targets are set 0.1 seconds later; TryForceExecute
            // sets them at once. Custom fog is switched off first in both cases.
            if (delayFog)
            {
                Co.Delay(0.1f, () =>
                {
                    PostprocessingHelper.SetFogTargetVirtual(0f, true);
                    PostprocessingHelper.SetFogTarget(0.33f, true);
                });
            }
            else
            {
                PostprocessingHelper.SetFogTargetVirtual(0f, true);
                PostprocessingHelper.SetFogTarget(0.33f, true);
            }
            // Rendering batches are submitted two frames later rather than in the current frame.
            Co.DelayFrames(2, () =>
            {
                CustomRendering.ECSRenderingBatcher.SubmitBatches();
            });
        }
    }
}
