/*
 * Draws the per-unit loadout panel: a header, mass and mobility stats, health totals, one bar per
 * equipment socket, the unit's visible actions with heat estimates, and a tooltip listing all
 * stats. RedrawForUnit is the entry point. It applies the layout through SetLayout and reads
 * cached unit stats. It can compare those stats against an override cache built for a previewed
 * part change. It then fills partsLookup and passes each part to OnPartStateRedraw and
 * TryDisplayingAction. The Location decides between a horizontal layout for the loadout screen and
 * a vertical stacked layout for the list and briefing screens, and it is remembered so
 * RedrawForUnitLast can repeat the draw.
 */
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class CIViewBaseLoadoutUnit : CIView, IViewLocalized
{
    /// <summary>
    /// Set in Awake to the instance that woke last; IsSafe checks it.
    /// </summary>
    public static CIViewBaseLoadoutUnit ins;

    public CIButton massButtonHint;
    public UILabel massValueLabel;

    public CIButton classButtonHint;
    public UILabel classValueLabel;
    public UILabel classNameLabel;
    public UISprite classIconSprite;

    public CIButton powerButtonHint;
    public UILabel powerValueLabel;

    public CIButton speedButtonHint;
    public UILabel speedValueLabel;
    public UILabel speedNameLabel;
    public UISprite speedIconSprite;

    public CIButton thrustButtonHint;
    public UILabel thrustValueLabel;

    public CIButton dashButtonHint;
    public UILabel dashValueLabel;
    public UILabel dashNameLabel;
    public UISprite dashIconSprite;
    /// <summary>
    /// Objects shown only when the unit can dash; RedrawForUnit toggles all of them with the dash
    /// availability flag.
    /// </summary>
    public List<GameObject> holdersDash;

    [Space(8)]
    public List<GameObject> holdersHorizontal;
    public List<GameObject> holdersVertical;

    // Header data

    [Space(8)]
    public UIWidget headerHolder;
    public UISprite headerSpriteUnitRole;
    public UILabel headerLabelUnitName;
    public UILabel headerLabelUnitLevel;

    // Equipment data (vertical list only)

    [Space(8)]
    public UIWidget equipmentHolder;
    public UISprite equipmentSpritePrimary;
    public UISprite equipmentSpriteSecondary;
    public UILabel equipmentLabelHint;

    // Overall health data

    [Space(8)]
    public CIButton buttonHintIntegrity;
    public UILabel labelHealthIntegrity;

    public CIButton buttonHintBarrier;
    public UILabel labelHealthBarrier;

    /// <summary>
    /// Palettes that Awake copies into every linked bar: idle, gain and loss colours for integrity,
    /// and the same three for barrier.
    /// </summary>
    public Color colorHealthIntegrityIdle;
    public Color colorHealthIntegrityUp;
    public Color colorHealthIntegrityDown;

    public Color colorHealthBarrierIdle;
    public Color colorHealthBarrierUp;
    public Color colorHealthBarrierDown;

    /// <summary>
    /// Serialized socket-to-bar pairs; Awake copies them into linksPerSocket, so each socket name
    /// must appear only once.
    /// </summary>
    public List<LinkForSocket> links;

    [System.NonSerialized]
    private int cachedNameIndex = -1;
    [System.NonSerialized]
    private int cachedNameSerial = -1;
    [System.NonSerialized]
    private string cachedNameOverride = string.Empty;
    [System.NonSerialized]
    private string cachedRole = string.Empty;
    [System.NonSerialized]
    public string cachedNameInternal;
    [System.NonSerialized]
    public bool cachedEditableMode;

    // Overall weapon/action data

    [Space(8)]
    public List<CIHelperLoadoutUnitAction> actionHelpers;
    /// <summary>
    /// Horizontal distance between consecutive action helpers; actionPositionBase is where the
    /// first one sits.
    /// </summary>
    public int actionSpacing;
    public Vector3 actionPositionBase;

    // Overall physical data

    public CIButton dissipationButtonHint;
    public UILabel dissipationValueLabel;

    // Arrangement data

    public UIWidget holderPower;
    public UIWidget holderEHP;
    public Transform holderEHPBarOffset;
    public UIWidget holderActions;
    /// <summary>
    /// Widget sizes per layout; SetLayout applies the horizontal set for BaseLoadout and the
    /// vertical set otherwise.
    /// </summary>
    public Vector2Int powerSizeHorizontal = new Vector2Int(320, 156);
    public Vector2Int powerSizeVertical = new Vector2Int(280, 156);
    public Vector2Int ehpSizeHorizontal = new Vector2Int(228, 156);
    public Vector2Int ehpSizeVertical = new Vector2Int(280, 80);
    public Vector2Int actionSizeHorizontal = new Vector2Int(208, 156);
    public Vector2Int actionSizeVertical = new Vector2Int(280, 156);
    [System.NonSerialized]
    private Vector3 positionRootTarget;
    [System.NonSerialized]
    private Vector3 positionPowerTarget;
    [System.NonSerialized]
    private Vector3 positionEHPTarget;
    [System.NonSerialized]
    private Vector3 positionActionsTarget;

    // Stats button data

    public UIWidget statsHolder;
    public CIButton statsButton;
    [System.NonSerialized]
    private string tooltipWeightClass;

    [System.Serializable]
    public class LinkForSocket
    {
        public string socket;
        public CIHelperUnitInfoBar helperBar;
    }

    public enum Location
    {
        BaseList,
        BaseLoadout,
        BaseBriefing
    }

    // Lookups

    private Dictionary<string, LinkForSocket> linksPerSocket = new Dictionary<string, LinkForSocket>();
    /// <summary>
    /// Socket to part for the unit being drawn, rebuilt on each redraw; an entry can be null, which
    /// its bar treats as no part.
    /// </summary>
    private Dictionary<string, EquipmentEntity> partsLookup = new Dictionary<string, EquipmentEntity>();
    /// <summary>
    /// Static, so every instance shares this one builder for the stat tooltip text.
    /// </summary>
    private static System.Text.StringBuilder sb = new System.Text.StringBuilder();
    /// <summary>
    /// Written by SetLayout so RedrawForUnitLast reuses the last location.
    /// </summary>
    private Location locationLast = Location.BaseLoadout;

    // Layout

    public Vector3 positionRootVerticalList;
    public Vector3 positionRootVerticalBriefing;
    public Vector3 positionRootHorizontal;
    public Vector3 positionPowerVertical;
    public Vector3 positionPowerHorizontal;
    public Vector3 positionEHPVertical;
    public Vector3 positionEHPHorizontal;
    public Vector3 positionActionsVertical;
    public Vector3 positionActionsHorizontal;
    public Vector3 positionStatsVertical;
    public Vector3 positionStatsHorizontal;

    // Methods

    private static bool IsSafe()
    {
        // True only when an instance has registered itself and the application is in play mode.
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;

        // Clearing first drops sockets left from an earlier wake; Dictionary.Add throws if two
        // links share a socket name.
        linksPerSocket.Clear();
        for (int i = 0; i < links.Count; i++)
        {
            var link = links[i];
            linksPerSocket.Add(link.socket, link);

            if (link.helperBar != null)
            {
                var ciButton = link.helperBar.button;
                var ciBarIntegrity = link.helperBar.barIntegrity;
                // Bars flash changes for 0.3 seconds, using the integrity palette for idle, gain
                // and loss; the barrier bar below gets the barrier palette.
                ciBarIntegrity.highlightChanges = true;
                ciBarIntegrity.highlightDuration = 0.3f;
                ciBarIntegrity.colorIdle = colorHealthIntegrityIdle;
                ciBarIntegrity.colorPositive = colorHealthIntegrityUp;
                ciBarIntegrity.colorNegative = colorHealthIntegrityDown;

                var ciBarBarrier = link.helperBar.barBarrier;
                ciBarBarrier.highlightChanges = true;
                ciBarBarrier.highlightDuration = 0.3f;
                ciBarBarrier.colorIdle = colorHealthBarrierIdle;
                ciBarBarrier.colorPositive = colorHealthBarrierUp;
                ciBarBarrier.colorNegative = colorHealthBarrierDown;
            }
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void UpdateActive()
    {

    }

    public void RedrawForUnitLast()
    {
        // Redraws the cached unit without editing or preview, in the location last passed to
        // SetLayout; a null lookup result ends at RedrawForUnit's first check.
        var inputEntity = IDUtility.GetPersistentEntity(cachedNameInternal);
        RedrawForUnit(inputEntity, false, 0, null, null, null, locationLast);
    }

    public void RedrawForUnit(string nameInternal)
    {
        // Name-based entry point; it always draws in the horizontal BaseLoadout layout.
        var inputEntity = IDUtility.GetPersistentEntity(nameInternal);
        RedrawForUnit(inputEntity, false, 0, null, null, null, Location.BaseLoadout);
    }

    /// <summary>
    /// overrideMode 0 shows current stats. Mode 1 previews overrideEntity placed in overrideSocket.
    /// Mode 2 refreshes the override cache without placing a part. In modes 1 and 2, labels compare
    /// the override value with the current one.
    /// </summary>
    public void RedrawForUnit(PersistentEntity unit, bool editable = false, int overrideMode = 0, EquipmentEntity overrideEntity = null, string overrideSocket = null, string overrideSubsystem = null, Location location = Location.BaseLoadout)
    {
        // Only entities carrying the unit tag are drawn; anything else leaves the panel unchanged.
        if (unit == null || !unit.isUnitTag) { return; }

        // Enters the view on first use before anything is drawn.
        if (!entered)
        {
            TryEntry();
        }

        // Layout goes first because the equipment adjustments further down shift positions that
        // SetLayout has just reset.
        SetLayout(location);

        cachedNameInternal = unit.nameInternal.s;
        cachedEditableMode = editable;

        // Header

        cachedNameSerial = unit.unitIdentification.nameSerial;
        cachedNameIndex = unit.unitIdentification.nameIndex;
        cachedNameOverride = unit.unitIdentification.nameOverride;
        cachedRole = unit.unitIdentification.role;

        // Update overall stats

        bool overrideWithNew = overrideMode == 1;
        bool overrideWithRemoved = overrideMode == 2;
        bool unitOverride = overrideWithNew || overrideWithRemoved;
        // Level before any change; levelUnitB differs from it only when a new part is previewed.
        float levelUnitA = DataHelperStats.GetAverageUnitLevel(unit, true);
        float levelUnitB = levelUnitA;

        if (unitOverride)
        {
            if (overrideWithNew)
            {
                // Order matters: the override part is registered, the override cache is refreshed,
                // the level is read while overrides are active, then overrides are switched off.
                // Later stat reads that pass true take values from that override cache.
                DataHelperStats.SetOverridePart(overrideEntity, overrideSocket);
            }

            DataHelperStats.RefreshStatCacheForUnit(unit, refreshIntoOverride: true, evaluateFullUnitPerPart: false, evaluateFullBaseline: true);

            if (overrideWithNew)
            {
                levelUnitB = DataHelperStats.GetAverageUnitLevel(unit, true);
            }

            DataHelperStats.SetOverridesDisabled();
        }

        // For a new-part preview, the level label compares the new average level with the current
        // one; otherwise it shows the current level alone.
        if (overrideWithNew)
        {
            DataHelperStats.SetTextFromComparison(headerLabelUnitLevel, levelUnitB, levelUnitA);
        }
        else
        {
            DataHelperStats.SetTextAndColor(headerLabelUnitLevel, levelUnitA);
        }

        // Mirrors the level text into the loadout view's own header while that view is entered.
        if (CIViewBaseLoadout.ins.IsEntered())
        {
            CIViewBaseLoadout.ins.headerLabelUnitLevel.text = headerLabelUnitLevel.text;
        }

        // - Unit header

        DataContainerUnitRole unitRoleContainer = DataMultiLinker<DataContainerUnitRole>.GetEntry(cachedRole);
        // An unknown role key gets a cancel icon at a quarter alpha instead of a role icon.
        if (unitRoleContainer != null)
        {
            headerSpriteUnitRole.spriteName = unitRoleContainer.icon;
            headerSpriteUnitRole.alpha = 1f;
        }
        else
        {
            headerSpriteUnitRole.spriteName = "s_icon_l32_cancel";
            headerSpriteUnitRole.alpha = 0.25f;
        }

        string unitName = TextUtility.GetUnitIdentificationText(unit);
        headerLabelUnitName.text = unitName;

        var cachedMass = DataHelperStats.GetCachedStatForUnit("mass", unit); // weight
        // The weight class stat is stored as a float and rounded to an index before the class
        // entry is fetched; for example, 2.0 becomes index 2.
        var cachedWeightClass = DataHelperStats.GetWeightClassFromIndex(Mathf.RoundToInt(DataHelperStats.GetCachedStatForUnit("drv_weight_class", unit)));
        var cachedPower = DataHelperStats.GetCachedStatForUnit("power", unit);
        var cachedSpeed = DataHelperStats.GetCachedStatForUnit("drv_speed", unit);
        var cachedSpeedClass = DataHelperStats.GetSpeedClass(cachedSpeed);
        var cachedThrust = DataHelperStats.GetCachedStatForUnit("thruster_power", unit);
        var cachedDash = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", unit);
        var cachedDashClass = DataHelperStats.GetDashClass(cachedDash);
        bool cachedDashActionAvailable = DataHelperAction.IsAvailable("dash", unit, true);
        // Dash counts as available only when the dash action is allowed and both thruster power
        // and dash distance are positive.
        bool cachedDashAvailable = cachedDashActionAvailable && cachedThrust > 0f && cachedDash > 0f;
        var cachedDissipation = DataHelperStats.GetCachedStatForUnit("heat_dissipation", unit);

        var containerWeightClass = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_weight_class");
        string tooltipWeightClass = containerWeightClass != null ? containerWeightClass.textDesc : string.Empty;
        var containerMass = DataMultiLinker<DataContainerUnitStat>.GetEntry("mass");
        string unitMassTerm = containerMass != null ? containerMass.textName : string.Empty;

        string unitWeightClassTerm = Txt.Get($"workshop_shared", "body_sub", false);
        string unitWeightClassRangeTerm = cachedWeightClass != null ? cachedWeightClass.textRange : null;

        if (unitOverride)
        {
            // Preview branch: each label compares the override value (first argument) with the
            // current value, and class names and icons follow the override values.
            float massUnitB = DataHelperStats.GetCachedStatForUnit("mass", unit, true);
            var weightClassUnitB = DataHelperStats.GetWeightClassFromIndex(Mathf.RoundToInt(DataHelperStats.GetCachedStatForUnit("drv_weight_class", unit, true)));
            unitWeightClassRangeTerm = weightClassUnitB != null ? weightClassUnitB.textRange : null;

            massValueLabel.text = DataHelperStats.GetComparedValueText(massUnitB, cachedMass, 100f, true, true, false);
            // Weight classes are shown one-based, so index 0 appears as 1.
            classValueLabel.text = DataHelperStats.GetComparedValueText(weightClassUnitB.index + 1, cachedWeightClass.index + 1, true, true, false);
            classNameLabel.text = weightClassUnitB.textName;
            classIconSprite.spriteName = weightClassUnitB.icon;

            float powerUnitB = DataHelperStats.GetCachedStatForUnit("power", unit, true);
            float speedUnitB = DataHelperStats.GetCachedStatForUnit("drv_speed", unit, true);
            var speedClassUnitB = DataHelperStats.GetSpeedClass(speedUnitB);
            powerValueLabel.text = DataHelperStats.GetComparedValueText(powerUnitB, cachedPower);
            speedValueLabel.text = DataHelperStats.GetComparedValueText(speedUnitB, cachedSpeed);
            speedNameLabel.text = speedClassUnitB.textName;
            speedIconSprite.spriteName = speedClassUnitB.icon;

            float thrustUnitB = DataHelperStats.GetCachedStatForUnit("thruster_power", unit, true);
            float dashUnitB = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", unit, true);
            var dashClassUnitB = DataHelperStats.GetDashClass(dashUnitB);
            thrustValueLabel.text = DataHelperStats.GetComparedValueText(thrustUnitB, cachedThrust);
            dashValueLabel.text = DataHelperStats.GetComparedValueText(dashUnitB, cachedDash);
            dashNameLabel.text = dashClassUnitB.textName;
            dashIconSprite.spriteName = dashClassUnitB.icon;
            // Recomputed from the preview so that the dash widgets and the dash action follow the
            // previewed unit, not the current one.
            cachedDashAvailable = cachedDashActionAvailable && thrustUnitB > 0f && dashUnitB > 0f;

            float heatDissipationUnitB = DataHelperStats.GetCachedStatForUnit("heat_dissipation", unit, true);
            dissipationValueLabel.text = DataHelperStats.GetComparedValueText(heatDissipationUnitB, cachedDissipation);
        }
        else
        {
            massValueLabel.text = DataHelperStats.GetValueText(cachedMass);
            classValueLabel.text = DataHelperStats.GetValueText(cachedWeightClass.index + 1, false);
            classNameLabel.text = cachedWeightClass.textName;
            classIconSprite.spriteName = cachedWeightClass.icon;

            powerValueLabel.text = DataHelperStats.GetValueText(cachedPower);
            speedValueLabel.text = DataHelperStats.GetValueText(cachedSpeed, 0f);
            speedNameLabel.text = cachedSpeedClass.textName;
            speedIconSprite.spriteName = cachedSpeedClass.icon;

            thrustValueLabel.text = DataHelperStats.GetValueText(cachedThrust);
            dashValueLabel.text = DataHelperStats.GetValueText(cachedDash, 0f);
            dashNameLabel.text = cachedDashClass.textName;
            dashIconSprite.spriteName = cachedDashClass.icon;

            dissipationValueLabel.text = DataHelperStats.GetValueText(cachedDissipation);
        }

        // Composes the pose icon, the bold range of the current or previewed class, the mass term
        // with the body term inside [aa]…[ff] tags, and the class description. This replaces the
        // plain text that RefreshLocalization puts on the same button.
        classButtonHint.tooltipContent = string.Concat("\n[sp=s_icon_l32_pose3]\n\n[b]", unitWeightClassRangeTerm, "[/b]\n[aa]", unitMassTerm, " (", unitWeightClassTerm, ")[ff]\n\n", tooltipWeightClass, "\n\n");

        foreach (var holder in holdersDash)
        {
            holder.SetActive(cachedDashAvailable);
        }

        // - Integrity stats

        var cachedIntegrity = DataHelperStats.GetCachedStatForUnit("hp", unit);
        var cachedBarrier = DataHelperStats.GetCachedStatForUnit("barrier", unit);

        if (unitOverride)
        {
            float cachedIntegrityOverride = DataHelperStats.GetCachedStatForUnit("hp", unit, true);
            float cachedBarrierOverride = DataHelperStats.GetCachedStatForUnit("barrier", unit, true);

            // Without a preview, a total of zero or less shows an em dash instead of a number.
            labelHealthIntegrity.text = DataHelperStats.GetComparedValueText(cachedIntegrityOverride, cachedIntegrity, 0f);
            labelHealthBarrier.text = DataHelperStats.GetComparedValueText(cachedBarrierOverride, cachedBarrier, 0f);
        }
        else
        {
            labelHealthIntegrity.text = cachedIntegrity > 0f ? DataHelperStats.GetValueText(cachedIntegrity, 0f) : "—";
            labelHealthBarrier.text = cachedBarrier > 0f ? DataHelperStats.GetValueText(cachedBarrier, 0f) : "—";
        }

        // - Parts (collected for both static components and actions)

        partsLookup.Clear();

        // Parts are fetched once and reused for every socket lookup. In mode 1 the previewed part
        // replaces whatever occupies its socket, so the bars and actions reflect it.
        var unitPartsInContainer = EquipmentUtility.GetPartsInUnit(unit);
        foreach (string socket in DataHelperUnitEquipment.GetSockets())
        {
            var unitPart = EquipmentUtility.GetPartInUnit(unit, socket, false, unitPartsInContainer);

            if (overrideWithNew && overrideSocket == socket)
            {
                unitPart = overrideEntity;
            }

            partsLookup[socket] = unitPart;
        }

        // - Static components

        // -- EHP panel visual offset if at least one equipment part is present

        bool equipmentAvailableLeft = false;
        int equipmentSocketsAvailable = 0;
        // Refreshes every socket's bar. Present parts in the back and equipment_left sockets are
        // counted, and a present left part moves the EHP bars to x 60 instead of 22.
        foreach (var kvp in partsLookup)
        {
            var socket = kvp.Key;
            var unitPart = kvp.Value;
            OnPartStateRedraw(unitPart, socket, out var partPresent);
            if (partPresent)
            {
                if (socket == "back")
                {
                    equipmentSocketsAvailable += 1;
                }
                else if (socket == "equipment_left")
                {
                    equipmentSocketsAvailable += 1;
                    equipmentAvailableLeft = true;
                }
            }
        }
        UtilityTransform.SetPositionLocalX(holderEHPBarOffset, equipmentAvailableLeft ? 60f : 22f);

        if (location == Location.BaseLoadout)
        {
            // Each counted socket widens the EHP panel by 38 and pushes the actions and stats
            // panels right by the same amount; with both sockets filled, the panel is 228 + 76 =
            // 304 wide.
            int horizontalWidthAdjust = 38 * equipmentSocketsAvailable;
            holderEHP.transform.localPosition = positionEHPHorizontal;
            holderEHP.SetDimensions(ehpSizeHorizontal.x + horizontalWidthAdjust, ehpSizeHorizontal.y);
            holderActions.transform.localPosition = positionActionsHorizontal + new Vector3(horizontalWidthAdjust, 0f);
            statsHolder.transform.localPosition = positionStatsHorizontal + new Vector3(horizontalWidthAdjust, 0f);
        }

        // -- Heat dissipation

        if (unitOverride)
        {
            // Action heat inputs come from the preview when there is one. Dissipation is floored
            // at 1 and a zero overheat limit becomes 1, so the division and comparison in
            // TryDisplayingAction get non-zero values.
            cachedDissipation = DataHelperStats.GetCachedStatForUnit("heat_dissipation", unit, true);
        }

        if (cachedDissipation <= 1f) { cachedDissipation = 1f; }

        float unitOverheatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", unit);
        if (unitOverride)
        {
            unitOverheatLimit = DataHelperStats.GetCachedStatForUnit("overheat_limit", unit, true);
        }
        if (UtilityMath.RoughlyEqual(unitOverheatLimit, 0f))
        {
            unitOverheatLimit = 1f;
        }

        // - Standard actions

        int actionsVisible = 0;
        TryDisplayingAction("attack_primary", cachedDissipation, unitOverheatLimit, ref actionsVisible, unit, partsLookup);
        TryDisplayingAction("attack_secondary", cachedDissipation, unitOverheatLimit, ref actionsVisible, unit, partsLookup);
        TryDisplayingAction("melee_primary", cachedDissipation, unitOverheatLimit, ref actionsVisible, unit, partsLookup);
        TryDisplayingAction("melee_secondary", cachedDissipation, unitOverheatLimit, ref actionsVisible, unit, partsLookup);
        TryDisplayingAction("shield", cachedDissipation, unitOverheatLimit, ref actionsVisible, unit, partsLookup);
        if (cachedDashAvailable)
        {
            TryDisplayingAction("dash", cachedDissipation, unitOverheatLimit, ref actionsVisible, unit, partsLookup);
        }

        // Helpers past the filled ones are hidden so actions from a previously drawn unit do not
        // linger.
        if (actionsVisible < actionHelpers.Count)
        {
            for (int i = actionsVisible; i < actionHelpers.Count; i++)
            {
                actionHelpers[i].gameObject.SetActive(false);
            }
        }

        // - Ability panel height adjust based on whether it shows mobility-related info

        holderPower.height = location == Location.BaseLoadout || cachedDashAvailable ? 156 : 116;

        // - Equipment

        var unitPartLeft = EquipmentUtility.GetPartInUnit(unit, "equipment_left", false, unitPartsInContainer);
        var unitPartRight = EquipmentUtility.GetPartInUnit(unit, "equipment_right", false, unitPartsInContainer);

        bool unitPartPresentLeft = unitPartLeft != null;
        bool unitPartPresentRight = unitPartRight != null && !unitPartRight.isWrecked;

        string leftPartGroupName = string.Empty;
        string rightPartGroupName = string.Empty;

        string leftPartIconName = string.Empty;
        string rightPartIconName = string.Empty;

        if (unitPartPresentRight)
        {
            rightPartGroupName = DataHelperEquipment.GetEquipmentGroupName(unitPartRight);
            rightPartIconName = DataHelperEquipment.GetEquipmentGroupIcon(unitPartRight);
        }

        bool unitPartPresentLeftAndAlive = unitPartPresentLeft && !unitPartLeft.isWrecked;
        if (unitPartPresentLeftAndAlive)
        {
            leftPartGroupName = DataHelperEquipment.GetEquipmentGroupName(unitPartLeft);
            leftPartIconName = DataHelperEquipment.GetEquipmentGroupIcon(unitPartLeft);
        }

        // Vertical layouts only: the equipment strip shows when a live equipment part exists, and
        // the panels are stacked upward from the actions panel.
        if (location != Location.BaseLoadout)
        {
            // - Adjust equipment visibility

            bool unitPartAtLeastOnePresent = unitPartPresentLeftAndAlive || unitPartPresentRight;

            equipmentHolder.alpha = unitPartAtLeastOnePresent ? 1f : 0f;

            if (unitPartAtLeastOnePresent)
            {
                string partHint = string.Empty;

                // The right part takes the primary icon. A live left part goes beside it, offset
                // by the primary's width plus 8, and the hint joins both group names with a
                // localized word.
                if (unitPartPresentRight)
                {
                    equipmentSpritePrimary.spriteName = rightPartIconName;
                    equipmentSpritePrimary.MakePixelPerfect();

                    equipmentSpriteSecondary.enabled = unitPartPresentLeftAndAlive;
                    if (unitPartPresentLeftAndAlive)
                    {
                        equipmentSpriteSecondary.spriteName = leftPartIconName;
                        equipmentSpriteSecondary.MakePixelPerfect();

                        UtilityTransform.SetPositionLocalX(equipmentSpriteSecondary.transform, equipmentSpritePrimary.transform.localPosition.x + equipmentSpritePrimary.width + 8f);
                    }

                    partHint = unitPartPresentLeftAndAlive ? $"{rightPartGroupName} {Txt.Get("ui_overworld", "roster_unit_tooltip6_join")} {leftPartGroupName}" : rightPartGroupName;
                }
                else if (unitPartPresentLeftAndAlive)
                {
                    equipmentSpritePrimary.spriteName = leftPartIconName;
                    equipmentSpritePrimary.MakePixelPerfect();
                    equipmentSpriteSecondary.enabled = false;

                    partHint = leftPartGroupName;
                }

                equipmentLabelHint.text = partHint;
            }

            // Each panel's y is the y of the panel below plus its own height. For example, actions
            // at y 0 with EHP height 80 put EHP at 80 and power at 80 + 156 = 236. The header sits
            // on the equipment strip when it is shown, otherwise on power.
            UtilityTransform.SetPositionLocalY(holderEHP.transform, holderActions.transform.localPosition.y + holderEHP.height);
            UtilityTransform.SetPositionLocalY(holderPower.transform, holderEHP.transform.localPosition.y + holderPower.height);

            if (unitPartAtLeastOnePresent)
            {
                UtilityTransform.SetPositionLocalY(equipmentHolder.transform, holderPower.transform.localPosition.y + equipmentHolder.height);
                UtilityTransform.SetPositionLocalY(headerHolder.transform, equipmentHolder.transform.localPosition.y + headerHolder.height);
            }
            else
            {
                UtilityTransform.SetPositionLocalY(headerHolder.transform, holderPower.transform.localPosition.y + headerHolder.height);
            }
        }

        // - Stat cache based tooltip

        bool statsAvailable = !unitOverride && unit.hasStatCacheUnit && unit.statCacheUnit.totals != null;
        statsHolder.gameObject.SetActive(statsAvailable);
        if (statsAvailable)
        {
            sb.Clear();
            var totals = unit.statCacheUnit.totals;

            bool first = true;
            foreach (var stat in DataMultiLinkerUnitStats.dataSorted)
            {
                // Only stats exposed per unit that have a total are listed, in dataSorted order.
                if (stat == null ||
                    string.IsNullOrEmpty(stat.key) || !stat.exposedPerUnit ||
                    !totals.TryGetValue(stat.key, out float value)) continue;

                // The value is scaled for display and rounded if the stat is flagged; for example,
                // 0.25 with multiplier 100 shows as 25. Values roughly zero after this step are
                // skipped.
                value *= stat.uiMultiplier;
                if (stat.rounded)
                {
                    value = Mathf.RoundToInt(value);
                }

                if (UtilityMath.RoughlyEqual(value, 0f)) continue;

                // Damage stats prefix their name with a localized damage-type hint.
                string statHint = stat.textName;
                if (stat.flags != null && stat.flags.isDamage)
                {
                    statHint = Txt.Get($"ui_base", $"inventory_info_hint_damage_type") + ": " + statHint;
                }

                // Entries are separated by blank lines, and a stat flagged with uiSeparator is
                // preceded by a rule line inside [aa] tags.
                if (first) first = false;
                else sb.Append($"\n\n");

                if (stat.uiSeparator)
                {
                    sb.Append($"[aa]—————[ff]\n");
                }

                // Each entry is the value text, then on its own line the stat name wrapped in a
                // [y=0.75] tag.
                string statValue = PhantomBrigade.Data.DataHelperStats.GetValueText(value, 100f, stat.uiPercentage);

                sb.Append(statValue);
                sb.Append("\n[y=0.75]");
                sb.Append(statHint);
                sb.Append("[/y]");
            }
            statsButton.tooltipContent = sb.ToString();
        }
    }

    // Action specific functions

    private void TryDisplayingAction(string actionKey, float heatDissipation, float overheatThreshold, ref int actionsVisible, PersistentEntity unitPersistent, Dictionary<string, EquipmentEntity> parts)
    {
        // Shows one action in the helper at index actionsVisible. It does so only when a slot is
        // free, the action exists, it is not hidden in the UI and it is available to the unit.
        if (!UtilityMath.IsValidIndex(actionsVisible, actionHelpers)) { return; }

        var action = DataMultiLinker<DataContainerAction>.GetEntry(actionKey, true);
        if (action == null) { return; }
        if (action.dataUI == null || action.dataUI.hidden) { return; }
        if (!DataHelperAction.IsAvailable(action, unitPersistent, true)) { return; }

        float duration = 1f;
        var heatChangeFromPart = 0f;
        var heatChangeFromCore = 0f;

        // Part-based actions need a part in their socket within the given lookup and take their
        // duration from it; a missing part or a non-positive duration hides the action. Other
        // actions use the duration from core data.
        if (action.dataEquipment != null && action.dataEquipment.partUsed && !string.IsNullOrEmpty(action.dataEquipment.partSocket))
        {
            EquipmentEntity part = null;
            var socket = action.dataEquipment.partSocket;
            if (!string.IsNullOrEmpty(socket))
            {
                if (parts.ContainsKey(socket))
                {
                    part = parts[socket];
                }
            }

            if (part != null)
            {
                heatChangeFromPart = DataHelperStats.GetCachedStatForPart("act_heat", part);

                duration = DataHelperAction.GetPaintedActionDuration(action, unitPersistent, part);
                if (duration <= 0f) { return; }
            }
            else
            {
                return;
            }
        }
        else
        {
            duration = action.dataCore.duration;
        }

        // - Compare

        float heatFinal = -heatDissipation * duration;
        var heatTypeFromCore = action.dataCore.heatType;
        var difficultyCombat = DifficultyUtility.GetMultiplier("combat_rate_heat");
        // Constant heat counts once, and a constant rate is multiplied by the duration; other heat
        // types add no core heat.
        if (heatTypeFromCore == HeatType.DataConstant)
        {
            heatChangeFromCore = action.dataCore.heatChange;
        }
        else if (heatTypeFromCore == HeatType.DataConstantRate)
        {
            heatChangeFromCore = action.dataCore.heatChange * duration;
        }

        if (heatChangeFromCore > 0f)
        {
            heatFinal = heatFinal + heatChangeFromCore * difficultyCombat;
        }

        if (heatChangeFromPart > 0f)
        {
            heatFinal = heatFinal + heatChangeFromPart * difficultyCombat;
        }

        // Continuing the example, 25 / 10 gives 2.5. The 5 applies only when dissipation is not
        // positive, which the redraw's floor of 1 rules out. The action is flagged when net heat
        // reaches the overheat limit.
        float turnsToOverheat = heatDissipation > 0f ? heatFinal / heatDissipation : 5f;
        bool willOverheat = heatFinal >= overheatThreshold;

        var actionHelper = actionHelpers[actionsVisible];

        actionHelper.gameObject.SetActive(true);
        // Helpers are spaced along x; a spacing of 100 puts the third one at base + 200.
        actionHelper.transform.localPosition = actionPositionBase + new Vector3(actionsVisible * actionSpacing, 0f);
        actionsVisible++;

        actionHelper.Redraw(action, duration, turnsToOverheat, willOverheat, heatFinal, overheatThreshold);
    }

    /// <summary>
    /// Sets partPresent from CombatUIUtility.CheckAndFillState, shows or hides the socket's bar to
    /// match, then pushes integrity and barrier values and limits into it. A socket with no link
    /// logs a message and reports the part as not present.
    /// </summary>
    public void OnPartStateRedraw(EquipmentEntity part, string socket, out bool partPresent)
    {
        partPresent = false;
        if (!linksPerSocket.ContainsKey(socket))
        {
            Debug.Log("Failed to find link for socket " + socket + " on unit info widget " + gameObject.name, gameObject);
            return;
        }

        var link = linksPerSocket[socket];

        partPresent = CombatUIUtility.CheckAndFillState(part, out float partValueIntegrity, out float partLimitIntegrity, out float partValueBarrier, out float partLimitBarrier);

        // Active state is changed only when it differs from the wanted state.
        if (link.helperBar != null && link.helperBar.gameObject.activeSelf != partPresent)
        {
            link.helperBar.gameObject.SetActive(partPresent);
        }

        if (partPresent && link.helperBar != null)
        {
            var helperBar = link.helperBar;
            helperBar.limitIntegrity = partLimitIntegrity;
            helperBar.valueIntegrity = partValueIntegrity;
            helperBar.limitBarrier = partLimitBarrier;
            helperBar.valueBarrier = partValueBarrier;
            helperBar.Refresh();
        }
    }

    /// <summary>
    /// Records the location, toggles the horizontal and vertical holders, reparents the panel to a
    /// screen anchor, resets sub-panel positions and sizes, and tells each action helper which
    /// orientation to use.
    /// </summary>
    public void SetLayout(Location location)
    {
        locationLast = location;
        bool horizontal = location == Location.BaseLoadout;
        foreach (var holder in holdersHorizontal)
        {
            holder.SetActive(horizontal);
        }

        foreach (var holder in holdersVertical)
        {
            holder.SetActive(!horizontal);
        }

        if (horizontal)
        {
            // The loadout layout anchors top-left, and the stats tooltip opens from its top-right
            // corner.
            transform.parent = CIViewLoader.ins.anchorTopLeft;
            transform.localPosition = positionRootHorizontal;
            holderPower.transform.localPosition = positionPowerHorizontal;
            holderEHP.transform.localPosition = positionEHPHorizontal;
            holderActions.transform.localPosition = positionActionsHorizontal;
            holderPower.SetDimensions(powerSizeHorizontal.x, powerSizeHorizontal.y);
            holderEHP.SetDimensions(ehpSizeHorizontal.x, ehpSizeHorizontal.y);
            holderActions.SetDimensions(actionSizeHorizontal.x, actionSizeHorizontal.y);
            statsHolder.transform.localPosition = positionStatsHorizontal;
            statsButton.tooltipPivot = UIWidget.Pivot.TopRight;
            statsButton.tooltipOffset = new Vector3(-24f, -8f);
        }
        else
        {
            // Briefing anchors bottom-right and the list bottom-left; both share the vertical
            // sub-panel positions and sizes.
            if (location == Location.BaseBriefing)
            {
                transform.parent = CIViewLoader.ins.anchorBottomRight;
                transform.localPosition = positionRootVerticalBriefing;
            }
            else if (location == Location.BaseList)
            {
                transform.parent = CIViewLoader.ins.anchorBottomLeft;
                transform.localPosition = positionRootVerticalList;
            }

            holderPower.transform.localPosition = positionPowerVertical;
            holderEHP.transform.localPosition = positionEHPVertical;
            holderActions.transform.localPosition = positionActionsVertical;
            statsHolder.transform.localPosition = positionStatsVertical;
            holderPower.SetDimensions(powerSizeVertical.x, powerSizeVertical.y);
            holderEHP.SetDimensions(ehpSizeVertical.x, ehpSizeVertical.y);
            holderActions.SetDimensions(actionSizeVertical.x, actionSizeVertical.y);
            statsHolder.transform.localPosition = positionStatsVertical;
            statsButton.tooltipPivot = UIWidget.Pivot.BottomLeft;
            statsButton.tooltipOffset = new Vector3(-24f, -18f);
        }

        foreach (var helper in actionHelpers)
        {
            helper.SetHorizontal(horizontal);
        }
    }

    /// <summary>
    /// Fills hint tooltips from stat data, requesting each stat key with true. A later redraw
    /// replaces the class tooltip set here with the composed one.
    /// </summary>
    public void RefreshLocalization()
    {
        // - Static components

        var massStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("mass", true);
        massButtonHint.tooltipContent = massStat.textDesc;

        var weightClassStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_weight_class", true);
        classButtonHint.tooltipContent = weightClassStat.textDesc;

        var powerStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("power", true);
        powerButtonHint.tooltipContent = powerStat.textDesc;

        var speedStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_speed", true);
        speedButtonHint.tooltipContent = speedStat.textDesc;

        var thrustStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("thruster_power", true);
        thrustButtonHint.tooltipContent = thrustStat.textDesc;

        var dashStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_dash_distance", true);
        dashButtonHint.tooltipContent = dashStat.textDesc;

        var integrityStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("hp", true);
        buttonHintIntegrity.tooltipHeader = integrityStat.textName;
        buttonHintIntegrity.tooltipContent = integrityStat.textDesc;

        var barrierStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("barrier", true);
        buttonHintBarrier.tooltipHeader = barrierStat.textName;
        buttonHintBarrier.tooltipContent = barrierStat.textDesc;

        var dissipationStat = DataMultiLinker<DataContainerUnitStat>.GetEntry("heat_dissipation", true);
        dissipationButtonHint.tooltipContent = dissipationStat.textDesc;
    }
}
