/*
 * Describes how one UI widget animates between main, hover, press and disabled states. Each
 * property group has a *Dynamic flag. Update blends main toward hover by the hover weight, then
 * toward press by the press weight, and caches the result in the *Last fields. UpdateAvailability
 * then blends from the disabled values toward those cached results. Setup should run first to
 * capture the widget's starting color and transform.
 */
using UnityEngine;
using System;

[Serializable]
public class CIElement 
{
    public UIWidget widget;
    
    public bool isTintable = false;

    public bool positionDynamic = false;
    public bool rotationDynamic = false;
    public bool scaleDynamic = false;
    public bool sizeDynamic = false;
    public bool fillDynamic = false;
    public bool colorDynamic = false;
    /// <summary>
    /// When set, only alpha is animated and the RGB comes from the widget's current color.
    /// </summary>
    public bool colorAlphaExclusive = false;
    
    public Vector2 positionMain = Vector2.zero;
    public Vector2 positionHover = Vector2.zero;
    public Vector2 positionPress = Vector2.zero;
    public Vector2 positionDisabled = Vector2.zero;
     
    public float rotationMain = 0f;
    public float rotationHover = 0f;
    public float rotationPress = 0f;
    public float rotationDisabled = 0f;

    public Vector2 scaleMain = Vector2.one;
    public Vector2 scaleHover = Vector2.one * 1.2f;
    public Vector2 scalePress = Vector2.one * 1f;
    public Vector2 scaleDisabled = Vector2.one;

    public Vector2 sizeMain = new Vector2(48, 48); 
    public Vector2 sizeHover = new Vector2(48, 48); 
    public Vector2 sizePress = new Vector2(48, 48); 
    public Vector2 sizeDisabled = new Vector2(48, 48); 
        
    public float fillMain = 1f;
    public float fillHover = 1f;
    public float fillPress = 1f;
    public float fillDisabled = 1f;

    /// <summary>
    /// When true, hover, press and disabled colors are regenerated from the main color in Setup and
    /// on every colorMain assignment, replacing inspector values.
    /// </summary>
    public bool colorGeneration = true;
    public Color colorHover = UtilityColor.WithAlpha(Color.white, 1f);
    public Color colorPress = UtilityColor.WithAlpha(Color.white, 1f);
    public Color colorDisabled = UtilityColor.WithAlpha(Color.white, 0f);

    /// <summary>
    /// Runtime main color. The *Original fields are snapshots taken in Setup before generation
    /// overwrites the other colors.
    /// </summary>
    [NonSerialized] public Color colorMainCached;
    [NonSerialized] public Color colorMainOriginal;
    [NonSerialized] public Color colorHoverOriginal;
    [NonSerialized] public Color colorPressOriginal;
    [NonSerialized] public Color colorDisabledOriginal;

    /// <summary>
    /// In edit mode reads the widget color directly; at runtime returns the cached value. Setting
    /// it updates the cache and the widget, then regenerates derived colors if enabled.
    /// </summary>
    public Color colorMain
    {
        get 
        {
            if (!Application.isPlaying && widget != null)
                return widget.color;
            else
                return colorMainCached; 
        }
        set 
        { 
            colorMainCached = value;
            if (widget != null)
                widget.color = value;
            if (colorGeneration)
                GenerateSimpleColors();
        }
    }
    
    private Vector3 positionLast = Vector3.zero;
    private Quaternion rotationLast = Quaternion.identity;
    private Vector3 scaleLast = Vector3.zero;
    private Vector2 sizeLast = Vector2.zero;
    private float fillLast = 0f;
    private Color colorLast = Color.white;

    /// <summary>
    /// No-op without a widget. The cache is filled before GenerateSimpleColors runs, because at
    /// runtime colorMain reads the cache.
    /// </summary>
    public void Setup()
    {
        if (widget == null)
            return;
            
        colorMainCached = widget.color;
        colorMainOriginal = widget.color;
        colorHoverOriginal = colorHover;
        colorPressOriginal = colorPress;
        colorDisabledOriginal = colorDisabled;

        if (colorGeneration)
            GenerateSimpleColors();
        
        positionLast = widget.transform.localPosition;
        rotationLast = widget.transform.localRotation;
        scaleLast = widget.transform.localScale;
        colorLast = widget.color;
        // Widgets that are not basic sprites are treated as fully filled.
        fillLast = widget is UIBasicSprite ? (widget as UIBasicSprite).fillAmount : 1f;
    }

    public void GenerateSimpleColors()
    {
        Color colorMain = this.colorMain;

        // Pure black (every channel <= 0) and pure white (every channel >= 1) scale only alpha.
        // Example: opaque white gives hover alpha 0.9, press 0.75 and disabled 0.5.
        if (colorMain.r <= 0 && colorMain.g <= 0 && colorMain.b <= 0) // black
        {
            colorHover = UtilityColor.WithAlpha(colorMain, colorMain.a * 0.9f);
            colorPress = UtilityColor.WithAlpha(colorMain, colorMain.a * .75f);
            colorDisabled = UtilityColor.WithAlpha(colorMain, colorMain.a * 0.5f);
        }
        else if (colorMain.r >= 1 && colorMain.g >= 1 && colorMain.b >= 1) // white
        {
            colorHover = UtilityColor.WithAlpha(colorMain, colorMain.a * 0.9f);
            colorPress = UtilityColor.WithAlpha(colorMain, colorMain.a * .75f);
            colorDisabled = UtilityColor.WithAlpha(colorMain, colorMain.a * 0.5f);
        }
        else // other colors
        {
            // Any other color gets brightness adjustments for hover and press, and an HSB
            // adjustment for disabled.
            colorHover = UtilityColor.AdjustBrightness(colorMain, 0.75f);
            colorPress = UtilityColor.AdjustBrightness(colorMain, 0.25f);
            colorDisabled = UtilityColor.AdjustHSB(colorMain, 0, 0, 0.5f);
        }
    }
    
    /// <summary>
    /// hover and press are blend weights, with press applied on top of the hover result. Example:
    /// scales 1, 1.2 and 1 with hover 0.5 and press 0 give 1.1, while press 1 gives 1. With apply
    /// false only the cache is updated, for UpdateAvailability to use.
    /// </summary>
    public void Update(float hover, float press = 0f, bool apply = true)
    {
        if (!Application.isPlaying || widget == null)
            return;
        
        if (positionDynamic)
        {
            // The Vector2 result converts to a Vector3 with z set to 0.
            positionLast = Vector2.Lerp(Vector2.Lerp(positionMain, positionHover, hover), positionPress, press);
            if (apply)
                widget.transform.localPosition = positionLast;
        }

        if (rotationDynamic)
        {
            // Only rotation around the z axis is animated.
            rotationLast = Quaternion.Euler(0, 0, Mathf.Lerp(Mathf.Lerp(rotationMain, rotationHover, hover), rotationPress, press));
            if (apply)
                widget.transform.localRotation = rotationLast;
        }

        if (scaleDynamic)
        {
            Vector3 scaleTemp = Vector3.Lerp(Vector3.Lerp(scaleMain, scaleHover, hover), scalePress, press);
            // The Vector2 scales give z 0, so z is forced to 1 to keep the widget from collapsing
            // along that axis.
            scaleTemp.z = 1;
            scaleLast = scaleTemp;
            if (apply)
                widget.transform.localScale = scaleLast;
        }
        
        if (sizeDynamic)
        {
            sizeLast = Vector2.Lerp(Vector2.Lerp(sizeMain, sizeHover, hover), sizePress, press);
            if (apply)
                widget.SetDimensions(Mathf.RoundToInt(sizeLast.x), Mathf.RoundToInt(sizeLast.y));
        }

        if (colorDynamic)
        {
            if (colorAlphaExclusive)
            {
                colorLast = UtilityColor.WithAlpha(widget.color, Mathf.Lerp(Mathf.Lerp(colorMainCached.a, colorHover.a, hover), colorPress.a, press));
            }
            else
            {
                colorLast = Color.Lerp(Color.Lerp(colorMainCached, colorHover, hover), colorPress, press);
            }
            
            if (apply)
                widget.color = colorLast;
        }

        if (fillDynamic)
        {
           UIBasicSprite sprite = widget as UIBasicSprite;
           // Fill only changes on sprites of type Filled; other widgets keep their fill.
           if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
           {
               fillLast = Mathf.Lerp(Mathf.Lerp(fillMain, fillHover, hover), fillPress, press);
               if (apply)
                   sprite.fillAmount = fillLast;
           }
        }
    }

    /// <summary>
    /// available 0 gives the disabled values and 1 gives the values cached by the last Update or
    /// Setup. Example: scaleDisabled 1, scaleLast 1.2, available 0.5 gives 1.1.
    /// </summary>
    public void UpdateAvailability(float available)
    {
        if (!Application.isPlaying || widget == null)
            return;

        if (positionDynamic)
            widget.transform.localPosition = Vector2.Lerp(positionDisabled, positionLast, available);

        if (rotationDynamic)
            widget.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(0, 0, rotationDisabled), rotationLast, available);

        if (scaleDynamic)
            widget.transform.localScale = Vector3.Lerp(new Vector3(scaleDisabled.x, scaleDisabled.y, 1f), scaleLast, available);

        if (sizeDynamic)
        {
            Vector2 sizeTemp = Vector2.Lerp(sizeDisabled, sizeLast, available);
            widget.SetDimensions(Mathf.RoundToInt(sizeTemp.x), Mathf.RoundToInt(sizeTemp.y));
        }
        
        if (colorDynamic)
        {
            if (colorAlphaExclusive)
                widget.color = UtilityColor.WithAlpha(widget.color, Mathf.Lerp(colorDisabled.a, colorLast.a, available));
            else
                widget.color = Color.Lerp(colorDisabled, colorLast, available);
        }
        
        if (fillDynamic)
        {
            UIBasicSprite sprite = widget as UIBasicSprite;
            if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
                sprite.fillAmount = Mathf.Lerp(fillDisabled, fillLast, available);
        }
    }
    
    private void RefreshScene()
    {
    }
}
