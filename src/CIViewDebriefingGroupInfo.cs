/*
 * Shows an info panel for one salvage group in the debriefing, next to a unit model. OpenWithGroup
 * stores the group and starts a tween that slides the panel and model out. When that tween
 * completes, OnNavMidpoint fills the labels through RefreshPage and tweens them back in, and
 * OnNavEnd can then reveal model damage. Unit groups show pilot, identification, level, rating and
 * part count, while other groups show fixed packaged text. Colored widgets keep their original
 * saturation and brightness but take a hue from the faction or construction color.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using UnityEngine;

public class CIViewDebriefingGroupInfo : CIView
{
    /// <summary>
    /// Assigned in Awake.
    /// </summary>
    public static CIViewDebriefingGroupInfo ins;

    /// <summary>
    /// Positions of the model holder for the slide animation; the tweens lerp between a side
    /// position and the center one.
    /// </summary>
    public Vector3 modelPosRight = new Vector3(-30, 200f, 0f);
    public Vector3 modelPosCenter = new Vector3(0f, 200f, 0f);
    public Vector3 modelPosLeft = new Vector3(30f, 200f, 0f);

    public bool revealDamage = false;
    public UILabel labelLeftPrimary;
    public UILabel labelLeftSecondary;
    public UILabel labelRightPrimary;
    public UILabel labelRightSecondary;
    public UILabel labelDesc;

    public GameObject holderPilot;
    public UILabel labelPilotName;
    public UILabel labelPilotCallsign;
    public UISprite spritePilotStatus;
    public UITexture texturePilotPortrait;

    public UIPanel panelMid;

    /// <summary>
    /// Panel positions for the same slide, from a side position to the center one.
    /// </summary>
    public Vector3 contentPosRight;
    public Vector3 contentPosCenter;
    public Vector3 contentPosLeft;

    /// <summary>
    /// Seconds for each half of a transition, so a full switch takes twice this.
    /// </summary>
    public float contentAnimationLength = 0.25f;

    public UIWidget widgetBackgroundGlow;
    public UIWidget widgetGradientRight;

    /// <summary>
    /// Widgets recolored for each group. Awake stores their original colors in colorsSource by
    /// index, so both lists must keep the same order and length.
    /// </summary>
    public List<UIWidget> widgetsColored;

    private List<Color> colorsSource = new List<Color>();
    private StringBuilder sb = new StringBuilder();

    /// <summary>
    /// Chooses the slide direction. OpenWithGroup sets it to true, and then content leaves toward
    /// the left positions and enters from the right.
    /// </summary>
    private bool animateForward;
    private Vector3 panelHeaderTarget;

    /// <summary>
    /// When false, RefreshPage leaves the 3D model untouched; a toggle to false on the same group
    /// hides it.
    /// </summary>
    private bool updateVisuals;
    private HQHelperUnitVisual visualHelper;

    /// <summary>
    /// Group currently shown. OpenWithGroup compares it by reference to skip a repeated transition.
    /// </summary>
    private CIViewDebriefingSalvage.SalvageGroup groupLast = null;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        // Starting colors are captured once, so later hue changes start from the originals instead
        // of compounding.
        foreach (UIWidget uiWidget in widgetsColored)
        {
            colorsSource.Add(uiWidget.color);
        }
    }

    protected override void Start()
    {
        base.Start();

        // The model helper is fetched here; RefreshPage and the tween callbacks use it, so they
        // depend on Start having run.
        visualHelper = OverworldInspectionSceneHelper.GetHelperUnitVisual();
    }

    public override void TryEntry()
    {
        if (entered)
        {
            return;
        }

        base.TryEntry();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
        {
            return;
        }

        base.TryExit(callbackOnComplete);
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();
    }

    private void RefreshPage()
    {
        // Reached after the out tween completes; a null group means there is nothing to show.
        if (groupLast == null)
        {
            Debug.LogWarning("Failed to refresh group info for group, no reference was provided");
            return;
        }

        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_salvage_change_unit");

        if (groupLast.type == CIViewDebriefingSalvage.SalvageGroupType.Unit)
        {
            PersistentEntity unit = IDUtility.GetPersistentEntity(groupLast.unitPersistentID);

            // A missing unit or a non-unit entity aborts before any label is touched, so the
            // previous page's text stays.
            if (unit == null || !unit.isUnitTag)
            {
                Debug.LogWarning("Failed to refresh group info for unit group, no unit entity present or provided entity is not a unit");
                return;
            }

            // The model is updated only when visuals are enabled for this open. Damage is reset so
            // that OnNavEnd can reveal it again.
            if (updateVisuals)
            {
                visualHelper.UpdateUnitModel(unit);
                visualHelper.OnDamageReset();
            }

            holderPilot.SetActive(true);
            sb.Clear();

            PersistentEntity pilot = IDUtility.GetLinkedPilot(unit);
            bool unitHasPilot = pilot != null;
            bool pilotKnockedOut = pilot != null ? pilot.isKnockedOut : false;
            bool pilotHasDied = pilot != null ? pilot.isDeceased : false;

            bool unitDamaged = unit.isWrecked;

            bool playerFaction = CombatUIUtility.IsUnitFriendly(unit);

            DataContainerUnitBlueprint blueprint = unit.dataLinkUnitBlueprint.data;

            string unitAttachText = TextUtility.GetUnitIdentificationText(unit);
            string unitVariantName = blueprint.textName;
            // Status reads destroyed only for a wrecked unit and intact otherwise.
            string unitStatusText = Txt.Get("ui_base", "debriefing_group_intact");
            if (unitDamaged)
                unitStatusText = Txt.Get("ui_base", "debriefing_group_destroyed");

            if (unitHasPilot)
            {
                TextUtility.GetPilotIdentificationText(pilot, out string pilotName, out string pilotCallsign);
                labelPilotName.text = pilotName;
                labelPilotCallsign.text = pilotCallsign;
            }
            else
            {
                // Dashes fill the pilot labels when no pilot is linked to the unit.
                labelPilotName.text = "—";
                labelPilotCallsign.text = "—";
            }

            CIViewDebriefingSalvage.SalvageGroup sGroup = groupLast;
            List<EquipmentEntity> equipment = sGroup.entities;

            // Part count is the number of salvageable entities in the group, or a dash when the
            // list is null or empty.
            string partCountText = (equipment != null && equipment.Count > 0) ? equipment.Count.ToString() : "—";

            float avgUnitLevel = DataHelperStats.GetAverageUnitLevel(unit);
            int avgUnitLevelInt = Mathf.RoundToInt(avgUnitLevel);
            // Shown as an integer when the average is roughly whole, otherwise with one decimal:
            // 3.0 shows as 3, and 3.4 shows as 3.4.
            string avgUnitLevelText = UtilityMath.RoughlyEqual(avgUnitLevel, avgUnitLevelInt) ? avgUnitLevelInt.ToString() : avgUnitLevel.ToString("F1");

            float avgUnitRating = DataHelperStats.GetAverageUnitRating(unit);
            int avgUnitRatingInt = Mathf.RoundToInt(avgUnitRating);
            string avgUnitRatingText = UtilityMath.RoughlyEqual(avgUnitRating, avgUnitRatingInt) ? avgUnitRatingInt.ToString() : avgUnitRating.ToString("F1");

            Color colorRating = DataHelperStats.GetRatingColor(avgUnitRatingInt);
            Color colorLevel = DataHelperStats.GetRatingColor(avgUnitRatingInt, false);

            string rhexColor1 = colorRating.ToHexTagRGBA();

            string fText = blueprint.textDesc;
            sb.Append(fText);
            sb.Append($"\n\n[aa]{Txt.Get("ui_base", "debriefing_group_salvageable_equipment")}:[ff]\n");
            sb.Append($"{partCountText}");

            // Friendly and other units get different faction hues. Each widget's hue is replaced
            // while the saturation and brightness of its stored source color are kept, so repeated
            // refreshes give the same result.
            Color widgetsColored3 = DataHelperUI.GetFactionColorNew(playerFaction);
            HSBColor hsb3 = new HSBColor(widgetsColored3);

            for (int i = 0; i < widgetsColored.Count; i++)
            {
                UIWidget widget = widgetsColored[i];
                HSBColor hsb = new HSBColor(colorsSource[i]);
                hsb.h = hsb3.h;
                widget.color = hsb.ToColor();
            }

            // Left
            labelLeftPrimary.text = $"{unitAttachText} [aa]{unit.id.id}";
            labelLeftSecondary.text = $"{unitVariantName} / {unitStatusText}";

            // Right
            labelRightPrimary.text = $"{avgUnitLevelText} / {avgUnitRatingText}";
            labelRightSecondary.text = Txt.Get("ui_base", "debriefing_group_label_quality");

            // Desc
            labelDesc.text = sb.ToString();

            // The view is entered only after the text is filled, which on the first group happens
            // once the out tween has finished.
            if (!IsEntered())
            {
                TryEntry();
            }
        }
        else
        {
            // Non-unit groups hide the pilot block and, if visuals are on, the model. They use
            // fixed text and the construction hue, and the right labels are cleared.
            holderPilot.SetActive(false);

            if (updateVisuals)
            {
                visualHelper.HideUnitModels();
            }

            Color widgetsColored3 = DataHelperUI.GetColorNew("construction_primary");
            HSBColor hsb3 = new HSBColor(widgetsColored3);

            for (int i = 0; i < widgetsColored.Count; i++)
            {
                UIWidget widget = widgetsColored[i];
                HSBColor hsb = new HSBColor(colorsSource[i]);
                hsb.h = hsb3.h;
                widget.color = hsb.ToColor();
            }

            // Left
            labelLeftPrimary.text = Txt.Get("ui_base", "debriefing_group_label_packaged");
            labelLeftSecondary.text = Txt.Get("ui_base", "debriefing_group_label_intact");

            // Right
            labelRightPrimary.text = string.Empty;
            labelRightSecondary.text = string.Empty;

            // Desc
            labelDesc.text = Txt.Get("ui_base", "debriefing_group_desc_intact");

            if (!IsEntered())
            {
                TryEntry();
            }
        }
    }

    public void OpenWithGroup(CIViewDebriefingSalvage.SalvageGroup group, bool updateVisuals)
    {
        // A null group clears the stored group and closes the view.
        if (group == null)
        {
            groupLast = null;
            TryExit();
            return;
        }

        // The same group again starts no transition; only a change in updateVisuals shows or hides
        // the model.
        if (group == groupLast)
        {
            if (this.updateVisuals != updateVisuals)
            {
                this.updateVisuals = updateVisuals;

                if (updateVisuals && group.type == CIViewDebriefingSalvage.SalvageGroupType.Unit)
                {
                    PersistentEntity unit = IDUtility.GetPersistentEntity(group.unitPersistentID);

                    // If the unit is gone the model is hidden, while updateVisuals keeps its new
                    // value.
                    if (unit == null || !unit.isUnitTag)
                    {
                        Debug.LogWarning($"Failed to visuals for unit group, no unit exists with ID {group.unitPersistentID}");
                        visualHelper.HideUnitModels();
                        return;
                    }

                    visualHelper.UpdateUnitModel(unit);
                    visualHelper.OnDamageReset();
                }
                else
                {
                    visualHelper.HideUnitModels();
                }
            }

            return;
        }

        groupLast = group;

        animateForward = true;

        this.updateVisuals = updateVisuals;

        // Any running tween on the panel is cancelled first, so two transitions never write alpha
        // and position at once.
        LeanTween.cancelIfTweening(panelMid.gameObject);

        // The out tween runs its value from 1 to 0 on unscaled time, so it plays while the game is
        // paused; on completion it moves on to OnNavMidpoint.
        var tween = LeanTween.value(panelMid.gameObject, 1f, 0f, contentAnimationLength);
        tween.setEase(LeanTweenType.easeInSine);
        tween.setOnUpdate(AnimateContentOut);
        tween.setOnComplete(OnNavMidpoint);
        tween.setIgnoreTimeScale(true);
    }

    private void OnNavMidpoint()
    {
        RefreshPage();

        // The in tween runs 0 to 1 after the page is refilled, and its end triggers the optional
        // damage reveal.
        var tween = LeanTween.value(panelMid.gameObject, 0f, 1f, contentAnimationLength);
        tween.setEase(LeanTweenType.easeOutSine);
        tween.setOnUpdate(AnimateContentIn);
        tween.setOnComplete(OnNavEnd);
        tween.setIgnoreTimeScale(true);
    }

    private void OnNavEnd()
    {
        // Damage is revealed only when revealDamage is set, after the in tween completes.
        if (revealDamage)
        {
            visualHelper.OnDamageReveal();
        }
    }

    private void AnimateContentOut(float value)
    {
        // Alpha is 1 - (1 - v)^2, so v 0.5 gives 0.75: the panel stays mostly visible until late
        // in the fade-out and brightens early on the way in.
        panelMid.alpha = 1f - Mathf.Pow(1f - value, 2f);
        // As the value falls from 1 to 0, panel and model move from center toward the left
        // positions when animateForward is true.
        panelMid.transform.localPosition = Vector3.Lerp(animateForward ? contentPosLeft : contentPosRight, contentPosCenter, value);

        visualHelper.visualManagerHolder.localPosition = Vector3.Lerp(animateForward ? modelPosLeft : modelPosRight, modelPosCenter, value);
    }

    private void AnimateContentIn(float value)
    {
        panelMid.alpha = 1f - Mathf.Pow(1f - value, 2f);
        // As the value rises from 0 to 1, panel and model come from the right positions to center
        // when animateForward is true.
        panelMid.transform.localPosition = Vector3.Lerp(animateForward ? contentPosRight : contentPosLeft, contentPosCenter, value);

        visualHelper.visualManagerHolder.localPosition = Vector3.Lerp(animateForward ? modelPosRight : modelPosLeft, modelPosCenter, value);
    }
}
