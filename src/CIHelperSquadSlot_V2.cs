/*
 * Draws one squad slot that has a pilot half and a unit half, each switching between a "missing"
 * button and a "present" button. RedrawUnit and RedrawPilot fill the halves from persistent
 * entities and cache presence, issue severity and issue colours in the *Last fields. SetExpanded
 * switches between a wide and a compact layout and records the mode in expandedLast.
 * OnSelectionStatus and OnWarningFlash act only on these cached values, not on the entities.
 * SetExpanded does not rewrite label text, so a redraw is needed after it for the name and
 * callsign labels to match the new mode.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Systems;
using System;
using System.Text;
using UnityEngine;

public class CIHelperSquadSlot_V2 : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance; each redraw clears it before building an issue tooltip and reads
    /// it out with ToString before returning.
    /// </summary>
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

    /// <summary>
    /// The nine issue colours are picked per severity and per selection state; the redraws copy
    /// them into the *Last fields, and only OnSelectionStatus applies them to sprites.
    /// </summary>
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
    /// Raw severity of the pilot's issues from the last RedrawPilot, or 0 when there were none;
    /// OnWarningFlash compares it against 2.
    /// </summary>
    private int pilotSeverityLast;

    /// <summary>
    /// Same as pilotSeverityLast for the unit; reset to 0 in RedrawUnit whenever a present unit has
    /// no issues.
    /// </summary>
    private int unitSeverityLast;

    private bool unitPresentLast;

    private bool pilotPresentLast;

    /// <summary>
    /// Set by SetExpanded and read by the redraws to choose between specific and generic label
    /// text.
    /// </summary>
    private bool expandedLast;

    /// <summary>
    /// Colours cached at redraw time; they change only when the entity has issues. Until the first
    /// redraw with issues they hold the default all-zero Color.
    /// </summary>
    private Color colorIssuePilotIconLast;

    private Color colorIssuePilotBackgroundLast;

    private Color colorIssuePilotBackgroundSelectedLast;

    private Color colorIssueUnitIconLast;

    private Color colorIssueUnitBackgroundLast;

    private Color colorIssueUnitBackgroundSelectedLast;

    public void RedrawUnit(PersistentEntity unit)
    {
        // A slot half counts as present only for a non-null entity with the unit tag. The button
        // toggle and presence flag are set before the early return, so an empty slot still updates
        // OnWarningFlash's input.
        bool isPresent = unit != null && unit.isUnitTag;
        buttonUnitMissing.gameObject.SetActive(!isPresent);
        buttonUnitPresent.gameObject.SetActive(isPresent);
        unitPresentLast = isPresent;
        if (!isPresent)
        {
            return;
        }
        // Average level is rounded for display, e.g. 3.6 shows as 4.
        int unitLevel = Mathf.RoundToInt(DataHelperStats.GetAverageUnitLevel(unit));
        string levelText = unitLevel.ToString();
        labelUnitLevel.text = levelText;
        string unitName = TextUtility.GetUnitIdentificationText(unit).ToUpperInvariant();
        // Compact mode shows a generic localized "unit" label instead of the upper-cased unit
        // name.
        labelUnitName.text = (expandedLast ? unitName : Txt.Get("ui_base", "briefing_squad_unit"));
        // Only the current EHP value is used here, rounded to a whole number for the label.
        DataHelperStats.GetUnitEHP(unit, out float ehp, out float ehpLimit, out float ehpNormalized, out int _);
        labelUnitEHP.text = Mathf.RoundToInt(ehp).ToString();
        DataHelperStats.GetEquipmentUIData(unit, out var isArmored, out var armorName, out var armorIcon, out var isWeaponry, out var weaponName, out var weaponIcon);
        // Centres the equipment icons. The weapon width is added, the armour width subtracted, and
        // the result is negated and halved. With a 32-wide weapon and a 24-wide armour icon, 32 -
        // 24 = 8 gives x = -4; with only a 32-wide weapon, x = -16; with only a 24-wide armour
        // icon, x = 12.
        int iconOffset = 0;
        spriteEquipmentPrimary.enabled = isWeaponry;
        if (isWeaponry)
        {
            spriteEquipmentPrimary.spriteName = weaponIcon;
            // MakePixelPerfect sets the sprite to its native size, so the width read next is the
            // width of the new icon.
            spriteEquipmentPrimary.MakePixelPerfect();
            iconOffset += spriteEquipmentPrimary.width;
        }
        spriteEquipmentSecondary.enabled = isArmored;
        if (isArmored)
        {
            spriteEquipmentSecondary.spriteName = armorIcon;
            spriteEquipmentSecondary.MakePixelPerfect();
            iconOffset -= spriteEquipmentSecondary.width;
        }
        iconOffset = Mathf.RoundToInt((float)(-iconOffset) * 0.5f);
        Transform transformPrimary = spriteEquipmentPrimary.transform;
        Transform transformSecondary = spriteEquipmentSecondary.transform;
        // The chained assignment gives both sprites the same local position at a fixed height of
        // 36.
        Vector3 iconPosition = (transformSecondary.localPosition = new Vector3(iconOffset, 36f, 0f));
        transformPrimary.localPosition = iconPosition;
        string equipmentText = null;
        // Produces the weapon name, the armour name, or both joined by a localized conjunction
        // with the weapon first; it is empty when neither is present.
        if (isWeaponry)
        {
            equipmentText = ((!isArmored) ? weaponName : (weaponName + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join") + " " + armorName));
        }
        else
        {
            equipmentText = (isArmored ? armorName : string.Empty);
        }
        labelUnitEquipment.text = equipmentText;
        // Weight and speed icons come from class lookups on cached stats; when no class matches,
        // the sprite name is set to null.
        float mass = DataHelperStats.GetCachedStatForUnit("mass", unit);
        DataContainerUnitPerformanceClass weightClass = DataHelperStats.GetWeightClass(mass);
        spriteUnitWeight.spriteName = ((weightClass != null) ? weightClass.icon : null);
        float speed = DataHelperStats.GetCachedStatForUnit("drv_speed", unit);
        DataContainerUnitPerformanceClass speedClass = DataHelperStats.GetSpeedClass(speed);
        spriteUnitSpeed.spriteName = ((speedClass != null) ? speedClass.icon : null);
        UnitIssues unitIssues = unit.hasUnitIssues ? unit.unitIssues : null;
        bool hasIssues = unitIssues != null && unitIssues.keys != null && unitIssues.keys.Count > 0;
        buttonUnitIssues.gameObject.SetActive(hasIssues);
        // Reset before the issue check so a unit with no issues does not keep an older severity
        // for the flash test.
        unitSeverityLast = 0;
        if (hasIssues)
        {
            sb.Clear();
            // The raw severity is cached for OnWarningFlash, and the matching colour set is cached
            // rather than applied, because the colour shown depends on selection state.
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
            int issueCount = 0;
            // Lists only entries that exist and match the overall severity, in the same bullet and
            // alpha-tag format as the pilot tooltip.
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
            buttonUnitIssues.tooltipContent = sb.ToString();
        }
        bool isEditable = true;
        buttonUnitEdit.available = isEditable;
        buttonUnitEdit.tooltipHeader = (isEditable ? Txt.Get("ui_base", "briefing_squad_edit_header") : Txt.Get("ui_base", "briefing_squad_edit_cant_header"));
        buttonUnitEdit.tooltipContent = (isEditable ? Txt.Get("ui_base", "briefing_squad_edit_desc") : Txt.Get("ui_base", "briefing_squad_edit_cant_desc"));
    }

    public void RedrawPilot(PersistentEntity pilot)
    {
        // Same presence rule as RedrawUnit but with the pilot tag; the flag and buttons are
        // updated even when the slot is empty.
        bool isPresent = pilot != null && pilot.isPilotTag;
        buttonPilotMissing.gameObject.SetActive(!isPresent);
        buttonPilotPresent.gameObject.SetActive(isPresent);
        pilotPresentLast = isPresent;
        if (!isPresent)
        {
            return;
        }
        TextUtility.GetPilotIdentificationText(pilot, out string pilotName, out string callsign);
        // Compact mode shows a generic localized "pilot" label in place of the callsign.
        labelPilotCallsign.text = (expandedLast ? callsign : Txt.Get("ui_base", "briefing_squad_pilot"));
        labelPilotName.text = pilotName;
        // A pilot without a rendered appearance gets a null texture, which clears any portrait
        // left from a previous pilot.
        Texture2D mainTexture = (!pilot.hasPilotAppearanceRender) ? null : pilot.pilotAppearanceRender.tex;
        texturePilotPortrait.mainTexture = ((mainTexture != null) ? mainTexture : null);
        PilotIssues pilotIssues = pilot.hasPilotIssues ? pilot.pilotIssues : null;
        bool hasIssues = pilotIssues != null && pilotIssues.keys != null && pilotIssues.keys.Count > 0;
        buttonPilotIssues.gameObject.SetActive(hasIssues);
        // Reset so a pilot without issues no longer counts toward the warning flash.
        pilotSeverityLast = 0;
        if (hasIssues)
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
                // The descriptions use the "_pilot" variants of the unit keys, while the headers
                // are shared with the unit half.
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
            int issueCount = 0;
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
                    issueCount++;
                }
            }
            buttonPilotIssues.tooltipContent = sb.ToString();
        }
    }

    public void SetExpanded(bool expanded)
    {
        expandedLast = expanded;
        // Wide layout is 200 across, compact is 96. The corner buttons sit at plus or minus half
        // that width (±100 or ±48), so they stay on the slot edges.
        int slotWidth = (expanded ? 200 : 96);
        int portraitSize = (expanded ? 128 : 96);
        int labelWidth = (expanded ? 188 : 80);
        // One font weight, bold when expanded and light when compact, is shared by the callsign
        // and unit name labels.
        NGUIFont fontWithWeight = UIFontHelper.GetFontWithWeight(expanded ? FontWeight.Bold : FontWeight.Light);
        buttonPilotMissing.widget.SetDimensions(slotWidth, 144);
        buttonPilotPresent.widget.SetDimensions(slotWidth, 144);
        buttonPilotIssues.transform.localPosition = new Vector3(expanded ? (-100) : (-48), 112f, 0f);
        buttonPilotRemove.transform.localPosition = new Vector3(expanded ? 100 : 48, 112f, 0f);
        texturePilotPortrait.SetDimensions(portraitSize, portraitSize);
        texturePilotPortrait.transform.localPosition = new Vector3(0f, expanded ? 72f : 48f, 0f);
        // The "missing" labels, the pilot name, the speed and weight icons and the equipment icons
        // are shown only in the expanded layout.
        labelPilotMissing.gameObject.SetActive(expanded);
        labelPilotName.gameObject.SetActive(expanded);
        labelPilotCallsign.width = labelWidth;
        labelPilotCallsign.fontSize = (expanded ? 16 : 12);
        labelPilotCallsign.spacingX = (expanded ? 2 : 0);
        labelPilotCallsign.font = fontWithWeight;
        buttonUnitMissing.widget.SetDimensions(slotWidth, 144);
        buttonUnitPresent.widget.SetDimensions(slotWidth, 144);
        buttonUnitIssues.transform.localPosition = new Vector3(expanded ? (-100) : (-48), 32f, 0f);
        buttonUnitRemove.transform.localPosition = new Vector3(expanded ? 100 : 48, 32f, 0f);
        buttonUnitEdit.transform.localPosition = new Vector3(expanded ? 100 : 48, 104f, 0f);
        labelUnitMissing.gameObject.SetActive(expanded);
        labelUnitEHP.width = labelWidth;
        labelUnitEHP.transform.localPosition = new Vector3(0f, expanded ? 112f : 100f, 0f);
        spriteUnitSpeed.gameObject.SetActive(expanded);
        spriteUnitWeight.gameObject.SetActive(expanded);
        labelUnitLevel.fontSize = (expanded ? 36 : 24);
        labelUnitLevel.spacingX = 0;
        labelUnitLevel.font = UIFontHelper.GetFontWithWeight(expanded ? FontWeight.Regular : FontWeight.Medium);
        labelUnitName.width = labelWidth;
        labelUnitName.fontSize = (expanded ? 16 : 12);
        labelUnitName.spacingX = (expanded ? 2 : 0);
        labelUnitName.font = fontWithWeight;
        spriteEquipmentPrimary.gameObject.SetActive(expanded);
        spriteEquipmentSecondary.gameObject.SetActive(expanded);
        // The general background widget is widened to match the slot width chosen above.
        widgetBackgroundGeneral.width = slotWidth;
    }

    public void OnSelectionStatus(bool selected, bool pilotSection, bool unitSection)
    {
        // A half counts as selected only when the slot is selected and that half's section flag is
        // set; both halves can be selected at once.
        bool pilotSelected = selected && pilotSection;
        // A selected half's main buttons become unavailable, and only a selected half shows its
        // remove button. The unit half also shows its edit button.
        buttonPilotMissing.available = (buttonPilotPresent.available = !pilotSelected);
        buttonPilotRemove.gameObject.SetActive(selected && pilotSection);
        bool unitSelected = selected && unitSection;
        buttonUnitMissing.available = (buttonUnitPresent.available = !unitSelected);
        buttonUnitRemove.gameObject.SetActive(selected && unitSection);
        buttonUnitEdit.gameObject.SetActive(selected && unitSection);
        // Applies the colours cached by the last redraw, using the "selected" background and a
        // black icon for selected halves. Calling this before any redraw with issues uses default
        // colours.
        spritePilotIssuesBackground.color = ((!pilotSelected) ? colorIssuePilotBackgroundLast : colorIssuePilotBackgroundSelectedLast);
        spritePilotIssuesIcon.color = ((!pilotSelected) ? colorIssuePilotIconLast : new Color(0f, 0f, 0f, 1f));
        spriteUnitIssuesBackground.color = ((!unitSelected) ? colorIssueUnitBackgroundLast : colorIssueUnitBackgroundSelectedLast);
        spriteUnitIssuesIcon.color = ((!unitSelected) ? colorIssueUnitIconLast : new Color(0f, 0f, 0f, 1f));
    }

    public void OnWarningFlash()
    {
        // Flashes only when at least one half is present and either exactly one half is present or
        // a cached severity is 2 or more. An empty slot never flashes.
        if (pilotPresentLast || unitPresentLast)
        {
            if (pilotPresentLast != unitPresentLast || unitSeverityLast >= 2 || pilotSeverityLast >= 2)
            {
                GameObject flashObject = widgetWarningFlash.gameObject;
                // Cancels a running tween first, so a repeated call restarts the flash instead of
                // stacking a second tween on the same object.
                LeanTween.cancelIfTweening(flashObject);
                // Tweens a value from 1 to 0 over 0.5 s with an ease-in sine curve, ignoring time
                // scale so the flash also runs while the game is paused or slowed.
                LeanTween.value(flashObject, 1f, 0f, 0.5f).setEase(LeanTweenType.easeInSine).setIgnoreTimeScale(true)
                    .setOnUpdate(AnimateWarningFlash);
            }
        }
    }

    private void AnimateWarningFlash(float value)
    {
        widgetWarningFlash.alpha = value;
        // Alpha follows the tweened value, while scale goes from 1.2 at the start to 1 at the end;
        // a value of 0.5 gives half alpha and a scale of 1.1.
        widgetWarningFlash.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.2f, value);
    }
}
