/*
 * Drives one row of the debriefing salvage list. The row can show the root header, a unit header,
 * a piece of equipment, a workshop charge or a resource, and each case has its own Configure
 * method that switches the holder objects, labels and colours. Equipment rows first compute a cost
 * into costLast and then call OnDecisionChanged. That method reads the cost, marks which of the
 * take, dismantle and skip toggles can be pressed, and moves two fill sprites to the chosen
 * position, either instantly or through a LeanTween that calls AnimateToggleFill every frame. The
 * mech frame toggle is handled on its own by ConfigureForMechFrame and OnMechFrameDecisionChanged,
 * which also write costLast.
 */
using PhantomBrigade;
using System.Collections.Generic;
using UnityEngine;

public class CIHelperEquipmentSelectorSalvage : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelLeftPrimary;
    public UILabel labelLeftSubtitle;
    public UILabel labelLeftLevel;
    public UILabel labelRightEquipment;
    public UILabel labelRightGeneral;
    public UISprite spriteOverlay;
    public UISprite spriteFrame;

    public GameObject holderDamage;
    public GameObject holderEquipment;
    public GameObject holderGeneral;
    public GameObject holderMechFrame;

    /// <summary>
    /// When this is false, OnDecisionChanged returns at once and leaves the toggle buttons, fill
    /// and cost label as they were.
    /// </summary>
    public bool togglePinningAllowed = true;
    public CIButton buttonToggleLeftTake;
    public CIButton buttonToggleMidDismantle;
    public CIButton buttonToggleRightSkip;
    public CIButton buttonToggleMechFrame;
    public List<CIButton> buttonsToggle;

    /// <summary>
    /// Each vector holds the fill amount of the FromLeft sprite (x) and of the FromRight sprite (y)
    /// for one toggle position: left for take, mid for dismantle and right for skip.
    /// </summary>
    public Vector2 fillToggleLeft;
    public Vector2 fillToggleMid;
    public Vector2 fillToggleRight;
    public UISprite spriteToggleFillFromLeft;
    public UISprite spriteToggleFillFromRight;
    /// <summary>
    /// The default curve is linear from 0 to 1, so eased progress equals raw progress unless the
    /// curve is edited.
    /// </summary>
    public float toggleDuration = 0.3f;
    public AnimationCurve toggleCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) });
    public Color colorCharge;
    public Color colorResource;
    
    public Color colorOverlayBase;
    public Color colorFrameBase;

    /// <summary>
    /// Cost of the current choice: the Configure methods write it, and OnDecisionChanged reads it
    /// to decide whether to show a cost and which one.
    /// </summary>
    int costLast = 0;
    Quaternion iconRotationFrom;
    Quaternion iconRotationTo;
    Vector3 iconPositionFrom;
    Vector3 iconPositionTo;
    /// <summary>
    /// Start and end fills of the toggle animation; the start is read back from the sprites on
    /// every decision change.
    /// </summary>
    Vector2 fillToggleFrom;
    Vector2 fillToggleTo;

    /// <summary>
    /// Derived in ConfigureForEquipment; only Damaged shows the damage holder.
    /// </summary>
    public enum InputState
    {
        Reward,
        Intact,
        Damaged,
    }

    public enum DecisionState
    {
        Skip,
        Take,
        Dismantle,
    }

    /// <summary>
    /// Sets the row up as the rewards header, with fixed localized texts, no level label and
    /// white-based colours.
    /// </summary>
    public void ConfigureForRoot()
    {
        labelLeftPrimary.text = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_header_rewards");
        labelLeftSubtitle.text = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_header_nocost");
        ConfigureForLevel(false);

        // An empty header leaves the tooltip with only its content text.
        scrollElement.buttonBody.tooltipHeader = string.Empty;
        scrollElement.buttonBody.tooltipContent = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_tooltip_salvage");
        spriteOverlay.color = UtilityColor.WithAlpha(Color.black, 0.5f);
        // The root row shows only its left labels, with no equipment, general or mech frame
        // section.
        holderEquipment.SetActive(false);
        holderGeneral.SetActive(false);
        holderMechFrame.SetActive(false);

        spriteOverlay.color = UtilityColor.WithAlpha(Color.white, 0.3f);
        spriteFrame.color = UtilityColor.WithAlpha(Color.white, 0.5f);
        spriteFrame.spriteName = "s_background_button5_st";
        labelLeftSubtitle.color = UtilityColor.WithAlpha(Color.white, 0.6f);
    }

    public void ConfigureForUnit(int unitID)
    {
        PersistentEntity unitPersistent = PhantomBrigade.IDUtility.GetPersistentEntity(unitID);
        // An ID that resolves to no entity leaves the row as it was and only logs a warning.
        if (unitPersistent == null)
        {
            Debug.LogWarning($"Failed to configure header for unit ID {unitID} - entity could not be resolved");
            return;
        }
        holderEquipment.SetActive(true);
        holderGeneral.SetActive(false);

        scrollElement.buttonBody.tooltipHeader = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_header_unit");
        scrollElement.buttonBody.tooltipContent = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_header_unit_tooltip");
        string statusText = PhantomBrigade.Data.Txt.Get("ui_base", unitPersistent.isWrecked ? "debriefing_salvage_list_status_destroyed" : "debriefing_salvage_list_status_intact");

        bool friendly = PhantomBrigade.CombatUIUtility.IsUnitFriendly(unitPersistent);
        Color colorMain = PhantomBrigade.Data.UI.DataHelperUI.GetFactionColorNew(friendly, PhantomBrigade.Data.UIColorType.Main);
        Color colorHover = PhantomBrigade.Data.UI.DataHelperUI.GetFactionColorNew(friendly, PhantomBrigade.Data.UIColorType.Hover);
        string colorHoverTag = UtilityColor.ToHexTagRGB(colorHover);

        bool disposableUnit = unitPersistent.isDisposableOutsideCombat;
        PhantomBrigade.Data.DataContainerUnitBlueprint unitBlueprint = unitPersistent.dataLinkUnitBlueprint.data;
        // Hostile units get the hostile prefix; friendly units get the allied prefix when
        // disposable outside combat and the squad prefix otherwise.
        string unitHeader = PhantomBrigade.Data.Txt.Get("ui_combat", friendly ? disposableUnit ? "unit_prefix_allied" : "unit_prefix_squad" : "unit_prefix_hostile");
        string unitIdentifier = unitBlueprint.textName.ToLowerInvariant();
        string unitName = PhantomBrigade.Data.TextUtility.GetUnitIdentificationText(unitPersistent);
        // The unit prefix and the lower-cased blueprint name appear in the faction hover colour,
        // which [-] then closes, followed by the status text.
        string subtitle = $"{colorHoverTag}{unitHeader} {unitIdentifier}[-][aa] / {statusText}";

        labelLeftPrimary.text = unitName;
        labelLeftSubtitle.text = subtitle;
        ConfigureForLevel(false);

        if (PhantomBrigade.Data.DifficultyUtility.GetFlag("combat_salvage_allows_frames"))
        {
            // Only units of the mech class have a frame that can be taken.
            bool unitHasFrame = (unitPersistent.dataKeyUnitClass.s == PhantomBrigade.UnitClassKeys.mech);

            // Only show the frame section for player side units 
            if (friendly)
            {
                holderMechFrame.SetActive(unitHasFrame && unitPersistent.isWrecked && !unitPersistent.isDisposableOutsideCombat);
            }
            // Show frame for all enemies that are not wrecked
            else
            {
                holderMechFrame.SetActive(unitHasFrame && !unitPersistent.isWrecked);
            }
        }
        else
        {
            holderMechFrame.SetActive(false);
        }

        spriteOverlay.color = UtilityColor.WithAlpha(colorMain, 0.5f);
        // The frame keeps its base colour but takes its hue from the faction hover colour.
        spriteFrame.color = UtilityColor.WithAlpha(UtilityColor.SetHue(colorFrameBase, colorHover), 0.5f);
        spriteFrame.spriteName = "s_background_button5_st";
        labelLeftSubtitle.color = UtilityColor.WithAlpha(Color.white, 1f);
    }

    public void ConfigureForEquipment(EquipmentEntity entity, bool updateSelection = true, float costMultiplier = 1f)
    {
        if (entity == null) return;

        var sim = PhantomBrigade.Data.DataShortcuts.sim;
 
        // A multiplier of zero or less marks a reward, which shows no damage marker even when the
        // item is wrecked; otherwise the wreck flag picks Damaged or Intact.
        InputState inputState = (costMultiplier <= 0f) ? InputState.Reward : (entity.isWrecked ? InputState.Damaged : InputState.Intact);
        bool selected = entity.hasSalvageSelection;
        bool dismantled = selected && entity.salvageSelection.dismantle;
        bool damaged = entity.isWrecked;

        // A cost applies only to a selected, non-reward item. It is picked from the simulation
        // settings by type (part or subsystem), choice (take or dismantle) and condition (damaged
        // or intact). Unselected and reward items cost 0.
        if (selected && costMultiplier > 0f)
        {
            if (entity.isPart)
            {
                if (dismantled)
                {
                    costLast = damaged ? sim.costDismantlePartDamaged : sim.costDismantlePartIntact;
                }
                else
                {
                    costLast = damaged ? sim.costTakePartDamaged : sim.costTakePartIntact;
                }
            }
            else if (entity.isSubsystem)
            {
                if (dismantled)
                {
                    costLast = damaged ? sim.costDismantleSubsystemDamaged : sim.costDismantleSubsystemIntact;
                }
                else
                {
                    costLast = damaged ? sim.costTakeSubsystemDamaged : sim.costTakeSubsystemIntact;
                }
            }
            // Only discounts are applied: a base cost of 10 with a multiplier of 0.3 becomes 3,
            // while multipliers above 1 leave the cost unchanged.
            if (costMultiplier < 1f)
            {
                costLast = Mathf.RoundToInt(costMultiplier * costLast);
            }
        }
        else
        {
            costLast = 0;
        }

        holderEquipment.SetActive(true);
        holderGeneral.SetActive(false);

        // Wrecked equipment uses a different frame sprite from intact equipment.
        spriteFrame.spriteName = damaged ? "s_background_button8_st" : "s_background_button1_st";

        OnInputStateChanged(inputState);
        // A full configure snaps the toggle into place. A call with updateSelection false animates
        // the toggle and skips the name, level and colour refresh below, so only the cost, damage
        // marker and toggle change.
        OnDecisionChanged(selected, dismantled, !updateSelection);

        if(updateSelection)
        {
            if (entity.isPart)
            {
                ConfigureForPart(entity);
            }
            else if (entity.isSubsystem)
            {
                ConfigureForSubsystem(entity);
            }
        }
    }

    /// <summary>
    /// Shows or hides the level label and moves the name and subtitle to x 48 when it is shown, or
    /// to x 16 when it is hidden.
    /// </summary>
    void ConfigureForLevel(bool leveled)
    {
        labelLeftLevel.gameObject.SetActive(leveled);
        int nameX = leveled ? 48 : 16;
        UtilityTransform.SetPositionLocalX(labelLeftPrimary.transform, nameX);
        UtilityTransform.SetPositionLocalX(labelLeftSubtitle.transform, nameX);
    }

    public void ConfigureForCharge(PhantomBrigade.Data.DataContainerWorkshopProject project, int count)
    {
        if (project == null) return;

        holderEquipment.SetActive(false);
        holderGeneral.SetActive(true);

        string name = PhantomBrigade.WorkshopUtility.GetProjectName(project);
        string type = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_workshop_charge");
        labelLeftPrimary.text = name;
        labelLeftSubtitle.text = type;

        ConfigureForLevel(false);

        // With charge spending on, a count of 3 shows as "+ 3"; otherwise a localized "added" text
        // takes its place.
        string countString = PhantomBrigade.Data.DataShortcuts.sim.workshopChargeSpending ? $"+ {count}" : PhantomBrigade.Data.Txt.Get("overworld_events", "event_added");
        labelRightGeneral.text = countString;

        spriteOverlay.color = colorCharge;
        spriteFrame.color = UtilityColor.SetHue(colorFrameBase, colorCharge);
        spriteFrame.spriteName = "s_background_button1_st";
        labelLeftSubtitle.color = UtilityColor.WithAlpha(Color.white, 0.6f);
        // Charge rows and resource rows never show the damage marker.
        holderDamage.SetActive(false);
    }

    public void ConfigureForResource(PhantomBrigade.Data.DataContainerResource resource, float amount)
    {
        if (resource == null) return;

        holderEquipment.SetActive(false);
        holderGeneral.SetActive(true);

        string name = resource.textName;
        string type = PhantomBrigade.Data.Txt.Get("ui_base", "debriefing_salvage_list_resource");
        labelLeftPrimary.text = name;
        labelLeftSubtitle.text = type;

        ConfigureForLevel(false);

        // The amount is rounded for display, so 12.6 shows as "+ 13".
        int amountFinal = Mathf.RoundToInt(amount);
        string countString = $"+ {amountFinal}";
        labelRightGeneral.text = countString;

        spriteOverlay.color = colorResource;
        spriteFrame.color = UtilityColor.SetHue(colorFrameBase, colorResource);
        spriteFrame.spriteName = "s_background_button1_st";
        labelLeftSubtitle.color = UtilityColor.WithAlpha(Color.white, 0.6f);
        holderDamage.SetActive(false);
    }

    void ConfigureForPart(EquipmentEntity part)
    {
        string name = PhantomBrigade.Data.DataHelperEquipment.GetPartModelName(part, true);
        string type = PhantomBrigade.Data.DataHelperEquipment.GetEquipmentGroupName(part, null);
        // The level shown is the part's average level, rounded to a whole number.
        int level = Mathf.RoundToInt(PhantomBrigade.Data.DataHelperStats.GetAveragePartLevel(part));
        // A part without a rating is coloured as rating 1.
        int rating = part.hasRating ? part.rating.i : 1;

        ConfigureForLevel(true);
        labelLeftLevel.text = level.ToString();
        labelLeftPrimary.text = name;
        labelLeftSubtitle.text = type;

        Color colorNew = PhantomBrigade.Data.DataHelperStats.GetLoadoutColor(rating, 0);
        // Overlay and frame base colours are overridden by the rating colour through
        // OverrideFromHSB; the level label and subtitle then copy the frame colour.
        spriteOverlay.color = UtilityColor.OverrideFromHSB(colorOverlayBase, colorNew);
        spriteFrame.color = UtilityColor.OverrideFromHSB(colorFrameBase, colorNew);
        labelLeftLevel.color = spriteFrame.color;
        labelLeftSubtitle.color = spriteFrame.color;
    }

    void ConfigureForSubsystem(EquipmentEntity subsystem)
    {
        if (subsystem == null) return;

        PhantomBrigade.Data.DataContainerSubsystemHardpoint hardpointInfo = EquipmentUtility.GetHardpointInfoForSubsystem(subsystem);
        PhantomBrigade.Data.DataContainerSubsystem subsystemInfo = subsystem.dataLinkSubsystem.data;

        string subsystemKey = subsystem.dataKeySubsystem.s;
        // Falls back to the raw subsystem key when there is no processed name.
        string name = subsystemInfo.textNameProcessed != null ? subsystemInfo.textNameProcessed.s : subsystemKey;

        int rating = subsystem.hasRating ? subsystem.rating.i : 1;

        // Subsystem rows show no level label.
        ConfigureForLevel(false);
        labelLeftPrimary.text = name;
        labelLeftSubtitle.text = hardpointInfo.textName;

        Color colorNew = PhantomBrigade.Data.DataHelperStats.GetLoadoutColor(rating, 0);
        spriteOverlay.color = UtilityColor.OverrideFromHSB(colorOverlayBase, colorNew);
        spriteFrame.color = UtilityColor.OverrideFromHSB(colorFrameBase, colorNew);
        labelLeftLevel.color = spriteFrame.color;
        labelLeftSubtitle.color = spriteFrame.color;
    }

    public void ConfigureForMechFrame(PersistentEntity unit)
    {
        // The frame cost applies only to a unit marked for frame salvage; this overwrites the
        // costLast that equipment rows also use.
        bool selected = unit.isSalvageUnitFrame;
        costLast = selected ? PhantomBrigade.Data.DataShortcuts.sim.costTakeMechFrame : 0;

        OnMechFrameDecisionChanged(selected, costLast.ToString());
    }

    void OnInputStateChanged(InputState inputState)
    {
        holderDamage.SetActive(inputState == InputState.Damaged);
    }

    public void OnDecisionChanged(bool selected, bool dismantled, bool animate)
    {
        if (!togglePinningAllowed) return;

        // Reading the current fill lets a new animation start wherever the sprites are, even in
        // the middle of a tween.
        fillToggleFrom = new Vector2(spriteToggleFillFromLeft.fillAmount, spriteToggleFillFromRight.fillAmount);

        // The button of the current choice becomes unavailable and the other two become available.
        // Take fills to the left position, dismantle to mid, and an unselected item (skip) to
        // right.
        if (selected)
        {
            if (dismantled)
            {
                buttonToggleLeftTake.available = true;
                buttonToggleMidDismantle.available = false;
                buttonToggleRightSkip.available = true;
                fillToggleTo = fillToggleMid;
            }
            else
            {
                buttonToggleLeftTake.available = false;
                buttonToggleMidDismantle.available = true;
                buttonToggleRightSkip.available = true;
                fillToggleTo = fillToggleLeft;
            }
        }
        else
        {
            buttonToggleLeftTake.available = true;
            buttonToggleMidDismantle.available = true;
            buttonToggleRightSkip.available = false;
            fillToggleTo = fillToggleRight;
        }

        // The cost label shows only when there is a cost, and it starts transparent so that
        // AnimateToggleFill can fade it in.
        labelRightEquipment.enabled = costLast > 0;
        if (labelRightEquipment.enabled)
        {
            labelRightEquipment.alpha = 0f;
            labelRightEquipment.text = costLast.ToString();
        }

        GameObject holderCost = labelRightEquipment.gameObject;
        // The tween is keyed on the cost label's object, so cancelling it keeps an earlier
        // animation from overwriting this one.
        LeanTween.cancelIfTweening(holderCost);

        if (!animate)
        {
            // Without animation, progress 1 snaps the fill to its target and the cost label to
            // full opacity.
            AnimateToggleFill(1f);
            return;
        }

        LeanTween.cancelIfTweening(holderCost);
        var tween = LeanTween.value(holderCost, 0f, 1f, toggleDuration);
        tween.setOnUpdate(AnimateToggleFill);
        // The tween runs on unscaled time, so the toggle still animates when the game's time scale
        // is slowed or zero.
        tween.setIgnoreTimeScale(true);
    }

    public void OnMechFrameDecisionChanged(bool selected, string unitCost)
    {
        // The toggle's first label shows the cost only while the frame is selected and is cleared
        // otherwise.
        buttonToggleMechFrame.UpdateToggle(selected);

        UILabel label = buttonToggleMechFrame.TryGetLabel(0); 
        if (label != null)
        {
            label.text = selected ? unitCost : string.Empty;
        }
    }

    /// <summary>
    /// Progress runs from 0 to 1. The curve eases the fill, but the label alpha follows raw
    /// progress, so with the default linear curve a value of 0.5 puts both fills halfway and the
    /// label at half opacity.
    /// </summary>
    void AnimateToggleFill(float value)
    {
        float valueEased = toggleCurve.Evaluate(value);
        Vector2 fill = Vector2.Lerp(fillToggleFrom, fillToggleTo, valueEased);
        spriteToggleFillFromLeft.fillAmount = fill.x;
        spriteToggleFillFromRight.fillAmount = fill.y;
        labelRightEquipment.alpha = value;
    }
}
