using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Systems;
using System.Text;
using UnityEngine;

/// <summary>
/// Card for one unit: level and name, equipment summary, integrity bar, and an issues button that
/// tints the frame's top gradient by severity.
/// </summary>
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

    /// <summary>
    /// optionalSquadDisplay is not read here.
    /// </summary>
    public void Redraw(PersistentEntity unit, bool optionalSquadDisplay = false)
    {
        if (unit == null || !unit.isUnitTag)
        {
            return;
        }
        int num = Mathf.RoundToInt(DataHelperStats.GetAverageUnitLevel(unit));
        string levelText = num.ToString();
        string unitIdentificationText = TextUtility.GetUnitIdentificationText(unit);
        string primaryText = levelText + " [aa]|[ff] " + unitIdentificationText;
        DataHelperStats.GetUnitEHP(unit, out float _, out float ehpLimit, out float ehp2, out int _);
        if (unit.hasRepairStatus)
        {
            // Repair status, when present, overrides the computed normalized EHP.
            ehp2 = unit.repairStatus.ehpNormalized;
        }
        EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(unit, "equipment_left");
        EquipmentEntity partInUnit2 = EquipmentUtility.GetPartInUnit(unit, "equipment_right");
        bool flag = partInUnit != null;
        // Wrecked parts count as absent, so their names and icons are not shown.
        bool flag2 = partInUnit2 != null && !partInUnit2.isWrecked;
        string value = string.Empty;
        string armorIcon = string.Empty;
        if (flag2)
        {
            value = DataHelperEquipment.GetEquipmentGroupName(partInUnit2);
            armorIcon = DataHelperEquipment.GetEquipmentGroupIcon(partInUnit2);
        }
        bool flag3 = flag && !partInUnit.isWrecked;
        string value2 = string.Empty;
        string weaponIcon = string.Empty;
        if (flag3)
        {
            value2 = DataHelperEquipment.GetEquipmentGroupName(partInUnit);
            weaponIcon = DataHelperEquipment.GetEquipmentGroupIcon(partInUnit);
        }
        string value3 = string.Empty;
        if (flag3 || flag2)
        {
            // Both present gives "armor join weapon" with the right-hand part first; otherwise
            // whichever one exists.
            value3 = (flag2 ? (flag3 ? (value + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join") + " " + value2) : value) : value2);
        }
        barIntegrity.valueLimit = ehpLimit;
        // ehp2 is normalized 0..1; e.g. limit 800 at 0.75 fills 600 and the label reads 75%.
        barIntegrity.valueRaw = ehpLimit * ehp2;
        labelIntegrity.text = $"{Mathf.RoundToInt(ehp2 * 100f)}%";
        labelLeftPrimary.text = primaryText;
        labelLeftSecondary.text = value3;
        UnitIssues unitIssues = unit.hasUnitIssues ? unit.unitIssues : null;
        bool flag4 = unitIssues != null && unitIssues.keys != null && unitIssues.keys.Count > 0;
        buttonWarning.gameObject.SetActive(flag4);
        if (!flag4)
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
            // Alpha is never set back to visible here, so after one note-level redraw the frame
            // stays untinted for later critical or warning redraws.
            spriteWarningBackground.alpha = 0f;
            spriteWarningIcon.spriteName = "s_icon_m_check_info";
            buttonWarning.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_notes_header");
            sb.Append(Txt.Get("ui_base", "briefing_squad_issues_notes_desc") + ":");
        }
        int num2 = 0;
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
                num2++;
            }
        }
        buttonWarning.tooltipContent = sb.ToString();
        buttonWarning.tooltipUsed = true;
        labelWarningCount.text = num2.ToString();
        // No matching entries or a hidden background leave the frame untinted.
        if (num2 == 0 || spriteWarningBackground.alpha <= 0f)
        {
            spriteFrame.gradientTop = colorFrameNormal;
            return;
        }
        // Only the hue is taken from the severity background; saturation and brightness stay those
        // of colorFrameTinted.
        float h = new HSBColor(spriteWarningBackground.color).h;
        HSBColor col = new HSBColor(colorFrameTinted);
        col.h = h;
        spriteFrame.gradientTop = col.ToColor();
    }
}
