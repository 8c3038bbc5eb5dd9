/*
 * Shows the player's overworld roster: a grid of unit bars with tooltips and repair state, the
 * repair-resource bar, the pilot count, warning panels and the repair and pilot resupply buttons.
 * External callers push changes in through the On... methods, which store the latest counts and
 * availability in the ...Last fields and then call RefreshVisibilities to redraw the warnings and
 * resupply panels from them. OnUnitListChange rebuilds the unit widgets from pools and maps each
 * persistent unit ID to its widget. Later per-unit calls look that widget up, so they do nothing
 * until the list has been built. The resupply buttons pause the overworld simulation, ask for
 * confirmation, and start the matching overworld action only if it is still available.
 */
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using UnityEngine;

public class CIViewOverworldRoster : CIView
{
	/// <summary>
	/// Single instance, assigned in Awake so other systems can push updates into this view.
	/// </summary>
	public static CIViewOverworldRoster ins;

	public GameObject featureHolder;

	/// <summary>
	/// Both gradients are sampled by the unit's normalized effective HP, so a unit's colour moves
	/// along them as it is damaged or repaired.
	/// </summary>
	public Gradient unitGradientForeground;
	public Gradient unitGradientBackground;

	public GameObject holderActiveUnits;
	public GameObject holderWarningUnits;
	public GameObject holderWarningPilots;
	public GameObject holderWarningResupply;

	// Resources

	public CIBar resourceBar;
	public UITexture resourceStateTexture;
	/// <summary>
	/// Scales the current resource value into a vertical UV offset of the resource state texture,
	/// e.g. a value of 40 gives an offset of 2.
	/// </summary>
	public float resourceDeltaTextureMultiplier = 0.05f;
	/// <summary>
	/// Scales a unit's normalized effective HP into the UV offset of that unit's repair transfer
	/// texture.
	/// </summary>
	public float repairDeltaTextureMultiplier = 1f;

	// Pilots

	public GameObject pilotHolder;
	public CIButton pilotButton;
	public UILabel pilotCountLabel;

	// Resupply

	public UIHideable resupplyHintHideable;
	public UIHideable resupplyHideable;
	public UIWidget resupplyHeader;
	public CIButton resupplyButtonPilots;
	public CIButton resupplyButtonEmergency;
	public CIButton resupplyButtonRepair;

	// Units

	public Transform unitHeaderHolder;
	public UILabel unitHeaderLabelLevel;
	public UILabel unitHeaderLabelThreat;
	public Transform unitHolder;
	/// <summary>
	/// Grid layout: a unit at index i is placed at unitOffsetBase plus (i % unitGridSizeHorizontal
	/// * unitOffsetHorizontal, i / unitGridSizeHorizontal * unitOffsetVertical), using integer
	/// division for the row.
	/// </summary>
	public Vector3 unitOffsetBase;
	public int unitOffsetHorizontal = 64;
	public int unitOffsetVertical = 64;
	/// <summary>
	/// Number of columns in the unit grid. The position and header height maths divide by it, so it
	/// must not be zero.
	/// </summary>
	public int unitGridSizeHorizontal = 3;
	public CIHelperOverworldRosterUnit unitPrefab;
	public Vector3 unitFrameOffset;
	public UISprite unitFramePrefab;

	/// <summary>
	/// Widgets are reused across rebuilds instead of being destroyed. Entries left over after a
	/// rebuild are hidden, not removed.
	/// </summary>
	private List<CIHelperOverworldRosterUnit> unitPool = new List<CIHelperOverworldRosterUnit>();
	/// <summary>
	/// Maps each persistent unit ID to the widget built for it in the latest OnUnitListChange. It
	/// is cleared on every rebuild, so IDs of units that have gone stop resolving.
	/// </summary>
	private Dictionary<int, CIHelperOverworldRosterUnit> unitInstances = new Dictionary<int, CIHelperOverworldRosterUnit>();
	private List<UISprite> unitFramePool = new List<UISprite>();

	/// <summary>
	/// Previous value passed to OnRepairResourceValueChange, used to tell whether the resource rose
	/// or fell.
	/// </summary>
	private float resourceValueReceivedLast = 0f;
	private float resourceValueEvaluatedLast = 0f;
	private int resourceStateLast = -1;

	/// <summary>
	/// Shared buffer for building tooltip text. It is cleared before each unit's tooltip.
	/// </summary>
	private StringBuilder sb = new StringBuilder();

	private float repairJuiceCurrentLast = 0f;
	/// <summary>
	/// These start at -1 and false, so RefreshVisibilities shows both the unit and pilot warnings
	/// until real counts arrive.
	/// </summary>
	private int pilotCountLast = -1;
	private int unitCountCombatReadyLast = -1;
	private bool resupplyAvailableLast = false;
	private static bool IsSafe () => ins != null && Application.isPlaying;

	protected override void Awake ()
	{
		base.Awake();
		ins = this;
		// Removes any children already placed under the holder before the pool fills it.
		unitHolder.ClearChildren();
	}

	protected override void Start ()
	{
		base.Start();
		resupplyButtonPilots.callbackOnClick = new UICallback(TryResupplyPilot);
		resupplyButtonRepair.callbackOnClick = new UICallback(TryResupplyRepair);
	}

	public override void TryEntry ()
	{
		// Stops the base entry logic from running again while the view is already entered.
		if (entered) { return; }
		base.TryEntry();
	}

	/// <summary>
	/// Rebuilds every unit widget and slot frame from the persistent entities linked to the player
	/// base, then updates the header and warnings. Entries that are null, lack the unit tag, or are
	/// destroyed or wrecked are skipped, and skipped entries do not take a grid slot.
	/// </summary>
	public void OnUnitListChange ()
	{
		var contextPersistent = Contexts.sharedInstance.persistent;
		int parentID = IDUtility.playerBasePersistent.id.id;
		var personnelPersistent = contextPersistent.GetEntitiesWithEntityLinkPersistentParent(parentID);
		int playerBaseUnitSlots = BasePartUtility.GetBaseStatAsInt("unit_slots");
		List<string> socketIDs = DataHelperUnitEquipment.GetSockets();

		unitInstances.Clear();
		// The pool helpers must run in this order: Prepare, one GetInstanceFromPool per shown
		// item, then HideUnusedPoolInstances with the final count.
		UIHelper.PrepareForPoolIteration(ref unitPool, out int count, out int sibling, out int countTotal);

		int indexUnit = 0;
		int indexUnitCombatReady = 0;

		foreach (var unitPersistent in personnelPersistent)
		{
			if (unitPersistent == null || !unitPersistent.isUnitTag || unitPersistent.isDestroyed || unitPersistent.isWrecked)
				continue;

			int unitPersistentID = unitPersistent.id.id;
			var pool = UIHelper.GetInstanceFromPool(unitPool, unitPrefab, unitHolder, count, ref sibling, ref countTotal);
			// Add throws if the same persistent ID appears twice in one rebuild.
			unitInstances.Add(unitPersistentID, pool);
			pool.gameObject.name = unitPersistent.ToLog();
			// Example with 3 columns and 64 pixel spacing: the fifth unit (index 4) sits in column
			// 1 and row 1, offset (64, 64) from unitOffsetBase.
			pool.transform.localPosition = unitOffsetBase + new Vector3(indexUnit % unitGridSizeHorizontal * unitOffsetHorizontal, indexUnit / unitGridSizeHorizontal * unitOffsetVertical, 0f);
			pool.bar.callbackOnClick = new UICallback(OnUnitClick, unitPersistentID);

			string unitPersistentIDLabel = unitPersistentID.ToString();
			string unitName = TextUtility.GetUnitIdentificationText(unitPersistent).ToUpperInvariant();
			unitName = !string.IsNullOrWhiteSpace(unitName) ? unitName : "Unnamed";
			DataHelperStats.GetEquipmentUIData
			(
				unitPersistent,
				out bool hasTrackSheet,
				out string trackName,
				out string trackSpriteName,
				out bool hasBody,
				out string bodyName,
				out string bodySpriteName
			);

			string equipmentTooltipLine1 = null;
			string equipmentTooltipLine2 = null;
			// Picks the equipment lines by which parts exist. With body and track sheet both
			// present, it joins their names and shows both sprites, with the track sprite dimmed.
			// With only one present, it shows that one. With neither, both lines stay empty and
			// the equipment section is left out below.
			if (hasBody)
			{
				if (hasTrackSheet)
				{
					equipmentTooltipLine1 = $"{bodyName} {Txt.Get("ui_overworld", "roster_unit_tooltip6_join")} {trackName}";
					equipmentTooltipLine2 = "[sp=" + bodySpriteName + "] [aa][sp=" + trackSpriteName + "][ff]";
				}
				else
				{
					equipmentTooltipLine1 = bodyName;
					equipmentTooltipLine2 = "[sp=" + bodySpriteName + "]";
				}
			}
			else if (hasTrackSheet)
			{
				equipmentTooltipLine1 = trackName;
				equipmentTooltipLine2 = "[sp=" + trackSpriteName + "]";
			}
			else
			{
				equipmentTooltipLine1 = string.Empty;
				equipmentTooltipLine2 = string.Empty;
			}

			// Unit values

			float threat = DataHelperStats.GetAverageUnitLevel(unitPersistent, true);
			// Threat score grows linearly with average level. For example, level 4 gives 20 * (1 +
			// 1) = 40.
			float unitScore = 20f * (1f + 0.25f * threat);
			// A unit counts as combat ready unless it carries issues whose severity is 2 or higher
			// and whose key list is not empty.
			bool unitCombatReady = !unitPersistent.isWrecked && (!unitPersistent.hasUnitIssues || unitPersistent.unitIssues.keys.Count == 0 || unitPersistent.unitIssues.severity < 2);

			// Tooltip

			string unitTooltipLevel = Txt.Get("ui_overworld", "roster_unit_tooltip1_level");
			string unitTooltipThreat = Txt.Get("ui_overworld", "roster_unit_tooltip2_threat");
			string unitTooltipReady = Txt.Get("ui_overworld", unitCombatReady ? "roster_unit_tooltip3_ready_yes" : "roster_unit_tooltip3_ready_no");
			string unitTooltipIssues = null;
			string unitTooltipEquipmentHeader = Txt.Get("ui_overworld", "roster_unit_tooltip5_equipment");

			sb.Clear();

			// A damage warning block is put at the top of the tooltip only while repair status
			// reports less than full effective HP.
			if (unitPersistent.hasRepairStatus && unitPersistent.repairStatus.ehpNormalized < 1f)
			{
				sb.Append("[ffccaa]");
				sb.Append("[sp=icon_warning_small]");
                sb.Append("\n\n");
				
				string tooltipRepairWarningHeader = Txt.Get("ui_overworld", "roster_unit_damaged_header");
				sb.Append(tooltipRepairWarningHeader);

				sb.Append("\n[aa]");
				
				string unitTooltipRepairWarning = Txt.Get("ui_overworld", "roster_unit_damaged_text");
				sb.Append(unitTooltipRepairWarning);

				sb.Append("\n\n[ff][-]");
			}

			sb.Append("[aa]");
            sb.Append(unitTooltipLevel);
			sb.Append(": [ff]");
			sb.Append(threat.ToString("0.#"));

			sb.Append("\n[aa]");
            sb.Append(unitTooltipThreat);
			sb.Append(": [ff]");
			sb.Append(Mathf.RoundToInt(unitScore));

			sb.Append("\n");
            sb.Append(unitTooltipReady);

			// Severity 1 adds a warning line and severity 2 or more adds a critical line. Both
			// show how many issue keys there are.
			if (unitPersistent.hasUnitIssues && unitPersistent.unitIssues.severity >= 1)
			{
				sb.Append("\n");

				UnitIssues unitIssues = unitPersistent.unitIssues;
				if (unitIssues.severity >= 2)
				{
					unitTooltipIssues = Txt.Get("ui_overworld", "roster_unit_tooltip4_issues_critical");
				}
				else
				{
					unitTooltipIssues = Txt.Get("ui_overworld", "roster_unit_tooltip4_issues_warning");
				}
				sb.Append(unitTooltipIssues);

				sb.Append(": ");
				sb.Append(unitIssues.keys.Count);
			}

			if (!string.IsNullOrEmpty(equipmentTooltipLine1))
			{
				sb.Append("\n\n[aa]");
                sb.Append(unitTooltipEquipmentHeader);
				sb.Append("[ff]\n");
                sb.Append(equipmentTooltipLine1);
				if (!string.IsNullOrEmpty(equipmentTooltipLine2))
				{
					sb.Append("\n\n");
				    sb.Append(equipmentTooltipLine2);
				}
			}

			pool.bar.tooltipHeader = unitName;
			pool.bar.tooltipContent = sb.ToString();

			// Colours, bar value and repair indicators are applied right away, using the same
			// paths later calls take, so a rebuilt widget needs no separate update.
			OnUnitStateChange(unitPersistentID);
			OnUnitRepairStatusChange(unitPersistentID, unitPersistent.hasRepairStatus, unitPersistent.hasRepairStatus && unitPersistent.repairStatus.paused);

			indexUnit += 1;
			if (unitCombatReady)
			{
				indexUnitCombatReady += 1;
			}
		}

		UIHelper.HideUnusedPoolInstances(unitPool, countTotal);

		UIHelper.PrepareForPoolIteration(ref unitFramePool, out count, out sibling, out countTotal);

		// One frame is drawn per base unit slot, whatever the unit count, on the same grid shifted
		// by unitFrameOffset. Empty slots therefore still show a frame.
		for (int indexFrame = 0; indexFrame < playerBaseUnitSlots; indexFrame++)
		{
			var pool = UIHelper.GetInstanceFromPool(unitFramePool, unitFramePrefab, unitHolder, count, ref sibling, ref countTotal);
			pool.transform.localPosition = unitFrameOffset + unitOffsetBase + new Vector3(indexFrame % unitGridSizeHorizontal * unitOffsetHorizontal, indexFrame / unitGridSizeHorizontal * unitOffsetVertical, 0f);
		}

		UIHelper.HideUnusedPoolInstances(unitFramePool, countTotal);
		// Runs after both pools have changed, so it sees the current set of widgets.
		RefreshColliderList();

		float unitHeaderOffsetHeight = 16f;
		if (indexUnit > 0)
		{
			// Puts the header above the highest occupied row. For example, with 4 units in 3
			// columns: 16 + 72 + (3 / 3) * 64 = 152. With 1 to 3 units it is 88, and with none it
			// stays 16.
			unitHeaderOffsetHeight += 72f + (indexUnit - 1) / unitGridSizeHorizontal * unitOffsetVertical;
		}
		unitHeaderHolder.transform.localPosition = new Vector3(16f, unitHeaderOffsetHeight, 0f);

		PlayerCombatStats playerCombatStats = contextPersistent.hasPlayerCombatStats ? contextPersistent.playerCombatStats : null;
		// Without combat stats or units, the header labels keep their previous text.
		if (playerCombatStats != null && indexUnit > 0)
		{
			string unitTotalThreatText = $"{Mathf.RoundToInt(playerCombatStats.unitThreat)} ({indexUnit})";
			unitHeaderLabelLevel.text = playerCombatStats.unitTopLevel.ToString("0.#");
			unitHeaderLabelThreat.text = unitTotalThreatText;
		}

		// Only combat-ready units count toward the unit warning. The total unit count does not.
		unitCountCombatReadyLast = indexUnitCombatReady;
		RefreshVisibilities();
	}

	/// <summary>
	/// Toggles pause on a unit that has repair status and keeps its current repair progress. Units
	/// without repair status ignore the click.
	/// </summary>
	void OnUnitClick (int persistentID)
	{
		Debug.LogWarning($"Clicked unit {persistentID}");
		PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(persistentID);

		if (unitPersistent == null)
			return;
		
		if (unitPersistent.hasRepairStatus)
		{
			float resupplyProgress = unitPersistent.repairStatus.ehpNormalized;
			bool pause = !unitPersistent.repairStatus.paused;
			unitPersistent.ReplaceRepairStatus(pause, resupplyProgress);
			AudioUtility.CreateAudioEvent(pause ? AudioEventUIOverworld.UIMapRepairPause : AudioEventUIOverworld.UIMapRepairResume);
		}
	}

	/// <summary>
	/// Updates one unit's bar, colours and repair texture offset. It does nothing for IDs that are
	/// missing from the current widget map or no longer valid units. Repair status progress is used
	/// when present, and effective HP otherwise.
	/// </summary>
	public void OnUnitStateChange (int id)
	{
		if (!unitInstances.ContainsKey(id))
			return;

		PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(id);

		if (unitPersistent == null || !unitPersistent.isUnitTag || unitPersistent.isDestroyed || unitPersistent.isWrecked)
			return;
		
		var uiInstance = unitInstances[id];
		float ehp = 1f;

		if (unitPersistent.hasRepairStatus)
		{
			ehp = unitPersistent.repairStatus.ehpNormalized;
		}
		else
		{
			DataHelperStats.GetUnitEHP(unitPersistent, out var _, out var _, out ehp, out var _);
		}

		uiInstance.bar.valueLimit = 100f;
		// The bar is fixed at 0 to 100, so a value of 0.35 shows as 35.
		uiInstance.bar.valueRaw = Mathf.Clamp01(ehp) * 100f;

		var colorForeground = unitGradientForeground.Evaluate(ehp);
		foreach (var widget in uiInstance.widgetsForeground)
		{
			// Only the hue comes from the gradient. Each widget keeps its own alpha.
			widget.color = colorForeground.WithAlpha(widget.alpha);
		}

		var colorBackground = unitGradientBackground.Evaluate(ehp);
		foreach (var widget in uiInstance.widgetsBackground)
		{
			widget.color = colorBackground.WithAlpha(widget.alpha);
        }

		float offsetSigned = ehp * repairDeltaTextureMultiplier;
		var rectRepair = uiInstance.textureRepairTransfer.uvRect;
		uiInstance.textureRepairTransfer.uvRect = new Rect(rectRepair.x, offsetSigned, rectRepair.width, rectRepair.height);
	}

	/// <summary>
	/// The transfer texture shows while repair is running and the paused sprite shows while it is
	/// paused. Without repair status, both are hidden.
	/// </summary>
	public void OnUnitRepairStatusChange (int id, bool repaired, bool repairPaused)
	{
		if (!unitInstances.ContainsKey(id))
			return;

		var uiInstance = unitInstances[id];
		uiInstance.textureRepairTransfer.enabled = repaired && !repairPaused;
		uiInstance.spriteRepairPaused.enabled = repaired && repairPaused;
	}

	// Resources

	public void OnRepairResourceValueChange (float resourceValue)
	{
		repairJuiceCurrentLast = resourceValue;
		// The direction is computed before resourceValueReceivedLast is overwritten. An unchanged
		// value counts as a decrease.
		bool increase = resourceValue - resourceValueReceivedLast > 0f;

		resourceBar.valueRaw = resourceValue;
		resourceValueReceivedLast = resourceValue;

		float offsetSigned = resourceValue * resourceDeltaTextureMultiplier;
		var rectRepair = resourceStateTexture.uvRect;
		// The texture offset is flipped in sign, and the texture flipped horizontally, when the
		// value falls, so the animation shows which way the resource is moving.
		resourceStateTexture.uvRect = new Rect(rectRepair.x, increase ? offsetSigned : -offsetSigned, rectRepair.width, rectRepair.height);
		resourceStateTexture.flip = increase ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Horizontally;
	}

	public void OnRepairResourceLimitChange (float limit)
	{
		// Writes the limit only when it differs noticeably from the current one.
		if (!UtilityMath.RoughlyEqual(resourceBar.valueLimit, limit))
		{
			resourceBar.valueLimit = limit;
		}
	}

	// Pilots

	public void OnPilotCountChange (int pilotCount)
	{
		pilotHolder.SetActive(pilotCount > 0);
		int playerBasePilotSlots = BasePartUtility.GetBaseStatAsInt("pilot_slots");
		// The label shows the current pilot count against the base's pilot slots, with the slot
		// count dimmed.
		pilotCountLabel.text = $"{pilotCount} / [aa]{playerBasePilotSlots}";
		pilotCountLast = pilotCount;
		RefreshVisibilities();
	}

	/// <summary>
	/// Recomputes the warning and resupply panels from the stored counts and availability flag. A
	/// count of zero or below counts as a warning.
	/// </summary>
	private void RefreshVisibilities ()
	{
		bool warningUnits = unitCountCombatReadyLast <= 0;
		bool warningPilots = pilotCountLast <= 0;

		resourceBar.available = !warningUnits;
		pilotButton.available = !warningPilots;

		holderActiveUnits.SetActive(!warningUnits);
		holderWarningUnits.SetActive(warningUnits);
		holderWarningPilots.SetActive(warningPilots);
		holderWarningResupply.SetActive(warningPilots || warningUnits);

		// The visibility change and its appear or disappear sound fire only on a real transition,
		// so repeated calls with the same flag are silent.
		if (resupplyHideable.IsVisible() != resupplyAvailableLast)
		{
			resupplyHideable.SetVisible(resupplyAvailableLast);
			AudioUtility.CreateAudioEvent(resupplyAvailableLast ? AudioEventUIOverworld.UIMapResupplyOptionsAppear : AudioEventUIOverworld.UIMapResupplyOptionsDisappear);
        }

		// The hint shows only when something is missing and the resupply options are not on offer.
		resupplyHintHideable.SetVisible(!resupplyAvailableLast && (warningPilots || warningUnits));
	}

	// Actions

	public void OnResupplyAvailable (bool available)
	{
		resupplyAvailableLast = available;
		RefreshVisibilities();
		RefreshOptionAvailability();
	}

	public void RefreshOptionAvailability ()
	{
		resupplyButtonRepair.available = IsResupplyRepairAvailable();
		resupplyButtonPilots.available = IsResupplyPilotAvailable();
	}

	public void RefreshElementVisibility ()
	{
		bool visibleNow = OverworldUtility.IsFeatureUnlocked("feature_base_available");
		if (featureHolder.activeSelf != visibleNow)
		{
			featureHolder.SetActive(visibleNow);
		}
	}

	/// <summary>
	/// Repair resupply is available only when the base is not deployed and no resupply_repair
	/// action is still active. Destroyed or completed actions do not count as active.
	/// </summary>
	private bool IsResupplyRepairAvailable ()
	{
		bool playerBaseDeployed = IDUtility.playerBaseOverworld != null && IDUtility.playerBaseOverworld.isDeployed;
		var overworldActions = Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction("resupply_repair");
		int actionCount = 0;
		foreach (var action in overworldActions)
		{
			if (action.isDestroyed || action.isCompleted)
				continue;
			actionCount += 1;
		}
		return actionCount == 0 && !playerBaseDeployed;
	}

	void TryResupplyRepair ()
	{
		// Stops the overworld simulation while the dialog is open. Both the confirm and the cancel
		// path call RestoreTimeScale.
		Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);
		
		string title = DataManagerText.GetText("ui_overworld", "roster_dialog_resupply_main_header");
		string bodyText = DataManagerText.GetText("ui_overworld", "roster_dialog_resupply_main_text");

		float voiceTime = 0.566f;

		CIViewDialogConfirmation.ins.Open
		(
			title,
			bodyText,
			InitiateResupplyRepair,
			RestoreTimeScale,
			null,
			null,
			voiceTime,
			true,
			true
		);
	}
	void RestoreTimeScale ()
	{
		CIViewOverworldRoot.ins.RestoreTimeScale();
	}
	/// <summary>
	/// Availability is checked again after confirmation, because state can change while the dialog
	/// is open. Once the action is created, the button state is refreshed so it cannot be started
	/// twice.
	/// </summary>
	public void InitiateResupplyRepair ()
	{
		RestoreTimeScale();
		
		var playerBase = IDUtility.playerBasePersistent;
		var playerBaseOverworld = IDUtility.playerBaseOverworld;
		if (playerBase == null || playerBaseOverworld == null)
			return;

		if (!IsResupplyRepairAvailable())
			return;
		
		OverworldActionUtility.InstantiateOverworldAction(playerBaseOverworld, "resupply_repair");
		RefreshOptionAvailability();

		var contextOverworld = Contexts.sharedInstance.overworld;
		AnalyticsWrapper.OverworldResupplyStart(contextOverworld.hasResupplySiteActive ? IDUtility.GetOverworldEntity(contextOverworld.resupplySiteActive.overworldID) : null);
		// Clears these auto-combat world memory entries when a repair resupply starts.
		OverworldUtility.ResetWorldMemory("world_auto_combat_encounters_loop");
		OverworldUtility.ResetWorldMemory("world_auto_combat_victory_loop");
		OverworldUtility.ResetWorldMemory("world_auto_combat_defeat_loop");
		OverworldUtility.ResetWorldMemory("world_auto_combat_friendly_pilot_death_loop");
		OverworldUtility.ResetWorldMemory("world_auto_combat_friendly_unit_loss_loop");
		OverworldUtility.ResetWorldMemory("world_auto_combat_enemy_pilot_death_loop");
		OverworldUtility.ResetWorldMemory("world_auto_combat_enemy_unit_loss_loop");
		
		DataHelperLoading.UpdateTimeStamp("resupply_start");
		CIViewTutorial.ins.AdvanceIfTutorialMatches("overworld_resupply");
	}

	/// <summary>
	/// Pilot resupply also needs a free pilot slot and at least 200 supplies, rounded. That amount
	/// must match the deduction in InitiateResupplyPilot.
	/// </summary>
	private bool IsResupplyPilotAvailable ()
	{
		bool playerBaseDeployed = IDUtility.playerBaseOverworld != null && IDUtility.playerBaseOverworld.isDeployed;
		var overworldActions = Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction("resupply_pilot");

		int actionCount = 0;
		foreach (var action in overworldActions)
		{
			if (action.isDestroyed || action.isCompleted)
				continue;
			actionCount += 1;
		}

		int playerBasePilotSlots = BasePartUtility.GetBaseStatAsInt("pilot_slots");
		bool customersPresent = OverworldUtility.GetPilotCount() < playerBasePilotSlots;
		int cost = 200;
		bool resourcesEnough = EquipmentUtility.GetResourceInInventoryRounded(IDUtility.playerBasePersistent, "supplies") >= cost;
		return customersPresent && actionCount == 0 && !playerBaseDeployed && resourcesEnough;
	}

	void TryResupplyPilot ()
	{
		Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);
		
		string title = DataManagerText.GetText("ui_overworld", "roster_dialog_resupply_recruit_header");
		string bodyText = DataManagerText.GetText("ui_overworld", "roster_dialog_resupply_recruit_text");

		float voiceTime = 0.461f;

		CIViewDialogConfirmation.ins.Open
		(
			title,
			bodyText,
			InitiateResupplyPilot,
			RestoreTimeScale,
			null,
			null,
			voiceTime,
			true,
			true
		);
	}
	void InitiateResupplyPilot ()
	{
		RestoreTimeScale();
		
		var playerBase = IDUtility.playerBasePersistent;
		var playerBaseOverworld = IDUtility.playerBaseOverworld;
		if (playerBase == null || playerBaseOverworld == null)
			return;

		if (!IsResupplyPilotAvailable())
			return;

		// Supplies are deducted before the action is created, after availability has been checked
		// again.
		EquipmentUtility.ModifyResourceInInventory(IDUtility.playerBasePersistent, "supplies", -200);

		OverworldActionUtility.InstantiateOverworldAction(playerBaseOverworld, "resupply_pilot");
		RefreshOptionAvailability();
	}
}
