// Stand-in for NGUI's UISprite: keeps the atlas and sprite name and looks the sprite up for its size; draws nothing.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] private Object mAtlas;
    [SerializeField] private string mSpriteName;

    /// <summary>The sprite last looked up by name; cleared whenever the atlas or name changes.</summary>
    [System.NonSerialized] protected UISpriteData mSprite;

    public INGUIAtlas atlas
    {
        get => mAtlas as INGUIAtlas;
        set
        {
            if ((object)atlas == value)
                return;
            mAtlas = value as Object;
            mSprite = null;
            mChanged = true;
        }
    }

    public string spriteName
    {
        get => mSpriteName;
        set
        {
            if (mSpriteName == value)
                return;
            mSpriteName = value;
            mSprite = null;
            mChanged = true;
        }
    }

    public bool isValid => GetAtlasSprite() != null;

    public UISpriteData GetAtlasSprite()
    {
        if (mSprite == null && atlas != null && !string.IsNullOrEmpty(mSpriteName))
            mSprite = atlas.GetSprite(mSpriteName);
        return mSprite;
    }

    public override Texture mainTexture
    {
        get => atlas != null ? atlas.texture : null;
        set { if (atlas != null && atlas.spriteMaterial != null) atlas.spriteMaterial.mainTexture = value; }
    }

    public override Vector4 border
    {
        get
        {
            UISpriteData sp = GetAtlasSprite();
            return sp != null ? new Vector4(sp.borderLeft, sp.borderBottom, sp.borderRight, sp.borderTop) : Vector4.zero;
        }
    }

    public override float pixelSize => atlas != null ? atlas.pixelSize : 1f;

    /// <summary>Simple and filled sprites take the sprite's own size, padding included.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mType != Type.Simple && mType != Type.Filled)
            return;
        UISpriteData sp = GetAtlasSprite();
        if (sp == null)
            return;
        float size = pixelSize;
        int w = Mathf.RoundToInt(size * (sp.width + sp.paddingLeft + sp.paddingRight));
        int h = Mathf.RoundToInt(size * (sp.height + sp.paddingTop + sp.paddingBottom));
        if ((w & 1) == 1) ++w;
        if ((h & 1) == 1) ++h;
        SetDimensions(w, h);
    }
}
