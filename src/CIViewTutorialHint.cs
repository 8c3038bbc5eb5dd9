/*
 * Shows one tutorial hint: a frame placed at one of nine screen anchors or offset from a
 * world-anchored point, plus a text label with an arrow on one of the frame's corners, an optional
 * continue button, a gradient and a highlight, all tinted from one color. OpenInUI configures
 * everything in one pass and stores the frame sizes and label positions that AnimateReveal
 * interpolates on each tween update. Each update grows the frame from 48x48 while the label slides
 * and fades in. Awake must run first, since it registers the view under instanceID and builds the
 * per-location label settings that OpenInUI reads.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;
using UnityEngine.SceneManagement;
using Data = PhantomBrigade.Data;
using Debug = UnityEngine.Debug;

public class CIViewTutorialHint : CIView, IViewScaled
{
    /// <summary>
    /// Label placement for one TextLocation. Awake copies the list into a dictionary keyed by
    /// location, so a later entry with the same location replaces an earlier one.
    /// </summary>
    [Serializable]
    public class LocationTextSettings
    {
        public TextLocation location;
        public LabelAnchorCorner labelAnchorCorner;
        public LabelOffsetDirection labelOffsetDirection = LabelOffsetDirection.TopRight;
    }

    /// <summary>
    /// None hides the continue button; Top and Bottom place it above or below the label background.
    /// </summary>
    public enum ButtonLocation
    {
        None = 0,
        Top,
        Bottom
    }

    /// <summary>
    /// Top and Bottom turn on vertical gradients for all three frame sprites; Left and Right only
    /// switch the gradient sprite and its flip.
    /// </summary>
    public enum FrameGradientMode
    {
        None = 0,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// Each value selects a matching screen anchor from the view loader and the same-named pivot
    /// for the frame.
    /// </summary>
    public enum FrameLocation
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    /// <summary>
    /// Frame corner the label is attached to. It also sets the arrow rotation: TopRight 0, TopLeft
    /// 90, BottomLeft 180 and BottomRight -90 degrees.
    /// </summary>
    public enum LabelAnchorCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Direction the label is pushed from its corner. The label pivot is set to the opposite corner
    /// so the text grows away from the frame.
    /// </summary>
    public enum LabelOffsetDirection
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// Key into the label settings, and the side of the frame the label is pushed toward by
    /// labelOffset; both members of a pair, such as TopLeft and TopRight, give the same push.
    /// </summary>
    public enum TextLocation
    {
        TopLeft,
        TopRight,
        RightTop,
        RightBottom,
        BottomLeft,
        BottomRight,
        LeftTop,
        LeftBottom
    }
    
    /// <summary>
    /// Key in the static instances map; when views share an ID, the last one to run Awake replaces
    /// the others.
    /// </summary>
    public string instanceID = "HintMain";
    /// <summary>
    /// Seconds for the reveal tween, measured in unscaled time.
    /// </summary>
    public float revealDuration = 0.5f;
    /// <summary>
    /// Used for the diagonal push of the label from its corner, in the values passed when anchoring
    /// the label background, and for the arrow's distance back toward the corner.
    /// </summary>
    public int labelMargin = 24;
    /// <summary>
    /// Extra push of the label along the single axis chosen by the TextLocation.
    /// </summary>
    public int labelOffset = 24;

    public CIWorldAnchor panelAnchorWorld;
    public UIPanel panelHolder;

    public UIWidget widgetFrame;

    public UISprite spriteFramePrimary;
    public UISprite spriteFrameSecondary;
    public UISprite spriteFrameGradient;
    public UISprite spriteFrameHighlight;
    public UIWidget widgetLabelArrow;
    public UIWidget widgetLabelArrowCustom;
    public UIWidget widgetLabelBackground;
    public UIWidget widgetLabelBackgroundGlow;
    public Collider colliderWithinFrame;
    public CIHoverable hoverableWithinFrame;
    public UILabel label;
    /// <summary>
    /// Label width used when OpenInUI gets a labelWidth of zero or less.
    /// </summary>
    public int labelWidthDefault;

    public CIButton buttonContinue;
    public CIHelperSpriteHighlight buttonHighlight;
    /// <summary>
    /// Extra gap added between the label background and the continue button.
    /// </summary>
    public int buttonShift;

    /// <summary>
    /// Registered as input obstructions in Start, together with the hoverable inside the frame.
    /// </summary>
    public List<CIHoverable> hoverablesBoundaryOverlay = new List<CIHoverable>();
    public List<UIWidget> widgetsBoundaryOverlay = new List<UIWidget>();

    public List<UIWidget> widgetsColored = new List<UIWidget>();
    public List<UIWidget> widgetsBackground = new List<UIWidget>();

    /// <summary>
    /// The hint color's alpha blends between these colors: low alpha gives a background in the hint
    /// color with light text, and high alpha gives a light background with dark text.
    /// </summary>
    public Color colorTextDark;
    public Color colorTextLight;
    public Color colorBackgroundLight;
    public Color colorGlowTinted;
    public Color colorGlowLight;

    /// <summary>
    /// Pushed outward by RefreshScaling when the two UI resolution queries differ in width.
    /// </summary>
    public UISprite spriteBoundaryLeft;
    public UISprite spriteBoundaryRight;

    public List<LocationTextSettings> settingsPerLocationList = new List<LocationTextSettings>();
    private Dictionary<TextLocation, LocationTextSettings> settingsPerLocation = new Dictionary<TextLocation, LocationTextSettings>();

    /// <summary>
    /// Tween endpoints written by OpenInUI and read by AnimateReveal; the start is always 48x48.
    /// </summary>
    private Vector2 frameSizeFrom;
    private Vector2 frameSizeTo;

    /// <summary>
    /// Label tween endpoints: From is the margin and offset push alone, and To adds the frame
    /// corner and the frame offset.
    /// </summary>
    private Vector3 labelPositionFrom;
    private Vector3 labelPositionTo;

    [NonSerialized] public string hintIDLast;

    #region Data
    /// <summary>
    /// Every awakened hint view, keyed by instanceID; entries are added in Awake and never removed
    /// here.
    /// </summary>
    public static Dictionary<string, CIViewTutorialHint> instances = new Dictionary<string, CIViewTutorialHint>();

    #endregion

    #region Initialization
    protected override void Awake()
    {
        base.Awake();

        instances[instanceID] = this;

        // Clearing before the copy keeps the dictionary equal to the serialized list if Awake runs
        // again.
        settingsPerLocation.Clear();

        foreach (var setting in settingsPerLocationList)
        {
            settingsPerLocation[setting.location] = setting;
        }
    }

    protected override void Start()
    {
        base.Start();

        buttonContinue.callbackOnClick = new UICallback(OnContinue);

        CIInputHelper.RegisterObstruction(hoverableWithinFrame, true, true);

        foreach (var hoverable in hoverablesBoundaryOverlay)
        {
            CIInputHelper.RegisterObstruction(hoverable, true, true);
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Needs CIViewTutorial.ins to be set when the button is clicked.
    /// </summary>
    private void OnContinue()
    {
        CIViewTutorial.ins.OnTutorialPageNextButton();
    }
    #endregion

    #region View Handling
    /// <summary>
    /// Skips the base entry when the hint is already entered, so calling OpenInUI again on a
    /// visible hint only reconfigures it.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        // When not entered this returns without calling the base, so callbackOnComplete is not
        // invoked.
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);
    }
    #endregion

    #region Open
    /// <summary>
    /// Compares the two resolution queries and adds any extra width to both boundary sprites as an
    /// outward anchor offset. Example: widths 2560 and 1920 give 640, so the left anchor becomes
    /// -640 and the right +640; an equal or smaller width resets both to 0.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        var s = UIHelper.GetUIResolution(root, false);
        var r = UIHelper.GetUIResolution(root, true);
        var widthExtra = s.x - r.x;

        if (widthExtra > 0)
        {
            spriteBoundaryLeft.leftAnchor.absolute = -widthExtra;
            spriteBoundaryRight.rightAnchor.absolute = widthExtra;
        }
        else
        {
            spriteBoundaryLeft.leftAnchor.absolute = 0;
            spriteBoundaryRight.rightAnchor.absolute = 0;
        }
    }

    /// <summary>
    /// Steps run in a fixed order: entry, input blocking, anchor and pivot, frame size, label,
    /// colors, arrow, button, world anchor, gradient, highlight, then reveal. The frame is set to
    /// full size before the label is placed because the label corner is read from
    /// widgetFrame.localCorners.
    /// </summary>
    public void OpenInUI(FrameLocation frameLocation, Vector2Int framePosition, Vector2Int frameSize, bool frameBlocksInput, bool frameBoundaryVisible, FrameGradientMode frameGradientMode, string labelText, TextLocation labelLocation, int labelWidth = -1, ButtonLocation buttonLocation = ButtonLocation.None, Color color = default(Color), int depth = -1, bool instant = false, string id = null, Data.DataBlockTutorialHintWorldAnchor worldAnchor = null, Data.DataBlockTutorialHintArrowCustom arrowCustom = null, Data.DataBlockTutorialHintHighlight highlight = null)
    {
        TryEntry();

        hintIDLast = id;

        colliderWithinFrame.enabled = frameBlocksInput;
        hoverableWithinFrame.statusOverride = !frameBlocksInput;

        foreach (var widget in widgetsBoundaryOverlay)
        {
            widget.gameObject.SetActive(frameBoundaryVisible);
        }

        // Stops a reveal still running from an earlier call, so it cannot keep overwriting the
        // frame size and label position set below.
        LeanTween.cancel(panelHolder.gameObject);

        var loader = CIViewLoader.ins;
        var frameAnchor = (Transform)null;
        var frameHolder = panelHolder.transform;
        var frameAnchorCurrent = frameHolder.parent;
        var framePivot = UIWidget.Pivot.Center;
        var framePivotCurrent = widgetFrame.pivot;
        
        switch (frameLocation)
        {
            case FrameLocation.TopLeft:
                frameAnchor = loader.anchorTopLeft;
                framePivot = UIWidget.Pivot.TopLeft;
                break;
            case FrameLocation.Top:
                frameAnchor = loader.anchorTopMid;
                framePivot = UIWidget.Pivot.Top;
                break;
            case FrameLocation.TopRight:
                frameAnchor = loader.anchorTopRight;
                framePivot = UIWidget.Pivot.TopRight;
                break;
            case FrameLocation.Left:
                frameAnchor = loader.anchorCenterLeft;
                framePivot = UIWidget.Pivot.Left;
                break;
            case FrameLocation.Center:
                frameAnchor = loader.anchorCenterMid;
                framePivot = UIWidget.Pivot.Center;
                break;
            case FrameLocation.Right:
                frameAnchor = loader.anchorCenterRight;
                framePivot = UIWidget.Pivot.Right;
                break;
            case FrameLocation.BottomLeft:
                frameAnchor = loader.anchorBottomLeft;
                framePivot = UIWidget.Pivot.BottomLeft;
                break;
            case FrameLocation.Bottom:
                frameAnchor = loader.anchorBottomMid;
                framePivot = UIWidget.Pivot.Bottom;
                break;
            case FrameLocation.BottomRight:
                frameAnchor = loader.anchorBottomRight;
                framePivot = UIWidget.Pivot.BottomRight;
                break;
        }

        // The holder is reparented only when the anchor changes, so repeat calls at the same
        // location leave it in place.
        if (frameAnchor != frameAnchorCurrent)
        {
            panelHolder.gameObject.SetActive(false);
            frameHolder.parent = frameAnchor;
            panelHolder.gameObject.SetActive(true);
        }

        // A depth of -1 keeps the panel's current depth.
        if (depth != -1)
        {
            panelHolder.depth = depth;
        }

        var frameOffset = Vector3.zero;
        // Without a world anchor, framePosition moves the holder under the screen anchor. With
        // one, the holder's position is left to the world anchor component, and framePosition
        // becomes an offset of the frame widget and the label.
        if (worldAnchor == null)
        {
            frameHolder.localPosition = new Vector3(framePosition.x, framePosition.y, 0f);
        }
        else
        {
            frameOffset = new Vector3(framePosition.x, framePosition.y, 0f);
        }

        if (framePivot != framePivotCurrent)
        {
            widgetFrame.pivot = framePivot;
        }

        widgetFrame.transform.localPosition = frameOffset;

        // Each axis is clamped to at least 48 so the reveal never shrinks the frame; for example,
        // a requested 30x200 becomes 48x200. Setting the size now makes localCorners below report
        // the final corners.
        frameSizeFrom = new Vector2(48, 48);
        frameSizeTo = new Vector2(Mathf.Max(48, frameSize.x), Mathf.Max(48, frameSize.y));
        widgetFrame.SetDimensions(Mathf.RoundToInt(frameSizeTo.x), Mathf.RoundToInt(frameSizeTo.y));

        // Requested widths below 100 are raised to 100, so 60 gives 100; zero or a negative value
        // uses labelWidthDefault.
        label.width = (labelWidth > 0) ? Mathf.Max(100, labelWidth) : labelWidthDefault;
        label.text = labelText;

        var labelAnchorCorner = LabelAnchorCorner.TopLeft;
        var labelOffsetDirection = LabelOffsetDirection.TopRight;

        // A location without a settings entry uses the TopLeft corner and the TopRight direction.
        if (settingsPerLocation.ContainsKey(labelLocation))
        {
            var settings = settingsPerLocation[labelLocation];
            labelAnchorCorner = settings.labelAnchorCorner;
            labelOffsetDirection = settings.labelOffsetDirection;
        }

        var labelHolder = label.transform;
        var labelPivot = UIWidget.Pivot.Center;
        var labelAngle = 0;

        labelPositionFrom = Vector3.zero;
        labelPositionTo = Vector3.zero;

        // The corner indices used here are 0 bottom-left, 1 top-left, 2 top-right and 3
        // bottom-right.
        switch (labelAnchorCorner)
        {
            case LabelAnchorCorner.TopLeft:
                labelPositionTo = widgetFrame.localCorners[1];
                labelAngle = 90;
                break;
            case LabelAnchorCorner.TopRight:
                labelPositionTo = widgetFrame.localCorners[2];
                labelAngle = 0;
                break;
            case LabelAnchorCorner.BottomLeft:
                labelPositionTo = widgetFrame.localCorners[0];
                labelAngle = 180;
                break;
            case LabelAnchorCorner.BottomRight:
                labelPositionTo = widgetFrame.localCorners[3];
                labelAngle = -90;
                break;
        }

        var labelMarginMultipliers = Vector3.zero;

        switch (labelOffsetDirection)
        {
            case LabelOffsetDirection.TopLeft:
                labelMarginMultipliers = new Vector3(-1f, 1f, 0f);
                labelPivot = UIWidget.Pivot.BottomRight;
                break;
            case LabelOffsetDirection.TopRight:
                labelMarginMultipliers = new Vector3(1f, 1f, 0f);
                labelPivot = UIWidget.Pivot.BottomLeft;
                break;
            case LabelOffsetDirection.BottomLeft:
                labelMarginMultipliers = new Vector3(-1f, -1f, 0f);
                labelPivot = UIWidget.Pivot.TopRight;
                break;
            case LabelOffsetDirection.BottomRight:
                labelMarginMultipliers = new Vector3(1f, -1f, 0f);
                labelPivot = UIWidget.Pivot.TopLeft;
                break;
        }

        label.pivot = labelPivot;

        // Example: a 200x100 frame with center pivot, TopRight corner and direction, labelMargin
        // 24, labelOffset 24, TextLocation TopRight and no world anchor. To is
        // (100,50)+(24,24)+(0,24) = (124,98) and From is (24,48), so the label slides out from
        // near the frame's center to beyond its corner.
        var offsetLabelToMargin = labelMarginMultipliers * labelMargin;
        labelPositionTo += offsetLabelToMargin;
        labelPositionFrom = offsetLabelToMargin;

        var arrowOffsetDirection = -labelMarginMultipliers;

        var offsetLabelToCorner = Vector3.zero;

        switch (labelLocation)
        {
            case TextLocation.TopLeft:
                offsetLabelToCorner = new Vector3(0, 1f, 0);
                break;
            case TextLocation.TopRight:
                offsetLabelToCorner = new Vector3(0, 1f, 0);
                break;
            case TextLocation.RightTop:
                offsetLabelToCorner = new Vector3(1f, 0, 0);
                break;
            case TextLocation.RightBottom:
                offsetLabelToCorner = new Vector3(1f, 0, 0);
                break;
            case TextLocation.BottomLeft:
                offsetLabelToCorner = new Vector3(0, -1f, 0);
                break;
            case TextLocation.BottomRight:
                offsetLabelToCorner = new Vector3(0, -1f, 0);
                break;
            case TextLocation.LeftTop:
                offsetLabelToCorner = new Vector3(-1f, 0, 0);
                break;
            case TextLocation.LeftBottom:
                offsetLabelToCorner = new Vector3(-1f, 0, 0);
                break;
        }

        var offsetLabelToCornerScaled = offsetLabelToCorner * labelOffset;

        labelPositionTo += offsetLabelToCornerScaled + frameOffset;
        // From does not include frameOffset, so with a world anchor the label starts relative to
        // the anchor point rather than the offset frame.
        labelPositionFrom += offsetLabelToCornerScaled;
        labelHolder.localPosition = labelPositionTo;

        VPHelper.CheckAnchoring(widgetLabelBackground, label, -labelMargin, labelMargin, labelMargin, -labelMargin);

        var arrowHolder = widgetLabelArrow.transform;
        // The arrow sits labelMargin away along the diagonal opposite the label's push, pointing
        // back toward the frame.
        arrowHolder.localPosition = arrowOffsetDirection * labelMargin;
        arrowHolder.localRotation = Quaternion.Euler(0, 0, labelAngle);

        // Only the hue of the hint color is used for tinting; the colored widgets keep their own
        // saturation and brightness, and the alpha serves below as a blend factor.
        var colorIn = new HSBColor(color);

        for (var i = 0; i < widgetsColored.Count; i++)
        {
            var widget = widgetsColored[i];
            var newColor = new HSBColor(widget.color);
            newColor.h = colorIn.h;
            widget.color = newColor.ToColor();
        }

        // Both results are forced opaque. Alpha 0 gives the hint color as background with
        // colorTextLight text, and alpha 1 gives colorBackgroundLight with colorTextDark. The font
        // switches at alpha 0.5: above it Light, otherwise Medium.
        var bgColor = UtilityColor.WithAlpha(Color.Lerp(color, colorBackgroundLight, color.a), 1f);
        for (var i = 0; i < widgetsBackground.Count; i++)
        {
            widgetsBackground[i].color = bgColor;
        }

        var textColor = UtilityColor.WithAlpha(Color.Lerp(colorTextLight, colorTextDark, color.a), 1f);
        label.color = textColor;
        label.font = UIFontHelper.GetFontWithWeight(color.a > 0.5f ? FontWeight.Light : FontWeight.Medium);

        // The glow takes the hint hue on colorGlowTinted and blends toward colorGlowLight as alpha
        // rises.
        var glowColor = UtilityColor.SetHue(colorGlowTinted, colorIn.h);
        widgetLabelBackgroundGlow.color = Color.Lerp(glowColor, colorGlowLight, color.a);
        
        // Set custom label arrow depending on it being used or not

        var labelArrowCustomUsed = arrowCustom != null;
        widgetLabelArrow.gameObject.SetActive(!labelArrowCustomUsed);
        widgetLabelArrowCustom.gameObject.SetActive(labelArrowCustomUsed);

        if (labelArrowCustomUsed)
        {
            // The custom arrow is placed at the default arrow's position plus its offset; the
            // default arrow is still positioned above even though it is hidden.
            widgetLabelArrowCustom.transform.localPosition = widgetLabelArrow.transform.localPosition + new Vector3(arrowCustom.offset.x, arrowCustom.offset.y);
        }

        // Set button and its highlight depending on the button location and label background

        var buttonUsed = buttonLocation != ButtonLocation.None;
        buttonContinue.gameObject.SetActive(buttonUsed);

        if (buttonUsed)
        {
            buttonContinue.OverrideHue(colorIn.h, true);
            // The button width follows the label background. The highlight sweeps between points 8
            // pixels inside each end, so width 300 gives -142 to 142.
            buttonContinue.widget.width = widgetLabelBackground.width;

            buttonHighlight.highlightPositionTo = new Vector2(buttonContinue.widget.width / 2f - 8f, 0f);
            buttonHighlight.highlightPositionFrom = new Vector2(-buttonHighlight.highlightPositionTo.x, 0f);

            // Half of each height plus buttonShift puts the button just past the background edge.
            // Example: background 80, button 40 and shift 8 give 68 above or below the
            // background's center.
            var heightSum = Mathf.RoundToInt(widgetLabelBackground.height * 0.5f + buttonContinue.widget.height * 0.5f) + buttonShift;
            var buttonPosition = widgetLabelBackground.transform.localPosition;

            if (buttonLocation == ButtonLocation.Top)
            {
                buttonPosition += Vector3.up * heightSum;
            }
            else if (buttonLocation == ButtonLocation.Bottom)
            {
                buttonPosition += Vector3.down * heightSum;
            }

            buttonContinue.transform.localPosition = buttonPosition;
        }

        // Update world anchoring component if world anchoring is used

        panelAnchorWorld.enabled = worldAnchor != null;

        // The world position is computed only when the anchor component has a target. It starts
        // from the data's position and is overridden first by an entity, then by a scenario state,
        // so a found state wins over a found entity.
        if (worldAnchor != null && panelAnchorWorld.target != null)
        {
            var position = worldAnchor.position;

            var entityName = worldAnchor.entityName;
            if (!string.IsNullOrEmpty(entityName))
            {
                var entity = IDUtility.GetPersistentEntity(entityName);
                if (entity != null)
                {
                    if (entity.isUnitTag)
                    {
                        var combatEntity = IDUtility.GetLinkedCombatEntity(entity);
                        if (combatEntity != null)
                        {
                            // When prediction is requested, the projected position replaces the
                            // current one; the unit's center offset is added to whichever was
                            // used.
                            if (combatEntity.hasPosition) position = combatEntity.position.v;
                            if (combatEntity.hasProjectedPosition && worldAnchor.entityPrediction) position = combatEntity.projectedPosition.v;
                            position += Data.UnitUtilities.GetCenterOffset(combatEntity);
                        }
                        else
                        {
                            Debug.LogWarning("Failed to find combat entity linked to " + IDUtility.ToLog(entity) + " to update hint world anchoring");
                        }
                    }
                    else if (entity.isOverworldTag)
                    {
                        var overworldEntity = IDUtility.GetLinkedOverworldEntity(entity);
                        if (overworldEntity != null && overworldEntity.hasPosition)
                        {
                            position = overworldEntity.position.v;
                        }
                        else
                        {
                            Debug.LogWarning("Failed to find overworld entity linked to " + IDUtility.ToLog(entity) + " to update hint world anchoring");
                        }
                    }
                }
                else
                {
                    // On each failed lookup a warning is logged and the earlier position is kept.
                    Debug.LogWarning("Failed to find persistent entity named " + entityName + " to update world anchoring");
                }
            }

            var stateName = worldAnchor.stateName;
            // State lookups happen only in the combat game state. The state kind is tried in
            // order: location, unit checks, then volume.
            if (!string.IsNullOrEmpty(stateName) && IDUtility.IsGameState("combat"))
            {
                var state = ScenarioUtility.GetStateDefinition(stateName);
                if (state != null)
                {
                    if (state.location != null)
                    {
                        var combat = Contexts.sharedInstance.combat;
                        var locationMap = combat.hasScenarioStateLocations ? combat.scenarioStateLocations.s : null;
                        if (locationMap != null && locationMap.ContainsKey(stateName))
                        {
                            var locationID = locationMap[stateName];
                            var locationData = ScenarioUtility.GetLocationFromCurrentArea(locationID);
                            if (locationData != null) position = locationData.point;
                        }
                    }
                    else if (state.unitChecks != null && state.unitChecks.Count > 0)
                    {
                        // Each unit check with a planned action overwrites the position, so the
                        // last such check decides it.
                        foreach (var unitSubCheck in state.unitChecks)
                        {
                            var action = unitSubCheck.actionPlanned;
                            if (action != null)
                            {
                                if (action.targetUnit != null)
                                {
                                    var entity = IDUtility.GetPersistentEntity(action.targetUnit.nameInternal);
                                    var combatEntity = IDUtility.GetLinkedCombatEntity(entity);
                                    if (combatEntity != null) position = combatEntity.position.v;
                                }
                                else if (action.targetPosition != null)
                                {
                                    position = action.targetPosition.position;
                                }
                            }
                        }
                    }
                    else if (state.volume != null)
                    {
                        var combat = Contexts.sharedInstance.combat;
                        var locationMap = combat.hasScenarioStateVolume ? combat.scenarioStateVolume.s : null;
                        if (locationMap != null && locationMap.ContainsKey(stateName))
                        {
                            var volumeID = locationMap[stateName];
                            var volumeData = ScenarioUtility.GetVolumeFromCurrentArea(volumeID);
                            // The volume center is origin plus half of size minus one on each
                            // axis; for example, origin (2,0,4) with size (3,1,5) gives (3,0,6).
                            if (volumeData != null) position = volumeData.origin.ToVector3() + (volumeData.size.ToVector3() - Vector3.one) * 0.5f;
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Failed to find scenario state " + stateName + " to update world anchoring");
                }
            }

            panelAnchorWorld.target.position = position;
        }
        
        // Set frame image configuration based on whether gradient is used or not, as well as orientation if it is used

        var gradientUsed = frameGradientMode != FrameGradientMode.None;
        var gradientMirrored = gradientUsed && (frameGradientMode == FrameGradientMode.Top || frameGradientMode == FrameGradientMode.Bottom);
        spriteFrameGradient.gameObject.SetActive(gradientUsed);

        spriteFramePrimary.applyGradient = gradientMirrored;
        spriteFrameSecondary.applyGradient = gradientMirrored;
        spriteFrameGradient.applyGradient = gradientMirrored;

        if (gradientUsed)
        {
            var colorWhite  = new Color(1f, 1f, 1f, 1f);
            var colorAlpha = new Color(1f, 1f, 1f, 0f);

            // Bottom and Top are mirror images: the gradient sprite is opaque on one edge while
            // both frame sprites are opaque on the other.
            if (frameGradientMode == FrameGradientMode.Bottom)
            {
                spriteFrameGradient.spriteName = "rect_gradient2";
                spriteFrameGradient.flip = UIBasicSprite.Flip.Nothing;
                spriteFrameGradient.gradientTop = colorAlpha;
                spriteFrameGradient.gradientBottom = colorWhite;
                spriteFramePrimary.gradientTop = colorWhite;
                spriteFramePrimary.gradientBottom = colorAlpha;
                spriteFrameSecondary.gradientTop = colorWhite;
                spriteFrameSecondary.gradientBottom = colorAlpha;
            }
            else if (frameGradientMode == FrameGradientMode.Top)
            {
                spriteFrameGradient.spriteName = "rect_gradient2";
                spriteFrameGradient.flip = UIBasicSprite.Flip.Vertically;
                spriteFrameGradient.gradientTop = colorWhite;
                spriteFrameGradient.gradientBottom = colorAlpha;
                spriteFramePrimary.gradientTop = colorAlpha;
                spriteFramePrimary.gradientBottom = colorWhite;
                spriteFrameSecondary.gradientTop = colorAlpha;
                spriteFrameSecondary.gradientBottom = colorWhite;
            }
            else if (frameGradientMode == FrameGradientMode.Left)
            {
                spriteFrameGradient.spriteName = "rect_gradient";
                spriteFrameGradient.flip = UIBasicSprite.Flip.Nothing;
            }
            else if (frameGradientMode == FrameGradientMode.Right)
            {
                spriteFrameGradient.spriteName = "rect_gradient";
                spriteFrameGradient.flip = UIBasicSprite.Flip.Horizontally;
            }
        }

        spriteFrameHighlight.gameObject.SetActive(highlight != null);
        if (highlight != null)
        {
            var rect = highlight.offsets;

            // The highlight is anchored to the frame with the x and w offsets negated and y and z
            // kept, each rounded to whole pixels.
            VPHelper.CheckAnchoring(
                spriteFrameHighlight, widgetFrame, 
                Mathf.RoundToInt(-rect.x), 
                Mathf.RoundToInt(+rect.y), 
                Mathf.RoundToInt(+rect.z), 
                Mathf.RoundToInt(-rect.w));
        }

        // Reveal the prompt, unless it should appear instantly

        if (!instant)
        {
            // The tween ignores time scale, so the reveal still plays when the game's time scale
            // is zero.
            var t = LeanTween.value(panelHolder.gameObject, 0f, 1f, revealDuration);
            t.setIgnoreTimeScale(true);
            t.setOnUpdate(AnimateReveal);
            t.setEase(LeanTweenType.easeOutSine);
            // Frame 0 is applied right away so the full-size frame set above does not show for a
            // frame before the first tween update. With instant, the frame stays at full size
            // and the label is shown at full alpha.
            AnimateReveal(0f);
        }
        else
        {
            label.alpha = 1f;
        }
    }

    /// <summary>
    /// Half size is rounded and then doubled, so the frame always has even dimensions. Example from
    /// 48x48 to 200x100 at value 0.3: 93.6x63.6, whose halves 46.8 and 31.8 round to 47 and 32,
    /// giving 94x64. Label position and alpha follow the same eased value.
    /// </summary>
    private void AnimateReveal(float value)
    {
        var halfSize = Vector2.Lerp(frameSizeFrom, frameSizeTo, value) * 0.5f;
        var halfSizeFixedX = Mathf.RoundToInt(halfSize.x) * 2;
        var halfSizeFixedY = Mathf.RoundToInt(halfSize.y) * 2;
        widgetFrame.SetDimensions(halfSizeFixedX, halfSizeFixedY);

        label.transform.localPosition = Vector3.Lerp(labelPositionFrom, labelPositionTo, value);
        label.alpha = value;
    }
    #endregion
}
