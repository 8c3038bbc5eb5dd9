// Stand-in for NGUI's UIBasicSprite: keeps the sprite type, flip, fill and gradient a sprite is drawn with; draws nothing.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }
    public enum AdvancedType { Invisible, Sliced, Tiled }
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert;
    [SerializeField] protected Flip mFlip = Flip.Nothing;
    [SerializeField] protected bool mApplyGradient;
    [SerializeField] protected Color mGradientTop = Color.white;
    [SerializeField] protected Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public AdvancedType centerType = AdvancedType.Sliced;
    public AdvancedType leftType = AdvancedType.Sliced;
    public AdvancedType rightType = AdvancedType.Sliced;
    public AdvancedType bottomType = AdvancedType.Sliced;
    public AdvancedType topType = AdvancedType.Sliced;

    /// <summary>Scratch corner positions and texture coordinates shared by the fill routines.</summary>
    protected static Vector2[] mTempPos = new Vector2[4];
    protected static Vector2[] mTempUVs = new Vector2[4];

    public virtual Type type
    {
        get => mType;
        set { if (mType != value) { mType = value; mChanged = true; } }
    }

    public Flip flip
    {
        get => mFlip;
        set { if (mFlip != value) { mFlip = value; mChanged = true; } }
    }

    public FillDirection fillDirection
    {
        get => mFillDirection;
        set { if (mFillDirection != value) { mFillDirection = value; mChanged = true; } }
    }

    public float fillAmount
    {
        get => mFillAmount;
        set
        {
            float v = Mathf.Clamp01(value);
            if (mFillAmount != v) { mFillAmount = v; mChanged = true; }
        }
    }

    public bool invert
    {
        get => mInvert;
        set { if (mInvert != value) { mInvert = value; mChanged = true; } }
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

    /// <summary>Left, bottom, right and top border widths in pixels of the sprite's slices.</summary>
    public virtual Vector4 border => Vector4.zero;

    /// <summary>How many screen pixels one sprite pixel takes.</summary>
    public virtual float pixelSize => 1f;

    /// <summary>The tint the vertices get: the widget colour with the panel-chain alpha.</summary>
    public Color drawingColor
    {
        get
        {
            Color c = mColor;
            c.a = finalAlpha;
            return c;
        }
    }
}
