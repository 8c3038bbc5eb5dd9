/*
 * Shows a scrolling credits list inside the pause menu. RefreshScaling sets the clip height to the
 * UI height and sets the start offset to half of it, then calls Redraw. Redraw lays out a logo,
 * one header per credits group in priority order and one row per entry, stacking them downward and
 * summing their heights into contentSize. While the view is active, each frame moves the holder up
 * at the automatic or manual speed and wraps it back to the start once it passes contentSize plus
 * the offset. Header labels fade and tighten by their distance from a reference line.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using PhantomBrigade.Data;
using System;
using System.Linq;
using PhantomBrigade.Functions;
using Steamworks;
using PhantomBrigade.Overworld;
using PhantomBrigade;

public class CIViewCredits : CIView, IViewScaled
{
    /// <summary>
    /// Assigned in Awake, so the last instance to awaken is the one other code reaches.
    /// </summary>
    public static CIViewCredits ins;

    public UIWidget prefabLogo;
    public CIHelperCreditsEntry prefabEntry;
    public CIHelperCreditsHeader prefabHeader;
    public Transform holder;
    public UIPanel panel;
    public bool logoOffset;

    public CIButton buttonExit;

    public float scrollSpeed = 100f;
    public float scrollSpeedManual = 1000f;
    public float headerAnimationRange = 256f;
    public float headerFactorBase = 1f;
    public Vector2 headerSpacingRange = new Vector2(32f, 2f);

    /// <summary>
    /// Speed that automatic scrolling actually uses. It is set to zero when the user scrolls
    /// backward, and set back to scrollSpeed on forward input or on entry.
    /// </summary>
    private float scrollSpeedLast = 100f;
    /// <summary>
    /// Half the UI height, set by RefreshScaling. A scroll reset puts the holder at minus this
    /// value.
    /// </summary>
    private int offsetStart = 0;
    /// <summary>
    /// Total stacked height of the laid-out content. Redraw rebuilds it, and UpdateActive uses it
    /// as the wrap limit.
    /// </summary>
    private int contentSize = 0;
    private List<CIHelperCreditsHeader> headers = new List<CIHelperCreditsHeader>();
    private List<DataContainerCreditsGroup> dataSorted = new List<DataContainerCreditsGroup>();
    private int screenHeightLast = 0;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        scrollSpeedLast = scrollSpeed;
        buttonExit.callbackOnClick = new UICallback(() => { TryExit(); });
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();

        // Cancel closes the view and skips scrolling for this frame.
        if (InputHelper.CheckAndConsumeAction(InputAction.Cancel))
        {
            TryExit();
            return;
        }

        // Default step per frame: with scrollSpeed 100 at 60 fps, about 1.67 units. Unscaled time
        // keeps the credits moving while the game is paused.
        float distance = scrollSpeedLast * Time.unscaledDeltaTime;

        // This floor stops the header fade below from dividing by a zero or tiny range.
        if (headerAnimationRange <= 10f)
        {
            headerAnimationRange = 10f;
        }

        Vector3 inputMovement = InputHelper.GetInputForMovement();

        // Manual input replaces the automatic step rather than adding to it. Positive z gives a
        // negative distance, which scrolls back and halts automatic scrolling until forward input
        // resumes it.
        if (!UtilityMath.RoughlyEqual(inputMovement.z, 0f))
        {
            distance = scrollSpeedManual * -inputMovement.z * Time.unscaledDeltaTime;

            if (distance < 0)
            {
                scrollSpeedLast = 0;
            }
            else
            {
                scrollSpeedLast = scrollSpeed;
            }
        }

        // The clamp keeps the holder from going below its start position. Example: with a
        // 1080-high UI, offsetStart is 540, and a contentSize of 3000 gives an edge of 3540; once
        // y passes 3540 the list returns to -540.
        float p = Mathf.Max(-offsetStart, holder.localPosition.y + distance);
        holder.SetPositionLocalY(p);
        int edge = contentSize + offsetStart;
        if (p > edge)
        {
            ResetScroll();
        }

        foreach (CIHelperCreditsHeader header in headers)
        {
            float yPos = Mathf.Abs(header.transform.localPosition.y + p - 112f);
            float dist = offsetStart - headerAnimationRange - yPos;
            float headerFadeFactor = 1f - Mathf.Clamp01(headerFactorBase - (dist / headerAnimationRange));
            float headerFadeFactorEase = UtilityMath.EaseOutSine(headerFadeFactor, 0f, 1f);
            float headerSpacing = Mathf.Lerp(headerSpacingRange.x, headerSpacingRange.y, headerFadeFactorEase);
            header.spriteGlow.alpha = headerFadeFactor;
            header.labelHeader.alpha = headerFadeFactor;
            header.labelHeader.floatSpacingX = headerSpacing;
        }
    }

    public override void TryEntry()
    {
        // Entry works only while the pause root is open. It closes sibling subviews and disables
        // the credits button until exit.
        if (!CIViewPauseRoot.ins.IsEntered())
            return;
        if (entered)
            return;
        base.TryEntry();

        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_title_roadmap_open");

        ResetScroll();
        scrollSpeedLast = scrollSpeed;
        CIViewPauseRoot.ins.TryExitSubordinates(this);
        CIViewPauseRoot.ins.buttonCredits.available = false;

        CIViewPauseRoot.ins.OnSubviewChange();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        base.TryExit(callbackOnComplete);

        // On exit the pause root refreshes its fade state, gets the credits button back and is
        // told the subview closed, matching OnSubviewChange on entry.
        CIViewPauseRoot.ins.RefreshFadeAllowed();

        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_title_roadmap_close");

        CIViewPauseRoot.ins.buttonCredits.available = true;
        CIViewPauseRoot.ins.OnSubviewClosed();
    }

    public void Redraw(bool reset = true)
    {
        // Old children are cleared first. With no credits data the method returns with the holder
        // empty and contentSize left at its previous value.
        holder.ClearChildren();
        headers.Clear();

        SortedDictionary<string, DataContainerCreditsGroup> dict = DataMultiLinker<DataContainerCreditsGroup>.data;

        if (dict == null || dict.Count == 0)
            return;

        dataSorted.Clear();
        foreach (KeyValuePair<string, DataContainerCreditsGroup> pair in dict)
            dataSorted.Add(pair.Value);

        // Sorted by ascending priority, so lower values are laid out higher.
        dataSorted.Sort((x, y) => x.priority.CompareTo(y.priority));
        contentSize = 0;

        UIWidget logo = UIHelper.CreateUIObject<UIWidget>(prefabLogo, holder);
        logo.name = "Content_Logo";

        // With logoOffset set, the logo sits at the origin and pushes the content down by its
        // height. Otherwise it is placed above the origin and adds nothing to contentSize.
        if (logoOffset)
        {
            logo.transform.localPosition = new Vector3(0f, 0f, 0f);
            contentSize += logo.height;
        }
        else
        {
            logo.transform.localPosition = new Vector3(0f, logo.height, 0f);
        }

        for (int i = 0; i < dataSorted.Count; i++)
        {
            DataContainerCreditsGroup group = dataSorted[i];
            if (group == null)
                continue;

            CIHelperCreditsHeader header = UIHelper.CreateUIObject<CIHelperCreditsHeader>(prefabHeader, holder);
            header.name = string.Format("G{0}_A_Header", i);
            header.labelHeader.text = group.headerText;
            headers.Add(header);

            // Body text can be unlocalized, localized or both. When both exist they are joined
            // with a blank line, unlocalized first.
            bool hasBodyUnlocalized = !string.IsNullOrEmpty(group.bodyTextUnlocalized);
            bool hasBodyLocalized = group.bodyTextLocalized != null && !string.IsNullOrEmpty(group.bodyTextLocalized.s);
            bool hasBody = hasBodyUnlocalized || hasBodyLocalized;
            // Group height is the header base plus, when a body is shown, the body label's height
            // and offset. The label height is read right after its text is set.
            int groupSize = header.widgetHeightBase;
            header.labelBody.gameObject.SetActive(hasBody);

            if (hasBody)
            {
                string bodyFin = null;
                if (hasBodyLocalized)
                {
                    if (hasBodyUnlocalized)
                    {
                        bodyFin = group.bodyTextUnlocalized + "\n\n" + group.bodyTextLocalized.s;
                    }
                    else
                    {
                        bodyFin = group.bodyTextLocalized.s;
                    }
                }
                else
                {
                    bodyFin = group.bodyTextUnlocalized;
                }

                header.labelBody.text = bodyFin;
                groupSize += header.labelBody.height;
                groupSize += header.widgetHeightLabelOffset;
            }

            header.widget.height = groupSize;
            // Each element is placed at the negative running total, so items stack downward in
            // order.
            header.transform.localPosition = new Vector3(0, -contentSize, 0);
            contentSize += header.widget.height;

            if (group.entries != null)
            {
                for (int j = 0; j < group.entries.Count; j++)
                {
                    DataBlockCreditsEntry entry = group.entries[j];
                    if (entry == null)
                        continue;

                    CIHelperCreditsEntry content = UIHelper.CreateUIObject<CIHelperCreditsEntry>(prefabEntry, holder);
                    content.name = string.Format("G{0}_E{1}", i, j);
                    content.labelName.text = entry.name;
                    bool hasTitle = !string.IsNullOrEmpty(entry.titleText);
                    // Entry rows have a fixed height: 56 with a title line, 40 for a name only.
                    int entrySize = hasTitle ? 56 : 40;
                    content.labelTitle.gameObject.SetActive(hasTitle);
                    if (hasTitle)
                    {
                        content.labelTitle.text = entry.titleText;
                    }
                    content.widget.height = entrySize;
                    content.transform.localPosition = new Vector3(0, -contentSize, 0);
                    contentSize += content.widget.height;
                }
            }
        }

        // Passing reset as false keeps the current scroll position.
        if (reset)
        {
            holder.SetPositionLocalY(-offsetStart);
        }
    }

    public void ResetScroll()
    {
        Debug.Log("Scroll reset");
        // Returns the list to its starting position. UpdateActive also calls this when the content
        // wraps.
        holder.SetPositionLocalY(-offsetStart);
    }

    public void RefreshScaling(UIRoot root)
    {
        Vector2Int res = root.GetUIResolution();
        Vector4 clipBase = panel.baseClipRegion;
        // Only the clip height changes, to the UI resolution height; clip position and width are
        // kept.
        panel.baseClipRegion = new Vector4(clipBase.x, clipBase.y, clipBase.z, res.y);
        offsetStart = Mathf.RoundToInt(res.y * 0.5f);

        // Layout and the start position depend on offsetStart, so a full redraw follows.
        Redraw();
    }
}
