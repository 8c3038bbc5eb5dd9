// Stand-in for NGUI's UITexture: keeps the texture, material and UV rectangle it shows; draws nothing.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] private Rect mRect = new Rect(0f, 0f, 1f, 1f);
    [SerializeField] private Texture mTexture;
    [SerializeField] private Material mMat;
    [SerializeField] private Vector4 mBorder = Vector4.zero;

    public override Texture mainTexture
    {
        get => mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null);
        set
        {
            if (mTexture == value)
                return;
            mTexture = value;
            mChanged = true;
        }
    }

    public override Material material
    {
        get => mMat;
        set
        {
            if (mMat == value)
                return;
            mMat = value;
            mChanged = true;
        }
    }

    public Rect uvRect
    {
        get => mRect;
        set
        {
            if (mRect == value)
                return;
            mRect = value;
            mChanged = true;
        }
    }

    /// <summary>
    /// Read-only here; NGUI's UITexture also has a setter that stores the border and marks the
    /// widget changed.
    /// </summary>
    public override Vector4 border => mBorder;

    /// <summary>Takes the size of the shown part of the texture.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        if (tex == null || (mType != Type.Simple && mType != Type.Filled))
            return;
        int w = Mathf.RoundToInt(tex.width * mRect.width);
        int h = Mathf.RoundToInt(tex.height * mRect.height);
        if ((w & 1) == 1) ++w;
        if ((h & 1) == 1) ++h;
        SetDimensions(w, h);
    }
}
