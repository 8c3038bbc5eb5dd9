/*
 * Lays out a single row or column of CIScrollViewElement entries in an NGUI panel. It moves a
 * selector highlight between the entries and scrolls the clipped panel so the selected entry stays
 * visible. UpdatePanel sizes the container, clip region, scroll bar and selector from entryWidth,
 * entryHeight and cells. OnEntryListChanged numbers the entries, computes each active entry's
 * targetPosition and selects one. MoveToEntry works out where the selector, clip offset, panel
 * position and content colours must end up, and a LeanTween value tween then drives
 * AnimateTransition from 0 to 1. Update eases the entries and the holder toward their targets
 * every frame.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0618

public class CIScrollView : MonoBehaviour
{
    /// <summary>
    /// Passive keeps the holder at its recorded origin. ShiftForward and ShiftBack move it by half
    /// the summed entry length: up or down when vertical, right or left when horizontal.
    /// </summary>
    public enum HolderPositionMode { Passive, ShiftForward, ShiftBack }

    public UIWidget widgetMain;
    public UIWidget widgetSelector;
    public HolderPositionMode holderPosition;

    public UIScrollView scrollView;
    public UIPanel panel;
    public UIScrollBar scrollBar;

    public List<CIScrollViewElement> entries = new List<CIScrollViewElement>();
    public CIScrollViewElement entryPrefab;

    /// <summary>
    /// Gap in pixels between half an entry's width and the vertical scroll bar.
    /// </summary>
    public int scrollBarOffset = 8;

    /// <summary>
    /// Number of entries visible at once; the container is this many entries long along the scroll
    /// axis.
    /// </summary>
    public int cells = 3;

    public bool vertical = true;
    public int entryWidth = 400;
    public int entryHeight = 64;
    /// <summary>
    /// When false, every entry is forced to entryWidth by entryHeight. When true, each entry keeps
    /// its own size along the scroll axis and only the cross-axis size is forced.
    /// </summary>
    public bool useEntryDimensions = false;
    /// <summary>
    /// Index that TestSelection passes to MoveToEntry.
    /// </summary>
    [System.NonSerialized] public int entryIndex;

    [Range(0.1f, 2.0f)] public float easingTime = 0.1f;
    public bool log;

    /// <summary>
    /// Number of entries still easing during the last Update, or -1 when that Update was skipped
    /// because the panel was hidden.
    /// </summary>
    public int lastUpdateReach = -1;
    public CIScrollViewElement entryCurrent;
    CIScrollViewElement entryPrevious;

    public bool selectorUsed = true;

    public List<CIScrollView> linkedScrollViews;

    /// <summary>
    /// Base that the holder shifts are added to. Start reads it from the transform only in Passive
    /// mode, so the shifted modes use the serialized value.
    /// </summary>
    public Vector3 holderPositionOrigin = new Vector3();
    Vector3 holderPositionTarget = new Vector3();

    Vector4 panelClipRegionTarget = new Vector4();
    Vector2 panelClipOffsetTarget = new Vector2();
    Vector3 panelPositionTarget = new Vector3();

    /// <summary>
    /// Entry count seen by the last UpdatePanel; OnEntryListChanged compares against it to decide
    /// whether to lay out again.
    /// </summary>
    int lastWidgetCount = 0;

    /// <summary>
    /// The from/to pairs below are the endpoints of one transition, which AnimateTransition
    /// interpolates between.
    /// </summary>
    Color entryPreviousColorTo = new Color();
    Color entryPreviousColorFrom = new Color();
    Color entryCurrentColorTo = new Color();
    Color entryCurrentColorFrom = new Color();

    Vector3 selectorPositionFrom = new Vector3();
    Vector3 selectorPositionTo = new Vector3();

    Vector2 panelClipOffsetFrom = new Vector2();
    Vector2 panelClipOffsetTo = new Vector2();

    Vector3 panelPositionFrom = new Vector3();
    Vector3 panelPositionTo = new Vector3();

    void Start ()
    {
        if ( holderPosition == HolderPositionMode.Passive )
        {
            holderPositionOrigin = transform.localPosition;
        }
        UpdatePanel();
    }
    void UsePrefabDimensions ()
    {
        // Without a prefab, the current dimensions are kept.
        if ( entryPrefab == null ) { return; }
        entryWidth = entryPrefab.widget.width;
        entryHeight = entryPrefab.widget.height;
    }

    void TestSelection ()
    {
        MoveToEntry(entryIndex);
    }

    int GetEntryCount ()
    {
        if ( entries == null ) { return 0; }
        return entries.Count;
    }
    public void UpdatePanel ()
    {
        // Half an entry's size, which is the distance from the container edge to the first cell's
        // centre.
        int cellWidth = Mathf.RoundToInt(entryWidth * 0.5f);
        int cellHeight = Mathf.RoundToInt(entryHeight * 0.5f);

        lastWidgetCount = (entries != null) ? entries.Count : 0;

        // With per-entry sizes, the selector keeps its own dimensions.
        if ( useEntryDimensions == false && widgetSelector != null )
        {
            widgetSelector.SetDimensions(entryWidth, entryHeight);
        }

        if ( vertical == true )
        {
            // Sums the height of every entry, hidden ones included, for the holder shift. For
            // example, three 64-pixel entries give 192, so ShiftForward raises the holder by 96.
            int listHeight = 0;
            if ( entries != null )
            {
                for ( int i = 0; i < entries.Count; i++ )
                {
                    CIScrollViewElement element = entries[i];
                    int h = element.widget.height;
                    Vector3 c = element.widget.localCenter;
                    listHeight += h;
                }
            }
            if ( holderPosition == HolderPositionMode.Passive )
            {
                holderPositionTarget = holderPositionOrigin;
            }
            else if ( holderPosition == HolderPositionMode.ShiftForward )
            {
                holderPositionTarget = new Vector3(holderPositionOrigin.x, holderPositionOrigin.y + ( listHeight * 0.5f ), holderPositionOrigin.z);
            }
            else if ( holderPosition == HolderPositionMode.ShiftBack )
            {
                holderPositionTarget = new Vector3(holderPositionOrigin.x, holderPositionOrigin.y - ( listHeight * 0.5f ), holderPositionOrigin.z);
            }
            // Example with entryWidth 400, entryHeight 64 and cells 3: the container is 400 by
            // 192, the clip region is centred at (0, -96) and the panel sits at (0, 96), so the
            // window extends downward from the panel's origin.
            int containerWidth = 0;
            int containerHeight = entryHeight * cells;
            float containerHeightHalf = containerHeight * 0.5f;
            widgetMain.SetDimensions(entryWidth + containerWidth, containerHeight);
            panelClipRegionTarget = new Vector4(0, -containerHeightHalf, entryWidth, containerHeight);
            panelClipOffsetTarget = new Vector2(0, 0);
            panelPositionTarget = new Vector3(containerWidth * 0.5f, containerHeightHalf, 0);
            // Each setter below runs only when the value differs.
            if ( scrollView.movement != UIScrollView.Movement.Vertical )
            {
                scrollView.movement = UIScrollView.Movement.Vertical;
            }
            if ( scrollBar != null )
            {
                if ( scrollBar.fillDirection != UIProgressBar.FillDirection.TopToBottom )
                {
                    scrollBar.fillDirection = UIProgressBar.FillDirection.TopToBottom;
                }
                if ( scrollView.verticalScrollBar != scrollBar )
                {
                    scrollView.verticalScrollBar = scrollBar;
                }

                if ( scrollView.horizontalScrollBar != null )
                {
                    scrollView.horizontalScrollBar = null;
                }
                // Places the bar just right of the list and stretches it, its foreground and its
                // background to the container height.
                scrollBar.transform.localPosition = new Vector3(cellWidth + scrollBarOffset, 0, 0);
                UIWidget scrollbarWidget = scrollBar.GetComponent<UIWidget>();
                if ( scrollbarWidget != null ) { scrollbarWidget.height = containerHeight; }
                if ( scrollBar.foregroundWidget != null )
                {
                    scrollBar.foregroundWidget.height = containerHeight;
                }
                if ( scrollBar.backgroundWidget != null )
                {
                    scrollBar.backgroundWidget.height = containerHeight;
                }
            }

            if ( widgetSelector != null )
            {
                // Subtracting the widget's local centre puts its centre, not its pivot, on the
                // first cell centre at (0, -cellHeight).
                Vector3 n = widgetSelector.localCenter;
                widgetSelector.transform.localPosition = new Vector3(0, -cellHeight, 0) - n;
            }
        }
        else
        {
            int listWidth = 0;
            if ( entries != null )
            {
                for ( int i = 0; i < entries.Count; i++ )
                {
                    CIScrollViewElement element = entries[i];
                    int w = element.widget.width;
                    Vector3 c = element.widget.localCenter;
                    listWidth += w;
                }
            }

            if ( holderPosition == HolderPositionMode.Passive )
            {
                holderPositionTarget = holderPositionOrigin;
            }
            else if ( holderPosition == HolderPositionMode.ShiftForward )
            {
                holderPositionTarget = new Vector3(holderPositionOrigin.x +( listWidth * 0.5f ), holderPositionOrigin.y, holderPositionOrigin.z);
            }
            else if ( holderPosition == HolderPositionMode.ShiftBack )
            {
                holderPositionTarget = new Vector3(holderPositionOrigin.x -( listWidth * 0.5f ), holderPositionOrigin.y, holderPositionOrigin.z);
            }
            int containerWidth = 0;
            // In horizontal mode, containerHeight holds the total width. For example, 400-wide
            // entries with 3 cells give 1200: the clip region is centred at (600, 0), measures
            // 1200 by entryHeight, and the panel sits at (-600, 0).
            int containerHeight = entryWidth * cells;
            float containerHeightHalf = containerHeight * 0.5f;
            widgetMain.SetDimensions(containerHeight, entryHeight + containerWidth);
            panelClipRegionTarget = new Vector4(containerHeightHalf, 0, containerHeight, entryHeight);
            panelClipOffsetTarget = new Vector2(0, 0);
            panelPositionTarget = new Vector3(-containerHeightHalf, containerWidth * 0.5f, 0);
            if ( scrollView.movement != UIScrollView.Movement.Horizontal )
            {
                scrollView.movement = UIScrollView.Movement.Horizontal;
            }
            if ( scrollBar != null )
            {
                if ( scrollBar.fillDirection != UIProgressBar.FillDirection.LeftToRight )
                {
                    scrollBar.fillDirection = UIProgressBar.FillDirection.LeftToRight;
                }
                if ( scrollView.verticalScrollBar != null )
                {
                    scrollView.verticalScrollBar = null;
                }
                if ( scrollView.horizontalScrollBar != scrollBar )
                {
                    scrollView.horizontalScrollBar = scrollBar;
                }
            }
            if ( widgetSelector != null )
            {
                Vector3 n = widgetSelector.localCenter;
                widgetSelector.transform.localPosition = new Vector3(cellWidth, 0, 0) - n;
            }
        }

        // RefreshClipping is passed to Co.DelayFrames rather than called directly. Turning
        // widgetMain off and on again reruns its disable and enable callbacks.
        Co.DelayFrames(1, RefreshClipping);
        widgetMain.gameObject.SetActive(false);
        widgetMain.gameObject.SetActive(true);
    }

    void RefreshClipping ()
    {
        // The three panel values are written, and the scroll bars refreshed, only when at least
        // one of them differs from its target.
        if ( panel.baseClipRegion != panelClipRegionTarget ||
           panel.clipOffset != panelClipOffsetTarget ||
           panel.transform.localPosition != panelPositionTarget )
        {
            panel.baseClipRegion = panelClipRegionTarget;
            panel.clipOffset = panelClipOffsetTarget;
            panel.transform.localPosition = panelPositionTarget;
            scrollView.UpdateScrollbars();
            if ( log == true ) { Debug.Log("Assigning panel position "+panelPositionTarget+" | BCR/CO: "+panelClipRegionTarget+" / "+panelClipOffsetTarget); }
        }
    }

    public void OnEntryListChanged(bool visibilityOnly = false, bool instantSnap = true, bool moveToEntry = true)
    {
        // Clearing the selection makes the following MoveToEntry reset every entry to its idle
        // colour and place the selector without sliding.
        entryCurrent = null;
        entryPrevious = null;

        if ( entries == null || entries.Count == 0 )
        {
            entryCurrent = null;
            entryPrevious = null;
            if ( widgetSelector != null ) { widgetSelector.gameObject.SetActive(false); }
        }
        else
        {
            int cellWidth = Mathf.RoundToInt(entryWidth * 0.5f);
            int cellHeight = Mathf.RoundToInt(entryHeight * 0.5f);
            int accumulatedShrink = 0;
            int firstVisible = -1;
            int verticalSize = 0;
            int horizonalSize = 0;

            for ( int i = 0; i < entries.Count; i++ )
            {
                CIScrollViewElement element = entries[i];
                // MoveToEntry reads the index assigned here, so entries added later need this call
                // before they can be selected.
                element.parent = this;
                element.index = i;
                if ( useEntryDimensions == false )
                {
                    element.SetDimensions(entryWidth, entryHeight);
                }
                else if ( vertical == true )
                {
                    element.widget.width = entryWidth;
                }
                else
                {
                    element.widget.height = entryHeight;
                }

                if ( element.gameObject.activeSelf == true )
                {

                    // Only active entries get a slot, and accumulatedShrink counts them so that
                    // hidden entries leave no gap.
                    if ( firstVisible == -1 ) { firstVisible = i; }
                    Vector3 c = element.widget.localCenter;
                    if ( vertical == true )
                    {
                        if ( useEntryDimensions == true )
                        {
                            // Stacks entries by their actual size. With heights 40 then 80, the
                            // centres land at -20 and -80, each minus the widget's local centre.
                            element.targetPosition = new Vector3(0, -verticalSize - ( element.widget.height * 0.5f ), 0) - c;
                        }
                        else
                        {
                            // Uses fixed slots. With entryHeight 64, the first and second active
                            // entries are centred at -32 and -96.
                            element.targetPosition = new Vector3(0, -cellHeight + ( -entryHeight * accumulatedShrink ), 0) - c;
                        }
                    }
                    else
                    {
                        if ( useEntryDimensions == true )
                        {
                            element.targetPosition = new Vector3(horizonalSize + ( element.widget.width * 0.5f ), 0, 0) - c;
                        }
                        else
                        {
                            element.targetPosition = new Vector3(cellWidth + ( entryWidth * accumulatedShrink ), 0, 0) - c;
                        }
                    }
                    if ( log == true )
                    {
                        Debug.Log("New target position for entry " + i + ": " + element.gameObject.name + ": " + element.targetPosition + " | VM/UED: " + vertical + "/" + useEntryDimensions + " | Dimensions: " + element.widget.width + "x" + element.widget.height);
                    }
                    element.widget.enabled = true;
                    accumulatedShrink++;

                    verticalSize += element.widget.height;
                    horizonalSize += element.widget.width;

                    // Without instantSnap, entries stay where they are and Update eases them to
                    // the new targets.
                    if ( instantSnap == true )
                    {
                        element.transform.localPosition = element.targetPosition;
                    }
                }
            }

            entryCurrent = null;
            entryPrevious = null;

            if ( widgetSelector != null && selectorUsed != widgetSelector.gameObject.activeSelf )
            {
                widgetSelector.gameObject.SetActive(selectorUsed);
            }
            if ( moveToEntry == true )
            {
                // Because entryCurrent was cleared above, this selects the first active entry, or
                // index 0 when no entry is active.
                if ( entryCurrent == null ) { MoveToEntry(( firstVisible != -1 ) ? firstVisible : 0); }
                else { MoveToEntry(entryCurrent); }
            }
        }
        // Layout runs again whenever per-entry sizes are used, because the summed length depends
        // on them. Otherwise it runs only when the entry count has changed since the last
        // UpdatePanel.
        if ( useEntryDimensions == true || ( useEntryDimensions == false && entries.Count != lastWidgetCount ) ) { UpdatePanel(); }
    }
    void AnimateEntryToPosition ()
    {

    }

    /// <summary>
    /// Stores the flag, and shows the selector only when it is used and at least one entry exists.
    /// </summary>
    public void SetSelectorUse ( bool used )
    {
        selectorUsed = used;
        if ( widgetSelector != null )
        {
            if ( entries == null || entries.Count == 0 || selectorUsed == false )
            {
                if ( widgetSelector.gameObject.activeSelf == true ) { widgetSelector.gameObject.SetActive(false); }
            }
            else if ( selectorUsed == true && widgetSelector.gameObject.activeSelf == false ) { widgetSelector.gameObject.SetActive(true); }
        }
    }

    public void MoveToEntry ( int index )
    {
        // Logs a warning instead of throwing for negative or out-of-range indices, a null list or
        // a null entry.
        if ( index >= 0 && entries != null && index < entries.Count )
        {
            CIScrollViewElement element = entries[index];
            if ( element != null ) { MoveToEntry(element); }
            else { Debug.LogWarning("MoveToEntry (" + index + ") | Entry is null, aborting"); }
        }
        else
        {
            Debug.LogWarning("MoveToEntry (" + index + ") | Index is out of range or entry array is null, aborting");
        }
    }
    public void MoveToEntry ( CIScrollViewElement entryTarget )
    {
        // Cuts an interrupted transition short: the colours jump to their end values so that no
        // entry keeps a half-faded colour.
        if ( Application.isPlaying && LeanTween.isTweening(gameObject) )
        {
            LeanTween.cancel(gameObject);
            if ( selectorUsed == true )
            {
                if ( entryPrevious != null ) { entryPrevious.SetContentColor(entryPreviousColorTo); }
                if ( entryCurrent != null ) { entryCurrent.SetContentColor(entryCurrentColorTo); }
            }
        }
        int entryTargetIndex = entryTarget.index;
        if ( widgetSelector != null && selectorUsed != widgetSelector.gameObject.activeSelf )
        {
            widgetSelector.gameObject.SetActive(selectorUsed);
        }

        // Without a selector, or with selectorUsed off, no scrolling, selector movement or colour
        // change takes place.
        if ( widgetSelector != null && selectorUsed == true )
        {
            Vector3 selCenter = widgetSelector.localCenter;
            Vector3 entryTargetCenter = entryTarget.widget.localCenter;

            // Aligns the selector's centre with the target entry's centre. It uses the entry's
            // target slot rather than its current position, which may still be easing.
            selectorPositionTo = entryTarget.targetPosition + entryTargetCenter - selCenter;
            // When there is no previous entry, the selector starts at its destination and appears
            // without sliding.
            selectorPositionFrom = ( entryPrevious != null ) ? widgetSelector.transform.localPosition : selectorPositionTo;

            if ( entryCurrent == null && entryPrevious == null )
            {
                for ( int i = 0; i < entries.Count; i++ )
                {
                    entries[i].SetContentColorToIdle();
                }
            }
            if ( entryTarget != entryCurrent )
            {
                // Reselecting the current entry leaves no previous entry, so only the current one
                // fades.
                entryPrevious = entryCurrent;
                if ( entryPrevious != null )
                {
                    entryPreviousColorFrom = entryPrevious.colorContentCurrent;
                    entryPreviousColorTo = entryPrevious.colorContentIdle;
                }
            }
            else { entryPrevious = null; }

            entryCurrent = entryTarget;
            if ( entryCurrent != null )
            {
                entryCurrentColorFrom = entryCurrent.colorContentCurrent;
                entryCurrentColorTo = entryCurrent.colorContentSelected;
            }

            panelClipOffsetFrom = panel.clipOffset;
            // Defaults to the base offset, which scrolls back to the start when the list fits
            // within cells.
            panelClipOffsetTo = panelClipOffsetTarget;
            // Counts entries whose component is enabled. The loop below counts active game objects
            // before the target, which gives the target's slot.
            int totalActiveEntries = 0;
            for ( int i = 0; i < entries.Count; i++ )
            {
                if ( entries[i].enabled == true ) { totalActiveEntries++; }
            }
            if ( cells < totalActiveEntries )
            {
                int finalPosition = 0;
                for ( int i = 0; i < entries.Count; i++ )
                {
                    CIScrollViewElement entry = entries[i];
                    if ( entry == entryTarget ) { break; }
                    if ( entry.gameObject.activeSelf == true ) { finalPosition++; }
                }
                if ( vertical == true )
                {
                    // Vertical example with entryHeight 64, cells 3, target slot 5 and offset y 0:
                    // the entry spans -320 to -384 and the window spans 0 to -192. The bottom
                    // edges are closer (192 against 320), so the offset becomes -384 + 192 = -192
                    // and the window ends at the entry's bottom. When the top edges are closer,
                    // the offset aligns to the entry's top instead.
                    int min = -finalPosition * entryHeight;
                    int max = -finalPosition * entryHeight - entryHeight;
                    int visibleMin = Mathf.RoundToInt(panel.clipOffset.y);
                    int visibleMax = Mathf.RoundToInt(panel.clipOffset.y - entryHeight * cells);
                    if ( min <= visibleMin && max >= visibleMax )
                    {
                        panelClipOffsetTo = panel.clipOffset;
                    }
                    else
                    {
                        float displacement = ( Mathf.Abs(min - visibleMin) < Mathf.Abs(max - visibleMax) ) ? min : max + ( cells * entryHeight );
                        panelClipOffsetTo = new Vector2(0, displacement);
                    }
                }
                else
                {
                    // The cast applies to .x, and the integer result is divided by entryWidth.
                    // Example with width 400, cells 3 and offset 800: the visible cells are 2 to
                    // 4. Slot 6 adds 400 * 4 = 1600 to the base offset, showing cells 4 to 6,
                    // while slot 1 adds 400, showing cells 1 to 3.
                    int firstCell = (int)(panel.clipOffset - panelClipOffsetTarget).x / entryWidth;
                    int lastCell = firstCell + cells - 1;
                    Vector2 displacement = Vector2.zero;
                    if ( finalPosition < firstCell )
                    {
                        float diff = finalPosition;
                        displacement = new Vector2(entryWidth * diff, 0);
                        panelClipOffsetTo += displacement;
                    }
                    else if ( finalPosition > lastCell )
                    {
                        float diff = finalPosition - cells + 1;
                        displacement = new Vector2(entryWidth * diff, 0);
                        panelClipOffsetTo += displacement;
                    }
                    else { panelClipOffsetTo = panel.clipOffset; }
                }
            }
            panelPositionFrom = panel.transform.localPosition;
            if ( vertical == true )
            {
                // Moves the panel opposite to the clip offset, the pairing NGUI scrolling uses, so
                // the clip window stays in place while the content shifts.
                panelPositionTo = panelPositionTarget + new Vector3(0, -panelClipOffsetTo.y, 0);
            }
            else
            {
                panelPositionTo = panelPositionTarget + new Vector3(-panelClipOffsetTo.x, 0, 0);
            }
            if ( Application.isPlaying )
            {
                // A 0.25-second tween that ignores time scale calls AnimateTransition with values
                // from 0 to 1. Outside play mode, the final state is applied at once.
                LTDescr tween = LeanTween.value(gameObject, 0, 1, 0.25f);
                tween.setEase(LeanTweenType.easeInOutSine);
                tween.setIgnoreTimeScale(true);
                tween.setOnUpdate(AnimateTransition);
            }
            else
            {
                AnimateTransition(1);
            }
        }

        if ( entryCurrent != null ) { entryCurrent.OnSelection(); }
        // Selecting here clears the selection in each linked view.
        if ( linkedScrollViews != null && linkedScrollViews.Count > 0 )
        {
            foreach ( CIScrollView element in linkedScrollViews )
            {
                element.Deselect();
            }
        }
    }
    /// <summary>
    /// Returns both tracked entries to their idle colour and hides the selector. The next
    /// MoveToEntry therefore resets all colours and starts the selector at its target.
    /// </summary>
    public void Deselect ()
    {
        if ( entryCurrent != null )
        {
            entryCurrent.SetContentColorToIdle();
            entryCurrent = null;
        }
        if ( entryPrevious != null )
        {
            entryPrevious.SetContentColorToIdle();
            entryPrevious = null;
        }
        if ( widgetSelector != null && selectorUsed == true )
        {
            widgetSelector.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Interpolates the selector, clip offset, panel position and both colours between the stored
    /// endpoints; a value of 1 gives the final state.
    /// </summary>
    void AnimateTransition ( float value )
    {
        if ( widgetSelector != null )
        {
            widgetSelector.transform.localPosition = Vector3.Lerp(selectorPositionFrom, selectorPositionTo, value);
        }
        panel.clipOffset = Vector2.Lerp(panelClipOffsetFrom, panelClipOffsetTo, value);
        panel.transform.localPosition = Vector3.Lerp(panelPositionFrom, panelPositionTo, value);
        scrollView.UpdateScrollbars();
        if ( entryPrevious != null ) { entryPrevious.SetContentColor(Color.Lerp(entryPreviousColorFrom, entryPreviousColorTo, value)); }
        if ( entryCurrent != null ) { entryCurrent.SetContentColor(Color.Lerp(entryCurrentColorFrom, entryCurrentColorTo, value)); }
    }
    /// <summary>
    /// Destructive mode destroys each non-null entry's object and then starts a new list. It uses
    /// DestroyImmediate outside play mode, where Destroy is not allowed. Otherwise the list is only
    /// emptied. Neither mode lays the view out again.
    /// </summary>
    public void ClearEntries(bool destructively = true)
    {
        if (destructively == true)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                CIScrollViewElement element = entries[i];
                if (element != null)
                {
                    if (Application.isPlaying == true) { Destroy(element.gameObject); }
                    else { DestroyImmediate(element.gameObject); }
                }
            }
            entries = new List<CIScrollViewElement>();
        }
        else
        {
            entries.Clear();
        }
    }

    // Animating the sliding
    public void Update ()
    {
        // A hidden or fully transparent panel skips all easing and sets lastUpdateReach to -1.
        if ( panel.isActiveAndEnabled == false || panel.finalAlpha <= 0 )
        {
            lastUpdateReach = -1;
            return;
        }
        lastUpdateReach = 0;
        for ( int i = 0; i < entries.Count; i++ )
        {
            CIScrollViewElement element = entries[i];
            Vector3 cp = element.transform.localPosition;
            Vector3 tp = element.targetPosition;
            if ( cp != tp )
            {
                lastUpdateReach++;
                // Eases using easingTime on unscaled time, snapping once the squared distance is
                // under 1.
                element.transform.localPosition = UtilityEasing.SmoothOverTime(cp, tp, easingTime, 1, true);
            }
        }

        // Passive holders are never moved here.
        if ( holderPosition != HolderPositionMode.Passive && transform.localPosition != holderPositionTarget )
        {
            transform.localPosition = UtilityEasing.SmoothOverTime(transform.localPosition, holderPositionTarget, easingTime, 1, true);
        }
    }
}
