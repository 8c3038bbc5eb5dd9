/*
 * Redraws a vertical stack of pooled UI blocks, one for each hardpoint-and-equipment pair in the
 * given dictionary. Each drawn block gets its labels, icon, filled or empty widgets, lock frame,
 * quality tint, click callback and a composed tooltip. Pool blocks past the dictionary's size are
 * hidden, the whole object is hidden when no block is used, and the background height grows with
 * the block count. Redraw places blocks along Y and SetFacing mirrors them along X through pivots,
 * flips and offsets, so neither call overwrites the other's placement. One StringBuilder is shared
 * and cleared for each block's tooltip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using UnityEngine;

public class CIHelperLoadoutPartSubsystems : MonoBehaviour
{
    /// <summary>
    /// Only the y component is read: block n sits at blockPositionBase.y + n * blockSpacing, so
    /// with y 0 and spacing 64 the third block (n = 2) lands at 128.
    /// </summary>
    public Vector3 blockPositionBase;
    public int blockSpacing = 64;
    /// <summary>
    /// Added once to the stacked block height for the background; three blocks at the default
    /// spacing give 3 * 64 + 16 = 208.
    /// </summary>
    public int blockBackgroundOffset = 16;
    public UISprite spriteBackground;
    private StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Fixed pool of blocks reused in order; entries beyond the pool's size are not drawn, and
    /// blocks beyond the entry count are hidden.
    /// </summary>
    public List<CIHelperLoadoutPartSubsystem> subsystemBlocks;

    private bool facingRightLast;

    /// <summary>
    /// Blocks are assigned in the dictionary's enumeration order; hover makes every drawn button
    /// unavailable, and workshopMode lets hardpoints flagged workshopObscured hide their
    /// subsystem's name and stats.
    /// </summary>
    public void Redraw(Dictionary<DataContainerSubsystemHardpoint, EquipmentEntity> subsystems, bool hover, bool flipped, bool workshopMode)
    {
        int blocksActive = 0;
        foreach (KeyValuePair<DataContainerSubsystemHardpoint, EquipmentEntity> p in subsystems)
        {
            // When the pool runs out, the loop keeps enumerating but draws nothing more, and
            // blocksActive stops at the pool size.
            if (UtilityMath.IsValidIndex(blocksActive, subsystemBlocks))
            {
                var subsystemHardpoint = p.Key;
                bool obscured = workshopMode && subsystemHardpoint.workshopObscured;

                var scriptBlock = subsystemBlocks[blocksActive];
                scriptBlock.gameObject.SetActive(true);
                // Y uses the block's index among drawn blocks, read before the increment, so the
                // first block sits exactly at the base.
                UtilityTransform.SetPositionLocalY(scriptBlock.transform, blockPositionBase.y + blocksActive * blockSpacing);
                blocksActive += 1;

                var buttonBlock = scriptBlock.button;
                buttonBlock.available = !hover;

                scriptBlock.labelHardpoint.text = subsystemHardpoint.textName;

                var equipment = p.Value;
                // A null equipment value marks an empty hardpoint: filled widgets are hidden,
                // empty widgets shown, the frame made transparent and the icon dimmed to 0.4 grey
                // instead of 0.8.
                bool hasSubsystem = equipment != null;

                foreach (var a in scriptBlock.widgetsFilled)
                {
                    a.gameObject.SetActive(hasSubsystem);
                }

                foreach (var widgetEmpty in scriptBlock.widgetsEmpty)
                {
                    widgetEmpty.gameObject.SetActive(!hasSubsystem);
                }

                // A hardpoint that is not editable counts as fused even when empty, so it shows
                // the lock frame whatever it holds.
                bool isFused = !subsystemHardpoint.editable || (equipment != null && equipment.isFused);
                scriptBlock.spriteFrameLock.gameObject.SetActive(isFused);

                scriptBlock.spriteFrameHardpoint.spriteName = isFused ? "s_background_frame2_st" : "s_background_frame1_st";
                scriptBlock.spriteFrame.alpha = hasSubsystem ? 1f : 0f;
                scriptBlock.spriteIcon.color = hasSubsystem ? new Color(0.8f, 0.8f, 0.8f, 1f) : new Color(0.4f, 0.4f, 0.4f, 1f);
                scriptBlock.spriteIcon.spriteName = subsystemHardpoint.icon;

                // Blocks are reused across redraws and may now stand for another hardpoint, so an
                // existing callback keeps its handler but gets this hardpoint's key as its
                // argument; only a block's first draw creates the callback.
                if (buttonBlock.callbackOnClick == null)
                {
                    buttonBlock.callbackOnClick = new UICallback(CIViewBaseLoadout.ins.OnHardpointSelected, subsystemHardpoint.key);
                }
                else
                {
                    buttonBlock.callbackOnClick.argumentObject = subsystemHardpoint.key;
                }

                // The builder is shared, so without this clear each tooltip would carry the
                // previous block's text.
                sb.Clear();

                if (hasSubsystem)
                {
                    // Unrated equipment counts as quality 1. Quality 3 or more picks the third
                    // button background, 2 the second, and anything else, including 0 or negative
                    // ratings, the first; the same quality also chooses the hue tint.
                    int quality = equipment.hasRating ? equipment.rating.i : 1;
                    var color = DataHelperStats.GetLoadoutColor(quality);
                    buttonBlock.OverrideHueSaturation(color);

                    string imageBackground;
                    if (quality >= 3)
                    {
                        imageBackground = "s_background_button3_st";
                    }
                    else if (quality == 2)
                    {
                        imageBackground = "s_background_button2_st";
                    }
                    else
                    {
                        imageBackground = "s_background_button1_st";
                    }
                    scriptBlock.spriteFrame.spriteName = imageBackground;

                    var linker = equipment.dataLinkSubsystem;
                    var subsystem = linker.data;
                    string subsystemName = subsystem.textNameProcessed?.s;
                    string subsystemDesc = subsystem.textDescProcessed?.s;
                    // Obscured subsystems show "?" as their name and a localized obscured note in
                    // place of stats and description.
                    if (obscured)
                    {
                        subsystemName = "?";
                    }
                    scriptBlock.labelName.text = subsystemName;

                    if (!obscured)
                    {
                        int statCount = 0;
                        bool modifierInside = false;

                        // Stats are listed in the dictionary's order. A stat is skipped when
                        // RoughlyEqual reports its value as zero, when it has no stat entry, or
                        // when that entry is not exposed per subsystem. The shown number is the
                        // final computed value times the entry's uiMultiplier.
                        foreach (var a in subsystem.statsProcessed)
                        {
                            string statName = a.Key;
                            var stat = a.Value;
                            // Target mode 0 is a plain value; non-zero modes are modifiers,
                            // formatted by mode below, that may also name the socket they target.
                            bool statIsModifier = stat.targetMode != 0;

                            if (UtilityMath.RoughlyEqual(stat.value, 0f))
                            {
                                continue;
                            }

                            var statInfo = DataMultiLinker<DataContainerUnitStat>.GetEntry(statName, true);
                            if (statInfo == null || !statInfo.exposedPerSubsystem)
                            {
                                continue;
                            }

                            float number = DataHelperStats.GetFinalStatForSubsystem(statName, equipment, out var bonusSource, -1, null, 1f);
                            number *= statInfo.uiMultiplier;

                            if (modifierInside)
                            {
                                modifierInside = false;
                            }

                            if (modifierInside && !statIsModifier)
                            {
                                sb.Append($"\n");
                            }

                            string description = statInfo.textName;
                            // Damage stats get the localized damage-type hint and a colon prefixed
                            // to their name.
                            if (statInfo.flags != null && statInfo.flags.isDamage)
                            {
                                description = Txt.Get("ui_base", "inventory_info_hint_damage_type") + ": " + description;
                            }

                            // Each stat after the first starts on a new line. A plain stat prints
                            // its value to at most two decimals, then a separator and the name;
                            // 12.5 gives "12.5" and 3.0 gives "3".
                            if (!statIsModifier)
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append("\n");
                                }

                                string modifierString = number.ToString("0.##");
                                sb.Append($"{modifierString} [aa]—[ff] {description}");
                            }
                            else
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append("\n");
                                }

                                int targetMode = stat.targetMode;

                                // Mode 1 shows a rounded percentage with an explicit plus only for
                                // positive values: 0.15 gives "+15%", while -0.2 gives "-20%" with
                                // the minus coming from the number itself.
                                if (targetMode == 1)
                                {
                                    if (number > 0)
                                    {
                                        sb.Append("+");
                                    }

                                    var number100 = Mathf.RoundToInt(number * 100f);
                                    string modifierString = number100.ToString();
                                    sb.Append(modifierString + "% [aa]—[ff] " + description);
                                }
                                else if (targetMode == 2)
                                {
                                    string modifierString = number.ToString("0.##");
                                    sb.Append("×" + modifierString + "% [aa]—[ff] " + description);
                                }
                                else if (targetMode == 3)
                                {
                                    string modifierString = number.ToString("0.##");
                                    sb.Append(modifierString + " [aa]—[ff] " + description);
                                }

                                // When the modifier's targetSocket resolves to a socket entry, an
                                // indented line with the socket's name follows the modifier line.
                                var subsystemStat = subsystem.statsProcessed[statName];
                                var socket = DataMultiLinker<DataContainerPartSocket>.GetEntry(subsystemStat.targetSocket);

                                var hardpoint = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(subsystemStat.targetSocket);
                                if (socket != null)
                                {
                                    modifierInside = true;
                                    sb.Append("\n[aa]└[ff] " + socket.textName);
                                }
                            }

                            statCount += 1;
                        }

                        // The subsystem description follows the stat lines after a blank line, but
                        // only when it is not empty.
                        if (!string.IsNullOrEmpty(subsystemDesc))
                        {
                            sb.Append("\n\n");
                            sb.Append(subsystemDesc);
                        }
                    }
                    else
                    {
                        sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_obscured"));
                    }

                    // Every filled hardpoint ends its tooltip with a blank line and either a fused
                    // or a customizable note, chosen by the same isFused that drives the lock
                    // frame.
                    sb.Append("\n\n");
                    if (isFused)
                    {
                        sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_fused_name"));
                        sb.Append("[aa]: ");
                        sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_fused_desc"));
                        sb.Append("[ff]");
                    }
                    else
                    {
                        sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_customizable_name"));
                        sb.Append("[aa]: ");
                        sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_customizable_desc"));
                        sb.Append("[ff]");
                    }
                }
                else
                {
                    // Empty hardpoints take the first button background, the empty-hardpoint hue,
                    // a dash as their name and a localized missing-subsystem note.
                    scriptBlock.spriteFrame.spriteName = "s_background_button1_st";
                    var color = DataHelperUI.GetColor("loadout_empty_hardpoint");
                    buttonBlock.OverrideHueSaturation(color);

                    scriptBlock.labelName.text = "—";

                    sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_missing_name"));
                    sb.Append("[aa]: ");
                    sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_missing_desc"));
                    sb.Append("[ff]");
                }

                // The hardpoint's own description, when present, is appended last for both filled
                // and empty blocks.
                if (!string.IsNullOrEmpty(subsystemHardpoint.textDesc))
                {
                    sb.Append("\n\n");
                    sb.Append(subsystemHardpoint.textName);
                    sb.Append("[aa]: ");
                    sb.Append(subsystemHardpoint.textDesc);
                    sb.Append("[ff]");
                }

                buttonBlock.tooltipContent = sb.ToString();
            }
        }

        // Hides pool blocks left over from an earlier redraw that had more entries.
        if (blocksActive < subsystemBlocks.Count)
        {
            for (int i = blocksActive; i < subsystemBlocks.Count; i++)
            {
                subsystemBlocks[i].gameObject.SetActive(false);
            }
        }

        // With no drawn blocks the whole group is hidden and the background height is left as it
        // was.
        bool hasBlocks = blocksActive > 0;
        this.gameObject.SetActive(hasBlocks);

        if (hasBlocks)
        {
            spriteBackground.height = blocksActive * blockSpacing + blockBackgroundOffset;
        }
    }

    /// <summary>
    /// Mirrors the pooled blocks for left or right facing. The background flips through a negative
    /// X scale, while blocks keep their scale and instead switch pivots from top-left to top-right,
    /// flip sprites and negate X offsets: a button at x 4 moves to -4 and text at 48 moves to -48.
    /// The lock offset is set per side, -9 or -13, rather than negated. Tooltip pivots switch
    /// between bottom-left and bottom-right.
    /// </summary>
    public void SetFacing(bool facingRight)
    {
        facingRightLast = facingRight;

        var targetScale = new Vector3(facingRight ? 1f : -1f, 1f, 1f);
        var pivot = facingRight ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight;
        var flip = facingRight ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
        spriteBackground.transform.localScale = targetScale;

        var pivotInside = facingRight ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight;
        float xButton = facingRight ? 4f : -4f;
        float xIconInside = facingRight ? 24f : -24f;

        var flipSpot1 = facingRight ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;

        float xLock = facingRight ? -9f : -13f;

        var pivotFrameHardpoint = pivotInside;
        var flipFrameHardpoint = flipSpot1;
        float xFrameHardpoint = facingRight ? -4f : 4f;

        var pivotFrame = pivotInside;
        var flipFrame = flipSpot1;
        float xFrame = facingRight ? -2f : 2f;

        var pivotFill = pivotInside;
        // The fill sprite stays at x 0 on both sides and changes only its pivot.
        float xFill = 0f;

        var pivotText = pivotInside;
        float xText = facingRight ? 48f : -48f;

        // Hidden pool blocks are updated too, so blocks shown by a later Redraw already face the
        // right way.
        foreach (var a in subsystemBlocks)
        {
            a.button.widget.pivot = pivotInside;
            UtilityTransform.SetPositionLocalX(a.transform, xButton);

            UtilityTransform.SetPositionLocalX(a.spriteIcon.transform, xIconInside);
            a.spriteIcon.flip = flip;

            UtilityTransform.SetPositionLocalX(a.spriteFrameLock.transform, xLock);

            a.spriteFrameHardpoint.pivot = pivotFrameHardpoint;
            a.spriteFrameHardpoint.flip = flipFrameHardpoint;
            UtilityTransform.SetPositionLocalX(a.spriteFrameHardpoint.transform, xFrameHardpoint);

            a.spriteFrame.pivot = pivotFrame;
            a.spriteFrame.flip = flipFrame;
            UtilityTransform.SetPositionLocalX(a.spriteFrame.transform, xFrame);

            a.spriteFill.pivot = pivotFill;
            UtilityTransform.SetPositionLocalX(a.spriteFill.transform, xFill);

            a.labelName.pivot = pivotText;
            UtilityTransform.SetPositionLocalX(a.labelName.transform, xText);

            a.labelHardpoint.pivot = pivotText;
            UtilityTransform.SetPositionLocalX(a.labelHardpoint.transform, xText);

            a.button.tooltipPivot = facingRight ? UIWidget.Pivot.BottomLeft : UIWidget.Pivot.BottomRight;
        }
    }
}
