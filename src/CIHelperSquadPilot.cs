/*
 * Fills one pilot card from a persistent pilot entity. It sets the callsign and name labels,
 * builds a bio text extended with auto-combat memory counts, sets a health bar with a concussion
 * threshold bar, and sets a warning button whose tooltip lists the pilot's check issues. Redraw is
 * the only entry point. For a null or non-pilot entity it returns before touching any widget, so
 * the card keeps whatever it last showed. One static StringBuilder serves every instance, so each
 * use starts with Clear.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

public class CIHelperSquadPilot : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances of this class; every Redraw clears it before appending, and the same
    /// builder is reused for the bio text and then the issue tooltip.
    /// </summary>
    private static StringBuilder sb = new StringBuilder();

    public CIScrollViewElementSimple scrollElement;

    public UIWidget widgetFrame;

    public CIButton buttonWarning;

    public UISprite spriteWarningIcon;

    public UISprite spriteWarningBackground;

    public UILabel labelWarningCount;

    [FormerlySerializedAs("barFatigue")]
    public CIHelperPilotHealth helperHealth;

    public UILabel labelPrimary;

    public UILabel labelSecondary;

    public UITexture texturePortrait;

    public void Redraw(PersistentEntity pilot)
    {
        // Entities without the pilot tag are ignored entirely, so no label, bar or warning state
        // is reset for them.
        if (pilot == null || !pilot.isPilotTag)
        {
            return;
        }
        TextUtility.GetPilotIdentificationText(pilot, out string pilotName, out string callsign);
        labelPrimary.text = callsign;
        labelSecondary.text = pilotName;
        // Falls back to the localized "no bio" text both when the bio component is missing and
        // when it holds only whitespace.
        string bioText = (!pilot.hasPilotBio || string.IsNullOrWhiteSpace(pilot.pilotBio.s)) ? Txt.Get("ui_base", "pilot_no_bio") : pilot.pilotBio.s;
        sb.Clear();
        sb.Append(bioText);
        sb.Append("\n");
        // Each auto-combat memory adds a dashed line only when its rounded count is positive: 0
        // encounters adds nothing, while 3 adds a line holding the combined memory text.
        OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_encounters", out int encounterCount);
        if (encounterCount > 0)
        {
            sb.Append("\n— ");
            sb.Append(OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_encounters"));
        }
        OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_victory", out int victoryCount);
        if (victoryCount > 0)
        {
            sb.Append("\n— ");
            sb.Append(OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_victory"));
        }
        OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_takedowns", out int takedownCount);
        if (takedownCount > 0)
        {
            sb.Append("\n— ");
            sb.Append(OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_takedowns"));
        }
        OverworldUtility.TryGetMemoryRounded(pilot, "pilot_auto_combat_kills", out int killCount);
        if (killCount > 0)
        {
            sb.Append("\n— ");
            sb.Append(OverworldUtility.TryGetMemoryTextCombined(pilot, "pilot_auto_combat_kills"));
        }
        // Both bars use the same health limit, so the threshold bar sits at the same scale as the
        // health bar; with limit 100, health 60 and threshold 30, one bar fills 60% and the other
        // 30%.
        float healthLimit = pilot.pilotStats.healthLimit;
        float concussionThreshold = pilot.pilotConcussionInputs.concussionThreshold;
        float health = pilot.pilotHealth.f;
        helperHealth.barPrimary.valueLimit = healthLimit;
        helperHealth.barPrimary.valueRaw = health;
        helperHealth.barThreshold.valueLimit = healthLimit;
        helperHealth.barThreshold.valueRaw = concussionThreshold;
        helperHealth.barPrimary.tooltipHeader = Txt.Get("ui_base", "pilot_tooltip_health_header");
        helperHealth.barPrimary.tooltipContent = UnitUtilities.GetPilotHealthTooltip(pilot);
        // The button counts as having issues only when the component exists and its key list is
        // non-null and non-empty.
        PilotIssues pilotIssues = pilot.hasPilotIssues ? pilot.pilotIssues : null;
        bool hasIssues = pilotIssues != null && pilotIssues.keys != null && pilotIssues.keys.Count > 0;
        buttonWarning.gameObject.SetActive(hasIssues);
        // With no issues the button is hidden and the method stops, so its earlier sprite, colour
        // and tooltip remain on the hidden object.
        if (!hasIssues)
        {
            return;
        }
        // Clears the builder again, so the tooltip is built from scratch and shares no text with
        // the bio.
        sb.Clear();
        EntityCheckSeverity severity = (EntityCheckSeverity)pilotIssues.severity;
        if (severity == EntityCheckSeverity.Critical)
        {
            spriteWarningBackground.color = DataHelperUI.GetColor("checkSeverity_ErrorBackground");
            spriteWarningIcon.spriteName = "s_icon_m_check_error";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "pilot_tooltip_issue_blocked_header");
            sb.Append(Txt.Get("ui_base", "pilot_tooltip_issue_blocked_desc"));
        }
        else if (severity == EntityCheckSeverity.Warning)
        {
            spriteWarningBackground.color = DataHelperUI.GetColor("checkSeverity_WarningBackground");
            spriteWarningIcon.spriteName = "s_icon_m_check_warning";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "pilot_tooltip_issue_warning_header");
            sb.Append(Txt.Get("ui_base", "pilot_tooltip_issue_warning_desc"));
        }
        else
        {
            // Info-level issues get no background colour; alpha 0 makes the background invisible
            // instead of tinting it.
            spriteWarningBackground.alpha = 0f;
            spriteWarningIcon.spriteName = "s_icon_m_check_info";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "pilot_tooltip_issue_note_header");
            sb.Append(Txt.Get("ui_base", "pilot_tooltip_issue_note_desc"));
        }
        int issueCount = 0;
        // Only keys whose check entry exists and matches the overall severity are listed and
        // counted, so the count can be 0 even when keys are present.
        foreach (string key in pilotIssues.keys)
        {
            DataContainerPilotCheck entry = DataMultiLinker<DataContainerPilotCheck>.GetEntry(key);
            if (entry != null && entry.severity == severity)
            {
                // Each issue gets a blank line, a square bullet, its name and a dash. The [aa] and
                // [ff] NGUI alpha tags dim the description and then restore full opacity.
                sb.Append("\n\n■ ");
                sb.Append(entry.textName);
                sb.Append(" — [aa]");
                sb.Append(entry.textDesc);
                sb.Append("[ff]");
                issueCount++;
            }
        }
        buttonWarning.tooltipContent = sb.ToString();
        buttonWarning.tooltipUsed = true;
        labelWarningCount.text = issueCount.ToString();
    }
}
