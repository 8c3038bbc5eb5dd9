/*
 * Runs the post-combat salvage screen. OpenWithSource records the outcome, works out a salvage
 * budget and gathers the offered items into groups: a root group from the host's inventory and one
 * group per qualifying participant unit. These are laid out as pooled rows in a scroll view.
 * Clicks on rows or headers add, replace or remove salvage selection components on equipment
 * entities, and each change runs RefreshOutputInfo to re-total cost against budget and update the
 * counters. TryFinish confirms, and Finish hands the selections and budget to
 * EquipmentUtility.ProcessSalvageSelections, runs scenario exit behaviour and clears up the combat
 * site, reading the fields ending in Last that the opening stored.
 */
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class CIViewDebriefingSalvage : CIView, IViewScaled
{
	/// <summary>
	/// Items offered together under one header row. Unit groups built by
	/// RefreshSalvageGroupsForFaction hold one participant's equipment and leave parts or
	/// subsystems null when that kind is empty. The reused root group keeps its own lists and holds
	/// the host's inventory. In both, entities lists parts first and then subsystems, and it is
	/// what cost totals and group-wide decisions walk.
	/// </summary>
	[Serializable]
	public class SalvageGroup
	{
		public SalvageGroupType type;

		/// <summary>
		/// Persistent id of the unit behind a Unit group. It keys groups and selectorsByUnitID, and
		/// the root group leaves it at its default.
		/// </summary>
		public int unitPersistentID;

		/// <summary>
		/// Passed to EquipmentUtility.GetSalvageCost and to each row's ConfigureForEquipment.
		/// RefreshSalvageGroups sets it to 0 for the root group, and unit groups use 1.
		/// </summary>
		public float costMultiplier = 1f;

		public List<EquipmentEntity> entities = new List<EquipmentEntity>();

		public List<EquipmentEntity> parts = new List<EquipmentEntity>();

		public List<EquipmentEntity> subsystems = new List<EquipmentEntity>();
	}

	/// <summary>
	/// Chooses how a header row is configured and which selection handler a header click goes to.
	/// </summary>
	public enum SalvageGroupType
	{
		Root,
		Unit
	}

	/// <summary>
	/// One of the three per-item decisions. The list below holds them at index 0 skip, 1 take and 2
	/// dismantle, the same index the shift handlers derive from an entity's salvage selection.
	/// </summary>
	private struct SalvageConfiguration
	{
		public bool selected;

		public bool dismantled;
	}

	/// <summary>
	/// PingWidget tweens from 0 to 1 over this many seconds of unscaled time, so the pulse ignores
	/// Unity's time scale.
	/// </summary>
	public float pingDuration = 0.3f;

	public float pingScale = 1.1f;

	/// <summary>
	/// Maps tween progress to a blend between scale 1 and pingScale. With these keys and defaults a
	/// widget peaks at 1.1 a quarter of the way through and is back at 1 at the end.
	/// </summary>
	public AnimationCurve pingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f));

	/// <summary>
	/// Instance registered in Awake; the static selection helpers do nothing while it is null.
	/// </summary>
	public static CIViewDebriefingSalvage ins;

	public CIScrollView scrollView;

	public CIHelperEquipmentSelectorSalvage headerPrefab;

	public CIHelperEquipmentSelectorSalvage equipmentPrefab;

	public GameObject holderList;

	public GameObject holderEmpty;

	public GameObject holderDefeat;

	public UILabel labelHeaderSalvagePresent;

	public UILabel labelHintSalvagePresent;

	public UILabel labelHeaderSalvageMissing;

	public UILabel labelHintSalvageMissing;

	public CIButton buttonConfirm;

	public List<GameObject> buttonConfirmHighlights;

	public UILabel labelConfirm;

	public UISprite spriteConfirm;

	public CIButton buttonMaxSupply;

	public Color colorCostValid = UtilityColor.WithAlpha(Color.white, 1f);

	public Color colorCostInvalid = UtilityColor.WithAlpha(Color.red, 1f);

	public Color colorConfirm;

	public Color colorContinue;

	public CIButton buttonBudgetBreakdown;

	public UILabel labelBudgetBreakdown;

	public UILabel labelCostValue;

	public UISprite spriteCostFill;

	public UISprite spriteCostWarning;

	public UISprite spriteSkipIcon;

	public UILabel labelSkipCount;

	public UISprite spriteRecoverIcon;

	public UILabel labelRecoverCount;

	public UISprite spriteDismantleIcon;

	public UILabel labelDismantleCount;

	public Vector3 holderOutputTopPositionBase;

	public GameObject holderOutputTop;

	public GameObject holderOutputResources;

	public UILabel labelResourceAmounts;

	public UILabel labelResourceNames;

	public GameObject holderHeaderEquipment;

	public GameObject holderHeaderEquipmentOverlap;

	public UISprite spriteBackgroundMain;

	public int backgroundOffset = 4;

	/// <summary>
	/// Reused between openings: RefreshSalvageGroups clears its lists each time instead of
	/// allocating a new group.
	/// </summary>
	private SalvageGroup groupRoot = new SalvageGroup();

	/// <summary>
	/// Workshop charges and resources from the host inventory, kept only with a positive amount and
	/// a matching data entry. Each yields a row under the root header, and neither adds cost, since
	/// costs are summed only over group entities.
	/// </summary>
	public SortedDictionary<string, int> groupRootCharges = new SortedDictionary<string, int>();

	public SortedDictionary<string, float> groupRootResources = new SortedDictionary<string, float>();

	/// <summary>
	/// Unit groups keyed by unit persistent id. Headers are numbered, and the first group is
	/// chosen, in this dictionary's enumeration order.
	/// </summary>
	private Dictionary<int, SalvageGroup> groups = new Dictionary<int, SalvageGroup>();

	/// <summary>
	/// Row instances are kept here across redraws and only ever appended to; unused ones are
	/// deactivated rather than destroyed.
	/// </summary>
	private List<CIHelperEquipmentSelectorSalvage> headerPool = new List<CIHelperEquipmentSelectorSalvage>();

	private List<CIHelperEquipmentSelectorSalvage> equipmentPool = new List<CIHelperEquipmentSelectorSalvage>();

	/// <summary>
	/// Row lookups rebuilt by every RedrawSalvageList, so selection and decision handlers can find
	/// the row for a unit or item id and the group an item belongs to.
	/// </summary>
	private Dictionary<int, CIHelperEquipmentSelectorSalvage> selectorsByUnitID = new Dictionary<int, CIHelperEquipmentSelectorSalvage>();

	private Dictionary<int, CIHelperEquipmentSelectorSalvage> selectorsByEquipmentID = new Dictionary<int, CIHelperEquipmentSelectorSalvage>();

	private Dictionary<int, SalvageGroup> groupsByEquipmentID = new Dictionary<int, SalvageGroup>();

	private CIHelperEquipmentSelectorSalvage headerSelectorRoot;

	/// <summary>
	/// The player's current units plus active workshop builds that output units, as counted by
	/// GetCurrentUnitMech. It is reset to 0 at each redraw and subtracted from the base unit_slots
	/// stat to limit frame choices.
	/// </summary>
	private int currentUnitMech = 0;

	/// <summary>
	/// Number of units marked to be taken whole as frames. OnMechFrameDecisionChange keeps it from
	/// staying above the free slot count.
	/// </summary>
	private int amountSelectedMechFrame = 0;

	/// <summary>
	/// Pool sizes captured at the start of a redraw. Only indices below them are reused; past them
	/// new instances are created.
	/// </summary>
	private int headerPoolSizeLast;

	private int equipmentPoolSizeLast;

	/// <summary>
	/// Next pool index to hand out for reuse during the current redraw.
	/// </summary>
	private int headerSelectorIndex;

	private int equipmentSelectorIndex;

	/// <summary>
	/// Rows handed out in the current redraw. New instances are only created once every older one
	/// has been reused, so the used rows are exactly the first this many in each pool and the rest
	/// are hidden.
	/// </summary>
	private int headerSelectorsUsed;

	private int selectorsUsed;

	/// <summary>
	/// Whether budgetLast covered the total cost at the last RefreshOutputInfo; it gates the
	/// confirm button and TryFinish.
	/// </summary>
	private bool budgetValidLast;

	/// <summary>
	/// Outcome flags cached by OpenWithSource; Finish turns them into a CombatOutcomeMask for the
	/// scenario exit functions.
	/// </summary>
	private bool outcomeVictoryLast = true;

	private bool outcomeEarlyLast = true;

	/// <summary>
	/// True only for a victory. It decides whether the host's inventory and the Invaders units are
	/// offered and how Finish treats the combat site.
	/// </summary>
	private bool hostUnderControlLast;

	/// <summary>
	/// Finish looks the host up again by this id rather than keeping the entity.
	/// </summary>
	private int hostPersistentIDLast;

	private string hostBlueprintLast;

	private string scenarioKeyLast;

	private string rootVisualKeyLast;

	private SalvageGroup groupLast;

	/// <summary>
	/// Salvage budget for this opening: the victory or defeat base plus any bonuses from disabled
	/// Invaders units.
	/// </summary>
	private int budgetLast;

	/// <summary>
	/// These start at -1 so the first RefreshOutputInfo after an opening sees every counter as
	/// changed and redraws the labels and the resource list.
	/// </summary>
	private int costTotalLast = -1;

	private int countSkippedLast = -1;

	private int countRecoveredLast = -1;

	private int countDismantledLast = -1;

	/// <summary>
	/// Copy of the host's resources taken at opening under victory. Each RefreshOutputInfo seeds
	/// resourcesAdded from it before adding resources from dismantled items.
	/// </summary>
	private Dictionary<string, float> resourcesFromHost = new Dictionary<string, float>();

	private Dictionary<string, float> resourcesAdded = new Dictionary<string, float>();

	/// <summary>
	/// Budget breakdown text shown as the tooltip of the budget button, one line per budget source.
	/// </summary>
	private StringBuilder sbBudget = new StringBuilder();

	/// <summary>
	/// Offsets from OpenWithSource, held until Finish passes them to
	/// ApplyProvinceEffectsFromCombat.
	/// </summary>
	private float escalationOffsetCached;

	private float enemyWarScoreOffsetCached;

	private float playerWarScoreOffsetCached;

	private List<PersistentEntity> unitParticipantsBuffer = new List<PersistentEntity>();

	private IGroup<PersistentEntity> unitParticipantsGroup;

	private StringBuilder sbResourceNames = new StringBuilder();

	private StringBuilder sbResourceAmounts = new StringBuilder();

	/// <summary>
	/// Scratch counts of skip, take and dismantle used by OnHeaderDecisionChangeShift.
	/// </summary>
	private int[] salvageSelectionCounts = new int[3];

	private List<SalvageConfiguration> salvageSelectionConfigurations = new List<SalvageConfiguration>
	{
		new SalvageConfiguration
		{
			selected = false,
			dismantled = false
		},
		new SalvageConfiguration
		{
			selected = true,
			dismantled = false
		},
		new SalvageConfiguration
		{
			selected = true,
			dismantled = true
		}
	};

	/// <summary>
	/// Scratch list for MaxSupplyReturns, cleared at each call.
	/// </summary>
	private List<EquipmentEntity> partSortedBySupply = new List<EquipmentEntity>();

	/// <summary>
	/// True only while the instance exists and the application is playing.
	/// </summary>
	private static bool IsSafe()
	{
		if ((UnityEngine.Object)ins != (UnityEngine.Object)null)
		{
			return Application.isPlaying;
		}
		return false;
	}

	/// <summary>
	/// Registers the singleton early so other views can reach it before Start runs.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		ins = this;
	}

	/// <summary>
	/// Wires the confirm button. The max supply button is shown, and given its handler, only when
	/// the simulation setting enables that feature.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		buttonConfirm.callbackOnClick = new UICallback(TryFinish);
		buttonMaxSupply.gameObject.SetActive(DataShortcuts.sim.salvageMaxSupplyFeature);
		if (DataShortcuts.sim.salvageMaxSupplyFeature)
		{
			buttonMaxSupply.callbackOnClick = new UICallback(MaxSupplyReturns);
		}
		EquipmentVisualHelper.Hide();
	}

	/// <summary>
	/// Entering hides, rather than exits, the other overworld views that are entered. It also
	/// pauses the overworld by setting its simulation time scale to 0, clears any selected
	/// overworld entity and switches input to the inventory context. The guard makes repeated calls
	/// do nothing, so OpenWithSource can call it on every opening.
	/// </summary>
	public override void TryEntry()
	{
		if (!entered)
		{
			base.TryEntry();
			CIViewBaseCustomizationInfo.ins.RemoveInventoryBinding();
			CIViewBaseCustomizationInfo.ins.SetLocation(CIViewBaseCustomizationInfo.Location.Salvage);
			CIViewBaseCustomizationInfo.ins.UnpinEverything();
			CIViewBaseCustomizationInfo.ins.TryExit();
			InputHelper.EnterInputContext("OverworldInventory");
			GameCameraSystem.RecheckInputState();
			CIViewOverworldLog.ins.entryAllowed = false;
			CIViewOverworldLog.ins.TryExit();
			CIViewOverlayButtons.ins.TryExit();
			CIViewInternalBuildInfo.ins.RefreshPosition();
			OverworldContext overworld = Contexts.sharedInstance.overworld;
			overworld.ReplaceSimulationTimeScale(0f);
			if (overworld.hasSelectedEntity)
			{
				overworld.RemoveSelectedEntity();
			}
			OverworldInspectionSceneHelper.SetActive(active: true);
			if (CIViewOverworldEvent.ins.IsEntered())
			{
				CIViewOverworldEvent.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldRoot.ins.IsEntered())
			{
				CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldNav.ins.IsEntered())
			{
				CIViewOverworldNav.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldLog.ins.IsEntered())
			{
				CIViewOverworldLog.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldProcess.ins.IsEntered())
			{
				CIViewOverworldProcess.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldSelectionInfo.ins.IsEntered())
			{
				CIViewOverworldSelectionInfo.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldOverlays.ins.IsEntered())
			{
				CIViewOverworldOverlays.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldRestart.ins.IsEntered())
			{
				CIViewOverworldRestart.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldHotbar.ins.IsEntered())
			{
				CIViewOverworldHotbar.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldState.ins.IsEntered())
			{
				CIViewOverworldState.ins.hideableMainHolder.SetVisible(state: false);
			}
			if (CIViewOverworldRoster.ins.IsEntered())
			{
				CIViewOverworldRoster.ins.hideableMainHolder.SetVisible(state: false);
			}
			AudioUtility.CreateAudioSyncUpdate("music_worldmap_salvage", 1f);
		}
	}

	/// <summary>
	/// Mirrors TryEntry: each overworld view still entered gets its main holder shown again, the
	/// inventory input context is left, the group and outcome panels close, and the salvage music
	/// parameter drops back to 0.
	/// </summary>
	public override void TryExit(Action callbackOnComplete = null)
	{
		if (entered)
		{
			base.TryExit(callbackOnComplete);
			CIViewOverworldLog.ins.entryAllowed = true;
			CIViewInternalBuildInfo.ins.RefreshPosition();
			CIViewBaseCustomizationInfo.ins.UnpinEverything();
			CIViewBaseCustomizationInfo.ins.TryExit();
			CIViewOverlayButtons.ins.TryExit();
			CIViewDebriefingGroupInfo.ins.TryExit();
			CIViewDebriefingOutcomeInfo.ins.TryExit();
			InputHelper.ExitInputContext("OverworldInventory");
			GameCameraSystem.RecheckInputState();
			OverworldInspectionSceneHelper.SetActive(active: false);
			if (CIViewOverworldEvent.ins.IsEntered())
			{
				CIViewOverworldEvent.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldRoot.ins.IsEntered())
			{
				CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldNav.ins.IsEntered())
			{
				CIViewOverworldNav.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldLog.ins.IsEntered())
			{
				CIViewOverworldLog.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldProcess.ins.IsEntered())
			{
				CIViewOverworldProcess.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldSelectionInfo.ins.IsEntered())
			{
				CIViewOverworldSelectionInfo.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldOverlays.ins.IsEntered())
			{
				CIViewOverworldOverlays.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldRestart.ins.IsEntered())
			{
				CIViewOverworldRestart.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldHotbar.ins.IsEntered())
			{
				CIViewOverworldHotbar.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldState.ins.IsEntered())
			{
				CIViewOverworldState.ins.hideableMainHolder.SetVisible(state: true);
			}
			if (CIViewOverworldRoster.ins.IsEntered())
			{
				CIViewOverworldRoster.ins.hideableMainHolder.SetVisible(state: true);
			}
			AudioUtility.CreateAudioSyncUpdate("music_worldmap_salvage", 0f);
		}
	}

	/// <summary>
	/// Opener that uses the selected overworld entity as host, treated as a full victory with no
	/// scenario key and zero offsets.
	/// </summary>
	public void OpenWithOwnerTestSalvageable()
	{
		OpenWithOwnerTest(salvageOnly: true);
	}

	public void OpenWithOwnerTestAny()
	{
		OpenWithOwnerTest(salvageOnly: false);
	}

	public void OpenWithOwnerTest(bool salvageOnly)
	{
		Contexts ds = Contexts.sharedInstance;
		OverworldContext overworld = ds.overworld;
		if (overworld.hasSelectedEntity)
		{
			OverworldEntity ow_owner = overworld.selectedEntity.id.GetOverworldEntity();
			PersistentEntity pf_owner = ow_owner.GetLinkedPersistentEntity();
			if (pf_owner != null)
			{
				// Only hosts with an equipment inventory are opened; any other selection does
				// nothing.
				if (pf_owner.isEquipmentInventory)
				{
					OpenWithSource(pf_owner, ow_owner, null, CombatOutcome.Victory, early: false, 0f, 0f, 0f, salvageOnly);
				}
			}
		}
	}

	/// <summary>
	/// Builds the whole screen for one combat result. It caches the outcome and offsets, computes
	/// the budget, rebuilds groups and rows, sets the empty or populated layout, enters the view
	/// and picks a first selection. Counters and the breakdown text are reset first, so calling it
	/// again replaces the previous state.
	/// </summary>
	public void OpenWithSource(PersistentEntity hostPersistent, OverworldEntity hostOverworld, string scenarioKey, CombatOutcome outcome, bool early, float escalationOffset, float enemyWarScoreOffset, float playerWarScoreOffset, bool salvageOnly = true)
	{
		// A null host logs a warning and leaves the view as it was.
		if (hostPersistent == null)
		{
			UnityEngine.Debug.LogWarning("Failed to open salvage view for source " + IDUtility.ToLog(hostPersistent));
			return;
		}
		escalationOffsetCached = escalationOffset;
		enemyWarScoreOffsetCached = enemyWarScoreOffset;
		playerWarScoreOffsetCached = playerWarScoreOffset;
		AudioUtility.CreateAudioEvent("ui_salvage_entry");
		// The outcome panel receives the offsets rounded to ints, with the enemy war score offset
		// negated; for example 2.6 is shown as -3.
		CIViewDebriefingOutcomeInfo.ins.OpenWithOutcome(hostPersistent, hostOverworld, outcome, early, Mathf.RoundToInt(escalationOffset), Mathf.RoundToInt(0f - enemyWarScoreOffset));
		scenarioKeyLast = scenarioKey;
		outcomeVictoryLast = (outcome == CombatOutcome.Victory);
		outcomeEarlyLast = early;
		// Victory and control of the host are the same thing here, so a defeat never offers the
		// host's inventory.
		hostUnderControlLast = (outcome == CombatOutcome.Victory);
		hostPersistentIDLast = hostPersistent.id.id;
		hostBlueprintLast = ((hostOverworld != null && hostOverworld.hasDataKeyOverworldEntityBlueprint) ? hostOverworld.dataKeyOverworldEntityBlueprint.s : null);
		// An early ending sets music state 1 whatever the outcome. Only a full victory sets 2,
		// along with a mood value from the share of active player units.
		if (early)
		{
			AudioUtility.CreateAudioSyncUpdate("music_worldmap_salvage_state", 1f);
		}
		else if (outcome == CombatOutcome.Victory)
		{
			AudioUtility.CreateAudioSyncUpdate("music_worldmap_salvage_state", 2f);
			AudioUtility.CreateAudioSyncUpdate("music_worldmap_salvage_mood", GetActivePlayerUnitCount());
		}
		else
		{
			AudioUtility.CreateAudioSyncUpdate("music_worldmap_salvage_state", 0f);
		}
		UnityEngine.Debug.LogWarning("Trying to open debriefing/salvage view for source " + IDUtility.ToLog(hostPersistent));
		sbBudget.Clear();
		resourcesFromHost.Clear();
		budgetLast = 0;
		costTotalLast = -1;
		countSkippedLast = -1;
		countRecoveredLast = -1;
		countDismantledLast = -1;
		// The victory budget comes from the host blueprint's processed salvage budget, or 0 when
		// it is missing. The difficulty multiplier applies only while AreFeaturesChecked is false;
		// for example base 50 with multiplier 1.2 gives 60.
		if (hostUnderControlLast)
		{
			if (hostPersistent.hasInventoryResources)
			{
				foreach (KeyValuePair<string, float> resource in hostPersistent.inventoryResources.s)
				{
					resourcesFromHost.Add(resource.Key, resource.Value);
				}
			}
			float budgetBase = ((hostOverworld != null && hostOverworld.hasDataLinkOverworldEntityBlueprint && hostOverworld.dataLinkOverworldEntityBlueprint.data.salvageBudgetProcessed != null) ? hostOverworld.dataLinkOverworldEntityBlueprint.data.salvageBudgetProcessed.f : 0f);
			float multiplier = (!OverworldUtility.AreFeaturesChecked()) ? DifficultyUtility.GetMultiplier("combat_salvage_budget_victory") : 1f;
			int budgetVictory = Mathf.RoundToInt(budgetBase * multiplier);
			budgetLast += budgetVictory;
			// A zero budget adds no breakdown line.
			if (budgetLast > 0)
			{
				sbBudget.Append("[aa]" + Txt.Get("ui_base", "debriefing_salvage_label_base") + "[ff]   +");
				sbBudget.Append(budgetVictory);
				sbBudget.Append("\n");
			}
			// Runs after the base line is appended, because RefreshSalvageGroupsForFaction adds
			// bonus budget and breakdown lines for disabled Invaders units.
			RefreshSalvageGroups(hostPersistent, salvageOnly, hostUnderControl: true);
			RedrawSalvageList();
		}
		else
		{
			// The defeat budget uses the simulation's base defeat budget with its own difficulty
			// multiplier and always adds a breakdown line. No Invaders units are offered, so no
			// bonuses follow.
			float multiplierDefeat = (!OverworldUtility.AreFeaturesChecked()) ? DifficultyUtility.GetMultiplier("combat_salvage_budget_defeat") : 1f;
			int budgetDefeat = Mathf.RoundToInt((float)DataShortcuts.sim.salvageBudgetBaseDefeat * multiplierDefeat);
			budgetLast += budgetDefeat;
			sbBudget.Append("[aa]" + Txt.Get("ui_base", "debriefing_salvage_label_emergency") + "[ff]   +");
			sbBudget.Append(budgetLast);
			sbBudget.Append("\n");
			RefreshSalvageGroups(hostPersistent, salvageOnly, hostUnderControl: false);
			RedrawSalvageList();
		}
		rootVisualKeyLast = "default";
		// Entries come from RedrawSalvageList; with none, the empty-state layout and the continue
		// wording are used.
		bool hasEntries = scrollView.entries.Count > 0;
		holderList.SetActive(hasEntries);
		holderEmpty.SetActive(!hasEntries);
		holderOutputTop.gameObject.SetActive(hasEntries);
		holderOutputResources.gameObject.SetActive(hasEntries);
		holderHeaderEquipment.gameObject.SetActive(hasEntries);
		// The breakdown tooltip is enabled only when there are rows and the text is not empty.
		string budgetBreakdownContent = hasEntries ? sbBudget.ToString() : string.Empty;
		buttonBudgetBreakdown.tooltipUsed = (hasEntries && !string.IsNullOrEmpty(budgetBreakdownContent));
		buttonBudgetBreakdown.tooltipContent = budgetBreakdownContent;
		buttonBudgetBreakdown.tooltipHeader = Txt.Get("ui_base", "debriefing_salvage_budget_header");
		if (hasEntries)
		{
			if (hostUnderControlLast)
			{
				labelHintSalvagePresent.text = Txt.Get("ui_base", "debriefing_salvage_hint");
			}
			else
			{
				labelHintSalvagePresent.text = Txt.Get("ui_base", "debriefing_salvage_hint_enemy_present");
			}
		}
		else if (hostUnderControlLast)
		{
			labelHintSalvageMissing.text = Txt.Get("ui_base", "debriefing_salvage_hint_no_items");
		}
		else
		{
			labelHintSalvageMissing.text = Txt.Get("ui_base", "debriefing_salvage_hint_enemy_no_loss");
		}
		labelConfirm.text = Txt.Get("ui_base", hasEntries ? "debriefing_salvage_button_confirm" : "debriefing_salvage_button_continue");
		spriteConfirm.color = (hasEntries ? colorConfirm : colorContinue);
		EquipmentVisualHelper.ins.SetLocation(false);
		// Entered only after the data and labels are ready. When the view is already entered the
		// call does nothing, and the refreshed content simply replaces the old.
		TryEntry();
		if (hasEntries)
		{
			RefreshOutputInfo();
			// The first selection prefers the root group when it holds equipment, otherwise the
			// first unit group. A root with only charges or resources is not selected.
			if (groupRoot.entities.Count > 0)
			{
				OnRootSelection();
			}
			else if (groups.Count > 0)
			{
				KeyValuePair<int, SalvageGroup> firstGroup = groups.First();
				OnUnitSelection(firstGroup.Value);
			}
			if (OverworldUtility.AreFeaturesChecked())
			{
				CIViewTutorial.ins.OnTutorialStartFromKey("overworld_salvage");
			}
		}
		else
		{
			// With nothing to choose, confirm is enabled unconditionally and acts as continue.
			buttonConfirm.available = true;
			foreach (GameObject buttonConfirmHighlight in buttonConfirmHighlights)
			{
				buttonConfirmHighlight.SetActive(value: true);
			}
			EquipmentVisualHelper.Hide();
			OverworldInspectionSceneHelper.HideUnitVisuals();
		}
		// Runs in both branches; with no unit groups it returns at once.
		AutoRecoverChoiceLimit();
	}

	/// <summary>
	/// Rebuilds groupRoot and groups from scratch. Under control, the root gets the host's charges,
	/// resources, inventory parts and inventory subsystems, with a cost multiplier of 0. Units of
	/// the Phantoms faction are always grouped, without budget bonus. Invaders units are grouped,
	/// with bonuses, only under control.
	/// </summary>
	private void RefreshSalvageGroups(PersistentEntity host, bool salvageOnly, bool hostUnderControl)
	{
		groupRootCharges.Clear();
		groupRootResources.Clear();
		groupRoot.entities.Clear();
		groupRoot.parts.Clear();
		groupRoot.subsystems.Clear();
		groupRoot.type = SalvageGroupType.Root;
		groupRoot.costMultiplier = 0f;
		if (hostUnderControl)
		{
			SortedDictionary<string, int> charges = (!host.hasInventoryWorkshopCharges) ? null : host.inventoryWorkshopCharges.s;
			SortedDictionary<string, float> resources = (!host.hasInventoryResources) ? null : host.inventoryResources.s;
			if (charges != null)
			{
				foreach (KeyValuePair<string, int> charge in charges)
				{
					// Charges without a workshop project entry or with a non-positive count are
					// left out.
					if (charge.Value > 0 && DataMultiLinker<DataContainerWorkshopProject>.GetEntry(charge.Key) != null)
					{
						groupRootCharges.Add(charge.Key, charge.Value);
					}
				}
			}
			if (resources != null)
			{
				foreach (KeyValuePair<string, float> resource in resources)
				{
					// Written as not less-or-equal, so non-positive amounts and NaN are both
					// dropped.
					if (!(resource.Value <= 0f) && DataMultiLinker<DataContainerResource>.GetEntry(resource.Key) != null)
					{
						groupRootResources.Add(resource.Key, resource.Value);
					}
				}
			}
			HashSet<EquipmentEntity> partsInInventory = EquipmentUtility.GetPartsInInventory(host);
			if (partsInInventory != null && partsInInventory.Count > 0)
			{
				foreach (EquipmentEntity part in partsInInventory)
				{
					groupRoot.entities.Add(part);
					groupRoot.parts.Add(part);
				}
			}
			HashSet<EquipmentEntity> subsystemsInInventory = EquipmentUtility.GetSubsystemsInInventory(host);
			if (subsystemsInInventory != null && subsystemsInInventory.Count > 0)
			{
				foreach (EquipmentEntity subsystem in subsystemsInInventory)
				{
					groupRoot.entities.Add(subsystem);
					groupRoot.subsystems.Add(subsystem);
				}
			}
		}
		groups.Clear();
		RefreshSalvageGroupsForFaction("Phantoms", salvageOnly, increaseBudget: false);
		if (hostUnderControl)
		{
			RefreshSalvageGroupsForFaction("Invaders", salvageOnly, increaseBudget: true);
		}
	}

	/// <summary>
	/// Adds one group per participant unit of the given faction that is deployed, not hidden and
	/// has something to offer. With increaseBudget, units marked salvage exempt are skipped
	/// entirely, including their group. A unit that is wrecked, has no pilot, or whose pilot is
	/// knocked out or deceased adds its blueprint's salvage budget bonus. Dictionary.Add throws if
	/// a unit id repeats.
	/// </summary>
	private void RefreshSalvageGroupsForFaction(string faction, bool salvageOnly, bool increaseBudget)
	{
		List<PersistentEntity> combatParticipantUnits = ScenarioUtility.GetCombatParticipantUnits();
		// The same difficulty multiplier as the victory base budget, applied to each bonus.
		float multiplier = (!OverworldUtility.AreFeaturesChecked()) ? DifficultyUtility.GetMultiplier("combat_salvage_budget_victory") : 1f;
		foreach (PersistentEntity unit in combatParticipantUnits)
		{
			if (unit.hasFaction && !(unit.faction.s != faction) && unit.isUnitDeployed && !unit.isHidden)
			{
				if (increaseBudget)
				{
					PersistentEntity linkedPilot = unit.GetLinkedPilot();
					bool pilotPresent = linkedPilot != null;
					bool unitDisabled = unit.isWrecked || !pilotPresent || linkedPilot.isKnockedOut || linkedPilot.isDeceased;
					if (unit.isUnitSalvageExempted)
					{
						continue;
					}
					DataContainerUnitBlueprint blueprint = unit.hasDataLinkUnitBlueprint ? unit.dataLinkUnitBlueprint.data : null;
					if (unitDisabled && blueprint != null && blueprint.salvageBudgetBonus > 0)
					{
						// For example a bonus of 30 with multiplier 0.5 adds 15. RoundToInt rounds
						// halves to even, so 2.5 gives 2.
						int bonus = Mathf.RoundToInt((float)blueprint.salvageBudgetBonus * multiplier);
						if (bonus > 0)
						{
							budgetLast += bonus;
							sbBudget.Append("[aa]");
							sbBudget.Append(blueprint.textName);
							sbBudget.Append("[ff]   +");
							sbBudget.Append(bonus);
							sbBudget.Append("\n");
						}
					}
				}
				List<EquipmentEntity> parts = null;
				List<EquipmentEntity> subsystems = null;
				foreach (EquipmentEntity part in EquipmentUtility.GetPartsInUnit(unit))
				{
					// A part counts when it is salvageable or when salvageOnly is off; it is then
					// offered whole and its subsystems are not listed on their own. Only parts
					// that fail this test have their salvageable subsystems offered separately, so
					// with salvageOnly off no subsystem rows appear.
					if (part.isSalvageable || !salvageOnly)
					{
						if (parts == null)
						{
							parts = new List<EquipmentEntity>
							{
								part
							};
						}
						else
						{
							parts.Add(part);
						}
						continue;
					}
					foreach (EquipmentEntity subsystem in EquipmentUtility.GetSubsystemsInPart(part))
					{
						if (subsystem.isSalvageable)
						{
							if (subsystems == null)
							{
								subsystems = new List<EquipmentEntity>
								{
									subsystem
								};
							}
							else
							{
								subsystems.Add(subsystem);
							}
						}
					}
				}
				// The lists are created lazily, so a group exists only when one of them is
				// non-null, and either may stay null.
				if (parts != null || subsystems != null)
				{
					// Capacity is the exact item count; parts are added before subsystems.
					List<EquipmentEntity> entities = new List<EquipmentEntity>((parts?.Count ?? 0) + (subsystems?.Count ?? 0));
					if (parts != null)
					{
						foreach (EquipmentEntity part in parts)
						{
							entities.Add(part);
						}
					}
					if (subsystems != null)
					{
						foreach (EquipmentEntity subsystem in subsystems)
						{
							entities.Add(subsystem);
						}
					}
					int id = unit.id.id;
					SalvageGroup group = new SalvageGroup
					{
						type = SalvageGroupType.Unit,
						costMultiplier = 1f,
						unitPersistentID = id,
						entities = entities,
						parts = parts,
						subsystems = subsystems
					};
					groups.Add(id, group);
				}
			}
		}
	}

	/// <summary>
	/// Share of squad slots filled by Phantoms units that are deployed, visible and not wrecked,
	/// with a pilot who is neither knocked out nor deceased. For example 3 such units and 4 slots
	/// give 0.75. With no such unit it returns 0.
	/// </summary>
	private float GetActivePlayerUnitCount()
	{
		List<SquadSlot> slots = Contexts.sharedInstance.persistent.squadComposition.slots;
		float count = 0f;
		foreach (PersistentEntity unit in ScenarioUtility.GetCombatParticipantUnits())
		{
			if (unit.hasFaction && !(unit.faction.s != "Phantoms") && unit.isUnitDeployed && !unit.isHidden)
			{
				PersistentEntity linkedPilot = unit.GetLinkedPilot();
				bool pilotPresent = linkedPilot != null;
				if (!unit.isWrecked && pilotPresent && !linkedPilot.isKnockedOut && !linkedPilot.isDeceased)
				{
					count += 1f;
				}
			}
		}
		if (count > 0f)
		{
			return count / (float)slots.Count;
		}
		return 0f;
	}

	/// <summary>
	/// Lays out the rows. A root header numbered 00 comes first with its charge, resource, part and
	/// subsystem rows, then each unit group gets a header numbered 01, 02 and so on with its part
	/// and subsystem rows. Lookups and pool counters are reset first, and pool instances not used
	/// this time are hidden at the end.
	/// </summary>
	private void RedrawSalvageList()
	{
		scrollView.ClearEntries();
		headerSelectorRoot = null;
		selectorsByUnitID.Clear();
		selectorsByEquipmentID.Clear();
		groupsByEquipmentID.Clear();
		currentUnitMech = 0;
		amountSelectedMechFrame = 0;
		headerPoolSizeLast = headerPool.Count;
		headerSelectorIndex = 0;
		headerSelectorsUsed = 0;
		equipmentPoolSizeLast = equipmentPool.Count;
		equipmentSelectorIndex = 0;
		selectorsUsed = 0;
		// Frame choices need the count of current units before the headers compute free slots.
		if (DifficultyUtility.GetFlag("combat_salvage_allows_frames"))
		{
			GetCurrentUnitMech();
		}
		if (groupRoot.entities.Count > 0 || groupRootCharges.Count > 0 || groupRootResources.Count > 0)
		{
			AddHeaderLine("00", groupRoot);
			if (groupRootCharges.Count > 0)
			{
				AddLinesFromCharges(groupRootCharges);
			}
			if (groupRootResources.Count > 0)
			{
				AddLinesFromResources(groupRootResources);
			}
			if (groupRoot.parts != null && groupRoot.parts.Count > 0)
			{
				AddLinesFromList(groupRoot.parts, groupRoot, "00_Rewards_Parts", free: true);
			}
			if (groupRoot.subsystems != null && groupRoot.subsystems.Count > 0)
			{
				AddLinesFromList(groupRoot.subsystems, groupRoot, "00_Rewards_Subsystems", free: true);
			}
		}
		int groupIndex = 0;
		foreach (KeyValuePair<int, SalvageGroup> pair in groups)
		{
			SalvageGroup group = pair.Value;
			groupIndex++;
			string prefix = groupIndex.ToString("00");
			AddHeaderLine(prefix, group);
			if (group.parts != null && group.parts.Count > 0)
			{
				AddLinesFromList(group.parts, group, prefix + "_Unit_Parts", free: false);
			}
			if (group.subsystems != null && group.subsystems.Count > 0)
			{
				AddLinesFromList(group.subsystems, group, prefix + "_Unit_Subsystems", free: false);
			}
		}
		// Relies on the used rows being the first selectorsUsed pool entries; everything after
		// them is hidden.
		for (int i = equipmentPool.Count - 1; i >= selectorsUsed; i--)
		{
			equipmentPool[i].scrollElement.gameObject.SetActive(value: false);
		}
		for (int i = headerPool.Count - 1; i >= headerSelectorsUsed; i--)
		{
			headerPool[i].scrollElement.gameObject.SetActive(value: false);
		}
		if (scrollView.entries.Count > 0)
		{
			scrollView.OnEntryListChanged();
		}
		RefreshColliderList();
	}

	/// <summary>
	/// Takes a header row and wires it for its group type. A unit header selects its group on
	/// click. When the difficulty allows frames, it also clears the unit's frame mark and enables
	/// the frame toggle only if the base unit_slots stat exceeds the current unit count; for
	/// example 6 slots and 4 units leaves 2. Every header's take, dismantle and skip buttons apply
	/// to the whole group.
	/// </summary>
	private void AddHeaderLine(string prefix, SalvageGroup group)
	{
		GetEntryInstanceFromPool(headerPool, headerPrefab, headerPoolSizeLast, ref headerSelectorIndex, out CIScrollViewElementSimple entry, out CIHelperEquipmentSelectorSalvage instance);
		scrollView.entries.Add(entry);
		headerSelectorsUsed++;
		instance.gameObject.name = prefix + "_Header";
		if (group.type == SalvageGroupType.Unit)
		{
			instance.ConfigureForUnit(group.unitPersistentID);
			entry.buttonBody.callbackOnClick = new UICallback(OnUnitSelection, group);
			selectorsByUnitID.Add(group.unitPersistentID, instance);
			if (DifficultyUtility.GetFlag("combat_salvage_allows_frames"))
			{
				int slotsAvailable = BasePartUtility.GetBaseStatAsInt("unit_slots") - currentUnitMech;
				PersistentEntity unit = group.unitPersistentID.GetPersistentEntity();
				// Each redraw starts with no frame marked, matching amountSelectedMechFrame being
				// reset to 0.
				unit.isSalvageUnitFrame = false;
				instance.buttonToggleMechFrame.available = (slotsAvailable > 0);
				instance.ConfigureForMechFrame(unit);
				// The toggle gets a click handler only if ConfigureForMechFrame left it active.
				if (instance.buttonToggleMechFrame.gameObject.activeSelf)
				{
					instance.buttonToggleMechFrame.callbackOnClick = new UICallback(OnMechFrameDecisionToggle, group);
				}
				instance.buttonToggleMechFrame.tooltipHeader = Txt.Get("ui_base", "debriefing_salvage_frame_header");
				instance.buttonToggleMechFrame.tooltipContent = Txt.Get("ui_base", "debriefing_salvage_frame_content");
			}
		}
		else if (group.type == SalvageGroupType.Root)
		{
			instance.ConfigureForRoot();
			entry.buttonBody.callbackOnClick = new UICallback(OnRootSelection);
			headerSelectorRoot = instance;
		}
		instance.buttonToggleLeftTake.callbackOnClick = new UICallback(OnHeaderDecisionTake, group);
		instance.buttonToggleMidDismantle.callbackOnClick = new UICallback(OnHeaderDecisionDismantle, group);
		instance.buttonToggleRightSkip.callbackOnClick = new UICallback(OnHeaderDecisionSkip, group);
	}

	/// <summary>
	/// Adds a row for each positive charge with a known project; clicking or hovering shows the
	/// blueprint reward visual. Hover end is cleared because a pooled row may still carry a
	/// callback from an earlier equipment use.
	/// </summary>
	private void AddLinesFromCharges(SortedDictionary<string, int> charges)
	{
		foreach (KeyValuePair<string, int> charge in charges)
		{
			string key = charge.Key;
			DataContainerWorkshopProject project = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(key);
			int count = charge.Value;
			if (project != null && count > 0)
			{
				GetEntryInstanceFromPool(equipmentPool, equipmentPrefab, equipmentPoolSizeLast, ref equipmentSelectorIndex, out CIScrollViewElementSimple entry, out CIHelperEquipmentSelectorSalvage instance);
				scrollView.entries.Add(entry);
				selectorsUsed++;
				instance.ConfigureForCharge(project, count);
				instance.gameObject.name = "charge_" + key;
				entry.buttonBody.callbackOnClick = new UICallback(OnChargeSelection);
				entry.buttonBody.callbackOnHoverStart = new UICallback(OnChargeSelection);
				entry.buttonBody.callbackOnHoverEnd = null;
			}
		}
	}

	/// <summary>
	/// Works like the charge rows, but passes the resource key so the reward visual matches the
	/// resource.
	/// </summary>
	private void AddLinesFromResources(SortedDictionary<string, float> resources)
	{
		foreach (KeyValuePair<string, float> resource in resources)
		{
			string key = resource.Key;
			DataContainerResource resourceData = DataMultiLinker<DataContainerResource>.GetEntry(key);
			float amount = resource.Value;
			if (resourceData != null && !(amount <= 0f))
			{
				GetEntryInstanceFromPool(equipmentPool, equipmentPrefab, equipmentPoolSizeLast, ref equipmentSelectorIndex, out CIScrollViewElementSimple entry, out CIHelperEquipmentSelectorSalvage instance);
				scrollView.entries.Add(entry);
				selectorsUsed++;
				instance.ConfigureForResource(resourceData, amount);
				instance.gameObject.name = "resource_" + key;
				entry.buttonBody.callbackOnClick = new UICallback(OnResourceSelection, key);
				entry.buttonBody.callbackOnHoverStart = new UICallback(OnResourceSelection, key);
				entry.buttonBody.callbackOnHoverEnd = null;
			}
		}
	}

	/// <summary>
	/// Adds a row per item and registers it in the selector and group lookups; Dictionary.Add
	/// throws if the same equipment id is listed twice in one redraw. Parts and subsystems get
	/// their own click and hover handlers. The three decision buttons reuse the row's hover
	/// handlers, so hovering them previews the same item.
	/// </summary>
	private void AddLinesFromList(List<EquipmentEntity> equipmentList, SalvageGroup group, string prefix, bool free)
	{
		int i = 0;
		for (int count = equipmentList.Count; i < count; i++)
		{
			GetEntryInstanceFromPool(equipmentPool, equipmentPrefab, equipmentPoolSizeLast, ref equipmentSelectorIndex, out CIScrollViewElementSimple entry, out CIHelperEquipmentSelectorSalvage instance);
			EquipmentEntity equipmentEntity = equipmentList[i];
			int id = equipmentEntity.id.id;
			scrollView.entries.Add(entry);
			selectorsByEquipmentID.Add(id, instance);
			groupsByEquipmentID.Add(id, group);
			selectorsUsed++;
			instance.ConfigureForEquipment(equipmentEntity, updateSelection: true, group.costMultiplier);
			instance.gameObject.name = $"{prefix}_{i}_{IDUtility.ToLog(equipmentEntity)}";
			if (equipmentEntity.isPart)
			{
				entry.buttonBody.callbackOnClick = new UICallback(OnPartSelection, id);
				entry.buttonBody.callbackOnHoverStart = new UICallback(OnPartHoverStart, id);
				entry.buttonBody.callbackOnHoverEnd = new UICallback(OnPartHoverEnd, id);
			}
			else if (equipmentEntity.isSubsystem)
			{
				entry.buttonBody.callbackOnClick = new UICallback(OnSubsystemSelection, id);
				entry.buttonBody.callbackOnHoverStart = new UICallback(OnSubsystemHoverStart, id);
				entry.buttonBody.callbackOnHoverEnd = new UICallback(OnSubsystemHoverEnd, id);
			}
			instance.buttonToggleLeftTake.callbackOnClick = new UICallback(OnEquipmentDecisionTake, group, id);
			instance.buttonToggleLeftTake.callbackOnHoverStart = entry.buttonBody.callbackOnHoverStart;
			instance.buttonToggleLeftTake.callbackOnHoverEnd = entry.buttonBody.callbackOnHoverEnd;
			instance.buttonToggleMidDismantle.callbackOnClick = new UICallback(OnEquipmentDecisionDismantle, group, id);
			instance.buttonToggleMidDismantle.callbackOnHoverStart = entry.buttonBody.callbackOnHoverStart;
			instance.buttonToggleMidDismantle.callbackOnHoverEnd = entry.buttonBody.callbackOnHoverEnd;
			instance.buttonToggleRightSkip.callbackOnClick = new UICallback(OnEquipmentDecisionSkip, group, id);
			instance.buttonToggleRightSkip.callbackOnHoverStart = entry.buttonBody.callbackOnHoverStart;
			instance.buttonToggleRightSkip.callbackOnHoverEnd = entry.buttonBody.callbackOnHoverEnd;
		}
	}

	/// <summary>
	/// Reuses the next instance while the index is below the size captured at redraw start;
	/// otherwise it creates one under the scroll panel and appends it. For example with 5 pooled
	/// and 7 rows needed, indices 0 to 4 are reused and two new instances make the pool 7.
	/// </summary>
	private void GetEntryInstanceFromPool(List<CIHelperEquipmentSelectorSalvage> pool, CIHelperEquipmentSelectorSalvage prefab, int poolSizeLast, ref int poolSelectorIndex, out CIScrollViewElementSimple entry, out CIHelperEquipmentSelectorSalvage instance)
	{
		if (poolSelectorIndex < poolSizeLast)
		{
			instance = pool[poolSelectorIndex];
			entry = instance.scrollElement;
			entry.gameObject.SetActive(value: true);
			poolSelectorIndex++;
		}
		else
		{
			instance = UIHelper.CreateUIObject(prefab, scrollView.panel.transform);
			entry = instance.scrollElement;
			pool.Add(instance);
		}
	}

	private void OnHeaderDecisionTake(object groupArg)
	{
		OnHeaderDecisionChange(groupArg, selected: true, dismantled: false);
	}

	private void OnHeaderDecisionDismantle(object groupArg)
	{
		OnHeaderDecisionChange(groupArg, selected: true, dismantled: true);
	}

	private void OnHeaderDecisionSkip(object groupArg)
	{
		OnHeaderDecisionChange(groupArg, selected: false, dismantled: false);
	}

	/// <summary>
	/// Passes mechFrameDecision so the skip triggered by marking a frame does not clear that same
	/// frame mark.
	/// </summary>
	private void OnHeaderDescisionMechFrameSkip(object groupArg)
	{
		OnHeaderDecisionChange(groupArg, selected: false, dismantled: false, mechFrameDecision: true);
	}

	/// <summary>
	/// Applies one decision to every item of a group after selecting the group. If frames are
	/// allowed and the unit is marked as a frame, any header decision other than the frame skip
	/// clears the mark first. During the salvage tutorial, parts whose first socket is
	/// equipment_left or equipment_right are always taken. Each row is refreshed, then the totals.
	/// </summary>
	private void OnHeaderDecisionChange(object groupArg, bool selected, bool dismantled, bool mechFrameDecision = false)
	{
		if (!(groupArg is SalvageGroup salvageGroup))
		{
			return;
		}
		if (salvageGroup.type == SalvageGroupType.Unit)
		{
			OnUnitSelection(salvageGroup);
		}
		else if (salvageGroup.type == SalvageGroupType.Root)
		{
			OnRootSelection();
		}
		if (DifficultyUtility.GetFlag("combat_salvage_allows_frames") && IsSalvageUnitFrame(salvageGroup) && !mechFrameDecision)
		{
			OnMechFrameDecisionReset(salvageGroup);
		}
		bool tutorialActive = CIViewTutorial.ins.IsTutorialMatching("overworld_salvage");
		foreach (EquipmentEntity entity in salvageGroup.entities)
		{
			bool selectedFinal = selected;
			bool dismantledFinal = dismantled;
			if (tutorialActive && entity.hasPartBlueprint)
			{
				string socket = entity.partBlueprint.sockets.FirstOrDefault();
				if (socket == "equipment_left" || socket == "equipment_right")
				{
					selectedFinal = true;
					dismantledFinal = false;
				}
			}
			// The selection is stored as a component: present means take, its dismantle flag means
			// dismantle, and absent means skip.
			if (selectedFinal)
			{
				entity.ReplaceSalvageSelection(dismantledFinal);
			}
			else if (entity.hasSalvageSelection)
			{
				entity.RemoveSalvageSelection();
			}
			int id = entity.id.id;
			if (selectorsByEquipmentID.ContainsKey(id))
			{
				selectorsByEquipmentID[id].ConfigureForEquipment(entity, updateSelection: false, salvageGroup.costMultiplier);
			}
		}
		RefreshOutputInfo();
	}

	private void OnHeaderDecisionChangeForward(object groupArg)
	{
		OnHeaderDecisionChangeShift(groupArg, forward: true);
	}

	private void OnHeaderDecisionChangeBackward(object groupArg)
	{
		OnHeaderDecisionChangeShift(groupArg, forward: false);
	}

	/// <summary>
	/// Moves a whole group to the decision next to the one most of its items hold. The maximum is
	/// strict, so ties keep the lowest index and an empty group counts as skip. The chosen
	/// configuration is applied to every item, without the tutorial override or frame reset that
	/// OnHeaderDecisionChange applies.
	/// </summary>
	private void OnHeaderDecisionChangeShift(object groupArg, bool forward)
	{
		if (!(groupArg is SalvageGroup salvageGroup))
		{
			return;
		}
		salvageSelectionCounts[0] = (salvageSelectionCounts[1] = (salvageSelectionCounts[2] = 0));
		foreach (EquipmentEntity entity in salvageGroup.entities)
		{
			bool hasSelection = entity.hasSalvageSelection;
			bool dismantle = hasSelection && entity.salvageSelection.dismantle;
			// Index 0 is skip, 1 take and 2 dismantle, matching salvageSelectionConfigurations.
			int configIndex = (hasSelection ? (dismantle ? 2 : 1) : 0);
			salvageSelectionCounts[configIndex]++;
		}
		int prevailingIndex = 0;
		int prevailingCount = 0;
		for (int i = 0; i < 3; i++)
		{
			int count = salvageSelectionCounts[i];
			if (count > prevailingCount)
			{
				prevailingCount = count;
				prevailingIndex = i;
			}
		}
		int index = UtilityMath.OffsetAndWrap(prevailingIndex, forward, 0, 2);
		SalvageConfiguration salvageConfiguration = salvageSelectionConfigurations[index];
		bool selected = salvageConfiguration.selected;
		bool dismantled = salvageConfiguration.dismantled;
		UnityEngine.Debug.Log($"Salvage config counts (skip, take, dismantle): {salvageSelectionCounts.ToStringFormatted()} | Prevailing index: {prevailingIndex}\nOffset forward: {forward} | Offset index: {index} | Select: {selected} | Dismantle: {dismantled}");
		foreach (EquipmentEntity entity in salvageGroup.entities)
		{
			if (selected)
			{
				entity.ReplaceSalvageSelection(dismantled);
			}
			else if (entity.hasSalvageSelection)
			{
				entity.RemoveSalvageSelection();
			}
			int id = entity.id.id;
			if (selectorsByEquipmentID.ContainsKey(id))
			{
				selectorsByEquipmentID[id].ConfigureForEquipment(entity, updateSelection: false, salvageGroup.costMultiplier);
			}
		}
		RefreshOutputInfo();
	}

	private void OnEquipmentDecisionTake(object groupArg, object equipmentIDArg)
	{
		OnEquipmentDecisionChange(groupArg, equipmentIDArg, selected: true, dismantled: false);
	}

	private void OnEquipmentDecisionDismantle(object groupArg, object equipmentIDArg)
	{
		OnEquipmentDecisionChange(groupArg, equipmentIDArg, selected: true, dismantled: true);
	}

	private void OnEquipmentDecisionSkip(object groupArg, object equipmentIDArg)
	{
		OnEquipmentDecisionChange(groupArg, equipmentIDArg, selected: false, dismantled: false);
	}

	/// <summary>
	/// Applies one decision to one item. The item is selected first, which updates the previews and
	/// the info panel. The tutorial override then forces parts whose first socket is equipment_left
	/// or equipment_right to take. When frames are allowed, any single-item change clears the
	/// group's frame mark, and the tutorial advances past step 3 if it matches.
	/// </summary>
	private void OnEquipmentDecisionChange(object groupArg, object equipmentIDArg, bool selected, bool dismantled)
	{
		if (!(groupArg is SalvageGroup salvageGroup))
		{
			return;
		}
		// A non-int argument falls back to id 0, which then goes through the same lookup and
		// warning path.
		int equipmentID = ((equipmentIDArg is int) ? ((int)equipmentIDArg) : 0);
		EquipmentEntity equipmentEntity = equipmentID.GetEquipmentEntity();
		if (equipmentEntity == null)
		{
			UnityEngine.Debug.LogWarning($"Failed to find equipment entity {equipmentID}");
			return;
		}
		if (equipmentEntity.isPart)
		{
			OnPartSelection(equipmentEntity.id.id);
		}
		else if (equipmentEntity.isSubsystem)
		{
			OnSubsystemSelection(equipmentEntity.id.id);
		}
		if (CIViewTutorial.ins.IsTutorialMatching("overworld_salvage") && equipmentEntity.hasPartBlueprint)
		{
			string socket = equipmentEntity.partBlueprint.sockets.FirstOrDefault();
			if (socket == "equipment_left" || socket == "equipment_right")
			{
				selected = true;
				dismantled = false;
			}
		}
		if (selected)
		{
			equipmentEntity.ReplaceSalvageSelection(dismantled);
		}
		else if (equipmentEntity.hasSalvageSelection)
		{
			equipmentEntity.RemoveSalvageSelection();
		}
		if (DifficultyUtility.GetFlag("combat_salvage_allows_frames") && IsSalvageUnitFrame(salvageGroup))
		{
			OnMechFrameDecisionReset(salvageGroup);
		}
		if (selectorsByEquipmentID.ContainsKey(equipmentID))
		{
			selectorsByEquipmentID[equipmentID].ConfigureForEquipment(equipmentEntity, updateSelection: false, salvageGroup.costMultiplier);
		}
		RefreshOutputInfo();
		CIViewTutorial.ins.AdvanceIfTutorialMatches("overworld_salvage", 3);
	}

	private void OnEquipmentDecisionChangeForward(object groupArg, object equipmentIDArg)
	{
		OnEquipmentDecisionShift(groupArg, equipmentIDArg, forward: true);
	}

	private void OnEquipmentDecisionChangeBackward(object groupArg, object equipmentIDArg)
	{
		OnEquipmentDecisionShift(groupArg, equipmentIDArg, forward: false);
	}

	/// <summary>
	/// Moves one item from its current decision to the next or previous of the three, selecting the
	/// item first. Unlike OnEquipmentDecisionChange, it has no tutorial override and leaves any
	/// frame mark as it is.
	/// </summary>
	private void OnEquipmentDecisionShift(object groupArg, object equipmentIDArg, bool forward)
	{
		if (!(groupArg is SalvageGroup salvageGroup))
		{
			return;
		}
		int equipmentID = ((equipmentIDArg is int) ? ((int)equipmentIDArg) : 0);
		EquipmentEntity equipmentEntity = equipmentID.GetEquipmentEntity();
		if (equipmentEntity == null)
		{
			UnityEngine.Debug.LogWarning($"Failed to find equipment entity {equipmentID}");
			return;
		}
		if (equipmentEntity.isPart)
		{
			OnPartSelection(equipmentEntity.id.id);
		}
		else if (equipmentEntity.isSubsystem)
		{
			OnSubsystemSelection(equipmentEntity.id.id);
		}
		bool hasSelection = equipmentEntity.hasSalvageSelection;
		bool dismantle = hasSelection && equipmentEntity.salvageSelection.dismantle;
		int index = UtilityMath.OffsetAndWrap(hasSelection ? (dismantle ? 2 : 1) : 0, forward, 0, 2);
		SalvageConfiguration salvageConfiguration = salvageSelectionConfigurations[index];
		bool selected = salvageConfiguration.selected;
		bool dismantled = salvageConfiguration.dismantled;
		if (selected)
		{
			equipmentEntity.ReplaceSalvageSelection(dismantled);
		}
		else if (equipmentEntity.hasSalvageSelection)
		{
			equipmentEntity.RemoveSalvageSelection();
		}
		if (selectorsByEquipmentID.ContainsKey(equipmentID))
		{
			selectorsByEquipmentID[equipmentID].ConfigureForEquipment(equipmentEntity, updateSelection: false, salvageGroup.costMultiplier);
		}
		RefreshOutputInfo();
	}

	/// <summary>
	/// Recomputes everything that depends on the decisions: total cost over the root and each unit
	/// group, the counts of skipped, taken and dismantled items, and the resources gained by
	/// dismantling. The budget is valid when it is at least the cost, so 100 against 100 passes.
	/// Labels, sounds and pings only update for values that changed since the last call.
	/// </summary>
	private void RefreshOutputInfo()
	{
		resourcesAdded.Clear();
		foreach (KeyValuePair<string, float> resource in resourcesFromHost)
		{
			resourcesAdded.Add(resource.Key, resource.Value);
		}
		int costTotal = 0;
		int countSkipped = 0;
		int countRecovered = 0;
		int countDismantled = 0;
		ProcessSalvageGroupCost(groupRoot, ref costTotal, ref countRecovered, ref countDismantled, ref countSkipped, resourcesAdded);
		foreach (KeyValuePair<int, SalvageGroup> group in groups)
		{
			ProcessSalvageGroupCost(group.Value, ref costTotal, ref countRecovered, ref countDismantled, ref countSkipped, resourcesAdded);
		}
		budgetValidLast = (budgetLast >= costTotal);
		buttonConfirm.available = budgetValidLast;
		foreach (GameObject buttonConfirmHighlight in buttonConfirmHighlights)
		{
			buttonConfirmHighlight.SetActive(budgetValidLast);
		}
		bool costChanged = costTotal != costTotalLast;
		bool skippedChanged = countSkipped != countSkippedLast;
		bool recoveredChanged = countRecovered != countRecoveredLast;
		bool dismantledChanged = countDismantled != countDismantledLast;
		bool anyChanged = costChanged || skippedChanged || recoveredChanged || dismantledChanged;
		// A falling cost plays the normal cue only when it ends below budget; a rising one plays
		// it when it ends at or within budget. Crossing cues play on top: with budget 100, going
		// from 90 to 110 plays the over-budget increase and budget max, and going from 110 to 95
		// plays the decrease and max return.
		if (costChanged && costTotal < costTotalLast)
		{
			if (costTotal < budgetLast)
			{
				AudioUtility.CreateAudioEvent("ui_salvage_cost_decrease");
			}
			else
			{
				AudioUtility.CreateAudioEvent("ui_salvage_cost_over_budget_decrease");
			}
		}
		if (costChanged && costTotal > costTotalLast)
		{
			if (costTotal <= budgetLast)
			{
				AudioUtility.CreateAudioEvent("ui_salvage_cost_increase");
			}
			else
			{
				AudioUtility.CreateAudioEvent("ui_salvage_cost_over_budget_increase");
			}
		}
		if (costChanged && costTotal >= budgetLast && costTotalLast < budgetLast)
		{
			AudioUtility.CreateAudioEvent("ui_salvage_budget_max");
		}
		if (costChanged && costTotal <= budgetLast && costTotalLast > budgetLast)
		{
			AudioUtility.CreateAudioEvent("ui_salvage_budget_max_return");
		}
		costTotalLast = costTotal;
		countSkippedLast = countSkipped;
		countRecoveredLast = countRecovered;
		countDismantledLast = countDismantled;
		if (costChanged)
		{
			// The fill is cost over budget clamped to 0..1, so 45 of 60 gives 0.75; a budget of 0
			// or less shows full.
			float fillAmount = (budgetLast <= 0) ? 1f : Mathf.Clamp01((float)costTotal / (float)budgetLast);
			spriteCostFill.fillAmount = fillAmount;
			labelCostValue.text = $"{costTotal} / {budgetLast}";
			PingWidget(spriteCostFill);
			labelCostValue.color = (spriteCostFill.color = (budgetValidLast ? colorCostValid : colorCostInvalid));
			spriteCostWarning.enabled = !budgetValidLast;
		}
		if (skippedChanged)
		{
			labelSkipCount.text = countSkipped.ToString();
			// An empty counter stays visible at reduced alpha.
			spriteSkipIcon.alpha = ((countSkipped <= 0) ? 0.7f : 1f);
			PingWidget(spriteSkipIcon);
		}
		if (recoveredChanged)
		{
			labelRecoverCount.text = countRecovered.ToString();
			spriteRecoverIcon.alpha = ((countRecovered <= 0) ? 0.7f : 1f);
			PingWidget(spriteRecoverIcon);
		}
		if (dismantledChanged)
		{
			labelDismantleCount.text = countDismantled.ToString();
			spriteDismantleIcon.alpha = ((countDismantled <= 0) ? 0.7f : 1f);
			PingWidget(spriteDismantleIcon);
		}
		// Lists each gained resource with the base's current amount in brackets and the gain
		// beside it, in the dictionary's order.
		if (anyChanged)
		{
			bool hasResources = resourcesAdded.Count > 0;
			holderOutputResources.SetActive(hasResources);
			if (hasResources)
			{
				PersistentEntity playerBasePersistent = IDUtility.playerBasePersistent;
				SortedDictionary<string, float> baseResources = playerBasePersistent.hasInventoryResources ? playerBasePersistent.inventoryResources.s : null;
				sbResourceNames.Clear();
				sbResourceAmounts.Clear();
				int index = -1;
				// A newline follows each entry except the last one in the dictionary.
				int lastIndex = resourcesAdded.Count - 1;
				foreach (KeyValuePair<string, float> resource in resourcesAdded)
				{
					index++;
					string key = resource.Key;
					DataContainerResource resourceData = DataMultiLinker<DataContainerResource>.GetEntry(key);
					if (resourceData != null && !(resource.Value <= 0f))
					{
						float amountCurrent = (baseResources != null && baseResources.ContainsKey(key)) ? baseResources[key] : 0f;
						sbResourceNames.Append(resourceData.textName);
						sbResourceNames.Append(" [aa](");
						sbResourceNames.Append(amountCurrent.ToString(resourceData.format));
						sbResourceNames.Append(")[ff]");
						sbResourceAmounts.Append("+");
						sbResourceAmounts.Append(resource.Value.ToString(resourceData.format));
						if (index < lastIndex)
						{
							sbResourceNames.Append("\n");
							sbResourceAmounts.Append("\n");
						}
					}
				}
				labelResourceNames.text = sbResourceNames.ToString();
				labelResourceAmounts.text = sbResourceAmounts.ToString();
			}
		}
	}

	/// <summary>
	/// Adds one group's cost and counts to the caller's totals. A group whose unit id does not
	/// resolve contributes nothing. A unit marked as a frame adds only the simulation's frame cost,
	/// and its items are not counted. Otherwise each item counts as skipped, taken or dismantled,
	/// dismantled items add their resources, and only selected items are priced.
	/// </summary>
	private void ProcessSalvageGroupCost(SalvageGroup group, ref int costTotal, ref int countRecovered, ref int countDismantled, ref int countSkipped, Dictionary<string, float> resourcesAdded)
	{
		if (group == null || group.entities == null)
		{
			UnityEngine.Debug.LogWarning("Failed to process cost of salvage group!");
			return;
		}
		PersistentEntity unit = group.unitPersistentID.GetPersistentEntity();
		if (unit == null)
		{
			return;
		}
		if (unit.isSalvageUnitFrame)
		{
			costTotal += DataShortcuts.sim.costTakeMechFrame;
			return;
		}
		int i = 0;
		for (int count = group.entities.Count; i < count; i++)
		{
			EquipmentEntity equipmentEntity = group.entities[i];
			bool selected = equipmentEntity.hasSalvageSelection;
			bool dismantle = selected && equipmentEntity.salvageSelection.dismantle;
			if (selected)
			{
				if (dismantle)
				{
					equipmentEntity.ExtractResourcesToDictionary(resourcesAdded);
					countDismantled++;
				}
				else
				{
					countRecovered++;
				}
			}
			else
			{
				countSkipped++;
			}
			int cost = equipmentEntity.hasSalvageSelection ? EquipmentUtility.GetSalvageCost(equipmentEntity, dismantle, group.costMultiplier) : 0;
			costTotal += cost;
		}
	}

	/// <summary>
	/// Under control with rows present, the confirm dialog opens only if a fresh total stays within
	/// budget, and the button is disabled while the dialog is up. Otherwise, as after a defeat or
	/// with nothing to choose, it finishes at once.
	/// </summary>
	private void TryFinish()
	{
		AudioUtility.CreateAudioEvent("ui_salvage_confirm");
		if (hostUnderControlLast && scrollView.entries.Count > 0)
		{
			RefreshOutputInfo();
			if (budgetValidLast)
			{
				buttonConfirm.available = false;
				foreach (GameObject buttonConfirmHighlight in buttonConfirmHighlights)
				{
					buttonConfirmHighlight.SetActive(value: false);
				}
				CIViewDialogConfirmation.ins.Open(Txt.Get("ui_base", "debriefing_salvage_dialog_start_header"), Txt.Get("ui_base", "debriefing_salvage_dialog_start_desc"), delegate
				{
					Finish();
				}, delegate
				{
					CancelFinish();
				});
			}
		}
		else
		{
			Finish();
		}
	}

	/// <summary>
	/// When the dialog is cancelled, the button is restored from the last budget check.
	/// </summary>
	private void CancelFinish()
	{
		buttonConfirm.available = budgetValidLast;
		foreach (GameObject buttonConfirmHighlight in buttonConfirmHighlights)
		{
			buttonConfirmHighlight.SetActive(budgetValidLast);
		}
	}

	/// <summary>
	/// Applies the results after leaving the view. In order, it requests a province ownership
	/// refresh, uncloaks the player base and runs the scenario's exit functions that match the
	/// outcome. It then runs post-combat event evaluation on the site, clears combat actions,
	/// transfers the selected salvage to the player base within the budget and frees or destroys
	/// the participants. Finally it runs the scenario's named exit calls and its exit functions
	/// again, then settles the site, capture, stats, repairs and province effects. It stops early
	/// if the player base or the host cannot be resolved.
	/// </summary>
	private void Finish()
	{
		CIViewTutorial.ins.AdvanceIfTutorialMatches("overworld_salvage", 5);
		TryExit();
		AudioUtility.CreateAudioEvent("ui_salvage_exit");
		PersistentEntity playerBasePersistent = IDUtility.playerBasePersistent;
		OverworldEntity playerBaseOverworld = IDUtility.playerBaseOverworld;
		if (playerBasePersistent == null || playerBaseOverworld == null)
		{
			UnityEngine.Debug.LogWarning("Failed to finish debriefing operations on player base due to it being null");
			return;
		}
		DataContainerScenario entry = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKeyLast);
		OverworldContext overworld = Contexts.sharedInstance.overworld;
		overworld.isProvinceOwnershipRefresh = true;
		UnityEngine.Debug.Log("Requesting province ownership refresh");
		playerBaseOverworld.isCloaked = false;
		// Replacing the component with its current value still raises Entitas replace events for
		// anything watching simulation time.
		overworld.ReplaceSimulationTime(overworld.simulationTime.f);
		if (entry != null && entry.coreProc.customExitBehaviour != null)
		{
			DataBlockScenarioExitBehaviour customExitBehaviour = entry.coreProc.customExitBehaviour;
			if (customExitBehaviour.functions != null && customExitBehaviour.functions.Count > 0)
			{
				// Early and full victories and defeats map to separate mask values. A function set
				// runs when its mask is Any or shares a bit with the outcome.
				CombatOutcomeMask outcomeMask = CombatOutcomeMask.Any;
				if (outcomeVictoryLast)
				{
					outcomeMask = ((!outcomeEarlyLast) ? CombatOutcomeMask.VictoryTotal : CombatOutcomeMask.VictoryEarly);
				}
				else
				{
					outcomeMask = (outcomeEarlyLast ? CombatOutcomeMask.DefeatEarly : CombatOutcomeMask.DefeatTotal);
				}
				foreach (DataBlockScenarioExitFunctions exitFunctions in customExitBehaviour.functions)
				{
					if (exitFunctions.mask == CombatOutcomeMask.Any || (exitFunctions.mask & outcomeMask) != 0)
					{
						if (exitFunctions.functions == null)
						{
							continue;
						}
						foreach (IOverworldFunction function in exitFunctions.functions)
						{
							function.Run();
						}
					}
				}
			}
		}
		PersistentEntity hostPersistent = IDUtility.GetPersistentEntity(hostPersistentIDLast);
		OverworldEntity hostOverworld = hostPersistent.GetLinkedOverworldEntity();
		if (hostPersistent == null || hostOverworld == null)
		{
			UnityEngine.Debug.LogWarning("Failed to finish debriefing operations on combat site due to it being null");
			return;
		}
		OverworldEventEvaluationPostCombatSystem.ForceExecute(hostOverworld.id.id);
		ScenarioUtility.ClearActionsAfterCombat(hostUnderControlLast, hostPersistent);
		if (hostOverworld.hasInteractionCooldown)
		{
			hostOverworld.RemoveInteractionCooldown();
		}
		hostOverworld.isEventAvailabilityRefresh = true;
		UnityEngine.Debug.LogWarning($"Attempting to transfer salvage from {IDUtility.ToLog(hostPersistent)} to player base | Last budget: {budgetLast} | Host under control: {hostUnderControlLast}");
		// Reads the salvage selection components set in this view, and runs before the
		// participants are freed or destroyed.
		EquipmentUtility.ProcessSalvageSelections(hostPersistent, playerBasePersistent, budgetLast, hostUnderControlLast);
		ScenarioUtility.FreeOrDestroyCombatParticipants(hostUnderControlLast);
		CIViewBaseCustomizationInfo.ins.UnpinEverything();
		CIViewBaseCustomizationInfo.ins.TryExit();
		OverworldInspectionSceneHelper.HideUnitVisuals();
		EquipmentVisualHelper.Hide();
		if (entry?.coreProc?.customExitBehaviour != null)
		{
			DataBlockScenarioExitBehaviour exitBehaviour = entry.coreProc.customExitBehaviour;
			if (exitBehaviour.calls != null && exitBehaviour.calls.Count > 0)
			{
				foreach (string call in exitBehaviour.calls)
				{
					// Named calls receive the victory flag, the site and the scenario entry.
					ScenarioFunctionUtility.InvokeFunction(call, outcomeVictoryLast, hostOverworld, entry);
				}
			}
			if (exitBehaviour.functions != null && exitBehaviour.functions.Count > 0)
			{
				CombatOutcomeMask outcomeMaskLate = CombatOutcomeMask.Any;
				if (outcomeVictoryLast)
				{
					outcomeMaskLate = ((!outcomeEarlyLast) ? CombatOutcomeMask.VictoryTotal : CombatOutcomeMask.VictoryEarly);
				}
				else
				{
					outcomeMaskLate = (outcomeEarlyLast ? CombatOutcomeMask.DefeatEarly : CombatOutcomeMask.DefeatTotal);
				}
				foreach (DataBlockScenarioExitFunctions exitFunctions in exitBehaviour.functions)
				{
					if (exitFunctions.mask == CombatOutcomeMask.Any || (exitFunctions.mask & outcomeMaskLate) != 0)
					{
						if (exitFunctions.functions == null)
						{
							continue;
						}
						foreach (IOverworldFunction function in exitFunctions.functions)
						{
							function.Run();
						}
					}
				}
			}
		}
		ScenarioUtility.TryToDestroyCombatSite(hostUnderControlLast, hostOverworld, hostPersistent);
		ScenarioUtility.CheckIndirectParticipantActivation(hostUnderControlLast);
		OverworldCombatOutcomeProcessingSystem.CheckForSimpleCapture(hostUnderControlLast ? CombatOutcome.Victory : CombatOutcome.Defeat, hostPersistent);
		OverworldUtility.RefreshPlayerCombatStats();
		EquipmentUtility.RefreshUnitRepairFromParts();
		OverworldCombatOutcomeProcessingSystem.ApplyProvinceEffectsFromCombat(escalationOffsetCached, playerWarScoreOffsetCached, enemyWarScoreOffsetCached);
		Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
		if (DataShortcuts.overworld.saveAfterCombat)
		{
			// The save waits two frames after the request and only happens if DataManagerSave
			// allows it.
			Co.DelayFrames(2, delegate
			{
				if (DataManagerSave.CanSave(true))
				{
					UnityEngine.Debug.Log("Auto-saving after combat requested");
					DataManagerSave.DoSave("autosave_after_combat", DataManagerSave.SaveLocation.Normal, "save_name_after_combat");
				}
				else
				{
					UnityEngine.Debug.LogWarning("Could not save after combat");
				}
			});
		}
	}

	/// <summary>
	/// Fits the list to the screen height. The row count is floor((height - 232) / entryHeight),
	/// and the list is centred below a 144 unit top band. For height 1080 and entry height 48 that
	/// gives 17 rows, a half height of 408 and a y of 528.
	/// </summary>
	public void RefreshScaling(UIRoot root)
	{
		Vector2Int resolution = root.GetUIResolution();
		holderHeaderEquipment.transform.localPosition = new Vector3(-16f, resolution.y - 16);
		holderHeaderEquipmentOverlap.transform.localPosition = new Vector3(-16f, resolution.y - 16);
		spriteBackgroundMain.height = resolution.y - 32;
		int cells = Mathf.FloorToInt((float)(resolution.y - 168 - 64) / (float)scrollView.entryHeight);
		int halfHeight = Mathf.RoundToInt((float)cells * scrollView.entryHeight * 0.5f);
		int positionY = resolution.y - 16 - 128 - halfHeight;
		scrollView.cells = cells;
		scrollView.UpdatePanel();
		scrollView.OnEntryListChanged();
		scrollView.transform.localPosition = new Vector3(-216f, positionY);
	}

	private void OnRootHoverStart()
	{
	}

	private void OnRootHoverEnd()
	{
	}

	/// <summary>
	/// Shows the root group. Other rows become clickable again, the reward visual replaces unit and
	/// equipment visuals, and the group panel opens for the root. The root header's button is made
	/// unavailable to mark it as current, and groupLast is cleared so the next unit click reopens
	/// its panel.
	/// </summary>
	private void OnRootSelection()
	{
		CIViewBaseCustomizationInfo.ins.UnpinEverything();
		CIViewBaseCustomizationInfo.ins.TryExit();
		ResetSelection();
		groupLast = null;
		OverworldInspectionSceneHelper.HideUnitVisuals();
		OverworldInspectionSceneHelper.ShowRewardVisual(rootVisualKeyLast);
		EquipmentVisualHelper.Hide();
		CIViewDebriefingGroupInfo.ins.OpenWithGroup(groupRoot, true);
		if ((UnityEngine.Object)headerSelectorRoot != (UnityEngine.Object)null)
		{
			headerSelectorRoot.scrollElement.buttonBody.available = false;
		}
	}

	/// <summary>
	/// Checks for unit groups, not root contents, before selecting the root.
	/// </summary>
	public static void OnRootSelectionFirst()
	{
		if (!((UnityEngine.Object)ins == (UnityEngine.Object)null) && ins.groups.Count != 0)
		{
			ins.OnRootSelection();
		}
	}

	private void OnUnitHoverStart(int id)
	{
		EquipmentVisualHelper.Hide();
		OverworldInspectionSceneHelper.HideRewardVisual();
	}

	private void OnUnitHoverEnd(int id)
	{
	}

	/// <summary>
	/// Unit header handler. The group panel and visuals are only reset when the group differs from
	/// groupLast, so repeated clicks keep the current preview. The header's button is made
	/// unavailable as the current-selection marker.
	/// </summary>
	private void OnUnitSelection(object groupArg)
	{
		if (!(groupArg is SalvageGroup salvageGroup))
		{
			return;
		}
		CIViewBaseCustomizationInfo.ins.UnpinEverything();
		CIViewBaseCustomizationInfo.ins.TryExit();
		ResetSelection();
		if (salvageGroup != groupLast)
		{
			EquipmentVisualHelper.Hide();
			CIViewDebriefingGroupInfo.ins.OpenWithGroup(salvageGroup, true);
			OverworldInspectionSceneHelper.HideRewardVisual();
		}
		groupLast = salvageGroup;
		if (selectorsByUnitID.ContainsKey(salvageGroup.unitPersistentID))
		{
			selectorsByUnitID[salvageGroup.unitPersistentID].scrollElement.buttonBody.available = false;
		}
		PersistentEntity persistentEntity = IDUtility.GetPersistentEntity(salvageGroup.unitPersistentID);
		if (persistentEntity == null)
		{
			UnityEngine.Debug.LogWarning($"Failed to respond to selection of unit ID {salvageGroup.unitPersistentID} - entity could not be resolved");
		}
		else
		{
			UnityEngine.Debug.Log("Selected unit " + IDUtility.ToLog(persistentEntity));
		}
	}

	public static void OnUnitSelectionExternalFirst()
	{
		if (!((UnityEngine.Object)ins == (UnityEngine.Object)null) && ins.groups.Count != 0)
		{
			KeyValuePair<int, SalvageGroup> firstGroup = ins.groups.First();
			ins.OnUnitSelection(firstGroup.Value);
		}
	}

	/// <summary>
	/// Selects the group at a given position in the dictionary's enumeration order.
	/// </summary>
	public static void OnUnitSelectionExternal(int index)
	{
		if (!((UnityEngine.Object)ins == (UnityEngine.Object)null) && ins.groups != null && UtilityMath.IsValidIndex(index, ins.groups))
		{
			int i = 0;
			foreach (KeyValuePair<int, SalvageGroup> group in ins.groups)
			{
				if (i == index)
				{
					ins.OnUnitSelection(group.Value);
					break;
				}
				i++;
			}
		}
	}

	private void OnChargeSelection()
	{
		OverworldInspectionSceneHelper.HideUnitVisuals();
		EquipmentVisualHelper.Hide();
		OverworldInspectionSceneHelper.ShowRewardVisual("blueprint");
	}

	/// <summary>
	/// The resource key doubles as the reward visual key.
	/// </summary>
	private void OnResourceSelection(object resourceKey)
	{
		string reward = resourceKey as string;
		OverworldInspectionSceneHelper.HideUnitVisuals();
		EquipmentVisualHelper.Hide();
		OverworldInspectionSceneHelper.ShowRewardVisual(reward);
	}

	private void OnPartHoverStart(int id)
	{
		CIViewBaseCustomizationInfo.ins.OnPartHoverStartInventory(id);
		OverworldInspectionSceneHelper.HideUnitVisuals();
		OverworldInspectionSceneHelper.HideRewardVisual();
		EquipmentVisualHelper.RequestPartPreview(id.GetEquipmentEntity());
	}

	private void OnPartHoverEnd(int id)
	{
		CIViewBaseCustomizationInfo.ins.OnPartHoverEnd(id);
	}

	/// <summary>
	/// Selecting a part previews and pins it, marks its row and plays a cue by rating. It also
	/// clears groupLast so the next unit click reopens that panel, and opens its group's panel in
	/// item mode.
	/// </summary>
	private void OnPartSelection(int id)
	{
		EquipmentEntity equipmentEntity = id.GetEquipmentEntity();
		OverworldInspectionSceneHelper.HideUnitVisuals();
		EquipmentVisualHelper.RequestPartPreview(equipmentEntity);
		CIViewBaseCustomizationInfo.ins.OnPartPinned(id, false, true);
		OverworldInspectionSceneHelper.HideRewardVisual();
		groupLast = null;
		ResetSelection();
		PlayRatingAudio(equipmentEntity);
		if (selectorsByEquipmentID.ContainsKey(id))
		{
			selectorsByEquipmentID[id].scrollElement.buttonBody.available = false;
		}
		if (groupsByEquipmentID.ContainsKey(id))
		{
			SalvageGroup salvageGroup = groupsByEquipmentID[id];
			CIViewDebriefingGroupInfo.ins.OpenWithGroup(salvageGroup, false);
		}
	}

	private void OnSubsystemHoverStart(int id)
	{
		CIViewBaseCustomizationInfo.ins.OnSubsystemHoverStart(id);
		OverworldInspectionSceneHelper.HideRewardVisual();
		OverworldInspectionSceneHelper.HideUnitVisuals();
		EquipmentVisualHelper.RequestSubsystemPreview(id.GetEquipmentEntity());
	}

	private void OnSubsystemHoverEnd(int id)
	{
		CIViewBaseCustomizationInfo.ins.OnSubsystemHoverEnd(id);
	}

	/// <summary>
	/// Subsystem counterpart of OnPartSelection, using the subsystem preview and pin.
	/// </summary>
	private void OnSubsystemSelection(int id)
	{
		EquipmentEntity equipmentEntity = id.GetEquipmentEntity();
		OverworldInspectionSceneHelper.HideUnitVisuals();
		EquipmentVisualHelper.RequestSubsystemPreview(equipmentEntity);
		OverworldInspectionSceneHelper.HideRewardVisual();
		groupLast = null;
		CIViewBaseCustomizationInfo.ins.OnSubsystemPinned(id, true);
		ResetSelection();
		PlayRatingAudio(equipmentEntity);
		if (selectorsByEquipmentID.ContainsKey(id))
		{
			selectorsByEquipmentID[id].scrollElement.buttonBody.available = false;
		}
		if (groupsByEquipmentID.ContainsKey(id))
		{
			SalvageGroup salvageGroup = groupsByEquipmentID[id];
			CIViewDebriefingGroupInfo.ins.OpenWithGroup(salvageGroup, false);
		}
	}

	/// <summary>
	/// Makes every row clickable; the selection handlers then disable the chosen row's button to
	/// mark the current selection.
	/// </summary>
	private void ResetSelection()
	{
		foreach (CIScrollViewElement entry in scrollView.entries)
		{
			entry.buttonBody.available = true;
		}
	}

	/// <summary>
	/// Cancels any running tween on the same widget, so rapid changes restart the pulse instead of
	/// stacking.
	/// </summary>
	private void PingWidget(UIWidget widget)
	{
		if (widget != null)
		{
			GameObject widgetObject = widget.gameObject;
			LeanTween.cancelIfTweening(widgetObject);
			LTDescr tween = LeanTween.value(widgetObject, 0f, 1f, pingDuration);
			tween.setIgnoreTimeScale(useUnScaledTime: true);
			tween.setOnUpdate(PingAnimation);
			tween.setOnUpdateParam(widget.transform);
		}
	}

	/// <summary>
	/// The scale is lerped from 1 to pingScale by the curve value at this progress.
	/// </summary>
	private void PingAnimation(float value, object transformArg)
	{
		if (transformArg is Transform transform)
		{
			float t = pingCurve.Evaluate(value);
			transform.localScale = Vector3.one * Mathf.Lerp(1f, pingScale, t);
		}
	}

	/// <summary>
	/// Rating 4 plays orange, 3 blue and 2 green. Anything else, including a missing rating
	/// (counted as 1), plays white.
	/// </summary>
	private void PlayRatingAudio(EquipmentEntity entity)
	{
		if (entity == null)
		{
			return;
		}
		string audioEvent = "ui_salvage_select_white";
		int rating = (entity.hasRating ? entity.rating.i : 1);
		if (rating == 4)
		{
			audioEvent = "ui_salvage_select_orange";
		}
		else if (rating == 3)
		{
			audioEvent = "ui_salvage_select_blue";
		}
		else if (rating == 2)
		{
			audioEvent = "ui_salvage_select_green";
		}
		AudioUtility.CreateAudioEvent(audioEvent);
	}

	/// <summary>
	/// Takes items of friendly units in group order until the running cost would pass the budget;
	/// root items are not considered. Each item is priced as currently set, take unless marked
	/// dismantle, and items of non-friendly units also add to the total without being taken. For
	/// example with budget 50 and costs 20, 20 and 15, the first two are taken and the third stops
	/// the walk at 55.
	/// </summary>
	private void AutoRecoverChoiceLimit()
	{
		if (groups.Count <= 0)
		{
			return;
		}
		int costTotal = 0;
		foreach (KeyValuePair<int, SalvageGroup> group in groups)
		{
			SalvageGroup value = group.Value;
			foreach (EquipmentEntity entity in value.entities)
			{
				bool dismantled = entity.hasSalvageSelection && entity.salvageSelection.dismantle;
				int salvageCost = EquipmentUtility.GetSalvageCost(entity, dismantled, group.Value.costMultiplier);
				costTotal += salvageCost;
				if (costTotal > budgetLast)
				{
					return;
				}
				if (CombatUIUtility.IsUnitFriendly(value.unitPersistentID.GetPersistentEntity()))
				{
					OnEquipmentDecisionTake(value, entity.id.id);
				}
			}
		}
	}

	/// <summary>
	/// Takes every item of each friendly unit's group through the header handler, with no budget
	/// check.
	/// </summary>
	private void AutoRecoverChoice()
	{
		if (groups.Count > 0)
		{
			foreach (KeyValuePair<int, SalvageGroup> group in groups)
			{
				SalvageGroup value = group.Value;
				if (CombatUIUtility.IsUnitFriendly(value.unitPersistentID.GetPersistentEntity()))
				{
					OnHeaderDecisionTake(value);
				}
			}
		}
	}

	private void OnMechFrameDecisionToggle(object groupArg)
	{
		OnMechFrameDecisionChange(groupArg);
	}

	private void OnMechFrameDecisionReset(object groupArg)
	{
		OnMechFrameDecisionChange(groupArg, isReset: true);
	}

	/// <summary>
	/// Toggles a unit's frame mark, or clears it on reset, keeping amountSelectedMechFrame in step.
	/// When the count passes the free slots, the first other marked unit in selectorsByUnitID is
	/// unmarked; with 1 free slot, marking B while A is marked leaves only B. A marked unit has all
	/// its items set to skip, so its cost becomes the frame cost alone.
	/// </summary>
	private void OnMechFrameDecisionChange(object groupArg, bool isReset = false)
	{
		if (!(groupArg is SalvageGroup salvageGroup))
		{
			return;
		}
		int unitPersistentID = salvageGroup.unitPersistentID;
		PersistentEntity unit = unitPersistentID.GetPersistentEntity();
		// Free slots are the base unit_slots stat minus currentUnitMech.
		int slotsAvailable = BasePartUtility.GetBaseStatAsInt("unit_slots") - currentUnitMech;
		// Only units with a header in the current layout can change.
		if (selectorsByUnitID.ContainsKey(unitPersistentID))
		{
			unit.isSalvageUnitFrame = !isReset && !unit.isSalvageUnitFrame;
			this.amountSelectedMechFrame += (unit.isSalvageUnitFrame ? 1 : (-1));
			if (amountSelectedMechFrame > slotsAvailable)
			{
				foreach (KeyValuePair<int, CIHelperEquipmentSelectorSalvage> item in selectorsByUnitID)
				{
					int key = item.Key;
					CIHelperEquipmentSelectorSalvage selector = item.Value;
					PersistentEntity otherUnit = key.GetPersistentEntity();
					if (key != unitPersistentID && otherUnit.isSalvageUnitFrame)
					{
						otherUnit.isSalvageUnitFrame = false;
						selector.ConfigureForMechFrame(otherUnit);
						amountSelectedMechFrame--;
						break;
					}
				}
			}
			selectorsByUnitID[unitPersistentID].ConfigureForMechFrame(unit);
			if (unit.isSalvageUnitFrame)
			{
				OnHeaderDescisionMechFrameSkip(salvageGroup);
			}
		}
		RefreshOutputInfo();
	}

	private bool IsSalvageUnitFrame(SalvageGroup group)
	{
		PersistentEntity persistentEntity = group.unitPersistentID.GetPersistentEntity();
		if (persistentEntity != null)
		{
			return persistentEntity.isSalvageUnitFrame;
		}
		return false;
	}

	/// <summary>
	/// Adds to currentUnitMech, which RedrawSalvageList resets first. It counts one per intact unit
	/// linked to the player base, and one per active, uncancelled, unfinished workshop_build action
	/// whose project outputs units, however many units that project outputs.
	/// </summary>
	private void GetCurrentUnitMech()
	{
		PersistentContext persistent = Contexts.sharedInstance.persistent;
		int id = IDUtility.playerBasePersistent.id.id;
		foreach (PersistentEntity child in persistent.GetEntitiesWithEntityLinkPersistentParent(id))
		{
			if (child.isUnitTag && !child.isDestroyed && !child.isWrecked)
			{
				currentUnitMech++;
			}
		}
		foreach (OverworldActionEntity action in Contexts.sharedInstance.overworldAction.GetEntitiesWithDataKeyOverworldAction("workshop_build"))
		{
			if (!action.isDestroyed && !action.isCancelled && !action.isCompleted && action.isActive && action.hasPayloadWorkshopProject)
			{
				DataContainerWorkshopProject project = DataMultiLinker<DataContainerWorkshopProject>.GetEntry(action.payloadWorkshopProject.projectKey, false);
				if (project != null && project.outputUnits != null && project.outputUnits.Count != 0)
				{
					currentUnitMech++;
				}
			}
		}
	}

	/// <summary>
	/// Fills the budget by dismantling. Every unit group is first set to skip, and all their items
	/// are gathered and sorted by cached scrap_value, highest first. Then, for each group, three
	/// passes over the whole sorted list dismantle intact parts, then wrecked parts, then intact
	/// subsystems, pricing each with that group's cost multiplier. The walk stops at the first item
	/// that would pass the budget, and wrecked subsystems are left skipped.
	/// </summary>
	private void MaxSupplyReturns()
	{
		partSortedBySupply.Clear();
		if (groups.Count > 0)
		{
			int costTotal = 0;
			foreach (KeyValuePair<int, SalvageGroup> pair in groups)
			{
				SalvageGroup group = pair.Value;
				List<EquipmentEntity> entities = group.entities;
				OnHeaderDecisionSkip(group);
				foreach (EquipmentEntity entity in entities)
				{
					partSortedBySupply.Add(entity);
				}
			}
			// Comparing b to a sorts in descending order.
			partSortedBySupply.Sort((EquipmentEntity a, EquipmentEntity b) => DataHelperStats.GetCachedStatForPart("scrap_value", b).CompareTo(DataHelperStats.GetCachedStatForPart("scrap_value", a)));
			UnityEngine.Debug.Log(partSortedBySupply.ToStringFormatted(true, (EquipmentEntity e) => IDUtility.ToLog(e), true));
			foreach (KeyValuePair<int, SalvageGroup> pair in groups)
			{
				SalvageGroup group = pair.Value;
				foreach (EquipmentEntity entity in partSortedBySupply)
				{
					bool intact = !entity.isWrecked;
					if (intact)
					{
						int salvageCost = EquipmentUtility.GetSalvageCost(entity, dismantled: true, group.costMultiplier);
						if (entity.isPart && intact)
						{
							costTotal += salvageCost;
							if (costTotal > budgetLast)
							{
								return;
							}
							OnEquipmentDecisionDismantle(group, entity.id.id);
						}
					}
				}
				if (costTotal > budgetLast)
				{
					return;
				}
				foreach (EquipmentEntity entity in partSortedBySupply)
				{
					bool intact = !entity.isWrecked;
					if (!intact)
					{
						int salvageCost = EquipmentUtility.GetSalvageCost(entity, dismantled: true, group.costMultiplier);
						if (entity.isPart && !intact)
						{
							costTotal += salvageCost;
							if (costTotal > budgetLast)
							{
								return;
							}
							OnEquipmentDecisionDismantle(group, entity.id.id);
						}
					}
				}
				if (costTotal > budgetLast)
				{
					return;
				}
				foreach (EquipmentEntity entity in partSortedBySupply)
				{
					bool intact = !entity.isWrecked;
					if (intact)
					{
						int salvageCost = EquipmentUtility.GetSalvageCost(entity, dismantled: true, group.costMultiplier);
						if (entity.isSubsystem && intact)
						{
							costTotal += salvageCost;
							if (costTotal > budgetLast)
							{
								return;
							}
							OnEquipmentDecisionDismantle(group, entity.id.id);
						}
					}
				}
			}
		}
	}
}
