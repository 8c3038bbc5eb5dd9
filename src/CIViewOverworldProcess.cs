/*
 * Lists the running overworld actions in a scroll view and shows a detail pane for the one the
 * player picks. Outside code drives the list through OnOverworldEntry, OnActionChanged and
 * OnActionRemoved. These add, refresh or release pooled entry widgets keyed by action ID in
 * entriesByID, resize the background through OnListSizeChange, and enter or exit the view.
 * Clicking an entry goes to OnSelectionRequest, which fills the pane and sets the shared selection
 * state (selected ID, target transform, location hint entity); OnDetailsClosed resets all of it.
 * Each frame, UpdateActive eases the background height and pane position toward the targets those
 * handlers set, and keeps the map location hint on the chosen entity.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Overworld;
using PhantomBrigade.Data;

using System.Text;
using PhantomBrigade.Game;

public class CIViewOverworldProcess : CIView
{
	public static CIViewOverworldProcess ins;

	public CIScrollView scrollView;
	public CIHelperSelectorOverworldAction entryPrefab;
	public UISprite spriteBackground;

	public UIHideable detailHideable;
	public UILabel detailLabelHeader;
	public UILabel detailLabelContext;
	public UILabel detailLabelDesc;
	public CIButton detailButtonLocate;
	public CIButton detailButtonDismiss;
	public List<CIButton> detailButtons;
	public List<UIWidget> detailWidgetsColored;

	public CIButton buttonDevInfo;
	public CIButton buttonFoldout;
	public CIHoverable hoverableFoldout;

	/// <summary>
	/// Base local position of the scroll view; OnListSizeChange moves it down from here by half the
	/// visible list height.
	/// </summary>
	public Vector3 scrollViewPositionBase = new Vector3(184.0f, -156.0f, 0);
	public Vector3 detailPositionBase = new Vector3(376.0f, -156.0f, 0);
	/// <summary>
	/// x is the upper and y the lower clamp for the detail pane's local Y when it follows a
	/// selected entry.
	/// </summary>
	public Vector3 detailHeightLimits = new Vector3(-156.0f, -476.0f, 0);
	/// <summary>
	/// Visible detail buttons are laid out leftward from this point in 64-unit steps.
	/// </summary>
	public Vector3 detailButtonPositionBase = new Vector3(368.0f, -96.0f, 0);

	IGroup<OverworldActionEntity> processGroup;

	/// <summary>
	/// Original colours of detailWidgetsColored, captured in Awake and matched by index.
	/// Recolouring always starts from these, so repeated selections never compound hue changes.
	/// </summary>
	List<Color> detailColorsSource = new List<Color>();
	/// <summary>
	/// Every helper ever created. A helper is free when it is not a value in entriesByID; helpers
	/// are deactivated, never destroyed.
	/// </summary>
	List<CIHelperSelectorOverworldAction> entryPool = new List<CIHelperSelectorOverworldAction>();
	/// <summary>
	/// Action ID to the helper currently showing it. When it becomes empty, OnActionRemoved exits
	/// the view.
	/// </summary>
	Dictionary<int, CIHelperSelectorOverworldAction> entriesByID = new Dictionary<int, CIHelperSelectorOverworldAction>();

	List<EntryAnimationBlock> entryAnimationTransforms = new List<EntryAnimationBlock>();
	/// <summary>
	/// ID whose details are open, or invalidID when the pane is closed. Read by the click toggle
	/// and by the dismiss and locate buttons.
	/// </summary>
	int overworldActionIDSelected = IDUtility.invalidID;
	/// <summary>
	/// Reused builders, cleared at the start of each selection; sbDev is only filled in developer
	/// mode.
	/// </summary>
	StringBuilder sbDesc = new StringBuilder();
	StringBuilder sbDev = new StringBuilder();

	/// <summary>
	/// Easing target for the background sprite's height, set by OnListSizeChange.
	/// </summary>
	float targetBackgroundHeight = 16.0f;

	static bool IsSafe() { return ins != null && Application.isPlaying; }

	protected override void Awake()
	{
		base.Awake();

		// Global instance through which other systems call the On... handlers.
		ins = this;

		// Runs before any selection recolours these widgets, so the source colours stay the
		// authored ones.
		foreach (var widget in detailWidgetsColored)
		{
			detailColorsSource.Add(widget.color);
		}
	}

	protected override void Start()
	{
		base.Start();

		scrollView.ClearEntries(true);

		buttonFoldout.callbackOnClick = new UICallback(ToggleFoldout);
		// Dismiss needs a long click, while locate reacts to a normal click.
		detailButtonDismiss.callbackOnClickLong = new UICallback(OnActionCancellationRequested);
		detailButtonLocate.callbackOnClick = new UICallback(OnActionLocationRequested);
	}

	#region General
	public override void TryEntry()
	{
		// The guard stops a repeated call from re-entering and repositioning the build info view.
		if (entered)
			return;

		base.TryEntry();

		// The build info view is refreshed after each entry, exit and list resize, so it can react
		// to this view's new state.
		CIViewInternalBuildInfo.ins.RefreshPosition();
	}

	public override void TryExit(Action callbackOnComplete = null)
	{
		if (!entered)
			return;

		base.TryExit(callbackOnComplete);

		CIViewInternalBuildInfo.ins.RefreshPosition();
	}

	protected override void UpdateActive()
	{
		UpdateAnimations();

		//Rounding background a bit to avoid effects that need perfect straight line
		float backgroundHeight = spriteBackground.height;
		// Stops easing once the rounded height equals the target, e.g. a target of 16 reached
		// exactly.
		if (backgroundHeight != targetBackgroundHeight)
		{
			spriteBackground.height = Mathf.RoundToInt(UtilityEasing.SmoothOverTime(backgroundHeight, targetBackgroundHeight));
		}

		//Adjust detail position by button height (if available)
		var detailPosition = detailPositionBase;

		// With an entry selected, the pane follows that entry's Y in this view's space. For
		// example, an entry at local y -600 clamps to -476 and one at -100 clamps to -156.
		if (detailTargetUsed)
		{
			var buttonPosition = detailTargetTransform.position;
			var buttonPositionLocal = this.transform.InverseTransformPoint(buttonPosition);
			float detailY = Mathf.Clamp(buttonPositionLocal.y, detailHeightLimits.y, detailHeightLimits.x);
			detailPosition = new Vector3(detailPositionBase.x, detailY, 0.0f);
		}

		var detailInstantPosition = detailHideable.transform.localPosition;

		if (detailInstantPosition != detailPosition)
		{
			detailHideable.transform.localPosition = UtilityEasing.SmoothOverTime(detailInstantPosition, detailPosition);
		}

		// A hint entity that was disabled, destroyed or lost its position closes the pane, which
		// also clears the hint. Otherwise its position is sent again every frame, so the hint
		// follows a moving entity.
		if (locationHintEntity != null)
		{
			if (!locationHintEntity.isEnabled || locationHintEntity.isDestroyed || !locationHintEntity.hasPosition)
			{
				OnDetailsClosed();
			}
			else
			{
				var positionLocal = locationHintEntity.position.v;
				OverworldSceneHelper.ins.OnLocationHint(true, positionLocal);
			}
		}
	}

	protected override void UpdateInactive()
	{
		// Entry slides keep running while the view is inactive, so exit animations can finish.
		UpdateAnimations();
	}

	/// <summary>
	/// Built from the target height, not the current eased one, so callers get the final size.
	/// Example: 3 rows of entryHeight 40 give 3*40+16+48 = 184.
	/// </summary>
	public int GetHeight()
	{
		return Mathf.RoundToInt(targetBackgroundHeight) + 48;
	}

	void UpdateAnimations()
	{
		// Moves queued transforms toward their targets. The loop runs backward so RemoveAt does
		// not skip items. A transform snaps when under about 0.03 units away and is deactivated if
		// marked hide. When the last one finishes, the scroll view is refreshed.
		if (entryAnimationTransforms.Count == 0)
			return;

		for (int i = entryAnimationTransforms.Count - 1; i >= 0; i -= 1)
		{
			var block = entryAnimationTransforms[i];
			var xf = block.transform;

			var p0 = xf.localPosition;
			var p1 = block.positionTarget;
			var d = p0 - p1;

			if (d.sqrMagnitude < 0.001f)
			{
				xf.localPosition = p1;
				entryAnimationTransforms.RemoveAt(i);

				if (block.hide)
				{
					xf.gameObject.SetActive(false);
				}
			}
			else
			{
				xf.localPosition = UtilityEasing.SmoothOverTime(p0, p1);
			}
		}

		if (entryAnimationTransforms.Count == 0)
		{
			scrollView.OnEntryListChanged(false, true, true);
		}
	}
	#endregion

	#region Change reactions
	/// <summary>
	/// Fetches the group on first use. Enters only if at least one action is not destroyed; this
	/// method never exits the view.
	/// </summary>
	public void OnOverworldEntry()
	{
		if (processGroup == null)
		{
			processGroup = Contexts.sharedInstance.overworldAction.GetGroup(OverworldActionMatcher.DataKeyOverworldAction);
		}

		var entities = processGroup.GetEntities();
		bool showUI = false;

		foreach (var entity in entities)
		{
			if (!entity.isDestroyed)
			{
				showUI = true;
				break;
			}
		}

		if (showUI)
		{
			TryEntry();
		}
	}

	/// <summary>
	/// Adds or refreshes one action's entry. The view enters unless it is already entered or the
	/// salvage debriefing view is open.
	/// </summary>
	public void OnActionChanged(int overworldActionID)
	{
		if (!IsEntered() && !CIViewDebriefingSalvage.ins.IsEntered())
		{
			TryEntry();
		}

		var actionEntity = IDUtility.GetOverworldActionEntity(overworldActionID);

		if (actionEntity == null)
			return;

		// An already-listed action only gets its labels and progress refreshed.
		if (entriesByID.ContainsKey(overworldActionID))
		{
			var existingHelper = entriesByID[overworldActionID];
			ConfigureEntry(existingHelper, actionEntity);
			return;
		}

		var data = actionEntity.dataLinkOverworldAction.data;

		// Actions without ui data are never listed.
		if (data.ui == null)
			return;

		CIHelperSelectorOverworldAction newHelper = null;

		// A reused helper's click callback already targets OnSelectionRequest, so only its
		// argument is changed to the new ID.
		foreach (var poolHelper in entryPool)
		{
			if (!entriesByID.ContainsValue(poolHelper))
			{
				newHelper = poolHelper;
				newHelper.gameObject.SetActive(true);
				newHelper.scrollElement.buttonBody.callbackOnClick.argumentInt = overworldActionID;
				break;
			}
		}

		if (newHelper == null)
		{
			// No free helper exists, so a new one is created with its callback bound to this ID
			// and kept in the pool for later reuse.
			newHelper = UIHelper.CreateUIObject(entryPrefab, scrollView.panel.transform);
			newHelper.gameObject.SetActive(true);
			newHelper.scrollElement.buttonBody.callbackOnClick = new UICallback(OnSelectionRequest, overworldActionID);

			entryPool.Add(newHelper);
		}

		// Must come before OnListSizeChange, which counts scrollView.entries to size the
		// background.
		scrollView.entries.Add(newHelper.scrollElement);
		entriesByID.Add(overworldActionID, newHelper);

		OnListSizeChange();

		scrollView.OnEntryListChanged(false, true, true);

		newHelper.gameObject.SetActive(true);
		// Example: action id 12 with key k gives the object name 12_k.
		newHelper.name = string.Format("{0}_{1}", actionEntity.id.id, actionEntity.dataKeyOverworldAction.s);
		newHelper.spriteSelector.gameObject.SetActive(false);

		ConfigureEntry(newHelper, actionEntity);

		// Adding an entry always closes any open detail pane.
		OnDetailsClosed();

		if (!Contexts.sharedInstance.game.isLoadingInProgress)
		{
			var context = newHelper.labelLeftSecondary.text;
			var text = newHelper.labelLeftPrimary.text;
			// Produces "Name (Context): textStart", or "Name: textStart" when the context label is
			// empty. The log is skipped while loading.
			var textFeedMessage = string.IsNullOrEmpty(context) ? (text + ": " + data.ui.textStart) : (text + " (" + context + "): " + data.ui.textStart);
			CIViewOverworldLog.AddMessage(textFeedMessage);
		}
	}

	void OnSelectionRequest(int overworldActionID)
	{
		// Clicking the entry whose pane is open closes it; a missing entity or missing ui data
		// also closes it.
		if (detailHideable.IsVisible() && overworldActionID == overworldActionIDSelected)
		{
			OnDetailsClosed();
			return;
		}

		var actionEntity = IDUtility.GetOverworldActionEntity(overworldActionID);

		if (actionEntity == null)
		{
			OnDetailsClosed();
			return;
		}

		var data = actionEntity.dataLinkOverworldAction.data;

		if (data.ui == null)
		{
			OnDetailsClosed();
			return;
		}

		// An open pane is hidden first and then shown again for the new selection.
		if (detailHideable.IsVisible())
		{
			detailHideable.SetVisible(false, true);
		}

		detailHideable.SetVisible(true);
		overworldActionIDSelected = overworldActionID;
		detailTargetUsed = false;
		detailTargetTransform = null;

		// Only the selected entry shows its selector sprite, and its transform becomes the target
		// the pane follows in UpdateActive.
		foreach (var kvp in entriesByID)
		{
			var sprite = kvp.Value.spriteSelector;
			var activeHelper = kvp.Key == overworldActionID;

			sprite.gameObject.SetActive(activeHelper);

			if (activeHelper)
			{
				detailTargetUsed = true;
				detailTargetTransform = kvp.Value.transform;
			}
		}

		var ownerEntity = IDUtility.GetOverworldActionOwner(actionEntity);
		bool ownerIsBase = ownerEntity != null && ownerEntity == IDUtility.playerBaseOverworld;

		var targetEntity = IDUtility.GetOverworldActionOverworldTarget(actionEntity);
		var contextEntity = data.ui.locationFromTarget ? targetEntity : ownerEntity;
		bool gameStateIsOverworld = IDUtility.IsGameState("overworld");

		// Dismiss appears only for actions owned by the player base that allow cancellation.
		// Locate appears only in the overworld state, for a context entity the player knows.
		detailButtonDismiss.gameObject.SetActive(ownerIsBase && data.cancellationAllowed);
		detailButtonLocate.gameObject.SetActive(gameStateIsOverworld && contextEntity != null && contextEntity.isPlayerKnown);

		int buttonOffset = 0;

		// Active buttons are packed right to left: the first at x 368, the second at 304, and so
		// on.
		for (int i = 0; i < detailButtons.Count; i++)
		{
			var button = detailButtons[i];

			if (button.gameObject.activeSelf)
			{
				var position = detailButtonPositionBase + Vector3.left * (64.0f * buttonOffset);
				button.transform.localPosition = position;
				buttonOffset += 1;
			}
		}

		// Each widget keeps its own saturation, brightness and alpha but takes the action colour's
		// hue.
		var colorHSB = new HSBColor(data.ui.color);

		for (int i = 0; i < detailWidgetsColored.Count; i++)
		{
			var widget = detailWidgetsColored[i];
			var colorSource = detailColorsSource[i];
			var hsb = new HSBColor(colorSource);
			hsb.h = colorHSB.h;
			var color = UtilityColor.WithAlpha(hsb.ToColor(), widget.alpha);
			widget.color = color;
		}

		locationHintEntity = null;

		// Chosen from the same owner-or-target rule as contextEntity; UpdateActive pushes the hint
		// to the scene while it is set.
		if (IDUtility.IsGameState("overworld"))
		{
			var locationSourceEntity = data.ui.locationFromTarget ? IDUtility.GetOverworldActionOverworldTarget(actionEntity) : IDUtility.GetOverworldActionOwner(actionEntity);

			if (locationSourceEntity != null && locationSourceEntity.hasPosition && locationSourceEntity.isPlayerKnown)
			{
				locationHintEntity = locationSourceEntity;
			}
		}

		sbDesc.Clear();
		bool devMode = DataShortcuts.debug.developerMode;

		if (devMode)
		{
			sbDev.Clear();
		}

		if (devMode)
		{
			sbDev.Append("[aa]Key:[ff]\n");
			sbDev.Append(actionEntity.dataKeyOverworldAction.s);
		}

		// The displayed duration is divided by workshop_speed, clamped to at least 1. Example:
		// duration 10 at speed 2 shows 5, and at speed 0.5 still shows 10.
		if (actionEntity.hasDuration && data.time != null)
		{
			if (sbDesc.Length > 0)
			{
				sbDesc.Append("\n\n");
			}

			float duration = actionEntity.duration.f;
			float workshopSpeed = BasePartUtility.GetBaseStat("workshop_speed");
			workshopSpeed = Mathf.Max(1.0f, workshopSpeed);
			duration = duration / workshopSpeed;

			sbDesc.Append("[aa]" + Txt.Get("ui_overworld", "actions_description_duration") + "[ff]\n");
			sbDesc.Append(OverworldTimeUtility.GetReadableTime(duration));

			if (devMode)
			{
				sbDev.Append("\n\n[aa]Duration:[ff]\n");
				sbDev.Append(duration.ToString("0.##"));
			}
		}

		string textDescription = data.ui.textDesc;

		// For workshop projects, the variant names and project description replace textDesc. If
		// neither yields text, a fixed unknown-project line is shown.
		if (actionEntity.hasPayloadWorkshopProject)
		{
			var workshopProjectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(actionEntity.payloadWorkshopProject.projectKey, false);

			if (workshopProjectData != null)
			{
				var variantPrimary = workshopProjectData.GetVariantPrimary(actionEntity.payloadWorkshopProject.variantPrimaryKey);
				var variantSecondary = workshopProjectData.GetVariantSecondary(actionEntity.payloadWorkshopProject.variantSecondaryKey);
				string variants = string.Empty;

				if (variantPrimary != null)
				{
					variants = variantPrimary.textName;

					if (variantSecondary != null)
					{
						// Primary and secondary variant names are joined with a dash; if only one
						// exists, it is used alone.
						variants = variants + " — " + variantSecondary.textName;
					}
				}
				else if (variantSecondary != null)
				{
					variants = variantSecondary.textName;
				}

				if (!string.IsNullOrEmpty(variants))
				{
					if (sbDesc.Length > 0)
					{
						sbDesc.Append("\n\n");
					}

					sbDesc.Append("[aa]" + Txt.Get("ui_overworld", "actions_description_variant") + "[ff]\n");
					sbDesc.Append(variants);
				}

				var description = WorkshopUtility.GetProjectDescription(workshopProjectData);

				if (!string.IsNullOrEmpty(description))
				{
					if (sbDesc.Length > 0)
					{
						sbDesc.Append("\n\n");
					}

					sbDesc.Append(description);
				}
			}

			if (sbDesc.Length == 0)
			{
				sbDesc.Append(Txt.Get("ui_overworld", "actions_description_unknown_project"));
			}
		}
		else if (!string.IsNullOrEmpty(textDescription))
		{
			if (sbDesc.Length > 0)
			{
				sbDesc.Append("\n\n");
			}

			sbDesc.Append("[aa]");
			sbDesc.Append(textDescription);
			sbDesc.Append("[ff]");
		}

		// The developer tooltip adds owner and target names, taken from province or blueprint data
		// or shown as a dash, plus each entity's log ID.
		if (devMode)
		{
			if (ownerEntity != null)
			{
				sbDev.Append("\n\n[aa]Owner:[ff]\n");
				string ownerName = null;

				if (ownerEntity.hasDataKeyOverworldProvince)
				{
					var province = ownerEntity.dataLinkOverworldProvince.data;
					ownerName = province.textName;
				}
				else if (ownerEntity.hasDataKeyOverworldEntityBlueprint)
				{
					var blueprint = ownerEntity.dataLinkOverworldEntityBlueprint.data;
					ownerName = blueprint.textNameProcessed != null ? blueprint.textNameProcessed.s : string.Empty;
				}
				else
				{
					ownerName = "—";
				}

				ownerName = ownerName + " [aa]" + IDUtility.ToLog(ownerEntity);
				sbDev.Append(ownerName);
			}

			if (targetEntity != null)
			{
				sbDev.Append("\n\n[aa]Target:[ff]\n");
				string targetName = null;

				if (targetEntity.hasDataKeyOverworldProvince)
				{
					var province = targetEntity.dataLinkOverworldProvince.data;
					targetName = province.textName;
				}
				else if (targetEntity.hasDataKeyOverworldEntityBlueprint)
				{
					var blueprint = targetEntity.dataLinkOverworldEntityBlueprint.data;
					targetName = blueprint.textNameProcessed != null ? blueprint.textNameProcessed.s : string.Empty;
				}
				else
				{
					targetName = "—";
				}

				targetName = targetName + " [aa]" + IDUtility.ToLog(targetEntity);
				sbDev.Append(targetName);
			}
		}

		detailLabelDesc.text = sbDesc.ToString();
		buttonDevInfo.gameObject.SetActive(devMode);

		if (devMode)
		{
			buttonDevInfo.tooltipContent = sbDev.ToString();
		}
	}

	/// <summary>
	/// Shared reset used by selection toggles, list changes, cancellation, the foldout and stale
	/// hints. The map hint is switched off only in the overworld game state.
	/// </summary>
	public void OnDetailsClosed()
	{
		detailTargetUsed = false;
		detailTargetTransform = null;
		locationHintEntity = null;

		detailHideable.SetVisible(false);
		overworldActionIDSelected = IDUtility.invalidID;

		if (IDUtility.IsGameState("overworld"))
		{
			OverworldSceneHelper.ins.OnLocationHint(false, Vector3.zero);
		}

		foreach (var kvp in entriesByID)
		{
			var helper = kvp.Value;
			helper.spriteSelector.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Closes details first, then ignores IDs that are not listed. Otherwise it unregisters and
	/// resizes the list, logs the end or cancel text with a matching sound unless loading, releases
	/// the helper back to the pool, and exits after the last entry.
	/// </summary>
	public void OnActionRemoved(int overworldActionID)
	{
		OnDetailsClosed();

		if (!entriesByID.ContainsKey(overworldActionID))
			return;

		var helper = entriesByID[overworldActionID];

		entriesByID.Remove(overworldActionID);

		scrollView.entries.Remove(helper.scrollElement);

		OnListSizeChange();

		scrollView.OnEntryListChanged(false, true, true);

		if (!Contexts.sharedInstance.game.isLoadingInProgress)
		{
			var actionEntity = IDUtility.GetOverworldActionEntity(overworldActionID);
			var actionData = actionEntity.dataLinkOverworldAction.data;

			if (actionData.ui != null)
			{
				var context = helper.labelLeftSecondary.text;
				var text = helper.labelLeftPrimary.text;
				// isCompleted picks between the end text and the cancel text, and also between the
				// two sounds below.
				var result = actionEntity.isCompleted ? actionData.ui.textEnd : actionData.ui.textCancel;
				var textFeedMessage = string.IsNullOrEmpty(context) ? (text + ": " + result) : (text + " (" + context + "): " + result);
				CIViewOverworldLog.AddMessage(textFeedMessage);

				if (actionEntity.isCompleted)
				{
					AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapActionComplete);
				}
				else
				{
					AudioUtility.CreateAudioEvent("ui_cancel");
				}
			}
		}

		// Shifted 400 units right, then deactivated; the helper stays in entryPool for reuse.
		helper.transform.localPosition = helper.transform.localPosition + Vector3.right * 400.0f;
		helper.gameObject.SetActive(false);

		if (entriesByID.Count == 0)
		{
			TryExit();
		}
	}

	/// <summary>
	/// Works only on the selected action, and only when the player base owns it. It just sets the
	/// cancelled flag and closes details; the entry stays listed until OnActionRemoved runs for
	/// that ID.
	/// </summary>
	public void OnActionCancellationRequested()
	{
		if (!entriesByID.ContainsKey(overworldActionIDSelected))
			return;

		var actionEntity = IDUtility.GetOverworldActionEntity(overworldActionIDSelected);
		var ownerEntity = IDUtility.GetOverworldActionOwner(actionEntity);

		if (ownerEntity == null || ownerEntity != IDUtility.playerBaseOverworld)
		{
			Debug.LogWarning("Cancelling actions not owned by player base is not supported");
			return;
		}

		actionEntity.isCancelled = true;

		OnDetailsClosed();
	}

	/// <summary>
	/// Uses the same owner-or-target choice as the detail pane; it centres the camera on that
	/// entity and makes it the selected overworld entity.
	/// </summary>
	public void OnActionLocationRequested()
	{
		if (!entriesByID.ContainsKey(overworldActionIDSelected))
			return;

		var actionEntity = IDUtility.GetOverworldActionEntity(overworldActionIDSelected);
		var data = actionEntity.dataLinkOverworldAction.data;

		if (data.ui == null)
			return;

		var contextEntity = data.ui.locationFromTarget ? IDUtility.GetOverworldActionOverworldTarget(actionEntity) : IDUtility.GetOverworldActionOwner(actionEntity);

		if (contextEntity == null || !contextEntity.hasPosition)
			return;

		var contextOverworld = Contexts.sharedInstance.overworld;

		GameCameraSystem.SetTargetOverworldEntity(contextEntity.id.id);
		contextOverworld.ReplaceSelectedEntity(contextEntity.id.id);
	}
	#endregion

	#region Entry configuration
	/// <summary>
	/// Sets an entry's colour, labels, hover audio and progress from the action. Actions with no
	/// data or no ui data are left unchanged.
	/// </summary>
	void ConfigureEntry(CIHelperSelectorOverworldAction helper, OverworldActionEntity action)
	{
		var data = action.dataLinkOverworldAction.data;

		if (data == null || data.ui == null)
			return;

		// Hover sounds fall back to fixed event names when the data leaves them empty.
		if (data.audio != null)
		{
			var audioMouse = helper.scrollElement.buttonBody.audio;
			audioMouse.enabled = true;
			audioMouse.onHoverStart.enabled = true;
			audioMouse.onHoverEnd.enabled = true;

			if (!string.IsNullOrEmpty(data.audio.onHoverStart))
				audioMouse.onHoverStart.eventName = data.audio.onHoverStart;
			else
				audioMouse.onHoverStart.eventName = "ui_unit_action_hover_on";

			if (!string.IsNullOrEmpty(data.audio.onHoverEnd))
				audioMouse.onHoverEnd.eventName = data.audio.onHoverEnd;
			else
				audioMouse.onHoverEnd.eventName = "ui_unit_action_hover_off";
		}

		string textName = data.ui.textName;
		string textContext = string.Empty;

		var overworldTargetEntity = IDUtility.GetOverworldActionOverworldTarget(action);
		var persistentTargetEntity = IDUtility.GetOverworldActionPersistentTarget(action);

		// Context text comes, in order of priority, from ui.textContext, the overworld target's
		// name, or the persistent target's unit or pilot identification; otherwise it stays empty.
		if (!string.IsNullOrEmpty(data.ui.textContext))
		{
			textContext = data.ui.textContext;
		}
		else if (overworldTargetEntity != null)
		{
			if (overworldTargetEntity.hasDataKeyOverworldProvince)
			{
				var province = overworldTargetEntity.dataLinkOverworldProvince.data;
				textContext = province.textName;
			}
			else if (overworldTargetEntity.hasDataKeyOverworldEntityBlueprint)
			{
				var blueprint = overworldTargetEntity.dataLinkOverworldEntityBlueprint.data;
				textContext = blueprint.textNameProcessed != null ? blueprint.textNameProcessed.s : string.Empty;
			}
			else
			{
				textContext = Txt.Get("ui_overworld", "actions_name_unknown");
			}
		}
		else if (persistentTargetEntity != null)
		{
			if (persistentTargetEntity.isUnitTag)
			{
				textContext = TextUtility.GetUnitIdentificationText(persistentTargetEntity);
			}
			else if (persistentTargetEntity.isPilotTag)
			{
				TextUtility.GetPilotIdentificationText(persistentTargetEntity, out string titleSurname, out string titleFull);
				textContext = titleSurname;
			}
			else
			{
				textContext = Txt.Get("ui_overworld", "actions_name_unknown");
			}
		}

		// Workshop projects override both the name and the context, which becomes the workshop
		// label followed by any variant names.
		if (action.hasPayloadWorkshopProject)
		{
			var workshopProjectData = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(action.payloadWorkshopProject.projectKey, false);

			if (workshopProjectData != null)
			{
				var variantPrimary = workshopProjectData.GetVariantPrimary(action.payloadWorkshopProject.variantPrimaryKey);
				var variantSecondary = workshopProjectData.GetVariantSecondary(action.payloadWorkshopProject.variantSecondaryKey);
				textName = WorkshopUtility.GetProjectName(workshopProjectData);
				string variants = string.Empty;
				if (variantPrimary != null)
				{
					variants = variantPrimary.textName;

					if (variantSecondary != null)
					{
						variants = variants + " — " + variantSecondary.textName;
					}
				}
				else if (variantSecondary != null)
				{
					variants = variantSecondary.textName;
				}

				if (string.IsNullOrEmpty(variants))
				{
					textContext = Txt.Get("ui_overworld", "actions_name_workshop");
				}
				else
				{
					textContext = Txt.Get("ui_overworld", "actions_name_workshop") + "[aa] / " + variants;
				}
			}
		}

		helper.spriteBackgroundColor.color = UtilityColor.WithAlpha(data.ui.color, helper.spriteBackgroundColor.alpha);
		helper.labelLeftPrimary.text = textName;
		helper.labelLeftSecondary.text = textContext;
		// The context label uses a colour 66% of the way from white to the action colour, fully
		// opaque.
		helper.labelLeftSecondary.color = UtilityColor.WithAlpha(Color.Lerp(Color.white, data.ui.color, 0.66f), 1.0f);

		bool useTimeProgress = data.time != null;

		helper.holderTime.SetActive(useTimeProgress);

		if (useTimeProgress)
		{
			float progress = action.hasProgress ? action.progress.f : 0.0f;
			float duration = action.hasDuration ? action.duration.f : 0.0f;
			float startTime = action.startTime.f;
			// Example: duration 100, progress 0.25 and workshop speed 2 give 100*0.75/2 = 37.5
			// remaining, with the label showing 25%. Inactive actions show a paused text instead
			// of time.
			float durationRemaining = duration * (1.0f - progress);
			float workshopSpeed = BasePartUtility.GetBaseStat("workshop_speed");
			workshopSpeed = Mathf.Max(1.0f, workshopSpeed);
			durationRemaining = durationRemaining / workshopSpeed;
			string primary = string.Format("{0}[aa]%", Mathf.RoundToInt(progress * 100));
			string secondary = action.isActive ? OverworldTimeUtility.GetReadableTime(durationRemaining) : Txt.Get("ui_overworld", "actions_time_paused");
			helper.spriteProgressFill.fillAmount = progress;
			helper.labelRightPrimary.text = primary;
			helper.labelRightSecondary.text = secondary;
		}
	}
	#endregion

	#region Utilities
	/// <summary>
	/// Flips the foldout override; folding closes any open detail pane.
	/// </summary>
	void ToggleFoldout()
	{
		hoverableFoldout.statusOverrideValue = !hoverableFoldout.statusOverrideValue;

		if (hoverableFoldout.statusOverrideValue && detailHideable.IsVisible())
		{
			OnDetailsClosed();
		}
	}

	/// <summary>
	/// Visible rows are clamped to 1..6. For example, 9 entries give 6 rows and 0 entries give 1.
	/// The background target becomes rows*entryHeight+16, and the scroll view is moved down by half
	/// the rows' height. Layout work runs only when the row count changes, but the build info view
	/// is always refreshed.
	/// </summary>
	void OnListSizeChange()
	{
		int listSizeTarget = Mathf.Clamp(scrollView.entries.Count, 1, 6);

		if (listSizeTarget != listSizeLast)
		{
			listSizeLast = listSizeTarget;
			targetBackgroundHeight = listSizeTarget * scrollView.entryHeight + 16.0f;

			scrollView.transform.localPosition = scrollViewPositionBase - Vector3.up * (listSizeTarget * scrollView.entryHeight * 0.5f);

			scrollView.cells = listSizeTarget;
			scrollView.UpdatePanel();
		}

		CIViewInternalBuildInfo.ins.RefreshPosition();
	}

	/// <summary>
	/// Starts at 0, which is outside 1..6, so the first OnListSizeChange always applies its layout.
	/// </summary>
	int listSizeLast;
	bool detailTargetUsed;
	Transform detailTargetTransform;

	/// <summary>
	/// Entity whose position the map hint follows; set in OnSelectionRequest and cleared by
	/// OnDetailsClosed.
	/// </summary>
	OverworldEntity locationHintEntity;
	#endregion

	#region Data structures

	/// <summary>
	/// A transform easing toward positionTarget; hide deactivates it when it arrives.
	/// </summary>
	struct EntryAnimationBlock
	{
		public bool hide;
		public Transform transform;
		public Vector3 positionTarget;
	}
	#endregion
}
