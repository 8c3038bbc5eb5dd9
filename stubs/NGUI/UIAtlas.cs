// Stand-in for NGUI's sprite atlases (INGUIAtlas, UIAtlas, UISpriteData): keeps the sprite list and finds sprites by name; draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface INGUIAtlas
{
    Material spriteMaterial { get; set; }
    Texture texture { get; }
    List<UISpriteData> spriteList { get; set; }
    float pixelSize { get; set; }
    UISpriteData GetSprite(string name);
}

/// <summary>One sprite's rectangle in the atlas texture (y counts down from the top), its slice borders and padding.</summary>
[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
    public int paddingLeft;
    public int paddingRight;
    public int paddingTop;
    public int paddingBottom;

    /// <summary>How the sprite shows when embedded in label text as a symbol.</summary>
    public string symbolKeyOverride;
    public bool symbolColored;
    public bool symbolPixelPerfect;
    public int symbolAdvanceOffset;
    public Vector2 symbolPositionOffset;

    public bool hasBorder => (borderLeft | borderRight | borderTop | borderBottom) != 0;
    public bool hasPadding => (paddingLeft | paddingRight | paddingTop | paddingBottom) != 0;
}

public class UIAtlas : MonoBehaviour, INGUIAtlas
{
    [SerializeField] private Material material;
    [SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] private float mPixelSize = 1f;

    [NonSerialized] private Dictionary<string, int> mSpriteIndices;

    public Material spriteMaterial
    {
        get => material;
        set => material = value;
    }

    public Texture texture => material != null ? material.mainTexture : null;

    public List<UISpriteData> spriteList
    {
        get => mSprites;
        set
        {
            mSprites = value ?? new List<UISpriteData>();
            mSpriteIndices = null;
        }
    }

    public float pixelSize
    {
        get => mPixelSize;
        set => mPixelSize = Mathf.Clamp(value, 0.25f, 4f);
    }

    /// <summary>The sprite with this name, or null; the name index is rebuilt when the list changes size.</summary>
    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        if (mSpriteIndices == null || mSpriteIndices.Count != mSprites.Count)
        {
            mSpriteIndices = new Dictionary<string, int>(mSprites.Count);
            for (int i = 0; i < mSprites.Count; i++)
            {
                if (mSprites[i] != null && mSprites[i].name != null)
                    mSpriteIndices[mSprites[i].name] = i;
            }
        }
        if (mSpriteIndices.TryGetValue(name, out int index) && index < mSprites.Count && mSprites[index] != null && mSprites[index].name == name)
            return mSprites[index];
        // The list was edited in place: look it up the slow way and forget the stale index.
        mSpriteIndices = null;
        for (int i = 0; i < mSprites.Count; i++)
        {
            if (mSprites[i] != null && mSprites[i].name == name)
                return mSprites[i];
        }
        return null;
    }
}
