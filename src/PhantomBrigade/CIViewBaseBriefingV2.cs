/*
 * Runs the base briefing screen, which switches between a scenario side and a squad side, and on
 * the squad side between the main layout and an open asset list. Entering resets to the scenario
 * side, validates the squad and rebuilds one pooled slot widget per squad slot. Clicking a slot's
 * pilot or unit button selects that section, shows its info panel and opens the matching list. The
 * flags squadOpenLast and listOpenLast feed OnFlagsChanged, which sets the panel's slide target,
 * enters or exits the side panels and changes the camera. Leaving for unit editing stores the side
 * and the selected slot so ReturnAfterEditing can restore them.
 */
using System.Collections.Generic;
using Entitas;
using System;
using UnityEngine;

namespace PhantomBrigade
{
	// Bootstraps slot UI prefabs, deals with navigation between different player squad slots on the left
	public class CIViewBaseBriefingV2 : CIViewBasePage, IViewScaled
	{
	    /// <summary>
	    /// Slide targets for positionPanel, one for each pairing of the squad flag and the list
	    /// flag; OnFlagsChanged picks one and UpdateActive eases toward it.
	    /// </summary>
	    public Vector3 positionScenarioMain;
	    public Vector3 positionScenarioList;
	    public Vector3 positionSquadMain;
	    public Vector3 positionSquadList;

	    /// <summary>
	    /// Camera keys passed to HQHelperCameras.ChangeCamera by OnFlagsChanged, and only while the
	    /// view is entered.
	    /// </summary>
	    public string cameraKeyScenario;
	    public string cameraKeySquad;
	    /// <summary>
	    /// Both are captured in TryExit before OnSlotDeselect clears the selection, so
	    /// ReturnAfterEditing can reopen the same side and slot; -1 means no slot was selected.
	    /// </summary>
	    private bool squadOpenOnExit;
	    private int slotIndexSelectedOnExit = -1;

        /// <summary>
        /// RedrawSquad falls back to the compact width when expanded slots overflow
        /// slotWidthAvailable; for example 5 slots × 216 = 1080 is more than the default 900, so
        /// 112 is used.
        /// </summary>
        public int slotWidthExpanded = 216;
        public int slotWidthCompact = 112;

        /// <summary>
        /// slotPool keeps every widget created so far for reuse across redraws, while slotInstances
        /// is cleared and refilled on each RedrawSquad so its indices match the squad slot indices.
        /// </summary>
        private List<CIHelperSquadSlot_V2> slotPool = new List<CIHelperSquadSlot_V2>();
        private List<CIHelperSquadSlot_V2> slotInstances = new List<CIHelperSquadSlot_V2>();
        /// <summary>
        /// -1 means no slot is selected, and RedrawSelectionStatus then highlights none.
        /// </summary>
        private int slotIndexSelected = -1;
		[NonSerialized]
		private bool slotCompactForced;  // toggled by clicking on empty spot in slot container, which toggles whether squad slots are compact or not

        /// <summary>
        /// In the code OnPilotSlotSelect sets 0 and OnUnitSlotSelect sets 1, and
        /// RedrawSelectionStatus reads 0 as pilot; OnSlotDeselect resets it to 0.
        /// </summary>
        private int slotSelectedSection = 0;  // 0, unit; 1, pilot

		/// <summary>
		/// Starting values that stay in use until RefreshScaling recomputes both from the UI
		/// resolution.
		/// </summary>
		private int slotWidthAvailable = 900;
        private int navHeightAvailable = 512;
        /// <summary>
        /// Recomputed on every RedrawSquad: true unless the expanded slots don't fit or compact
        /// mode is forced.
        /// </summary>
        private bool slotExpandedLast = true;
        /// <summary>
        /// Ids of the entities last passed to DisplayUnit and DisplayPilot; each is invalidID after
        /// a null entity or a Hide call.
        /// </summary>
        private int unitDisplayedLast = IDUtility.invalidID;
        private int pilotDisplayedLast = IDUtility.invalidID;

	    // Static reference so that other logic can access the view with much lower friction, typically to request that it's entered
	    public static CIViewBaseBriefingV2 ins;

	    // Sub-panel that contains button and stat info for a specific slot or a list of editable assets for a selected slot
	    public UIHideable hideableSlots;

	    // Transform to provide offset for both slot holder and context menu
	    public Transform slotHolder;

		// A template prefab for the entire squad slot that contains all ui elements + handling for a single slot
		public CIHelperSquadSlot_V2 slotPrefab;

        // Main panel that has the vertical positioning (left part - squad, right part - scenario briefing)
        public UIPanel positionPanel;
		/// <summary>
		/// Written only by OnFlagsChanged.
		/// </summary>
		private Vector3 positionTarget;

        /// <summary>
        /// The two layout flags. OnSquad and OnList set them, and OnFlagsChanged turns them into
        /// positions, panels and the camera.
        /// </summary>
        private bool squadOpenLast = false;
        private bool listOpenLast = false;

        /// <summary>
        /// Handle from the one-second delay scheduled in TryExit; TryEntry passes a non-null handle
        /// to Co.Stop so a quick re-entry is not followed by the exit-time HideAllLinks call.
        /// </summary>
        private Coroutine delayedUnitHidingCoroutine;

	    #region Unit Context
	    // Root of the context menu holder
	    public Transform contextHolder;

	    // Root of the unit context menu
	    public GameObject contextHolderUnit;

	    // Root of the pilot context menu
	    public GameObject contextHolderPilot;

	    // Button to open unit editing
	    public CIButton contextButtonEditUnit;

	    // Button to exit unit damage overlay
	    public CIButton contextButtonDamagedUnit;
	    #endregion

	    public CIButton buttonAutofill;

        // Not used
		private string cameraKeyLast;

	    private static bool IsSafe() { return ins != null && Application.isPlaying; } // assigned on Awake

		/// <summary>
		/// Sets the static instance in Awake, so other views can reach it from their own Start.
		/// </summary>
		protected virtual void Awake() // imp: vitals (1)
		{
		    // Always do this logic to make static access feel safe
		    base.Awake();
		    ins = this;

		    // This hides the prefab instances because they're direct children...
			UtilityGameObjects.ClearChildren(slotHolder, false);
		}

		protected override void Start() // imp: vitals (2)
		{
			base.Start();

            // The autofill button gets its callback in Start, after Awake has run on all objects.
            buttonAutofill.callbackOnClick = new UICallback(OnAutofill);
        }

        /// <summary>
        /// The order of steps matters: slot state is reset and validated before the slots are
        /// redrawn, the right nav is entered before the flags are applied, and the final
        /// OnFlagsChanged runs after base.TryEntry so the camera change takes effect.
        /// </summary>
        public override void TryEntry()
        {
            base.TryEntry();
            CIViewPauseRoot.ins.TryExit();

            PostprocessingHelper.SetFogTarget(0.66f, false);
	        CIViewOverworldNav.ins.TryExitBaseViews(this);
            CIViewOverworldNav.ins.buttonBriefing.available = false;
            CIViewOverworldRoot.ins.RecheckUIVisibility();
            CIViewBaseHeader.ins.OnHeaderChange(headerTextMain, headerColor);
            CIViewBaseHeader.ins.OnBackButtonStatus(false);
            Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(1.0f);
            CIViewInternalBuildInfo.ins.RefreshPosition();

            AudioUtility.CreateAudioEvent("transition_base_short");
            AudioUtility.CreateAudioSyncUpdate("briefingroomactive", 1f);

            PhantomBrigade.Data.UnitUtilities.ValidatePilotsBeforeBriefing();

            // Returns to the scenario side and clears any selection left over from an earlier
            // visit, before the issue checks and the slot redraw.
            OnSquad(false);
			RefreshAllIssues();
            RedrawSquad();

            // This needs to be set before CIViewBaseLayout is entered, or there will be glitches in highlights in that view
            CIViewBaseBriefingNavRight.ins.TryEntry();

            // set up defaults for select buttons
            squadOpenLast = false;
            listOpenLast = false;

            OnFlagsChanged(true);
            AudioUtility.CreateAudioEvent("ui_crawler_view_select_briefing");
            CIViewBaseLoadoutUnit.ins.SetLayout(CIViewBaseLoadoutUnit.Location.BaseLoadout);
            CIViewBaseUnitInfo.ins.SetVerticalOffset(80);
            CIViewBasePilotInfo.ins.SetVerticalOffset(80);

            // Cancels a pending unit-hiding call from a recent exit, which would otherwise hide
            // the unit models while the view is open again.
            if (delayedUnitHidingCoroutine != null)
            {
                Co.Stop(delayedUnitHidingCoroutine);
            }

            // The briefing tutorial is started only after the overworld features check passes.
            if (PhantomBrigade.Overworld.OverworldUtility.AreFeaturesChecked())
            {
                CIViewTutorial.ins.OnTutorialStartFromKey("base_briefing", false);
            }
        }

        /// <summary>
        /// The entered check keeps a second call from overwriting the stored side and slot with the
        /// already cleared state.
        /// </summary>
        public override void TryExit(System.Action callbackOnComplete = null)
        {
            if (!entered) return;
            base.TryExit(callbackOnComplete);
            CIViewOverworldNav.ins.buttonBriefing.available = true;

            // Must come before OnSlotDeselect, which sets slotIndexSelected to -1.
            squadOpenOnExit = squadOpenLast;
            slotIndexSelectedOnExit = slotIndexSelected;
            OnSlotDeselect();

            CIViewBaseScenarioInfo.ins.TryExit();
            CIViewBaseBriefingSquadInfo.ins.TryExit();
            CIViewBaseBriefingNavLeft.ins.TryExit();
            CIViewBaseBriefingNavRight.ins.TryExit();
            // Unit models are hidden after one second instead of at once; the returned handle lets
            // TryEntry cancel it.
            delayedUnitHidingCoroutine = Co.Delay(1.0f, HQHelperRoot.ins.helperUnitVisualBriefing.HideAllLinks);
        }

		protected override void UpdateActive()
		{
		    base.UpdateActive();

            // Slide up/down between main and list mode
            Vector3 currentPosition = positionPanel.transform.localPosition;
            // Unity compares Vector3 values with a small tolerance, so the easing stops once the
            // panel is close enough to the target.
            if (currentPosition != positionTarget)
            {
                positionPanel.transform.localPosition = UtilityEasing.SmoothOverTime(currentPosition, positionTarget, 0.1f, 1f);
            }

			// Confirm is read only while input is available, and it forwards a click to the right
			// nav button.
			if ( !InputHelper.inputAvailable ) return;

			if ( InputHelper.CheckAndConsumeAction(InputAction.Confirm, "BaseMain") )
			{
			    CIViewBaseBriefingNavRight.ins.ForceClick();
			}
		}

	    #region Check Stuff

	        /// <summary>
	        /// Validates the squad composition, then runs the unit checks and the pilot checks on
	        /// each slot's entities; a name that does not resolve to an entity is skipped.
	        /// </summary>
	        public void RefreshAllIssues()
	        {
	            ScenarioUtility.ValidateSquad();
	            List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
	            for (int i = 0; i < squadSlots.Count; i++)
	            {
	                PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[i];

	                PersistentEntity unit = IDUtility.GetPersistentEntity(squadSlot.unitNameInternal);
	                if (unit != null)
	                {
	                    Data.SquadValidation.RunUnitChecks(unit);
	                }

	                PersistentEntity pilot = IDUtility.GetPersistentEntity(squadSlot.pilotNameInternal);
	                if (pilot != null)
	                {
	                    Data.SquadValidation.RunPilotChecks(pilot);
	                }
	            }
	        }

	    #endregion

	    #region Unit Slots UI

            /// <summary>
            /// Rebuilds every slot widget from the squad composition. The holder is offset by half
            /// a slot minus 8 and slot i sits at slotWidth × i; for example expanded gives a holder
            /// x of (216−16)×0.5 = 100 and slots at 0, 216, 432.
            /// </summary>
            public void RedrawSquad()
			{
			    ScenarioUtility.ValidateSquad();

				List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;

				slotExpandedLast = true;
				int widthExpanded = slotWidthExpanded * squadSlots.Count;
				// The overflow check takes precedence and logs a warning; the forced compact
				// toggle only matters when the slots would fit.
				if (widthExpanded > slotWidthAvailable)
				{
					Debug.LogWarning(string.Format("Cumulative width of {0} in expanded mode is {1}, which is above available space of {2}, switching to compact mode", squadSlots.Count, widthExpanded, slotWidthAvailable));
					slotExpandedLast = false;
				}
				else if (slotCompactForced)
				{
					slotExpandedLast = false;
				}

				int slotWidth = slotExpandedLast ? slotWidthExpanded : slotWidthCompact;
                slotHolder.transform.localPosition = new Vector3((slotWidth - 16) * 0.5f, 16f, 0f);
				slotInstances.Clear();

                // The pool counters are passed through each GetInstanceFromPool call, and the
                // final index tells HideUnusedPoolInstances where the widgets still in use end.
                UIHelper.PrepareForPoolIteration(ref slotPool, out int poolSize, out int count, out int index);

                for (int i = 0; i < squadSlots.Count; i++)
				{
                    var slotInstance = UIHelper.GetInstanceFromPool(slotPool, slotPrefab, slotHolder, poolSize, ref count, ref index);
                    slotInstances.Add(slotInstance);

					slotInstance.name = i.ToString();
					slotInstance.transform.localPosition = new Vector3(slotWidth * i, 0f, 0f);

					// Each callback carries the slot index i. Remove and edit respond only to long
					// presses (callbackOnClickLong), while select responds to a normal click.
					slotInstance.buttonPilotMissing.callbackOnClick = new UICallback(OnPilotSlotSelect, i);
					slotInstance.buttonPilotPresent.callbackOnClick = new UICallback(OnPilotSlotSelect, i);
					slotInstance.buttonPilotRemove.callbackOnClickLong = new UICallback(OnPilotSlotClear, i);

                    slotInstance.buttonUnitMissing.callbackOnClick = new UICallback(OnUnitSlotSelect, i);
                    slotInstance.buttonUnitPresent.callbackOnClick = new UICallback(OnUnitSlotSelect, i);
                    slotInstance.buttonUnitRemove.callbackOnClickLong = new UICallback(OnUnitSlotClear, i);
                    slotInstance.buttonUnitEdit.callbackOnClickLong = new UICallback(OnUnitEdit, i);

					PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[i];
                    var unit = IDUtility.GetPersistentEntity(squadSlot.unitNameInternal);
                    var pilot = IDUtility.GetPersistentEntity(squadSlot.pilotNameInternal);

				    slotInstance.SetExpanded(slotExpandedLast);
					slotInstance.RedrawUnit(unit);
					slotInstance.RedrawPilot(pilot);
				}

                UIHelper.HideUnusedPoolInstances(slotPool, index);

                // Colliders, selection highlights and the squad summary all depend on the new
                // instances, so they are refreshed after the loop.
                RefreshColliderList();
                RedrawSelectionStatus();
			    CIViewBaseBriefingSquadInfo.ins.Redraw();
			}

			/// <summary>
			/// Refreshes one slot widget without re-laying out the others. It logs a warning and
			/// returns if there is no squad composition or if i is out of range for either the data
			/// slots or the widget list.
			/// </summary>
			private void RedrawSlot(int i)
			{
				PersistentContext persistent = Contexts.sharedInstance.persistent;
				List<PhantomBrigade.Game.SquadSlot> squadSlots = persistent.hasSquadComposition ? persistent.squadComposition.slots : null;
				if (squadSlots == null)
				{
					Debug.LogWarning("No squad composition available");
					return;
				}
				if (!UtilityMath.IsValidIndex(i, squadSlots))
				{
					Debug.LogWarning(string.Format("{0} is not a valid index for squad slots", i));
					return;
				}
				if (!UtilityMath.IsValidIndex(i, slotInstances))
				{
					Debug.LogWarning(string.Format("{0} is not a valid index for slot UI instances", i));
					return;
				}

				CIHelperSquadSlot_V2 rosterSlot = slotInstances[i];
				PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[i];
                var unit = IDUtility.GetPersistentEntity(squadSlot.unitNameInternal);
                var pilot = IDUtility.GetPersistentEntity(squadSlot.pilotNameInternal);
				rosterSlot.RedrawUnit(unit);
				rosterSlot.RedrawPilot(pilot);
			    RedrawSelectionStatus();
			}

			/// <summary>
			/// Does nothing for a null instance.
			/// </summary>
			private void RedrawUnitInSlot(CIHelperSquadSlot_V2 instance, PersistentEntity unit)
			{
				if (instance == null)
				{
					return;
				}

	            instance.RedrawUnit(unit);
			}

			/// <summary>
			/// Takes the pilot from the unit's link through GetLinkedPilot rather than from the
			/// slot's pilot name.
			/// </summary>
			private void RedrawPilotInSlot(CIHelperSquadSlot_V2 instance, PersistentEntity unit)
			{
				if (instance == null)
				{
					return;
				}

                PersistentEntity pilot = IDUtility.GetLinkedPilot(unit);
                instance.RedrawPilot(pilot);
			}

		#endregion

	    #region Select Slot

			/// <summary>
			/// Clears the selection, exits both lists and both info panels, then closes the list
			/// through OnList, which re-applies the layout.
			/// </summary>
			public void OnSlotDeselect()
            {
                slotIndexSelected = -1;
                slotSelectedSection = 0;

                CIViewBaseBriefingListPilots.ins.TryExit();
                CIViewBaseBriefingListUnits.ins.TryExit();
                CIViewBasePilotInfo.ins.TryExit();
                CIViewBaseLoadoutUnit.ins.TryExit();

                RedrawSelectionStatus();
                OnList(false);
            }

			/// <summary>
			/// Selecting the same slot's pilot again acts as a toggle; for example two clicks on
			/// slot 2's pilot first select it, then deselect it. Any other click switches to this
			/// slot, shows its pilot and opens the pilot list in place of the unit list.
			/// </summary>
			private void OnPilotSlotSelect(int i)
            {
                List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
                if (!UtilityMath.IsValidIndex(i, squadSlots)) return;

                if (i == slotIndexSelected && slotSelectedSection == 0)
                {
                    OnSlotDeselect();
                    return;
                }

                slotIndexSelected = i;
                slotSelectedSection = 0;
                RedrawSelectionStatus();

                PersistentEntity pilot = GetPilotInCurrentSlot();
				DisplayPilot(pilot);

                CIViewBaseBriefingListPilots.ins.TryEntry();
                CIViewBaseBriefingListPilots.ins.Redraw(true);
                CIViewBaseBriefingListUnits.ins.TryExit();
                OnList(true);
			}

            /// <summary>
            /// Empties the slot's pilot, refreshes the unit model with animationOnly set, then
            /// redraws and selects the slot. If this slot's pilot section was already selected, the
            /// select call toggles it off.
            /// </summary>
            private void OnPilotSlotClear(int i)
            {
                List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
                if (!UtilityMath.IsValidIndex(i, squadSlots)) return;

                PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[i];
                squadSlot.pilotNameInternal = null;
                RebuildUnit(i, true);

                RedrawSlot(i);
                OnPilotSlotSelect(i);
                CIViewBaseBriefingSquadInfo.ins.Redraw();
            }

			private void OnUnitSlotSelect(int i)
            {
                List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
                if (!UtilityMath.IsValidIndex(i, squadSlots)) return;

                if (i == slotIndexSelected && slotSelectedSection == 1)
                {
                    OnSlotDeselect();
                    return;
                }

                slotIndexSelected = i;
                slotSelectedSection = 1;
                RedrawSelectionStatus();

                PersistentEntity unit = GetUnitInCurrentSlot();
                DisplayUnit(unit);

                CIViewBaseBriefingListUnits.ins.TryEntry();
                CIViewBaseBriefingListUnits.ins.Redraw(true);
                CIViewBaseBriefingListPilots.ins.TryExit();
                OnList(true);
			}

            /// <summary>
            /// Same as the pilot clear, but the unit model is fully rebuilt because the slot no
            /// longer has a unit.
            /// </summary>
            private void OnUnitSlotClear(int i)
            {
                List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
                if (!UtilityMath.IsValidIndex(i, squadSlots)) return;

                PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[i];
                squadSlot.unitNameInternal = null;
                RebuildUnit(i, false);

                RedrawSlot(i);
                OnUnitSlotSelect(i);
                CIViewBaseBriefingSquadInfo.ins.Redraw();
            }

			/// <summary>
			/// The section flags apply to every widget, while slotSelected is true for at most one
			/// index, and for none when the index is -1.
			/// </summary>
			private void RedrawSelectionStatus()
			{
			    bool pilotSelected = slotSelectedSection == 0;
			    bool unitSelected = slotSelectedSection == 1;
			    for (int i = 0; i < slotInstances.Count; i++)
                {
					bool slotSelected = i == slotIndexSelected;
                    slotInstances[i].OnSelectionStatus(slotSelected, pilotSelected, unitSelected);
				}

                HQHelperRoot.ins.helperUnitVisualBriefing.RefreshSelections(slotIndexSelected);
			}

			public int GetSelectedSlotIndex()
			{
				return slotIndexSelected;
			}

			public PersistentEntity GetUnitInCurrentSlot()
			{
				return GetUnitInSlot(slotIndexSelected);
			}

			/// <summary>
			/// Returns null with a warning when the index is out of range, including -1 when
			/// nothing is selected; it also returns null when the unit name does not resolve.
			/// </summary>
			public PersistentEntity GetUnitInSlot(int index)
			{
			    List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
                if (!UtilityMath.IsValidIndex(index, squadSlots))
                {
                    Debug.LogWarning(string.Format("GetUnitInSlot | Index {0} isn't valid for squad collection sized at {1} ", index, squadSlots.Count));
                    return null;
                }

			    var unit = IDUtility.GetPersistentEntity(squadSlots[index].unitNameInternal);
				return unit;
			}

			public PersistentEntity GetPilotInCurrentSlot()
			{
				return GetPilotInSlot(slotIndexSelected);
			}

			public PersistentEntity GetPilotInSlot(int index)
			{
                List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
                if (!UtilityMath.IsValidIndex(index, squadSlots))
                {
                    Debug.LogWarning(string.Format("GetPilotInSlot | Index {0} isn't valid for squad collection sized at {1} ", index, squadSlots.Count));
                    return null;
                }

			    var pilot = IDUtility.GetPersistentEntity(squadSlots[index].pilotNameInternal);
				return pilot;
			}

		#endregion

	    /// <summary>
	    /// Positions: squad open with list → positionSquadList, squad only → positionSquadMain, and
	    /// the scenario pair likewise. Each side panel is entered or exited only when its state
	    /// differs from what is wanted, so repeated calls do not re-enter it.
	    /// </summary>
	    public void OnFlagsChanged(bool skipChecks)
	    {
	        if (squadOpenLast)
	        {
	            positionTarget = listOpenLast ? positionSquadList : positionSquadMain;
	        }
	        else
	        {
                positionTarget = listOpenLast ? positionScenarioList : positionScenarioMain;
            }

	        bool shouldShowScenarioInfo = !squadOpenLast;
	        if (shouldShowScenarioInfo != CIViewBaseScenarioInfo.ins.IsEntered())
	        {
	            if (shouldShowScenarioInfo)
	            {
	                CIViewBaseScenarioInfo.ins.TryEntry();
	            }
	            else
	            {
	                CIViewBaseScenarioInfo.ins.TryExit();
	            }
	        }

	        bool shouldShowSquadInfo = squadOpenLast;
	        if (shouldShowSquadInfo != CIViewBaseBriefingSquadInfo.ins.IsEntered())
	        {
	            if (shouldShowSquadInfo)
	            {
	                CIViewBaseBriefingSquadInfo.ins.TryEntry();
	            }
	            else
	            {
	                CIViewBaseBriefingSquadInfo.ins.TryExit();
	            }
	        }

            bool shouldShowUnitHangar = squadOpenLast;
            if (shouldShowUnitHangar != CIViewBaseBriefingNavLeft.ins.IsEntered())
            {
                if (shouldShowUnitHangar)
                {
                    CIViewBaseBriefingNavLeft.ins.TryEntry();
                }
                else
                {
                    CIViewBaseBriefingNavLeft.ins.TryExit();
                }
            }

            if (CIViewBaseBriefingNavRight.ins.deployModeLast != squadOpenLast)
            {
                CIViewBaseBriefingNavRight.ins.SetDeployMode(squadOpenLast);
            }
            CIViewBaseBriefingNavRight.ins.SetDeployAvailable(IsDeploymentPossible());

            // Full size unless a list is open and there is little height. For example a UI height
            // of 1080 leaves 1080−164−16−622−16 = 262, which is full size; 1050 leaves 232, which
            // is compact while a list is open.
            bool fullSize = navHeightAvailable >= 256 || !listOpenLast;
            CIViewBaseBriefingNavLeft.ins.SetSizeMode(fullSize);
            CIViewBaseBriefingNavRight.ins.SetSizeMode(fullSize);

	        if (IsEntered())
	        {
	            HQHelperCameras.ChangeCamera(squadOpenLast ? cameraKeySquad : cameraKeyScenario);
	        }
	    }

	    /// <summary>
	    /// Returns quietly if the view has not woken yet.
	    /// </summary>
	    public static void TryEntryToSquad()
	    {
	        if (ins == null) return;
	        ins.OnSquad(true);
	    }

        /// <summary>
        /// Opening the squad side first rebuilds all unit models. Either direction clears the
        /// selection, shows or hides the slot panel and re-applies the layout.
        /// </summary>
        public void OnSquad(bool squadOpen)
        {
            if (squadOpen)
            {
                AudioUtility.CreateAudioEvent("ui_crawler_view_select_squad");
                RebuildAllUnits();
            }
            else
            {
                AudioUtility.CreateAudioEvent("ui_crawler_view_select_briefing");
            }

            squadOpenLast = squadOpen;
            OnSlotDeselect();
            hideableSlots.SetVisible(squadOpen);
            OnFlagsChanged(false);
        }

        public void OnList(bool listOpen)
        {
            listOpenLast = listOpen;
            OnFlagsChanged(false);
        }

        /// <summary>
        /// Shows the unit's loadout and exits the pilot info, so only one detail panel is open at a
        /// time.
        /// </summary>
        public void DisplayUnit(PersistentEntity unit)
        {
            unitDisplayedLast = unit != null ? unit.id.id : IDUtility.invalidID;

            PersistentEntity selectedUnit = GetUnitInCurrentSlot();
            string unitHeader = Data.Txt.Get("ui_base", selectedUnit != null && selectedUnit == unit ? "unit_info_header_squad" : "unit_info_header_selected");
            CIViewBaseLoadoutUnit.ins.RedrawForUnit(unit, false, 0, null, null, null, CIViewBaseLoadoutUnit.Location.BaseBriefing);
            CIViewBasePilotInfo.ins.TryExit();
        }

        public void HideUnit()
        {
            unitDisplayedLast = IDUtility.invalidID;
            CIViewBaseLoadoutUnit.ins.TryExit();
        }

        /// <summary>
        /// The header key and the last argument depend on whether the pilot is the one in the
        /// selected slot; the unit loadout is exited to keep one panel open.
        /// </summary>
        public void DisplayPilot(PersistentEntity pilot)
        {
            pilotDisplayedLast = pilot != null ? pilot.id.id : IDUtility.invalidID;

            PersistentEntity selectedUnit = GetPilotInCurrentSlot();
            string pilotHeader = Data.Txt.Get("ui_base", selectedUnit != null && selectedUnit == pilot ? "pilot_info_header_squad" : "pilot_info_header_selected");
            CIViewBasePilotInfo.ins.RedrawForPilot(pilot, false, pilotHeader, selectedUnit == pilot);
            CIViewBaseLoadoutUnit.ins.TryExit();
        }

        public void HidePilot()
        {
            pilotDisplayedLast = IDUtility.invalidID;
            CIViewBasePilotInfo.ins.TryExit();
        }

        public bool IsDeploymentPossible()
        {
            return true;
        }

        /// <summary>
        /// The tutorial is moved on before the switch back to the scenario side.
        /// </summary>
        public void OnNavLeft()
        {
            CIViewTutorial.ins.AdvanceIfTutorialMatches("base_briefing", -1);
            OnSquad(false);
        }

        public void OnNavRight()
        {
            if (squadOpenLast)
            {
                Debug.LogWarning("Can't continue further right, already in squad view");
                return;
            }
            OnSquad(true);
        }

		/// <summary>
		/// An empty name gives a null entity without a lookup. The slot index is also the index of
		/// the visual link, and the call returns early when there is no briefing visual helper.
		/// </summary>
		public void RebuildUnit(int index, bool animationOnly = false)
		{
			if (HQHelperRoot.ins.helperUnitVisualBriefing == null) return;

			List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
			if (!UtilityMath.IsValidIndex(index, squadSlots))
            {
                Debug.LogWarning(string.Format("RebuildUnit | Index {0} isn't valid for squad collection sized at {1} ", index, squadSlots.Count));
				return;
            }

            PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[index];

            PersistentEntity unit = !string.IsNullOrEmpty(squadSlot.unitNameInternal) ? IDUtility.GetPersistentEntity(squadSlot.unitNameInternal) : null;
            PersistentEntity pilot = !string.IsNullOrEmpty(squadSlot.pilotNameInternal) ? IDUtility.GetPersistentEntity(squadSlot.pilotNameInternal) : null;

            HQHelperRoot.ins.helperUnitVisualBriefing.ApplyUnitToLink(index, unit, pilot, animationOnly);
        }

        public void RebuildAllUnits()
        {
            if (HQHelperRoot.ins.helperUnitVisualBriefing == null) return;

            List<PhantomBrigade.Game.SquadSlot> squadSlots = Contexts.sharedInstance.persistent.squadComposition.slots;
            // All links are hidden first, so links from slots beyond the current squad count do
            // not stay visible.
            HQHelperRoot.ins.helperUnitVisualBriefing.HideAllLinks();

            for (int index = 0, count = squadSlots.Count; index < count; index++)
            {
                PhantomBrigade.Game.SquadSlot squadSlot = squadSlots[index];

                PersistentEntity unit = !string.IsNullOrEmpty(squadSlot.unitNameInternal) ? IDUtility.GetPersistentEntity(squadSlot.unitNameInternal) : null;
                PersistentEntity pilot = !string.IsNullOrEmpty(squadSlot.pilotNameInternal) ? IDUtility.GetPersistentEntity(squadSlot.pilotNameInternal) : null;

                HQHelperRoot.ins.helperUnitVisualBriefing.ApplyUnitToLink(index, unit, pilot);
            }
        }

        /// <summary>
        /// Exits this view first, which stores the side and slot for the return, then enters the
        /// loadout editor with ReturnAfterEditing as its exit callback.
        /// </summary>
        private void OnUnitEdit(int i)
        {
            PersistentEntity unitEntity = GetUnitInSlot(i);
            if (unitEntity == null)
            {
                Debug.LogWarning("Can't open current unit for editing, no unit available");
                return;
            }

            TryExit();
            CIViewBaseLoadout.ins.SetCallbackOnExit(ReturnAfterEditing);
            CIViewBaseLoadout.ins.EnterWithUnit(unitEntity);
        }

        /// <summary>
        /// TryEntry resets to the scenario side, so OnSquad then restores the stored side. Because
        /// TryExit deselected, slotIndexSelected is -1 here and OnUnitSlotSelect selects instead of
        /// toggling. A stored -1 gives a warning in RebuildUnit and an early return in
        /// OnUnitSlotSelect.
        /// </summary>
        private void ReturnAfterEditing()
        {
            TryEntry();
            OnSquad(squadOpenOnExit);
            RebuildUnit(slotIndexSelectedOnExit);
            OnUnitSlotSelect(slotIndexSelectedOnExit);
        }

        // Called when a change occurs to squad composition, to show whether any issues arise
        public void OnWarningFlash()
        {
            // The squad summary flashes only while it is actually shown; every slot widget flashes
            // regardless.
            if (squadOpenLast && CIViewBaseBriefingSquadInfo.ins.IsEntered())
            {
                CIViewBaseBriefingSquadInfo.ins.OnWarningFlash();
            }

            for (int i = 0; i < slotInstances.Count; i++)
            {
                slotInstances[i].OnWarningFlash();
            }
        }

        /// <summary>
        /// Looks up the scenario data for the current combat scenario key and autofills the squad
        /// from it, then redraws the widgets, rebuilds the models and clears the selection, since
        /// slot contents may have changed.
        /// </summary>
        private void OnAutofill()
        {
            PhantomBrigade.Data.DataContainerScenario scenarioStats = PhantomBrigade.Data.DataMultiLinker<PhantomBrigade.Data.DataContainerScenario>.GetEntry(Contexts.sharedInstance.persistent.combatScenarioKey.s, true);
            PhantomBrigade.Overworld.OverworldUtility.AutofillPlayerSquad(scenarioStats);

            RedrawSquad();
            RebuildAllUnits();
            OnSlotDeselect();
        }

        /// <summary>
        /// The widths and heights subtracted are the fixed panel sizes around the slots and nav.
        /// For example a width of 1920 leaves 1920−16−348−16−280 = 1260, so 5 expanded slots (1080)
        /// fit; the slots are redrawn only while the view is entered.
        /// </summary>
        public void RefreshScaling(UIRoot root)
        {
            Vector2Int res = UIHelper.GetUIResolution(root);

            slotWidthAvailable = res.x;
            slotWidthAvailable -= 16; // left margin
            slotWidthAvailable -= 348; // left side width
            slotWidthAvailable -= 16; // middle margin
            slotWidthAvailable -= 280; // right side width

            navHeightAvailable = res.y;
            navHeightAvailable -= 164; // header
            navHeightAvailable -= 16; // middle margin
            navHeightAvailable -= 622; // main area
            navHeightAvailable -= 16; // bottom margin

            if (IsEntered())
            {
                RedrawSquad();
            }
        }
    }
}
