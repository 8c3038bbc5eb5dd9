/*
 * Plays a camera intro when a combat scenario is activated, and lets a user record and replay one
 * temporary camera shot. The ScenarioActivated trigger runs Setup, which picks intro data from the
 * scenario or area, takes the camera away from the Cinemachine brain, switches input, physics and
 * time scale to intro mode and starts IntroIE. IntroIE waits for the scene, stores the final
 * camera pose, then tweens through each valid shot with blackout fades, landing the last one on
 * that pose; OnIntroEnd, reached there or via TrySkipIntro, restores everything. The ShotTemp
 * members share static keyframes and backups, filled by ShotTempRecord and used by ShotTempPlay.
 */
using Cinemachine;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Reacts to combat entities gaining ScenarioActivated; Filter accepts all of them and Execute
    /// ignores the list, so any batch of activations collected together runs Setup once.
    /// </summary>
    public class CombatIntroStartupSystem : ReactiveSystem<CombatEntity>
    {
        // State

        static CombatIntroStartupSystem ins;

        /// <summary>
        /// Contexts are cached at construction: combat holds the intro flag and time scale,
        /// persistent supplies area, scenario and site keys, overworld the simulation time, and
        /// game the cutscene flag checked before temp playback.
        /// </summary>
        readonly GameContext game;
        readonly OverworldContext overworld;
        readonly CombatContext combat;
        readonly PersistentContext persistent;

        /// <summary>
        /// Filled by Setup and reused by IntroIE, AnimateShot, OnIntroEnd and the temp-shot
        /// methods; until Setup has found a brain they stay null, which ShotTempPlayInternal checks
        /// before playing.
        /// </summary>
        CinemachineBrain cameraBrain = null;
        GameObject cameraObject = null;
        Transform cameraTransform = null;

        /// <summary>
        /// Resolved once; AnimateShot writes unscaled time to this global on every tween update.
        /// </summary>
        int propertyID_TimeSimulation = Shader.PropertyToID("_TimeSimulation");

        /// <summary>
        /// Shot whose keyframes AnimateShot reads; null means nothing is playing, which makes
        /// AnimateShot a no-op and is required before ShotTempPlayInternal will start.
        /// </summary>
        DataBlockAreaShot shotCurrent = null;
        /// <summary>
        /// Pose the camera had once the scene settled; the last intro shot lerps toward it and
        /// OnIntroEnd snaps back to it.
        /// </summary>
        Vector3 cameraFinalPos = new Vector3();
        Quaternion cameraFinalRot = new Quaternion();
        float cameraFinalFov;

        /// <summary>
        /// Handle of the running IntroIE; it is non-null only while an intro runs, which is what
        /// TrySkipIntro tests, and OnIntroEnd clears it.
        /// </summary>
        Coroutine coroutine;
        /// <summary>
        /// One-shot flag set through SkipNextExecution and consumed by IntroIE, so it suppresses
        /// the shots of only the next intro; Setup itself still runs and still enters intro mode.
        /// </summary>
        bool skipNextExecution = false;

        const string textLocationPrefix = "[-] ";

        /// <summary>
        /// Temporary shot that can be recorded from the current camera, adjusted and played back
        /// </summary>
        public static DataBlockAreaShot shotTemp = new DataBlockAreaShot()
        {
            duration = 3f,
            easing = LeanTweenType.linear,
            fadeDuration = 0f,
            fadeOnEnd = false,
            from = null,
            to = null
        };

        /// <summary>
        /// Cycle order for ShotTempSetEasing; an easing that is not in this list restarts from
        /// linear at index 0.
        /// </summary>
        public static List<LeanTweenType> shotTempEasingTypesPreferred =
            new List<LeanTweenType>()
            {
                LeanTweenType.linear,
                LeanTweenType.easeInSine, LeanTweenType.easeOutSine, LeanTweenType.easeInOutSine,
                LeanTweenType.easeInExpo, LeanTweenType.easeOutExpo, LeanTweenType.easeInOutExpo,
                LeanTweenType.easeInCubic, LeanTweenType.easeOutCubic, LeanTweenType.easeInOutCubic,
                LeanTweenType.easeInCirc, LeanTweenType.easeOutCirc, LeanTweenType.easeInOutCirc,
                LeanTweenType.easeInBounce, LeanTweenType.easeOutBounce, LeanTweenType.easeInOutBounce
            };

        /// <summary>
        /// Total padding in seconds around temp playback; AnimateShotTemp uses half of it before
        /// the shot, so the default of 1 gives 0.5 s.
        /// </summary>
        public static float shotTempPadding = 1f;
        /// <summary>
        /// When true, AnimateShotTemp shapes the shot ratio with EaseInOutSine; otherwise the
        /// camera moves linearly. shotTemp.easing is not read there.
        /// </summary>
        public static bool shotTempEased = false;
        /// <summary>
        /// Replay preview times captured with the start and end keyframes, 0 when no replay is
        /// active; temp playback lerps replay time between them.
        /// </summary>
        public static float timeBackupStart = 0f, timeBackupEnd = 0f;
        /// <summary>
        /// Camera state snapshots: start and end are written by ShotTempRecord and swapped by
        /// ShotTempInvert, play is written before temp playback, and ShotTempEnd restores the end
        /// one.
        /// </summary>
        static GameCameraStateBackup cameraStateBackupStart = new GameCameraStateBackup();
        static GameCameraStateBackup cameraStateBackupEnd = new GameCameraStateBackup();
        static GameCameraStateBackup cameraStateBackupPlay = new GameCameraStateBackup();

        /// <summary>
        /// Each construction overwrites ins, so the static entry points address the most recently
        /// built system.
        /// </summary>
        public CombatIntroStartupSystem(Contexts contexts) : base(contexts.combat)
        {
            CombatIntroStartupSystem.ins = this;

            this.game = contexts.game;
            this.overworld = contexts.overworld;
            this.combat = contexts.combat;
            this.persistent = contexts.persistent;
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Collects combat entities whose ScenarioActivated component has just been added.
            return context.CreateCollector(CombatMatcher.ScenarioActivated.Added());
        }

        /// <summary>
        /// The collected entities are not inspected; Setup reads everything from the current
        /// scenario and the persistent context.
        /// </summary>
        protected override void Execute(List<CombatEntity> entities)
        {
            Setup();
        }

        /// <summary>
        /// Does nothing before a system instance exists, so a call made earlier is lost.
        /// </summary>
        public static void SkipNextExecution()
        {
            if (CombatIntroStartupSystem.ins == null)
                return;

            CombatIntroStartupSystem.ins.skipNextExecution = true;
        }

        /// <summary>
        /// Runs Setup directly without waiting for ScenarioActivated; a no-op with no instance.
        /// </summary>
        public static void ForceExecute()
        {
            if (CombatIntroStartupSystem.ins == null)
                return;

            CombatIntroStartupSystem.ins.Setup();
        }

        /// <summary>
        /// Order matters: shader globals first, then camera capture, then checks that may return
        /// early, and only then the intro-mode changes. A return for a missing brain, scenario,
        /// area or start step leaves input, physics and time untouched, while the skip branch goes
        /// through OnIntroEnd.
        /// </summary>
        public void Setup()
        {
            // Make sure that shader properties have world offset, etc. per area - and make sure this all happens immediately, before anything visual is rendered
            Area.AreaManager areaManager = CombatSceneHelper.ins.areaManager;
            areaManager.ApplyShaderPropertiesEverywhere();
            areaManager.UpdateShaderGlobals();

            // Store current camera data
            cameraBrain = GameCameraSystem.GetCinemachineBrain();
            // Without a brain nothing else can run and the camera fields keep their previous
            // values.
            if (cameraBrain == null)
            {
                Debug.LogWarning("Failed to play intro cutscenes due to missing camera brain component");
                return;
            }

            // The captured pose is written straight back to the transform and lens so the camera
            // holds it once the brain is disabled; IntroIE captures again after the scene has
            // settled.
            GameCameraSystem.GetCurrentCameraValues(out cameraFinalPos, out cameraFinalRot, out cameraFinalFov);
            cameraTransform = cameraBrain.transform;
            cameraObject = cameraBrain.gameObject;
            cameraTransform.position = cameraFinalPos;
            cameraTransform.rotation = cameraFinalRot;
            cameraBrain.OutputCamera.fieldOfView = cameraFinalFov;

            // Determine the data source - if scenario opts out or starts with a cutscene video, skip intro
            DataContainerScenario scenario = ScenarioUtility.GetCurrentScenario();
            // Area data is looked up by the persistent area key; a missing entry ends Setup below
            // without changing any state.
            DataContainerCombatArea combatAreaData = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.combatAreaKey.s);

            // The intro step is the one named by stepOnStart in stepsProc; a null scenario, empty
            // key, missing dictionary or absent key all give null.
            DataBlockScenarioStep stepIntro = scenario != null && !string.IsNullOrEmpty(scenario.coreProc.stepOnStart) && scenario.stepsProc != null && scenario.stepsProc.ContainsKey(scenario.coreProc.stepOnStart) ? scenario.stepsProc[scenario.coreProc.stepOnStart] : null;
            if (scenario == null || combatAreaData == null || stepIntro == null)
                return;

            // A start video or an opted-out scenario goes straight to OnIntroEnd, which still
            // snaps the camera to the captured pose, re-enables the brain and applies the normal
            // time scale; coroutine stays null, so TrySkipIntro then does nothing.
            if (stepIntro.cutsceneVideoOnStart != null || !scenario.coreProc.introUsed)
            {
                Debug.Log("Intro skipped | Cutscene on start: " + (stepIntro.cutsceneVideoOnStart != null) + " | Scenario opts in: " + scenario.coreProc.introUsed);
                OnIntroEnd();
                return;
            }

            // Make sure combat view is active
            AddCombatViewSystem.parent.gameObject.SetActive(true);

            // Read intro data with optional override from the current combat scenario
            DataBlockAreaIntro introData = combatAreaData.introProc;

            // introUsed is already true past the check above, so this depends on sim.combatIntro.
            // introData starts as the area's introProc; a scenario override with shots wins. With
            // no shots anywhere introData can still be non-null, and IntroIE then plays its
            // hold-and-fade fallback.
            if (DataShortcuts.sim.combatIntro && scenario.coreProc.introUsed)
            {
                if (scenario.coreProc.introOverride != null && scenario.coreProc.introOverride.shots != null && scenario.coreProc.introOverride.shots.Count > 0)
                {
                    Debug.Log("Area " + combatAreaData.key + " starts intro sequence with " + scenario.coreProc.introOverride.shots.Count + " shots");
                    introData = scenario.coreProc.introOverride;
                }
                else if (combatAreaData.introProc != null && combatAreaData.introProc.shots != null && combatAreaData.introProc.shots.Count > 0)
                {
                    Debug.Log("Area " + combatAreaData.key + " starts intro sequence with " + combatAreaData.introProc.shots.Count + " shots");
                    introData = combatAreaData.introProc;
                }
                else
                {
                    Debug.LogWarning("Area " + combatAreaData.key + " begins intro sequence, but declares no shot");
                }
            }
            else
            {
                Debug.Log("Intro skipped | DS.C " + DataShortcuts.sim.combatIntro + " | Scenario opts in: " + scenario.coreProc.introUsed);
            }

            // Apply camera configuration for the intro
            if (introData != null && introData.cameraInputsFinal != null && ScenarioUtility.GetTarget(null, introData.cameraInputsFinal.target, out Vector3 targetPosition, out Vector3 _, out CombatEntity _))
            {
                DataBlockIntroCameraFinal dataCamera = introData.cameraInputsFinal;
                GameCameraSystem.ClearTarget();
                GameCameraSystem.OverrideInputs(targetPosition, dataCamera.rotationY, dataCamera.rotationX, dataCamera.zoom);
                Debug.Log("Overriding combat camera | Position: " + targetPosition + " | Yaw: " + dataCamera.rotationY + " | Pitch: " + dataCamera.rotationX + " | Zoom: " + dataCamera.zoom);
            }

            // Intro mode: the flag is set, the brain is disabled so tweens own the transform,
            // physics steps automatically and time scale is forced to 1; OnIntroEnd reverts each
            // of these.
            combat.isScenarioIntroInProgress = true;
            cameraBrain.enabled = false;
            InputHelper.EnterInputContext("CombatIntro");
            CIViewLoader.RefreshGameplayUI();
            GameCameraSystem.OnCutsceneState(true);
            Physics.autoSimulation = true;
            Physics.autoSyncTransforms = true;
            Time.timeScale = 1f;
            AudioUtility.CreateAudioSyncUpdate("time_scale", 0.6f);
            // The screen starts fully black with outlines off; the first played shot or the
            // fallback branch fades the black away.
            PostprocessingHelper.SetBlackoutTarget(1f, true);
            PostprocessingHelper.SetOutlineTarget(0f, true);
            CIViewPauseRoot.ins.TryExit();

            // Start shot playback
            if (coroutine != null)
                Co.Stop(coroutine);

            // Any earlier intro coroutine is stopped first so a repeated Setup does not leave an
            // older run moving the camera; the new handle is kept for TrySkipIntro.
            coroutine = Co.Run(IntroIE(introData, cameraBrain));

            // Hidden only when intros are enabled and there is data to play; OnIntroEnd shows it
            // again unless comms are scheduled.
            if (DataShortcuts.sim.combatIntro && introData != null)
            {
                CIViewLoader.SetGameplayUIVisible(false);
            }
        }

        /// <summary>
        /// Builds the title card from the linked overworld site: day, clock time, a name line and a
        /// faction line, preferring text from the first active unit composite when one exists.
        /// Without a site entity or its overworld link nothing is shown.
        /// </summary>
        void ShowCombatTitle()
        {
            string combatScenarioKey = persistent.hasCombatScenarioKey ? persistent.combatScenarioKey.s : null;
            string combatAreaKey = persistent.hasCombatAreaKey ? persistent.combatAreaKey.s : null;
            // An unset site link passes invalidID, and the null checks below then return.
            PersistentEntity siteEntity = IDUtility.GetPersistentEntity(persistent.hasCombatSiteLink ? persistent.combatSiteLink.persistentID : IDUtility.invalidID);
            OverworldEntity siteEntityLinked = IDUtility.GetLinkedOverworldEntity(siteEntity);
            if (siteEntityLinked == null || siteEntity == null)
                return;

            TextUtility.GetOverworldEntityIdentificationText(siteEntityLinked, out string siteName, out string siteFactionName);
            string factionBranchName = Txt.Get("ui_overworld", "selection_branch_unknown_name");
            string unknownRegionText = Txt.Get("ui_combat", "startup_unknown_region");

            // The branch key comes from the site itself, else from its province blueprint; with
            // neither, or no matching branch entry, the localized unknown-branch text stays.
            string factionBranchKey = null;
            if (siteEntity.hasFactionBranch)
            {
                factionBranchKey = siteEntity.factionBranch.s;
            }
            else if (siteEntity.hasProvinceOfOrigin)
            {
                DataContainerOverworldProvinceBlueprint provinceBlueprint = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(siteEntity.provinceOfOrigin.s);
                if (provinceBlueprint != null)
                {
                    factionBranchKey = provinceBlueprint.factionBranch;
                    string provinceName = provinceBlueprint.textName; // unused, do nothing
                }
            }

            DataContainerOverworldFactionBranch factionBranch = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(factionBranchKey);
            if (factionBranch != null && !string.IsNullOrEmpty(factionBranch.textName))
            {
                factionBranchName = factionBranch.textName;
            }

            // Get time from current scenario
            float time = overworld.hasSimulationTime ? overworld.simulationTime.f : 0f;
            float timeInDays = time / 24f;
            DataContainerScenario scenario = DataMultiLinker<DataContainerScenario>.GetEntry(combatScenarioKey);
            // The scenario is looked up by the persistent scenario key, not through the scenario
            // Setup resolved.
            if (scenario != null && scenario.coreProc.timeLocked)
            {
                // Override time to account for manually set values such as time travel
                time = scenario.coreProc.time;
            }
            string timeString = OverworldTimeUtility.GetReadableTime(time);
            string dayString = Txt.Get("ui_combat", "startup_day_prefix") + " " + (Mathf.FloorToInt(timeInDays) + 1);

            // Defaults use the site name and a faction line built from site and branch names; a
            // composite below can replace either part on its own.
            string backupName = siteName;
            string backupFactionName = $"[ff5353]{siteName}〈 [-][sp=s_flag_02][ff5353] 〉{factionBranchName}"; ;

            // If an active unit composite is present, use its data - in Overseer area might be offset and not match the overworld planned encounter
            List<CombatEntity> combatComposites = UnitUtilities.GetActiveCompositeRoots();
            // Only the first active composite root is read; an identificationIndex above 0 is
            // appended, so index 2 yields the name followed by " 2".
            if (combatComposites != null && combatComposites.Count > 0)
            {
                CombatEntity eUnitComposite = combatComposites[0];
                string unitCompositeKey = eUnitComposite.unitCompositeLink.blueprintKey;
                int identificationIndex = eUnitComposite.unitCompositeRoot.identificationIndex;
                DataContainerUnitComposite compositeData = DataMultiLinker<DataContainerUnitComposite>.GetEntry(unitCompositeKey);
                if (compositeData != null && compositeData.uiProcessed != null)
                {
                    if (compositeData.uiProcessed.textName != null)
                    {
                        if (identificationIndex > 0)
                            backupName = compositeData.uiProcessed.textName.s + " " + identificationIndex;
                        else
                            backupName = compositeData.uiProcessed.textName.s;
                    }

                    if (compositeData.uiProcessed.textType != null)
                    {
                        backupFactionName = $"[ff5353]{compositeData.uiProcessed.textType.s}[-]";
                    }
                }
            }

            CIViewCombatTitle.ins.Setup(dayString, timeString, backupName, backupFactionName);
            CIViewCombatTitle.ins.TryEntry();
            CIViewSubtitleTop.PushSubtitle(5f * 0.1f, Txt.Get("ui_combat", "startup_hint_skip"));
        }

        /// <summary>
        /// Runs in stages: settle the scene, recapture the final pose, play shots or a hold, lift
        /// the black and end. Shot tweens ignore time scale, so the time scale forced by Setup does
        /// not change how fast the camera moves.
        /// </summary>
        IEnumerator IntroIE(DataBlockAreaIntro introData, CinemachineBrain cameraBrain)
        {
            // One frame plus ten end-of-frame waits, then 0.5 s, pass before shader properties are
            // reapplied and the pose is captured.
            yield return null;
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            for (int i = 0; i < 10; i++)
                yield return wait;

            // Second pass on shader properties to avoid issues in case this system ran before rigidbody constructor
            CombatSceneHelper.ins.areaManager.ApplyShaderPropertiesEverywhere();

            // Give the scene a bit of time to load up properly and exit the loading state
            yield return new WaitForSeconds(0.5f);

            // Store current camera data
            GameCameraSystem.GetCurrentCameraValues(out cameraFinalPos, out cameraFinalRot, out cameraFinalFov);
            // This recapture replaces the pose stored by Setup; every later snap and the
            // final-shot lerp use it.
            cameraTransform = cameraBrain.transform;
            cameraObject = cameraBrain.gameObject;
            cameraTransform.position = cameraFinalPos;
            cameraTransform.rotation = cameraFinalRot;
            cameraBrain.OutputCamera.fieldOfView = cameraFinalFov;
            Debug.Log("Completed wait for the camera | Grabbing current values | Position: " + cameraFinalPos + " | Rotation: " + cameraFinalRot.eulerAngles + " | FOV: " + cameraFinalFov.ToString("0.##"));

            // Ensure that the postprocessing state is stable
            PostprocessingHelper.SetOutlineTarget(0f, true);
            PostprocessingHelper.SetFadeTarget(0f, false);

            // Start shot processing
            shotCurrent = null;
            // Mech animations get one step of 1 up front; during shots AnimateShot keeps them
            // moving with unscaled delta time.
            MechAnimationSystem.UpdateAnimationsForAll(1f);

            // Check for manual disable of the camera shots
            bool introPlays = DataShortcuts.sim.combatIntro && introData != null;
            // The skip flag is consumed here, after the waits, so a flag set during loading still
            // applies to this run; a skipped intro goes straight to the fade and OnIntroEnd.
            if (skipNextExecution)
            {
                introPlays = false;
                skipNextExecution = false;
            }

            if (introPlays)
            {
                ShowCombatTitle();
                CIViewLoader.SetGameplayUIVisible(false);

                if (introData != null && introData.shots != null && introData.shots.Count > 0)
                {
                    // Shots with null data, missing keyframes or a non-positive duration are
                    // skipped without becoming shotCurrent, so the fade logic compares against the
                    // last shot actually played.
                    for (int i = 0, shotsCount = introData.shots.Count; i < shotsCount; i++)
                    {
                        DataBlockAreaShot shotData = introData.shots[i];
                        if (shotData == null || shotData.from == null || shotData.to == null || shotData.duration <= 0f)
                        {
                            Debug.Log($"Shot {i} skipped due to null reference, invalid duration or missing from/to data");
                            continue;
                        }

                        // shotLast decides the start fade; for the first played shot it is null,
                        // which gives a 1 s fade out of the initial blackout.
                        DataBlockAreaShot shotLast = shotCurrent;
                        shotCurrent = shotData; // System remembers current from/to/duration for use in coroutine and other methods

                        // The tween drives a value from 0 to 1 over the shot duration with the
                        // shot's easing. Only the last index uses AnimateShotFinal, so if the last
                        // listed shot is skipped, no shot reaches the captured pose and OnIntroEnd
                        // snaps to it instead.
                        LeanTween.cancelIfTweening(cameraObject);
                        LTDescr shotTween = LeanTween.value(cameraObject, 0f, 1f, shotData.duration);
                        shotTween.setEase(shotData.easing);
                        shotTween.setIgnoreTimeScale(true);
                        if (i < (shotsCount - 1))
                        {
                            shotTween.setOnUpdate(AnimateShotNormal);
                        }
                        else
                        {
                            shotTween.setOnUpdate(AnimateShotFinal);
                        }

                        // Trigger any on start blackout effects immediately - no need to wait for shot to play out or this coroutine to call more yields
                        if (shotLast == null || shotLast.fadeOnEnd)
                        {
                            float fadeOnStartDuration = shotLast != null ? shotLast.fadeDuration : 1f;
                            if (fadeOnStartDuration > 0f)
                            {
                                PostprocessingHelper.SetBlackoutDuration(fadeOnStartDuration);
                                PostprocessingHelper.SetBlackoutTarget(0f);
                            }
                            else
                            {
                                PostprocessingHelper.SetBlackoutTarget(0f, true);
                            }
                        }

                        // Goes to next shot or after-shot portion of current one
                        if (shotData.fadeOnEnd)
                        {
                            float fadeEndDuration = shotData.fadeDuration;
                            if (fadeEndDuration > 0f)
                            {
                                yield return new WaitForSecondsRealtimeCustom(shotData.duration - fadeEndDuration);
                                PostprocessingHelper.SetBlackoutDuration(fadeEndDuration);
                                PostprocessingHelper.SetBlackoutTarget(1f);
                                yield return new WaitForSecondsRealtimeCustom(fadeEndDuration);
                            }
                            else
                            {
                                yield return new WaitForSecondsRealtimeCustom(shotData.duration);
                                PostprocessingHelper.SetBlackoutTarget(1f, true);
                            }
                        }
                        else
                        {
                            yield return new WaitForSecondsRealtimeCustom(shotData.duration);
                        }
                    }
                }
                else
                {
                    // There's no intro data, set the camera to final position and hold for a bit
                    // Cover the scene in black immediately
                    PostprocessingHelper.SetBlackoutTarget(1f, true);
                    // Fade the black away over a few seconds
                    PostprocessingHelper.SetBlackoutDuration(5f);
                    // Fallback when the intro plays but lists no shots: instant black, a 5 s fade
                    // away, the captured pose reapplied, then an 8 s hold.
                    PostprocessingHelper.SetBlackoutTarget(0f);
                    // Repeat position for the camera - by this point it might have been changed by the visible-for-units preload
                    cameraTransform.position = cameraFinalPos;
                    cameraTransform.rotation = cameraFinalRot;
                    cameraBrain.OutputCamera.fieldOfView = cameraFinalFov;
                    yield return new WaitForSecondsRealtimeCustom(8f);
                }
            }

            // Cut to final camera view once the last shot is done; also cut the black away if it was on
            PostprocessingHelper.SetBlackoutDuration(1f);
            // Reached by played and skipped intros alike, so even a skipped one waits 1 s of real
            // time while the black lifts before OnIntroEnd.
            PostprocessingHelper.SetBlackoutTarget(0f);
            yield return new WaitForSecondsRealtime(1f);

            OnIntroEnd();
        }

        /// <summary>
        /// These wrappers give LeanTween single-argument callbacks with the final flag fixed.
        /// </summary>
        void AnimateShotNormal(float value)
        {
            AnimateShot(value);
        }

        void AnimateShotFinal(float value)
        {
            AnimateShot(value, true);
        }

        /// <summary>
        /// Interpolates the camera between shotCurrent's keyframes by the eased tween value; in
        /// final mode the target is the captured pose and the to keyframe is ignored. Value 0.5
        /// places the camera halfway and blends rotation halfway from the Euler from-rotation.
        /// Returns when shotCurrent is null, as OnIntroEnd and ShotTempEnd leave it.
        /// </summary>
        void AnimateShot(float value, bool final = false)
        {
            if (shotCurrent == null)
                return;

            // Read from and to properties
            DataBlockAreaShotKeyframe keyframeFrom = shotCurrent.from;
            DataBlockAreaShotKeyframe keyframeTo = shotCurrent.to;

            // Update position, rotation
            if (final)
            {
                cameraTransform.position = Vector3.Lerp(keyframeFrom.position, cameraFinalPos, value);
                cameraTransform.rotation = Quaternion.Lerp(Quaternion.Euler(keyframeFrom.rotation), cameraFinalRot, value);
                cameraBrain.OutputCamera.fieldOfView = Mathf.Lerp(keyframeFrom.fov, cameraFinalFov, value);
            }
            else
            {
                cameraTransform.position = Vector3.Lerp(keyframeFrom.position, keyframeTo.position, value);
                cameraTransform.rotation = Quaternion.Lerp(Quaternion.Euler(keyframeFrom.rotation), Quaternion.Euler(keyframeTo.rotation), value);
                cameraBrain.OutputCamera.fieldOfView = Mathf.Lerp(keyframeFrom.fov, keyframeTo.fov, value);
            }

            // Manually update world model animation state to keep it from freezing
            MechAnimationSystem.UpdateAnimationsForAll(Time.unscaledDeltaTime);
            // Update shader property where time used to be set normally in Update
            Shader.SetGlobalFloat(propertyID_TimeSimulation, Time.unscaledTime);
        }

        /// <summary>
        /// Should be the same whether you get here automatically or manually
        /// </summary>
        void OnIntroEnd()
        {
            // Reached from IntroIE, from the skip branch of Setup and from TrySkipIntro, so it
            // depends only on what Setup has already set: the camera references and the captured
            // pose.
            PostprocessingHelper.SetFadeTarget(0f, false);

            PostprocessingHelper.SetBlackoutDuration(1f);
            PostprocessingHelper.SetBlackoutTarget(0f, false);
            PostprocessingHelper.SetOutlineTarget(1f, false);

            GameCameraSystem.OnCutsceneState(false);
            WorldUICombat.SetActive(true);

            // The pose is restored before inputs are taken from the camera and the brain is
            // re-enabled, and any tween still running is cancelled so it cannot move the camera
            // again.
            cameraTransform.position = cameraFinalPos;
            cameraTransform.rotation = cameraFinalRot;
            cameraBrain.OutputCamera.fieldOfView = cameraFinalFov;
            GameCameraSystem.OverrideInputsFromCamera();
            cameraBrain.enabled = true;
            cameraBrain.ActiveVirtualCamera.UpdateCameraState(Vector3.up, 10f);
            LeanTween.cancelIfTweening(cameraObject);
            InputHelper.ExitInputContext("CombatIntro");
            PostprocessingHelper.SetBlackoutDuration(1f);
            CIViewCombatTitle.ins.TryExit();

            // Physics returns to manual stepping and time scale to combat's own scale, or the
            // configured main scale when combat has none; audio is synced to that same value.
            Physics.autoSimulation = false;
            Physics.autoSyncTransforms = false;
            Time.timeScale = combat.hasSimulationTimeScale ? combat.simulationTimeScale.f : DataShortcuts.sim.timeScaleMain;
            AudioUtility.CreateAudioSyncUpdate("time_scale", Time.timeScale);
            coroutine = null;
            shotCurrent = null;
            combat.isScenarioIntroInProgress = false;

            // When comms are scheduled the gameplay UI stays hidden here.
            if (CIViewCombatComms.AreCommsScheduled())
            {
                // CIViewCombatComms will make main UI visible once exiting its own animation
            }
            else
            {
                CIViewLoader.SetGameplayUIVisible(true);
            }

            Debug.LogWarning("Finished intro sequence");

            Co.DelayFrames(10, () => MechAnimationSystem.UpdateAnimationsForAll(100f));
        }

        /// <summary>
        /// Acts only while the intro coroutine runs: it stops it and ends at once, without the
        /// final 1 s wait for the black to lift.
        /// </summary>
        public static void TrySkipIntro()
        {
            if (CombatIntroStartupSystem.ins == null || CombatIntroStartupSystem.ins.coroutine == null)
                return;

            Co.Stop(CombatIntroStartupSystem.ins.coroutine);
            CombatIntroStartupSystem.ins.OnIntroEnd();
        }

        /// <summary>
        /// Captures the current virtual camera into the from or to keyframe, creating it on first
        /// use, and stores the replay preview time and a full camera state backup for that same
        /// end.
        /// </summary>
        public static void ShotTempRecord(bool start)
        {
            DataBlockAreaShotKeyframe shotKeyframe = null;

            if (start)
            {
                if (shotTemp.from == null)
                    shotTemp.from = new DataBlockAreaShotKeyframe();

                shotKeyframe = shotTemp.from;
            }
            else
            {
                if (shotTemp.to == null)
                    shotTemp.to = new DataBlockAreaShotKeyframe();

                shotKeyframe = shotTemp.to;
            }

            float fov = GameCameraSystem.GetCameraFieldOfView();
            Vector3 position = GameCameraSystem.GetVirtualCameraPosition();
            Quaternion rotation = GameCameraSystem.GetVirtualCameraRotation();

            shotKeyframe.fov = fov;
            shotKeyframe.position = position;
            // Rotation is stored as Euler angles, matching how the Animate methods rebuild it with
            // Quaternion.Euler.
            shotKeyframe.rotation = rotation.eulerAngles;

            string message = start ? "Recorded starting shot" : "Recorded ending shot";
            CIViewOverworldLog.AddMessage($"{message} [sp=s_icon_l32_focus2] \n" +
                $"{position.x:0.#}, {position.y:0.#}, {position.z:0.#}          ", false);

            if (start)
            {
                timeBackupStart = CombatReplayHelper.IsReplayActive() ? CombatReplayHelper.previewTime : 0f;
                GameCameraSystem.WriteStateToBackup(ref cameraStateBackupStart);
            }
            else
            {
                timeBackupEnd = CombatReplayHelper.IsReplayActive() ? CombatReplayHelper.previewTime : 0f;
                GameCameraSystem.WriteStateToBackup(ref cameraStateBackupEnd);
            }
        }

        /// <summary>
        /// Steps by 0.5 s through the clamped setter: from 3 an increase gives 3.5, while from 0.1
        /// a decrease stays at 0.1 because of the 0.1 to 30 range.
        /// </summary>
        public static void ShotTempSetDuration(bool increase)
        {
            float increment = increase ? 0.5f : -0.5f;
            ShotTempSetDuration(shotTemp.duration + increment);
        }

        public static void ShotTempSetDuration(float duration)
        {
            shotTemp.duration = Mathf.Clamp(duration, 0.1f, 30.0f);
        }

        /// <summary>
        /// OffsetAndWrap picks the new index from the current one; an easing not in the list counts
        /// as index 0, and an invalid result falls back to linear.
        /// </summary>
        public static void ShotTempSetEasing(bool forward)
        {
            int i = shotTempEasingTypesPreferred.IndexOf(shotTemp.easing);
            if (i < 0)
                i = 0;

            i = UtilityMath.OffsetAndWrap(i, forward, shotTempEasingTypesPreferred);
            ShotTempSetEasing(UtilityMath.IsValidIndex(i, shotTempEasingTypesPreferred) ? shotTempEasingTypesPreferred[i] : LeanTweenType.linear);
        }

        public static void ShotTempSetEasing(LeanTweenType easing)
        {
            shotTemp.easing = easing;
        }

        /// <summary>
        /// Swaps the from and to keyframes field by field together with their camera backups and
        /// replay times, so playback and ShotTempEnd follow the reversed direction; requires both
        /// keyframes.
        /// </summary>
        public static void ShotTempInvert()
        {
            if (shotTemp.from == null || shotTemp.to == null)
                return;

            float fov = shotTemp.from.fov;
            Vector3 position = shotTemp.from.position;
            Vector3 rotation = shotTemp.from.rotation;

            shotTemp.from.fov = shotTemp.to.fov;
            shotTemp.from.position = shotTemp.to.position;
            shotTemp.from.rotation = shotTemp.to.rotation;

            shotTemp.to.fov = fov;
            shotTemp.to.position = position;
            shotTemp.to.rotation = rotation;

            GameCameraStateBackup st = cameraStateBackupStart;
            cameraStateBackupStart = cameraStateBackupEnd;
            cameraStateBackupEnd = st;

            float time = timeBackupStart;
            timeBackupStart = timeBackupEnd;
            timeBackupEnd = time;
        }

        /// <summary>
        /// A no-op until a system instance exists.
        /// </summary>
        public static void ShotTempPlay()
        {
            if (CombatIntroStartupSystem.ins == null)
                return;

            CombatIntroStartupSystem.ins.ShotTempPlayInternal();
        }

        /// <summary>
        /// Refuses to start outside combat, during an intro, cutscene or other shot, or before
        /// Setup has found the camera; otherwise it takes the camera from the brain and tweens a
        /// raw time value from 0 to duration + 1.
        /// </summary>
        void ShotTempPlayInternal()
        {
            if (!IDUtility.IsGameState("combat"))
            {
                Debug.Log("Can't play temp shot: not in combat");
                return;
            }

            if (combat.isScenarioIntroInProgress || game.isCutsceneInProgress || shotCurrent != null)
            {
                Debug.Log("Can't play temp shot: busy with other playback");
                return;
            }

            if (cameraBrain == null || cameraObject == null || cameraTransform == null)
            {
                Debug.Log("Can't play temp shot: camera component not found");
                return;
            }

            // Back camera data up
            GameCameraSystem.WriteStateToBackup(ref cameraStateBackupPlay);

            // Set flags
            combat.isScenarioIntroInProgress = true;
            GameCameraSystem.OnCutsceneState(true);

            // Force UI refresh to account for cutscene/intro state and exit visible state
            CIViewLoader.RefreshGameplayUI();
            CIViewLoader.SetGameplayUIVisible(false);
            CIViewInternalCombatTools.ins.TryExit();

            // Setting shotCurrent marks playback as busy, so another ShotTempPlay is refused until
            // ShotTempEnd clears it. The tween value is in seconds: a 3 s shot runs for 4 s, and
            // the extra second holds the padding.
            shotCurrent = shotTemp;
            cameraBrain.enabled = false;
            LeanTween.cancelIfTweening(cameraObject);
            float animDuration = shotTemp.duration + 1f;
            LTDescr shotTween = LeanTween.value(cameraObject, 0f, animDuration, animDuration);
            shotTween.setIgnoreTimeScale(true);
            shotTween.setOnUpdate(AnimateShotTemp);
            shotTween.setOnComplete(ShotTempEnd);
            // The screen starts fully faded and black; AnimateShotTemp lifts it during the opening
            // padding.
            PostprocessingHelper.SetFadeTarget(1f, true);
            PostprocessingHelper.SetBlackoutTarget(1f, true);
            PostprocessingHelper.SetOutlineTarget(0f, true);
        }

        /// <summary>
        /// Receives elapsed seconds from the tween; the time toggle, cancel or confirm action ends
        /// playback at once.
        /// </summary>
        void AnimateShotTemp(float time)
        {
            // Check for interrupt
            if (InputHelper.CheckAndConsumeAction(InputAction.CombatTimeToggle, null, true) || InputHelper.CheckAndConsumeAction(InputAction.Cancel, null, true) || InputHelper.CheckAndConsumeAction(InputAction.Confirm, null, true))
            {
                ShotTempEnd();
                return;
            }

            if (shotTemp.duration <= 0f || shotTemp.from == null || shotTemp.to == null)
            {
                ShotTempEnd();
                return;
            }

            // Apply postprocessing fade
            bool fadeDone = false;
            // With the default padding of 0.5, during the first 0.5 s the alpha falls as 1 - t /
            // 0.5 × 0.5, e.g. 0.75 at t = 0.25, and the shot section then sets it to 0.
            float padding = shotTempPadding * 0.5f;

            if (padding > 0f)
            {
                if (time < padding) // beginning
                {
                    fadeDone = true;
                    float alphaBeginning = 1f - Mathf.Clamp01(time / padding * 0.5f);
                    PostprocessingHelper.SetFadeTarget(alphaBeginning, true);
                    PostprocessingHelper.SetBlackoutTarget(alphaBeginning, true);
                }
                else
                {
                    // The end fade starts a quarter of the padding after the shot: for a 3 s shot
                    // with default padding timeEnd = t - 3.75, so at t = 4, the tween end, alpha
                    // is 0.25 / 0.5 × 0.5 = 0.25.
                    float timeEnd = time - padding - shotTemp.duration - (padding * 0.5f);
                    if (timeEnd > 0f) // end
                    {
                        fadeDone = true;
                        float alphaEnd = Mathf.Clamp01(timeEnd / padding * 0.5f);
                        PostprocessingHelper.SetFadeTarget(alphaEnd, true);
                        PostprocessingHelper.SetBlackoutTarget(alphaEnd, true);
                    }
                }
            }

            if (!fadeDone)
            {
                PostprocessingHelper.SetFadeTarget(0f, true);
                PostprocessingHelper.SetBlackoutTarget(0f, true);
            }

            // Position camera and make sure the transform is updated
            DataBlockAreaShotKeyframe keyframeFrom = shotTemp.from;
            DataBlockAreaShotKeyframe keyframeTo = shotTemp.to;

            // Don't include padding in the time measured for the shot
            float timeLocal = Mathf.Clamp(time - padding, 0f, shotTemp.duration);
            float timeRatio = Mathf.Clamp01(timeLocal / shotTemp.duration);
            float value = timeRatio;

            if (shotTempEased)
            {
                value = UtilityMath.EaseInOutSine(value);
            }

            cameraTransform.position = Vector3.Lerp(keyframeFrom.position, keyframeTo.position, value);
            cameraTransform.rotation = Quaternion.Lerp(Quaternion.Euler(keyframeFrom.rotation), Quaternion.Euler(keyframeTo.rotation), value);
            cameraBrain.OutputCamera.fieldOfView = Mathf.Lerp(keyframeFrom.fov, keyframeTo.fov, value);

            // If replay exists, move its playback time along with the shot
            if (CombatReplayHelper.IsReplayActive())
            {
                float timePreviewInterpolated = Mathf.Lerp(timeBackupStart, timeBackupEnd, timeRatio);
                CombatReplayHelper.SetPlaybackTimeFromUI(timePreviewInterpolated, false);
            }
        }

        /// <summary>
        /// Called from the interrupt check, the invalid-data check and tween completion; it
        /// restores the recorded end camera state and cancels the tween so no further updates run.
        /// </summary>
        void ShotTempEnd()
        {
            // Restore camera to the recorded end state
            GameCameraSystem.RestoreStateFromBackup(cameraStateBackupEnd);
            // Kill intro overrides
            shotCurrent = null;
            // Return camera control to its original state
            cameraBrain.enabled = true;
            // Clear any previous LTweens
            LeanTween.cancelIfTweening(cameraObject);
            // Set flags
            combat.isScenarioIntroInProgress = false;
            GameCameraSystem.OnCutsceneState(false);

            // Force UI refresh to account for cutscene/intro state and exit visible state
            CIViewLoader.RefreshGameplayUI();
            // Unlike OnIntroEnd, the UI is shown whether or not comms are scheduled, and the post
            // effects switch instantly.
            CIViewLoader.SetGameplayUIVisible(true);
            PostprocessingHelper.SetFadeTarget(0f, true);
            PostprocessingHelper.SetBlackoutTarget(0f, true);
            PostprocessingHelper.SetOutlineTarget(1f, true);
        }
    }
}
