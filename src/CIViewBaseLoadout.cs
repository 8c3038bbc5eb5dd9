/*
 * Runs the base loadout screen for one mech unit in two modes. In equipment mode it lists sockets
 * and their hardpoints so parts can be chosen or sent to the base inventory; in livery mode the
 * unit, its parts and its subsystems are painted from a paged list of liveries. Start builds every
 * slot helper once, and later redraws only show, hide, place and fill them. Most actions look up
 * the unit again through selectedUnitName and end in Redraw, which picks a mode from the static
 * liveryMode flag and records the chosen socket and hardpoint for the next call. UpdateActive
 * eases the helpers toward the targets those redraws set, and also drives the camera orbit and
 * attachment nudging.
 */
using System;
using PhantomBrigade;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;

/// <summary>
/// Awake stores the instance in the static ins. The selection fields below are public statics, so
/// they can be read without the instance and keep their values from one visit to the screen to the
/// next.
/// </summary>
public class CIViewBaseLoadout : CIView, IViewScaled, IViewLocalized
{
    public static CIViewBaseLoadout ins;
    /// <summary>
    /// Keys of favorited liveries. The set is static, so it lasts as long as the session rather
    /// than one view instance. RedrawLiveryOptionsFull lists these liveries first, and
    /// OnLiveryFavoriteToggle adds a key only when that livery is available.
    /// </summary>
    public static System.Collections.Generic.HashSet<string> liveryKeysFavorite = new System.Collections.Generic.HashSet<string>();

    /// <summary>
    /// Starts as IDUtility.invalidID. Both redraw paths overwrite it with the id of the unit they
    /// drew.
    /// </summary>
    public static int selectedUnitID = IDUtility.invalidID;
    /// <summary>
    /// Lookup name that every handler passes to IDUtility.GetPersistentEntity. EnterWithUnit sets
    /// it first, and while it resolves to nothing, most handlers return early.
    /// </summary>
    public static string selectedUnitName = null;
    /// <summary>
    /// Socket of the last redraw, with null or empty meaning nothing is selected.
    /// OnHardpointRemoved and the livery hover and attach handlers read it to find their target
    /// part.
    /// </summary>
    public static string selectedUnitSocket = null;
    /// <summary>
    /// Hardpoint of the last redraw, with null or empty meaning the whole part (or the whole unit)
    /// is the target.
    /// </summary>
    public static string selectedUnitHardpoint = null;
    /// <summary>
    /// Livery key found on the selected target during the livery redraw. RedrawLiveryOptionsFull
    /// compares option keys against it to mark the option that is currently applied.
    /// </summary>
    public static string selectedUnitLivery = null;

    /// <summary>
    /// Chooses which of RedrawForEquipment and RedrawForLivery that Redraw runs. It is static, so
    /// the mode carries over between visits; OnTutorial forces it back to equipment.
    /// </summary>
    public static bool liveryMode = false;

    public CIButton headerButtonExit;
    public CIButton headerButtonLivery;
    public CIButton headerButtonEquipment;
    public UILabel headerLabelUnitLevel;
    public UISprite headerSpriteUnitRole;
    public UILabel headerLabelUnitName;
    public UIInput headerInputUnitName;
    public CIButton headerButtonUnitName;
    public CIButton headerButtonUnitNameGenerate;
    public CIButton headerButtonUnitRole;

    public CIHelperLoadoutSocket prefabSocket;
    public CIHelperLoadoutHardpoint prefabHardpoint;
    public GameObject loadoutRootObject;
    public Transform loadoutSlotHolder;
    public Vector3 loadoutPositionBase;
    public UISprite loadoutBackgroundSprite;
    public Color loadoutRatingColorBase;
    /// <summary>
    /// A socket row occupies helperSocketSize plus helperSocketSpacing pixels. With the defaults
    /// that is 96 + 8 = 104, so rows sit at y = 0, -104, -208.
    /// </summary>
    public int helperSocketSize = 96;
    public int helperSocketSpacing = 8;
    /// <summary>
    /// A hardpoint row occupies helperHardpointSize plus helperHardpointSpacing pixels, 56 by
    /// default, counted down from helperHardpointOffsetBase below the selected socket.
    /// </summary>
    public int helperHardpointSize = 48;
    public int helperHardpointSpacing = 8;
    /// <summary>
    /// Extra height added to the stacked hardpoint rows to size the background behind them.
    /// </summary>
    public int helperHardpointBackgroundBase = 8;
    /// <summary>
    /// Extra gap added after that background, before the next socket row.
    /// </summary>
    public int helperHardpointBackgroundPush;
    public Vector3 helperHardpointOffsetBase;
    public bool counterOffsetLoadout;
    public CIHolderAnimated selectorOutlineHolder;
    public UISprite selectorOutlineSpriteFill;
    public UISprite selectorOutlineSpriteFrame;
    public Vector3 selectorOutlineOffsetHardpoint;
    public float animationTime = 0.5f;
    /// <summary>
    /// Offset from a livery row's target position to the selection outline.
    /// </summary>
    public Vector3 selectorOutlineOffsetLivery = new Vector3(8, -42, 0);
    /// <summary>
    /// In livery mode the outline becomes 16 and then 32 pixels narrower for part and subsystem
    /// rows. This matches the SetOffset indents of 16 and 32 that Start gives those rows.
    /// </summary>
    public int selectorOutlineWidthSocket = 312;
    public int selectorOutlineWidthHardpoint = 312;
    public CIHolderHideable selectorBackgroundHolder;

    public GameObject liveryRootObject;
    public Vector3 liveryScrollViewPositionBase = new Vector3(16, -98, 0);
    public CIButton liveryButtonPageLeft;
    public CIButton liveryButtonPageRight;
    public UILabel liveryLabelCount;
    public UILabel liveryLabelPage;
    public int liveryOptionSpacing = 60;
    /// <summary>
    /// Options per row of the livery grid. With liveryOptionSpacing 60, columns sit at x = 0, 60,
    /// 120, 180 and 240.
    /// </summary>
    public int liveryOptionCountPerRow = 5;
    public CIHelperLoadoutLiverySlot liveryHelperPrefab;
    public CIHelperLoadoutLiverySlot liveryHelperRoot;
    public int liverySlotHeight;
    public UIHideable liveryHideableList;
    public Transform liveryOptionParent;
    public CIHelperLoadoutLivery liveryOptionPrefab;
    public CIScrollView liveryScrollView;

    /// <summary>
    /// When true, painting the whole unit also strips liveries from its parts and subsystems, and
    /// painting a part strips them from its subsystems.
    /// </summary>
    [NonSerialized] bool liveryClearOcclusion = false;

    /// <summary>
    /// Socket helpers keyed by the socket name from the "unit_mech" blueprint. Start fills this
    /// once and redraws only toggle and place its entries.
    /// </summary>
    [NonSerialized] System.Collections.Generic.Dictionary<string, CIHelperLoadoutSocket> helpersSockets = new System.Collections.Generic.Dictionary<string, CIHelperLoadoutSocket>();
    /// <summary>
    /// Hardpoint helpers, created only for hardpoints that are both exposed and editable.
    /// </summary>
    [NonSerialized] System.Collections.Generic.Dictionary<string, CIHelperLoadoutHardpoint> helpersHardpoints = new System.Collections.Generic.Dictionary<string, CIHelperLoadoutHardpoint>();
    /// <summary>
    /// Scratch list reused by both redraws to walk the selected part's hardpoints in sorted order.
    /// </summary>
    [NonSerialized] System.Collections.Generic.List<string> hardpointsSorted = new System.Collections.Generic.List<string>();
    /// <summary>
    /// Livery rows for sockets, one for each blueprint socket whether or not a part is installed.
    /// </summary>
    [NonSerialized] System.Collections.Generic.Dictionary<string, CIHelperLoadoutLiverySlot> liveryHelpersPerSocket = new System.Collections.Generic.Dictionary<string, CIHelperLoadoutLiverySlot>();
    /// <summary>
    /// Livery rows for hardpoints, created only for hardpoints that have a visual group and are not
    /// internal.
    /// </summary>
    [NonSerialized] System.Collections.Generic.Dictionary<string, CIHelperLoadoutLiverySlot> liveryHelpersPerHardpoint = new System.Collections.Generic.Dictionary<string, CIHelperLoadoutLiverySlot>();
    /// <summary>
    /// Pool of livery option widgets. It starts null and is prepared and grown through UIHelper's
    /// pool calls.
    /// </summary>
    [NonSerialized] System.Collections.Generic.List<CIHelperLoadoutLivery> liveryOptionPool;
    /// <summary>
    /// Maps each livery key to its widget on the current page only. It is cleared on every full
    /// redraw and used to place popups on the clicked option.
    /// </summary>
    [NonSerialized] System.Collections.Generic.Dictionary<string, CIHelperLoadoutLivery> liveryOptionInstances = new System.Collections.Generic.Dictionary<string, CIHelperLoadoutLivery>();
    /// <summary>
    /// Socket and hardpoint drawn by the last redraw. They are used to spot a repeated click
    /// (closeOnRepeat) and a change of socket, and to keep the socket when only the hardpoint
    /// changes.
    /// </summary>
    [NonSerialized] string socketTargetLast;
    [NonSerialized] string hardpointTargetLast;

    /// <summary>
    /// Width of the outline frame, eased each frame in UpdateActive from the current value toward
    /// the target that redraws set.
    /// </summary>
    private float selectorOutlineWidthCurrent = 312f;
    private float selectorOutlineWidthTarget = 312f;
    /// <summary>
    /// Number of option rows per livery page. RefreshScaling sets it; until then it is 1, so a page
    /// holds only liveryOptionCountPerRow options.
    /// </summary>
    private int liveryListRowLimit = 1;
    /// <summary>
    /// Page currently shown. It may run past either end when paging and is wrapped back into range
    /// by Modulo in RedrawLiveryOptionsFull.
    /// </summary>
    private int liveryPageIndex = 0;
    private System.Action callbackOnExit;

    /// <summary>
    /// Copy of the livery list with favorites moved to the front, rebuilt on each full option
    /// redraw.
    /// </summary>
    System.Collections.Generic.List<DataContainerEquipmentLivery> liveriesSortedWithFavorites = new System.Collections.Generic.List<DataContainerEquipmentLivery>();

    /// <summary>
    /// Clamp ranges for the pivot's pitch (x component) and yaw (y component) in UpdateCamera.
    /// </summary>
    public Vector2 cameraLimitsPitch = new Vector2(-15, 15);
    public Vector2 cameraLimitsYaw = new Vector2(-90, 90);
    public float cameraRotationSpeedPitch = 1f;
    public float cameraRotationSpeedYaw = 1f;
    /// <summary>
    /// Pivot position, passed unchanged together with the rotation to SetLoadoutCameraPivot.
    /// </summary>
    [NonSerialized] Vector3 cameraPivotPosition;
    [NonSerialized] Vector2 cameraPivotRotation;

    /// <summary>
    /// Time over which a held nudge key ramps from the slow speed to the fast one; the division
    /// that uses it never drops below 0.1.
    /// </summary>
    float attachmentPositionSpeedupTime = 1f;
    float attachmentRotationSpeedupTime = 1f;
    /// <summary>
    /// A value of -1 marks that no nudge key is held, so the next press starts a new ramp from the
    /// current time.
    /// </summary>
    float attachmentPositionStartTime = 0f;
    float attachmentRotationStartTime = 0f;
    /// <summary>
    /// Set after a LeftAlt step so that holding the keys applies only one fixed step per press.
    /// Releasing all keys of the group clears it.
    /// </summary>
    bool attachmentPositionInputFixedSpent = false;
    bool attachmentRotationInputFixedSpent = false;
    float attachmentPositionOffset = 0f;
    float attachmentRotationOffset = 0f;
    /// <summary>
    /// Component x is the single LeftAlt step; components y and z are the start and end of the
    /// per-second ramp. Rotation uses the same layout with larger values.
    /// </summary>
    Vector3 attachmentPositionSpeeds = new Vector3(0.1f, 0.1f, 1f);
    Vector3 attachmentRotationSpeeds = new Vector3(5f, 5f, 45f);

    /// <summary>
    /// True only when an instance has registered itself and the application is in play mode.
    /// </summary>
    static bool IsSafe()
    {
        return (ins != null) && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        // Makes this instance reachable through the static ins.
        CIViewBaseLoadout.ins = this;
    }

    /// <summary>
    /// Builds the whole slot layout once: a socket helper and a livery row for each blueprint
    /// socket, then hardpoint helpers and livery rows filtered by hardpoint data, and finally the
    /// header callbacks.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // The selection background starts hidden and the outline fades out at the base position,
        // so nothing is highlighted until a redraw selects a target.
        selectorBackgroundHolder.Setup();
        selectorBackgroundHolder.SetVisible(false);
        selectorOutlineHolder.Setup();
        selectorOutlineHolder.alphaTarget = 0f;
        selectorOutlineHolder.positionTarget = loadoutPositionBase;
        // Clears leftover children and both dictionaries before filling them. Dictionary.Add
        // throws on a duplicate key, so a second run of Start would fail without this.
        UtilityGameObjects.ClearChildren(loadoutSlotHolder);
        helpersSockets.Clear();
        helpersHardpoints.Clear();

        liveryButtonPageLeft.callbackOnClick = new UICallback(OnLiveryNavLeft);
        liveryButtonPageRight.callbackOnClick = new UICallback(OnLiveryNavRight);
        // The root livery row stands for the whole unit. A click selects the unit; a long or
        // secondary click removes the unit's livery through OnUnitRemoved.
        liveryHelperRoot.button.callbackOnClick = new UICallback(OnUnitSelected);
        liveryHelperRoot.button.callbackOnClickLong = new UICallback(OnUnitRemoved);
        liveryHelperRoot.button.callbackOnClickSecondary = new UICallback(OnUnitRemoved);
        liveryHelperRoot.button.CheckSetup();
        liveryHelperRoot.button.widget.alpha = 1f;
        liveryHelperRoot.targetAlpha = 1f;
        // Indents of 0, 16 and 32 nest the unit row, the socket rows and the hardpoint rows in the
        // livery list.
        liveryHelperRoot.SetOffset(0);
        liveryHelperRoot.spriteBackground.color = new Color(0.3f, 0.3f, 0.3f, 1f);

        // Only the sockets of the "unit_mech" blueprint get helpers. Redraws skip socket keys that
        // have no helper.
        System.Collections.Generic.Dictionary<string, DataBlockUnitBlueprintSocket> unitBlueprintSockets = DataMultiLinkerUnitBlueprint.GetEntry("unit_mech").sockets;

        foreach (System.Collections.Generic.KeyValuePair<string, DataBlockUnitBlueprintSocket> socketPair in unitBlueprintSockets)
        {
            string socketName = socketPair.Key;
            string socketNameLower = socketName.ToLowerInvariant();
            // The data entry is looked up by the lower-case name, while the helpers are keyed by
            // the original name.
            DataContainerPartSocket socketData = DataMultiLinkerPartSocket.GetEntry(socketNameLower);

            CIHelperLoadoutSocket helperSocket = UIHelper.CreateUIObject<CIHelperLoadoutSocket>(prefabSocket, loadoutSlotHolder);
            helperSocket.name = "Socket_" + socketName;
            // Click selects the socket; a long or secondary click takes off its part or its livery
            // through OnSocketRemoved. The equipped element inside the helper also selects the
            // socket.
            helperSocket.buttonBody.callbackOnClick = new UICallback(OnSocketSelected, socketName);
            helperSocket.buttonBody.callbackOnClickLong = new UICallback(OnSocketRemoved, socketName);
            helperSocket.buttonBody.callbackOnClickSecondary = new UICallback(OnSocketRemoved, socketName);
            helperSocket.helperEquipped.scrollElement.buttonBody.callbackOnClick = new UICallback(OnSocketSelected, socketName);
            helperSocket.labelName.text = socketData.textName;
            helperSocket.spriteIcon.spriteName = socketData.icon;
            helperSocket.spriteIcon.flip = (socketData.iconFlip) ? (UIBasicSprite.Flip.Horizontally) : (UIBasicSprite.Flip.Nothing);
            helpersSockets.Add(socketName, helperSocket);
            helperSocket.gameObject.SetActive(true);

            // Every socket gets a livery row here, even when it is empty. RedrawForLivery hides
            // the rows of empty sockets by leaving their alpha at 0.
            CIHelperLoadoutLiverySlot liveryHelperSocket = UIHelper.CreateUIObject<CIHelperLoadoutLiverySlot>(liveryHelperPrefab, liveryRootObject.transform);
            liveryHelperSocket.name = "Livery_Socket_" + socketName;
            liveryHelperSocket.gameObject.SetActive(true);
            liveryHelperSocket.button.callbackOnClick = new UICallback(OnSocketSelected, socketName);
            liveryHelperSocket.button.callbackOnClickLong = new UICallback(OnSocketRemoved, socketName);
            liveryHelperSocket.button.callbackOnClickSecondary = new UICallback(OnSocketRemoved, socketName);
            liveryHelperSocket.button.CheckSetup();
            liveryHelperSocket.button.widget.alpha = 1f;
            liveryHelperSocket.targetAlpha = 1f;
            liveryHelperSocket.SetOffset(16);
            liveryHelperSocket.spriteBackground.color = new Color(0.25f, 0.25f, 0.25f, 1f);

            liveryHelpersPerSocket.Add(socketName, liveryHelperSocket);
        }

        foreach (System.Collections.Generic.KeyValuePair<string, DataContainerSubsystemHardpoint> partPair in DataMultiLinkerSubsystemHardpoint.data)
        {
            string slotName = partPair.Key;
            DataContainerSubsystemHardpoint slotData = partPair.Value;

            // Equipment helpers need both flags, and RedrawForEquipment checks the same pair again
            // before showing a row.
            bool isEquipmentSlot = slotData.exposed && slotData.editable;
            // Livery rows need a non-empty visual group and a hardpoint that is not internal, the
            // same test RedrawForLivery applies.
            bool isLiverySlot = !string.IsNullOrEmpty(slotData.visualGroup) && !slotData.isInternal;

            if (isEquipmentSlot)
            {
                CIHelperLoadoutHardpoint helper = UIHelper.CreateUIObject<CIHelperLoadoutHardpoint>(prefabHardpoint, loadoutSlotHolder);
                helper.name = "Hardpoint_" + slotName;
                helper.buttonBody.callbackOnClick = new UICallback(OnHardpointSelected, slotName);
                helper.buttonBody.callbackOnClickLong = new UICallback(OnHardpointRemoved, slotName);
                helper.buttonBody.callbackOnClickSecondary = new UICallback(OnHardpointRemoved, slotName);
                helper.helperEquipped.scrollElement.buttonBody.callbackOnClick = new UICallback(OnHardpointSelected, slotName);
                helper.buttonBody.CheckSetup();
                // Hardpoint helpers start fully transparent. Only the hardpoints of the selected
                // part have their target alpha raised by RedrawForEquipment.
                helper.buttonBody.widget.alpha = 0f;
                helper.targetAlpha = 0f;
                // Width 232 matches the width passed to ConfigureForSubsystem when a subsystem
                // fills the row.
                helper.buttonBody.widget.width = 232;

                helpersHardpoints.Add(slotName, helper);
                helper.gameObject.SetActive(true);
            }

            if (isLiverySlot)
            {
                CIHelperLoadoutLiverySlot helperLiverySlot = UIHelper.CreateUIObject<CIHelperLoadoutLiverySlot>(liveryHelperPrefab, liveryRootObject.transform);
                helperLiverySlot.name = "Livery_Hardpoint_" + slotName;
                helperLiverySlot.gameObject.SetActive(true);
                helperLiverySlot.button.callbackOnClick = new UICallback(OnHardpointSelected, slotName);
                helperLiverySlot.button.callbackOnClickLong = new UICallback(OnHardpointRemoved, slotName);
                helperLiverySlot.button.callbackOnClickSecondary = new UICallback(OnHardpointRemoved, slotName);
                helperLiverySlot.button.CheckSetup();
                // Hardpoint livery rows also start transparent and appear only under the selected
                // part in livery mode.
                helperLiverySlot.button.widget.alpha = 0f;
                helperLiverySlot.targetAlpha = 0f;
                helperLiverySlot.SetOffset(32);
                helperLiverySlot.spriteBackground.color = new Color(0.2f, 0.2f, 0.2f, 1f);

                liveryHelpersPerHardpoint.Add(slotName, helperLiverySlot);
            }
        }

        // Runs after the helpers exist, because it walks the dictionaries to set their labels.
        RefreshFixedText();

        headerButtonExit.callbackOnClick = new UICallback(OnExit);
        // Only one of these two buttons is visible at a time: each redraw shows the button that
        // switches to the other mode.
        headerButtonEquipment.callbackOnClick = new UICallback(SetLiveryMode, false);
        headerButtonLivery.callbackOnClick = new UICallback(SetLiveryMode, true);

        headerButtonUnitNameGenerate.callbackOnClick = new UICallback(OnNameGenerate);
        // A primary click moves to the next role and a secondary click to the previous one.
        headerButtonUnitRole.callbackOnClick = new UICallback(OnRoleChangeNext);
        headerButtonUnitRole.callbackOnClickSecondary = new UICallback(OnRoleChangePrev);
        // Replacing the onChange list leaves OnUnitNameInput as its only listener. Enter submits
        // and runs the same handler.
        headerInputUnitName.onChange = new System.Collections.Generic.List<EventDelegate>();
        headerInputUnitName.onChange.Add(new EventDelegate(OnUnitNameInput));
        headerInputUnitName.onReturnKey = UIInput.OnReturnKey.Submit;
        headerInputUnitName.onSubmit = new System.Collections.Generic.List<EventDelegate>() { new EventDelegate(OnUnitNameInput) };

        RefreshColliderList();
    }

    /// <summary>
    /// Rewrites every slot label from the socket and hardpoint data, using the dictionary keys. It
    /// is called at the end of Start and again whenever the localization changes.
    /// </summary>
    void RefreshFixedText()
    {
        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutSocket> pair in helpersSockets)
        {
            string key = pair.Key;
            CIHelperLoadoutSocket helper = pair.Value;

            DataContainerPartSocket configData = DataMultiLinkerPartSocket.GetEntry(key);
            helper.labelName.text = configData.textName;
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutHardpoint> pair in helpersHardpoints)
        {
            string key = pair.Key;
            CIHelperLoadoutHardpoint helper = pair.Value;

            DataContainerSubsystemHardpoint configData = DataMultiLinkerSubsystemHardpoint.GetEntry(key);
            helper.labelName.text = configData.textName;
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutLiverySlot> pair in liveryHelpersPerSocket)
        {
            string key = pair.Key;
            CIHelperLoadoutLiverySlot helper = pair.Value;

            DataContainerPartSocket configData = DataMultiLinkerPartSocket.GetEntry(key);
            helper.labelName.text = configData.textName;
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutLiverySlot> pair in liveryHelpersPerHardpoint)
        {
            string key = pair.Key;
            CIHelperLoadoutLiverySlot helper = pair.Value;

            DataContainerSubsystemHardpoint configData = DataMultiLinkerSubsystemHardpoint.GetEntry(key);
            helper.labelName.text = configData.textName;
        }
    }

    /// <summary>
    /// Switches the base screen into loadout mode. It closes the overworld nav, hides the overworld
    /// root, slows the UI time scale, moves the shared info panels to the loadout layout and opens
    /// the overlays and the sidebar.
    /// </summary>
    public override void TryEntry()
    {
        base.TryEntry();

        // Drops any inventory binding the customization selector still holds, so it starts empty
        // until a socket is selected.
        CIViewBaseCustomizationSelector.ins.inventory = null;

        CIViewInternalBuildInfo.ins.RefreshPosition();
        CIViewOverworldNav.ins.TryExit();

        // Sets the UI time scale target to 0.1 while the screen is open.
        Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(0.1f);
        PostprocessingHelper.SetOutlineTarget(1f, false);
        PostprocessingHelper.SetFogTarget(1f, false);

        CIViewOverworldLog.ins.entryAllowed = true;
        CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Inventory);
        CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(false, false);

        CIViewBaseUnitInfo.ins.SetAnchor(false);
        CIViewBaseCustomizationInfo.ins.RemoveInventoryBinding();
        CIViewBaseCustomizationInfo.ins.SetLocation(CIViewBaseCustomizationInfo.Location.Loadout);
        CIViewInternalBuildInfo.ins.RefreshPosition();

        CIViewBaseCustomizationOverlays.ins.TryEntry();

        AudioUtility.CreateAudioEvent("transition_base_short");
        // UpdateActive consumes Cancel in this input context and UpdateCamera checks it, so both
        // stay inactive until the context is entered here; TryExit leaves it again.
        InputHelper.EnterInputContext("BaseCustomizationRoot");

        CIViewBaseUnitInfo.ins.SetVerticalOffset(0);
        HQHelperRoot.ins.helperUnitCustomization.RefreshLightHolders();

        CIViewBaseLoadoutSidebar.ins.TryEntry();
        HQHelperRoot.ins.SetEnvironmentMode(false);

        // Requests shot index 0 and pose index 0 from the sidebar on every entry.
        CIViewBaseLoadoutSidebar.ins.OnShotRequest(0);
        CIViewBaseLoadoutSidebar.ins.SetUnitPose(0);
    }

    /// <summary>
    /// Undoes TryEntry. It reopens the overworld nav and root, switches off the socket and
    /// hardpoint volumes and the outline target, and closes every customization view opened while
    /// editing.
    /// </summary>
    public override void TryExit(System.Action callbackOnComplete = null)
    {
        base.TryExit(callbackOnComplete);

        CIViewInternalBuildInfo.ins.RefreshPosition();
        CIViewOverworldNav.ins.TryEntry();
        CIViewBaseLoadoutUnit.ins.TryExit();

        HQHelperRoot.ins.SetEnvironmentMode(false);
        HQHelperRoot.ins.helperUnitCustomization.RefreshLightHolders();
        HQHelperRoot.ins.helperUnitCustomization.SetVolumeSocketsActive(false);
        HQHelperRoot.ins.helperUnitCustomization.SetVolumeHardpointsActive(false, null, false);
        PostprocessingHelper.SetOutlineTarget(0f, false);

        CIViewOverworldNav.ins.buttonBaseUnits.available = true;

        CIViewOverworldLog.ins.entryAllowed = true;
        CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(true, false);

        CIViewBaseUnitInfo.ins.TryExit();
        CIViewBaseCustomizationInfo.ins.TryExit();
        CIViewBaseCustomizationSelector.ins.TryExit();
        CIViewBaseCustomizationOverlays.ins.TryExit();
        CIViewBaseCustomizationValidator.ins.TryExit();
        CIViewBaseCustomizationFooter.ins.TryExit();
        CIViewBaseCustomizationNav.ins.TryExit();
        CIViewBaseHeader.ins.OnBackButtonStatus(false);
        InputHelper.ExitInputContext("BaseCustomizationRoot");

        CIViewBaseLoadoutSidebar.ins.TryExit();
        // After the views close, the unit parts are refreshed from repair and the base levels are
        // recomputed, so edits made here show up in the overworld.
        EquipmentUtility.RefreshUnitPartsFromRepair();
        OverworldBaseLevelSystem.RefreshBaseLevels();
    }

    /// <summary>
    /// Runs each frame while the view is active. It handles Cancel, then the camera, then eases
    /// every visible helper and the selection outline toward the targets set by the last redraw.
    /// </summary>
    protected override void UpdateActive()
    {
        base.UpdateActive();

        // Cancel exits and returns at once, so no helper is animated in the frame the view closes.
        if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, "BaseCustomizationRoot", true))
        {
            OnExit();
            return;
        }

        UpdateCamera();

        // Only active helpers are eased. Hidden ones keep their last values until a redraw shows
        // them again.
        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutSocket> pair in helpersSockets)
        {
            CIHelperLoadoutSocket socket = pair.Value;

            if (socket.gameObject.activeSelf)
            {
                UtilityEasing.SmoothOverTime(socket.transform, socket.targetPosition, animationTime, 1f);
                socket.widgetBackgroundHardpoints.alpha = UtilityEasing.SmoothOverTime(socket.widgetBackgroundHardpoints.alpha, socket.targetBackgroundHardpointsAlpha, animationTime, 0.01f);
                // The height is eased as a float and only the rounded copy goes to the widget.
                // Easing the integer height directly would lose the fractional progress each
                // frame.
                socket.currentBackgroundHardpointsHeight = UtilityEasing.SmoothOverTime(socket.currentBackgroundHardpointsHeight, socket.targetBackgroundHardpointsHeight, animationTime, 1f);
                socket.widgetBackgroundHardpoints.height = Mathf.RoundToInt(socket.currentBackgroundHardpointsHeight);
            }
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutHardpoint> pair in helpersHardpoints)
        {
            CIHelperLoadoutHardpoint hardpoint = pair.Value;

            if (hardpoint.gameObject.activeSelf)
            {
                UtilityEasing.SmoothOverTime(hardpoint.transform, hardpoint.targetPosition, animationTime, 1f);
                hardpoint.buttonBody.widget.alpha = UtilityEasing.SmoothOverTime(hardpoint.buttonBody.widget.alpha, hardpoint.targetAlpha, animationTime, 0.01f);
            }
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutLiverySlot> pair in liveryHelpersPerSocket)
        {
            CIHelperLoadoutLiverySlot helper = pair.Value;

            if (helper.gameObject.activeSelf)
            {
                UtilityEasing.SmoothOverTime(helper.transform, helper.targetPosition, animationTime, 1f);
                helper.button.widget.alpha = UtilityEasing.SmoothOverTime(helper.button.widget.alpha, helper.targetAlpha, animationTime, 0.01f);
            }
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutLiverySlot> pair in liveryHelpersPerHardpoint)
        {
            CIHelperLoadoutLiverySlot helper = pair.Value;

            if (helper.gameObject.activeSelf)
            {
                UtilityEasing.SmoothOverTime(helper.transform, helper.targetPosition, animationTime, 1f);
                helper.button.widget.alpha = UtilityEasing.SmoothOverTime(helper.button.widget.alpha, helper.targetAlpha, animationTime, 0.01f);
            }
        }

        selectorBackgroundHolder.Animate();
        selectorOutlineHolder.Animate();

        // The frame's fill follows the outline alpha, so the frame fills in as the outline fades
        // in.
        selectorOutlineSpriteFill.fillAmount = selectorOutlineHolder.widget.alpha;
        // The width eases with a fixed time of 0.1 rather than animationTime, so it settles faster
        // than the positions.
        selectorOutlineWidthCurrent = UtilityEasing.SmoothOverTime(selectorOutlineWidthCurrent, selectorOutlineWidthTarget, 0.1f, 1f);
        selectorOutlineSpriteFrame.width = Mathf.RoundToInt(selectorOutlineWidthCurrent);
    }

    /// <summary>
    /// Opens the loadout for a unit, or switches to another unit while the screen is open. The
    /// selection is cleared and the unit model is rebuilt.
    /// </summary>
    public void EnterWithUnit(PersistentEntity unitPersistent)
    {
        // Null entities and entities without the unit tag are ignored.
        if (unitPersistent == null || !unitPersistent.isUnitTag) return;

        // Every part of the unit is set to full barrier and integrity before it is shown.
        foreach (EquipmentEntity part in EquipmentUtility.GetPartsInUnit(unitPersistent))
        {
            part.ReplaceBarrierNormalized(1.0f);
            part.ReplaceIntegrityNormalized(1.0f);
        }

        // This must come before RedrawUnitHeader, because the role redraw finds the unit through
        // selectedUnitName.
        selectedUnitName = unitPersistent.nameInternal.s;
        RedrawUnitHeader(unitPersistent);
        // Entry runs only the first time. Later calls while the screen is open just switch units.
        if (!entered)
        {
            TryEntry();
        }

        HQHelperRoot.ins.helperUnitCustomization.UpdateUnitModel(unitPersistent);
        // Null targets clear any socket or hardpoint selection and draw the unit overview.
        Redraw(null, null, false);
    }

    public void OnUnitSelected()
    {
        Redraw(null, null, false);
    }

    public void OnSocketSelected(object socketArg)
    {
        string socket = socketArg as string;
        // The socket click always sets a new socket and drops the hardpoint, because the hardpoint
        // argument is null.
        Redraw(socket, null, false);

        // Selecting the "equipment_right" socket may advance the "base_introduction" tutorial if
        // it is at the matching step.
        if (socket == "equipment_right")
        {
            CIViewTutorial.ins.AdvanceIfTutorialMatches("base_introduction", 4);
        }
    }

    public void OnHardpointSelected(object hardpointArg)
    {
        string hardpoint = hardpointArg as string;
        if (string.IsNullOrEmpty(hardpoint))
        {
            return;
        }

        // Keeps the socket from the last redraw, so the hardpoint is looked up under the part
        // already selected.
        Redraw(socketTargetLast, hardpoint, false);
    }

    /// <summary>
    /// Single entry point for redraws. closeOnRepeat set to true turns a second click on the same
    /// target into a deselect.
    /// </summary>
    public void Redraw(string socketTarget, string hardpointTarget, bool closeOnRepeat)
    {
        if (liveryMode)
        {
            RedrawForLivery(socketTarget, hardpointTarget, closeOnRepeat);
            return;
        }

        RedrawForEquipment(socketTarget, hardpointTarget, closeOnRepeat);
    }

    /// <summary>
    /// Draws equipment mode. Socket rows are stacked top to bottom, the hardpoint rows of the
    /// selected part are inserted under it, the outline is moved, and the selector, info panels and
    /// camera are updated.
    /// </summary>
    private void RedrawForEquipment(string socketTarget, string hardpointTarget, bool closeOnRepeat)
    {
        // Customization mode

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        // Example: with socket "A" already drawn, a repeated Redraw("A", null, true) clears both
        // targets, which leads to the wide camera and closed panels.
        if (closeOnRepeat && socketTarget == socketTargetLast && hardpointTarget == hardpointTargetLast)
        {
            socketTarget = null;
            hardpointTarget = null;
        }

        loadoutRootObject.SetActive(true);
        liveryRootObject.SetActive(false);
        headerButtonEquipment.gameObject.SetActive(false);
        headerButtonLivery.gameObject.SetActive(true);

        // Compared before socketTargetLast is overwritten. The hardpoint loop uses it to decide
        // whether rows slide out from the socket or snap into place.
        bool socketTargetChanged = socketTarget != socketTargetLast;
        bool socketTargetValid = !string.IsNullOrEmpty(socketTarget);
        socketTargetLast = socketTarget;
        bool hardpointTargetValid = !string.IsNullOrEmpty(hardpointTarget);
        hardpointTargetLast = hardpointTarget;

        // Setup for unit topside

        int socketIndex = 0;
        // The order of this list sets the vertical order of the rows. Keys without a helper are
        // skipped.
        System.Collections.Generic.List<string> sockets = DataHelperUnitEquipment.GetSockets();

        System.Collections.Generic.HashSet<EquipmentEntity> unitParts = EquipmentUtility.GetPartsInUnit(unitPersistent);

        // Reset all hardpoints before changing active sockets

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutHardpoint> pair in helpersHardpoints)
        {
            CIHelperLoadoutHardpoint hardpoint = pair.Value;
            hardpoint.targetAlpha = 0f;
            hardpoint.targetPosition = hardpoint.rootPosition;
        }
        selectorOutlineHolder.alphaTarget = 0f;
        selectorBackgroundHolder.SetVisible(false);

        // Redraw sockets, active and inactive ones

        for (int socketOrderIndex = 0, sl = sockets.Count; socketOrderIndex < sl; socketOrderIndex++)
        {
            // If after refresh the lists of sockets per category might have changed so don't rely on them

            string socketKey = sockets[socketOrderIndex];
            if (!helpersSockets.ContainsKey(socketKey)) continue;
            CIHelperLoadoutSocket helperSocket = helpersSockets[socketKey];

            // Socket could be hidden for the entire session

            DataContainerPartSocket dataSocket = DataMultiLinkerPartSocket.GetEntry(socketKey);
            // Sockets flagged hidden are switched off and take up no vertical space.
            if (dataSocket.hidden)
            {
                helperSocket.gameObject.SetActive(false);
                continue;
            }

            // Check what equipment is present in the socket

            EquipmentEntity part = EquipmentUtility.GetPartInUnit(unitPersistent, socketKey, false, unitParts);
            bool hasPart = part != null;
            bool partTargeted = socketTargetValid && socketKey == socketTarget;

            helperSocket.widgetEmpty.gameObject.SetActive(!hasPart);
            helperSocket.helperEquipped.gameObject.SetActive(hasPart);
            helperSocket.spriteRating.gameObject.SetActive(hasPart);
            if (hasPart)
            {
                helperSocket.helperEquipped.ConfigureForPart(part, false, 264, dataSocket);
                // A part without a rating is colored as rating 1.
                Color colorRating = DataHelperStats.GetLoadoutColor(part.hasRating ? part.rating.i : 1);
                helperSocket.spriteRating.color = UtilityColor.OverrideFromHSB(loadoutRatingColorBase, colorRating);
            }

            // Main loadout view positions every individually active part above the unit vertically
            // Only part that's selected has any subsystem visible below it

            helperSocket.gameObject.SetActive(true);
            // socketIndex is a running y offset. With defaults the rows go to 0, -104 and -208
            // when no hardpoints are open between them.
            helperSocket.targetPosition = new Vector3(0, -socketIndex, 0);
            socketIndex += (helperSocketSize + helperSocketSpacing);

            if (partTargeted)
            {
                // The socket outline has alpha 1. A targeted hardpoint later in the loop overrides
                // it with alpha 0.5 and its own position.
                selectorOutlineHolder.alphaTarget = 1f;
                selectorOutlineHolder.positionTarget = helperSocket.targetPosition + loadoutPositionBase;
                selectorOutlineWidthTarget = selectorOutlineWidthSocket;
                selectorBackgroundHolder.SetVisible(true);
            }

            int hardpointsActive = 0;
            int hardpointOffset = 0;

            if (partTargeted && hasPart)
            {
                // Use sorted data from part's blueprint so that the list is always in the same order

                PartBlueprint partBlueprint = part.partBlueprint;
                // Sorting the blueprint's hardpoint keys keeps the rows in the same order on every
                // redraw.
                hardpointsSorted.Clear();
                hardpointsSorted.AddRange(partBlueprint.hardpoints);
                hardpointsSorted.Sort();

                Vector3 hardpointPositionStarting = helperSocket.targetPosition + helperHardpointOffsetBase;
                System.Collections.Generic.HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(part);

                foreach (string hardpointKey in hardpointsSorted)
                {
                    EquipmentEntity subsystem = EquipmentUtility.GetSubsystemInPart(part, hardpointKey, false, subsystems);
                    bool hasSubsystem = subsystem != null;
                    bool subsystemTargeted = hardpointTargetValid && hardpointKey == hardpointTarget;

                    DataContainerSubsystemHardpoint hardpointContainer = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpointKey);

                    // Hardpoints that lack data, or that got no helper in Start, are skipped
                    // without using a row.
                    if (hardpointContainer != null && helpersHardpoints.ContainsKey(hardpointKey))
                    {
                        CIHelperLoadoutHardpoint helperHardpoint = helpersHardpoints[hardpointKey];

                        if (hardpointContainer.exposed && hardpointContainer.editable)
                        {
                            // Skip any subsystems that are supposed to stay fused, i.e. even if something is installed it shouldn't clutter up the loadout

                            if (hasSubsystem && subsystem.isFused)
                            {
                                continue;
                            }

                            helperHardpoint.widgetEmpty.gameObject.SetActive(!hasSubsystem);
                            helperHardpoint.helperEquipped.gameObject.SetActive(hasSubsystem);
                            if (hasSubsystem)
                            {
                                helperHardpoint.helperEquipped.ConfigureForSubsystem(subsystem, false, 232);
                            }

                            helperHardpoint.targetAlpha = 1f;

                            // rootPosition is where the reset loop sends this helper the next time
                            // the selection changes.
                            helperHardpoint.rootPosition = hardpointPositionStarting;
                            Vector3 hardpointPositionTarget = hardpointPositionStarting + new Vector3(0, -hardpointOffset, 0);
                            // On a socket change the rows start at the socket's current position
                            // plus the base offset and ease down to their slots. Otherwise they
                            // snap straight to their slots.
                            if (socketTargetChanged)
                            {
                                // Do an abrupt transition to align all hardpoints with middle of the part
                                helperHardpoint.transform.localPosition = helperSocket.transform.localPosition + helperHardpointOffsetBase;
                                helperHardpoint.targetPosition = hardpointPositionTarget;
                            }
                            else
                            {
                                helperHardpoint.transform.localPosition = hardpointPositionTarget;
                                helperHardpoint.targetPosition = hardpointPositionTarget;
                            }

                            if (subsystemTargeted)
                            {
                                selectorOutlineHolder.alphaTarget = 0.5f;
                                selectorOutlineHolder.positionTarget = helperHardpoint.targetPosition + selectorOutlineOffsetHardpoint;
                                selectorOutlineWidthTarget = selectorOutlineWidthHardpoint;
                                selectorBackgroundHolder.SetVisible(true);
                            }

                            // Row offsets go 0, 56, 112 for the first three visible hardpoints
                            // with default sizes.
                            hardpointOffset += (helperHardpointSize + helperHardpointSpacing);
                            ++hardpointsActive;
                        }
                    }
                }
            }

            // Example: three visible hardpoints leave hardpointOffset at 168, so the background
            // height is 168 + 8 = 176, and the next socket moves down by 176 plus
            // helperHardpointBackgroundPush.
            bool backgroundHardpointsShown = hardpointsActive > 0;
            helperSocket.targetBackgroundHardpointsAlpha = backgroundHardpointsShown ? 1f : 0f;
            if (backgroundHardpointsShown)
            {
                helperSocket.targetBackgroundHardpointsHeight = hardpointOffset + helperHardpointBackgroundBase;
                socketIndex += Mathf.RoundToInt(helperSocket.targetBackgroundHardpointsHeight) + helperHardpointBackgroundPush;
            }
        }

        // Update description

        {
            // The static selection fields are published here so that the remove, hover and attach
            // handlers can act on the same targets.
            selectedUnitID = unitPersistent.id.id;
            selectedUnitName = unitPersistent.nameInternal.s;
            selectedUnitSocket = socketTarget;
            selectedUnitHardpoint = hardpointTarget;

            // With no socket, both info panels are unpinned and closed.
            if (!socketTargetValid)
            {
                CIViewBaseCustomizationInfo.ins.UnpinEverything();
                CIViewBaseCustomizationInfo.ins.TryExit();
                CIViewBaseCustomizationInfo.insSecondary.UnpinEverything();
                CIViewBaseCustomizationInfo.insSecondary.TryExit();
            }

            // With no socket the selector closes and the camera goes wide. A socket selection
            // opens the selector with the offset camera and unpins both panels before pinning the
            // new target.
            if (!socketTargetValid)
            {
                CIViewBaseCustomizationSelector.ins.TryExit();
                HQHelperCameras.ChangeCamera("loadout_wide");
            }
            else
            {
                CIViewBaseCustomizationSelector.ins.TryEntry();
                HQHelperCameras.ChangeCamera("loadout_offset");

                CIViewBaseCustomizationInfo.ins.UnpinEverything();
                CIViewBaseCustomizationInfo.insSecondary.UnpinEverything();

                if (hardpointTargetValid)
                {
                    // The selector is rebuilt for this hardpoint. Both panels then pin the
                    // installed subsystem, or nothing if the hardpoint is empty.
                    CIViewBaseCustomizationSelector.ins.RebuildForHardpoint(null, IDUtility.playerBasePersistent, socketTarget, hardpointTarget, true);

                    EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(unitPersistent, socketTarget);
                    EquipmentEntity subsystemInPart = EquipmentUtility.GetSubsystemInPart(partInUnit, hardpointTarget);

                    if (subsystemInPart != null)
                    {
                        CIViewBaseCustomizationInfo.ins.OnSubsystemPinned(subsystemInPart.id.id);
                        CIViewBaseCustomizationInfo.insSecondary.OnSubsystemPinned(subsystemInPart.id.id, false);
                    }
                }
                else
                {
                    // The selector is rebuilt for the socket. Both panels pin the installed part,
                    // if there is one.
                    CIViewBaseCustomizationSelector.ins.RebuildForSocket(null, IDUtility.playerBasePersistent, socketTarget, true);

                    EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(unitPersistent, socketTarget);
                    if (partInUnit != null)
                    {
                        CIViewBaseCustomizationInfo.ins.OnPartPinned(partInUnit.id.id);
                        CIViewBaseCustomizationInfo.insSecondary.OnPartPinned(partInUnit.id.id, true, false);
                    }
                }
            }
        }

        // Update unit model

        {
            // Redraws the unit view and hides the livery list, which only livery mode shows.
            CIViewBaseLoadoutUnit.ins.RedrawForUnit(unitPersistent, false, 0, null, null, null, CIViewBaseLoadoutUnit.Location.BaseLoadout);
            liveryHideableList.SetVisible(false);
        }
    }

    /// <summary>
    /// Draws livery mode. The unit row comes first, then one row per occupied socket, with the
    /// paintable hardpoints of the selected part right under it. It then closes the equipment
    /// panels and fills the livery option grid.
    /// </summary>
    private void RedrawForLivery(string socketTarget, string hardpointTarget, bool closeOnRepeat)
    {
        // Painting mode

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        if (closeOnRepeat && socketTarget == socketTargetLast && hardpointTarget == hardpointTargetLast)
        {
            socketTarget = null;
            hardpointTarget = null;
        }

        loadoutRootObject.SetActive(false);
        liveryRootObject.SetActive(true);
        headerButtonEquipment.gameObject.SetActive(true);
        headerButtonLivery.gameObject.SetActive(false);

        bool socketTargetChanged = socketTarget != socketTargetLast;
        bool socketTargetValid = !string.IsNullOrEmpty(socketTarget);
        socketTargetLast = socketTarget;
        bool hardpointTargetValid = !string.IsNullOrEmpty(hardpointTarget);
        hardpointTargetLast = hardpointTarget;

        // Setup for unit topside

        int socketIndex = 0;
        System.Collections.Generic.List<string> sockets = DataHelperUnitEquipment.GetSockets();

        System.Collections.Generic.HashSet<EquipmentEntity> unitParts = EquipmentUtility.GetPartsInUnit(unitPersistent);

        // Reset all hardpoints before changing active sockets

        selectorOutlineHolder.alphaTarget = 0f;
        selectorBackgroundHolder.SetVisible(false);

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutLiverySlot> pair in liveryHelpersPerSocket)
        {
            CIHelperLoadoutLiverySlot helper = pair.Value;
            helper.targetAlpha = 0f;
        }

        foreach (System.Collections.Generic.KeyValuePair<string, CIHelperLoadoutLiverySlot> pair in liveryHelpersPerHardpoint)
        {
            CIHelperLoadoutLiverySlot helper = pair.Value;
            helper.targetAlpha = 0f;
            helper.targetPosition = helper.socketPositionLast;
        }

        // The unit row always sits at the top, at y 0. Until a part or hardpoint row claims them,
        // the outline and selectedUnitLivery point at the unit and its livery key.
        string unitLiveryKey = unitPersistent.hasDataKeyEquipmentLivery ? unitPersistent.dataKeyEquipmentLivery.s : null;
        liveryHelperRoot.RedrawForKey(unitLiveryKey);
        liveryHelperRoot.labelName.text = Txt.Get("ui_base", "units_livery_full_body");
        liveryHelperRoot.gameObject.SetActive(true);
        liveryHelperRoot.targetPosition = new Vector3(0, -socketIndex, 0);
        // Every livery row takes liverySlotHeight, so the first part row lands at
        // -liverySlotHeight.
        socketIndex += liverySlotHeight;
        selectorOutlineHolder.alphaTarget = 0.5f;
        selectorOutlineHolder.positionTarget = liveryHelperRoot.targetPosition + selectorOutlineOffsetLivery;
        selectorOutlineWidthTarget = selectorOutlineWidthSocket;
        selectorBackgroundHolder.SetVisible(true);
        selectedUnitLivery = unitLiveryKey;

        // Redraw sockets, active and inactive ones

        for (int socketOrderIndex = 0, sl = sockets.Count; socketOrderIndex < sl; socketOrderIndex++)
        {
            // If after refresh the lists of sockets per category might have changed so don't rely on them

            string socketKey = sockets[socketOrderIndex];
            // Sockets without a livery row or without a part are skipped. Their rows stay
            // transparent and take up no space.
            if (!liveryHelpersPerSocket.ContainsKey(socketKey)) continue;

            // Check what equipment is present in the socket

            EquipmentEntity part = EquipmentUtility.GetPartInUnit(unitPersistent, socketKey, false, unitParts);
            bool hasPart = part != null;
            if (!hasPart) continue;

            CIHelperLoadoutLiverySlot helper = liveryHelpersPerSocket[socketKey];

            bool partTargeted = socketTargetValid && socketKey == socketTarget;

            DataContainerPartSocket socket = DataMultiLinkerPartSocket.GetEntry(socketKey);
            {
                helper.targetAlpha = 1f;

                // Null when the part carries no livery of its own.
                string dataKey = (part.hasDataKeyEquipmentLivery) ? (part.dataKeyEquipmentLivery.s) : (null);
                helper.RedrawForKey(dataKey);
                helper.labelName.text = socket.textName;
                helper.gameObject.SetActive(true);
                helper.targetPosition = new Vector3(0, -socketIndex, 0);

                socketIndex += liverySlotHeight;

                if (partTargeted)
                {
                    selectorOutlineHolder.alphaTarget = 0.5f;
                    selectorOutlineHolder.positionTarget = helper.targetPosition + selectorOutlineOffsetLivery;
                    // A part row is indented by 16, so its outline is 16 narrower, and the
                    // selected livery becomes the part's key, which may be null.
                    selectorOutlineWidthTarget = selectorOutlineWidthSocket - 16;
                    selectorBackgroundHolder.SetVisible(true);
                    selectedUnitLivery = dataKey;
                }
            }

            // Hide hardpoints if part not targeted or there is no part in socket

            if (partTargeted && hasPart)
            {
                // Use sorted data from part's blueprint so that the list is always in the same order

                PartBlueprint partBlueprint = part.partBlueprint;
                hardpointsSorted.Clear();
                hardpointsSorted.AddRange(partBlueprint.hardpoints);
                hardpointsSorted.Sort();

                System.Collections.Generic.HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(part);

                foreach (string hardpointKey in hardpointsSorted)
                {
                    EquipmentEntity subsystem = EquipmentUtility.GetSubsystemInPart(part, hardpointKey, false, subsystems);
                    bool hasSubsystem = subsystem != null;
                    bool subsystemTargeted = hardpointTargetValid && hardpointKey == hardpointTarget;

                    DataContainerSubsystemHardpoint hardpointContainer = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpointKey);

                    // Skip missing subsystems and any that are internal or don't have visuals

                    if (hardpointContainer == null) continue;
                    if (!hasSubsystem || hardpointContainer.isInternal || string.IsNullOrEmpty(hardpointContainer.visualGroup)) continue;

                    if (liveryHelpersPerHardpoint.ContainsKey(hardpointKey))
                    {
                        CIHelperLoadoutLiverySlot helperLiverySlot = liveryHelpersPerHardpoint[hardpointKey];

                        string dataKey = (hasSubsystem && subsystem.hasDataKeyEquipmentLivery) ? (subsystem.dataKeyEquipmentLivery.s) : (null);
                        helperLiverySlot.RedrawForKey(dataKey);
                        helperLiverySlot.labelName.text = hardpointContainer.textName;
                        helperLiverySlot.gameObject.SetActive(true);

                        // Records the parent row's position. The next reset and the abrupt
                        // transition below both start from it.
                        helperLiverySlot.socketPositionLast = helper.targetPosition;
                        helperLiverySlot.targetPosition = new Vector3(0, -socketIndex, 0);
                        helperLiverySlot.targetAlpha = 1f;

                        socketIndex += liverySlotHeight;

                        // Do an abrupt transition to align all hardpoints with middle of the part, if part of the loadout slot holder that is being repositioned
                        if (socketTargetChanged)
                        {
                            helperLiverySlot.transform.localPosition = helperLiverySlot.socketPositionLast;
                        }
                        else
                        {
                            helperLiverySlot.transform.localPosition = helperLiverySlot.targetPosition;
                        }

                        if (subsystemTargeted)
                        {
                            selectorOutlineHolder.alphaTarget = 0.5f;
                            selectorOutlineHolder.positionTarget = helperLiverySlot.targetPosition + selectorOutlineOffsetLivery;
                            // A subsystem row is indented by 32, so its outline is 32 narrower,
                            // and its livery key becomes the selected one.
                            selectorOutlineWidthTarget = selectorOutlineWidthSocket - 32;
                            selectorBackgroundHolder.SetVisible(true);
                            selectedUnitLivery = dataKey;
                        }
                    }
                }
            }
        }

        // Update description

        {
            selectedUnitID = unitPersistent.id.id;
            selectedUnitName = unitPersistent.nameInternal.s;
            selectedUnitSocket = socketTarget;
            selectedUnitHardpoint = hardpointTarget;

            // Livery mode uses neither info panel, the unit view nor the selector, so all of them
            // close here and the livery list is shown instead.
            CIViewBaseCustomizationInfo.ins.UnpinEverything();
            CIViewBaseCustomizationInfo.ins.TryExit();
            CIViewBaseCustomizationInfo.insSecondary.UnpinEverything();
            CIViewBaseCustomizationInfo.insSecondary.TryExit();

            CIViewBaseLoadoutUnit.ins.TryExit();
            CIViewBaseCustomizationSelector.ins.TryExit();
            liveryHideableList.SetVisible(true);

            HQHelperCameras.ChangeCamera("loadout_offset");

            // Rebuilds the option grid, so the applied marker follows selectedUnitLivery as just
            // set.
            RedrawLiveryOptionsFull();
        }
    }

    /// <summary>
    /// Orders null settings first, then by ascending priority, then by key ignoring case. For
    /// example, priority 1 "b" comes before priority 2 "a", and "A" ties with "a" at 0.
    /// </summary>
    private int CompareLiveryForSorting(DataContainerGameSetting s1, DataContainerGameSetting s2)
    {
        if (s1 == null)
        {
            if (s2 == null)
            {
                return 0;
            }
            return -1;
        }

        if (s2 == null)
        {
            return 1;
        }

        int prioritiesX = s1.priority;
        int prioritiesY = s2.priority;
        int prioritiesCompare = prioritiesX.CompareTo(prioritiesY);
        if (prioritiesCompare != 0)
        {
            return prioritiesCompare;
        }

        string idX = s1.key;
        string idY = s2.key;

        return String.Compare(idX, idY, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Rebuilds the visible page of livery options from the pool. It orders them with favorites
    /// first, cuts out the current page, lays options out in a grid, rewires their callbacks, and
    /// updates the page buttons and labels.
    /// </summary>
    void RedrawLiveryOptionsFull()
    {
        PersistentEntity basePersistent = IDUtility.playerBasePersistent;
        // When liveryUnlocks is off every livery is available. When it is on, a livery needs its
        // key in the base's livery inventory, and a base without that inventory makes none
        // available.
        System.Collections.Generic.HashSet<string> inventoryLiveries = basePersistent.hasInventoryLiveries ? basePersistent.inventoryLiveries.s : null;
        bool inventoryLiveriesValid = inventoryLiveries != null;
        bool liveryUnlocks = DataShortcuts.sim.liveryUnlocks;
        string selectedLivery = selectedUnitLivery;
        bool selectedLiveryValid = !string.IsNullOrEmpty(selectedLivery);

        System.Collections.Generic.SortedDictionary<string, DataContainerEquipmentLivery> dataAll = DataMultiLinkerEquipmentLivery.data;
        System.Collections.Generic.List<DataContainerEquipmentLivery> dataAllSorted = DataMultiLinkerEquipmentLivery.dataSorted;
        int dataAllSortedLength = dataAllSorted.Count;

        // Sort the livery options by adding favorited options first

        liveriesSortedWithFavorites.Clear();

        foreach (DataContainerEquipmentLivery livery in dataAllSorted)
        {
            if (liveryKeysFavorite.Contains(livery.key))
            {
                liveriesSortedWithFavorites.Add(livery);
            }
        }

        foreach (DataContainerEquipmentLivery livery in dataAllSorted)
        {
            if (!liveryKeysFavorite.Contains(livery.key))
            {
                liveriesSortedWithFavorites.Add(livery);
            }
        }

        // Page logic

        int iterationsPerPage = liveryListRowLimit * liveryOptionCountPerRow;
        int pageCount = Mathf.CeilToInt((float)dataAllSortedLength / iterationsPerPage);
        // Wraps an index that ran past either end, so paging left from the first page lands on the
        // last.
        liveryPageIndex = Modulo(liveryPageIndex, pageCount);
        int liveryIndexStart = iterationsPerPage * liveryPageIndex;
        int liveryIndexEnd = Mathf.Min(iterationsPerPage * (liveryPageIndex + 1), dataAllSortedLength);

        // Ensure correct pool iteration + keep track of last iteration
        int poolLength;
        int poolIteration;
        int poolIterationLast;
        // Prepares the pool walk. Widgets are then taken in order, and the ones left over are
        // hidden after the loop.
        UIHelper.PrepareForPoolIteration(ref liveryOptionPool, out poolLength, out poolIteration, out poolIterationLast);

        // Cleared so that only options on this page can receive popups.
        liveryOptionInstances.Clear();
        for (int liveryIndex = liveryIndexStart; liveryIndex < liveryIndexEnd; liveryIndex++)
        {
            int liveryIndexAdjusted = liveryIndex - liveryIndexStart;

            DataContainerEquipmentLivery liveryIteration = liveriesSortedWithFavorites[liveryIndex];
            string key = liveryIteration.key;

            // Example: the eighth option on a page (adjusted index 7) goes to row 1, column 2,
            // which is position (120, -60) with spacing 60.
            int rowIndex = Mathf.FloorToInt((float)(liveryIndexAdjusted) / liveryOptionCountPerRow);
            int columnIndex = (liveryIndexAdjusted % liveryOptionCountPerRow);
            Vector3 liveryOptionPosition = new Vector3(columnIndex * liveryOptionSpacing, -rowIndex * liveryOptionSpacing, 0f);

            bool available = !liveryUnlocks || (inventoryLiveriesValid && inventoryLiveries.Contains(key));
            bool currentlyApplied = selectedLiveryValid && string.Equals(selectedLivery, key);
            bool favorited = liveryKeysFavorite.Contains(key);

            CIHelperLoadoutLivery helper = UIHelper.GetInstanceFromPool(liveryOptionPool, liveryOptionPrefab, liveryOptionParent, poolLength, ref poolIteration, ref poolIterationLast);
            helper.transform.localPosition = liveryOptionPosition;
            helper.name = $"{liveryIndex}_c{columnIndex}_r{rowIndex}_{key}";
            helper.Redraw(liveryIteration, available, currentlyApplied, favorited);

            // Pooled widgets are reused for different keys on each page, so every callback is
            // replaced with the current key rather than added again.
            UIHelper.ReplaceCallbackObject(ref helper.button.callbackOnHoverStart, OnLiveryHoverStart, key);
            UIHelper.ReplaceCallback(ref helper.button.callbackOnHoverEnd, OnLiveryHoverEnd);
            UIHelper.ReplaceCallbackObject(ref helper.button.callbackOnClick, OnLiveryAttachAttempt, key);
            // A secondary click toggles the favorite; a primary click applies or removes the
            // livery.
            UIHelper.ReplaceCallbackObject(ref helper.button.callbackOnClickSecondary, OnLiveryFavoriteToggle, key);

            liveryOptionInstances.Add(key, helper);
        }

        // Hides pooled widgets that this page did not use, for example when the last page has
        // fewer options.
        UIHelper.HideUnusedPoolInstances(liveryOptionPool, poolIterationLast);

        RefreshColliderList();

        // The page buttons grey out at the ends even though Modulo would wrap, and they are hidden
        // when everything fits on one page.
        bool pageForward = liveryPageIndex < (pageCount - 1);
        bool pageBackward = liveryPageIndex > 0;
        liveryButtonPageLeft.available = pageBackward;
        liveryButtonPageRight.available = pageForward;

        bool pageNavigationAvailable = dataAllSortedLength > iterationsPerPage;
        liveryButtonPageLeft.gameObject.SetActive(pageNavigationAvailable);
        liveryButtonPageRight.gameObject.SetActive(pageNavigationAvailable);
        // The page label is 1-based, so index 0 of 2 pages shows "1/2".
        liveryLabelPage.text = string.Format("{0}/{1}", liveryPageIndex + 1, pageCount);
        liveryLabelCount.text = dataAllSortedLength.ToString();
    }

    /// <summary>
    /// Modulo that is never negative for a positive m: Modulo(-1, 3) gives (-1 + 3) % 3 = 2, and
    /// Modulo(4, 3) gives 1. m must not be zero.
    /// </summary>
    int Modulo(int x, int m)
    {
        return (x % m + m) % m;
    }

    void OnLiveryNavLeft()
    {
        // Steps back one page. The redraw wraps the index if it drops below zero.
        liveryPageIndex--;
        RedrawLiveryOptionsFull();
    }

    void OnLiveryNavRight()
    {
        // Steps forward one page. The redraw wraps the index past the last page.
        liveryPageIndex++;
        RedrawLiveryOptionsFull();
    }

    /// <summary>
    /// Fills the header level label from the average unit level, the role icon, and the name shown
    /// and edited in the field.
    /// </summary>
    void RedrawUnitHeader(PersistentEntity unitPersistent)
    {
        float levelFloat = DataHelperStats.GetAverageUnitLevel(unitPersistent);
        headerLabelUnitLevel.text = DataHelperStats.GetAverageLevelString(levelFloat);

        OnRoleRedraw();

        string nameIdentification = TextUtility.GetUnitIdentificationText(unitPersistent);
        OnUnitNameRedraw(nameIdentification);
    }

    /// <summary>
    /// Redraws with the same socket and hardpoint as last time, without the toggle-off behavior.
    /// </summary>
    public void RedrawLastContext()
    {
        Redraw(socketTargetLast, hardpointTargetLast, false);
    }

    public void RebuildVisuals()
    {
    }

    /// <summary>
    /// The view exits first, then the caller's callback runs, if one was set.
    /// </summary>
    private void OnExit()
    {
        AudioUtility.CreateAudioEvent("ui_crawler_edit_mech_back");
        TryExit();
        if (callbackOnExit != null)
        {
            callbackOnExit();
        }
    }

    /// <summary>
    /// Holds a single callback; each call replaces the previous one.
    /// </summary>
    public void SetCallbackOnExit(System.Action callback)
    {
        callbackOnExit = callback;
    }

    /// <summary>
    /// Clicked through the unit livery row. In livery mode it clears the unit's own livery; in
    /// either mode it then clears the selection.
    /// </summary>
    public void OnUnitRemoved()
    {
        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        if (liveryMode)
        {
            if (unitPersistent.hasDataKeyEquipmentLivery)
            {
                unitPersistent.RemoveDataKeyEquipmentLivery();
                CIViewBaseCustomizationRoot.ins.UpdateUnitLivery();
            }
        }

        Redraw(null, null, false);
    }

    public void OnSocketRemoved(object socketArg)
    {
        string socketTarget = socketArg as string;
        if (string.IsNullOrEmpty(socketTarget))
        {
            return;
        }

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        // The part installed in the socket. An empty socket has nothing to remove.
        EquipmentEntity effectiveNullTarget = EquipmentUtility.GetPartInUnit(unitPersistent, socketTarget);
        if (effectiveNullTarget == null)
        {
            return;
        }

        if (liveryMode)
        {
            // Remove livery based on parent

            if (effectiveNullTarget.hasDataKeyEquipmentLivery)
            {
                effectiveNullTarget.RemoveDataKeyEquipmentLivery();
                CIViewBaseCustomizationRoot.ins.UpdatePartLivery(socketTarget);
            }
        }
        else
        {
            // Skip detaching if the tutorial flow disallows it
            if (CIViewTutorial.ins.IsTutorialMatching("base_introduction"))
            {
                return;
            }

            // Move part (and attachments automatically) to inventory
            EquipmentUtility.AttachPartToInventory(effectiveNullTarget, IDUtility.playerBasePersistent);
            CIViewBaseCustomizationRoot.ins.ResetPartModel(socketTarget);
            CIViewBaseCustomizationInfo.ins.OnPartUnpinned(effectiveNullTarget.id.id);
            CIViewBaseCustomizationInfo.insSecondary.OnPartUnpinned(effectiveNullTarget.id.id);
            AudioUtility.CreateAudioEvent("ui_customize_part_unequip");
        }

        // Keeps the socket selected, now shown as empty, and clears the hardpoint.
        Redraw(socketTarget, null, false);
    }

    /// <summary>
    /// The hardpoint is resolved under selectedUnitSocket, the socket of the last redraw. Without a
    /// part there, nothing happens.
    /// </summary>
    public void OnHardpointRemoved(object hardpointArg)
    {
        string hardpointTarget = hardpointArg as string;
        if (string.IsNullOrEmpty(hardpointTarget))
        {
            return;
        }

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        EquipmentEntity part = EquipmentUtility.GetPartInUnit(unitPersistent, selectedUnitSocket);
        if (part == null)
        {
            return;
        }

        EquipmentEntity subsystem = EquipmentUtility.GetSubsystemInPart(part, hardpointTarget);
        if (subsystem == null)
        {
            return;
        }

        if (liveryMode)
        {
            if (subsystem.hasDataKeyEquipmentLivery)
            {
                subsystem.RemoveDataKeyEquipmentLivery();
                CIViewBaseCustomizationRoot.ins.UpdateSubsystemLivery(selectedUnitSocket, hardpointTarget);
            }
        }
        else
        {
            // Don't detach fused subsystems
            if (subsystem.isFused)
            {
                return;
            }

            EquipmentUtility.AttachSubsystemToInventory(subsystem, IDUtility.playerBasePersistent);
            CIViewBaseCustomizationRoot.ins.ResetSubsystemModel(selectedUnitSocket, hardpointTarget);
            CIViewBaseCustomizationInfo.ins.OnSubsystemUnpinned(subsystem.id.id);
            CIViewBaseCustomizationInfo.insSecondary.OnSubsystemUnpinned(subsystem.id.id);
            AudioUtility.CreateAudioEvent("ui_customize_part_unequip");
        }

        // Keeps the same socket and selects the hardpoint that was just emptied.
        Redraw(socketTargetLast, hardpointTarget, false);
    }

    /// <summary>
    /// Switching mode keeps the socket but drops the hardpoint selection.
    /// </summary>
    public void ToggleLiveryMode()
    {
        liveryMode = !liveryMode;
        Redraw(socketTargetLast, null, false);
    }

    public void SetLiveryMode(bool value)
    {
        liveryMode = value;
        Redraw(socketTargetLast, null, false);
    }

    /// <summary>
    /// Previews the hovered livery on the current target: a subsystem when both socket and
    /// hardpoint are set, a part when only the socket is set, otherwise the whole unit.
    /// </summary>
    private void OnLiveryHoverStart(object liveryKeyArg)
    {
        string key = liveryKeyArg as string;
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        bool socketValid = !string.IsNullOrEmpty(selectedUnitSocket);
        bool hardpointValid = !string.IsNullOrEmpty(selectedUnitHardpoint);

        if (socketValid)
        {
            if (hardpointValid)
            {
                CIViewBaseCustomizationRoot.ins.UpdateSubsystemLivery(selectedUnitSocket, selectedUnitHardpoint, key);
            }
            else
            {
                CIViewBaseCustomizationRoot.ins.UpdatePartLivery(selectedUnitSocket, key);
            }
        }
        else
        {
            CIViewBaseCustomizationRoot.ins.UpdateUnitLivery(key);
        }
    }

    /// <summary>
    /// Picks the target the same way as OnLiveryHoverStart and makes the same call with null in
    /// place of the hovered key.
    /// </summary>
    private void OnLiveryHoverEnd()
    {
        bool socketValid = !string.IsNullOrEmpty(selectedUnitSocket);
        bool hardpointValid = !string.IsNullOrEmpty(selectedUnitHardpoint);

        if (socketValid)
        {
            if (hardpointValid)
            {
                CIViewBaseCustomizationRoot.ins.UpdateSubsystemLivery(selectedUnitSocket, selectedUnitHardpoint, null);
            }
            else
            {
                CIViewBaseCustomizationRoot.ins.UpdatePartLivery(selectedUnitSocket, null);
            }
        }
        else
        {
            CIViewBaseCustomizationRoot.ins.UpdateUnitLivery(null);
        }
    }

    /// <summary>
    /// Applies the clicked livery to the current target, or removes it when the target already
    /// carries that key, then redraws the livery list.
    /// </summary>
    private void OnLiveryAttachAttempt(object liveryKeyArg)
    {
        string key = liveryKeyArg as string;
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        CIHelperLoadoutLivery optionInstance = liveryOptionInstances.ContainsKey(key) ? (liveryOptionInstances[key]) : (null);
        if (optionInstance != null)
        {
            // An expanding popup marks the clicked option, if it is on the current page.
            CIViewSharedPopups.AddPopupOnWidget(optionInstance.button.widget, Vector3.zero, 0, "center_expand");
        }

        AudioUtility.CreateAudioEvent("ui_customize_livery_paint");

        // Can't just use some "socket equals X" to find if unit or whatever is targeted
        // Because the same key would replace "livery root" and whatever part its in

        bool socketValid = !string.IsNullOrEmpty(selectedUnitSocket);

        if (!socketValid)
        {
            Debug.LogWarning("Attaching livery " + key + " to unit " + IDUtility.ToLog(unitPersistent));
            // Clicking the livery the unit already has takes it off, so the same option works as a
            // toggle.
            if (unitPersistent.hasDataKeyEquipmentLivery && (unitPersistent.dataKeyEquipmentLivery.s == key))
            {
                unitPersistent.RemoveDataKeyEquipmentLivery();
            }
            else
            {
                unitPersistent.ReplaceDataKeyEquipmentLivery(key);
                // Only when liveryClearOcclusion is true: the unit livery wipes each part's and
                // subsystem's own key and refreshes their models.
                if (liveryClearOcclusion)
                {
                    System.Collections.Generic.HashSet<EquipmentEntity> unitParts = EquipmentUtility.GetPartsInUnit(unitPersistent);
                    foreach (EquipmentEntity partInUnit in unitParts)
                    {
                        if (partInUnit.hasDataKeyEquipmentLivery && (partInUnit.dataKeyEquipmentLivery.s != null))
                        {
                            partInUnit.RemoveDataKeyEquipmentLivery();
                        }

                        System.Collections.Generic.HashSet<EquipmentEntity> subsystemsInPart = EquipmentUtility.GetSubsystemsInPart(partInUnit);
                        foreach (EquipmentEntity subsystemInPart in subsystemsInPart)
                        {
                            if (subsystemInPart.hasDataKeyEquipmentLivery && subsystemInPart.dataKeyEquipmentLivery.s != null)
                            {
                                subsystemInPart.RemoveDataKeyEquipmentLivery();
                                CIViewBaseCustomizationRoot.ins.UpdateSubsystemLivery(partInUnit.partParentUnit.socket, subsystemInPart.subsystemParentPart.hardpoint);
                            }
                        }

                        CIViewBaseCustomizationRoot.ins.UpdatePartLivery(partInUnit.partParentUnit.socket);
                    }
                }
            }

            CIViewBaseCustomizationRoot.ins.UpdateUnitLivery();
            // A contracting popup marks the unit row that received the livery.
            CIViewSharedPopups.AddPopupOnWidget(liveryHelperRoot.helper.button.widget, Vector3.zero, 0, "center_contract");
        }
        else
        {
            EquipmentEntity partInUnit = EquipmentUtility.GetPartInUnit(unitPersistent, selectedUnitSocket);
            if (partInUnit == null)
            {
                return;
            }

            bool hardpointValid = !string.IsNullOrEmpty(selectedUnitHardpoint);
            if (!hardpointValid)
            {
                Debug.LogWarning("Attaching livery " + key + " to part " + IDUtility.ToLog(partInUnit));

                // Same toggle for a part: the same key removes it, and any other key replaces it.
                if (partInUnit.hasDataKeyEquipmentLivery && (partInUnit.dataKeyEquipmentLivery.s == key))
                {
                    partInUnit.RemoveDataKeyEquipmentLivery();
                }
                else
                {
                    partInUnit.ReplaceDataKeyEquipmentLivery(key);
                    if (liveryClearOcclusion)
                    {
                        System.Collections.Generic.HashSet<EquipmentEntity> subsystemsInPart = EquipmentUtility.GetSubsystemsInPart(partInUnit);
                        foreach (EquipmentEntity subsystemInPart in subsystemsInPart)
                        {
                            if (subsystemInPart.hasDataKeyEquipmentLivery && (subsystemInPart.dataKeyEquipmentLivery.s != null))
                            {
                                subsystemInPart.RemoveDataKeyEquipmentLivery();
                                CIViewBaseCustomizationRoot.ins.UpdateSubsystemLivery(selectedUnitSocket, subsystemInPart.subsystemParentPart.hardpoint);
                            }
                        }
                    }
                }

                CIViewBaseCustomizationRoot.ins.UpdatePartLivery(selectedUnitSocket);
                // A contracting popup marks the socket's livery row.
                CIViewSharedPopups.AddPopupOnWidget(liveryHelpersPerSocket[selectedUnitSocket].helper.button.widget, Vector3.zero, 0, "center_contract");
            }
            else
            {
                EquipmentEntity subsystemInPart = EquipmentUtility.GetSubsystemInPart(partInUnit, selectedUnitHardpoint);
                if (subsystemInPart == null)
                {
                    return;
                }

                Debug.LogWarning("Attaching livery " + key + " to subsystem " + IDUtility.ToLog(subsystemInPart));

                // Same toggle for a subsystem. There is no clearing step, since nothing sits below
                // it.
                if (subsystemInPart.hasDataKeyEquipmentLivery && (subsystemInPart.dataKeyEquipmentLivery.s == key))
                {
                    subsystemInPart.RemoveDataKeyEquipmentLivery();
                }
                else
                {
                    subsystemInPart.ReplaceDataKeyEquipmentLivery(key);
                }

                CIViewBaseCustomizationRoot.ins.UpdateSubsystemLivery(selectedUnitSocket, selectedUnitHardpoint);
                CIViewSharedPopups.AddPopupOnWidget(liveryHelpersPerHardpoint[selectedUnitHardpoint].helper.button.widget, Vector3.zero, 0, "center_contract");
            }
        }

        // Redraws with the current selection and no toggle-off, so the target stays selected and
        // the applied marker moves.
        RedrawForLivery(selectedUnitSocket, selectedUnitHardpoint, false);
        // Unlocks the "color" achievement after every attempt that gets past the early returns,
        // including removals.
        AchievementHelper.UnlockAchievement("color");
    }

    /// <summary>
    /// Toggles whether a livery is a favorite and rebuilds the grid so that favorites move to the
    /// front.
    /// </summary>
    private void OnLiveryFavoriteToggle(object liveryKeyArg)
    {
        string key = liveryKeyArg as string;
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        CIHelperLoadoutLivery optionInstance = liveryOptionInstances.ContainsKey(key) ? (liveryOptionInstances[key]) : (null);

        if (liveryKeysFavorite.Contains(key))
        {
            liveryKeysFavorite.Remove(key);
            RedrawLiveryOptionsFull();
            // The widget kept from before the rebuild gets the popup, wherever the pool has placed
            // it now.
            if (optionInstance != null)
            {
                CIViewSharedPopups.AddPopupOnWidget(optionInstance.button.widget, Vector3.zero, 0, "center_expand");
            }
        }
        else
        {
            PersistentEntity basePersistent = IDUtility.playerBasePersistent;
            System.Collections.Generic.HashSet<string> inventoryLiveries = basePersistent.hasInventoryLiveries ? basePersistent.inventoryLiveries.s : null;
            bool inventoryLiveriesValid = inventoryLiveries != null;

            // Uses the same availability test as the grid: a livery that is not available cannot
            // be favorited.
            if (!DataShortcuts.sim.liveryUnlocks || (inventoryLiveriesValid && inventoryLiveries.Contains(key)))
            {
                liveryKeysFavorite.Add(key);
                RedrawLiveryOptionsFull();
            }

            // The contracting popup plays even when the livery was not available and no favorite
            // was added.
            if (optionInstance != null)
            {
                CIViewSharedPopups.AddPopupOnWidget(optionInstance.button.widget, Vector3.zero, 0, "center_contract");
            }
        }
    }

    /// <summary>
    /// Matches the selection background and loadout background heights to the UI height, and
    /// computes how many option rows fit.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        Vector2Int resolution = UIHelper.GetUIResolution(root);
        selectorBackgroundHolder.widget.height = resolution.y;
        loadoutBackgroundSprite.height = resolution.y;

        // 160 pixels are kept for other content. At a UI height of 1080 that leaves 920, so
        // floor(920 / 60) = 15 rows.
        int heightAvailable = resolution.y - 160;
        liveryListRowLimit = Mathf.FloorToInt((float)heightAvailable / liveryOptionSpacing);
    }

    public static void OnTutorial()
    {
        // Resets only the static flag; the next Redraw draws equipment mode.
        liveryMode = false;
    }

    /// <summary>
    /// Runs from UpdateActive. Holding LeftShift while a subsystem attachment is selected nudges it
    /// with keys; otherwise the movement input orbits the loadout camera.
    /// </summary>
    private void UpdateCamera()
    {
        if (!InputHelper.IsInputAvailableInContext("BaseCustomizationRoot", true))
        {
            return;
        }

        // Typing in the name field does not move the camera.
        if (headerInputUnitName.isSelected)
        {
            return;
        }

        Vector3 cameraInputMovement = InputHelper.GetInputForMovement();
        bool cameraInputMovementExists = cameraInputMovement != Vector3.zero;

        // Holding LeftShift with no attachment selected ends this call without orbiting the
        // camera.
        bool modifierHorizontal = Input.GetKey(KeyCode.LeftShift);
        bool modifierSupply = Input.GetKey(KeyCode.LeftAlt);
        if (modifierHorizontal)
        {
            DataBlockSubsystemAttachment selectedSubsystemAttachment = PhantomBrigade.DebugConsole.ConsoleCommandsBasecrawler.GetSelectedSubsystemAttachmentBlock();

            if (selectedSubsystemAttachment != null)
            {
                bool modifierSupply2 = modifierSupply;
                bool pressU = Input.GetKey(KeyCode.U);
                bool inputPositionY = Input.GetKey(KeyCode.O) != pressU;
                bool pressI = Input.GetKey(KeyCode.I);
                bool inputPositionZ = Input.GetKey(KeyCode.K) != pressI;
                bool pressL = Input.GetKey(KeyCode.L);
                bool inputPositionX = Input.GetKey(KeyCode.J) != pressL;
                bool inputA = inputPositionY | inputPositionZ | inputPositionX;

                if (inputA)
                {
                    attachmentPositionOffset = 0f;

                    // With LeftAlt held, the first frame applies one step of
                    // attachmentPositionSpeeds.x and later frames apply 0 until every position key
                    // is released.
                    if (modifierSupply2)
                    {
                        attachmentPositionStartTime = -1f;
                        attachmentPositionOffset = (attachmentPositionInputFixedSpent ? 0f : (attachmentPositionSpeeds.x));
                        attachmentPositionInputFixedSpent = true;
                    }
                    else
                    {
                        // Without LeftAlt the speed ramps from attachmentPositionSpeeds.y toward
                        // .z per second over the speedup time, scaled by the unscaled frame time.
                        // At full speed and 60 frames per second that is about 1/60 per frame.
                        if (attachmentPositionStartTime < 0f)
                        {
                            attachmentPositionStartTime = Time.realtimeSinceStartup;
                        }
                        float attachmentStartSpent = Mathf.Clamp01((Time.realtimeSinceStartup - attachmentPositionStartTime) / Mathf.Max(0.1f, attachmentPositionSpeedupTime));
                        attachmentStartSpent = UtilityMath.EaseInSine(attachmentStartSpent, 0f, 1f);
                        attachmentPositionOffset = Mathf.Lerp(attachmentPositionSpeeds.y, attachmentPositionSpeeds.z, attachmentStartSpent) * Time.unscaledDeltaTime;
                    }

                    // Skips zero offsets, such as the later frames of a LeftAlt press, so the
                    // console does not refresh the visuals without a change.
                    if (!UtilityMath.RoughlyEqual(attachmentPositionOffset, 0f))
                    {
                        if (inputPositionY)
                        {
                            selectedSubsystemAttachment.SetVectorAxis(-1, true, pressU ? attachmentPositionOffset : -attachmentPositionOffset, "y");
                        }
                        if (inputPositionZ)
                        {
                            selectedSubsystemAttachment.SetVectorAxis(-1, true, pressI ? attachmentPositionOffset : -attachmentPositionOffset, "z");
                        }
                        if (inputPositionX)
                        {
                            selectedSubsystemAttachment.SetVectorAxis(-1, true, pressL ? attachmentPositionOffset : -attachmentPositionOffset, "x");
                        }
                        PhantomBrigade.DebugConsole.ConsoleCommandsBasecrawler.EditVisualRefresh();
                    }
                }
                else
                {
                    // Releasing every position key resets the ramp and re-arms the LeftAlt step.
                    attachmentPositionStartTime = -1f;
                    attachmentPositionInputFixedSpent = false;
                }

                // Rotation uses A and D, Q and E, S and W, with D, E and W giving the positive
                // direction, and otherwise follows the same rules as position.
                bool pressD = Input.GetKey(KeyCode.D);
                bool inputRotationY = Input.GetKey(KeyCode.A) != pressD;
                bool pressE = Input.GetKey(KeyCode.E);
                bool inputRotationZ = Input.GetKey(KeyCode.Q) != pressE;
                bool pressW = Input.GetKey(KeyCode.W);
                bool inputRotationX = Input.GetKey(KeyCode.S) != pressW;
                bool inputR = inputRotationY | inputRotationZ | inputRotationX;

                if (inputR)
                {
                    attachmentRotationOffset = 0f;

                    if (modifierSupply2)
                    {
                        attachmentRotationStartTime = -1f;
                        attachmentRotationOffset = (attachmentRotationInputFixedSpent ? 0f : attachmentRotationSpeeds.x);
                        attachmentRotationInputFixedSpent = true;
                    }
                    else
                    {
                        if (attachmentRotationStartTime < 0f)
                        {
                            attachmentRotationStartTime = Time.realtimeSinceStartup;
                        }
                        float attachmentStartSpent = Mathf.Clamp01((Time.realtimeSinceStartup - attachmentRotationStartTime) / Mathf.Max(0.1f, attachmentRotationSpeedupTime));
                        attachmentStartSpent = UtilityMath.EaseInSine(attachmentStartSpent, 0f, 1f);
                        attachmentRotationOffset = Mathf.Lerp(attachmentRotationSpeeds.y, attachmentRotationSpeeds.z, attachmentStartSpent) * Time.unscaledDeltaTime;
                    }

                    if (!UtilityMath.RoughlyEqual(attachmentRotationOffset, 0f))
                    {
                        if (inputRotationY)
                        {
                            selectedSubsystemAttachment.SetVectorAxis(1, true, pressD ? attachmentRotationOffset : -attachmentRotationOffset, "y");
                        }
                        if (inputRotationZ)
                        {
                            selectedSubsystemAttachment.SetVectorAxis(1, true, pressE ? attachmentRotationOffset : -attachmentRotationOffset, "z");
                        }
                        if (inputRotationX)
                        {
                            selectedSubsystemAttachment.SetVectorAxis(1, true, pressW ? attachmentRotationOffset : -attachmentRotationOffset, "x");
                        }
                        PhantomBrigade.DebugConsole.ConsoleCommandsBasecrawler.EditVisualRefresh();
                    }
                }
                else
                {
                    attachmentRotationStartTime = -1f;
                    attachmentRotationInputFixedSpent = false;
                }

                // Don't do sim modifications while the editor is active
                return;
            }
        }
        else if (cameraInputMovementExists)
        {
            // Pitch falls with forward input and yaw with sideways input, each clamped to its
            // range. Example: pitch 14 with input z of -2 becomes 16 and is clamped to 15.
            cameraPivotRotation = new Vector2(Mathf.Clamp(cameraPivotRotation.x - cameraInputMovement.z * cameraRotationSpeedPitch, cameraLimitsPitch.x, cameraLimitsPitch.y), Mathf.Clamp(cameraPivotRotation.y - cameraInputMovement.x * cameraRotationSpeedYaw, cameraLimitsYaw.x, cameraLimitsYaw.y));
            HQHelperRoot.ins.helperCameras.SetLoadoutCameraPivot(cameraPivotPosition, cameraPivotRotation);
            // Manual orbiting also calls the sidebar's shot unlock.
            CIViewBaseLoadoutSidebar.ins.OnShotUnlock();
        }
    }

    /// <summary>
    /// Sets the pivot rotation directly, without the pitch and yaw clamps and without the sidebar
    /// call that UpdateCamera makes.
    /// </summary>
    public void ForceCameraRotation(Vector2 cameraPivotRotation)
    {
        this.cameraPivotRotation = cameraPivotRotation;
        HQHelperRoot.ins.helperCameras.SetLoadoutCameraPivot(cameraPivotPosition, cameraPivotRotation);
    }

    /// <summary>
    /// Gives the unit a random serial and name index. It clears any typed name override (passed as
    /// null), keeps the role, and shows the new name.
    /// </summary>
    private void OnNameGenerate()
    {
        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        int nameSerial;
        int nameIndex;
        TextUtility.GetRandomUnitIdentification(out nameSerial, out nameIndex);
        string identityRole = unitPersistent.unitIdentification.role;
        unitPersistent.ReplaceUnitIdentification(nameSerial, nameIndex, null, identityRole);
        string name = TextUtility.GetUnitIdentificationText(nameSerial, nameIndex);
        OnUnitNameRedraw(name);
    }

    /// <summary>
    /// Runs on every edit and on submit. It keeps the generated serial, index and role, and stores
    /// the field's text as the name override.
    /// </summary>
    private void OnUnitNameInput()
    {
        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        UnitIdentification unitIdentification = unitPersistent.unitIdentification;
        int unitSerial = unitIdentification.nameSerial;
        int unitIndex = unitIdentification.nameIndex;
        string unitName = headerInputUnitName.value;
        string unitRole = unitIdentification.role;
        unitPersistent.ReplaceUnitIdentification(unitSerial, unitIndex, unitName, unitRole);

        OnUnitNameRedraw(headerInputUnitName.value);
        // Sets the game's input-blocked flag after each edit.
        Contexts.sharedInstance.game.isInputBlocked = true;
    }

    /// <summary>
    /// Keeps the label and the input field showing the same text.
    /// </summary>
    private void OnUnitNameRedraw(string unitName)
    {
        headerLabelUnitName.text = unitName;
        headerInputUnitName.value = unitName;
    }

    private void OnRoleChangeNext()
    {
        OnRoleChange(true);
    }

    private void OnRoleChangePrev()
    {
        OnRoleChange(false);
    }

    /// <summary>
    /// Steps the unit's role through the selectable role keys, wrapping around at the ends.
    /// </summary>
    private void OnRoleChange(bool forward)
    {
        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        string unitRoleOld = unitPersistent.unitIdentification.role;
        System.Collections.Generic.SortedDictionary<string, DataContainerUnitRole> rolesAll = DataMultiLinkerUnitRole.data;

        // Sorted list with all possible roles
        System.Collections.Generic.List<string> rolesAllList = DataMultiLinkerUnitRole.dataKeysSelectable;

        // Get index of last role
        int rolesLastIndex = rolesAllList.IndexOf(unitRoleOld);
        // A role that is not in the list counts as index 0, so the first step lands next to the
        // first role.
        if (rolesLastIndex < 0)
        {
            rolesLastIndex = 0;
        }

        // Get index of new role with wrap around
        int rolesNewIndex = UtilityMath.OffsetAndWrap(rolesLastIndex, forward, rolesAllList);
        string unitRoleNew = rolesAllList[rolesNewIndex];

        UnitIdentification unitIdentification = unitPersistent.unitIdentification;
        // Only the role changes. The serial, index and name override are passed back as they are.
        unitPersistent.ReplaceUnitIdentification(unitIdentification.nameSerial, unitIdentification.nameIndex, unitIdentification.nameOverride, unitRoleNew);

        OnRoleRedraw();
    }

    /// <summary>
    /// Shows the role's icon at full alpha. A role with no data shows the cancel icon at alpha
    /// 0.25.
    /// </summary>
    private void OnRoleRedraw()
    {
        PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(selectedUnitName);
        if (unitPersistent == null)
        {
            return;
        }

        DataContainerUnitRole dataRole = DataMultiLinkerUnitRole.GetEntry(unitPersistent.unitIdentification.role, false);
        if (dataRole != null)
        {
            headerSpriteUnitRole.spriteName = dataRole.icon;
            headerSpriteUnitRole.alpha = 1f;
        }
        else
        {
            headerSpriteUnitRole.spriteName = "s_icon_l32_cancel";
            headerSpriteUnitRole.alpha = 0.25f;
        }
    }

    /// <summary>
    /// Reloads the slot labels when the language changes.
    /// </summary>
    public void RefreshLocalization()
    {
        RefreshFixedText();
    }
}
