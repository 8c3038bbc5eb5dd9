/// <summary>
/// The names of the overworld interface sound events, as the audio banks list them: each constant
/// is its name in lower case words joined by underscores.
/// </summary>
public static class AudioEventUIOverworld
{
    public const string MapEventOptionSelect = "map_event_option_select";
    public const string MapEventWindowClose = "map_event_window_close";
    public const string MapEventWindowOpen = "map_event_window_open";
    public const string UIMapActionComplete = "ui_map_action_complete";
    public const string UIMapContestButtonSitePopup = "ui_map_contest_button_site_popup";
    public const string UIMapContestButtonSiteTimeout = "ui_map_contest_button_site_timeout";
    public const string UIMapContestObjectivePopup = "ui_map_contest_objective_popup";
    public const string UIMapContestRecaptureStart = "ui_map_contest_recapture_start";
    public const string UIMapContestWarLose = "ui_map_contest_war_lose";
    public const string UIMapContestWarWin = "ui_map_contest_war_win";
    public const string UIMapCrawlerDeselect = "ui_map_crawler_deselect";
    public const string UIMapCrawlerHoverOff = "ui_map_crawler_hover_off";
    public const string UIMapCrawlerHoverOn = "ui_map_crawler_hover_on";
    public const string UIMapCrawlerMoveConfirm = "ui_map_crawler_move_confirm";
    public const string UIMapCrawlerSelect = "ui_map_crawler_select";
    public const string UIMapEscalationFriendly = "ui_map_escalation_friendly";
    /// <summary>
    /// Four hostile escalation levels, 0 to 3, each have their own cue; no constant exists for a
    /// level outside that range.
    /// </summary>
    public const string UIMapEscalationHostileLevel0 = "ui_map_escalation_hostile_level_0";
    public const string UIMapEscalationHostileLevel1 = "ui_map_escalation_hostile_level_1";
    public const string UIMapEscalationHostileLevel2 = "ui_map_escalation_hostile_level_2";
    public const string UIMapEscalationHostileLevel3 = "ui_map_escalation_hostile_level_3";
    public const string UIMapRepairComplete = "ui_map_repair_complete";
    public const string UIMapRepairEmpty = "ui_map_repair_empty";
    public const string UIMapRepairPause = "ui_map_repair_pause";
    public const string UIMapRepairResume = "ui_map_repair_resume";
    public const string UIMapResupplyOptionsAppear = "ui_map_resupply_options_appear";
    public const string UIMapResupplyOptionsDisappear = "ui_map_resupply_options_disappear";
    public const string UIMapSensorIdentified = "ui_map_sensor_identified";
    public const string UIMapSensorInRange = "ui_map_sensor_in_range";
    public const string UIMapSensorUnidentified = "ui_map_sensor_unidentified";
    public const string UIMapUnitDeselect = "ui_map_unit_deselect";
    public const string UIMapUnitHoverOff = "ui_map_unit_hover_off";
    public const string UIMapUnitHoverOn = "ui_map_unit_hover_on";
    public const string UIMapUnitSelect = "ui_map_unit_select";

    /// <summary>
    /// These four are the only cues GetEventForTimer can return.
    /// </summary>
    public const string UIMapTimePause = "ui_map_time_pause";
    public const string UIMapTime1x = "ui_map_time_1x";
    public const string UIMapTime2x = "ui_map_time_2x";
    public const string UIMapTime3x = "ui_map_time_3x";

    /// <summary>
    /// The cue for a change of the overworld time scale: paused, or the 1x, 2x and 3x speeds.
    /// </summary>
    public static string GetEventForTimer(float timeScale)
    {
        // Zero and negative scales both count as paused.
        if (timeScale <= 0f)
            return UIMapTimePause;
        // The thresholds lie halfway between the speeds, so the scale goes to the nearest one:
        // 1.49 gives 1x, 1.5 gives 2x and 2.5 gives 3x.
        if (timeScale < 1.5f)
            return UIMapTime1x;
        if (timeScale < 2.5f)
            return UIMapTime2x;
        // Every scale from 2.5 up, such as 4 or 10, gives 3x. A NaN scale also ends here, because
        // every comparison above is false for it.
        return UIMapTime3x;
    }
}
