/*
 * Lays out a roadmap timeline inside a clipped holder. Redraw builds a grid of lineLimit rows. Its
 * width is widthTarget and each row is lineHeight tall. Time markers are placed by their
 * interpolant across that width. One pooled CIHelperRoadmapV2 block is placed per timeline entry:
 * the entry's start and end, as percentages from 0 to 100, give the block's x and width, and its
 * line gives the row. Entries ending at or before releaseCutoff use the released colors. Later
 * entries blend, in Lab space, from near-future to far-future colors by their position past the
 * cutoff. RefreshScaling caps the width to the screen and redraws while the view is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;
using ColorPlus;
using PhantomBrigade;

public class CIViewRoadmapV2 : CIView, IViewScaled
{
    public static CIViewRoadmapV2 ins;

    public CIButton buttonExit;
    public CIButton buttonOpenChangelog;
    public CIButton buttonOpenChat;
    public CIButton buttonOpenForum;

    public UIPanel holderPanel;
    public UIWidget holderWidget;
    public List<RoadmapBlockTime> blockTimes;
    public Vector3 blockTimeOffset = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Offsets are added after positions are computed: blockTimeOffset to the time markers,
    /// blockOffset to every block, and headerOffset to the header above the grid's top edge.
    /// </summary>
    public Vector3 blockOffset = new Vector3(0f, -8f, 0f);
    public Vector3 headerOffset = new Vector3(0f, 96f, 0f);
    public bool iconColored = true;

    public UISprite lineHorizontalPrefab;
    public UIWidget lineHorizontalHolder;

    public UISprite lineVerticalPrefab;
    public UIWidget lineVerticalHolder;

    public UIWidget widgetBackgroundStrip;
    public UILabel labelHeader;

    /// <summary>
    /// RefreshScaling sets widthTarget to the smaller of screen width and widthLimit. widthScreen
    /// is the full screen width and sizes only the background strip.
    /// </summary>
    public int widthLimit = 1360;
    public int widthTarget = 1360;
    public int widthScreen = 1920;
    public int lineHeight = 80;
    public int lineLimit = 4;
    /// <summary>
    /// Redraw raises this to at least 2, because the vertical spacing divides by count - 1.
    /// </summary>
    public int lineVerticalCount = 5;

    public Color colorMainReleased;
    public Color colorAccentReleased;

    public Color colorMainFutureNear;
    public Color colorAccentFutureNear;

    public Color colorMainFutureFar;
    public Color colorAccentFutureFar;

    [Serializable]
    public class RoadmapBlockTime
    {
        public CIHelperRoadmapTime target;
        /// <summary>
        /// The fraction of the grid width, from its left edge, where the marker sits.
        /// </summary>
        public float interpolant;
    }

    public CIHelperRoadmapV2 prefab;

    /// <summary>
    /// The pool survives across redraws so blocks are reused; instances lists only the blocks taken
    /// in the latest redraw.
    /// </summary>
    private List<CIHelperRoadmapV2> pool = new List<CIHelperRoadmapV2>();
    private List<CIHelperRoadmapV2> instances = new List<CIHelperRoadmapV2>();

    private List<UISprite> lineHorizontalInstances = new List<UISprite>();
    private List<UISprite> lineVerticalInstances = new List<UISprite>();

    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        // Clears the holder's children at start, so the blocks there are only those that pooling
        // creates.
        holderWidget.gameObject.ClearChildren();
    }

    protected override void Start()
    {
        base.Start();

        buttonExit.callbackOnClick = new UICallback(() => { TryExit(); });
        buttonOpenChangelog.callbackOnClick = new UICallback(ExternalLinkHelper.OpenChangelogURL);
        buttonOpenChat.callbackOnClick = new UICallback(ExternalLinkHelper.OpenChatURL);
        buttonOpenForum.callbackOnClick = new UICallback(ExternalLinkHelper.OpenForumURL);
    }

    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        CIViewPauseRoot.ins.RefreshFadeAllowed();

        AudioUtility.CreateAudioEvent("ui_title_roadmap_open");

        Redraw();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        CIViewPauseRoot.ins.RefreshFadeAllowed();

        AudioUtility.CreateAudioEvent("ui_title_roadmap_close");
    }

    public void Redraw()
    {
        DataContainerRoadmap container = DataLinker<DataContainerRoadmap>.data;
        if (container == null || container.timeline == null)
            return;

        // Set sizes so fit the holder and enable clipping
        int width = widthTarget;
        // Example: lineHeight 80 and lineLimit 4 give height 320. With width 1360, the top-left
        // corner is (-680, 160).
        int height = lineHeight * lineLimit;
        Vector3 bounds = new Vector3(-width * 0.5f, height * 0.5f, 0f);
        Transform trans = holderWidget.transform;

        // Shift top block times
        Vector3 blockTimesBasis = new Vector3(-width * 0.5f, height * 0.5f, 0f) + blockTimeOffset;
        for (int i = 0, n = blockTimes.Count; i < n; ++i)
        {
            RoadmapBlockTime item = blockTimes[i];

            // With width 1360, interpolant 0.5 gives x = -680 + 680 = 0, the center.
            Vector3 blockTimeShift = new Vector3(width * item.interpolant, 0f, 0f);
            Vector3 blockTimePos = blockTimesBasis + blockTimeShift;
            item.target.transform.localPosition = blockTimePos;
        }

        // Create or destroy horizontal as needed
        int lineVerticalLimit = lineLimit + 1;
        // One horizontal line per row boundary, so lineLimit + 1 lines (5 for 4 rows). They are
        // rebuilt only when the count changes.
        if (lineHorizontalInstances.Count != lineVerticalLimit)
        {
            lineHorizontalHolder.gameObject.ClearChildren();
            lineHorizontalInstances.Clear();
            for (int i = 0; i < lineVerticalLimit; ++i)
            {
                var instance = UIHelper.CreateUIObject(lineHorizontalPrefab, lineHorizontalHolder.transform);
                lineHorizontalInstances.Add(instance);
                instance.gameObject.SetActive(true);
            }
        }

        // Arrange horizontals
        Vector3 lineHorizontalBasis = new Vector3(0f, height * 0.5f, 0f);
        for (int i = 0; i < lineHorizontalInstances.Count; ++i)
        {
            var item = lineHorizontalInstances[i];
            // Line i sits at y = height/2 - i*lineHeight; for 320 and 80 that is 160, 80, 0, -80
            // and -160.
            item.transform.localPosition = lineHorizontalBasis + new Vector3(0f, -i * lineHeight, 0f);
            item.width = width;
        }

        // Create or destroy verticals as needed
        lineVerticalCount = Mathf.Max(2, lineVerticalCount);
        if (lineVerticalInstances.Count != lineVerticalCount)
        {
            lineVerticalHolder.gameObject.ClearChildren();
            lineVerticalInstances.Clear();
            for (int i = 0; i < lineVerticalCount; ++i)
            {
                var instance = UIHelper.CreateUIObject(lineVerticalPrefab, lineVerticalHolder.transform);
                lineVerticalInstances.Add(instance);
                instance.gameObject.SetActive(true);
            }
        }
        Vector3 lineVerticalBasis = new Vector3(-width * 0.5f, 0f, 0f);
        // With width 1360 and 5 lines the spacing is 340, placing them at -680, -340, 0, 340 and
        // 680.
        float lineVerticalIndexWidth = (float)width / (lineVerticalCount - 1);
        for (int i = 0; i < lineVerticalInstances.Count; ++i)
        {
            var item = lineVerticalInstances[i];
            item.transform.localPosition = lineVerticalBasis + new Vector3(i * lineVerticalIndexWidth, 0f, 0f);
            item.height = height;
        }

        // Position header
        labelHeader.transform.localPosition = new Vector3(0f, height * 0.5f, 0f) + headerOffset;

        // Apply new holder bounds and refresh clipping
        holderPanel.baseClipRegion = new Vector4(0f, 0f, width, height);
        holderWidget.width = width;
        holderWidget.height = height;

        // Properly retain aspect ratio on ultrawide screens by anchoring the background with a nonwide widget and making it oversized
        widgetBackgroundStrip.width = widthScreen;
        widgetBackgroundStrip.height = height;

        // Compare cutoff values to calculate interpolation index
        int futureCutoff = container.releaseCutoff + container.futureCutoff;
        // Example: releaseCutoff 40 and futureCutoff 20 give futureLimit 40. An entry starting at
        // 60 then gets interpolant (60-40)/40 = 0.5.
        int futureLimit = 100 - futureCutoff;

        // Calculate color interpolants once
        ColorLab mainNear = ColorSpaceUtility.ToLab(colorMainFutureNear);
        ColorLab accentNear = ColorSpaceUtility.ToLab(colorAccentFutureNear);
        ColorLab mainLimit = ColorSpaceUtility.ToLab(colorMainFutureFar);
        ColorLab accentLimit = ColorSpaceUtility.ToLab(colorAccentFutureFar);

        // Create or refresh instances
        instances.Clear();
        // Sets up the pool iteration state. Each GetInstanceFromPool call advances it, and
        // HideUnusedPoolInstances receives the final limit after the loop.
        UIHelper.PrepareForPoolIteration(ref pool, out int frame, out int index, out int limit);
        for (int i = 0; i < container.timeline.Count; ++i)
        {
            DataBlockRoadmapTimeline item = container.timeline[i];
            // Null entries take no instance, so blocks stay contiguous in the pool.
            if (item == null)
                continue;

            // Fetch instance from pool
            CIHelperRoadmapV2 instance = UIHelper.GetInstanceFromPool(pool, prefab, trans, frame, ref index, ref limit);
            instances.Add(instance);
            // Named by timeline index, so skipped null entries leave gaps in the names.
            instance.name = i.ToString();

            // Calculate start
            int start = Mathf.Clamp(item.start, 0, 100);
            // end is forced to at least start + 1, so no block has zero width. Example: start 20,
            // end 35 and width 1360 give x = 272 - 680 = -408 (before blockOffset) and width
            // round(0.15 * 1360) = 204.
            int end = Mathf.Max(Mathf.Clamp(item.end, 0, 100), start + 1);
            float rateStart = Mathf.Clamp01(start * 0.01f);
            // The line is clamped from 0 to lineLimit, and each line moves the block down one
            // lineHeight.
            int line = Mathf.Clamp(item.line, 0, lineLimit);
            Vector3 blockPos = new Vector3(rateStart * width, -lineHeight * line, 0f);
            blockPos += bounds;
            blockPos += blockOffset;

            // Calculate width
            int blockWidth = Mathf.RoundToInt(Mathf.Clamp01((end - start) * 0.01f) * width);

            // Toggle color based on the position along timeline
            bool colorToggle = item.end <= container.releaseCutoff;

            // If outside of release cutoff, interpolate color in the future region (near-to-far)
            Color colorMain = colorMainReleased;
            Color colorMainPulse = colorMainReleased;
            Color colorAccent = colorAccentReleased;
            Color colorAccentPulse = colorAccentReleased;
            if (!colorToggle)
            {
                // The block's base colors come from its start and its pulse colors from its end,
                // so a long future block shifts from nearer to farther colors.
                float interpolantStart = Mathf.Clamp01((item.start - container.releaseCutoff) / (float)futureLimit);
                colorMain = ColorSpaceUtility.LerpInLab(mainNear, mainLimit, interpolantStart);
                colorAccent = ColorSpaceUtility.LerpInLab(accentNear, accentLimit, interpolantStart);

                float interpolantEnd = Mathf.Clamp01((item.end - container.releaseCutoff) / (float)futureLimit);
                colorMainPulse = ColorSpaceUtility.LerpInLab(mainNear, mainLimit, interpolantEnd);
                colorAccentPulse = ColorSpaceUtility.LerpInLab(accentNear, accentLimit, interpolantEnd);
            }

            // Set content
            instance.Activate(colorToggle, blockPos, blockWidth, item.textName, item.textDesc, item.icon, colorMain, colorMainPulse, colorAccent, colorAccentPulse, iconColored);
        }
        UIHelper.HideUnusedPoolInstances(pool, limit);

        // Refresh colliders
        RefreshColliderList();
    }

    public void RefreshScaling(UIRoot root)
    {
        Vector2Int resolution = UIHelper.GetUIResolution(root);
        // Example: a 1600-wide resolution gives widthTarget 1360; a 1280-wide one gives 1280.
        widthTarget = Mathf.Min(resolution.x, widthLimit);
        widthScreen = resolution.x;

        if (IsEntered())
        {
            Redraw();
        }
    }
}
