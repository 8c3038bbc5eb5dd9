/*
 * Fills one unit row from a persistent unit entity. It sets a level and name line, equipment text
 * from the intact left and right parts, an integrity bar with a percentage, and a warning button
 * whose tooltip lists check issues. The row frame is tinted by the hue of the warning background.
 * Redraw is the only entry point and returns without changes for a null or non-unit entity. One
 * static StringBuilder serves every instance and is cleared before building the tooltip.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Systems;
using System.Text;
using UnityEngine;

public class CIHelperSquadUnit : MonoBehaviour
{
    private static StringBuilder sb = new StringBuilder();

    public CIScrollViewElementSimple scrollElement;

    public CIButton buttonWarning;

    public UISprite spriteWarningIcon;

    public UISprite spriteWarningBackground;

    public UILabel labelWarningCount;

    public UISprite spriteFrame;

    public Color colorFrameNormal;

    public Color colorFrameTinted;

    public CIBar barIntegrity;

    public UILabel labelIntegrity;

    public UILabel labelLeftPrimary;

    public UILabel labelLeftSecondary;

    public void Redraw(PersistentEntity unit, bool optionalSquadDisplay = false)
    {
        if (unit == null || !unit.isUnitTag)
        {
            return;
        }
        // The average level is rounded, so 3.6 displays as 4.
        int unitLevel = Mathf.RoundToInt(DataHelperStats.GetAverageUnitLevel(unit));
        string levelText = unitLevel.ToString();
        string unitIdentificationText = TextUtility.GetUnitIdentificationText(unit);
        // Produces text such as "4 | NAME", with the pipe dimmed by the NGUI alpha tags.
        string primaryText = levelText + " [aa]|[ff] " + unitIdentificationText;
        DataHelperStats.GetUnitEHP(unit, out float _, out float ehpLimit, out float ehpNormalized, out int _);
        // A repair status overrides the computed normalized EHP, so the bar and percentage show
        // the repair figure when one exists.
        if (unit.hasRepairStatus)
        {
            ehpNormalized = unit.repairStatus.ehpNormalized;
        }
        // Left and right equipment are found by fixed socket keys; a wrecked part adds nothing to
        // the equipment text.
        EquipmentEntity partLeft = EquipmentUtility.GetPartInUnit(unit, "equipment_left");
        EquipmentEntity partRight = EquipmentUtility.GetPartInUnit(unit, "equipment_right");
        bool hasLeft = partLeft != null;
        bool hasRightIntact = partRight != null && !partRight.isWrecked;
        string armorName = string.Empty;
        string armorIcon = string.Empty;
        if (hasRightIntact)
        {
            armorName = DataHelperEquipment.GetEquipmentGroupName(partRight);
            armorIcon = DataHelperEquipment.GetEquipmentGroupIcon(partRight);
        }
        bool hasLeftIntact = hasLeft && !partLeft.isWrecked;
        string weaponName = string.Empty;
        string weaponIcon = string.Empty;
        if (hasLeftIntact)
        {
            weaponName = DataHelperEquipment.GetEquipmentGroupName(partLeft);
            weaponIcon = DataHelperEquipment.GetEquipmentGroupIcon(partLeft);
        }
        string equipmentText = string.Empty;
        if (hasLeftIntact || hasRightIntact)
        {
            // Armour name comes first here, joined to the weapon name by the localized
            // conjunction; a single intact part shows its own name alone.
            equipmentText = (hasRightIntact ? (hasLeftIntact ? (armorName + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join") + " " + weaponName) : armorName) : weaponName);
        }
        barIntegrity.valueLimit = ehpLimit;
        // ehpNormalized is 0..1; e.g. limit 800 at 0.75 fills 600 and the label reads 75%.
        barIntegrity.valueRaw = ehpLimit * ehpNormalized;
        labelIntegrity.text = $"{Mathf.RoundToInt(ehpNormalized * 100f)}%";
        labelLeftPrimary.text = primaryText;
        labelLeftSecondary.text = equipmentText;
        UnitIssues unitIssues = unit.hasUnitIssues ? unit.unitIssues : null;
        bool hasIssues = unitIssues != null && unitIssues.keys != null && unitIssues.keys.Count > 0;
        buttonWarning.gameObject.SetActive(hasIssues);
        // Without issues the warning button is hidden and the frame gradient returns to the normal
        // colour, so an earlier tint does not remain.
        if (!hasIssues)
        {
            spriteFrame.gradientTop = colorFrameNormal;
            return;
        }
        sb.Clear();
        EntityCheckSeverity severity = (EntityCheckSeverity)unitIssues.severity;
        if (severity == EntityCheckSeverity.Critical)
        {
            spriteWarningBackground.color = DataHelperUI.GetColor("checkSeverity_ErrorBackground");
            spriteWarningIcon.spriteName = "s_icon_m_check_error";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "unit_list_issues_blocked_header");
            sb.Append(Txt.Get("ui_base", "briefing_squad_issues_critical_desc") + ":");
        }
        else if (severity == EntityCheckSeverity.Warning)
        {
            spriteWarningBackground.color = DataHelperUI.GetColor("checkSeverity_WarningBackground");
            spriteWarningIcon.spriteName = "s_icon_m_check_warning";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_warning_header");
            sb.Append(Txt.Get("ui_base", "briefing_squad_issues_warning_desc") + ":");
        }
        else
        {
            // Info-level issues make the warning background fully transparent, which later also
            // stops the frame from being tinted.
            spriteWarningBackground.alpha = 0f;
            spriteWarningIcon.spriteName = "s_icon_m_check_info";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_notes_header");
            sb.Append(Txt.Get("ui_base", "briefing_squad_issues_notes_desc") + ":");
        }
        int issueCount = 0;
        // Only existing entries matching the overall severity are listed and counted, in the
        // shared bullet and alpha-tag format.
        foreach (string key in unitIssues.keys)
        {
            DataContainerUnitCheck entry = DataMultiLinker<DataContainerUnitCheck>.GetEntry(key);
            if (entry != null && entry.severity == severity)
            {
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
        // The frame stays untinted when no entry matched the severity or when the background is
        // transparent (the info case).
        if (issueCount == 0 || spriteWarningBackground.alpha <= 0f)
        {
            spriteFrame.gradientTop = colorFrameNormal;
            return;
        }
        // Keeps the saturation and brightness of colorFrameTinted but takes the hue of the warning
        // background, so the frame matches the error or warning colour in hue only.
        float hue = new HSBColor(spriteWarningBackground.color).h;
        HSBColor colorTinted = new HSBColor(colorFrameTinted);
        colorTinted.h = hue;
        spriteFrame.gradientTop = colorTinted.ToColor();
    }
}
