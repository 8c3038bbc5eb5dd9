/*
 * Draws the pause-menu roadmap by filling a fixed list of CIHelperRoadmap cards from
 * DataContainerRoadmap blocks, one card per index. A "next" marker is placed along the row by the
 * container's nextIndex and takes that block's hue. Opening plays a sound, refreshes the pause
 * fade and redraws. Closing refreshes the fade and plays the close sound. Three buttons open
 * external changelog, chat and forum pages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;

public class CIViewRoadmap : CIView, IViewScaled
{
    public static CIViewRoadmap ins;

    public CIButton buttonExit;
    public CIButton buttonOpenChangelog;
    public CIButton buttonOpenChat;
    public CIButton buttonOpenForum;

    public UIWidget widgetColorSourceLeft;
    public UIWidget widgetColoredLeft;

    public UIWidget widgetColorSourceRight;
    public UIWidget widgetColoredRight;

    public UIWidget widgetBackground;

    /// <summary>
    /// The marker's x is basis.x + helperNextOffset * nextIndex; with nextIndex 2 it is -680 + 712
    /// = 32, at y -200.
    /// </summary>
    public Vector2 helperNextPosBasis = new Vector2(-680f, -200f);
    public float helperNextOffset = 356f;

    public CIBase helperNext;
    public List<CIHelperRoadmap> helpers;
    
    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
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
        
        // Called after base.TryEntry so the pause root sees the view as entered.
        CIViewPauseRoot.ins.RefreshFadeAllowed();

        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_title_roadmap_open");

        Redraw();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        CIViewPauseRoot.ins.RefreshFadeAllowed();

        PhantomBrigade.AudioUtility.CreateAudioEvent("ui_title_roadmap_close");
    }

    public void Redraw()
    {
        DataContainerRoadmap container = DataLinker<DataContainerRoadmap>.data;
        // With no data the view keeps whatever it last showed.
        if (container == null || container.blocks == null)
            return;

        if (helperNext != null)
        {
            // The position is applied even when nextIndex is out of range; only the hue depends on
            // a valid index.
            helperNext.transform.localPosition = helperNextPosBasis + new Vector2(helperNextOffset * container.nextIndex, 0f);
            if (UtilityMath.IsValidIndex(container.nextIndex, container.blocks))
            {
                DataBlockRoadmap nextBlock = container.blocks[container.nextIndex];
                helperNext.OverrideHue(nextBlock.hue);
            }
        }

        // Blocks without a matching helper are skipped. Helpers beyond the block count are not
        // touched and keep their previous state.
        for (int i = 0; i < container.blocks.Count; ++i)
        {
            if (UtilityMath.IsValidIndex(i, helpers))
            {
                CIHelperRoadmap helper = helpers[i];
                DataBlockRoadmap block = container.blocks[i];
                if (helper == null || block == null)
                    continue;

                helper.Activate(block.hue, block.image, block.header, block.subheader, block.content);
            }
        }

        // The left and right colored widgets copy their color from the matching source widgets on
        // each redraw.
        if (widgetColoredLeft != null && widgetColorSourceLeft != null)
        {
            widgetColoredLeft.color = widgetColorSourceLeft.color;
        }
        if (widgetColoredRight != null && widgetColorSourceRight != null)
        {
            widgetColoredRight.color = widgetColorSourceRight.color;
        }
    }

    /// <summary>
    /// Only queries the UI resolution; nothing in this view is resized from it.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        UIHelper.GetUIResolution(root);
    }
}
