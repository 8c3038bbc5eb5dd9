/*
 * A developer browser for the sprites of the atlas used by one UISprite. Arrow buttons step 1 or
 * 10 sprites and wrap around the list, and a clickable list of nearby names jumps straight to one
 * of them. RedrawSprite is the one refresh path: it checks the index, shows the chosen sprite at
 * no less than its native size, writes its atlas metrics and text embedding settings into a label,
 * rebuilds the list of 19 neighbouring names, and moves a highlight over the sprite's rectangle on
 * the atlas texture. The atlas is read again from the sprite on every step and redraw, since the
 * two atlas buttons can reload or reset it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

using PhantomBrigade.Data;
using PhantomBrigade.Combat;

public class CIViewInternalUITools : CIView
{
    public static CIViewInternalUITools ins;

    public UISprite sprite;
    public UILabel label;
    public UILabel labelCounter;
    public UILabel labelList;

    public CIButton buttonLeft1x;
    public CIButton buttonLeft10x;
    public CIButton buttonRight1x;
    public CIButton buttonRight10x;
    public CIButton buttonLoadTextures;
    public CIButton buttonResetAtlas;

    public UITexture textureAtlas;
    public UIWidget widgetAtlasHighlight;

    /// <summary>
    /// Zero-based index into the atlas sprite list; it is kept across exits and entries of the
    /// view.
    /// </summary>
    int spriteIndex = 0;
    StringBuilder sb = new StringBuilder();
    string spriteDescriptionLast = string.Empty;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();

        buttonLeft1x.callbackOnClick = new UICallback(OnSpriteNext, -1);
        buttonLeft10x.callbackOnClick = new UICallback(OnSpriteNext, -10);
        buttonRight1x.callbackOnClick = new UICallback(OnSpriteNext, 1);
        buttonRight10x.callbackOnClick = new UICallback(OnSpriteNext, 10);
        buttonLoadTextures.callbackOnClick = new UICallback(RebuildAtlas, false);
        buttonResetAtlas.callbackOnClick = new UICallback(RebuildAtlas, true);

        // Registers one link callback for each offset from -9 to 9, which is 19 links named
        // "shift_" plus the offset. RedrawSprite writes matching url tags with its own
        // listRangeDelta, so the two values must stay equal.
        const int listRangeDelta = 9;
        for(int shift = -listRangeDelta; shift < listRangeDelta + 1; shift ++)
        {
            LabelCallbackUtility.RegisterURLCallback(labelList, "shift_" + shift, new UICallback(OnSpriteNext, shift));
        }
    }

    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        // Redrawing on entry shows any atlas change that happened while the view was hidden.
        RedrawSprite();
    }

    private void RebuildAtlas(bool reset)
    {
        if(reset)
        {
            TextureManager.ResetUIAtlas();
        }
        else
        {
            TextureManager.Load();
        }
        RedrawSprite();
    }

    private void OnSpriteNext(int delta)
    {
        // Still need to refresh this in case it's changed by the game's texture manager
        INGUIAtlas atlas = sprite.atlas;
        int spriteCount = atlas.spriteList.Count;

        // The index wraps only once. For example, with 30 sprites, index 3 and delta -10 give -7
        // and then 23. A result still out of range after the single wrap is reset to 0 by
        // RedrawSprite.
        spriteIndex += delta;
        if (spriteIndex < 0)
        {
            spriteIndex += spriteCount;
        }
        else if (spriteIndex >= spriteCount)
        {
            spriteIndex -= spriteCount;
        }

        RedrawSprite();
    }

    private void RedrawSprite()
    {
        INGUIAtlas atlas = sprite.atlas;
        List<UISpriteData> spriteList = atlas.spriteList;

        // This covers an index left out of range, for example after the atlas was reloaded with
        // fewer sprites.
        if(!spriteIndex.IsValidIndex(spriteList))
        {
            spriteIndex = 0;
        }

        // Shown one-based, so the first sprite reads as 1 of the total.
        labelCounter.text = string.Format("{0}/{1}", spriteIndex + 1, spriteList.Count);

        UISpriteData sd = spriteList[spriteIndex];
        sprite.spriteName = sd.name;
        // The sprite is made pixel perfect first and then grown to at least the width and height
        // stored for it in the atlas.
        sprite.MakePixelPerfect();
        if (sprite.width < sd.width)
        {
            sprite.width = sd.width;
        }
        if (sprite.height < sd.height)
        {
            sprite.height = sd.height;
        }

        sb.Clear();
        // The bracketed tags are markup interpreted by the label, not literal text.
        sb.Append("[b]");
        sb.Append(sd.name);
        sb.Append("[/b]\n");
        sb.Append(sd.width);
        sb.Append("x");
        sb.Append(sd.height);

        sb.Append("\n\nAtlas");
        sb.Append("\n[aa]- Position: [ff]");
        sb.Append(sd.x);
        sb.Append(", ");
        sb.Append(sd.y);
        sb.Append("\n[aa]- Border: [ff]L");
        sb.Append(sd.borderLeft);
        sb.Append(", R");
        sb.Append(sd.borderRight);
        sb.Append(", T");
        sb.Append(sd.borderTop);
        sb.Append(", B");
        sb.Append(sd.borderBottom);
        sb.Append("\n[aa]- Padding: [ff]L");
        sb.Append(sd.paddingLeft);
        sb.Append(", R");
        sb.Append(sd.paddingRight);
        sb.Append(", T");
        sb.Append(sd.paddingTop);
        sb.Append(", B");
        sb.Append(sd.paddingBottom);

        sb.Append("\n\nText embedding");
        sb.Append("\n[aa]- Alias: [ff]");
        sb.Append(string.IsNullOrEmpty(sd.symbolKeyOverride) ? "-" : sd.symbolKeyOverride);
        sb.Append("\n[aa]- Colored: [ff]");
        sb.Append(sd.symbolColored);
        sb.Append("\n[aa]- Pixel perfect: [ff]");
        sb.Append(sd.symbolPixelPerfect);
        sb.Append("\n[aa]- Advance offset: [ff]");
        sb.Append(sd.symbolAdvanceOffset);
        sb.Append("\n[aa]- Position offset: [ff]");
        sb.Append(sd.symbolPositionOffset.x);
        sb.Append(", ");
        sb.Append(sd.symbolPositionOffset.y);

        spriteDescriptionLast = sb.ToString();
        label.text = spriteDescriptionLast;
        

        sb.Clear();
        sb.Append("[aa]");
        const int listRangeDelta = 9;
        int spriteCount = spriteList.Count;
        bool listSeparatorAdded = false;
        // Every list entry wraps on its own around the current index. For example, with 100
        // sprites and index 2, shift -9 gives -7, which wraps to 93.
        for (int shift = -listRangeDelta; shift < listRangeDelta + 1; shift++)
        {
            int indexCurrent = shift + spriteIndex;
            if (indexCurrent < 0)
            {
                indexCurrent += spriteCount;
            }
            else if (indexCurrent >= spriteCount)
            {
                indexCurrent -= spriteCount;
            }
            // A newline goes before every entry except the first.
            if (!listSeparatorAdded)
            {
                listSeparatorAdded = true;
            }
            else
            {
                sb.Append("\n");
            }

            UISpriteData sdCurrent = spriteList[indexCurrent];
            // The current sprite is shown in bold without a link. Every other entry links to its
            // shift, so clicking it calls OnSpriteNext with that offset and moves the selection
            // onto it.
            bool isCurrent = indexCurrent == spriteIndex;
            if (isCurrent)
            {
                sb.Append("[b][ff]");
            }
            else
            {
                sb.Append("[url=shift_");
                sb.Append(shift);
                sb.Append("]");
            }
            sb.Append(sdCurrent.name);
            if (isCurrent)
            {
                sb.Append("[/b][aa]");
            }
            else
            {
                sb.Append("[/url]");
            }
        }
        sb.Append("[ff]");
        labelList.text = sb.ToString();

        // Reset atlas texture
        if (textureAtlas.mainTexture != atlas.texture)
        {
            // The texture is only replaced, and its size refitted, when the atlas texture differs
            // from the one already shown.
            textureAtlas.mainTexture = atlas.texture;
            textureAtlas.MakePixelPerfect();
        }

        // The highlight is placed at the sprite's pixel position in the atlas, with y negated
        // because atlas rows count downward while local y counts upward.
        widgetAtlasHighlight.transform.localPosition = new Vector3(sd.x, -sd.y, 0f);
        widgetAtlasHighlight.width = sd.width;
        widgetAtlasHighlight.height = sd.height;
    }

    /// <summary>
    /// Shows a popup at the mouse and writes the last built sprite description to the log.
    /// </summary>
    private void LogLastDescription()
    {
        CIViewSharedPopups.AddPopupOnMouse("center_contract");
        Debug.Log(spriteDescriptionLast);
    }
}
