// Stand-in for NGUI's UIPanel: keeps the depth, alpha and clipping of a group of widgets; batches and draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;
    [SerializeField] private UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] private Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] private Vector2 mClipOffset = Vector2.zero;

    private readonly Vector3[] mCorners = new Vector3[4];

    public override float alpha
    {
        get => mAlpha;
        set => mAlpha = Mathf.Clamp01(value);
    }

    public int depth
    {
        get => mDepth;
        set => mDepth = value;
    }

    public UIDrawCall.Clipping clipping
    {
        get => mClipping;
        set => mClipping = value;
    }

    public bool hasClipping => mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask;

    /// <summary>Centre x, y and size z, w of the clipped area before the offset.</summary>
    public Vector4 baseClipRegion
    {
        get => mClipRange;
        set => mClipRange = value;
    }

    public Vector4 finalClipRegion => new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);

    public Vector2 clipSoftness
    {
        get => mClipSoftness;
        set => mClipSoftness = value;
    }

    public Vector2 clipOffset
    {
        get => mClipOffset;
        set => mClipOffset = value;
    }

    /// <summary>The clipped size when clipping, else the screen's.</summary>
    public float width => hasClipping ? mClipRange.z : Screen.width;
    public float height => hasClipping ? mClipRange.w : Screen.height;

    public override Vector3[] localCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - 0.5f * width, y0 = r.y - 0.5f * height;
            float x1 = x0 + width, y1 = y0 + height;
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
            var world = new Vector3[4];
            for (int i = 0; i < 4; i++)
                world[i] = transform.TransformPoint(local[i]);
            return world;
        }
    }

    /// <summary>Re-runs the anchors of every widget under this panel.</summary>
    public void ForceAnchoringRefresh()
    {
        UIRect[] rects = GetComponentsInChildren<UIRect>(true);
        for (int i = 0; i < rects.Length; i++)
            rects[i].ResetAndUpdateAnchors();
    }

    /// <summary>Marks every widget under this panel as changed.</summary>
    public void SetDirty()
    {
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
        for (int i = 0; i < widgets.Length; i++)
            widgets[i].SetDirty();
    }
}
