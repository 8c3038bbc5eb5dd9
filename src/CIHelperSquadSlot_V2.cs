using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Systems;
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Squad slot holding one pilot and one unit, with compact and expanded layouts; remembers
/// presence, severity and issue colors so selection and flashing can be redrawn without the
/// entities.
/// </summary>
public class CIHelperSquadSlot_V2 : MonoBehaviour
{
    private static StringBuilder sb = new StringBuilder();

    public CIButton buttonPilotMissing;

    public CIButton buttonPilotPresent;

    public CIButton buttonPilotRemove;

    public CIButton buttonPilotIssues;

    public UISprite spritePilotIssuesIcon;

    public UISprite spritePilotIssuesBackground;

    public UITexture texturePilotPortrait;

    public UILabel labelPilotMissing;

    public UILabel labelPilotName;

    public UILabel labelPilotCallsign;

    public CIButton buttonUnitMissing;

    public CIButton buttonUnitPresent;

    public CIButton buttonUnitRemove;

    public CIButton buttonUnitEdit;

    public CIButton buttonUnitIssues;

    public UISprite spriteUnitIssuesIcon;

    public UISprite spriteUnitIssuesBackground;

    public UILabel labelUnitMissing;

    public UISprite spriteUnitSpeed;

    public UISprite spriteUnitWeight;

    public UILabel labelUnitLevel;

    public UILabel labelUnitName;

    public UILabel labelUnitEHP;

    public UILabel labelUnitEquipment;

    public UISprite spriteEquipmentPrimary;

    public UISprite spriteEquipmentSecondary;

    public Color colorIssueHintIcon;

    public Color colorIssueHintBackground;

    public Color colorIssueHintBackgroundSelected;

    public Color colorIssueWarningIcon;

    public Color colorIssueWarningBackground;

    public Color colorIssueWarningBackgroundSelected;

    public Color colorIssueCriticalIcon;

    public Color colorIssueCriticalBackground;

    public Color colorIssueCriticalBackgroundSelected;

    public UIWidget widgetBackgroundGeneral;

    public UIWidget widgetWarningFlash;

    /// <summary>
    /// Severity values cached as ints; 0 means no issues shown, and OnWarningFlash treats 2 or more
    /// as blocking.
    /// </summary>
    private int pilotSeverityLast;

    private int unitSeverityLast;

    private bool unitPresentLast;

    private bool pilotPresentLast;

    /// <summary>
    /// Read by the redraw methods to pick full names or short placeholders, so call SetExpanded
    /// before redrawing.
    /// </summary>
    private bool expandedLast;

    private Color colorIssuePilotIconLast;

    private Color colorIssuePilotBackgroundLast;

    private Color colorIssuePilotBackgroundSelectedLast;

    private Color colorIssueUnitIconLast;

    private Color colorIssueUnitBackgroundLast;

    private Color colorIssueUnitBackgroundSelectedLast;

    public void RedrawUnit(PersistentEntity unit)
    {
        bool flag = unit != null && unit.isUnitTag;
        buttonUnitMissing.gameObject.SetActive(!flag);
        buttonUnitPresent.gameObject.SetActive(flag);
        // Cached even when absent, so OnWarningFlash sees an empty unit side.
        unitPresentLast = flag;
        if (!flag)
        {
            return;
        }
        int num = Mathf.RoundToInt(DataHelperStats.GetAverageUnitLevel(unit));
        string text = num.ToString();
        labelUnitLevel.text = text;
        string text2 = TextUtility.GetUnitIdentificationText(unit).ToUpperInvariant();
        // Compact layout shows a generic placeholder instead of the full unit name.
        labelUnitName.text = (expandedLast ? text2 : Txt.Get("ui_base", "briefing_squad_unit"));
        DataHelperStats.GetUnitEHP(unit, out float ehp, out float ehpLimit, out float num2, out int _);
        labelUnitEHP.text = Mathf.RoundToInt(ehp).ToString();
        DataHelperStats.GetEquipmentUIData(unit, out var isArmored, out var armorName, out var armorIcon, out var isWeaponry, out var weaponName, out var weaponIcon);
        // Accumulates weapon width minus armor width; e.g. weapon 40 and armor 24 gives 16, halved
        // and negated to -8.
        int num3 = 0;
        spriteEquipmentPrimary.enabled = isWeaponry;
        if (isWeaponry)
        {
            spriteEquipmentPrimary.spriteName = weaponIcon;
            spriteEquipmentPrimary.MakePixelPerfect();
            num3 += spriteEquipmentPrimary.width;
        }
        spriteEquipmentSecondary.enabled = isArmored;
        if (isArmored)
        {
            spriteEquipmentSecondary.spriteName = armorIcon;
            spriteEquipmentSecondary.MakePixelPerfect();
            num3 -= spriteEquipmentSecondary.width;
        }
        num3 = Mathf.RoundToInt((float)(-num3) * 0.5f);
        Transform transform = spriteEquipmentPrimary.transform;
        Transform transform2 = spriteEquipmentSecondary.transform;
        // Both icons receive the same position, so they overlap at one offset.
        Vector3 vector = (transform2.localPosition = new Vector3(num3, 36f, 0f));
        transform.localPosition = vector;
        string value = null;
        if (isWeaponry)
        {
            value = ((!isArmored) ? weaponName : (weaponName + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join") + " " + armorName));
        }
        else
        {
            value = (isArmored ? armorName : string.Empty);
        }
        labelUnitEquipment.text = value;
        float processedStat = DataHelperStats.GetCachedStatForUnit("mass", unit);
        DataContainerUnitPerformanceClass weightClass = DataHelperStats.GetWeightClass(processedStat);
        // A null class clears the sprite rather than leaving a stale icon.
        spriteUnitWeight.spriteName = ((weightClass != null) ? weightClass.icon : null);
        float processedStat2 = DataHelperStats.GetCachedStatForUnit("drv_speed", unit);
        DataContainerUnitPerformanceClass speedClass = DataHelperStats.GetSpeedClass(processedStat2);
        spriteUnitSpeed.spriteName = ((speedClass != null) ? speedClass.icon : null);
        UnitIssues unitIssues = unit.hasUnitIssues ? unit.unitIssues : null;
        bool flag2 = unitIssues != null && unitIssues.keys != null && unitIssues.keys.Count > 0;
        buttonUnitIssues.gameObject.SetActive(flag2);
        // Reset first so a unit that lost its issues no longer triggers the flash; the cached
        // colors are not reset and keep their previous values.
        unitSeverityLast = 0;
        if (flag2)
        {
            sb.Clear();
            EntityCheckSeverity severity = (EntityCheckSeverity)unitIssues.severity;
            unitSeverityLast = unitIssues.severity;
            if (severity == EntityCheckSeverity.Critical)
            {
                colorIssueUnitBackgroundLast = colorIssueCriticalBackground;
                colorIssueUnitBackgroundSelectedLast = colorIssueCriticalBackgroundSelected;
                colorIssueUnitIconLast = colorIssueCriticalIcon;
                spriteUnitIssuesIcon.spriteName = "s_icon_m_check_error";
                buttonUnitIssues.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_critical_header");
                sb.Append(Txt.Get("ui_base", "briefing_squad_issues_critical_desc") + ":");
            }
            else if (severity == EntityCheckSeverity.Warning)
            {
                colorIssueUnitBackgroundLast = colorIssueWarningBackground;
                colorIssueUnitBackgroundSelectedLast = colorIssueWarningBackgroundSelected;
                colorIssueUnitIconLast = colorIssueWarningIcon;
                spriteUnitIssuesIcon.spriteName = "s_icon_m_check_warning";
                buttonUnitIssues.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_warning_header");
                sb.Append(Txt.Get("ui_base", "briefing_squad_issues_warning_desc") + ":");
            }
            else
            {
                colorIssueUnitBackgroundLast = colorIssueHintBackground;
                colorIssueUnitBackgroundSelectedLast = colorIssueHintBackgroundSelected;
                colorIssueUnitIconLast = colorIssueHintIcon;
                spriteUnitIssuesIcon.spriteName = "s_icon_m_check_info";
                buttonUnitIssues.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_notes_header");
                sb.Append(Txt.Get("ui_base", "briefing_squad_issues_notes_desc") + ":");
            }
            int num4 = 0;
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
                    num4++;
                }
            }
            buttonUnitIssues.tooltipContent = sb.ToString();
        }
        // Always true, so the edit button is always available and the "can't edit" texts are never
        // used.
        bool flag3 = true;
        buttonUnitEdit.available = flag3;
        buttonUnitEdit.tooltipHeader = (flag3 ? Txt.Get("ui_base", "briefing_squad_edit_header") : Txt.Get("ui_base", "briefing_squad_edit_cant_header"));
        buttonUnitEdit.tooltipContent = (flag3 ? Txt.Get("ui_base", "briefing_squad_edit_desc") : Txt.Get("ui_base", "briefing_squad_edit_cant_desc"));
    }

    public void RedrawPilot(PersistentEntity pilot)
    {
        bool flag = pilot != null && pilot.isPilotTag;
        buttonPilotMissing.gameObject.SetActive(!flag);
        buttonPilotPresent.gameObject.SetActive(flag);
        pilotPresentLast = flag;
        if (!flag)
        {
            return;
        }
        TextUtility.GetPilotIdentificationText(pilot, out string s, out string displayName);
        labelPilotCallsign.text = (expandedLast ? displayName : Txt.Get("ui_base", "briefing_squad_pilot"));
        labelPilotName.text = s;
        // A pilot without a render clears the portrait instead of keeping the previous pilot's.
        Texture2D mainTexture = (!pilot.hasPilotAppearanceRender) ? null : pilot.pilotAppearanceRender.tex;
        texturePilotPortrait.mainTexture = ((mainTexture != null) ? mainTexture : null);
        PilotIssues pilotIssues = pilot.hasPilotIssues ? pilot.pilotIssues : null;
        bool flag2 = pilotIssues != null && pilotIssues.keys != null && pilotIssues.keys.Count > 0;
        buttonPilotIssues.gameObject.SetActive(flag2);
        pilotSeverityLast = 0;
        if (flag2)
        {
            sb.Clear();
            EntityCheckSeverity severity = (EntityCheckSeverity)pilotIssues.severity;
            pilotSeverityLast = pilotIssues.severity;
            if (severity == EntityCheckSeverity.Critical)
            {
                colorIssuePilotBackgroundLast = colorIssueCriticalBackground;
                colorIssuePilotBackgroundSelectedLast = colorIssueCriticalBackgroundSelected;
                colorIssuePilotIconLast = colorIssueCriticalIcon;
                spritePilotIssuesIcon.spriteName = "s_icon_m_check_error";
                buttonPilotIssues.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_critical_header");
                sb.Append(Txt.Get("ui_base", "briefing_squad_issues_critical_desc_pilot") + ":");
            }
            else if (severity == EntityCheckSeverity.Warning)
            {
                colorIssuePilotBackgroundLast = colorIssueWarningBackground;
                colorIssuePilotBackgroundSelectedLast = colorIssueWarningBackgroundSelected;
                colorIssuePilotIconLast = colorIssueWarningIcon;
                spritePilotIssuesIcon.spriteName = "s_icon_m_check_warning";
                buttonPilotIssues.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_warning_header");
                sb.Append(Txt.Get("ui_base", "briefing_squad_issues_warning_desc_pilot") + ":");
            }
            else
            {
                colorIssuePilotBackgroundLast = colorIssueHintBackground;
                colorIssuePilotBackgroundSelectedLast = colorIssueHintBackgroundSelected;
                colorIssuePilotIconLast = colorIssueHintIcon;
                spritePilotIssuesIcon.spriteName = "s_icon_m_check_info";
                buttonPilotIssues.tooltipHeader = Txt.Get("ui_base", "briefing_squad_issues_notes_header");
                sb.Append(Txt.Get("ui_base", "briefing_squad_issues_notes_desc_pilot") + ":");
            }
            int num = 0;
            foreach (string key in pilotIssues.keys)
            {
                DataContainerPilotCheck entry = DataMultiLinker<DataContainerPilotCheck>.GetEntry(key);
                if (entry != null && entry.severity == severity)
                {
                    sb.Append("\n\n■ ");
                    sb.Append(entry.textName);
                    sb.Append(" — [aa]");
                    sb.Append(entry.textDesc);
                    sb.Append("[ff]");
                    num++;
                }
            }
            buttonPilotIssues.tooltipContent = sb.ToString();
        }
    }

    /// <summary>
    /// Only resizes and repositions; labels whose text depends on expandedLast change only on the
    /// next RedrawUnit or RedrawPilot.
    /// </summary>
    public void SetExpanded(bool expanded)
    {
        expandedLast = expanded;
        int width = (expanded ? 200 : 96);
        int width2 = (expanded ? 128 : 96);
        int width3 = (expanded ? 188 : 80);
        NGUIFont fontWithWeight = UIFontHelper.GetFontWithWeight(expanded ? FontWeight.Bold : FontWeight.Light);
        buttonPilotMissing.widget.SetDimensions(width, 144);
        buttonPilotPresent.widget.SetDimensions(width, 144);
        buttonPilotIssues.transform.localPosition = new Vector3(expanded ? (-100) : (-48), 112f, 0f);
        buttonPilotRemove.transform.localPosition = new Vector3(expanded ? 100 : 48, 112f, 0f);
        texturePilotPortrait.SetDimensions(width2, width2);
        texturePilotPortrait.transform.localPosition = new Vector3(0f, expanded ? 72f : 48f, 0f);
        labelPilotMissing.gameObject.SetActive(expanded);
        labelPilotName.gameObject.SetActive(expanded);
        labelPilotCallsign.width = width3;
        labelPilotCallsign.fontSize = (expanded ? 16 : 12);
        labelPilotCallsign.spacingX = (expanded ? 2 : 0);
        labelPilotCallsign.font = fontWithWeight;
        buttonUnitMissing.widget.SetDimensions(width, 144);
        buttonUnitPresent.widget.SetDimensions(width, 144);
        buttonUnitIssues.transform.localPosition = new Vector3(expanded ? (-100) : (-48), 32f, 0f);
        buttonUnitRemove.transform.localPosition = new Vector3(expanded ? 100 : 48, 32f, 0f);
        buttonUnitEdit.transform.localPosition = new Vector3(expanded ? 100 : 48, 104f, 0f);
        labelUnitMissing.gameObject.SetActive(expanded);
        labelUnitEHP.width = width3;
        labelUnitEHP.transform.localPosition = new Vector3(0f, expanded ? 112f : 100f, 0f);
        spriteUnitSpeed.gameObject.SetActive(expanded);
        spriteUnitWeight.gameObject.SetActive(expanded);
        labelUnitLevel.fontSize = (expanded ? 36 : 24);
        labelUnitLevel.spacingX = 0;
        labelUnitLevel.font = UIFontHelper.GetFontWithWeight(expanded ? FontWeight.Regular : FontWeight.Medium);
        labelUnitName.width = width3;
        labelUnitName.fontSize = (expanded ? 16 : 12);
        labelUnitName.spacingX = (expanded ? 2 : 0);
        labelUnitName.font = fontWithWeight;
        spriteEquipmentPrimary.gameObject.SetActive(expanded);
        spriteEquipmentSecondary.gameObject.SetActive(expanded);
        widgetBackgroundGeneral.width = width;
    }

    public void OnSelectionStatus(bool selected, bool pilotSection, bool unitSection)
    {
        bool flag = selected && pilotSection;
        buttonPilotMissing.available = (buttonPilotPresent.available = !flag);
        buttonPilotRemove.gameObject.SetActive(selected && pilotSection);
        bool flag2 = selected && unitSection;
        buttonUnitMissing.available = (buttonUnitPresent.available = !flag2);
        buttonUnitRemove.gameObject.SetActive(selected && unitSection);
        buttonUnitEdit.gameObject.SetActive(selected && unitSection);
        // Uses colors cached by the last redraw; before any redraw with issues they are default
        // (transparent black).
        spritePilotIssuesBackground.color = ((!flag) ? colorIssuePilotBackgroundLast : colorIssuePilotBackgroundSelectedLast);
        // The selected state draws the icon solid black over the selected background.
        spritePilotIssuesIcon.color = ((!flag) ? colorIssuePilotIconLast : new Color(0f, 0f, 0f, 1f));
        spriteUnitIssuesBackground.color = ((!flag2) ? colorIssueUnitBackgroundLast : colorIssueUnitBackgroundSelectedLast);
        spriteUnitIssuesIcon.color = ((!flag2) ? colorIssueUnitIconLast : new Color(0f, 0f, 0f, 1f));
    }

    public void OnWarningFlash()
    {
        // Empty slots never flash.
        if (pilotPresentLast || unitPresentLast)
        {
            // Flashes when exactly one of pilot or unit is present, or either side has severity 2
            // or higher.
            if (pilotPresentLast != unitPresentLast || unitSeverityLast >= 2 || pilotSeverityLast >= 2)
            {
                GameObject gameObject = widgetWarningFlash.gameObject;
                // Cancelling first restarts the flash instead of stacking tweens on the same
                // object.
                LeanTween.cancelIfTweening(gameObject);
                // Runs on unscaled time so it still plays while the game is paused; value goes 1
                // to 0 over 0.5 s.
                LeanTween.value(gameObject, 1f, 0f, 0.5f).setEase(LeanTweenType.easeInSine).setIgnoreTimeScale(true)
                    .setOnUpdate(AnimateWarningFlash);
            }
        }
    }

    private void AnimateWarningFlash(float value)
    {
        widgetWarningFlash.alpha = value;
        // Starts at 1.2 scale and full alpha, shrinking to 1 as it fades out.
        widgetWarningFlash.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.2f, value);
    }
}
