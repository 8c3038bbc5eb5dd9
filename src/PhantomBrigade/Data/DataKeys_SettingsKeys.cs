/*
 * String keys for every player setting, grouped by display, UI, graphics, game, combat, audio,
 * input per device and accessibility. Two delegate types apply a game setting or a difficulty
 * setting from its raw string value. Most keys follow a lowercase group_name pattern, and any
 * lookup compares the string value, not the C# field name.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class SettingKeys
    {
        /// <summary>
        /// The framerate field maps to the shorter string display_fps_limit, so search by value
        /// when tracing where a key is read.
        /// </summary>
        public const string Display_FramerateLimit = "display_fps_limit";
        public const string Display_Mode = "display_mode";
        public const string Display_Resolution = "display_resolution";
        public const string Display_Sync = "display_sync";

        /// <summary>
        /// The UI scaling and constraint keys keep the display_ prefix even though they form their
        /// own group.
        /// </summary>
        public const string Display_UI_Scaling = "display_ui_scaling";
        public const string Display_UI_Constraint = "display_ui_constraint";

        /// <summary>
        /// The post-processing fields shorten to pps in their strings; for example,
        /// Graphics_PostprocessingAO is graphics_pps_ao.
        /// </summary>
        public const string Graphics_AntiAliasing = "graphics_antialiasing";
        public const string Graphics_FilterBrightness = "graphics_filter_brightness";
        public const string Graphics_FilterContrast = "graphics_filter_contrast";
        public const string Graphics_PostprocessingAO = "graphics_pps_ao";
        public const string Graphics_PostprocessingBloom = "graphics_pps_bloom";
        public const string Graphics_PostprocessingBlur = "graphics_pps_blur";
        public const string Graphics_PostprocessingChromatic = "graphics_pps_chromatic";
        public const string Graphics_ShadowQuality = "graphics_shadow_quality";
        public const string Graphics_Texture_Quality = "graphics_texture_quality";
        public const string Graphics_Texture_Filtering = "graphics_texture_filtering";
        public const string Graphics_Pool_Limit = "graphics_pool_limit";
        public const string Graphics_Replay_SamplingFrequency = "graphics_replay_sampling_frequency";

        /// <summary>
        /// General game keys for language and analytics.
        /// </summary>
        public const string Game_Language = "game_language";
        public const string Game_Analytics = "game_analytics";

        /// <summary>
        /// Combat keys all begin with game_combat_, which nests combat under the game group in the
        /// string namespace.
        /// </summary>
        public const string Game_Combat_TargetingDetailed = "game_combat_targeting_detailed";
        public const string Game_Combat_DamageNumbers = "game_combat_damage_numbers";
        public const string Game_Combat_TimeReset = "game_combat_time_reset";
        public const string Game_Combat_TimeFromPaths = "game_combat_time_from_paths";
        public const string Game_Combat_EventLog = "game_combat_event_log";

        /// <summary>
        /// The prediction keys split projectile display and decal display into separate values.
        /// </summary>
        public const string Game_Combat_PredictionProjectiles = "game_combat_prediction_projectiles";
        public const string Game_Combat_PredictionDecals = "game_combat_prediction_decals";

        /// <summary>
        /// Audio keys: four volume values plus two mode switches, mono and compressed.
        /// </summary>
        public const string Audio_MainVolume = "audio_volume_main";
        public const string Audio_MusicVolume = "audio_volume_music";
        public const string Audio_SoundVolume = "audio_volume_sound";
        public const string Audio_VoiceVolume = "audio_volume_voice";
        public const string Audio_ModeMono = "audio_mode_mono";
        public const string Audio_ModeCompressed = "audio_mode_compressed";

        /// <summary>
        /// Gamepad keys; only the gamepad has a scrub sensitivity key.
        /// </summary>
        public const string Input_GamepadLookSensitivityVertical = "input_gamepad_look_sensitivity_vertical";
        public const string Input_GamepadLookSensitivityHorizontal = "input_gamepad_look_sensitivity_horizontal";
        public const string Input_GamepadLookInvertVertical = "input_gamepad_look_invert_vertical";
        public const string Input_GamepadMoveSensitivity = "input_gamepad_move_sensitivity";
        public const string Input_GamepadZoomSensitivity = "input_gamepad_zoom_sensitivity";
        public const string Input_GamepadScrubSensitivity = "input_gamepad_scrub_sensitivity";

        /// <summary>
        /// Mouse keys add edge scrolling and locking to the window, which the other devices lack.
        /// </summary>
        public const string Input_MouseEdgeScrolling = "input_mouse_edge_scrolling";
        public const string Input_MouseLockToWindow = "input_mouse_lock_to_window";
        public const string Input_MouseLookSensitivityVertical = "input_mouse_look_sensitivity_vertical";
        public const string Input_MouseLookSensitivityHorizontal = "input_mouse_look_sensitivity_horizontal";
        public const string Input_MouseLookInvertVertical = "input_mouse_look_invert_vertical";
        public const string Input_MouseMoveSensitivity = "input_mouse_move_sensitivity";
        public const string Input_MouseZoomSensitivity = "input_mouse_zoom_sensitivity";

        /// <summary>
        /// The keyboard keys are only the set all three devices share: look sensitivity per axis,
        /// inverted vertical look, and move and zoom sensitivity.
        /// </summary>
        public const string Input_KeyboardLookSensitivityVertical = "input_keyboard_look_sensitivity_vertical";
        public const string Input_KeyboardLookSensitivityHorizontal = "input_keyboard_look_sensitivity_horizontal";
        public const string Input_KeyboardLookInvertVertical = "input_keyboard_look_invert_vertical";
        public const string Input_KeyboardMoveSensitivity = "input_keyboard_move_sensitivity";
        public const string Input_KeyboardZoomSensitivity = "input_keyboard_zoom_sensitivity";

        /// <summary>
        /// Accessibility keys shorten their prefix to access_ in the string values.
        /// </summary>
        public const string Accessibility_FlashingReduction = "access_flashing_reduction";
        public const string Accessibility_OverworldGlitchEffect = "access_overworld_glitch_effect";
        public const string Accessibility_MainMenuVideo = "access_main_menu_video";
        public const string Accessibility_BaseMotion = "access_base_motion";
    }

    /// <summary>
    /// Handler signature for applying a game setting. The value arrives as a raw string whatever
    /// the setting's kind, so each handler converts it itself.
    /// </summary>
    public delegate void SettingImplementationDelegate(DataContainerGameSetting definition, string valueRaw);
    /// <summary>
    /// The same shape for difficulty settings, taking a difficulty definition in place of a game
    /// setting definition.
    /// </summary>
    public delegate void SettingImplementationDifficultyDelegate(DataContainerDifficultySetting definition, string valueRaw);
}
