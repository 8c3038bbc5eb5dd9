// Stand-in for NGUI's UISpriteCollection: keeps many sprites of one atlas, each with its own place, size, colour and fill; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteCollection : UIBasicSprite
{
    /// <summary>One sprite of the collection.</summary>
    public class Sprite
    {
        public string spriteName;
        public UISpriteData sprite;
        public Vector2 pos;
        public float rot;
        public float width;
        public float height;
        public Color color;
        public Vector2 pivot;
        public Type type = Type.Simple;
        public Flip flip = Flip.Nothing;
        public float fillAmount = 1f;
        public FillDirection fillDirection = FillDirection.Horizontal;
        public bool fillInvert;
        public bool enabled = true;
    }

    [SerializeField] private Object mAtlas;

    /// <summary>The sprites by their key, kept in key order.</summary>
    public SortedDictionary<int, Sprite> mSprites = new SortedDictionary<int, Sprite>();

    public INGUIAtlas atlas
    {
        get => mAtlas as INGUIAtlas;
        set
        {
            if ((object)atlas == value)
                return;
            mAtlas = value as Object;
            mChanged = true;
        }
    }

    public override Texture mainTexture
    {
        get => atlas != null ? atlas.texture : null;
        set { if (atlas != null && atlas.spriteMaterial != null) atlas.spriteMaterial.mainTexture = value; }
    }

    /// <summary>Adds or replaces the sprite under this key; its atlas data is null when the atlas lacks the name.</summary>
    public void AddSprite(int id, string spriteName, Vector2 pos, float width, float height, Color color, Vector2 pivot = default, float rot = 0f, Type type = Type.Simple, Flip flip = Flip.Nothing, float fillAmount = 1f, FillDirection fillDir = FillDirection.Horizontal, bool fillInvert = false, bool enabled = true)
    {
        INGUIAtlas a = atlas;
        mSprites[id] = new Sprite
        {
            spriteName = spriteName,
            sprite = a != null ? a.GetSprite(spriteName) : null,
            pos = pos,
            rot = rot,
            width = width,
            height = height,
            color = color,
            pivot = pivot,
            type = type,
            flip = flip,
            fillAmount = fillAmount,
            fillDirection = fillDir,
            fillInvert = fillInvert,
            enabled = enabled
        };
        mChanged = true;
    }

    public Sprite GetSprite(int id)
    {
        return mSprites.TryGetValue(id, out Sprite s) ? s : null;
    }

    public bool RemoveSprite(int id)
    {
        if (!mSprites.Remove(id))
            return false;
        mChanged = true;
        return true;
    }

    public void Clear()
    {
        if (mSprites.Count == 0)
            return;
        mSprites.Clear();
        mChanged = true;
    }

    public bool SetActive(int id, bool visible)
    {
        if (!mSprites.TryGetValue(id, out Sprite s))
            return false;
        if (s.enabled != visible)
        {
            s.enabled = visible;
            mChanged = true;
        }
        return true;
    }

    public bool SetSize(int id, Vector2 size)
    {
        if (!mSprites.TryGetValue(id, out Sprite s))
            return false;
        s.width = size.x;
        s.height = size.y;
        mChanged = true;
        return true;
    }

    public bool SetColor(int id, Color color)
    {
        if (!mSprites.TryGetValue(id, out Sprite s))
            return false;
        s.color = color;
        mChanged = true;
        return true;
    }

    /// <summary>Moves, turns, sizes, tints and fills an existing sprite in one call.</summary>
    public bool SetProperties(int id, Vector2 pos, float rot, Vector2 size, Color color, float fillAmount, bool visible)
    {
        if (!mSprites.TryGetValue(id, out Sprite s))
            return false;
        s.pos = pos;
        s.rot = rot;
        s.width = size.x;
        s.height = size.y;
        s.color = color;
        s.fillAmount = fillAmount;
        s.enabled = visible;
        mChanged = true;
        return true;
    }
}
