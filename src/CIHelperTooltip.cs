/*
 * Shows one shared tooltip panel at a world position. It sizes a background, a gradient and a
 * shadow sprite around a header label, a content label or both. Awake stores the component in the
 * static ins field, and every static entry point does nothing while ins is null.
 * OnTooltipHoverStart records the header and content it shows. It re-anchors the sprites only when
 * switching between the header-only and header-plus-content layouts, and it recomputes the sprite
 * margins from the pivot on every call. OnTooltipHoverEnd hides the panel only when its text
 * matches the recorded text, and both end paths clear that record through
 * OnTooltipHoverEndFinalize.
 */
using System;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using UnityEngine;

/// <summary>
/// Singleton class that handles setup and transitions of tooltips for interface elements (e.g. color strip toggle).
/// </summary>

public class CIHelperTooltip : MonoBehaviour
{
    public static CIHelperTooltip ins;
    public UIHideable hideable;

    public UILabel labelContent;
    public UILabel labelHeader;
    public UISprite spriteBackground;
    public UISprite spriteBackgroundGradient;
    public UISprite spriteShadow;

    public Color colorGradientDefault;

    /// <summary>
    /// Text of the tooltip currently shown. OnTooltipHoverStart compares against it to skip repeat
    /// calls, and OnTooltipHoverEnd compares against it to ignore end calls meant for other text.
    /// </summary>
    private string lastHeader;
    private string lastContent;

    /// <summary>
    /// Extra top margin added to all three sprites when a header sits above the content.
    /// </summary>
    public int offsetHeaderTop = 28;
    /// <summary>
    /// In each offsets pair, x is the margin applied on every call and y is an extra margin added
    /// only on the sides the pivot points to.
    /// </summary>
    public Vector2Int offsetsBaseTop = new Vector2Int(24, 12);
    public Vector2Int offsetsBaseBottom = new Vector2Int(24, 12);
    public Vector2Int offsetsBaseLeft = new Vector2Int(32, 12);
    public Vector2Int offsetsBaseRight = new Vector2Int(32, 12);
    public Vector2Int offsetsGradientTop = new Vector2Int(16, 12);
    public Vector2Int offsetsGradientBottom = new Vector2Int(16, 12);
    public Vector2Int offsetsGradientLeft = new Vector2Int(24, 12);
    public Vector2Int offsetsGradientRight = new Vector2Int(24, 12);

    /// <summary>
    /// Language-dependent base sizes, replaced by ApplyLanguageSettings; the content label starts
    /// from these on each show.
    /// </summary>
    private int sizeHeaderBase = 16;
    private int sizeContentBase = 12;
    private int spacingXHeaderBase = 2;
    private int spacingYContentBase = 2;

    private const string markupTagColor = "[col=";
    private const string markupTagEnd = "]";

    /// <summary>
    /// This class only ever sets it to -1, so the lastID conditions in the start and end checks
    /// always pass and the text comparison decides.
    /// </summary>
    private int lastID = -1;
    private int labelWidthLast = 256;
    private UIWidget.Pivot pivotLast = UIWidget.Pivot.BottomLeft;
    private int sizeHeaderLast = 16;

    /// <summary>
    /// True while the header-only anchors are in place. It starts false, so the first content
    /// tooltip keeps whatever anchoring existed before it, from the scene or from
    /// ApplyLanguageSettings.
    /// </summary>
    private bool headerExclusiveLast = false;

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// Reapply language-based values such as font size
    /// </summary>
    public static void ApplyLanguageSettings(int sizeHeader, int sizeContent, int spacingXHeader)
    {
        // Returns in edit mode as well as when there is no instance, so the stored bases and label
        // sizes change only during play.
        if (!Application.isPlaying || ins == null)
            return;

        ins.sizeHeaderBase = sizeHeader;
        ins.sizeContentBase = sizeContent;
        ins.spacingXHeaderBase = spacingXHeader;

        ins.labelHeader.fontSize = sizeHeader;
        ins.labelContent.fontSize = sizeContent;
        ins.labelHeader.spacingX = spacingXHeader;

        // Folds the new header size into one margin as 24 + sizeHeader (40 for size 16), so larger
        // header text gets more room above the content.
        VPHelper.CheckAnchoring(ins.spriteBackground, ins.labelContent, -24f, 24f, 24 + sizeHeader, -12f);
        VPHelper.CheckAnchoring(ins.spriteBackgroundGradient, ins.labelContent, -24f, 24f, 24 + sizeHeader, -12f);
        VPHelper.CheckAnchoring(ins.labelHeader, ins.labelContent, 0f, 0f, 12 + sizeHeader, 12f, 0f, 1f, 1f, 1f);
        ins.labelHeader.overflowMethod = UILabel.Overflow.ShrinkContent;
    }

    /// <summary>
    /// Setup and activate tooltip
    /// </summary>
    /// <param name="position">World-space position. This is usually the position of the cursor when the tooltip was activated.</param>
    /// <param name="labelWidth">Width of the tooltip (how much individual lines of text can go before word-wrap hits)</param>
    /// <param name="delayUsed">If true, tooltip animation gets extra movement offset. Keep it off if not needed for immediate feedback.</param>
    public static void OnTooltipHoverStart
    (
        string header, string content, Vector3 position,
        UIWidget.Pivot pivot, Color? color = null, int labelWidth = 256, bool delayUsed = false, bool large = false
    )
    {
        if (ins == null)
            return;

        // Returns early when asked to show exactly the text already recorded, so repeated calls
        // for the same text leave the panel and its layout untouched.
        if (ins.lastID == -1 && string.Equals(header, ins.lastHeader) && string.Equals(content, ins.lastContent))
            return;

        bool headerPresent = !string.IsNullOrEmpty(header);
        bool contentPresent = !string.IsNullOrEmpty(content);

        // When both strings are null or empty there is nothing to show, and the previous tooltip
        // and its record stay as they are.
        if (!headerPresent && !contentPresent)
            return;

        bool headerOnly = headerPresent && !contentPresent;

        // Header-only tooltips always lay out from the top left, whatever pivot the caller passed.
        if (headerOnly)
        {
            pivot = UIWidget.Pivot.TopLeft;
        }

        // Pivots missing from the UI data table fall back to BottomLeft, which the next line then
        // reads from the table.
        if (!DataLinker<DataContainerUI>.data.tooltipPivotOffsets.ContainsKey(pivot))
            pivot = UIWidget.Pivot.BottomLeft;

        bool tooltipHasHeader = !string.IsNullOrEmpty(header);
        Vector2 offset = DataLinker<DataContainerUI>.data.tooltipPivotOffsets[pivot];
        // Adds 28 to the offset's y for TopRight, and for TopLeft when there is no header. A
        // header-only TopLeft tooltip is not shifted, and the header-only layout ignores this
        // offset anyway.
        if ((!tooltipHasHeader && pivot == UIWidget.Pivot.TopLeft) || pivot == UIWidget.Pivot.TopRight)
        {
            offset.y += 28f;
        }

        int fontSizeContent = ins.sizeContentBase;
        int spacingYContent = ins.spacingYContentBase;

        // Large tooltips use a content font 4 points bigger with no extra line spacing; for
        // example, a base of 12 becomes 16.
        if (large)
        {
            fontSizeContent += 4;
            spacingYContent = 0;
        }

        ins.labelContent.fontSize = fontSizeContent;
        ins.labelContent.spacingY = spacingYContent;

        // Records the request before layout so OnTooltipHoverEnd can match against it.
        ins.labelWidthLast = labelWidth;
        ins.pivotLast = pivot;
        ins.lastID = -1;
        ins.lastHeader = header;
        ins.lastContent = content;

        // Anchors are rebuilt only on a switch between the two layouts, because the margin steps
        // below only adjust absolute values on top of these anchors.
        if (ins.headerExclusiveLast != headerOnly)
        {
            ins.headerExclusiveLast = headerOnly;
            
            // Update anchors to match the tooltip look

            if (headerOnly)
            {
                // In header-only mode the header is detached from the content label and resizes
                // freely, and every sprite is anchored around the header instead.
                VPHelper.CheckAnchoring(ins.labelHeader, null);
                ins.labelHeader.overflowMethod = UILabel.Overflow.ResizeFreely;

                VPHelper.CheckAnchoring(ins.spriteBackground, ins.labelHeader, -40f - 4f, 24f + 8f, 36f + 4f, -16f - 8f);
                VPHelper.CheckAnchoring(ins.spriteBackgroundGradient, ins.labelHeader, -36f, 24f, 32f, -16f);
                VPHelper.CheckAnchoring(ins.spriteShadow, ins.labelHeader, -40f, 40f, 40f, -40f);
            }
            else
            {
                // Header room here comes from sizeHeaderLast, not from the language base size.
                VPHelper.CheckAnchoring(ins.labelHeader, ins.labelContent, 0f, 0f, 12 + ins.sizeHeaderLast, 12f, 0f, 1f, 1f, 1f);
                ins.labelHeader.overflowMethod = UILabel.Overflow.ShrinkContent;

                VPHelper.CheckAnchoring(ins.spriteBackground, ins.labelContent, -24f, 24f, 24 + ins.sizeHeaderLast, -12f);
                VPHelper.CheckAnchoring(ins.spriteBackgroundGradient, ins.labelContent, -24f, 24f, 24 + ins.sizeHeaderLast, -12f);
                VPHelper.CheckAnchoring(ins.spriteShadow, ins.labelContent, -56f, 56f, 76f, -48f);
            }
        }

        // Whichever label drives the layout takes the pivot: the header at a fixed local offset in
        // header-only mode, otherwise the content label at the table offset.
        if (headerOnly)
        {
            ins.labelHeader.pivot = pivot;
            ins.labelHeader.transform.localPosition = new Vector3(24f, 0f);
        }
        else
        {
            ins.labelContent.pivot = pivot;
            ins.labelContent.transform.localPosition = offset;
        }

        // Hidden labels keep their old text, and the content width is set only when there is
        // content.
        ins.labelHeader.gameObject.SetActive(headerPresent);
        if (headerPresent)
            ins.labelHeader.text = header;

        ins.labelContent.gameObject.SetActive(contentPresent);
        if (contentPresent)
        {
            ins.labelContent.text = content;
            ins.labelContent.width = labelWidth;
        }

        // Every margin is reset to its x value first, because the += and -= steps below would
        // otherwise pile up across calls.
        if (!headerOnly)
        {
            // Reset positions/scales/flips

            ins.spriteShadow.topAnchor.absolute = 48;
            ins.spriteBackground.topAnchor.absolute = ins.offsetsBaseTop.x;
            ins.spriteBackground.bottomAnchor.absolute = -ins.offsetsBaseBottom.x;
            ins.spriteBackground.leftAnchor.absolute = -ins.offsetsBaseLeft.x;
            ins.spriteBackground.rightAnchor.absolute = ins.offsetsBaseRight.x;
            ins.spriteBackgroundGradient.topAnchor.absolute = ins.offsetsGradientTop.x;
            ins.spriteBackgroundGradient.bottomAnchor.absolute = -ins.offsetsGradientBottom.x;
            ins.spriteBackgroundGradient.leftAnchor.absolute = -ins.offsetsGradientLeft.x;
            ins.spriteBackgroundGradient.rightAnchor.absolute = ins.offsetsGradientRight.x;

            // The flip starts as none and only left or right pivots change it, so Top, Bottom and
            // Center keep an unflipped background.
            UIBasicSprite.Flip flip = UIBasicSprite.Flip.Nothing;
            bool moveTop =
                pivot == UIWidget.Pivot.Top ||
                pivot == UIWidget.Pivot.TopLeft ||
                pivot == UIWidget.Pivot.TopRight;

            bool moveBottom =
                pivot == UIWidget.Pivot.Bottom ||
                pivot == UIWidget.Pivot.BottomLeft ||
                pivot == UIWidget.Pivot.BottomRight;

            bool moveLeft =
                pivot == UIWidget.Pivot.Left ||
                pivot == UIWidget.Pivot.BottomLeft ||
                pivot == UIWidget.Pivot.TopLeft;

            bool moveRight =
                pivot == UIWidget.Pivot.Right ||
                pivot == UIWidget.Pivot.BottomRight ||
                pivot == UIWidget.Pivot.TopRight;

            // Example without a header, using the defaults: BottomLeft gives background top 24,
            // bottom -36, left -44, right 32 and no flip; TopRight gives top 36, bottom -24, left
            // -32, right 44 and Flip.Both.
            if (moveTop)
            {
                ins.spriteBackground.topAnchor.absolute += ins.offsetsBaseTop.y;
                ins.spriteBackgroundGradient.topAnchor.absolute += ins.offsetsGradientTop.y;
            }

            if (moveBottom)
            {
                ins.spriteBackground.bottomAnchor.absolute -= ins.offsetsBaseBottom.y;
                ins.spriteBackgroundGradient.bottomAnchor.absolute -= ins.offsetsGradientBottom.y;
            }

            if (moveLeft)
            {
                // No pivot is in both the left and the right set, so at most one of these two
                // branches sets the flip.
                flip = moveTop ? UIBasicSprite.Flip.Vertically : UIBasicSprite.Flip.Nothing;
                ins.spriteBackground.leftAnchor.absolute -= ins.offsetsBaseLeft.y;
                ins.spriteBackgroundGradient.leftAnchor.absolute -= ins.offsetsGradientLeft.y;
            }

            if (moveRight)
            {
                flip = moveTop ? UIBasicSprite.Flip.Both : UIBasicSprite.Flip.Horizontally;
                ins.spriteBackground.rightAnchor.absolute += ins.offsetsBaseRight.y;
                ins.spriteBackgroundGradient.rightAnchor.absolute += ins.offsetsGradientRight.y;
            }

            // A header also raises the shadow's top, from its reset value of 48 to 76.
            if (headerPresent)
            {
                ins.spriteBackground.topAnchor.absolute += ins.offsetHeaderTop;
                ins.spriteBackgroundGradient.topAnchor.absolute += ins.offsetHeaderTop;
                ins.spriteShadow.topAnchor.absolute += ins.offsetHeaderTop;
            }

           ins.spriteBackground.flip = flip;
           ins.spriteBackgroundGradient.flip = flip;
        }
        else
        {
            // Header-only tooltips keep the margins set at the layout switch and are always
            // flipped vertically.
            ins.spriteBackground.flip = UIBasicSprite.Flip.Vertically;
            ins.spriteBackgroundGradient.flip = UIBasicSprite.Flip.Vertically;
        }

        // Without a caller color, the gradient returns to the default, so a tint from an earlier
        // tooltip does not carry over.
        if (color != null)
        {
            ins.spriteBackgroundGradient.color = color.Value;
        }
        else
        {
            ins.spriteBackgroundGradient.color = ins.colorGradientDefault;
        }

        // A delayed show uses the alternate curve and a 0.75 second duration instead of 0.3
        // seconds; the position is applied after SetVisible.
        ins.hideable.curveInUsed = delayUsed;
        ins.hideable.duration = delayUsed ? 0.75f : 0.30f;
        ins.hideable.SetVisible(true);
        ins.hideable.transform.position = position;
    }

    /// <summary>
    /// End tooltip display, but only if the below parameters match what was used to display the current tooltip.
    /// </summary>
    public static void OnTooltipHoverEnd(string header, string content)
    {
        // Ignores end calls whose text differs from the recorded tooltip, so an element ending its
        // hover after another element has shown its own tooltip does not hide it.
        if (ins == null || ins.lastID != -1 || !string.Equals(header, ins.lastHeader) || !string.Equals(content, ins.lastContent))
            return;

        OnTooltipHoverEndFinalize();
    }

    /// <summary>
    /// End tooltip display without any checks to see if the correct tooltip is being hidden. Might be risky!
    /// </summary>
    public static void OnTooltipHoverEndUnchecked()
    {
        // Hides whatever is shown, without comparing any text.
        if (ins == null)
            return;

        OnTooltipHoverEndFinalize();
    }

    /// <summary>
    /// Clearing the record to empty lets the next start call with the same text pass the repeat
    /// check and show again.
    /// </summary>
    private static void OnTooltipHoverEndFinalize()
    {
        ins.hideable.SetVisible(false);
        ins.lastID = -1;
        ins.lastHeader = string.Empty;
        ins.lastContent = string.Empty;
    }
}
