/*
 * Drives an NGUI bar widget from one value kept in two linked forms: a raw value between _valueMin
 * and _valueLimit snapped to _valueStep, and a normalized 0..1 copy recomputed from that snapped
 * raw value. Property setters, ForceValue and mouse press or drag (through Adjust) all end in
 * OnValueChange, which redraws the fill sprite, the handle and the label. OnValueChange also picks
 * one level per indicator, descriptor and tint set by comparing the normalized value with each
 * level's threshold. Descriptor sets can load their level texts from the text library under keys
 * built from a root key and the level index. RefreshLocalization reloads those texts and redraws,
 * while user adjustment and ForceValue also report the raw value through callbackOnAdjustment.
 */
using UnityEngine;

using PB = PhantomBrigade;

[System.Serializable]
public class CIBarLevel
{
    /// <summary>
    /// Upper bound in normalized 0..1 space: OnValueChange picks the first level whose threshold is
    /// strictly greater than the bar's normalized value, and falls back to the last level when none
    /// is.
    /// </summary>
    public float threshold;
}

[System.Serializable]
public class CIBarIndicator
{
    public UISprite sprite;
    public System.Collections.Generic.List<CIBarIndicatorLevel> levels;

    /// <summary>
    /// Spreads thresholds in equal bands ending at 1, so four levels get 0.25, 0.5, 0.75 and 1; a
    /// null or empty list is left untouched.
    /// </summary>
    private void GenerateThresholds()
    {
        if (levels == null || levels.Count == 0) return;

        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].threshold = (float)(i + 1) / (float)levels.Count;
        }
    }
}

[System.Serializable]
public class CIBarIndicatorLevel : CIBarLevel
{
    public string spriteName;
}

[System.Serializable]
public class CIBarDescriptor
{
    public UILabel label;
    /// <summary>
    /// When set, RefreshLocalization replaces each level's text with library text before redrawing.
    /// </summary>
    public bool levelDescriptorsFromLibrary;
    public string levelDescriptorSector = string.Empty;
    /// <summary>
    /// Root of the per-level keys: a root of "bar" yields "bar_0", "bar_1" and so on, in level
    /// order.
    /// </summary>
    public string levelDescriptorKey = string.Empty;
    public System.Collections.Generic.List<CIBarDescriptorLevel> levels;

    /// <summary>
    /// Same equal-band spacing applied to descriptor levels, so three levels get about 0.33, 0.67
    /// and 1.
    /// </summary>
    private void GenerateThresholds()
    {
        if (levels == null || levels.Count == 0) return;

        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].threshold = (float)(i + 1) / (float)levels.Count;
        }
    }

    /// <summary>
    /// Overwrites every level's text from the given sector, using the root key plus the level index
    /// as the key. A missing sector or root key logs a warning and leaves the texts unchanged.
    /// </summary>
    public void LoadDescriptorsFromLibrary()
    {
        if (string.IsNullOrEmpty(levelDescriptorSector))
        {
            Debug.LogWarning($"Can't load CIBar level descriptor text: sector key not provided");
            return;
        }

        if (string.IsNullOrEmpty(levelDescriptorKey))
        {
            Debug.LogWarning($"Can't load CIBar level descriptor text: root key not provided");
            return;
        }

        for (int i = 0; i < levels.Count; i++)
        {
            string key = $"{levelDescriptorKey}_{i}";
            levels[i].text = PB.Data.DataManagerText.GetText(levelDescriptorSector, key, true);
        }
    }

    /// <summary>
    /// Mirror of LoadDescriptorsFromLibrary: adds each non-empty level text under the same indexed
    /// key, so a later load reads the same texts back. Empty texts are skipped but keep their
    /// index, so level 2 still uses suffix _2. The library is saved once after the loop, even if
    /// nothing was added.
    /// </summary>
    public void AddDescriptorsToLibrary()
    {
        if (string.IsNullOrEmpty(levelDescriptorSector))
        {
            Debug.LogWarning($"Can't save CIBar level descriptor text: sector key not provided");
            return;
        }

        if (string.IsNullOrEmpty(levelDescriptorKey))
        {
            Debug.LogWarning($"Can't save CIBar level descriptor text: root key not provided");
            return;
        }

        for (int i = 0; i < levels.Count; i++)
        {
            if (string.IsNullOrEmpty(levels[i].text)) continue;
            string key = $"{levelDescriptorKey}_{i}";
            PB.Data.DataManagerText.TryAddingTextToLibrary(levelDescriptorSector, key, levels[i].text);
        }

        PB.Data.DataManagerText.SaveLibrary();
    }
}

[System.Serializable]
public class CIBarDescriptorLevel : CIBarLevel
{
    public string text;
}

[System.Serializable]
public class CIBarTint
{
    public System.Collections.Generic.List<UIWidget> widgets;
    public System.Collections.Generic.List<CIBarTintLevel> levels;

    /// <summary>
    /// Same equal-band spacing for tints; two levels get 0.5 and 1, so the colour switches at the
    /// halfway point.
    /// </summary>
    private void GenerateThresholds()
    {
        if (levels == null || levels.Count == 0) return;

        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].threshold = (float)(i + 1) / (float)levels.Count;
        }
    }
}

[System.Serializable]
public class CIBarTintLevel : CIBarLevel
{
    public Color color;
}

public class CIBar : CIButton
{
    /// <summary>
    /// Standard .NET numeric format for the value label: "F0" shows no decimals, and an empty
    /// string falls back to plain ToString.
    /// </summary>
    public string labelFormat = "F0";
    public string labelSuffix = string.Empty;

    public bool adjustable;
    public bool log;

    public UIBasicSprite spriteFill;
    public UILabel labelValue;
    /// <summary>
    /// When true, OnValueChange leaves labelValue alone; SetLabelText turns it on and nothing here
    /// turns it off again.
    /// </summary>
    public bool useManualLabel;
    /// <summary>
    /// Selects the centred fill mode in OnValueChange, where the fill grows outward from the middle
    /// in either direction.
    /// </summary>
    public bool fillCentered;
    /// <summary>
    /// Fill amount range for the non-centred mode: normalized 0 maps to fillFrom and 1 maps to
    /// fillTo.
    /// </summary>
    public float fillFrom = 0.0f;
    public float fillTo = 1f;
    /// <summary>
    /// When set, the fill sprite is moved between positionFrom and positionTo as the value changes.
    /// </summary>
    public bool positionChanged;
    public Vector2 positionFrom;
    public Vector2 positionTo;
    /// <summary>
    /// When set, the fill sprite is resized between dimensionsFrom and dimensionsTo as the value
    /// changes.
    /// </summary>
    public bool dimensionsChanged;
    public Vector2Int dimensionsFrom;
    public Vector2Int dimensionsTo;
    /// <summary>
    /// Flashes the fill sprite colorPositive or colorNegative when the raw value rises or falls,
    /// then fades back to colorIdle over highlightDuration seconds. This reads spriteFill, so it
    /// needs a fill sprite.
    /// </summary>
    public bool highlightChanges;
    public float highlightDuration = 0.30f;
    public Color colorIdle = Color.white;
    public Color colorPositive = Color.green;
    public Color colorNegative = Color.red;
    public UIBasicSprite spriteHandle;
    /// <summary>
    /// Local positions of the handle at normalized 0 and 1; the defaults slide it 64 units along x.
    /// </summary>
    public Vector2 handlePositionFrom = new Vector2(0f, 0f);
    public Vector2 handlePositionTo = new Vector2(64f, 0f);

    public System.Collections.Generic.List<CIBarIndicator> indicators;
    public System.Collections.Generic.List<CIBarDescriptor> descriptors;
    public System.Collections.Generic.List<CIBarTint> tints;

    /// <summary>
    /// Index of the level last applied for each kind; -1 means none has been applied yet.
    /// </summary>
    private int indicatorIndexLast = -1;
    private int descriptorIndexLast = -1;
    private int tintIndexLast = -1;

    /// <summary>
    /// The backing fields are serialized but hidden, so values persist with the object while edits
    /// go through the properties below.
    /// </summary>
    [SerializeField, HideInInspector]
    protected float _valueNormalized;
    [SerializeField, HideInInspector]
    protected float _valueRaw;
    /// <summary>
    /// Raw value before the latest valueRaw assignment, compared with the current one to choose the
    /// highlight colour. Only the valueRaw setter updates it.
    /// </summary>
    private float _valueRawLast;
    [SerializeField, HideInInspector]
    protected float _valueMin;
    [SerializeField, HideInInspector]
    protected float _valueLimit;
    [SerializeField, HideInInspector]
    protected int _valueStep;

    public float valueNormalized
    {
        get { return _valueNormalized; }
        // Clamps to 0..1, converts to raw, snaps to the step, then recomputes the normalized value
        // from the snapped raw value so both stay consistent. With min 0, limit 10 and a step that
        // snaps 3.7 to 4, assigning 0.37 leaves valueNormalized at 0.4.
        set
        {
            _valueNormalized = Mathf.Clamp01(value);
            _valueRaw = UtilityMath.RemapToRange(_valueNormalized, 0f, 1f, _valueMin, _valueLimit);
            _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
            _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);
            OnValueChange();
        }
    }

    public float valueRaw
    {
        get { return _valueRaw; }
        // Clamps into valueMin..valueLimit before snapping, so on this path the stored raw value
        // stays within the range.
        set
        {
            _valueRawLast = _valueRaw;
            _valueRaw = Mathf.Clamp(value, valueMin, valueLimit);
            _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
            _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);
            OnValueChange();
        }
    }

    public float valueMin
    {
        get { return _valueMin; }
        // Changing a bound re-clamps and re-snaps the current raw value into the new range, then
        // redraws. The normalized value shifts even when the raw value does not.
        set
        {
            _valueMin = value;
            _valueRaw = Mathf.Clamp(valueRaw, valueMin, valueLimit);
            _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
            _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);
            OnValueChange();
        }
    }

    public float valueLimit
    {
        get { return _valueLimit; }
        set
        {
            _valueLimit = value;
            _valueRaw = Mathf.Clamp(valueRaw, valueMin, valueLimit);
            _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
            _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);
            OnValueChange();
        }
    }

    public int valueStep
    {
        get { return _valueStep; }
        // Negative steps are stored as their absolute value. A step of zero is stored but returns
        // early, leaving the current value unsnapped and the visuals unchanged.
        set
        {
            _valueStep = Mathf.Abs(value);
            if (_valueStep == 0) return;
            _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
            _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);
            OnValueChange();
        }
    }

    /// <summary>
    /// Hooks press and drag to Adjust only when the base setup found a collider. The setupPerformed
    /// check keeps the handlers from being added a second time.
    /// </summary>
    internal override void CheckSetup()
    {
        if (setupPerformed) return;

        base.CheckSetup();

        if (col != null)
        {
            UIEventListener.Get(gameObject).onPress += OnPressEvent;
            UIEventListener.Get(gameObject).onDrag += OnDragEvent;
        }
    }

    /// <summary>
    /// Runs only in play mode: it registers the bar with CIViewLoader and loads library descriptor
    /// texts before first use.
    /// </summary>
    public void Start()
    {
        if (!Application.isPlaying) return;

        CIViewLoader.RegisterBar(this);

        RefreshLocalization();
    }

    /// <summary>
    /// A press runs the base button handling and also moves the value to the pointer, so clicking
    /// anywhere on the bar jumps there.
    /// </summary>
    protected override void OnPressEvent(GameObject reference, bool isOver)
    {
        base.OnPressEvent(reference, isOver);

        Adjust();
    }

    /// <summary>
    /// Each drag event recomputes the value from the absolute pointer position, not from the delta.
    /// </summary>
    private void OnDragEvent(GameObject reference, Vector2 delta)
    {
        Adjust();
    }

    /// <summary>
    /// Receives the raw value in argumentFloat after a user adjustment or ForceValue; plain
    /// property assignment does not invoke it.
    /// </summary>
    [System.NonSerialized]
    public UICallback callbackOnAdjustment;

    private bool isHoveredOver;
    private Vector3 positionInUI;
    private Vector3 cornerBottomLeft;
    private Vector3 cornerTopRight;

    /// <summary>
    /// Maps the pointer's horizontal position over the widget onto the value range. It needs
    /// adjustable and available set, plus a widget, root and UI camera, and touch ID -1; otherwise
    /// it returns, logging why for the missing-object cases.
    /// </summary>
    private void Adjust()
    {
        if (!adjustable || !available) return;

        if (widget == null || root == null)
        {
            Debug.Log($"Widget is null or root is null: {widget.ToStringNullCheck()} / {root.ToStringNullCheck()}");
            return;
        }

        UnityEngine.Camera cam = UILink.GetCamera();

        // Only touch ID -1 is accepted, which NGUI uses for the left mouse button.
        if (UICamera.currentTouchID != -1 || cam == null)
        {
            Debug.Log($"Touch ID isn't -1 or UI camera is null: {UICamera.currentTouchID != -1} / {cam.ToStringNullCheck()}");
            return;
        }

        positionInUI = UIHelper.GetMousePosition(root);
        // Besides the hover test, this call fills in the widget's corners in UI space, and the
        // next step measures from the bottom-left one.
        isHoveredOver = UIHelper.IsPositionOverWidget(positionInUI, widget, cam, out cornerBottomLeft, out cornerTopRight);

        // Update all value-related fields

        float positionOnX = (positionInUI.x - cornerBottomLeft.x) / spriteFill.width;
        // positionOnX is the pointer's distance from the left corner divided by the fill sprite's
        // width: with the corner at x 100, width 200 and the pointer at 150 it is 0.25. The clamp
        // pins positions beyond either end to 0 or 1. Backing fields are written directly, so
        // _valueRawLast keeps its earlier value.
        _valueNormalized = Mathf.Clamp01(positionOnX);
        _valueRaw = UtilityMath.RemapToRange(_valueNormalized, 0f, 1f, _valueMin, _valueLimit);
        _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
        _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);

        if (log)
        {
            Debug.Log($"Adjusting bar {gameObject.name} | positionInUI.x: {positionInUI.x} | cornerBottomLeft.x: {cornerBottomLeft.x} | spriteFill.width: {spriteFill.width} | positionOnX: {positionOnX} | valueMin/valueLimit: {_valueMin}/{_valueLimit} | valueRaw: {_valueRaw} | valueNormalized: {_valueNormalized}");
        }
        
        // Redraws before notifying, so a callback that reads the bar sees the updated visuals.
        OnValueChange();

        if (callbackOnAdjustment != null)
        {
            callbackOnAdjustment.argumentFloat = valueRaw;
            callbackOnAdjustment.Invoke();
        }
    }

    private Color spriteFillColorFrom;

    /// <summary>
    /// Pushes the current value into every visual attached to the bar. Each part is optional and
    /// skipped when unset, and most writes happen only when the new value differs from the current
    /// one.
    /// </summary>
    private void OnValueChange()
    {
        // Update bar visuals

        if (spriteFill != null)
        {
            // Centred mode splits the range at 0.5. Below it the fill is inverted and grows from
            // the middle toward the start as the value drops; above it the fill grows normally. At
            // 0.25, t is 0.5 and fillAmount is 0.5 inverted; at 0.75 it is 0.5 upright; at exactly
            // 0.5 the fill is empty.
            if (fillCentered)
            {
                if (valueNormalized <= 0.5f)
                {
                    float t = Mathf.Clamp01(valueNormalized * 2f);

                    spriteFill.fillAmount = Mathf.Lerp(1f, 0f, t);

                    if (!spriteFill.invert)
                    {
                        spriteFill.invert = true;
                    }

                    // Position and size are not interpolated in centred mode; each half jumps
                    // straight to its From or To value.
                    if (positionChanged)
                    {
                        Vector3 positionOld = spriteFill.transform.localPosition;
                        Vector2 position = positionFrom;
                        if (positionOld.x != position.x || positionOld.y != position.y)
                        {
                            spriteFill.transform.localPosition = position;
                        }
                    }

                    if (dimensionsChanged)
                    {
                        Vector2Int dimensionsOld = new Vector2Int(spriteFill.width, spriteFill.height);
                        Vector2Int dimensions = dimensionsFrom;
                        if (dimensionsOld != dimensions)
                        {
                            spriteFill.SetDimensions(dimensions.x, dimensions.y);
                        }
                    }
                }
                else
                {
                    float t = Mathf.Clamp01((valueNormalized - 0.5f) * 2f);

                    spriteFill.fillAmount = Mathf.Lerp(0f, 1f, t);

                    if (spriteFill.invert)
                    {
                        spriteFill.invert = false;
                    }

                    if (positionChanged)
                    {
                        Vector3 positionOld = spriteFill.transform.localPosition;
                        Vector2 position = positionTo;
                        if (positionOld.x != position.x || positionOld.y != position.y)
                        {
                            spriteFill.transform.localPosition = position;
                        }
                    }

                    if (dimensionsChanged)
                    {
                        Vector2Int dimensionsOld = new Vector2Int(spriteFill.width, spriteFill.height);
                        Vector2Int dimensions = dimensionsTo;
                        if (dimensionsOld != dimensions)
                        {
                            spriteFill.SetDimensions(dimensions.x, dimensions.y);
                        }
                    }
                }
            }
            else
            {
                // Linear mode interpolates fill amount, position and size across the whole range.
                spriteFill.fillAmount = Mathf.Lerp(fillFrom, fillTo, valueNormalized);

                if (positionChanged)
                {
                    Vector3 position = spriteFill.transform.localPosition;
                    Vector3 positionLerp = Vector2.Lerp(positionFrom, positionTo, valueNormalized);
                    if (position != positionLerp)
                    {
                        spriteFill.transform.localPosition = positionLerp;
                    }
                }

                if (dimensionsChanged)
                {
                    Vector2Int dimensionsOld = new Vector2Int(spriteFill.width, spriteFill.height);
                    Vector2 dimensionsLerpFloat = Vector2.Lerp(dimensionsFrom, dimensionsTo, valueNormalized);
                    // Widget dimensions are integers, so the interpolated size is rounded: at 0.33
                    // between widths 100 and 200 the width becomes 133.
                    Vector2Int dimensionsLerpInt = new Vector2Int(Mathf.RoundToInt(dimensionsLerpFloat.x), Mathf.RoundToInt(dimensionsLerpFloat.y));
                    if (dimensionsOld != dimensionsLerpInt)
                    {
                        spriteFill.SetDimensions(dimensionsLerpInt.x, dimensionsLerpInt.y);
                    }
                }
            }
        }

        if (spriteHandle != null)
        {
            // The handle is moved on every call, without a difference check.
            spriteHandle.transform.localPosition = Vector2.Lerp(handlePositionFrom, handlePositionTo, valueNormalized);
        }

        if (labelValue != null && !useManualLabel)
        {
            // Formats the raw value, not the normalized one, then appends labelSuffix: with "F0"
            // and suffix "%", a raw 42.6 reads "43%".
            string labelText = !string.IsNullOrEmpty(labelFormat) ? valueRaw.ToString(labelFormat) : valueRaw.ToString();
            labelText = !string.IsNullOrEmpty(labelSuffix) ? $"{labelText}{labelSuffix}" : labelText;

            labelValue.text = labelText;
        }

        // Changes are detected against _valueRawLast, which only valueRaw assignments update.
        // Cancelling any running tween on the fill object first keeps flashes from stacking.
        if (highlightChanges && !UtilityMath.RoughlyEqual(_valueRawLast, _valueRaw))
        {
            GameObject reference = spriteFill.gameObject;
            spriteFillColorFrom = _valueRaw > _valueRawLast ? colorPositive : colorNegative;
            LeanTween.cancelIfTweening(reference);
            // The tween ignores time scale, so the flash still plays while the game is paused or
            // slowed.
            LeanTween.value(reference, 0f, 1f, highlightDuration).setEase(LeanTweenType.easeInSine).setOnUpdate(AnimateSpriteFillColor).setIgnoreTimeScale(true);
        }

        if (indicators != null && indicators.Count > 0)
        {
            for (int i = 0, iCount = indicators.Count; i < iCount; i++)
            {
                CIBarIndicator indicator = indicators[i];
                if (indicator == null || indicator.sprite == null || indicator.levels == null || indicator.levels.Count < 2) continue;

                // Starts from the last level and takes the first one whose threshold exceeds the
                // value. With thresholds 0.25, 0.5, 0.75 and 1, a value of 0.5 picks index 2 and a
                // value of 1 picks the last level. Sets with fewer than two levels are skipped
                // above.
                int indexNew = indicator.levels.Count - 1;
                for (int j = 0; j < indicator.levels.Count; j++)
                {
                    CIBarIndicatorLevel level = indicator.levels[j];
                    if (valueNormalized < level.threshold)
                    {
                        indexNew = j;
                        break;
                    }
                }

                // The sprite is only reassigned when the chosen level's sprite differs from the one
                // shown.
                if
                (
                    UtilityMath.IsValidIndex(indexNew, indicator.levels) &&
                    indicator.sprite.spriteName != indicator.levels[indexNew].spriteName
                )
                {
                    string spriteName = indicator.levels[indexNew].spriteName;
                    indicatorIndexLast = indexNew;
                    indicator.sprite.spriteName = spriteName;
                }
            }
        }

        if (descriptors != null && descriptors.Count > 0)
        {
            for (int i = 0, iCount = descriptors.Count; i < iCount; i++)
            {
                CIBarDescriptor descriptorSet = descriptors[i];
                if (descriptorSet == null || descriptorSet.label == null || descriptorSet.levels == null || descriptorSet.levels.Count < 2) continue;

                // Same threshold search as for indicators, here choosing the descriptor text.
                int indexNew = descriptorSet.levels.Count - 1;
                for (int j = 0; j < descriptorSet.levels.Count; j++)
                {
                    CIBarDescriptorLevel descriptorLevel = descriptorSet.levels[j];
                    if (valueNormalized < descriptorLevel.threshold)
                    {
                        indexNew = j;
                        break;
                    }
                }

                // The text is only rewritten when the chosen level's text differs from the label,
                // so reloaded text is applied as well.
                if
                (
                    UtilityMath.IsValidIndex(indexNew, descriptorSet.levels) &&
                    descriptorSet.label.text != descriptorSet.levels[indexNew].text
                )
                {
                    string descriptorText = descriptorSet.levels[indexNew].text;
                    descriptorIndexLast = indexNew;
                    descriptorSet.label.text = descriptorText;
                }
            }
        }

        if (tints != null && tints.Count > 0)
        {
            for (int i = 0, iCount = tints.Count; i < iCount; i++)
            {
                CIBarTint tintSet = tints[i];
                if (tintSet == null || tintSet.widgets == null || tintSet.widgets.Count == 0 || tintSet.levels == null || tintSet.levels.Count < 2) continue;

                // Same threshold search; the chosen colour goes to every non-null widget in the
                // set that does not already have it.
                int indexNew = tintSet.levels.Count - 1;
                for (int j = 0; j < tintSet.levels.Count; j++)
                {
                    CIBarTintLevel tintLevel = tintSet.levels[j];
                    if (valueNormalized < tintLevel.threshold)
                    {
                        indexNew = j;
                        break;
                    }
                }

                if
                (
                    UtilityMath.IsValidIndex(indexNew, tintSet.levels)
                )
                {
                    Color color = tintSet.levels[indexNew].color;
                    tintIndexLast = indexNew;

                    foreach (UIWidget tintedWidget in tintSet.widgets)
                    {
                        if (tintedWidget != null && tintedWidget.color != color)
                        {
                            tintedWidget.color = color;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows caller-supplied text and switches the bar to manual labelling, so later value changes
    /// no longer overwrite the label.
    /// </summary>
    public void SetLabelText(string newLabelText)
    {
        useManualLabel = true;

        if (labelValue != null)
        {
            labelValue.text = newLabelText;
        }
    }

    /// <summary>
    /// Tween update handler: time runs from 0 to 1 over highlightDuration, fading the fill colour
    /// from the highlight colour to colorIdle.
    /// </summary>
    private void AnimateSpriteFillColor(float time)
    {
        spriteFill.color = Color.Lerp(spriteFillColorFrom, colorIdle, time);
    }

    /// <summary>
    /// Same clamp, snap and remap steps as the valueNormalized setter, but it also invokes
    /// callbackOnAdjustment as a user adjustment does. The parameter hides the property of the same
    /// name, so the first clamp only changes the local copy before it is stored.
    /// </summary>
    public void ForceValue(float valueNormalized)
    {
        valueNormalized = Mathf.Clamp01(valueNormalized);
        _valueNormalized = valueNormalized;

        _valueRaw = UtilityMath.RemapToRange(_valueNormalized, 0f, 1f, _valueMin, _valueLimit);
        _valueRaw = UtilityMath.SnapTo(_valueRaw, valueStep);
        _valueNormalized = UtilityMath.RemapToRange(valueRaw, _valueMin, _valueLimit, 0f, 1f);

        OnValueChange();

        if (callbackOnAdjustment != null)
        {
            callbackOnAdjustment.argumentFloat = valueRaw;
            callbackOnAdjustment.Invoke();
        }
    }

    /// <summary>
    /// Reloads texts for descriptor sets flagged to use the library, then redraws only if any set
    /// was reloaded.
    /// </summary>
    public override void RefreshLocalization()
    {
        base.RefreshLocalization();

        bool refreshDescriptorVisuals = false;

        foreach (CIBarDescriptor descriptorSet in descriptors)
        {
            if (descriptorSet.levelDescriptorsFromLibrary)
            {
                descriptorSet.LoadDescriptorsFromLibrary();
                refreshDescriptorVisuals = true;
            }
        }

        if (refreshDescriptorVisuals)
        {
            // Resetting the index and redrawing applies the reloaded text at once, instead of
            // waiting for the next value change.
            descriptorIndexLast = -1;
            OnValueChange();
        }
    }
}
