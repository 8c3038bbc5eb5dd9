/*
 * Shows the selected unit's combat actions as two matching rows of buttons: a dock bar and a
 * context panel that follows a free world point placed at the unit. RefreshSelectedUnitActions
 * filters the unit's actions against scenario rules, conditional hints and part charges, sorts
 * them, and fills both pooled rows with identical buttons. It also keeps the sorted list that
 * OnActionSelectByIndex indexes into. Hovering a button shows the part and a range preview;
 * clicking goes through OnActionSelect, which rechecks the blocks, clears the old input selection
 * and switches the combat UI mode by the action's painting type. OpenContext and CloseContext
 * toggle the context panel, dim or restore the dock and recheck conditional hints. The panel can
 * also close on its own when the pointer leaves it or the prediction time changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade
{
    public class CIViewCombatAction : CIView
    {
        /// <summary>
        /// Static instance assigned in Awake, so the most recently awakened view is the one all
        /// static callers reach.
        /// </summary>
        public static CIViewCombatAction ins;

        // Prefabs

        public CIHelperCombatActionButton buttonPrefab;

        // Settings

        public int buttonSpacing;
        /// <summary>
        /// Dock alpha while the context panel is open; CloseContext puts it back to 1.
        /// </summary>
        public float dockWidgetAlphaLocked = 0.8f;

        // References

        public UIHideable dockHideable;
        public UIWidget dockWidget;
        public Transform dockHolder;
        public CIHoverable dockHoverable;
        /// <summary>
        /// Base size of the dock hover area. The refresh adds count * buttonSpacing to its width:
        /// base 40, spacing 50 and 3 actions give a width of 190.
        /// </summary>
        public Vector2 dockHoverableSizeBase;

        [Space(8f)]
        public UIHideable contextHideable;
        public Transform contextHolder;
        public CIHoverable contextHoverable;
        /// <summary>
        /// Same base-plus-spacing sizing as the dock, applied to the context hover area.
        /// </summary>
        public Vector2 contextHoverableSizeBase;

        public CIWorldAnchor contextAnchor;
        /// <summary>
        /// Parentless transform created in Start and moved to the selected unit's projected center
        /// by OnSelectedUnitPositionUpdate. OnDestroy removes it.
        /// </summary>
        private Transform contextAnchorTransform;

        /// <summary>
        /// When set, UpdateActive closes the visible context panel once its hoverable is no longer
        /// hovered and the hideable is not animating.
        /// </summary>
        public bool contextExitFromHoverable;
        /// <summary>
        /// When set, OnPredictionTimeChange closes the context panel.
        /// </summary>
        public bool contextExitFromTime;

        // Pooling

        private List<CIHelperCombatActionButton> contextButtonPool = new List<CIHelperCombatActionButton>();
        /// <summary>
        /// One pool per row; each refresh takes one button per verified action from each, in the
        /// same order, so the two rows match.
        /// </summary>
        private List<CIHelperCombatActionButton> dockButtonPool = new List<CIHelperCombatActionButton>();

        // Misc

        private List<ActionLink> actionLinksVerified = new List<ActionLink>();
        /// <summary>
        /// Reused tooltip builder, cleared before each action's text is assembled.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        /// <summary>
        /// An action paired with whether its button is clickable; OnActionSelectByIndex ignores
        /// entries whose available flag is false.
        /// </summary>
        private struct ActionLink
        {
            public DataContainerAction actionData;
            public bool available;
        }

        private static bool IsSafe()
        {
            return (ins != null && Application.isPlaying);
        }

        protected override void Awake()
        {
            base.Awake();
            // Set in Awake, so the instance already exists when Start methods on other objects
            // run.
            ins = this;
        }

        protected override void Start()
        {
            base.Start();

            // Create anchor transform that's not attached to anything so that the panel can follow a random point
            if (contextAnchorTransform == null)
            {
                // The anchor target is this unparented object rather than the unit itself, so any
                // point can be followed by just setting its position.
                contextAnchorTransform = new GameObject("UIAnchorTransform").transform;
                contextAnchor.target = contextAnchorTransform;
                contextAnchor.worldCamera = GameCameraSystem.GetCamera();
            }

            // Start context panel off in the middle of the screen
            {
                Transform parentAlt = CIViewLoader.ins.anchorCenterMid;
                // Placing the panel under the center anchor keeps it in the middle of the screen
                // until the anchor is first moved.
                contextHideable.transform.parent = parentAlt;
            }

            // Removes anything placed in the holders, so the pools start empty and every button is
            // created from buttonPrefab.
            UtilityGameObjects.ClearChildren(dockHolder);
            UtilityGameObjects.ClearChildren(contextHolder);
        }

        protected override void UpdateActive()
        {
            base.UpdateActive();

            if (contextHideable.IsVisible())
            {
                // The IsAnimating check keeps the panel from closing while a show or hide
                // animation is still running.
                if (contextExitFromHoverable && !contextHoverable.isHoveredOver && !contextHideable.IsAnimating())
                {
                    CloseContext();
                }
            }
        }

        private void OnDestroy()
        {
            if (contextAnchorTransform != null)
            {
                // The anchor object has no parent, so it is not destroyed along with the view and
                // has to be removed here.
                DestroyImmediate(contextAnchorTransform.gameObject);
            }
        }

        public override void TryEntry()
        {
            // Returning on repeat entries keeps the customization info view from being unpinned
            // and relocated again on every refresh.
            if (entered)
            {
                return;
            }

            base.TryEntry();

            dockHideable.SetVisible(true);

            // Entering clears every pin in the customization info view and switches it to the
            // combat action location.
            CIViewBaseCustomizationInfo.ins.UnpinEverything();
            CIViewBaseCustomizationInfo.ins.SetLocation(CIViewBaseCustomizationInfo.Location.CombatAction);
        }

        public override void TryExit(System.Action callbackOnComplete = null)
        {
            if (!entered)
            {
                return;
            }

            base.TryExit(callbackOnComplete);

            // Exiting also hides the context panel; CloseContext does nothing if the panel is
            // already hidden.
            CloseContext();
        }

        /// <summary>
        /// Incremented each time a refresh gets past the empty-list exit and rebuilds the buttons.
        /// </summary>
        private int refreshCount = 0;

        /// <summary>
        /// Rebuilds both button rows for the selected unit. The view is exited if the mode is not
        /// unit selection, combat is resolved, the unit or scenario step is missing, or no action
        /// survives filtering. Otherwise the view is entered and the buttons are laid out and
        /// sized.
        /// </summary>
        public void RefreshSelectedUnitActions()
        {
            // Clear verification result

            actionLinksVerified.Clear();

            // Bail out if current mode is incorrect

            InputContext inputContext = Contexts.sharedInstance.input;
            // A missing mode component counts as a wrong mode, so the view exits.
            if (!inputContext.hasCombatUIMode || inputContext.combatUIMode.e != Input.Components.CombatUIModes.Unit_Selection || ScenarioUtility.IsCombatResolved())
            {
                TryExit();
                return;
            }

            // Bail out if there is no scenario step

            DataContainerScenario scenarioData = ScenarioUtility.GetCurrentScenarioAndStep(out var stepData);

            // Get current unit selection

            CombatContext contextCombat = Contexts.sharedInstance.combat;
            int unitID = contextCombat.hasUnitSelected ? contextCombat.unitSelected.id : IDUtility.invalidID;
            CombatEntity unitCombat = IDUtility.GetCombatEntity(unitID);
            PersistentEntity unit = unitCombat.GetLinkedPersistentEntity();
            // Any missing unit, linked entity, scenario or step exits the view instead of drawing
            // buttons.
            if (unitCombat == null || unit == null || scenarioData == null || stepData == null)
            {
                TryExit();
                return;
            }

            // Get actions marked for uniqueness and used actions, see if any are in there
            
            HashSet<ActionEntity> actions = Contexts.sharedInstance.action.GetEntitiesWithActionOwner(unitID);
            
            // Get available actions, then compare them against set of allowed new actions

            List<string> actionsUnverified = unitCombat.GetAvailableActions();

            // The list was already cleared at the top, so every early exit leaves it empty and
            // index selection then finds nothing.
            actionLinksVerified.Clear();
            for (int i = 0; i < actionsUnverified.Count; i++)
            {
                string actionAssetID = actionsUnverified[i];
                // Actions without data or UI data are dropped outright rather than shown disabled.
                DataContainerAction actionData = DataMultiLinkerAction.GetEntry(actionAssetID);
                if (actionData != null && actionData.dataUI != null)
                {
                    // Actions the scenario does not allow as new are dropped; the checks below
                    // only mark kept actions unavailable.
                    if (ScenarioUtility.IsNewActionAllowed(actionAssetID))
                    {
                        // Gather info about action link

                        // By default action links are available
                        bool actionAvailable = true;

                        // If unit can't be controlled directly in this scenario (no input phase), query individual overrides
                        if (actionAvailable)
                        {
                            // Starts from whether the unit is player controllable; each later
                            // check can only turn this off, never back on.
                            bool controllable = unitCombat.IsUnitPlayerControllable();
                            // An action blocked by an active conditional hint is shown but
                            // disabled.
                            if (controllable && ScenarioUtility.actionsBlockedByConditionalHints.Contains(actionAssetID))
                            {
                                controllable = false;
                            }
                            // A key disabled by the current step blocks the action unless a
                            // conditional hint unblocks it.
                            if (controllable && 
                                stepData.actionRestrictions != null && 
                                stepData.actionRestrictions.keysDisabled != null && 
                                stepData.actionRestrictions.keysDisabled.Contains(actionAssetID) && 
                                !ScenarioUtility.actionsUnblockedByConditionalHints.Contains(actionAssetID))
                            {
                                controllable = false;
                            }
                            if (controllable && 
                                actionData.dataEquipment != null && actionData.dataEquipment.partUsed)
                            {
                                EquipmentEntity part = unit.GetPartInUnit(actionData.dataEquipment.partSocket);
                                // Charges are tracked only when the part's act_charges stat rounds
                                // above zero; a value of 0.4 rounds to 0, so the action stays
                                // controllable with no charge limit.
                                bool charges = part != null && Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", part)) > 0;
                                if (charges)
                                {
                                    // A part without a charge count is treated as having zero
                                    // charges, which disables the action.
                                    int partChargeCount = part.hasChargeCount ? part.chargeCount.i : 0;

                                    if (partChargeCount <= 0)
                                    {
                                        controllable = false;
                                    }
                                    else if (actions != null)
                                    {
                                        // Each queued action with the same key that has not
                                        // started, been destroyed or been disposed uses up one
                                        // charge. With 2 charges and 2 such actions the count
                                        // reaches 0 and the action is disabled; with 1 queued it
                                        // stays available.
                                        foreach (ActionEntity action in actions)
                                        {
                                            if (action != null && !action.isDisposed && !action.isDestroyed &&!action.isStarted
                                                && action.hasDataLinkAction && action.hasDataKeyAction 
                                                && string.Equals(actionAssetID, action.dataKeyAction.s))
                                            {
                                                partChargeCount--;
                                                if (partChargeCount <= 0)
                                                {
                                                    controllable = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            actionAvailable = controllable;
                        }

                        // Push action link for future processing

                        ActionLink actionResult = new ActionLink
                        {
                            actionData = actionData,
                            available = actionAvailable,
                        };
                        actionLinksVerified.Add(actionResult);
                    }
                }
            }

            // An empty list after filtering exits the view; otherwise the view is entered once,
            // before the buttons are built.
            int count = actionLinksVerified.Count;
            if (count == 0)
            {
                TryExit();
                return;
            }
            if (!entered)
            {
                TryEntry();
            }

            refreshCount += 1;

            // Sorting before building makes button position i, and OnActionSelectByIndex index i,
            // refer to the same action.
            actionLinksVerified.Sort(CompareActionLinks);

            // Every pooled button in both rows is deactivated before any are handed out for this
            // refresh.
            for (int i = 0; i < dockButtonPool.Count; i++)
            {
                dockButtonPool[i].gameObject.SetActive(false);
            }
            for (int i = 0; i < contextButtonPool.Count; i++)
            {
                contextButtonPool[i].gameObject.SetActive(false);
            }

            UIHelper.PrepareForPoolIteration(ref dockButtonPool, out var firstUnusedPoolIndexA, out var poolIndexA, out var lastUsedPoolIndexA);
            UIHelper.PrepareForPoolIteration(ref contextButtonPool, out var firstUnusedPoolIndexB, out var poolIndexB, out var lastUsedPoolIndexB);

            for (int i = 0; i < count; i++)
            {
                ActionLink actionLinkCurrent = actionLinksVerified[i];
                DataContainerAction actionData = actionLinkCurrent.actionData;
                bool actionAvailable = actionLinkCurrent.available;

                // Both buttons for action i share the object name and the x offset i *
                // buttonSpacing: with spacing 50, the third action (i = 2) sits at x 100 in both
                // rows.
                CIHelperCombatActionButton instanceDock = UIHelper.GetInstanceFromPool(dockButtonPool, buttonPrefab, dockHolder, firstUnusedPoolIndexA, ref poolIndexA, ref lastUsedPoolIndexA);
                instanceDock.gameObject.name = actionData.key;
                instanceDock.transform.localPosition = new Vector3(i * buttonSpacing, 0f);

                CIHelperCombatActionButton instanceContext = UIHelper.GetInstanceFromPool(contextButtonPool, buttonPrefab, contextHolder, firstUnusedPoolIndexB, ref poolIndexB, ref lastUsedPoolIndexB);
                instanceContext.gameObject.name = actionData.key;
                instanceContext.transform.localPosition = new Vector3(i * buttonSpacing, 0f);

                // The tooltip body is the description followed by one header-and-text block per
                // set flag, each after a blank line, in the order irreversible, heating,
                // offensive.
                this.sb.Clear();
                this.sb.Append(actionData.dataUI.textDesc);
                if (actionData.dataUI.irreversible)
                {
                    this.sb.Append("\n\n");
                    this.sb.Append(Txt.Get("ui_combat", "action_tooltip_irreversible_header"));
                    this.sb.Append(": [aa]");
                    this.sb.Append(Txt.Get("ui_combat", "action_tooltip_irreversible_text"));
                    this.sb.Append("[ff]");
                }
                if (actionData.dataUI.heating)
                {
                    this.sb.Append("\n\n");
                    this.sb.Append(Txt.Get("ui_combat", "action_tooltip_heat_header"));
                    this.sb.Append(": [aa]");
                    this.sb.Append(Txt.Get("ui_combat", "action_tooltip_heat_text"));
                    this.sb.Append("[ff]");
                }
                if (actionData.dataUI.offensive)
                {
                    this.sb.Append("\n\n");
                    this.sb.Append(Txt.Get("ui_combat", "action_tooltip_offensive_header"));
                    this.sb.Append(": [aa]");
                    this.sb.Append(Txt.Get("ui_combat", "action_tooltip_offensive_text"));
                    this.sb.Append("[ff]");
                }
                string textDesc = this.sb.ToString();
                // The irreversible flag also controls the warning sprite in RefreshAction.
                bool irreversible = actionData.dataUI.irreversible;

                // -1 means no charge counter; RefreshAction hides the label for any negative
                // value.
                int charges = -1;
                string icon = null;
                // Repeats the verification count to get the shown number. It is the part's charges
                // minus the queued, unstarted actions of this key, stopping at zero: 3 charges
                // with 1 queued shows 2. Reaching zero also disables the button.
                if (actionData.dataEquipment != null && actionData.dataEquipment.partUsed)
                {
                    EquipmentEntity part = unit.GetPartInUnit(actionData.dataEquipment.partSocket);
                    if (part != null)
                    {
                        // The equipment icon is set only when the unit has a part in the action's
                        // socket; otherwise null hides the equipment sprite.
                        icon = DataHelperEquipment.GetEquipmentGroupIcon(part);
                        bool chargesPresent = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_charges", part)) > 0;
                        if (chargesPresent)
                        {
                            // A part with tracked charges but no charge count shows 0 instead of
                            // hiding the label.
                            charges = part.hasChargeCount ? part.chargeCount.i : 0;
                            if (charges > 0 && actions != null)
                            {
                                foreach (ActionEntity action in actions)
                                {
                                    if (action != null && !action.isDisposed && !action.isDestroyed && !action.isStarted
                                        && action.hasDataLinkAction && action.hasDataKeyAction
                                        && string.Equals(actionData.key, action.dataKeyAction.s))
                                    {
                                        charges--;
                                        if (charges <= 0)
                                        {
                                            actionAvailable = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The dock and context buttons get identical content, so either row behaves the
                // same when hovered or clicked.
                RefreshAction(instanceDock, actionData, textDesc, actionAvailable, irreversible, icon, charges);
                RefreshAction(instanceContext, actionData, textDesc, actionAvailable, irreversible, icon, charges);
            }

            UIHelper.HideUnusedPoolInstances(dockButtonPool, lastUsedPoolIndexA);
            UIHelper.HideUnusedPoolInstances(contextButtonPool, lastUsedPoolIndexB);

            RefreshColliderList();

            // Sizes grow linearly with the number of buttons shown; the height stays at the base
            // value.
            int dockWidth = Mathf.RoundToInt(dockHoverableSizeBase.x + count * buttonSpacing);
            int dockHeight = Mathf.RoundToInt(dockHoverableSizeBase.y);
            dockHoverable.widget.SetDimensions(dockWidth, dockHeight);

            int contextWidth = Mathf.RoundToInt(contextHoverableSizeBase.x + count * buttonSpacing);
            int contextHeight = Mathf.RoundToInt(contextHoverableSizeBase.y);
            contextHoverable.widget.SetDimensions(contextWidth, contextHeight);
        }

        /// <summary>
        /// Orders by ascending sortingPriority, then by key. The invariant culture makes the tie
        /// order the same regardless of the machine's locale.
        /// </summary>
        private int CompareActionLinks(ActionLink actionLink1, ActionLink actionLink2)
        {
            int compare = actionLink1.actionData.dataUI.sortingPriority.CompareTo(actionLink2.actionData.dataUI.sortingPriority);
            if (compare != 0)
            {
                return compare;
            }

            return string.Compare(actionLink1.actionData.key, actionLink2.actionData.key, StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Keeps the customization info view open only in time placement or one of the two
        /// targeting modes, and only when the selected action uses a part the selected unit has. It
        /// then shows that part. Every other case unpins everything and exits that view.
        /// </summary>
        public void OnModeChange()
        {
            InputContext inputContext = Contexts.sharedInstance.input;
            Input.Components.CombatUIModes modeType = inputContext.combatUIMode.e;
            bool stayInProtorunView = false;
            switch (modeType)
            {
                case Input.Components.CombatUIModes.Time_Placement:
                case Input.Components.CombatUIModes.Targeting_Locations:
                case Input.Components.CombatUIModes.Targeting_Units:
                {
                    CombatEntity combatEntity = IDUtility.GetSelectedCombatEntity();
                    PersistentEntity persistentEntity = combatEntity?.GetLinkedPersistentEntity();
                    // Needs a selected unit, its linked entity and a selected action; missing any
                    // of them falls through to the exit below.
                    if (combatEntity != null && persistentEntity != null && inputContext.hasSelectedAction)
                    {
                        DataContainerAction actionData = DataMultiLinkerAction.GetEntry(inputContext.selectedAction.lookupKey);
                        if (actionData.dataEquipment != null && actionData.dataEquipment.partUsed)
                        {
                            EquipmentEntity part = persistentEntity.GetPartInUnit(actionData.dataEquipment.partSocket);
                            if (part != null)
                            {
                                stayInProtorunView = true;
                                CIViewBaseCustomizationInfo.ins.OnPartRefresh(part.id.id, null, false, true);
                            }
                        }
                    }

                    break;
                }
            }

            if (!stayInProtorunView)
            {
                CIViewBaseCustomizationInfo.ins.UnpinEverything();
                CIViewBaseCustomizationInfo.ins.TryExit();
            }
        }

        /// <summary>
        /// Applies one action's icon, tooltip, colors, flags, callbacks and charge label to a
        /// pooled button. It overwrites everything a previous action may have set on that instance.
        /// </summary>
        private void RefreshAction(CIHelperCombatActionButton instance, DataContainerAction actionData, string textDesc, bool available, bool irreversible, string equipmentIcon, int charges)
        {
            instance.spriteIcon.spriteName = actionData.dataUI.icon;
            instance.spriteIcon.MakePixelPerfect();
            instance.button.tooltipHeader = actionData.dataUI.textName;
            instance.button.tooltipContent = textDesc;
            instance.button.OverrideHueSaturation(actionData.dataUI.colorOverride);
            instance.button.tooltipColorCustom = true;
            // The tooltip color keeps only the hue of the action's override color, with saturation
            // 0.6, brightness 1 and alpha 0.5.
            instance.button.tooltipColor = new HSBColor(new HSBColor(actionData.dataUI.colorOverride).h, 0.6f, 1f, 0.5f).ToColor();
            instance.spriteWarning.gameObject.SetActive(irreversible);
            bool equipmentIconPresent = !string.IsNullOrEmpty(equipmentIcon);
            {
                // The equipment sprite is shown only when an icon name was found; empty or null
                // hides it.
                instance.spriteEquipment.gameObject.SetActive(equipmentIconPresent);
                if (equipmentIconPresent)
                {
                    instance.spriteEquipment.spriteName = equipmentIcon;
                    instance.spriteEquipment.MakePixelPerfect();
                }
            }
            // When the button is already unavailable and stays unavailable, it is set to true and
            // then false, so the value still passes through a change before the final assignment.
            if (!available && !instance.button.available)
            {
                instance.button.available = true;
                instance.button.available = false;
            }
            instance.button.available = available;
            // Each callback is bound with actionData as its argument; the handlers below cast it
            // back and ignore anything else.
            UIHelper.ReplaceCallbackObject(ref instance.button.callbackOnHoverStart, OnActionHoverStart, actionData);
            UIHelper.ReplaceCallbackObject(ref instance.button.callbackOnHoverEnd, OnActionHoverEnd, actionData);
            UIHelper.ReplaceCallbackObject(ref instance.button.callbackOnClick, OnActionSelect, actionData);
            // The charge label appears for 0 and above, so a depleted part shows "0" while -1
            // hides the label.
            instance.labelCharge.gameObject.SetActive(charges >= 0);
            if (charges >= 0)
            {
                instance.labelCharge.text = charges.ToString();
            }
        }

        /// <summary>
        /// Plays the hover sound. For part-based actions it also shows the part in the info view
        /// and replaces the range preview drawn from the unit's projected position.
        /// </summary>
        private void OnActionHoverStart(object actionDataArg)
        {
            if (!(actionDataArg is DataContainerAction actionData))
            {
                return;
            }
            
            AudioUtility.CreateAudioEvent("ui_unit_action_hover_on");

            if (actionData.dataEquipment != null && actionData.dataEquipment.partUsed)
            {
                CombatEntity combatEntity = IDUtility.GetSelectedCombatEntity();
                PersistentEntity persistentUnit = combatEntity.GetLinkedPersistentEntity();
                EquipmentEntity part = persistentUnit.GetPartInUnit(actionData.dataEquipment.partSocket);
                if (part != null)
                {
                    CIViewBaseCustomizationInfo.ins.OnPartRefresh(part.id.id, null, false, true);
                    
                    if (actionData.key == "dash")
                    {
                        Vector3 originPosition = combatEntity.projectedPosition.v;
                        // The dash minimum is the blueprint's dashDistanceMin but never below 6.
                        // The maximum is the drv_dash_distance stat, raised to at least the
                        // minimum plus dashWindowMaxOffset. A minimum of 4 becomes 6; with an
                        // offset of 10 and a stat of 12, the maximum becomes 16.
                        float dashDistanceMin = Mathf.Max(persistentUnit.dataLinkUnitBlueprint.data.dashDistanceMin, 6f);
                        float dashDistanceMax = DataHelperStats.GetCachedStatForUnit("drv_dash_distance", persistentUnit, false, false);
                        dashDistanceMax = Mathf.Max(dashDistanceMin + DataShortcuts.sim.dashWindowMaxOffset, dashDistanceMax);

                        // Ends the earlier range display with the same -1 argument before drawing
                        // the new one.
                        WorldUICombat.OnRangeEnd(-1);
                        WorldUICombat.OnRangeDisplay(-1, 0, originPosition, Vector3.zero, new Vector4(dashDistanceMin, dashDistanceMin, dashDistanceMax, dashDistanceMax), true);
                    }
                    else
                    {
                        // Non-dash part actions pass the part itself, so the range comes from that
                        // part rather than from explicit distances.
                        Vector3 originPosition = combatEntity.projectedPosition.v;
                        WorldUICombat.OnRangeEnd(-1);
                        WorldUICombat.OnRangeDisplay(-1, 0, originPosition, part);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the hover-off sound. Only in unit selection mode does leaving a button clear the
        /// info view and the range preview, so these remain in the targeting modes that
        /// OnModeChange handles.
        /// </summary>
        private void OnActionHoverEnd(object actionDataArg)
        {
            if (!(actionDataArg is DataContainerAction actionData))
            {
                return;
            }

            AudioUtility.CreateAudioEvent("ui_unit_action_hover_off");

            Input.Components.CombatUIModes currentMode = Contexts.sharedInstance.input.combatUIMode.e;
            if (currentMode == Input.Components.CombatUIModes.Unit_Selection)
            {
                CIViewBaseCustomizationInfo.ins.UnpinEverything();
                CIViewBaseCustomizationInfo.ins.TryExit();

                WorldUICombat.OnRangeEnd(-1);
            }
        }

        /// <summary>
        /// Selects the nth button in sorted order. Bounds and the available flag are checked
        /// against the list built by the last refresh, so an out-of-range index only logs a
        /// warning.
        /// </summary>
        public void OnActionSelectByIndex(int index)
        {
            if (!Application.isPlaying || ins == null)
                return;
            
            if (!index.IsValidIndex(actionLinksVerified))
            {
                Debug.LogWarning($"Action index {index} can not be used | Current action list size: {actionLinksVerified.Count}");
                return;
            }

            ActionLink actionLink = actionLinksVerified[index];
            if (!actionLink.available)
            {
                return;
            }

            // Goes through the same path as a click, so every check in OnActionSelect still
            // applies.
            ins.OnActionSelect(actionLink.actionData);
        }

        /// <summary>
        /// Switches input into the selected action's painting mode. Any active cutscene, scenario
        /// intro, comms or tutorial, a missing unit or step, an uncontrollable unit, or a hint or
        /// step block leaves the input untouched.
        /// </summary>
        private void OnActionSelect(object actionDataArg)
        {
            if (!(actionDataArg is DataContainerAction actionDataSource))
            {
                return;
            }

            if (Contexts.sharedInstance.game.isCutsceneInProgress)
            {
                return;
            }

            CombatContext combatContext = Contexts.sharedInstance.combat;
            if (combatContext.isScenarioIntroInProgress)
            {
                return;
            }

            if (CIViewCombatComms.AreCommsActive() || CIViewTutorial.ins.IsEntered())
            {
                return;
            }

            if (!combatContext.hasUnitSelected)
            {
                Debug.LogWarning("Unit selection not found, bailing out of context menu");
                return;
            }

            // Bail out if there is no step data

            DataContainerScenario scenarioData = ScenarioUtility.GetCurrentScenarioAndStep(out var stepData);
            if (scenarioData == null || stepData == null)
            {
                return;
            }

            // Find selected unit
            
            CombatEntity unitCombat = IDUtility.GetCombatEntity(combatContext.unitSelected.id);
            PersistentEntity unit = unitCombat.GetLinkedPersistentEntity();
            if (unitCombat == null || unit == null)
            {
                return;
            }

            if (!unitCombat.IsUnitPlayerControllable())
            {
                return;
            }
            
            // Find action data, in order to break it down and use for input setup
            
            string actionKey = actionDataSource.key;
            // The hint and step blocks are checked again against their current state, independent
            // of the available flag stored by the last refresh.
            if (ScenarioUtility.actionsBlockedByConditionalHints.Contains(actionKey))
            {
                Debug.LogWarning($"Action {actionKey} can't be opened as it is blocked by currently active conditional hint");
                return;
            }
            if (stepData.actionRestrictions != null && 
                stepData.actionRestrictions.keysDisabled != null && 
                stepData.actionRestrictions.keysDisabled.Contains(actionKey) &&
                !ScenarioUtility.actionsUnblockedByConditionalHints.Contains(actionKey))
            {
                Debug.LogWarning($"Action {actionKey} can't be opened as it is in the list of actions blocked by current scenario step");
                return;
            }

            InputContext contextInput = Contexts.sharedInstance.input;
            
            // Reset input state, in order to set it up according to the action processing type

            if (contextInput.hasEquipmentSelection)
            {
                // Clears the earlier equipment and action selection, so nothing from a previous
                // action carries into the new mode.
                contextInput.RemoveEquipmentSelection();
            }
            if (contextInput.hasSelectedAction)
            {
                contextInput.RemoveSelectedAction();
            }

            // Set up input mode according to the functionality of the action 
            
            switch (actionDataSource.dataCore.paintingType)
            {
                // Path and Wait get their own drawing modes, Melee and Dash both target locations,
                // and the three timing types use time placement; any other painting type leaves
                // the mode as it was.
                case PaintingType.Path:
                    contextInput.ReplaceCombatUIMode(Input.Components.CombatUIModes.Path_Drawing);
                    break;
                case PaintingType.Wait:
                    contextInput.ReplaceCombatUIMode(Input.Components.CombatUIModes.Wait_Drawing);
                    break;
                case PaintingType.Melee:
                    contextInput.ReplaceCombatUIMode(Input.Components.CombatUIModes.Targeting_Locations);
                    break;
                case PaintingType.Dash:
                    contextInput.ReplaceCombatUIMode(Input.Components.CombatUIModes.Targeting_Locations);
                    break;
                case PaintingType.Targeting:
                case PaintingType.Timing:
                case PaintingType.DualTiming:
                    contextInput.ReplaceCombatUIMode(Input.Components.CombatUIModes.Time_Placement);
                    break;
            }

            // Determine time of potential new action, which would be added to existing or forward simulation
            // This is used to port stored path preview between tracks, if needed
            if (actionDataSource.dataCore.trackType != TrackType.Secondary)
            {
                // For non-secondary tracks, the path origin becomes the unit's processed path
                // position at its last action time, so new painting continues from where the
                // queued actions end.
                float timeLast = unitCombat.GetLastActionTime();
                PathUtility.GetProcessedPathDataAtTime(unitCombat, timeLast, out Vector3 startPosNext, out _, out _, out _, out _, null);
                contextInput.ReplacePathPaintOrigin(startPosNext);
            }

            if (actionDataSource.dataEquipment != null && actionDataSource.dataEquipment.partUsed)
            {
                EquipmentEntity part = unit.GetPartInUnit(actionDataSource.dataEquipment.partSocket);
                // The equipment selection is set only for a present part with a primary activation
                // subsystem; otherwise it stays cleared.
                if (part != null && part.hasPrimaryActivationSubsystem)
                {
                    contextInput.ReplaceEquipmentSelection(part.id.id);
                }
            }

            // New actions are painted starting from the unit's last action time.
            float predictionTime = unitCombat.GetLastActionTime();
            contextInput.ReplacePaintedStartTime(predictionTime);

            // The selected action is set last, after the mode, path origin, equipment and start
            // time are in place.
            contextInput.ReplaceSelectedAction(actionDataSource.key);

            AudioUtility.CreateAudioEvent("ui_unit_select_action");
        }

        public void OnPredictionTimeChange()
        {
            if (contextExitFromTime)
            {
                CloseContext();
            }
        }

        /// <summary>
        /// Acts only when the panel is visible, so repeated calls neither reset the dock alpha nor
        /// recheck hints again.
        /// </summary>
        public void CloseContext()
        {
            if (contextHideable.IsVisible())
            {
                contextHideable.SetVisible(false);
                dockWidget.alpha = 1f;
                
                ScenarioUtility.RecheckConditionalHints();
            }
        }

        /// <summary>
        /// Moves the anchor to the unit first, so the panel shows up at the unit's current
        /// position; hints are rechecked only on an actual open.
        /// </summary>
        public void OpenContext()
        {
            OnSelectedUnitPositionUpdate();
            

            if (!contextHideable.IsVisible())
            {
                contextHideable.SetVisible(true);
                dockWidget.alpha = dockWidgetAlphaLocked;
                
                ScenarioUtility.RecheckConditionalHints();
            }
        }

        public bool IsContextOpen()
        {
            return contextHideable.IsVisible();
        }

        /// <summary>
        /// Moves the free anchor to the selected unit's projected center, which the context panel
        /// follows. Without a selected unit it does nothing.
        /// </summary>
        public void OnSelectedUnitPositionUpdate()
        {
            if (!Application.isPlaying || ins == null)
            {
                return;
            }

            CombatContext combatContext = Contexts.sharedInstance.combat;
            if (!combatContext.hasUnitSelected)
            {
                return;
            }

            CombatEntity unitCombat = IDUtility.GetCombatEntity(combatContext.unitSelected.id);
            if (unitCombat == null)
            {
                return;
            }

            Vector3 centerPoint = UnitUtilities.GetCenterPointProjected(unitCombat);
            contextAnchorTransform.position = centerPoint;
        }

        /// <summary>
        /// The context panel depends only on the combat UI feature; the dock needs both the combat
        /// UI and the action hotbar features. Only the first element of each hideable is switched.
        /// </summary>
        public void RefreshFeatureDependentUI()
        {
            bool showCombatUI = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
            bool showCombatActions = OverworldUtility.IsFeatureUnlocked("feature_combat_action_hotbar");
            contextHideable.elements[0].panel.enabled = showCombatUI;
            dockHideable.elements[0].panel.enabled = showCombatUI && showCombatActions;
        }

        // Used for the tutorial to force reprocessing of currently available actions to set up tutorial highlights
        private static void ForceRefreshFromTutorial()
        {
            if (ins == null)
                return;
            
            // Turning the object off and on again reruns its disable and enable handling in one
            // call.
            ins.gameObject.SetActive(false);
            ins.gameObject.SetActive(true);
        }
    }
}
