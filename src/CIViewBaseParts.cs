/*
 * Shows the base upgrade tree. Every visible part from the DataContainerBasePart data is laid out
 * on a grid, parent and child parts are joined with line sprites, and each part is colored and
 * given a tooltip for its unlock, build and install state. A long press installs a part, and a
 * remove button takes it out again. RedrawGrid rebuilds every object and fills partsInstances and
 * linkDescriptions, then calls RedrawStatus. RedrawStatus and the install, remove and hover
 * callbacks only read those two collections, so RedrawGrid must run first. After a change of
 * install state only RedrawStatus runs again.
 */
using Rewired;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Timeline;
using System;
using QFSW.QC;
using Cinemachine;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Functions;
using Newtonsoft.Json;
using Random = UnityEngine.Random;

/// <summary>
/// Page view for base upgrades; scaling and localization changes trigger a rebuild of the grid
/// while the page is entered.
/// </summary>
public class CIViewBaseParts : CIViewBasePage, IViewScaled, IViewLocalized
{
    /// <summary>
    /// Set in Awake, so the most recently awoken instance is the one other views reach through this
    /// field.
    /// </summary>
    public static CIViewBaseParts ins;
    /// <summary>
    /// Size in UI units of one data grid cell; part positions from the data are multiplied by these
    /// steps, so data position (2, -1) lands at (384, -192) with the defaults.
    /// </summary>
    public int gridStepHorizontal = 192;
    public int gridStepVertical = 192;
    /// <summary>
    /// Multipliers applied to the raw movement input on every active frame in UpdateActive; no
    /// frame time is factored in, so panning speed follows frame rate.
    /// </summary>
    public float scrollSpeedHorizontal = 1f;
    public float scrollSpeedVertical = 1f;
    /// <summary>
    /// Colors for each slot's toggle and background sprite, picked by GetColorForeground and
    /// GetColorBackground depending on whether that slot is filled.
    /// </summary>
    public Color partColorBackgroundLocked;
    public Color partColorBackgroundUnlockedImpossible;
    public Color partColorBackgroundUnlockedBuildable;
    public Color partColorBackgroundInstalled;
    public Color partColorForegroundLocked;
    public Color partColorForegroundUnlockedImpossible;
    public Color partColorForegroundUnlockedBuildable;
    public Color partColorForegroundInstalled;
    /// <summary>
    /// Text colors, converted once per RedrawStatus into hex tags that open the status line of a
    /// tooltip.
    /// </summary>
    public Color textColorLocked;
    public Color textColorUnlockedImpossible;
    public Color textColorUnlockedBuildable;
    public Color textColorInstalled;
    /// <summary>
    /// Tooltip color for the remove button of every part.
    /// </summary>
    public Color textColorBackgroundWarning;
    /// <summary>
    /// Tooltip background colors for the main part button; RedrawStatus picks one from whether the
    /// part is full, unlocked and buildable.
    /// </summary>
    public Color textColorBackgroundLocked;
    public Color textColorBackgroundUnlockedImpossible;
    public Color textColorBackgroundUnlockedBuildable;
    public Color textColorBackgroundInstalled;
    public UITexture gridTextureBackground;
    public UIPanel gridPanel;
    public UIScrollView gridScrollView;
    public UISprite secondaryPrefabLink;
    public UISprite secondaryPrefabBackground;
    public UISprite secondaryPrefabToggle;
    public CIHelperBasePartEndpoint partPrefabEndpoint;
    public CIHelperBasePartGroup partPrefabGroup;
    public UISpriteCollection linkSpriteCollection;
    public Transform linkHolder;
    public CIHelperBasePartLink linkPrefab;
    /// <summary>
    /// Background color is used for every link segment; the foreground colors are set per link in
    /// RedrawStatus from the child part's state.
    /// </summary>
    public Color linkColorBackground;
    public Color linkColorForegroundLocked;
    public Color linkColorForegroundUnlockedImpossible;
    public Color linkColorForegroundUnlockedBuildable;
    public Color linkColorForegroundInstalled;
    /// <summary>
    /// Horizontal gap between a socket sprite and the point where its link line starts or ends.
    /// </summary>
    public int linkOffset = 6;
    /// <summary>
    /// Length of the horizontal run out of each socket before a link bends, used only for links
    /// whose ends are at different heights.
    /// </summary>
    public int linkExtensionSize = 32;
    /// <summary>
    /// Length cut off each bend of a bent link, so the corner becomes a short diagonal.
    /// </summary>
    public int linkCornerSize = 8;
    /// <summary>
    /// One entry per drawn link, filled in RedrawGrid, so RedrawStatus can find and recolor the
    /// socket sprites and foreground segments of a given parent and child pair.
    /// </summary>
    private List<LinkDescription> linkDescriptions = new List<LinkDescription>();
    /// <summary>
    /// Height of each extra background strip stacked under a part with more than one slot, and the
    /// vertical step between strips.
    /// </summary>
    public int partBackgroundHeight = 16;
    public int installOffsetHorizontal = 64;
    public int installOffsetVertical = 64;
    public Transform partsHolder;
    public CIHelperBasePart partsPrefab;
    /// <summary>
    /// Part key to spawned UI object. It holds only parts that are not hidden and have UI data, and
    /// it is rebuilt by RedrawGrid.
    /// </summary>
    private Dictionary<string, CIHelperBasePart> partsInstances = new Dictionary<string, CIHelperBasePart>();

    /// <summary>
    /// True only while an instance has been registered and the application is playing.
    /// </summary>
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
    }

    /// <summary>
    /// Entry closes the process view and other base views, then disables this page's nav button so
    /// it is not re-entered from itself. The stats page is entered before the grid is built,
    /// because hovering parts later redraws it. The input context is entered here; UpdateActive
    /// reads input only inside it.
    /// </summary>
    public override void TryEntry()
    {
        if (entered) { return; }

        base.TryEntry();

        CIViewOverworldProcess.ins.TryExit();
        CIViewOverworldNav.ins.TryExitBaseViews(this);
        CIViewOverworldNav.ins.buttonBaseParts.available = false;
        CIViewOverworldRoot.ins.RecheckUIVisibility();
        CIViewBaseHeader.ins.OnHeaderChange(headerTextMain, headerColor);
        CIViewBaseHeader.ins.OnBackButtonStatus(false, null);
        CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Stats);
        CIViewInternalBuildInfo.ins.RefreshPosition();
        Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(1f);

        AudioUtility.CreateAudioEvent("transition_base_short");
        AudioUtility.CreateAudioEvent("ui_crawler_view_select_upgrades");

        InputHelper.EnterInputContext(inputContext);

        CIViewBaseStats.ins.TryEntry();
        // Full rebuild with scroll reset, so each entry starts at the default view.
        RedrawGrid(true);

        RefreshControlHint();

        // Opens the upgrades tutorial only when the base holds the given memory key.
        if (OverworldUtility.IsMemoryPresent(IDUtility.playerBasePersistent, "world_internal_cta_upgrades"))
        {
            CIViewTutorial.ins.OnTutorialStartFromKey("base_upgrades", false);
        }
    }

    /// <summary>
    /// Mirrors TryEntry: leaves the stats page, re-enables the nav button and leaves the input
    /// context. It does nothing if the page was not entered.
    /// </summary>
    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered) { return; }
        
        base.TryExit(callbackOnComplete);
        CIViewBaseStats.ins.TryExit();
        CIViewOverworldProcess.ins.TryExit();
        
        CIViewOverworldNav.ins.buttonBaseParts.available = true;
        
        InputHelper.ExitInputContext(inputContext);
    }

    /// <summary>
    /// Pans the grid with movement input. Input x moves horizontally and input z moves vertically.
    /// Clip offset and panel position are kept as negatives of each other, which moves the visible
    /// window over the content. RestrictWithinBounds then pulls it back inside the content, and the
    /// scrollbars are updated to match.
    /// </summary>
    protected override void UpdateActive()
    {
        if (!InputHelper.IsInputAvailableInContext(inputContext, true)) { return; }
        
        base.UpdateActive();

        Vector3 inputMovement = InputHelper.GetInputForMovement();
        if (inputMovement != Vector3.zero)
        {
            Vector2 clipOffsetNew = gridPanel.clipOffset;
            // Example: input (1, 0, 0.5) with both speeds at 1 moves the clip offset by (1, 0.5)
            // this frame.
            clipOffsetNew += new Vector2(inputMovement.x * scrollSpeedHorizontal, inputMovement.z * scrollSpeedVertical);
            gridPanel.clipOffset = clipOffsetNew;
            gridPanel.transform.localPosition = -clipOffsetNew;
            
            gridScrollView.RestrictWithinBounds(true, true, true);
            gridScrollView.UpdateScrollbars(false);
        }
    }

    public UILabel NavigationHintLabel;
    /// <summary>
    /// Movement actions whose bindings are inserted into the second navigation hint, in this order.
    /// </summary>
    List<string> inputActionsNavigation = new List<string>() { "global_move_vertical_pos", "global_move_horizontal_neg", "global_move_vertical_neg", "global_move_horizontal_pos" };
    private void RefreshControlHint()
    {
        string textNavigation1 = Txt.Get("ui_base", "upgrades_hint_navigation1");
        string textNavigation2 = Txt.Get("ui_base", "upgrades_hint_navigation2");
        // TextLibraryHelper inserts the bindings of the listed actions into the second hint text.
        textNavigation2 = TextLibraryHelper.InsertInputActionList(textNavigation2, inputActionsNavigation, true);
        NavigationHintLabel.text = textNavigation1 + "\n\n" + textNavigation2;
    }

    /// <summary>
    /// Destroys and respawns every part, endpoint, group marker, socket and link, then recolors
    /// through RedrawStatus. With resetScroll false the current scroll position is kept.
    /// </summary>
    public void RedrawGrid(bool resetScroll)
    {
        // Old children and records must be cleared first; otherwise objects would pile up and
        // partsInstances.Add would throw on the repeated keys.
        UtilityGameObjects.ClearChildren(partsHolder);
        UtilityGameObjects.ClearChildren(linkHolder);
        linkDescriptions.Clear();
        linkSpriteCollection.Clear();

        partsInstances.Clear();
        SortedDictionary<string, DataContainerBasePart> dictionary = DataMultiLinker<DataContainerBasePart>.data;

        // Determine size by finding extents
        Vector2Int extentsHorizontal = Vector2Int.zero;
        Vector2Int extentsVertical = Vector2Int.zero;
        foreach (var kvp in dictionary)
        {
            DataContainerBasePart part = kvp.Value;
            if (part.hidden) { continue; }

            DataBlockBasePartUI partUI = part.ui;
            if (partUI == null) { continue; }

            if (partUI.positionX < extentsHorizontal.x) { extentsHorizontal = new Vector2Int(partUI.positionX, extentsHorizontal.y); }
            if (partUI.positionX > extentsHorizontal.y) { extentsHorizontal = new Vector2Int(extentsHorizontal.x, partUI.positionX); }
            if (partUI.positionY < extentsVertical.x) { extentsVertical = new Vector2Int(partUI.positionY, extentsVertical.y); }
            if (partUI.positionY > extentsVertical.y) { extentsVertical = new Vector2Int(extentsVertical.x, partUI.positionY); }
        }

        // Cell span plus three cells, giving 1.5 cells of margin on each side. Example: x from -1
        // to 4 spans 5, so (5 + 3) * 192 = 1536 units wide.
        Vector2Int gridSize = extentsHorizontal;
        gridSize = new Vector2Int(gridSize.y - gridSize.x, extentsVertical.y - extentsVertical.x);
        gridSize = new Vector2Int((gridSize.x + 3) * gridStepHorizontal, (gridSize.y + 3) * gridStepVertical);
        gridTextureBackground.SetDimensions(gridSize.x, gridSize.y);
        linkSpriteCollection.SetDimensions(gridSize.x, gridSize.y);

        // Lower-left corner of the background, placed 1.5 cells before the lowest extent. Example:
        // min x -1 gives -192 - 288 = -480. Link points are later made relative to this same
        // origin.
        Vector3 positionOrigin = new Vector3(extentsHorizontal.x * gridStepHorizontal - gridStepHorizontal * 1.5f, extentsVertical.x * gridStepVertical - gridStepVertical * 1.5f, 0f);
        gridTextureBackground.transform.localPosition = positionOrigin;
        linkSpriteCollection.transform.localPosition = positionOrigin;

        Vector4 gridPanelClipRegion = gridPanel.baseClipRegion;
        // The z and w components of an NGUI clip region are its width and height.
        Vector2 gridPanelSize = new Vector2(gridPanelClipRegion.z, gridPanelClipRegion.w);
        // Default horizontal scroll: half the panel width less half a cell. With a 1920-wide clip
        // region this is 960 - 96 = 864, which shifts the view so the leftmost columns appear near
        // the left edge.
        Vector2 offsetTarget = new Vector2(Mathf.RoundToInt(gridPanelSize.x / 2f) - gridStepHorizontal * 0.5f, 0f);
        if (resetScroll)
        {
            gridPanel.clipOffset = offsetTarget;
            gridPanel.transform.localPosition = -offsetTarget;

            // If a spring is attached, its target is moved to the new position too, so it does not
            // pull the panel back toward an earlier target.
            SpringPanel spring = gridPanel.GetComponent<SpringPanel>();
            if (spring != null)
            {
                spring.target = -offsetTarget;
            }
        }

        // Widens the background to the panel width plus two cells, so a narrow tree still fills
        // the visible area.
        if (gridTextureBackground.width < gridPanelSize.x + gridStepHorizontal * 2)
        {
            gridTextureBackground.width = Mathf.RoundToInt(gridPanelSize.x) + gridStepHorizontal * 2;
        }

        // Make parts for each visible item and populate grid
        foreach (var kvp in dictionary)
        {
            string key = kvp.Key;
            DataContainerBasePart part = kvp.Value;
            if (part.hidden) { continue; }

            DataBlockBasePartUI partUI = part.ui;
            if (partUI == null) { continue; }

            CIHelperBasePart partInstance = UIHelper.CreateUIObject(partsPrefab, partsHolder);
            partInstance.gameObject.SetActive(true);
            partInstance.name = key;
            partsInstances.Add(key, partInstance);

            partInstance.transform.localPosition = new Vector3(partUI.positionX * gridStepHorizontal, partUI.positionY * gridStepVertical, 0f);
            partInstance.spriteIcon.spriteName = partUI.icon;
            partInstance.spriteIcon.MakePixelPerfect();

            partInstance.button.tooltipHeader = partUI.textName;
            partInstance.button.tooltipContent = partUI.textDesc;
            // Each callback carries the part key as its argument. Installing is bound to the long
            // click only, and removing to a long click on the separate remove button.
            partInstance.button.callbackOnHoverStart = new UICallback(OnPartHoverStart, key);
            partInstance.button.callbackOnHoverEnd = new UICallback(OnPartHoverEnd);
            partInstance.button.callbackOnClickLong = new UICallback(OnPartInstallRequest, key);

            partInstance.buttonRemove.callbackOnClickLong = new UICallback(OnPartRemoveRequest, key);
            partInstance.buttonRemove.tooltipColorCustom = true;
            partInstance.buttonRemove.tooltipColor = textColorBackgroundWarning;

            // Endpoint and group markers are siblings placed at the part's position, not children
            // of it, so they are cleared along with partsHolder.
            if (partUI.endpoint)
            {
                CIHelperBasePartEndpoint endpoint = UIHelper.CreateUIObject(partPrefabEndpoint, partsHolder);
                endpoint.gameObject.SetActive(true);
                endpoint.name = key + "_endpoint";
                endpoint.transform.localPosition = partInstance.transform.localPosition;
            }

            if (partUI.group != null)
            {
                CIHelperBasePartGroup group = UIHelper.CreateUIObject(partPrefabGroup, partsHolder);
                group.gameObject.SetActive(true);
                group.name = key + "_group";
                group.transform.localPosition = partInstance.transform.localPosition;
                group.labelHeader.text = partUI.group.textName; 
            }

            // Clears any children the instantiated prefab brings in its holders, so sockets and
            // strips are only the ones spawned below.
            UtilityGameObjects.ClearChildren(partInstance.holderLinksIn);
            UtilityGameObjects.ClearChildren(partInstance.holderLinksOut);
            UtilityGameObjects.ClearChildren(partInstance.holderSecondaryBackgrounds);
            // Builds one toggle and one background per slot. Slot 0 reuses the main background,
            // and the other slots get spawned strips. RedrawStatus indexes both lists up to limit,
            // so they must hold exactly limit entries.
            if (part.limit > 0)
            {
                partInstance.spritesToggles = new List<UISprite>(part.limit);
                partInstance.spritesBackgrounds = new List<UISprite>(part.limit);
                partInstance.spritesBackgrounds.Add(partInstance.spriteBackgroundMain);

                // Centers the row of toggles, 20 units apart. For limit 3 the offset is -20,
                // giving toggles at -20, 0 and 20.
                int toggleOffset = -Mathf.RoundToInt((part.limit - 1) * 20 * 0.5f);
                for (int i = 0; i < part.limit; i++)
                {
                    UISprite instanceToggle = UIHelper.CreateUIObject(secondaryPrefabToggle, partInstance.holderToggles);
                    instanceToggle.transform.localPosition = new Vector3(toggleOffset + i * 20, 0f, 0f);
                    partInstance.spritesToggles.Add(instanceToggle);

                    // Each extra strip sits one strip lower, is 8 units narrower and fades by 0.1.
                    // Slot 1 is at y 0 with width 88 and alpha 0.9, and slot 2 is at y 16 with
                    // width 80 and alpha 0.8.
                    if (i > 0)
                    {
                        UISprite instanceBackground = UIHelper.CreateUIObject(secondaryPrefabBackground, partInstance.holderSecondaryBackgrounds);
                        instanceBackground.transform.localPosition = new Vector3(0f, partBackgroundHeight * (i - 1), 0f);
                        instanceBackground.width = 96 - 8 * i;
                        instanceBackground.height = partBackgroundHeight;
                        instanceBackground.alpha = 1f - 0.1f * i;
                        partInstance.spritesBackgrounds.Add(instanceBackground);
                    }
                }
            }
        }

        // Determine link visual offsets based on parent-child relationships
        List<Vector3> linkPositions = new List<Vector3>();
        Vector3 vectorLeft = Vector3.left;
        Vector3 vectorRight = Vector3.right;
        int spriteIndex = 0;
        int linkCount = 0;

        foreach (var kvp in dictionary)
        {
            string key = kvp.Key;
            // Parts without an instance have no sockets to attach to.
            if (!partsInstances.ContainsKey(key)) { continue; }
            CIHelperBasePart partInstance = partsInstances[key];

            DataContainerBasePart part = kvp.Value;
            if (part.hidden) { continue; }

            if (part.children == null || part.children.Count == 0) { continue; }
            // Children are walked in reverse, so the last listed child gets the top socket on the
            // parent.
            for (int i = part.children.Count - 1; i >= 0; i--)
            {
                DataBlockBasePartChild child = part.children[i];
                string keyChild = child.key;

                DataContainerBasePart dataChild = child.data;
                // A child that is missing, hidden or has no instance gets no link.
                if (dataChild == null || dataChild.hidden) { continue; }

                if (!partsInstances.ContainsKey(keyChild)) { continue; }
                CIHelperBasePart partInstanceChild = partsInstances[keyChild];

                // Prevent a link from being drawn between parts at the same position
                if ((partInstanceChild.transform.localPosition - partInstance.transform.localPosition).magnitude < 10f)
                {
                    Debug.LogWarning("Can't display connection between " + key + " and " + keyChild + " - same positions");
                    continue;
                }

                // Spawn sprites for both parts to tell them that they're connected
                
                LinkDescription link = new LinkDescription();
                linkDescriptions.Add(link);
                link.partKeyParent = key;
                link.partKeyChild = keyChild;
                link.spriteRootParent = UIHelper.CreateUIObject(secondaryPrefabLink, partInstance.holderLinksOut);
                // Sockets stack downward 16 units apart. The counters on each instance hold how
                // many out and in sockets it already has.
                link.spriteRootParent.transform.localPosition = new Vector3(0f, -16f * partInstance.countLinksOut, 0f);
                partInstance.countLinksOut++;
                link.spriteRootChild = UIHelper.CreateUIObject(secondaryPrefabLink, partInstanceChild.holderLinksIn);
                link.spriteRootChild.transform.localPosition = new Vector3(0f, -16f * partInstanceChild.countLinksIn, 0f);
                partInstanceChild.countLinksIn++;

                // Both ends are converted into the link collection's local space by subtracting
                // the shared origin. The parent end is pushed right of its socket and the child
                // end left of its socket by linkOffset.
                Vector3 positionRoot = partInstance.transform.localPosition + partInstance.holderLinksOut.localPosition + link.spriteRootParent.transform.localPosition + vectorRight * linkOffset - positionOrigin;
                Vector3 positionChild = partInstanceChild.transform.localPosition + partInstanceChild.holderLinksIn.localPosition + link.spriteRootChild.transform.localPosition + vectorLeft * linkOffset - positionOrigin;

                linkPositions.Clear();

                // Ends at the same height give a straight two-point line. Otherwise a six-point
                // path is built: root, run out right, bend toward the child's run, bend back, run
                // in left, child.
                if (positionRoot.y.RoughlyEqual(positionChild.y))
                {
                    linkPositions.Add(positionRoot);
                    linkPositions.Add(positionChild);
                }
                else
                {
                    // Corner points before trimming. Example: root at (0, 0) with extension 32 and
                    // offsetStart 0 gives a corner at (32, 0). With corner size 8, cornerD is at
                    // (24, 0) and cornerU is 8 units from (32, 0) toward the child corner, so the
                    // bend is cut diagonally.
                    Vector3 cornerRootPoint = positionRoot + vectorRight * (linkExtensionSize + child.offsetStart);
                    Vector3 cornerChildPoint = positionChild + vectorLeft * (linkExtensionSize + child.offsetEnd);
                    Vector3 cornersHorizontal = Vector3.Normalize(cornerChildPoint - cornerRootPoint);

                    Vector3 cornerD = cornerRootPoint + vectorLeft * linkCornerSize;
                    Vector3 cornerU = cornerRootPoint + cornersHorizontal * linkCornerSize;
                    Vector3 cornerC = cornerChildPoint - cornersHorizontal * linkCornerSize;
                    Vector3 cornerZ = cornerChildPoint + vectorRight * linkCornerSize;

                    linkPositions.Add(positionRoot);
                    linkPositions.Add(cornerD);
                    linkPositions.Add(cornerU);
                    linkPositions.Add(cornerC);
                    linkPositions.Add(cornerZ);
                    linkPositions.Add(positionChild);
                }

                // Each layer reserves one index per path point. Segments, one fewer than points,
                // are added from the start of the block.
                int spriteCount = linkPositions.Count;
                link.spriteCountBackground = spriteCount;
                link.spriteIndexStartBackground = spriteIndex;

                link.spriteCountForeground = spriteCount;
                link.spriteIndexStartForeground = spriteIndex + spriteCount;

                // Background segments: each runs between consecutive points. The start is pulled
                // back 2 units and the length grows by 4, so the 8-unit-wide pieces overlap at the
                // joints.
                for (int j = 0; j < spriteCount - 1; j++)
                {
                    int spriteIndexNow = spriteIndex + j;

                    Vector3 linkStart = linkPositions[j];
                    Vector3 linkEnd = linkPositions[j + 1];
                    Vector3 linkDir = linkEnd - linkStart;
                    float linkLength = linkDir.magnitude;
                    Vector3 linkDirNormalized = linkDir.normalized;

                    Vector3 linkEuler = Quaternion.LookRotation(linkDirNormalized).eulerAngles;

                    // Rotation about Z measured from +X. A segment pointing straight down gives
                    // -90, and the pivot (0, 0.5) anchors the sprite at its start, centered across
                    // its width.
                    float linkAngle = Vector3.SignedAngle(Vector3.right, linkDirNormalized, Vector3.forward);

                    linkStart -= linkDirNormalized * 2.0f;
                    linkLength += 4f;

                    linkSpriteCollection.AddSprite(spriteIndexNow, "rect_fill", linkStart, linkLength, 8f, linkColorBackground, new Vector2(0f, 0.5f), linkAngle);
                }

                // Moves to the foreground block of this link, which starts right after its
                // background block.
                spriteIndex += spriteCount;

                // Foreground lines over the background, with a smaller overlap of 0.5 at the start
                // and 1 in length. They start in the locked color; RedrawStatus recolors them from
                // the child's state.
                for (int j = 0; j < spriteCount - 1; j++)
                {
                    int spriteIndexNow = spriteIndex + j;

                    Vector3 linkStart = linkPositions[j];
                    Vector3 linkEnd = linkPositions[j + 1];
                    Vector3 linkDir = linkEnd - linkStart;
                    float linkLength = linkDir.magnitude;
                    Vector3 linkDirNormalized = linkDir.normalized;

                    Vector3 linkEuler = Quaternion.LookRotation(linkDirNormalized).eulerAngles;

                    float linkAngle = Vector3.SignedAngle(Vector3.right, linkDirNormalized, Vector3.forward);

                    linkStart -= linkDirNormalized * 0.5f;
                    linkLength += 1f;
                    linkSpriteCollection.AddSprite(spriteIndexNow, "line_horizontal_2px", linkStart, linkLength, 16f, linkColorForegroundLocked, new Vector2(0f, 0.5f), linkAngle);
                }

                linkCount++;
                // Moves past the foreground block, so the next link starts on fresh indices.
                spriteIndex += spriteCount;
            }
        }

        // Colors and tooltips depend on saved state and are applied after the layout. The collider
        // list is refreshed because every button was just recreated.
        RedrawStatus();
        RefreshColliderList();
    }

    /// <summary>
    /// Recolors every spawned part, slot and link and rewrites all tooltips from the installed
    /// counts, unlock state and inventory. It returns without changes when there is no player base.
    /// Objects come from the last RedrawGrid.
    /// </summary>
    public void RedrawStatus()
    {
        PersistentEntity basePersistent = IDUtility.playerBasePersistent;
        if (basePersistent == null) { return; }
        
        OverworldContext context = Contexts.sharedInstance.overworld;

        SortedDictionary<string, DataContainerBasePart> parts = DataMultiLinker<DataContainerBasePart>.data;

        // Installed count per part key. A key that is not present counts as 0 installed.
        SortedDictionary<string, int> partsInstalled = context.hasBasePartsInstalled ? context.basePartsInstalled.s : null;
        bool hasPartsInstalled = partsInstalled != null && partsInstalled.Count > 0;

        // Cache hex values for text colors to avoid repeatedly converting from Color32 to Color to string
        string textColorHexLocked = textColorLocked.ToHexTagRGB();
        string textColorHexUnlockedImpossible = textColorUnlockedImpossible.ToHexTagRGB();
        string textColorHexUnlockedBuildable = textColorUnlockedBuildable.ToHexTagRGB();
        string textColorHexInstalled = textColorInstalled.ToHexTagRGB();

        foreach (var kvp in parts)
        {
            string key = kvp.Key;
            if (!partsInstances.ContainsKey(key)) { continue; }

            DataContainerBasePart part = kvp.Value;
            if (part.ui == null || part.hidden) { continue; }
            DataBlockBasePartUI partUI = part.ui;
            CIHelperBasePart partInstance = partsInstances[key];

            int amount = hasPartsInstalled && partsInstalled.ContainsKey(key) ? partsInstalled[key] : 0;
            int limit = part.limit;

            bool partInstalled = amount > 0;
            // Full means every slot is filled. With limit 0 and nothing installed this is also
            // true.
            bool partFull = amount == limit;
            bool partUnlocked = BasePartUtility.IsPartUnlocked(part);
            bool partBuildable = BasePartUtility.IsPartBuildable(part);

            // Color for links into this part and their sockets. Any installed instance wins, then
            // unlocked and buildable, then unlocked, then locked.
            Color foregroundColorDefault = linkColorForegroundLocked;
            Color backgroundColorDefault = textColorBackgroundLocked;
            string textColorHexDefault = textColorHexLocked;
            if (partInstalled)
            {
                foregroundColorDefault = linkColorForegroundInstalled;
            }
            else if (partUnlocked)
            {
                if (partBuildable)
                {
                    foregroundColorDefault = linkColorForegroundUnlockedBuildable;
                }
                else
                {
                    foregroundColorDefault = linkColorForegroundUnlockedImpossible;
                }
            }

            // Tooltip colors follow full rather than installed. A buildable part with 1 of 3
            // installed still shows the buildable colors.
            if (partFull)
            {
                backgroundColorDefault = textColorBackgroundInstalled;
                textColorHexDefault = textColorHexInstalled;
            }
            else if (partUnlocked)
            {
                if (partBuildable)
                {
                    backgroundColorDefault = textColorBackgroundUnlockedBuildable;
                    textColorHexDefault = textColorHexUnlockedBuildable;
                }
                else
                {
                    backgroundColorDefault = textColorBackgroundUnlockedImpossible;
                    textColorHexDefault = textColorHexUnlockedImpossible;
                }
            }

            // Slot i is filled when amount exceeds i. With amount 2 and limit 3, slots 0 and 1 are
            // on and slot 2 is off. The icon takes the color of the last slot, so it shows the
            // installed color only when the part is full.
            for (int i = 0; i < limit; i++)
            {
                bool amountExists = amount > i;
                UISprite spriteToggle = partInstance.spritesToggles[i];
                UISprite spriteBackground = partInstance.spritesBackgrounds[i];

                Color foregroundColor = GetColorForeground(partUnlocked, partBuildable, amountExists);
                Color backgroundColor = GetColorBackground(partUnlocked, partBuildable, amountExists);
                spriteBackground.color = backgroundColor;
                spriteToggle.color = foregroundColor;
                spriteToggle.spriteName = amountExists ? "s_toggle_on" : "s_toggle_off";

                if (i == limit - 1)
                {
                    partInstance.spriteIcon.color = foregroundColor;
                    partInstance.spriteIconFrame.color = foregroundColor.WithAlpha(partInstance.spriteIconFrame.alpha);
                    partInstance.spriteIconBackground.color = foregroundColor.WithAlpha(partInstance.spriteIconBackground.alpha);
                    partInstance.spriteBackgroundRemove.color = partColorBackgroundInstalled;
                }
            }

            // Removable only when installed, flagged removable, not preinstalled, and no visible
            // child has any instance installed. Children must come out before their parent.
            bool removable = partInstalled && part.removable && !part.preinstalled;
            if (part.children != null && part.children.Count > 0)
            {
                for (int i = 0, iCount = part.children.Count; i < iCount; i++)
                {
                    DataBlockBasePartChild child = part.children[i];
                    string keyChild = child.key;
                    DataContainerBasePart dataChild = child.data;

                    if (dataChild != null && !dataChild.hidden)
                    {
                        int amountChild = hasPartsInstalled && partsInstalled.ContainsKey(keyChild) ? partsInstalled[keyChild] : 0;
                        if (amountChild > 0) 
                        { 
                            removable = false;
                            break; 
                        }
                    }
                }
            }

            partInstance.buttonRemove.gameObject.SetActive(removable);

            // Update button properties and tooltip

            bool buttonLongPress = partUnlocked && partBuildable && amount < limit;
            partInstance.button.available = true;
            partInstance.button.longPressUsed = buttonLongPress;
            partInstance.button.audio.onClick.eventRegisteredKey = buttonLongPress ? "UpgradeInstallHoldStart" : "UpgradeInvalid";
            partInstance.button.tooltipColorCustom = true;
            partInstance.button.tooltipColor = backgroundColorDefault;

            // The shared builder holds this part's tooltip. Tags in square brackets are NGUI
            // markup: hex colors, [b] bold, two-digit alpha such as [aa], and [-] to end a color.
            sb.Clear();
            sb.Append(textColorHexDefault);
            sb.Append("[b]");
            // Single-slot parts show one status. Multi-slot parts put locked before full, may
            // prefix a partial note, and add a count line such as "— 2 / 3".
            if (limit <= 1)
            {
                if (partFull) { sb.Append(Txt.Get("ui_base", "upgrades_desc_installed")); }
                else if (partUnlocked)
                {
                    if (partBuildable) { sb.Append(Txt.Get("ui_base", "upgrades_desc_buildable")); }
                    else { sb.Append(Txt.Get("ui_base", "upgrades_desc_not_buildable")); }
                }
                else { sb.Append(Txt.Get("ui_base", "upgrades_desc_locked")); }
            }
            else
            {
                if (!partUnlocked) { sb.Append(Txt.Get("ui_base", "upgrades_desc_locked")); }
                else if (partFull) { sb.Append(Txt.Get("ui_base", "upgrades_desc_installed_fully")); }
                else 
                {
                    if (partInstalled)
                    {
                        sb.Append(Txt.Get("ui_base", "upgrades_desc_installed_partially"));
                        sb.Append(" / ");
                    }
                    
                    if (partBuildable) { sb.Append(Txt.Get("ui_base", "upgrades_desc_buildable")); }
                    else { sb.Append(Txt.Get("ui_base", "upgrades_desc_not_buildable")); }
                }

                sb.Append("\n — ");
                sb.Append(amount);
                sb.Append(" / ");
                sb.Append(limit);
            }
            sb.Append("[/b]");
            sb.Append("[-]");

            sb.Append("\n\n");
            sb.Append(partUI.textDesc);

            // Dependencies

            if (!partUnlocked && part.unlock != null && part.unlock.dependencies != null && part.unlock.dependencies.Count > 0)
            {
                sb.Append("\n\n");
                sb.Append("[aa]" + Txt.Get("ui_base", "upgrades_desc_unlock_requirements") + ": [ff]");

                foreach (DataBlockBasePartDependency dependency in part.unlock.dependencies)
                {
                    // Dependencies that are missing, hidden or without UI data are skipped
                    // silently.
                    DataContainerBasePart dependencyPart = DataMultiLinker<DataContainerBasePart>.GetEntry(dependency.key, false);
                    if (dependencyPart == null || dependencyPart.hidden || dependencyPart.ui == null) { continue; }
                    
                    sb.Append("\n[aa] — ");
                    sb.Append(dependencyPart.ui.textName);
                    sb.Append(": [ff]");

                    bool dependencyMet = true;
                    int dependencyAmount = hasPartsInstalled && partsInstalled.ContainsKey(dependency.key) ? partsInstalled[dependency.key] : 0;
                    if (dependency.required)
                    {
                        if (dependencyAmount < 1) { dependencyMet = false; }
                    }
                    else
                    {
                        if (dependencyAmount > 0) { dependencyMet = false; }
                    }

                    if (!dependencyMet) { sb.Append("[ff9999]"); }

                    if (dependency.required)
                    {
                        sb.Append(Txt.Get("ui_base", "upgrades_desc_needed"));
                    }
                    else
                    {
                        sb.Append(Txt.Get("ui_base", "upgrades_desc_blocking"));
                    }

                    if (!dependencyMet) { sb.Append("[-]"); }
                }
            }

            // Cost

            if (!partFull)
            {
                if (part.cost != null)
                {
                    sb.Append("\n\n");
                    sb.Append("[aa]" + Txt.Get("ui_base", "upgrades_desc_cost") + ": [ff]");
                    
                    DataBlockBasePartCost cost = part.cost;
                    if (cost.resources != null && cost.resources.Count > 0)
                    {
                        SortedDictionary<string, float> resources = basePersistent.hasInventoryResources ? basePersistent.inventoryResources.s : null;
                        foreach (var costKVP in cost.resources)
                        {
                            string resourceKey = costKVP.Key;
                            int resourceAmount = costKVP.Value;
                            DataContainerResource resource = DataMultiLinker<DataContainerResource>.GetEntry(resourceKey, false);
                            if (resource == null) { continue; }

                            float resourceAmountStored = resources != null && resources.ContainsKey(resourceKey) ? resources[resourceKey] : 0f;
                            bool resourceAmountMet = BasePartUtility.skipCosts || (resourceAmountStored >= resourceAmount);

                            sb.Append("\n[aa] — ");
                            sb.Append(resource.textName);
                            sb.Append(" (");
                            sb.Append(Mathf.RoundToInt(resourceAmountStored));
                            sb.Append("): [ff]");

                            if (!resourceAmountMet) { sb.Append("[ff9999]"); }
                            sb.Append(resourceAmount);
                            if (!resourceAmountMet) { sb.Append("[-]"); }
                        }
                    }
                }
                else
                {
                    sb.Append("\n\n");
                    sb.Append("[aa]" + Txt.Get("ui_base", "upgrades_desc_no_cost") + "[ff]");
                }
            }

            // Effects

            if (part.effect != null) { AppendEffectText(part.effect, Txt.Get("ui_base", "upgrades_desc_effect")); }

            // Per-instance effects follow the general effect, each labelled with its instance
            // number, for example "(2)".
            if (part.effectPerInstance != null)
            {
                foreach (var kvpEffect in part.effectPerInstance)
                {
                    int instance = kvpEffect.Key;
                    DataBlockBasePartEffect effect = kvpEffect.Value;
                    AppendEffectText(effect, string.Format("{0} ({1})", Txt.Get("ui_base", "upgrades_desc_effect"), instance));
                }
            }

            partInstance.button.tooltipContent = sb.ToString();

            // Link colors

            if (part.parents == null) { continue; }
            foreach (DataBlockBasePartParent parentBlock in part.parents)
            {
                if (parentBlock == null || string.IsNullOrEmpty(parentBlock.key)) { continue; }
                string keyParent = parentBlock.key;

                if (!partsInstances.ContainsKey(keyParent)) { continue; }

                foreach (LinkDescription link in linkDescriptions)
                {
                    if (link.partKeyParent != keyParent || link.partKeyChild != key) { continue; }
                    link.spriteRootParent.color = foregroundColorDefault;
                    link.spriteRootChild.color = foregroundColorDefault;

                    int indexStart = link.spriteIndexStartForeground;
                    int indexEnd = link.spriteIndexStartForeground + link.spriteCountForeground;
                    for (int i = indexStart; i < indexEnd; i++)
                    {
                        linkSpriteCollection.SetColor(i, foregroundColorDefault);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Slot color precedence: filled, then unlocked and buildable, then unlocked, then locked. The
    /// installed argument receives the per-slot filled flag, not the part-wide state.
    /// </summary>
    private Color GetColorForeground(bool unlocked, bool buildable, bool installed)
    {
        Color result = partColorForegroundLocked;
        if (installed) { result = partColorForegroundInstalled; }
        else if (unlocked)
        {
            if (buildable) { result = partColorForegroundUnlockedBuildable; }
            else { result = partColorForegroundUnlockedImpossible; }
        }
        return result;
    }

    private Color GetColorBackground(bool unlocked, bool buildable, bool installed)
    {
        Color result = partColorBackgroundLocked;
        if (installed) { result = partColorBackgroundInstalled; }
        else if (unlocked)
        {
            if (buildable) { result = partColorBackgroundUnlockedBuildable; }
            else { result = partColorBackgroundUnlockedImpossible; }
        }
        return result;
    }

    /// <summary>
    /// Shared by RedrawStatus and AppendEffectText. RedrawStatus clears it before each tooltip, so
    /// AppendEffectText must only be called while a tooltip is being built.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    
    /// <summary>
    /// Appends one effect block to the shared builder. The header is written only when the first
    /// stat resolves, so an effect with no known stats adds nothing. Group names are prefixed
    /// unless the group is empty or "z_other". Multiply values get "×", and positive Offset values
    /// get "+". Values use "0.##", so 1.5 prints "1.5" and 2 prints "2".
    /// </summary>
    private void AppendEffectText(DataBlockBasePartEffect effect, string prefix)
    {
        if (effect == null || effect.stats == null || effect.stats.Count == 0) { return; }

        bool startedWriting = false;
        foreach (var pair in effect.stats)
        {
            DataContainerBaseStat stat = DataMultiLinker<DataContainerBaseStat>.GetEntry(pair.key, false);
            if (stat == null) { continue; }

            DataContainerBaseStatGroup statGroup = (!string.IsNullOrEmpty(stat.group) && stat.group != "z_other") ? DataMultiLinker<DataContainerBaseStatGroup>.GetEntry(stat.group) : null;

            if (!startedWriting)
            {
                startedWriting = true;
                sb.Append("\n\n");
                sb.Append("[aa]");
                sb.Append(prefix);
                sb.Append(":[ff]");
            }

            sb.Append("\n[aa] — ");

            if (statGroup != null)
            {
                sb.Append(statGroup.textName);
                sb.Append(" / ");
            }

            sb.Append(stat.textName);
            sb.Append(": [ff]");

            if (pair.modifier == BaseStatModifier.Multiply)
            {
                sb.Append("×");
            }
            else if (pair.modifier == BaseStatModifier.Offset)
            {
                if (pair.value > 0)
                {
                    sb.Append("+");
                }
                else
                {
                    sb.Append("-");
                }
            }
            sb.Append(pair.value.ToString("0.##"));
        }
    }

    /// <summary>
    /// Set true only when a hovered part has effects to compare, and cleared on hover end or on a
    /// hover over a part without effects.
    /// </summary>
    private bool hoveringOverEffects = false;
    /// <summary>
    /// The key comes from a remove button created in RedrawGrid, so partsInstances holds it. The
    /// result of the removal is not checked before logging. Only RedrawStatus runs, since the
    /// layout does not change, and ending the hover puts the stats page back without a comparison.
    /// </summary>
    private void OnPartRemoveRequest(object arg)
    {
        string keyPart = arg as string;
        if (string.IsNullOrEmpty(keyPart)) { return; }

        BasePartUtility.TryRemovePart(keyPart);

        DataContainerBasePart part = DataMultiLinker<DataContainerBasePart>.GetEntry(keyPart);
        if (part == null) { return; }
        CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_upgrade_removed") + ": " + part.ui.textName, "warning_primary", UIColorType.Hover);

        RedrawStatus();
        CIViewSharedPopups.AddPopupOnWidget(partsInstances[keyPart].widget);

        OnPartHoverEnd();
    }

    /// <summary>
    /// Installs through BasePartUtility and returns early if that fails, so no resources are spent
    /// on a failed install. On success each cost is subtracted from the inventory unless costs are
    /// skipped, then the page is recolored, a popup is shown on the part and the install sound
    /// plays if one is set.
    /// </summary>
    private void OnPartInstallRequest(object arg)
    {
        PersistentEntity persistent = IDUtility.playerBasePersistent;
        if (persistent == null) { return; }

        string keyPart = arg as string;
        if (string.IsNullOrEmpty(keyPart)) { return; }

        DataContainerBasePart part = DataMultiLinker<DataContainerBasePart>.GetEntry(keyPart);
        if (part == null) { return; }

        if (!BasePartUtility.TryInstallPart(part, true, true)) { return; }

        if (!BasePartUtility.skipCosts && part.cost != null && part.cost.resources != null && part.cost.resources.Count > 0)
        {
            foreach (var pair in part.cost.resources)
            {
                string resourceKey = pair.Key;
                int resourceAmount = pair.Value;
                // Turns a cost into a deduction that is never positive. A cost of 20 gives -20,
                // and a negative cost of -5 gives 0, so installing never adds resources.
                int resourceModifier = Mathf.Min(0, -resourceAmount);
                EquipmentUtility.ModifyResourceInInventory(persistent, resourceKey, resourceModifier, false);
            }
        }

        CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_upgrade_installed") + ": " + part.ui.textName, "restorative_primary", UIColorType.Hover);

        RedrawStatus();
        CIViewSharedPopups.AddPopupOnWidget(partsInstances[keyPart].widget);

        OnPartHoverEnd();

        if (part.audio != null && !string.IsNullOrEmpty(part.audio.onInstall))
        {
            AudioUtility.CreateAudioEvent(part.audio.onInstall);
        }
    }

    /// <summary>
    /// Shows a stat comparison on the stats page only for parts with an effect or per-instance
    /// effects; other parts leave it as it is.
    /// </summary>
    private void OnPartHoverStart(object arg)
    {
        hoveringOverEffects = false;
        
        PersistentEntity persistent = IDUtility.playerBasePersistent;
        if (persistent == null) { return; }
        
        string keyPart = arg as string;
        if (string.IsNullOrEmpty(keyPart)) { return; }

        DataContainerBasePart part = DataMultiLinker<DataContainerBasePart>.GetEntry(keyPart);
        if (part == null || part.effect == null && part.effectPerInstance == null) { return; }

        hoveringOverEffects = true;
        CIViewBaseStats.ins.RedrawWithComparison(part);
    }

    private void OnPartHoverEnd()
    {
        hoveringOverEffects = false;
        CIViewBaseStats.ins.Redraw();
    }

    /// <summary>
    /// A new resolution changes the panel size that the default scroll is derived from, so the grid
    /// is rebuilt with the scroll reset.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        UIHelper.GetUIResolution(root, true);
        if (IsEntered())
        {
            RedrawGrid(true);
        }
    }

    /// <summary>
    /// Rebuilds to refetch translated names and tooltips, but keeps the scroll position.
    /// </summary>
    public void RefreshLocalization()
    {
        if (IsEntered())
        {
            RedrawGrid(false);
        }
    }

    /// <summary>
    /// Name of the input context shared by entry, exit and UpdateActive.
    /// </summary>
    private static string inputContext = "BaseParts";

    /// <summary>
    /// Record of one drawn link: the keys of its two parts, the socket sprites on each, and the
    /// start index and count of its background and foreground blocks in linkSpriteCollection.
    /// </summary>
    public class LinkDescription
    {
        public string partKeyParent;
        public string partKeyChild;
        public UISprite spriteRootParent;
        public UISprite spriteRootChild;
        public int spriteIndexStartForeground;
        public int spriteCountForeground;
        public int spriteIndexStartBackground;
        public int spriteCountBackground;
    }
}
