// Stand-in for NGUI's UILabel: keeps the text, font, spacing, overflow and effect settings a label is drawn with; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Modifier { None, ToUppercase, ToLowercase, Custom = 255 }

    [SerializeField] private Object mFont;
    [SerializeField] private Font mTrueTypeFont;
    [SerializeField] private string mText = "";
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private FontStyle mFontStyle = FontStyle.Normal;
    [SerializeField] private NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] private bool mEncoding = true;
    [SerializeField] private Effect mEffectStyle = Effect.None;
    [SerializeField] private Color mEffectColor = Color.black;
    [SerializeField] private Vector2 mEffectDistance = Vector2.one;
    [SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] private bool mApplyGradient;
    [SerializeField] private Color mGradientTop = Color.white;
    [SerializeField] private Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
    [SerializeField] private int mSpacingX;
    [SerializeField] private int mSpacingY;
    [SerializeField] private bool mUseFloatSpacing;
    [SerializeField] private float mFloatSpacingX;
    [SerializeField] private float mFloatSpacingY;
    [SerializeField] private Modifier mModifier = Modifier.None;

    /// <summary>The font weight this label is meant to use; -1 until assigned.</summary>
    public int fontWeight = -1;

    public string text
    {
        get => mText;
        set
        {
            if (value == null)
                value = "";
            if (mText == value)
                return;
            mText = value;
            // Only the dirty flag is set here. NGUI's label also reprocesses the text and, with
            // ResizeFreely or ResizeHeight overflow, resizes itself to fit. This stub keeps its
            // size whatever the text.
            mChanged = true;
        }
    }

    /// <summary>The bitmap font (an NGUIFont) the label uses; the true-type font is used when this is null.</summary>
    public INGUIFont font
    {
        get => mFont as INGUIFont;
        set
        {
            if ((object)font == value)
                return;
            mFont = value as Object;
            if (value != null)
                mTrueTypeFont = null;
            mChanged = true;
        }
    }

    public INGUIFont bitmapFont
    {
        get => font;
        set => font = value;
    }

    public Font trueTypeFont
    {
        get => mTrueTypeFont;
        set
        {
            if (mTrueTypeFont == value)
                return;
            mTrueTypeFont = value;
            if (value != null)
                mFont = null;
            mChanged = true;
        }
    }

    public Object ambigiousFont => mFont != null ? mFont : mTrueTypeFont;

    public int fontSize
    {
        get => mFontSize;
        set
        {
            value = Mathf.Clamp(value, 0, 256);
            if (mFontSize != value) { mFontSize = value; mChanged = true; }
        }
    }

    public FontStyle fontStyle
    {
        get => mFontStyle;
        set { if (mFontStyle != value) { mFontStyle = value; mChanged = true; } }
    }

    public NGUIText.Alignment alignment
    {
        get => mAlignment;
        set { if (mAlignment != value) { mAlignment = value; mChanged = true; } }
    }

    public bool supportEncoding
    {
        get => mEncoding;
        set { if (mEncoding != value) { mEncoding = value; mChanged = true; } }
    }

    public Effect effectStyle
    {
        get => mEffectStyle;
        set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } }
    }

    public Color effectColor
    {
        get => mEffectColor;
        set { if (mEffectColor != value) { mEffectColor = value; mChanged = true; } }
    }

    public Vector2 effectDistance
    {
        get => mEffectDistance;
        set { if (mEffectDistance != value) { mEffectDistance = value; mChanged = true; } }
    }

    public Overflow overflowMethod
    {
        get => mOverflow;
        set { if (mOverflow != value) { mOverflow = value; mChanged = true; } }
    }

    public bool applyGradient
    {
        get => mApplyGradient;
        set { if (mApplyGradient != value) { mApplyGradient = value; mChanged = true; } }
    }

    public Color gradientTop
    {
        get => mGradientTop;
        set { if (mGradientTop != value) { mGradientTop = value; mChanged = true; } }
    }

    public Color gradientBottom
    {
        get => mGradientBottom;
        set { if (mGradientBottom != value) { mGradientBottom = value; mChanged = true; } }
    }

    public int spacingX
    {
        get => mSpacingX;
        set { if (mSpacingX != value) { mSpacingX = value; mChanged = true; } }
    }

    public int spacingY
    {
        get => mSpacingY;
        set { if (mSpacingY != value) { mSpacingY = value; mChanged = true; } }
    }

    public bool useFloatSpacing
    {
        get => mUseFloatSpacing;
        set { if (mUseFloatSpacing != value) { mUseFloatSpacing = value; mChanged = true; } }
    }

    /// <summary>Setting a fractional spacing switches the label to fractional spacing.</summary>
    public float floatSpacingX
    {
        get => mFloatSpacingX;
        set
        {
            if (Mathf.Approximately(mFloatSpacingX, value) && mUseFloatSpacing)
                return;
            mFloatSpacingX = value;
            mUseFloatSpacing = true;
            mChanged = true;
        }
    }

    public float floatSpacingY
    {
        get => mFloatSpacingY;
        set
        {
            if (Mathf.Approximately(mFloatSpacingY, value) && mUseFloatSpacing)
                return;
            mFloatSpacingY = value;
            mUseFloatSpacing = true;
            mChanged = true;
        }
    }

    public Modifier modifier
    {
        get => mModifier;
        set { if (mModifier != value) { mModifier = value; mChanged = true; } }
    }

    /// <summary>
    /// The text as it would be printed: the case modifier applied. No glyphs are laid out here, so
    /// no line breaks are added.
    /// </summary>
    public string processedText
    {
        get
        {
            switch (mModifier)
            {
                case Modifier.ToUppercase: return mText.ToUpperInvariant();
                case Modifier.ToLowercase: return mText.ToLowerInvariant();
                // Custom falls here and, like None, returns the text unchanged. NGUI instead
                // passes the text through the label's custom modifier function.
                default: return mText;
            }
        }
    }

    /// <summary>
    /// The link under a world position. Without glyph layout the label can only answer for a point
    /// inside its rectangle when its text holds exactly one link.
    /// </summary>
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        Vector3 local = transform.InverseTransformPoint(worldPos);
        Vector3[] c = localCorners;
        if (local.x < c[0].x || local.x > c[2].x || local.y < c[0].y || local.y > c[2].y)
            return null;
        string found = null;
        int start = 0;
        while ((start = mText.IndexOf("[url=", start, System.StringComparison.Ordinal)) >= 0)
        {
            int end = mText.IndexOf(']', start);
            if (end < 0)
                break;
            if (found != null)
                return null;
            found = mText.Substring(start + 5, end - start - 5);
            start = end;
        }
        return found;
    }

    /// <summary>Keeps the current size: there are no glyph metrics to measure the text with.</summary>
    public void AssumeNaturalSize()
    {
        MakePixelPerfect();
    }
}
