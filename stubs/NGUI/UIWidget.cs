// Stand-in for NGUI's UIWidget: keeps colour, alpha, size, pivot and depth and works out its corners; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public delegate void OnDimensionsChanged();
    public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, List<Vector3> verts, List<Vector2> uvs, List<Color> cols);

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

    public OnDimensionsChanged onChange;
    public OnPostFillCallback onPostFill;

    /// <summary>Set whenever a drawn property changes; the stand-in only keeps it.</summary>
    [System.NonSerialized] public bool mChanged = true;

    private readonly Vector3[] mCorners = new Vector3[4];

    public Color color
    {
        get => mColor;
        set
        {
            if (mColor != value)
            {
                mColor = value;
                mChanged = true;
            }
        }
    }

    public override float alpha
    {
        get => mColor.a;
        set
        {
            if (mColor.a != value)
            {
                mColor.a = value;
                mChanged = true;
            }
        }
    }

    public override float finalAlpha
    {
        get
        {
            UIPanel p = panel;
            return p != null ? mColor.a * p.finalAlpha : mColor.a;
        }
    }

    /// <summary>Sets red, green and blue and keeps the alpha.</summary>
    public void SetColorNoAlpha(Color c)
    {
        c.a = mColor.a;
        color = c;
    }

    /// <summary>Whether it would show: enabled, active and not fully transparent.</summary>
    public bool isVisible => isActiveAndEnabled && finalAlpha > 0.001f;

    public Pivot pivot
    {
        get => mPivot;
        set
        {
            if (mPivot == value)
                return;
            // The rectangle stays where it is on screen: the origin moves to the new pivot.
            Vector3 bottomLeft = transform.localPosition - Offset(mPivot);
            mPivot = value;
            transform.localPosition = bottomLeft + Offset(mPivot);
            mChanged = true;
        }
    }

    public Pivot rawPivot
    {
        get => mPivot;
        set => mPivot = value;
    }

    public Vector2 pivotOffset => NGUIMath.GetPivotOffset(mPivot);

    public int width
    {
        get => mWidth;
        set => SetDimensions(value, mHeight);
    }

    public int height
    {
        get => mHeight;
        set => SetDimensions(mWidth, value);
    }

    public virtual int minWidth => 2;
    public virtual int minHeight => 2;

    public int depth
    {
        get => mDepth;
        set
        {
            if (mDepth != value)
            {
                mDepth = value;
                mChanged = true;
            }
        }
    }

    public Vector4 drawRegion
    {
        get => mDrawRegion;
        set
        {
            if (mDrawRegion != value)
            {
                mDrawRegion = value;
                mChanged = true;
            }
        }
    }

    public UIPanel panel => NGUITools.FindInParents<UIPanel>(gameObject);

    /// <summary>
    /// The base widget keeps a material of its own here; NGUI's UIWidget returns null for it and
    /// throws when one is set, leaving materials to its subclasses.
    /// </summary>
    [SerializeField] private Material mMaterial;

    public virtual Material material
    {
        get => mMaterial;
        set { if (mMaterial != value) { mMaterial = value; mChanged = true; } }
    }

    /// <summary>The texture drawn: here the material's; sprites and textures say their own.</summary>
    public virtual Texture mainTexture
    {
        get => material != null ? material.mainTexture : null;
        // Setting writes into the material's texture here and does nothing without a material;
        // NGUI's UIWidget throws instead.
        set { if (material != null) material.mainTexture = value; }
    }

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 offset = pivotOffset;
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            mCorners[0] = new Vector3(x0, y0);
            mCorners[1] = new Vector3(x0, y1);
            mCorners[2] = new Vector3(x1, y1);
            mCorners[3] = new Vector3(x1, y0);
            return mCorners;
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector3[] local = localCorners;
            Vector3[] world = new Vector3[4];
            for (int i = 0; i < 4; i++)
                world[i] = transform.TransformPoint(local[i]);
            return world;
        }
    }

    public Vector3 localCenter
    {
        get
        {
            Vector3[] c = localCorners;
            return Vector3.Lerp(c[0], c[2], 0.5f);
        }
    }

    public Vector3 worldCenter => transform.TransformPoint(localCenter);

    /// <summary>The rectangle drawn, as left, bottom, right, top in local pixels.</summary>
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 offset = pivotOffset;
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new Vector4(
                mDrawRegion.x == 0f ? x0 : Mathf.Lerp(x0, x1, mDrawRegion.x),
                mDrawRegion.y == 0f ? y0 : Mathf.Lerp(y0, y1, mDrawRegion.y),
                mDrawRegion.z == 1f ? x1 : Mathf.Lerp(x0, x1, mDrawRegion.z),
                mDrawRegion.w == 1f ? y1 : Mathf.Lerp(y0, y1, mDrawRegion.w));
        }
    }

    /// <summary>
    /// Only a 3D BoxCollider counts here; NGUI's UIWidget also counts a BoxCollider2D.
    /// </summary>
    public bool hasBoxCollider => GetComponent<BoxCollider>() != null;

    public void SetDimensions(int w, int h)
    {
        w = Mathf.Max(w, minWidth);
        h = Mathf.Max(h, minHeight);
        if (mWidth == w && mHeight == h)
            return;
        mWidth = w;
        mHeight = h;
        mChanged = true;
        onChange?.Invoke();
    }

    public virtual void SetDirty()
    {
        mChanged = true;
    }

    public void MarkAsChanged()
    {
        mChanged = true;
    }

    /// <summary>Snaps the position to whole pixels; subclasses also take their content's natural size.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(Mathf.Sign(scale.x), Mathf.Sign(scale.y), 1f);
    }

    /// <summary>Sizes the box collider on this object to the widget's rectangle.</summary>
    public void ResizeCollider()
    {
        // Only a 3D BoxCollider is resized here; NGUI also resizes a BoxCollider2D on the widget.
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
            return;
        Vector4 d = drawingDimensions;
        box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, box.center.z);
        box.size = new Vector3(d.z - d.x, d.w - d.y, box.size.z);
    }

    /// <summary>Fills the vertex lists with what the widget would draw; the stand-in draws nothing.</summary>
    public virtual void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) { }

    protected override void OnAnchor()
    {
        Vector3[] c = localCorners;
        Vector3 pos = transform.localPosition;
        float left = GetAnchorEdge(leftAnchor, true, pos.x + c[0].x);
        float right = GetAnchorEdge(rightAnchor, true, pos.x + c[2].x);
        float bottom = GetAnchorEdge(bottomAnchor, false, pos.y + c[0].y);
        float top = GetAnchorEdge(topAnchor, false, pos.y + c[2].y);
        int w = Mathf.FloorToInt(right - left + 0.5f);
        int h = Mathf.FloorToInt(top - bottom + 0.5f);
        SetDimensions(w, h);
        Vector2 offset = pivotOffset;
        transform.localPosition = new Vector3(Mathf.Lerp(left, left + mWidth, offset.x), Mathf.Lerp(bottom, bottom + mHeight, offset.y), pos.z);
    }

    private Vector3 Offset(Pivot p)
    {
        Vector2 o = NGUIMath.GetPivotOffset(p);
        return new Vector3(o.x * mWidth, o.y * mHeight);
    }
}
