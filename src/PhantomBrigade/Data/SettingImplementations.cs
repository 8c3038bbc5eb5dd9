/*
 * Static handlers that each take one raw setting string, parse it, often clamp it, and push the
 * result into Unity engine settings, post-processing, audio parameters, input sensitivities or UI
 * and combat flags. Every handler has the same signature, and none of them reads the definition
 * argument. Handlers that parse an int, float or vector return early on a failed parse, so the
 * previous value stays in effect. Handlers that parse a bool assign the result of TryParseBool
 * directly. The one piece of shared state is the fullscreen flag that Display_Mode stores and
 * Display_Resolution reads, so mode has to be applied before resolution for a new mode to take
 * effect.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using PhantomBrigade;
using PhantomBrigade.Game;
using PhantomBrigade.Combat.Systems;
using PI.NGSS;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Methods are grouped by setting category and named after the setting they apply, sharing one
    /// signature so they can be called interchangeably with a definition and its raw value.
    /// </summary>
    public static class SettingImplementations
    {
        // === DISPLAY ===

        private static bool fullscreenLast;

        /// <summary>
        /// Changing the mode here does not touch the screen at all; the new fullscreen state only
        /// takes effect the next time Display_Resolution calls Screen.SetResolution.
        /// </summary>
        public static void Display_Mode(DataContainerGameSetting definition, string valueRaw)
        {
            // Kept in the static field read by Display_Resolution, so it persists between calls.
            fullscreenLast = SettingUtility.TryParseBool(valueRaw);

            // override timeout that applies when user is idle for a while
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        /// <summary>
        /// The raw value is parsed as a two-component vector of width and height, and each
        /// component is rounded to the nearest integer, e.g. (1919.6, 1080.2) becomes 1920 x 1080.
        /// </summary>
        public static void Display_Resolution(DataContainerGameSetting definition, string valueRaw)
        {
            Vector2 res;
            // On a parse failure neither the aspect ratio nor the resolution is changed.
            if (!SettingUtility.TryParseVector2(valueRaw, out res))
            {
                return;
            }

            int width = Mathf.RoundToInt(res.x);
            int height = Mathf.RoundToInt(res.y);
            
            // needs to happen before screen is resized if it's going to have effect
            if (AspectRatioController.ins != null)
            {
                AspectRatioController.ins.SetAspectRatio(width, height, false);
            }

            // Uses the fullscreen flag from the last Display_Mode call; if mode was never applied,
            // the field's default of false is used.
            Screen.SetResolution(width, height, fullscreenLast);
        }

        public static void Display_Sync(DataContainerGameSetting definition, string valueRaw)
        {
            int sync;
            if (!SettingUtility.TryParseInt(valueRaw, out sync))
            {
                return;
            }

            // Clamped to 0..2, the range Unity's vSyncCount accepts: 0 disables vsync, 1 syncs
            // every vertical blank, 2 every second one. For example, 5 becomes 2 and -3 becomes 0.
            sync = Mathf.Max(0, sync);
            sync = Mathf.Min(2, sync);
            QualitySettings.vSyncCount = sync;
        }

        public static void Display_FramerateLimit(DataContainerGameSetting definition, string valueRaw)
        {
            int framerateLimit;
            if (!SettingUtility.TryParseInt(valueRaw, out framerateLimit))
            {
                return;
            }

            // Clamped to -1..300, e.g. 500 becomes 300 and -10 becomes -1; -1 tells Unity to use
            // the platform default rate, while 0 passes through the clamp unchanged.
            framerateLimit = Mathf.Max(framerateLimit, -1);
            framerateLimit = Mathf.Min(framerateLimit, 300);
            Application.targetFrameRate = framerateLimit;
        }

        public static void Display_UI_Scaling(DataContainerGameSetting definition, string valueRaw)
        {
            int height;
            if (!SettingUtility.TryParseInt(valueRaw, out height))
            {
                return;
            }

            // The target UI height is clamped to 720..2160, e.g. 4000 becomes 2160 and 600 becomes
            // 720.
            height = Mathf.Max(720, height);
            height = Mathf.Min(2160, height);
            // The UI is switched off now, and the delayed callback switches it back on and only
            // then applies the new scale one frame later, so the scale is set while the UI is
            // active again.
            CIViewLoader.SetUIActive(false);
            Co.DelayFrames(1, () => {
                CIViewLoader.SetUIActive(true);
                CIViewLoader.SetUIScale(height); 
            });
        }

        public static void Display_UI_Constraint(DataContainerGameSetting definition, string valueRaw)
        {
            NGUITools.screenSizeConstraint = SettingUtility.TryParseBool(valueRaw);
        }

        // === GRAPHICS ===
        public static void Graphics_AntiAliasing(DataContainerGameSetting definition, string valueRaw)
        {
            // Option 0 selects low-quality SMAA, 1 high-quality SMAA, and 2 temporal AA; any other
            // value passes the checks but changes nothing.
            int aaOption;
            if (!SettingUtility.TryParseInt(valueRaw, out aaOption))
            {
                return;
            }

            Camera camera = GameCameraSystem.GetCamera();
            // Without a camera or a PostProcessLayer on it, the setting is dropped rather than
            // stored for later.
            PostProcessLayer postprocessingLayer = camera != null ? camera.GetComponent<PostProcessLayer>() : null;
            if (postprocessingLayer == null)
            {
                return;
            }

            if (aaOption == 0 || aaOption == 1)
            {
                // The camera-relative TAA component is turned off whenever SMAA is selected, so
                // only one AA technique is active.
                camera.GetComponent<CameraRelativeTAA>().SetEnabled(false);
                postprocessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                if (postprocessingLayer.subpixelMorphologicalAntialiasing != null)
                {
                    postprocessingLayer.subpixelMorphologicalAntialiasing.quality = aaOption == 0 ? SubpixelMorphologicalAntialiasing.Quality.Low : SubpixelMorphologicalAntialiasing.Quality.High;
                }
            }
            else if (aaOption == 2)
            {
                // The custom TAA component is only enabled when the layer has temporal AA
                // settings; otherwise the mode is switched but the component keeps its previous
                // state.
                postprocessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                if (postprocessingLayer.temporalAntialiasing != null)
                {
                    camera.GetComponent<CameraRelativeTAA>().SetEnabled(true);
                }
            }
        }

        public static void Graphics_FilterBrightness(DataContainerGameSetting definition, string valueRaw)
        {
            float brightness;
            if (!SettingUtility.TryParseFloat(valueRaw, out brightness))
            {
                return;
            }

            // Brightness is limited to -1..1 before being handed over as post exposure, so
            // out-of-range values saturate instead of failing.
            brightness = Mathf.Clamp(brightness, -1f, 1f);
            PostprocessingHelper.EditProfilePostExposure(brightness);
        }

        public static void Graphics_FilterContrast(DataContainerGameSetting definition, string valueRaw)
        {
            float contrast;
            if (!SettingUtility.TryParseFloat(valueRaw, out contrast))
            {
                return;
            }

            contrast = Mathf.Clamp(contrast, -1f, 1f);
            // The -1..1 value is scaled to -25..25, e.g. 0.4 becomes a contrast of 10 and -1
            // becomes -25.
            contrast *= 25f;
            PostprocessingHelper.EditProfileContrast(contrast);
        }

        public static void Graphics_PostprocessingAO(DataContainerGameSetting definition, string valueRaw)
        {
            int option;
            if (!SettingUtility.TryParseInt(valueRaw, out option))
            {
                return;
            }

            // Option 0 turns off both occlusion paths, 1 enables only the profile AO, and 2
            // enables the profile AO and also the AmplifyOcclusionEffect on the camera.
            PostprocessingHelper.EditProfileAO(option == 1 || option == 2);

            bool enabled = option == 2;
            Camera camera = GameCameraSystem.GetCamera();
            // The camera component is optional; if it is missing, only the profile change applies.
            AmplifyOcclusionEffect effect = camera != null ? camera.GetComponent<AmplifyOcclusionEffect>() : null;
            if (effect != null)
            {
                effect.enabled = enabled;
            }
        }

        public static void Graphics_PostprocessingBloom(DataContainerGameSetting definition, string valueRaw)
        {
            float intensity;
            if (!SettingUtility.TryParseFloat(valueRaw, out intensity))
            {
                return;
            }

            // Bloom intensity is limited to 0..1, e.g. 1.5 becomes 1.
            intensity = Mathf.Clamp(intensity, 0f, 1f);
            PostprocessingHelper.EditProfileBloom(intensity);
        }

        public static void Graphics_PostprocessingBlur(DataContainerGameSetting definition, string valueRaw)
        {
            float intensity;
            if (!SettingUtility.TryParseFloat(valueRaw, out intensity))
            {
                return;
            }

            // Blur intensity is limited to 0..1 the same way as bloom.
            intensity = Mathf.Clamp(intensity, 0f, 1f);
            PostprocessingHelper.EditProfileBlur(intensity);
        }

        public static void Graphics_PostprocessingChromatic(DataContainerGameSetting definition, string valueRaw)
        {
            bool enabled = SettingUtility.TryParseBool(valueRaw);
            PostprocessingHelper.EditProfileAberration(enabled);
        }

        public static void Graphics_ShadowQuality(DataContainerGameSetting definition, string valueRaw)
        {
            int shadowQuality;
            if (!SettingUtility.TryParseInt(valueRaw, out shadowQuality))
            {
                return;
            }

            // The chain goes from the sky singleton to its light source to the shadow mapper on
            // that light; if any link is missing, the setting is dropped.
            TOD_Sky skyComponent = TOD_Sky.Instance;
            Light shadowSource = skyComponent != null ? skyComponent.Components.LightSource : null;
            NGSS_Directional shadowMapper = shadowSource != null ? shadowSource.GetComponent<NGSS_Directional>() : null;
            if (shadowMapper == null)
            {
                return;
            }

            // Zero or below turns shadows off and leaves the map resolution untouched, while any
            // positive value enables soft shadows.
            bool enableShadows = shadowQuality > 0;
            bool shadowsActive = shadowSource.shadows == LightShadows.Soft;
            // The light's shadow mode is written only when its current soft-shadow state differs
            // from the wanted one.
            if (enableShadows != shadowsActive)
            {
                shadowSource.shadows = enableShadows ? LightShadows.Soft : LightShadows.None;
            }

            if (enableShadows)
            {
                // Values 1 to 4 map to VeryLow, Low, Med and High, and anything from 5 up falls
                // through to Ultra, e.g. 9 gives Ultra.
                if (shadowQuality == 1)
                {
                    shadowMapper.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.VeryLow;
                }
                else if (shadowQuality == 2)
                {
                    shadowMapper.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.Low;
                }
                else if (shadowQuality == 3)
                {
                    shadowMapper.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.Med;
                }
                else if (shadowQuality == 4)
                {
                    shadowMapper.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.High;
                }
                else
                {
                    shadowMapper.NGSS_SHADOWS_RESOLUTION = NGSS_Directional.ShadowMapResolution.Ultra;
                }
            }
        }

        public static void Graphics_TextureFiltering(DataContainerGameSetting definition, string valueRaw)
        {
            int filteringOption;
            if (!SettingUtility.TryParseInt(valueRaw, out filteringOption))
            {
                return;
            }

            // Options 1 and 2 both give plain Enable; 0 and every other value disable anisotropic
            // filtering.
            if (filteringOption == 1 || filteringOption == 2)
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            }
            else
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            }
        }

        public static void Graphics_TextureQuality(DataContainerGameSetting definition, string valueRaw)
        {
            int option;
            if (!SettingUtility.TryParseInt(valueRaw, out option))
            {
                return;
            }

            // Clamped to 0..3 for masterTextureLimit, where each step drops one mip level, halving
            // texture resolution, e.g. 3 renders textures at one eighth of their size.
            option = Mathf.Max(0, option);
            option = Mathf.Min(3, option);
            QualitySettings.masterTextureLimit = option;
        }

        public static void Graphics_Pool_Limit(DataContainerGameSetting definition, string valueRaw)
        {
        }

        public static void Graphics_Replay_SamplingFrequency(DataContainerGameSetting definition, string valueRaw)
        {
            float interval;
            if (!SettingUtility.TryParseFloat(valueRaw, out interval))
            {
                return;
            }

            // The parsed interval is passed on unclamped, so any range limits are left to the
            // replay helper.
            CombatReplayHelper.UpdateSamplingFrequency(interval);
        }

        // === GAME ===
        public static void Game_Analytics(DataContainerGameSetting definition, string valueRaw)
        {
            // Only records the user's choice in the wrapper's static flag.
            AnalyticsWrapper.enabledFromUserSettings = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Game_Language(DataContainerGameSetting definition, string valueRaw)
        {
            // The incoming key is compared case-insensitively with the last applied one; an
            // identical key skips reloading, but the view refresh below still runs.
            string lastLocalization = DataManagerText.localizationKeyLast;
            if (string.Equals(lastLocalization, valueRaw, StringComparison.InvariantCultureIgnoreCase))
            {
                Debug.LogWarning("Skipping language application | Last applied and last passed value: " + lastLocalization);
            }
            else if (string.Equals(valueRaw, "English", StringComparison.InvariantCultureIgnoreCase))
            {
                // English needs no loaded localization data, so any loaded localization is flushed
                // instead of loading one for that key.
                Debug.Log("Applying language selection | Last value: " + lastLocalization + " | New raw value: " + valueRaw + " | This does not require localization data and will be handled with the library.");
                DataManagerText.FlushLocalization();
            }
            else
            {
                Debug.Log("Applying language selection | Last value: " + lastLocalization + " | New raw value: " + valueRaw);
                // Every other key, including unknown ones, is handed to the loader as-is.
                DataManagerText.LoadLocalizationFromKey(valueRaw);
            }

            // The views fill their labels again in the language now in use.
            CIViewLoader.RefreshLocalization();
        }

        public static void Game_Combat_TargetingDetailed(DataContainerGameSetting definition, string valueRaw)
        {
            // Controls whether targeting detail stays visible permanently.
            CIViewCombatMarkerTargeting.detailVisiblePermanently = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Game_Combat_DamageNumbers(DataContainerGameSetting definition, string valueRaw)
        {
            CIViewCombatPopups.damageTextEnabled = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Game_Combat_TimeReset(DataContainerGameSetting definition, string valueRaw)
        {
            ActionProjectionSystem.timeResetOnInactivity = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Game_Combat_TimeFromPaths(DataContainerGameSetting definition, string valueRaw)
        {
            int value;
            if (!SettingUtility.TryParseInt(valueRaw, out value))
            {
                return;
            }

            // Clamped to 0..2: 0 disables scanning, 1 scans only the selection, and 2 scans with
            // the selection-only restriction off, e.g. 7 is treated as 2.
            value = Mathf.Max(0, value);
            value = Mathf.Min(2, value);
            CombatUILinkInWorldScrubbing.scanOnlySelection = value == 1;
            CombatUILinkInWorldScrubbing.scanEnabled = value != 0;
        }

        public static void Game_Combat_EventLog(DataContainerGameSetting definition, string valueRaw)
        {
            // Goes through a setter method instead of a field so the event log can react to the
            // change.
            CIViewCombatEventLog.SetLogDisplayFlag(SettingUtility.TryParseBool(valueRaw));
        }

        public static void Game_Combat_PredictionProjectiles(DataContainerGameSetting definition, string valueRaw)
        {
            // Projectile and decal prediction are separate flags, so each can be toggled alone.
            ActionProjectionSystem.displayProjectilePrediction = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Game_Combat_PredictionDecals(DataContainerGameSetting definition, string valueRaw)
        {
            ActionProjectionSystem.displayDecalPrediction = SettingUtility.TryParseBool(valueRaw);
        }

        // === AUDIO ===
        
        public static void Audio_MainVolume(DataContainerGameSetting definition, string valueRaw)
        {
            float volume;
            if (!SettingUtility.TryParseFloat(valueRaw, out volume))
            {
                return;
            }

            // The 0..1 volume is clamped and scaled to the 0..100 range sent to the audio
            // parameter, e.g. 0.35 becomes 35 and 1.4 becomes 100.
            float volumeNormalized = Mathf.Clamp01(volume) * 100f;
            AudioUtility.CreateAudioSyncUpdate("volume_main", volumeNormalized);

            // The video helper receives the unclamped parsed volume, and UpdateVolume is called
            // after the new value is stored.
            VideoHelper.OnMainVolume(volume);
            VideoHelper.UpdateVolume();
        }

        public static void Audio_MusicVolume(DataContainerGameSetting definition, string valueRaw)
        {
            float volume;
            if (!SettingUtility.TryParseFloat(valueRaw, out volume))
            {
                return;
            }

            float volumeNormalized = Mathf.Clamp01(volume) * 100f;
            // Music volume is only sent to the audio parameter; unlike the main, sound and voice
            // volumes, it is not passed to the video helper.
            AudioUtility.CreateAudioSyncUpdate("volume_music", volumeNormalized);
        }

        public static void Audio_SoundVolume(DataContainerGameSetting definition, string valueRaw)
        {
            float volume;
            if (!SettingUtility.TryParseFloat(valueRaw, out volume))
            {
                return;
            }

            float volumeNormalized = Mathf.Clamp01(volume) * 100f;
            // Sound effects use the same 0..100 scaling and then also update the video helper's
            // sound volume.
            AudioUtility.CreateAudioSyncUpdate("volume_sfx", volumeNormalized);

            VideoHelper.OnSoundVolume(volume);
            VideoHelper.UpdateVolume();
        }

        public static void Audio_VoiceVolume(DataContainerGameSetting definition, string valueRaw)
        {
            float volume;
            if (!SettingUtility.TryParseFloat(valueRaw, out volume))
            {
                return;
            }

            float volumeNormalized = Mathf.Clamp01(volume) * 100f;
            // Voice volume follows the same pattern, going to the audio parameter and then to the
            // video helper.
            AudioUtility.CreateAudioSyncUpdate("volume_vo", volumeNormalized);

            VideoHelper.OnVoiceVolume(volume);
            VideoHelper.UpdateVolume();
        }

        public static void Audio_ModeMono(DataContainerGameSetting definition, string valueRaw)
        {
            // The bool is sent as 1 or 0 because the audio sync update carries a numeric value.
            int monoFlag = SettingUtility.TryParseBool(valueRaw) ? 1 : 0;
            AudioUtility.CreateAudioSyncUpdate("audio_mono", monoFlag);
        }

        public static void Audio_ModeCompressed(DataContainerGameSetting definition, string valueRaw)
        {
            int compressionFlag = SettingUtility.TryParseBool(valueRaw) ? 1 : 0;
            // Compressed mode is encoded as 1 or 0, the same way as mono mode.
            AudioUtility.CreateAudioSyncUpdate("audio_compressed", compressionFlag);
        }

        // === INPUT ===

        // --- GAMEPAD ---

        public static void Input_GamepadLookSensitivityVertical(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            // Sensitivities are stored without clamping, so any range limits must come from the
            // setting's own options.
            InputHelper.gamepadLookSensitivityVertical = value;
        }

        public static void Input_GamepadLookSensitivityHorizontal(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.gamepadLookSensitivityHorizontal = value;
        }

        public static void Input_GamepadLookInvertVertical(DataContainerGameSetting definition, string valueRaw)
        {
            // Inversion flags are stored separately per device: gamepad, mouse and keyboard.
            InputHelper.gamepadLookInvertVertical = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Input_GamepadMoveSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.gamepadMoveSensitivity = value;
        }

        public static void Input_GamepadZoomSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.gamepadZoomSensitivity = value;
        }

        public static void Input_GamepadScrubSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }

            // The scrub sensitivity is stored unclamped, like the other gamepad values.
            InputHelper.gamepadScrubSensitivity = value;
        }

        // --- MOUSE & KEYBOARD ---

        public static void Input_MouseEdgeScrolling(DataContainerGameSetting definition, string valueRaw)
        {
            // Edge scrolling is toggled through the sidescroll helper rather than a plain field.
            CIHelperSidescroll.SetActive(SettingUtility.TryParseBool(valueRaw));
        }

        public static void Input_MouseLockToWindow(DataContainerGameSetting definition, string valueRaw)
        {
            // Confined keeps the cursor inside the game window, while None releases it.
            Cursor.lockState = SettingUtility.TryParseBool(valueRaw) ? CursorLockMode.Confined : CursorLockMode.None;
        }

        public static void Input_MouseLookSensitivityVertical(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            // Mouse look sensitivity is stored per axis, without clamping.
            InputHelper.mouseLookSensitivityVertical = value;
        }

        public static void Input_MouseLookSensitivityHorizontal(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.mouseLookSensitivityHorizontal = value;
        }

        public static void Input_MouseLookInvertVertical(DataContainerGameSetting definition, string valueRaw)
        {
            InputHelper.mouseLookInvertVertical = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Input_MouseMoveSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.mouseMoveSensitivity = value;
        }

        public static void Input_MouseZoomSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            // Mouse zoom sensitivity is stored unclamped.
            InputHelper.mouseZoomSensitivity = value;
        }

        public static void Input_KeyboardLookSensitivityVertical(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            // Keyboard look sensitivity has its own per-axis fields, separate from the mouse ones.
            InputHelper.keyboardLookSensitivityVertical = value;
        }

        public static void Input_KeyboardLookSensitivityHorizontal(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.keyboardLookSensitivityHorizontal = value;
        }

        public static void Input_KeyboardLookInvertVertical(DataContainerGameSetting definition, string valueRaw)
        {
            InputHelper.keyboardLookInvertVertical = SettingUtility.TryParseBool(valueRaw);
        }

        public static void Input_KeyboardMoveSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            InputHelper.keyboardMoveSensitivity = value;
        }

        public static void Input_KeyboardZoomSensitivity(DataContainerGameSetting definition, string valueRaw)
        {
            float value;
            if (!SettingUtility.TryParseFloat(valueRaw, out value))
            {
                return;
            }
            // Keyboard zoom sensitivity is stored unclamped.
            InputHelper.keyboardZoomSensitivity = value;
        }

        // === ACCESSIBILITY ===
        public static void Accessibility_FlashingReduction(DataContainerGameSetting definition, string valueRaw)
        {
            bool enabled = SettingUtility.TryParseBool(valueRaw);
            // The flag is handed to the post-processing helper, which owns how flashing is
            // reduced.
            PostprocessingHelper.SetFlashReduction(enabled);
        }

        public static void Accessibility_OverworldGlitchEffect(DataContainerGameSetting definition, string valueRaw)
        {
            bool enabled = SettingUtility.TryParseBool(valueRaw);
            OverworldVFX vfx;
            // The flag is only written when the overworld VFX object actually carries an
            // OverworldVFX component.
            OverworldSceneHelper.ins.overworldVFX.TryGetComponent<OverworldVFX>(out vfx);
            if (vfx != null)
            {
                vfx.worldScanEnabled = enabled;
            }
        }

        public static void Accessibility_MainMenuVideo(DataContainerGameSetting definition, string valueRaw)
        {
            bool enabled = SettingUtility.TryParseBool(valueRaw);

            // The flag is stored before the background is refreshed, so the refresh runs after the
            // new value is in place.
            CIViewPauseRoot.ins.mainMenuVideo = enabled;
            CIViewPauseRoot.ins.RefreshBackground();
        }

        public static void Accessibility_BaseMotion(DataContainerGameSetting definition, string valueRaw)
        {
            bool enabled = SettingUtility.TryParseBool(valueRaw);

            // The static movement flag is set first, and then the root instance refreshes its
            // movement visuals.
            HQHelperRoot.enableMovement = enabled;
            HQHelperRoot.ins.RefreshMovementVisuals();
        }

    }
}
