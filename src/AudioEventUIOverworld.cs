/// <summary>
/// The names of the overworld interface sound events, as the audio banks list them: each constant
/// is its name in lower case words joined by underscores.
/// </summary>
public static class AudioEventUIOverworld
{
    public const string MapEventOptionSelect = "map_event_option_select";
    public const string MapEventWindowClose = "map_event_window_close";
    public const string MapEventWindowOpen = "map_event_window_open";
    public const string UIMapActionComplete = "uimap_action_complete";
    public const string UIMapContestButtonSitePopup = "uimap_contest_button_site_popup";
    public const string UIMapContestButtonSiteTimeout = "uimap_contest_button_site_timeout";
    public const string UIMapContestObjectivePopup = "uimap_contest_objective_popup";
    public const string UIMapContestRecaptureStart = "uimap_contest_recapture_start";
    public const string UIMapContestWarLose = "uimap_contest_war_lose";
    public const string UIMapContestWarWin = "uimap_contest_war_win";
    public const string UIMapCrawlerDeselect = "uimap_crawler_deselect";
    public const string UIMapCrawlerHoverOff = "uimap_crawler_hover_off";
    public const string UIMapCrawlerHoverOn = "uimap_crawler_hover_on";
    public const string UIMapCrawlerMoveConfirm = "uimap_crawler_move_confirm";
    public const string UIMapCrawlerSelect = "uimap_crawler_select";
    public const string UIMapEscalationFriendly = "uimap_escalation_friendly";
    public const string UIMapEscalationHostileLevel0 = "uimap_escalation_hostile_level_0";
    public const string UIMapEscalationHostileLevel1 = "uimap_escalation_hostile_level_1";
    public const string UIMapEscalationHostileLevel2 = "uimap_escalation_hostile_level_2";
    public const string UIMapEscalationHostileLevel3 = "uimap_escalation_hostile_level_3";
    public const string UIMapRepairComplete = "uimap_repair_complete";
    public const string UIMapRepairEmpty = "uimap_repair_empty";
    public const string UIMapRepairPause = "uimap_repair_pause";
    public const string UIMapRepairResume = "uimap_repair_resume";
    public const string UIMapResupplyOptionsAppear = "uimap_resupply_options_appear";
    public const string UIMapResupplyOptionsDisappear = "uimap_resupply_options_disappear";
    public const string UIMapSensorIdentified = "uimap_sensor_identified";
    public const string UIMapSensorInRange = "uimap_sensor_in_range";
    public const string UIMapSensorUnidentified = "uimap_sensor_unidentified";
    public const string UIMapUnitDeselect = "uimap_unit_deselect";
    public const string UIMapUnitHoverOff = "uimap_unit_hover_off";
    public const string UIMapUnitHoverOn = "uimap_unit_hover_on";
    public const string UIMapUnitSelect = "uimap_unit_select";

    public const string UIMapTimePause = "ui_map_time_pause";
    public const string UIMapTime1x = "ui_map_time_1x";
    public const string UIMapTime2x = "ui_map_time_2x";
    public const string UIMapTime3x = "ui_map_time_3x";

    /// <summary>
    /// The cue for a change of the overworld time scale: paused, or the 1x, 2x and 3x speeds.
    /// </summary>
    public static string GetEventForTimer(float timeScale)
    {
        if (timeScale <= 0f)
            return UIMapTimePause;
        if (timeScale < 1.5f)
            return UIMapTime1x;
        if (timeScale < 2.5f)
            return UIMapTime2x;
        return UIMapTime3x;
    }
}
