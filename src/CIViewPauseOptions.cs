/*
 * Runs the options page of the pause menu. It lists setting groups as buttons and fills a scroll
 * view with pooled rows for the settings of the selected group. For the input groups it also adds
 * rows for rebinding controls. Toggle, slider and level edits write strings into the shared
 * selections dictionary from SettingUtility. OnValueChanged then applies instant options, marks
 * the page unsaved and redraws the row. Apply saves and applies everything, and leaving with
 * unsaved changes reloads the saved data. Rebinding is driven from UpdateActive: a device button
 * arms the capture, a short delay passes, the device is polled, and the result is written to the
 * serialized mapping and pushed to Rewired.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Page instance registered in the static ins field from Awake. Other pause views call into it
/// through that field.
/// </summary>
public class CIViewPauseOptions : CIViewPausePage, IViewLocalized
{
    /// <summary>
    /// Scratch list reused on every rebuild. It holds the visible settings of the current group,
    /// sorted by priority and then by key.
    /// </summary>
    private List<DataContainerGameSetting> settingsSorted = new List<DataContainerGameSetting>();
    /// <summary>
    /// Pooled row components reused across rebuilds. The three pools (settings, headers, rebinding
    /// rows) are prepared, drawn from and trimmed together in RefreshSettingsInCurrentGroup.
    /// </summary>
    private List<CIHelperSetting> settingPool = new List<CIHelperSetting>();
    private List<CIScrollViewElementSimple> settingPoolHeaders = new List<CIScrollViewElementSimple>();
    /// <summary>
    /// Setting rows keyed by setting key. It is cleared and refilled on each rebuild. RedrawValue
    /// looks rows up here when no instance is passed in. Dictionary.Add throws if two listed
    /// settings share a key.
    /// </summary>
    private Dictionary<string, CIHelperSetting> settingInstances = new Dictionary<string, CIHelperSetting>();

    /// <summary>
    /// Pooled group buttons and the buttons currently shown, keyed by group key.
    /// RedrawGroupSelection walks the dictionary to mark the current group.
    /// </summary>
    private List<CIHelperSettingGroup> groupPool = new List<CIHelperSettingGroup>();
    private Dictionary<string, CIHelperSettingGroup> groupInstances = new Dictionary<string, CIHelperSettingGroup>();

    /// <summary>
    /// Rebinding rows keyed by input action key. OnInputMap indexes this map directly, so a device
    /// button can only arm capture for an action whose row was built in the last refresh.
    /// </summary>
    private List<CIHelperSettingInputAction> mapPool = new List<CIHelperSettingInputAction>();
    private Dictionary<string, CIHelperSettingInputAction> mapInstances = new Dictionary<string, CIHelperSettingInputAction>();

    // If at some point we need other maps in the list, a proper identificator will be needed
    // But for now we can just hardcode the ids and bypass group selection logic
    private string mapMouseKeyboardGroupKey = "controls_mkb";
    /// <summary>
    /// When the current group is one of these two keys, the settings list switches to rebinding
    /// mode. The gamepad key is never offered as a group button.
    /// </summary>
    private string mapGamepadGroupKey = "controls_gamepad";

    /// <summary>
    /// Set in Awake and read through CIViewPauseOptions.ins by other code. IsSafe checks it.
    /// </summary>
    public static CIViewPauseOptions ins;

    /// <summary>
    /// Wired in Awake to ApplyAll and ResetAll.
    /// </summary>
    public CIButton buttonApply;
    public CIButton buttonReset;
    /// <summary>
    /// Indicator shown only while unsavedChanges is true. RefreshUnsavedStatus keeps the two in
    /// sync.
    /// </summary>
    public GameObject holderUnsaved;

    /// <summary>
    /// Alternating row backgrounds. The choice follows the parity of entryCount in
    /// RefreshSettingsInCurrentGroup, and that count is shared by setting rows and rebinding rows.
    /// </summary>
    public Color colorElementEven;
    public Color colorElementOdd;

    /// <summary>
    /// Scroll view, row prefab and header prefab used for the settings of the selected group and
    /// for the rebinding rows.
    /// </summary>
    public CIScrollView settingScrollView;
    public CIHelperSetting settingPrefab;
    public CIScrollViewElementSimple settingPrefabHeader;

    /// <summary>
    /// Scroll view and prefab for the group buttons built by RefreshGroupList.
    /// </summary>
    public CIScrollView groupScrollView;
    public CIHelperSettingGroup groupPrefab;

    public GameObject mainHolder;
    /// <summary>
    /// Prompt shown while a rebinding waits for input. OnInputMap shows it and OnInputMapEnd hides
    /// it.
    /// </summary>
    public UIHideable mapInputHideable;
    public UILabel mapInputLabel;

    public CIHelperSettingInputAction mapPrefab;

    /// <summary>
    /// Set to true by OnValueChanged. Cleared on entry, by Apply and by Reset. When TryExit finds
    /// it true, the saved settings are reloaded and reapplied.
    /// </summary>
    private bool unsavedChanges = false;
    /// <summary>
    /// Key of the setting last hovered or clicked. It is written by OnSelection.
    /// </summary>
    private string selectionKeyLast = null;
    /// <summary>
    /// Survives leaving and re-entering the page, so the last viewed group stays selected. Empty,
    /// or a key no longer in the globals, makes the refresh methods fall back to the first group in
    /// dictionary order.
    /// </summary>
    private string groupKeyCurrent = string.Empty;

    /// <summary>
    /// Rewired InputMapper that OnEnable configures and subscribes to, and OnDisable stops.
    /// </summary>
    private Rewired.InputMapper inputMapper = new Rewired.InputMapper();
    /// <summary>
    /// True from OnInputMap until OnInputMapEnd. It is the gate that lets UpdateActive poll
    /// devices.
    /// </summary>
    public bool mapInputExpected = false;
    /// <summary>
    /// Action key and device type being rebound, both stored by OnInputMap. The key is not cleared
    /// when capture ends; only mapInputExpected switches polling off.
    /// </summary>
    private string mapInputTargetKey = null;
    private ControllerType mapInputControllerType;
    private int mapInputControllerID = 0;
    /// <summary>
    /// Seconds of real time that must pass after arming before polling starts. mapInputTimeAtStart
    /// holds the moment OnInputMap armed it.
    /// </summary>
    double mapInputTimeDelay = 0.1;
    double mapInputTimeAtStart = 0f;

    [NonSerialized, Multiline(10)]
    string pollingResultAllElements;
    [NonSerialized, Multiline(10)]
    string pollingResultAllElementsDown;

    StringBuilder sbi = new StringBuilder();
    /// <summary>
    /// Reused builder for the conflict dialog text. It is cleared before each use.
    /// </summary>
    StringBuilder sb = new StringBuilder();

    /// <summary>
    /// True only when the singleton has been registered and the application is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// The base Awake runs first. The instance is then published and the Apply and Reset buttons
    /// are bound to their handlers.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        ins = this;

        buttonApply.callbackOnClick = new UICallback(ApplyAll);
        buttonReset.callbackOnClick = new UICallback(ResetAll);
    }

    /// <summary>
    /// Configures and subscribes the InputMapper each time the page is enabled. If Rewired is not
    /// ready yet, nothing is configured or subscribed.
    /// </summary>
    void OnEnable()
    {
        #region Rewired - InputMapper

        if (!ReInput.isReady)
            return;

        // Listening stops after five seconds. Mouse X and Y movement is ignored so that moving the
        // pointer is not taken as the new binding.
        inputMapper.options.timeout = 5f;
        inputMapper.options.ignoreMouseXAxis = true;
        inputMapper.options.ignoreMouseYAxis = true;

        // Controller connection events only log a warning. They are unsubscribed again in
        // OnDisable.
        ReInput.ControllerConnectedEvent += OnControllerChanged;
        ReInput.ControllerDisconnectedEvent += OnControllerChanged;

        // Added on every enable. RemoveAllEventListeners in OnDisable clears them, so repeated
        // enable and disable cycles do not stack handlers.
        inputMapper.InputMappedEvent += OnInputMapped;
        inputMapper.StoppedEvent += OnStopped;

        #endregion
    }

    void OnDisable()
    {
        #region Rewired - InputMapper

        // This only resets Rewired's input mapper

        inputMapper.Stop();
        // Stop ends any mapping in progress before the listeners are dropped.
        inputMapper.RemoveAllEventListeners();

        #endregion

        #region Rewired - Event listener

        ReInput.ControllerConnectedEvent -= OnControllerChanged;
        ReInput.ControllerDisconnectedEvent -= OnControllerChanged;

        #endregion
    }

    void OnControllerChanged(ControllerStatusChangedEventArgs args)
    {
        Debug.LogWarning("Controller changed");
    }

    /// <summary>
    /// Only logs the element that Rewired mapped. The serialized mappings and the rows are left as
    /// they are.
    /// </summary>
    void OnInputMapped(InputMapper.InputMappedEventData data)
    {
        var elementMap = data.actionElementMap;
        Debug.Log($"Input mapped: {elementMap.elementType} {elementMap.elementIndex} ({elementMap.elementIdentifierId}, {elementMap.elementIdentifierName})");
    }

    /// <summary>
    /// Re-enables the player's controller maps when the InputMapper stops. This undoes the
    /// SetMapsEnabled(false, 0) call made when listening starts.
    /// </summary>
    void OnStopped(InputMapper.StoppedEventData data)
    {
        InputHelper.player.controllers.maps.SetMapsEnabled(true, 0);
    }

    /// <summary>
    /// Opens the page only while the pause root is open, and does nothing if the page is already
    /// open. Saved data is loaded before any row is built, so the lists show persisted values and
    /// the unsaved flag starts false.
    /// </summary>
    public override void TryEntry()
    {
        if (!CIViewPauseRoot.ins.IsEntered())
            return;

        // If already entered, don't do anything
        if (base.entered)
            return;

        base.TryEntry();

        SettingUtility.LoadData();
        RefreshUnsavedStatus(false);

        CIViewPauseRoot.ins.TryExitSubordinates(this);
        // The root's options button is disabled while this page is open. TryExit turns it back on.
        CIViewPauseRoot.ins.buttonOptions.available = false;
        CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_options", false);
        // Both lists are rebuilt first. The group check that follows reselects the first group if
        // the remembered key has gone, or otherwise only redraws the button states.
        CIViewPauseFooter.ins.TryExit();

        RefreshGroupList();
        RefreshSettingsInCurrentGroup();

        var groups = DataLinker<DataContainerGameSettingGlobals>.data.groups;
        if (groups == null || groups.Count == 0)
        {
            return;
        }
        else
        {
            // Both an empty key and a key removed from the globals fall back to the first group in
            // dictionary enumeration order.
            if (string.IsNullOrEmpty(groupKeyCurrent) || !groups.ContainsKey(groupKeyCurrent))
            {
                var groupKVP = groups.First();
                OnGroupSelection(groupKVP.Key);
            }
            else
            {
                RedrawGroupSelection();
            }
        }
    }

    /// <summary>
    /// Leaves only if open. It restores the root button, the background and the paused audio state,
    /// which a group selection may have changed through its audioPaused and backgroundUsed flags.
    /// </summary>
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!base.entered)
            return;

        base.TryExit(callbackOnComplete);
        CIViewPauseRoot.ins.buttonOptions.available = true;

        CIViewPauseRoot.ins.SetBackgroundActive(true);
        AudioUtility.CreateAudioStateEvent("general", "paused");

        // Unsaved edits are dropped by reloading the saved data and applying it all. This also
        // reverts instant options that were already applied as a preview.
        if (unsavedChanges)
        {
            SettingUtility.LoadData();
            SettingUtility.ApplyEverything();
        }
    }

    /// <summary>
    /// Runs each frame while the page is active and handles a pending rebind. The sequence is: wait
    /// for the delay, check for cancel or clear, then poll the device.
    /// </summary>
    protected override void UpdateActive()
    {
        base.UpdateActive();

        // Stuff that goes below this line only runs if the input mapping wait has ended
        // Waiting must be done first, before any input processing to avoid mapping the button that started the process
        if (!mapInputExpected || string.IsNullOrEmpty(mapInputTargetKey))
            return;

        // Real time is used because the game is paused. For example, armed at 12.00 s with the 0.1
        // s delay, polling begins at 12.10 s or later, so the click that armed the capture is not
        // read as the new binding.
        if (Time.realtimeSinceStartupAsDouble - mapInputTimeAtStart < mapInputTimeDelay)
        {
            return;
        }

        // Mappings are keyed by action key. Without an entry for the target there is nothing to
        // store into, so capture ends.
        var inputMappings = SettingUtility.GetInputMappings();
        // An action with no serialized mapping cannot be rebound, so listening ends right away
        // and the prompt is hidden.
        if (!inputMappings.ContainsKey(mapInputTargetKey))
        {
            OnInputMapEnd();
            return;
        }

        // Escape, or an action key with no definition, cancels capture and leaves the mapping
        // unchanged.
        var inputAction = DataMultiLinker<DataContainerInputAction>.GetEntry(mapInputTargetKey, true);
        if (Input.GetKeyDown(KeyCode.Escape) || inputAction == null)
        {
            Debug.LogWarning($"Ending remapping for action {mapInputTargetKey}");
            OnInputMapEnd();
            return;
        }

        // If a key is pressed to clear the mapping and we can, attempt to do so
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            bool clearRequested = false;
            var serializedMap = inputMappings[mapInputTargetKey];

            if (mapInputControllerType == ControllerType.Keyboard)
            {
                if (inputAction.removableValueKeyboard)
                {
                    serializedMap.keyboard = -1;
                    clearRequested = true;
                }
            }
            else if (mapInputControllerType == ControllerType.Mouse)
            {
                if (inputAction.removableValueMouse)
                {
                    serializedMap.mouse = -1;
                    clearRequested = true;
                }
            }
            else if (mapInputControllerType == ControllerType.Joystick)
            {
                if (inputAction.removableValueGamepad)
                {
                    serializedMap.gamepad = -1;
                    clearRequested = true;
                }
            }

            if (clearRequested)
            {
                SettingUtility.UpdateRewiredMapFromSerializedMap();

                Debug.LogWarning($"Ending remapping for action {mapInputTargetKey}" +
                    $" and clearing registered input on {mapInputControllerType}");

                OnInputMapEnd();
                return;
            }
        }

        // An axis action only accepts axis elements, and a button action only accepts non-axis
        // elements. For example, a key press does not complete an axis action, but moving a stick
        // on a gamepad does.
        bool axisRequested = inputAction.type == InputActionType.Axis;

        // It's safe to always get the keyboard polling results, so get it and process it
        ControllerPollingInfo? keyboardPollingResult = null;
        IList<ControllerPollingInfo> pollingResults = null;

        // Collects elements pressed this frame on device 0 of the type being rebound. The variable
        // holds each result in turn, whatever the device.
        pollingResults = InputHelper.player.controllers.polling.PollControllerForAllElementsDown(mapInputControllerType, 0);

        for (int i = 0; i < pollingResults.Count; i++)
        {
            keyboardPollingResult = pollingResults[i];

            // The first result whose element kind matches is taken. Its element identifier goes
            // into the slot for the rebound device, and the loop breaks.
            if ((keyboardPollingResult.Value.elementType == ControllerElementType.Axis) == axisRequested)
            {
                var serializedMap = inputMappings[mapInputTargetKey];

                if (mapInputControllerType == ControllerType.Keyboard)
                {
                    serializedMap.keyboard = keyboardPollingResult.Value.elementIdentifierId;
                }
                else if (mapInputControllerType == ControllerType.Mouse)
                {
                    serializedMap.mouse = keyboardPollingResult.Value.elementIdentifierId;
                }
                else if (mapInputControllerType == ControllerType.Joystick)
                {
                    serializedMap.gamepad = keyboardPollingResult.Value.elementIdentifierId;
                }

                // Remove mapping at current action that involves the same key combination, if one exists
                // We do this before updating the map so we don't spuriously delete the just assigned map (careless signature reading)
                SettingUtility.RemoveInputMappingDuplicates(mapInputTargetKey, out var mappingDuplicateKeys);

                // Update current mapping
                SettingUtility.UpdateRewiredMapFromSerializedMap();

                Debug.LogWarning($"Changing mapping for action {mapInputTargetKey}" +
                    $" on {mapInputControllerType}" +
                    $" to {keyboardPollingResult.Value.elementIdentifierId}" +
                    $" ({keyboardPollingResult.Value.elementIdentifierName})");

                OnInputMapEnd();

                // Show confirmation screen after reassignment in case other mappings were affected
                if (mappingDuplicateKeys != null && mappingDuplicateKeys.Count > 0)
                {
                    sb.Clear();
                    sb.Append(DataManagerText.GetText("ui_pause", "options_input_conflict_text", false));
                    sb.Append("\n");
                    foreach (string mappingKey in mappingDuplicateKeys)
                    {
                        var mappingEntry = DataMultiLinker<DataContainerInputAction>.GetEntry(mappingKey, false);
                        if (mappingEntry != null && !string.IsNullOrEmpty(mappingEntry.textName))
                        {
                            sb.Append("\n■ ");
                            sb.Append(mappingEntry.textName);
                        }
                    }

                    // No confirm or cancel callbacks are passed, so the dialog only informs.
                    CIViewDialogConfirmation.ins.Open(
                        Txt.Get("ui_pause", "options_input_conflict_header", false),
                        sb.ToString(), null, null, null, null, 0f, true, false); // Yes - no confirmation or cancelation, just an info
                }

                break;
            }
        }
    }

    void StartListening(int actionID)
    {
        StartCoroutine(StartListeningDelayed(actionID));
    }

    IEnumerator StartListeningDelayed(int actionID)
    {
        mapInputHideable.SetVisible(true);

        yield return new UnityEngine.WaitForSeconds(0.1f);

        Debug.Log($"Listening for action ID: {actionID}");

        // Controller map you want to modify
        ControllerMap controllerMap = ReInput.mapping.GetControllerMap(0);

        // The Axis Range you want to map to.
        // Neg. range to only map to negative range. Pos. Range to only map to positive range. Full for both ranges.
        AxisRange axisRange = AxisRange.Full;

        // Start polling for an InputBehavior
        inputMapper.Start(
            new InputMapper.Context()
            {
                actionId = actionID, // The Action you want to modify the mapping for.
                controllerMap = controllerMap, // The controller map you want to modify
                actionRange = axisRange, // The Axis Range you want to map to
                actionElementMapToReplace = controllerMap.GetElementMap(actionID) // The ElementMap to replace
            }
        );

        player.controllers.maps.SetMapsEnabled(false, 0);
    }

    /// <summary>
    /// Rebuilds the group buttons from the pool. The gamepad group is never shown. The mouse and
    /// keyboard group is shown only when the debug input remapping flag is on. Every other group is
    /// shown only if it holds at least one setting that would be listed.
    /// </summary>
    private void RefreshGroupList()
    {
        Dictionary<string, DataBlockOptionGroup> groups = DataLinker<DataContainerGameSettingGlobals>.data.groups;
        if (groups == null || groups.Count == 0)
        {
            return;
        }

        var poolRoot = groupScrollView.panel.transform;
        groupScrollView.ClearEntries(false);
        groupInstances.Clear();

        // The counters from PrepareForPoolIteration pass by ref through every GetInstanceFromPool
        // call and end in HideUnusedPoolInstances. These calls have to stay together and in this
        // order.
        UIHelper.PrepareForPoolIteration(
            ref groupPool,
            out int poolSize,
            out int poolCountUsed,
            out int poolCountHidden);

        var settings = DataMultiLinker<DataContainerGameSetting>.data;
        bool legacyInputRemappingUsed = DataShortcuts.debug.enableInputRemapping;

        foreach (var kvp in groups)
        {
            string groupKey = kvp.Key;
            DataBlockOptionGroup groupDefinition = kvp.Value;

            bool mapMKB = groupKey == mapMouseKeyboardGroupKey;
            bool mapGamepad = groupKey == mapGamepadGroupKey;
            bool mapIsAnyInput = mapMKB || mapGamepad;

            // Skip new dedicated gamepad group no matter what
            if (mapGamepad)
            {
                continue;
            }

            // Skip dedicated input group unless the flag is on
            if (mapIsAnyInput)
            {
                if (!legacyInputRemappingUsed)
                    continue;
            }
            else
            {
                bool groupHasData = false;
                foreach (var settingKVP in settings)
                {
                    var setting = settingKVP.Value;

                    if (setting.hidden)
                        continue;

                    if (!string.Equals(groupKey, setting.group))
                        continue;

                    // For the language setting, ignore it when not in the main menu and there are no translations
                    if (setting.key == "game_language")
                    {
                        // The language setting is left out when a game is loaded, in demo mode, or
                        // when at most one language level exists. For example, with a single
                        // language loaded, a group holding only this setting gets no button.
                        var levels = DataManagerText.optionLevels;
                        if (IDUtility.IsGameLoaded() || SettingUtility.demoMode || levels.Count <= 1)
                            continue;
                    }

                    // Found at least one entry, break
                    groupHasData = true;
                    break;
                }

                if (!groupHasData)
                    continue;
            }

            var instance = UIHelper.GetInstanceFromPool(
                groupPool,
                groupPrefab,
                poolRoot,
                poolSize,
                ref poolCountUsed,
                ref poolCountHidden);

            groupScrollView.entries.Add(instance.scrollElement);
            groupInstances.Add(groupKey, instance);

            instance.name = groupKey;
            instance.labelMain.text = groupDefinition.textName;
            // The click callback carries the group key, which OnGroupSelection checks against the
            // globals.
            instance.scrollElement.buttonBody.callbackOnClick = new UICallback(OnGroupSelection, groupKey);
        }

        UIHelper.HideUnusedPoolInstances(
            groupPool,
            poolCountHidden);

        RefreshColliderList();
        groupScrollView.OnEntryListChanged(false, true, true);

        // After the rebuild the selection is checked again. A stale group key selects the first
        // group, which also rebuilds the settings list. Otherwise only the button states are
        // refreshed.
        if (string.IsNullOrEmpty(groupKeyCurrent) || !groups.ContainsKey(groupKeyCurrent))
        {
            var groupKVP = groups.First();
            OnGroupSelection(groupKVP.Key);
        }
        else
        {
            RedrawGroupSelection();
        }
    }

    /// <summary>
    /// Makes the current group's button unavailable and every other group button available. The
    /// disabled button is how the selected group is shown.
    /// </summary>
    private void RedrawGroupSelection()
    {
        if (groupInstances == null || groupInstances.Count == 0)
        {
            return;
        }

        foreach (var kvp in groupInstances)
        {
            string key = kvp.Key;
            var instance = kvp.Value;

            bool currentGroup = key == groupKeyCurrent;

            instance.scrollElement.buttonBody.available = !currentGroup;
        }
    }

    /// <summary>
    /// Ignores arguments that are not strings and keys missing from the globals. It then stores the
    /// key, applies the group's audio pause and background flags, and redraws the buttons and the
    /// settings list.
    /// </summary>
    private void OnGroupSelection(object arg)
    {
        if (!(arg is string groupKey))
            return;

        var groups = DataLinker<DataContainerGameSettingGlobals>.data.groups;
        if (!groups.ContainsKey(groupKey))
            return;

        groupKeyCurrent = groupKey;
        var entry = groups[groupKey];

        Debug.Log($"OnGroupSelection | Current group: {groupKeyCurrent} | Audio paused: {entry.audioPaused} | Background used: {entry.backgroundUsed}");

        AudioUtility.SetAudioPaused(entry.audioPaused);
        CIViewPauseRoot.ins.SetBackgroundActive(entry.backgroundUsed);

        RedrawGroupSelection();
        RefreshSettingsInCurrentGroup();
    }

    /// <summary>
    /// Rebuilds the settings scroll view for the current group. Visible settings come first, each
    /// with an optional header. In the input groups, rebinding rows grouped by action group follow.
    /// </summary>
    private void RefreshSettingsInCurrentGroup()
    {
        // Get group list and select first one if the last selection is unavailable
        Dictionary<string, DataBlockOptionGroup> groups = DataLinker<DataContainerGameSettingGlobals>.data.groups;
        if (groups == null || groups.Count == 0)
        {
            return;
        }

        // The fallback only fixes groupKeyCurrent here. The group buttons are not redrawn by this
        // method.
        if (string.IsNullOrEmpty(groupKeyCurrent) || !groups.ContainsKey(groupKeyCurrent))
        {
            var groupKVP = groups.First();
            groupKeyCurrent = groupKVP.Key;
        }

        bool mapMKB = groupKeyCurrent == mapMouseKeyboardGroupKey;
        bool mapGamepad = groupKeyCurrent == mapGamepadGroupKey;
        bool mapIsAnyInput = mapMKB || mapGamepad;

        Debug.Log($"RefreshSettingsInCurrentGroup | Current group: {groupKeyCurrent}");

        var poolRoot = settingScrollView.panel.transform;

        var settings = DataMultiLinker<DataContainerGameSetting>.data;
        var selections = SettingUtility.GetSelections();

        DataContainerGameSetting firstFilteredSetting = null;

        // Uses the same filters as RefreshGroupList: hidden settings are skipped, settings from
        // other groups are skipped, and the language rule applies.
        settingsSorted.Clear();
        foreach (var kvp in settings)
        {
            var setting = kvp.Value;

            if (setting.hidden)
                continue;

            if (!string.Equals(groupKeyCurrent, setting.group))
                continue;

            // For the language setting, ignore it when not in the main menu and there are no translations
            if (setting.key == "game_language")
            {
                var levels = DataManagerText.optionLevels;
                if (IDUtility.IsGameLoaded() || SettingUtility.demoMode || levels.Count <= 1)
                    continue;
            }

            settingsSorted.Add(setting);
        }

        settingsSorted.Sort(CompareSettingForSorting);

        settingScrollView.ClearEntries(false);
        settingInstances.Clear();
        mapInstances.Clear();

        // Counts setting rows and rebinding rows but not headers. A header therefore takes the
        // colour of the row below it. For example, a header before the first row and that row are
        // both even coloured, and the next row is odd.
        int entryCount = 0;

        UIHelper.PrepareForPoolIteration(
            ref settingPool,
            out int poolSize,
            out int poolCountUsed,
            out int poolCountHidden);

        UIHelper.PrepareForPoolIteration(
            ref settingPoolHeaders,
            out int poolHeadingSize,
            out int poolHeadingCountUsed,
            out int poolHeadingCountHidden);

        UIHelper.PrepareForPoolIteration(
            ref mapPool,
            out int poolMapSize,
            out int poolMapCountUsed,
            out int poolMapCountHidden);

        foreach (var setting in settingsSorted)
        {
            string key = setting.key;
            // A setting with no stored selection leaves value null. SetupHelper only uses it in
            // its diagnostic text.
            selections.TryGetValue(key, out string value);

            if (setting.header != null)
            {
                var instanceHead = UIHelper.GetInstanceFromPool(
                    settingPoolHeaders,
                    settingPrefabHeader,
                    poolRoot,
                    poolHeadingSize,
                    ref poolHeadingCountUsed,
                    ref poolHeadingCountHidden);

                settingScrollView.entries.Add(instanceHead);

                instanceHead.SetText(0, setting.header.textHeader);
                instanceHead.SetBackgroundColor(0, entryCount % 2 == 0 ? colorElementEven : colorElementOdd);
            }

            var instance = UIHelper.GetInstanceFromPool(
                settingPool,
                settingPrefab,
                poolRoot,
                poolSize,
                ref poolCountUsed,
                ref poolCountHidden);

            // Each row is registered under its key before SetupHelper runs. RedrawValue is called
            // from SetupHelper with the instance passed in, so it does not need this lookup.
            settingScrollView.entries.Add(instance.scrollElement);
            settingInstances.Add(key, instance);

            instance.name = key;
            bool tooltipUsed = !string.IsNullOrEmpty(setting.textDesc);
            instance.scrollElement.buttonBody.tooltipUsed = tooltipUsed;
            instance.scrollElement.buttonBody.tooltipContent = setting.textDesc;
            instance.scrollElement.buttonBody.callbackOnClick = new UICallback(OnSelection, key);
            instance.scrollElement.buttonBody.callbackOnHoverStart = new UICallback(OnHoverStart, key);
            instance.sharedSpriteBackground.color = entryCount % 2 == 0 ? colorElementEven : colorElementOdd;

            entryCount += 1;

            SetupHelper(setting, instance, value);

            if (firstFilteredSetting == null)
                firstFilteredSetting = setting;
        }

        // The first listed setting becomes the selection so that selectionKeyLast follows the
        // rebuilt list.
        if (firstFilteredSetting != null)
            OnSelection(firstFilteredSetting);

        // Redraw rebinding entries when an input group is selected
        if (mapIsAnyInput)
        {
            Debug.Log($"RefreshSettingsInCurrentGroup | Current group: {groupKeyCurrent} | Input remapping mode");

            var inputMappings = SettingUtility.GetInputMappings();

            var mapping = ReInput.mapping;
            var playerMaps = InputHelper.player.controllers.maps;
            // Takes the first map of controller 0 for each device type, or null. Those maps supply
            // the default binding names.
            var mapsKeyboard = playerMaps.GetMaps(ControllerType.Keyboard, 0);
            var mapKeyboard = mapsKeyboard != null && mapsKeyboard.Count > 0 ? mapsKeyboard[0] : null;
            var mapsMouse = playerMaps.GetMaps(ControllerType.Mouse, 0);
            var mapMouse = mapsMouse != null && mapsMouse.Count > 0 ? mapsMouse[0] : null;
            var mapsGamepadJoystick = playerMaps.GetMaps(ControllerType.Joystick, 0);
            var mapGamepadJoystick = mapsGamepadJoystick != null && mapsGamepadJoystick.Count > 0 ? mapsGamepadJoystick[0] : null;

            var controllerKeyboard = ReInput.controllers.GetController(ControllerType.Keyboard, 0);
            var controllerMouse = ReInput.controllers.GetController(ControllerType.Mouse, 0);
            var controllerGamepadJoystick = ReInput.controllers.GetController(ControllerType.Joystick, 0);

            var groupKeysSorted = DataMultiLinkerInputAction.dataGroupKeysSorted;
            var dataPerGroup = DataMultiLinkerInputAction.dataPerGroup;

            // Action groups are visited in their sorted order. Each group gets a header labelled
            // with its raw group key, even when none of its actions end up shown.
            foreach (var groupKey in groupKeysSorted)
            {
                if (!dataPerGroup.ContainsKey(groupKey))
                    continue;

                {
                    var instanceHead = UIHelper.GetInstanceFromPool(
                        settingPoolHeaders,
                        settingPrefabHeader,
                        poolRoot,
                        poolHeadingSize,
                        ref poolHeadingCountUsed,
                        ref poolHeadingCountHidden);

                    instanceHead.gameObject.name = ("in_" + groupKey);
                    settingScrollView.entries.Add(instanceHead);
                    instanceHead.SetText(0, "Controls (" + groupKey + ")");
                    instanceHead.SetBackgroundColor(0, entryCount % 2 == 0 ? colorElementEven : colorElementOdd);
                }

                var entries = dataPerGroup[groupKey];
                for (int i = 0, iLimit = entries.Count; i < iLimit; ++i)
                {
                    var entry = entries[i];
                    string entryKey = entry.key;
                    // An action is shown only if it is visible at all and also visible for the
                    // current mode: the mouse and keyboard flag in that group, the gamepad flag
                    // otherwise.
                    if (!entry.visible)
                        continue;

                    #region Input Remapping UI

                    // Can attempt to get mapping here, but it can be null for an entry that doesn't have a mapping defined
                    inputMappings.TryGetValue(entryKey, out var actionMapper);

                    if (mapMKB)
                    {
                        if (!entry.visibleForMKB)
                            continue;
                    }
                    else
                    {
                        if (!entry.visibleForGamepad)
                            continue;
                    }

                    var instance = UIHelper.GetInstanceFromPool(
                        mapPool,
                        mapPrefab,
                        poolRoot,
                        poolMapSize,
                        ref poolMapCountUsed,
                        ref poolMapCountHidden);

                    settingScrollView.entries.Add(instance.scrollElement);
                    mapInstances.Add(entryKey, instance);

                    instance.name = ("in_" + entryKey);
                    instance.labelMain.text = entry.textName != null ? entry.textName : "";

                    bool tooltipUsed = !string.IsNullOrEmpty(entry.textDesc);
                    instance.scrollElement.buttonBody.tooltipUsed = tooltipUsed;
                    instance.scrollElement.buttonBody.tooltipContent = entry.textDesc;

                    // In mouse and keyboard mode, the keyboard button is hidden for axis actions
                    // and the mouse button is always shown. In gamepad mode only the gamepad
                    // button is shown.
                    if (mapMKB)
                    {
                        instance.buttonKeyboard.gameObject.SetActive(entry.type != InputActionType.Axis);
                        instance.buttonMouse.gameObject.SetActive(true);
                        instance.buttonGamepad.gameObject.SetActive(false);

                        instance.buttonKeyboard.callbackOnClick = new UICallback(OnInputMapKeyboard, entryKey);
                        instance.buttonMouse.callbackOnClick = new UICallback(OnInputMapMouse, entryKey);
                    }
                    else
                    {
                        instance.buttonKeyboard.gameObject.SetActive(false);
                        instance.buttonMouse.gameObject.SetActive(false);
                        instance.buttonGamepad.gameObject.SetActive(true);

                        instance.buttonGamepad.callbackOnClick = new UICallback(OnInputMapGamepad, entryKey);
                    }

                    // Pooled rows may still carry the disabled state set by OnInputMap, so every
                    // device button is made available again here.
                    instance.buttonKeyboard.available = true;
                    instance.buttonMouse.available = true;
                    instance.buttonGamepad.available = true;
                    instance.spriteBackground.color = entryCount % 2 == 0 ? colorElementEven : colorElementOdd;

                    entryCount += 1;

                    // First get the default mapping, if any is available
                    // If there is no default mapping in Rewired, just leave the text empty
                    string bindingKeyboard = string.Empty;
                    string bindingMouse = string.Empty;
                    string bindingGamepad = string.Empty;

                    // Labels first show the first element bound in Rewired's default maps. If a
                    // serialized mapping exists, all three labels are replaced by the text
                    // SettingUtility derives from its stored identifiers.
                    var rewiredAction = mapping.GetAction(entry.actionID);
                    if (rewiredAction != null)
                    {
                        if (mapKeyboard != null && mapKeyboard.ContainsAction(rewiredAction.id))
                            bindingKeyboard = mapKeyboard.GetFirstElementMapWithAction(rewiredAction.id).elementIdentifierName;

                        if (mapMouse != null && mapMouse.ContainsAction(rewiredAction.id))
                            bindingMouse = mapMouse.GetFirstElementMapWithAction(rewiredAction.id).elementIdentifierName;

                        if (mapGamepadJoystick != null && mapGamepadJoystick.ContainsAction(rewiredAction.id))
                            bindingGamepad = mapGamepadJoystick.GetFirstElementMapWithAction(rewiredAction.id).elementIdentifierName;
                    }

                    // Then update these with the user's remapping, if mapping exists and there is a valid key for the element
                    if (actionMapper != null)
                    {
                        bindingKeyboard = SettingUtility.GetValueTextForMapping(actionMapper.keyboard, controllerKeyboard);
                        bindingMouse = SettingUtility.GetValueTextForMapping(actionMapper.mouse, controllerMouse);
                        bindingGamepad = SettingUtility.GetValueTextForMapping(actionMapper.gamepad, controllerGamepadJoystick);
                    }

                    instance.labelKeyboard.text = bindingKeyboard;
                    instance.labelMouse.text = bindingMouse;
                    instance.labelGamepad.text = bindingGamepad;
                }

                #endregion
            }
        }

        // Deactivate and sort the helper pools here after all elements are spawned
        UIHelper.HideUnusedPoolInstances(
            settingPool,
            poolCountHidden);

        UIHelper.HideUnusedPoolInstances(
            settingPoolHeaders,
            poolHeadingCountHidden);

        UIHelper.HideUnusedPoolInstances(
            mapPool,
            poolMapCountHidden);

        RefreshColliderList();
        settingScrollView.OnEntryListChanged(false, true, true);
    }

    // Empty arguments can't be used in UICallback, so you have to index separately when you need two (or more) enum values
    private void OnInputMapKeyboard(object actionKeyArg)
    {
        // A non-string argument yields a null key through the as cast.
        string actionKey = actionKeyArg as string;
        OnInputMap(actionKey, ControllerType.Keyboard);
    }

    private void OnInputMapMouse(object actionKeyArg)
    {
        string actionKey = actionKeyArg as string;
        OnInputMap(actionKey, ControllerType.Mouse);
    }

    private void OnInputMapGamepad(object actionKeyArg)
    {
        string actionKey = actionKeyArg as string;
        OnInputMap(actionKey, ControllerType.Joystick);
    }

    /// <summary>
    /// Arms capture for one action and device. It records the start time for the delay in
    /// UpdateActive, shows the prompt, and disables the button of the device being remapped.
    /// </summary>
    private void OnInputMap(string actionKey, ControllerType controllerType)
    {
        mapInputExpected = true;
        mapInputTargetKey = actionKey;
        mapInputControllerType = controllerType;
        mapInputTimeAtStart = Time.realtimeSinceStartupAsDouble;

        var inputAction = DataMultiLinker<DataContainerInputAction>.GetEntry(actionKey, true);
        Debug.Log($"Remapping action {inputAction.key} on {controllerType}");

        // Placeholder {0} takes the action's display name and {1} the device type's enum name.
        string info = "[aa]Editing action:\n[ff]{0}[aa]\n\n[aa]Device:\n[ff]{1}" +
            "\n\n■ [ff]Esc[aa] to cancel" +
            "\n■ [ff]Backspace[aa] to clear" +
            "\n■ [ff]Any other input to edit";
        string device = mapInputControllerType.ToString();

        mapInputHideable.SetVisible(true);
        mapInputLabel.text = string.Format(info, inputAction.textName, device);

        // Block the button of the device being remapped
        var elements = mapInstances[actionKey];
        if (controllerType == ControllerType.Keyboard)
        {
            elements.buttonKeyboard.available = false;
        }
        else if (controllerType == ControllerType.Mouse)
        {
            elements.buttonMouse.available = false;
        }
        else if (controllerType == ControllerType.Joystick)
        {
            elements.buttonGamepad.available = false;
        }
    }

    /// <summary>
    /// Ends capture and hides the prompt. The full rebuild re-enables the device buttons and
    /// refreshes the binding labels.
    /// </summary>
    private void OnInputMapEnd()
    {
        mapInputExpected = false;
        mapInputHideable.SetVisible(false);
        RefreshSettingsInCurrentGroup(); // Easy refresh option, the window is not shown for long
    }

    /// <summary>
    /// Sets up one pooled row for a setting. Exactly one of the toggle, slider and level widgets is
    /// shown, chosen by mode. Missing configuration appends a tinted diagnostic with the mode and
    /// raw value to the name label. The row is drawn last with its current value.
    /// </summary>
    public void SetupHelper(DataContainerGameSetting definition, CIHelperSetting instance, string valueRaw)
    {
        if (definition == null)
            return;

        instance.sharedLabelName.text = definition.textName;

        var key = definition.key;
        bool isBool = definition.mode == SettingMode.Bool;
        bool isSlider = definition.mode == SettingMode.Slider;
        // Level UI applies only to string settings that opt in. Other string settings fall through
        // to the No UI diagnostic.
        bool isLevel = definition.mode == SettingMode.String && definition.levelsUsedForUI;

        instance.toggleHolder.SetActive(isBool);
        instance.sliderHolder.SetActive(isSlider);
        instance.levelHolder.SetActive(isLevel);

        if (isBool)
        {
            instance.toggleButton.callbackOnClick = new UICallback(OnSettingToggle, key);
        }
        else if (isSlider)
        {
            var bar = instance.sliderBar;

            float limitLower = 0f;
            float limitUpper = 1f;

            // Both limits must be present and parse. If either fails, the bar keeps its previous
            // pooled configuration and no adjustment callback is bound for this setting.
            bool limitLowerValid = !string.IsNullOrEmpty(definition.valueMin) &&
                SettingUtility.TryParseFloat(definition.valueMin, out limitLower);

            bool limitUpperValid = !string.IsNullOrEmpty(definition.valueMax) &&
                SettingUtility.TryParseFloat(definition.valueMax, out limitUpper);

            if (!limitLowerValid || !limitUpperValid)
            {
                instance.sharedLabelName.text += $"\n[ffaa99]No limits ({definition.mode}) / {valueRaw}[-]";
            }
            else
            {
                bar.labelFormat = definition.valueFormat;
                bar.labelSuffix = definition.valueSuffix;
                // The visual multiplier is floored at 0.01. For example, limits 0 and 1 with
                // multiplier 100 give a bar from 0 to 100. A multiplier of 0 is treated as 0.01
                // and gives 0 to 0.01.
                bar.valueMin = limitLower * Mathf.Max(0.01f, definition.valueVisualMultiplier);
                bar.valueLimit = limitUpper * Mathf.Max(0.01f, definition.valueVisualMultiplier);
                // The lambda captures the setting key, so each pooled bar reports to the setting
                // it currently shows.
                bar.callbackOnAdjustment = new UICallback(new Action<float>((float value) => OnSettingSlider(key, value)), 0f);
                bar.log = DataShortcuts.debug.debugOptions;
            }
        }
        else if (isLevel)
        {
            if (definition.levels == null || definition.levels.Count == 0)
            {
                instance.sharedLabelName.text += $"\n[ffaa99]No levels ({definition.mode}) / {valueRaw}[-]";
            }
            else
            {
                var sortedLevels = definition.levels;

                // Special: use current localization levels in case of language setting
                if (definition.key == "game_language")
                {
                    sortedLevels = DataManagerText.optionLevels;
                }

                // The left button shifts back and the right button shifts forward. Both pass the
                // key and direction to OnSettingShift.
                instance.levelButtonLeft.callbackOnClick = new UICallback(OnSettingShift, key, false);
                instance.levelButtonRight.callbackOnClick = new UICallback(OnSettingShift, key, true);

                // The background is 8 units per level, capped at 21 levels. For example, 5 levels
                // give 40 and 30 levels give 168. This matches the index arrow in RedrawValue,
                // which steps 8 units and stops at index 20.
                instance.levelSpriteBackground.width = 8 * Mathf.Min(21, sortedLevels.Count);
            }
        }
        else
        {
            instance.sharedLabelName.text += $"\n[ffaa99]No UI ({definition.mode}) / {valueRaw}[-]";
        }

        RedrawValue(key, instance);
    }

    /// <summary>
    /// Nulls sort first. Lower priority values come before higher ones. Ties are ordered by key,
    /// case-insensitively with the invariant culture, so "Audio_a" and "audio_a" compare equal.
    /// </summary>
    int CompareSettingForSorting(DataContainerGameSetting s1, DataContainerGameSetting s2)
    {
        if (s1 == null)
        {
            if (s2 == null)
                return 0;

            return -1;
        }
        else if (s2 == null)
        {
            return 1;
        }

        // Sort by priority first
        int dpComparison = s1.priority.CompareTo(s2.priority);
        if (dpComparison != 0)
            return dpComparison;

        // If priority values are the same, sort by key string
        string d1 = s1.key;
        string d2 = s2.key;

        return string.Compare(d1, d2, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Draws a setting's stored value into its row. It needs a selection entry, a definition and a
    /// row, taken from settingInstances when none is passed. If any of these is missing, it logs
    /// and returns.
    /// </summary>
    public void RedrawValue(string settingKey, CIHelperSetting instance = null)
    {
        if (settingKey == null)
            return;

        var selections = SettingUtility.GetSelections();
        if (!selections.ContainsKey(settingKey))
        {
            Debug.LogWarning($"Failed to redraw setting {settingKey}, no such key registered in selections");
            return;
        }

        var definition = DataMultiLinker<DataContainerGameSetting>.GetEntry(settingKey, false);
        if (definition == null)
        {
            Debug.LogWarning($"Failed to redraw setting {settingKey}, no such definition found");
            return;
        }

        if (instance == null)
        {
            instance = settingInstances.ContainsKey(settingKey) ? settingInstances[settingKey] : null;

            if (instance == null)
            {
                Debug.LogWarning($"Failed to redraw setting {settingKey}, no instance found");
                return;
            }
        }

        string selectionValue = selections[settingKey];

        bool isBool = definition.mode == SettingMode.Bool;
        bool isSlider = definition.mode == SettingMode.Slider;
        bool isLevel = definition.mode == SettingMode.String && definition.levelsUsedForUI;

        if (isBool)
        {
            // The parsed bool drives the toggle state, the hover override and the localized on or
            // off label.
            bool valueBool = SettingUtility.TryParseBool(selectionValue);
            instance.toggleButton.UpdateToggle(valueBool);
            instance.toggleHoverable.statusOverrideValue = valueBool;
            instance.toggleLabel.text = Txt.Get("ui_pause", valueBool ? "options_toggle_label_on" : "options_toggle_label_off", false);
        }
        else if (isSlider)
        {
            var bar = instance.sliderBar;

            if (!SettingUtility.TryParseFloat(selectionValue, out float valueFloat))
                valueFloat = 0f;

            // The stored value is scaled into the bar's range. For example, "0.50" with multiplier
            // 100 sets the bar to 50. Text that does not parse shows as 0.
            float valueInterpreted = valueFloat * Mathf.Max(0.01f, definition.valueVisualMultiplier);

            bar.valueRaw = valueInterpreted;

            if (DataShortcuts.debug.debugOptions)
                Debug.Log($"Redrawing setting {settingKey} (slider) | Raw value: {selectionValue} | UI inputs (raw, normalized, min, max): " +
                    $"{bar.valueRaw}, {bar.valueNormalized}, {bar.valueMin}, {bar.valueLimit}");

            return;
        }
        else if (isLevel)
        {
            // Get level min and max values
            int index = 0;
            bool found = false;

            var levels = definition.levels;
            if (settingKey == "game_language")
            {
                levels = DataManagerText.optionLevels;
            }
            if (levels == null)
                return;

            if (definition.levelsUsedForInput)
            {
                foreach (KeyValuePair<string, OptionLevel> kvp in levels)
                {
                    if (kvp.Key == selectionValue)
                    {
                        found = true;
                        break;
                    }
                    else
                    {
                        index++;
                    }
                }
                if (found)
                {
                    var level = levels[selectionValue];

                    // The arrow sits at the background's position plus 8 units per index, minus
                    // half the background width. For example, 5 levels (width 40) at index 2 give
                    // 16 minus 20, which is -4.
                    int index2 = Mathf.Min(20, index); // sprite handler issue

                    // Draw index arrow
                    instance.levelLabel.text = definition.levelsLocalized ? level.textName : level.textCustom;
                    instance.levelSpriteIndex.enabled = true;
                    instance.levelSpriteIndex.transform.localPosition = instance.levelSpriteBackground.transform.localPosition +
                        new Vector3(8f * index2 - instance.levelSpriteBackground.width * 0.5f, 0f, 0f);
                }
                else
                {
                    // An unknown key hides the arrow and shows the stored text as it is.
                    Debug.LogWarning($"Encountered unrecognized level key at setting {settingKey}, no key {selectionValue} was found among registered levels");
                    instance.levelSpriteIndex.enabled = false;
                    instance.levelLabel.text = selectionValue;
                }
            }
            else
            {
                string optionKey = null;

                foreach (KeyValuePair<string, OptionLevel> kvp in levels)
                {
                    if (kvp.Value.valueRaw == selectionValue)
                    {
                        found = true;
                        optionKey = kvp.Key;
                        break;
                    }
                    else
                    {
                        index++;
                    }
                }
                if (found)
                {
                    var level = levels[optionKey];

                    int index2 = Mathf.Min(20, index); // sprite handler issue

                    // Draw index arrow
                    instance.levelLabel.text = definition.levelsLocalized ? level.textName : level.textCustom;
                    instance.levelSpriteIndex.enabled = true;
                    instance.levelSpriteIndex.transform.localPosition = instance.levelSpriteBackground.transform.localPosition +
                        new Vector3(8f * index2 - instance.levelSpriteBackground.width * 0.5f, 0f, 0f);
                }
                else
                {
                    // An unknown raw value is handled the same way: no arrow, and the text as
                    // stored.
                    Debug.LogWarning($"Encountered unrecognized value at setting {settingKey}, no value {selectionValue} was found among registered levels");
                    instance.levelSpriteIndex.enabled = false;
                    instance.levelLabel.text = selectionValue;
                }
            }
        }
    }

    /// <summary>
    /// Flips the parsed bool and stores it as "true" or "false". OnValueChanged then applies and
    /// redraws it.
    /// </summary>
    public void OnSettingToggle(object arg)
    {
        if (!(arg is string key))
            return;

        var selections = SettingUtility.GetSelections();
        if (!selections.ContainsKey(key))
        {
            Debug.LogWarning($"Failed to toggle setting {key}, no such key registered in selections");
            return;
        }

        var definition = DataMultiLinker<DataContainerGameSetting>.GetEntry(key, false);
        if (definition == null || definition.mode != SettingMode.Bool)
        {
            Debug.LogWarning($"Failed to toggle setting {key}, no such definition found ({UtilityString.ToStringNullCheck(definition)}) or its type isn't right");
            return;
        }

        string value = selections[key];
        bool valueInterpreted = SettingUtility.TryParseBool(value);

        bool valueAfterToggle = !valueInterpreted;
        selections[key] = valueAfterToggle ? "true" : "false";

        OnValueChanged(definition);
    }

    /// <summary>
    /// Undoes the visual multiplier, clamps to the parsed limits and stores the result with two
    /// decimals. For example, bar 73.456, multiplier 100 and limits 0 to 1 give 0.73456, stored as
    /// "0.73". A bar value of 250 would clamp to 1 and be stored as "1.00".
    /// </summary>
    public void OnSettingSlider(string settingKey, float valueFromBar)
    {
        if (string.IsNullOrEmpty(settingKey))
            return;

        var selections = SettingUtility.GetSelections();
        if (!selections.ContainsKey(settingKey))
        {
            Debug.LogWarning($"Failed to apply slider change for setting {settingKey}, no such key registered in selections");
            return;
        }

        var definition = DataMultiLinker<DataContainerGameSetting>.GetEntry(settingKey, false);
        if (definition == null || definition.mode != SettingMode.Slider)
        {
            Debug.LogWarning($"Failed to apply slider change for setting {settingKey}, no such definition found ({UtilityString.ToStringNullCheck(definition)}) or it's type isn't right");
            return;
        }

        float limitLower = 0f;
        float limitUpper = 1f;

        bool limitLowerValid = !string.IsNullOrEmpty(definition.valueMin) &&
            SettingUtility.TryParseFloat(definition.valueMin, out limitLower);

        bool limitUpperValid = !string.IsNullOrEmpty(definition.valueMax) &&
            SettingUtility.TryParseFloat(definition.valueMax, out limitUpper);

        if (!limitLowerValid || !limitUpperValid)
        {
            Debug.LogWarning($"Failed to apply slider change for setting {settingKey}, can't parse minimum {definition.valueMin} or maximum {definition.valueMax}");
            return;
        }

        string valueRaw = selections[settingKey];

        float valueInterpreted = Mathf.Clamp(valueFromBar / Mathf.Max(0.01f, definition.valueVisualMultiplier), limitLower, limitUpper);

        if (DataShortcuts.debug.debugOptions)
            Debug.Log($"Slider change for setting {settingKey} | Min: {limitLower} | Max: {limitUpper} | From bar: {valueFromBar} | Final value (old/new): {valueRaw} -> {valueInterpreted}");

        selections[settingKey] = valueInterpreted.ToString("F2");

        OnValueChanged(definition);
    }

    /// <summary>
    /// Moves a level-based string setting one level forward or back. The second argument must be a
    /// boxed bool; the cast throws otherwise. An empty or unrecognized current value resets to the
    /// first level instead of shifting.
    /// </summary>
    public void OnSettingShift(object arg1, object arg2)
    {
        if (!(arg1 is string key))
            return;

        bool forward = (bool)arg2;

        var selections = SettingUtility.GetSelections();
        if (!selections.ContainsKey(key))
        {
            Debug.LogWarning($"Failed to shift setting {key}, no such key registered in selections");
            return;
        }

        var definition = DataMultiLinker<DataContainerGameSetting>.GetEntry(key, false);
        if (definition == null || definition.mode != SettingMode.String)
        {
            Debug.LogWarning($"Failed to shift setting {key}, no such definition found ({UtilityString.ToStringNullCheck(definition)}) or its type isn't right");
            return;
        }

        if (!definition.levelsUsedForUI)
        {
            Debug.LogWarning($"Failed to shift setting {key}, it is not configured to use levels for UI");
            return;
        }

        var levels = definition.levels;
        if (key == "game_language")
        {
            levels = DataManagerText.optionLevels;
        }

        if (levels == null || levels.Count == 0)
        {
            Debug.LogWarning($"Failed to shift setting {key}, no levels found");
            return;
        }

        Debug.Log($"OnSettingShift ({key}, {(forward ? "forward" : "back")})");
        // The option sound plays once validation has passed, whether the setting then shifts or
        // resets.
        AudioUtility.CreateAudioEvent("ui_title_option_toggle");

        // Levels are known to be non-empty here, so First succeeds. Its key is the reset target
        // for every invalid case below.
        string keyInitial = levels.Keys.First();
        string valueRaw = selections[key];

        // Normal behavior, no value raw is assigned yet: reset to the first valid value
        if (string.IsNullOrEmpty(valueRaw))
        {
            // The reset stores the first level's key or its raw value, whichever this setting
            // keeps in its selection.
            if (definition.levelsUsedForInput)
            {
                Debug.LogWarning($"Resetting invalid level key for setting {key}: {valueRaw} -> {keyInitial}");
                selections[key] = keyInitial;
            }
            else
            {
                string valueFirst = levels[keyInitial].valueRaw;
                Debug.LogWarning($"Resetting invalid value key for setting {key} using level {keyInitial}: {valueRaw} -> {valueFirst}");
                selections[key] = valueFirst;
            }

            OnValueChanged(definition);
            return;
        }

        // If the value doesn't match one of the levels, replace it entirely with the first level: reset to the first valid value
        // To find out if the value is valid, we can just check if it can be used as a level key (simplest and the formal assumption)
        if (definition.levelsUsedForInput && !levels.ContainsKey(valueRaw))
        {
            Debug.LogWarning($"Resetting invalid level key for setting {key}: {valueRaw} -> {keyInitial}");
            selections[key] = keyInitial;
            OnValueChanged(definition);
            return;
        }

        // Find index of the current option
        int indexCurrent = 0;
        bool indexCurrentValid = false;

        // Levels are used for input on this setting so the pre-set keys are matched to levels during iteration
        if (definition.levelsUsedForInput)
        {
            foreach (KeyValuePair<string, OptionLevel> kvp in levels)
            {
                if (valueRaw == kvp.Key)
                {
                    indexCurrentValid = true;
                    break;
                }
                else
                {
                    indexCurrent += 1;
                }
            }

            // If definition matching as a key didn't work, we reset to the initial level value
            if (!indexCurrentValid)
            {
                selections[key] = keyInitial;
                Debug.LogWarning($"Resetting unrecognized level key for setting {key}: {valueRaw} -> {keyInitial}");
                OnValueChanged(definition);
                return;
            }
        }
        // Otherwise, the pre-set values are matched to level values (resulting in the select string containing a value, not a key which might be different)
        else
        {
            foreach (KeyValuePair<string, OptionLevel> kvp in levels)
            {
                if (kvp.Value.valueRaw == valueRaw)
                {
                    indexCurrentValid = true;
                    break;
                }
                else
                {
                    indexCurrent += 1;
                }
            }

            // If it doesn't match any of the levels, we reset to the value from the first level
            if (!indexCurrentValid)
            {
                var levelInitial = levels[keyInitial];
                selections[key] = levelInitial.valueRaw;
                Debug.LogWarning($"Shifting setting {key} with value not matching any level to value from first level ({keyInitial}): {valueRaw} -> {levelInitial.valueRaw}");
                OnValueChanged(definition);
                return;
            }
        }

        // Once we have the current index in the dictionary sorted by key, we can get the next indexed element, sorted the same way
        int indexOffset = UtilityMath.OffsetAndWrap(indexCurrent, forward, levels);
        var levelOffsetted = levels.ElementAt(indexOffset);

        // Set new value using same logic as above
        if (definition.levelsUsedForInput)
        {
            selections[key] = levelOffsetted.Key;
            if (DataShortcuts.debug.debugOptions)
                Debug.Log($"Level change for setting {key} ({(forward ? "forward" : "back")}) | " +
                    $"{valueRaw} -> {selections[key]} | " +
                    $"Levels are used for input, selection gets level key {levelOffsetted.Key}");
        }
        else
        {
            selections[key] = levelOffsetted.Value.valueRaw;
            if (DataShortcuts.debug.debugOptions)
                Debug.Log($"Level change for setting {key} ({(forward ? "forward" : "back")}) | " +
                    $"{valueRaw} -> {selections[key]} | " +
                    $"Levels are not for input, selection gets raw value from level {levelOffsetted.Key}");
        }

        OnValueChanged(definition);
    }

    /// <summary>
    /// Hovering a row selects it in the same way as clicking does.
    /// </summary>
    private void OnHoverStart(object arg)
    {
        if (!(arg is string key))
            return;

        DataContainerGameSetting definition = DataMultiLinker<DataContainerGameSetting>.GetEntry(key, false);

        OnSelection(definition);
    }

    /// <summary>
    /// The click callback carries the key. It is resolved to a definition, and an unknown key ends
    /// up as a null definition that the overload ignores.
    /// </summary>
    private void OnSelection(object arg)
    {
        if (!(arg is string key))
            return;

        DataContainerGameSetting definition = DataMultiLinker<DataContainerGameSetting>.GetEntry(key, false);

        OnSelection(definition);
    }

    /// <summary>
    /// Records the key of the given definition as selectionKeyLast. Null definitions are ignored.
    /// </summary>
    private void OnSelection(DataContainerGameSetting definition)
    {
        if (definition == null)
            return;

        if (!string.IsNullOrEmpty(selectionKeyLast) && settingInstances.ContainsKey(selectionKeyLast))
        {
            var settingMenuInstanceLast = settingInstances[selectionKeyLast];
        }

        selectionKeyLast = definition.key;

        if (settingInstances.ContainsKey(selectionKeyLast))
        {
            var settingMenuInstance = settingInstances[selectionKeyLast];
        }
    }

    /// <summary>
    /// Instant options are applied at once but not saved. Every change marks the page unsaved while
    /// it is open, so leaving without Apply reloads the saved data and undoes instant changes.
    /// </summary>
    private void OnValueChanged(DataContainerGameSetting definition)
    {
        if (definition == null)
            return;

        var selections = SettingUtility.GetSelections();
        if (!selections.ContainsKey(definition.key))
            return;

        string selectionValue = selections[definition.key];

        if (definition.instant)
        {
            SettingUtility.ApplyOption(definition.key, selectionValue);
        }

        if (IsEntered())
        {
            OnSelection(definition);
            RefreshUnsavedStatus(true);
            RedrawValue(definition.key, null);
        }
    }

    /// <summary>
    /// The parameter shadows the field, so this. is needed to store it.
    /// </summary>
    public void RefreshUnsavedStatus(bool unsavedChanges)
    {
        this.unsavedChanges = unsavedChanges;
        holderUnsaved.SetActive(unsavedChanges);
    }

    /// <summary>
    /// Clears the unsaved flag, then saves and applies every option.
    /// </summary>
    private void ApplyAll()
    {
        RefreshUnsavedStatus(false);
        SettingUtility.SaveData();
        SettingUtility.ApplyEverything();
    }

    /// <summary>
    /// In an input group only the input mappings are reset and pushed to Rewired, and nothing is
    /// saved here. In any other group the selections are reset and then saved and applied through
    /// ApplyAll. Either way the settings list is rebuilt.
    /// </summary>
    private void ResetAll()
    {
        RefreshUnsavedStatus(false);

        bool mapMKB = groupKeyCurrent == mapMouseKeyboardGroupKey;
        bool mapGamepad = groupKeyCurrent == mapGamepadGroupKey;
        bool mapIsAnyInput = mapMKB || mapGamepad;

        if (mapIsAnyInput)
        {
            SettingUtility.ResetInputMappings();
            SettingUtility.UpdateRewiredMapFromSerializedMap();
        }
        else
        {
            SettingUtility.ResetSelections();
            ApplyAll();
        }

        RefreshSettingsInCurrentGroup();
    }

    /// <summary>
    /// Only acts while the page is open. It resets the root header and rebuilds both lists so that
    /// every label picks up the new language.
    /// </summary>
    public void RefreshLocalization()
    {
        if (!IsEntered())
            return;

        CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_options", false);

        RefreshGroupList();
        RefreshSettingsInCurrentGroup();
    }
}
