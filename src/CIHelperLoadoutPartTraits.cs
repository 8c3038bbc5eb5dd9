/*
 * Fills a pooled list of icon buttons with a part preset's visible equipment groups, giving each a
 * type hint, a description tooltip and a hue taken from the part rating, then hides unused blocks
 * and sizes the background to the count. SetFacing flips the icons and moves the tooltips for left
 * or right facing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// One trait block: the button that carries tooltip and tint, and its icon sprite.
/// </summary>
public class CIHelperLoadoutPartTrait : MonoBehaviour
{
    public CIButton button;
    public UISprite spriteIcon;
}

public class CIHelperLoadoutPartTraits : MonoBehaviour
{
    /// <summary>
    /// Blocks stack downward: block n sits at blockPositionBase minus n * blockSpacing on Y, so
    /// with the defaults the second block is at y -66.
    /// </summary>
    public Vector3 blockPositionBase = new Vector3(0f, -16f, 0f);
    public int blockSpacing = 50;
    /// <summary>
    /// Background height is blocksActive * blockSpacing plus this; two blocks give 2 * 50 + 28 =
    /// 128.
    /// </summary>
    public int blockBackgroundOffset = 28;
    public UISprite spriteBackground;
    public UISprite spriteBackgroundCorner;
    public UISprite spriteBackgroundTint;
    private StringBuilder sb = new StringBuilder();
    public List<CIHelperLoadoutPartTrait> blocks;

    public void Redraw(DataContainerPartPreset partPreset, int partRating, bool flipped)
    {
        int blocksActive = 0;

        var color = DataHelperStats.GetLoadoutColor(partRating);

        // A null preset or an empty key list draws no blocks, which hides the whole object below.
        if (partPreset != null && partPreset.groupFilterKeys != null && partPreset.groupFilterKeys.Count > 0)
        {
            foreach (var filterKey in partPreset.groupFilterKeys)
            {
                DataContainerEquipmentGroup filter = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(filterKey);
                // Only groups that exist, are visible as perks and have a name get a block; other
                // keys are skipped without using a slot.
                if (filter != null && filter.visibleAsPerk && !string.IsNullOrEmpty(filter.textName))
                {
                    // Stops at the first visible group that finds the pool full, so later groups
                    // are not examined.
                    if (!UtilityMath.IsValidIndex(blocksActive, blocks))
                    {
                        break;
                    }

                    var block = blocks[blocksActive];
                    block.gameObject.SetActive(true);
                    block.transform.localPosition = blockPositionBase - new Vector3(0f, blocksActive * blockSpacing, 0f);
                    blocksActive += 1;

                    string hint = null;
                    string type = filter.type;
                    // Types other than manufacturer, trait and category, null included, fall back
                    // to the feature hint.
                    if (type == "manufacturer")
                    {
                        hint = Txt.Get("ui_base", "inventory_info_part_manufacturer");
                    }
                    else if (type == "trait")
                    {
                        hint = Txt.Get("ui_base", "inventory_info_part_trait");
                    }
                    else if (type == "category")
                    {
                        hint = Txt.Get("ui_base", "inventory_info_part_category");
                    }
                    else
                    {
                        hint = Txt.Get("ui_base", "inventory_info_part_feature");
                    }

                    sb.Clear();
                    sb.Append("▼ [b]");
                    sb.Append(hint);
                    sb.Append("[/b]\n");
                    sb.Append(filter.textDesc);
                    block.button.tooltipHeader = filter.textName;
                    block.button.tooltipContent = sb.ToString();

                    // Every block gets the same hue, taken from the part rating rather than from
                    // the group.
                    block.button.OverrideHueSaturation(color);
                    // The small icon is preferred; the regular icon is used when the small one is
                    // null or empty.
                    string icon = !string.IsNullOrEmpty(filter.iconSmall) ? (filter.iconSmall) : (filter.icon);
                    block.spriteIcon.spriteName = icon;
                }
            }
        }

        if (blocksActive < blocks.Count)
        {
            for (int i = blocksActive; i < blocks.Count; i++)
            {
                blocks[i].gameObject.SetActive(false);
            }
        }

        bool hasBlocks = blocksActive > 0;
        this.gameObject.SetActive(hasBlocks);

        if (hasBlocks)
        {
            spriteBackground.height = blocksActive * blockSpacing + blockBackgroundOffset;
        }
    }

    public void SetFacing(bool facingRight)
    {
        var flip = facingRight ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;

        foreach (var a in blocks)
        {
            a.spriteIcon.flip = flip;
            // Right facing anchors tooltips top-left at x 48; left facing anchors them top-right
            // at x 48 and 32 lower.
            a.button.tooltipPivot = facingRight ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight;
            a.button.tooltipOffset = facingRight ? new Vector3(48f, 0f, 0f) : new Vector3(48f, -32f, 0f);
        }
    }
}
