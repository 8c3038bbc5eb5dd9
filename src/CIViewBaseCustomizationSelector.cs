/*
 * Lists the player's parts or subsystems in a scrolling picker, lets the player filter them by
 * equipment group and sort them by one of several modes, and either attaches them to the selected
 * unit or multi-selects them for scrapping and detaching. One of the four Rebuild methods gathers
 * candidate entities into partsLast or subsystemsLast and records the socket or hardpoint.
 * RefreshGroupList then works out which filter groups apply, and RedrawPartList or
 * RedrawSubsystemList applies the remembered filter, sorts with the current SortingMode and fills
 * pooled loadout entries. Whether the inventory field is set decides the mode: with an inventory
 * view bound, clicks toggle selection; without one, long presses attach to the unit chosen in
 * CIViewBaseLoadout and hovering previews on the unit model. The last socket, hardpoint, filter
 * key, sort mode and sort direction persist across rebuilds in fields of the single instance
 * stored in ins.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using JetBrains.Annotations;
using Rewired;
using System;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using PhantomBrigade.Game;

/// <summary>
/// Awake registers the instance in ins, and Start wires the buttons and builds the filter menu
/// once; every later rebuild reuses those entries and the pooled list entries.
/// </summary>
public class CIViewBaseCustomizationSelector : CIViewWithInputHints, IViewScaled, IViewLocalized
{
	/// <summary>
	/// Set in Awake; IsSafe and the static tutorial header hooks read it.
	/// </summary>
	public static CIViewBaseCustomizationSelector ins;
	public CIScrollView scrollView;
	public GameObject holderList;
	public GameObject holderEmpty;
	public UIHideable hideableBlocker;
	public Collider colliderBlocker;
	public GameObject holderHeaderEquipment;
	public GameObject holderHeaderLivery;
	public CIHelperLoadoutEntry entryPrefabLoadout;
	public CIScrollViewElementSimple entryPrefabLivery;

	/// <summary>
	/// Set by BindToInventory and cleared by BindToHangar; the redraw, hover and selection code
	/// branch on whether it is null to choose between selection mode and attach mode.
	/// </summary>
	[System.NonSerialized] public CIViewInventory inventory;

	public UILabel labelFilterName;
	public UISprite spriteFilterIcon;
	public CIButton buttonFilterList;
	public UIHideable hideableFilterList;
	public CIScrollView scrollViewFilterList;
	public CIScrollViewElementSimple entryFilter;
	public UILabel labelSortName;
	public CIButton buttonSortList;
	public UIHideable hideableSortList;
	public CIScrollView scrollViewSortList;
	public CIScrollViewElementSimple entrySort;
	public CIButton buttonSortOrder;
	public UISprite spriteSortOrder;

	public static class DirectoryKeys
	{
		public const string allParts = "all_parts";
		public const string allSubsystems = "all_subsystems";
	}

	public struct Filter
	{
		public string name;
		public string icon;
	}

	public static class FilterKeys
	{
		/// <summary>
		/// Key of the group that stands for no filtering; RefreshGroupList needs a group data entry
		/// under this key and adds it to the found groups before any other.
		/// </summary>
		public const string all = "all";
	}

	public enum PartSort
	{
		Name,
		Level
	}

	public enum SubsystemSort
	{
		Name,
		Level
	}

	public static class SortingKeys
	{
		public const string level = "level";
		public const string quality = "quality";
		public const string group = "group";
	}

	/// <summary>
	/// Pairs a key and a localized label with comparers for parts and subsystems. Each comparer
	/// receives the direction multiplier (1 ascending, -1 descending) from ComparePartForSorting or
	/// CompareSubsystemForSorting and decides for itself which tie-breakers it flips.
	/// </summary>
	public class SortingMode
	{
		public string key;
		public string text;
		public Func<EquipmentEntity, EquipmentEntity, int, int> funcPart;
		public Func<EquipmentEntity, EquipmentEntity, int, int> funcSubsystem;
	}

	public GameObject holderSelection;
	public UILabel labelSelectionCount;
	public UILabel labelSelectionHint;
	public CIButton buttonSelectionScrapFully;
	public CIButton buttonSelectionScrapAndDetach;
	public CIButton buttonSelectionDetach;
	public CIButton buttonSelectionReset;
	public CIButton buttonSelectionSelectAll;
	public CIButton buttonSelectionInvert;
	/// <summary>
	/// RedrawSelectionStatus places the i-th active selection button at buttonPositionBaseline plus
	/// i times buttonPositionOffset.
	/// </summary>
	public Vector3 buttonPositionBaseline;
	public Vector3 buttonPositionOffset;
	/// <summary>
	/// buttonsSelection holds every bulk-action button so RedrawSelectionStatus can hide the ones
	/// outside the active list; the active list is buttonsSelectionParts or
	/// buttonsSelectionSubsystems, depending on inventoryLastUsedForParts.
	/// </summary>
	public List<CIButton> buttonsSelection;
	public List<CIButton> buttonsSelectionParts;
	public List<CIButton> buttonsSelectionSubsystems;

	public UISprite spriteBackgroundMain;
	public UISprite spriteBackgroundBlocker;

	public float timeoutInteraction = 0.5f;
	/// <summary>
	/// Seconds that RequestBlocker keeps the input blocker up before DisableBlocker runs.
	/// </summary>
	public float timeoutBlocker = 1f;

	private Dictionary<string, CIScrollViewElementSimple> entriesFilter = new Dictionary<string, CIScrollViewElementSimple>();
	protected Dictionary<string, CIScrollViewElementSimple> entriesSort = new Dictionary<string, CIScrollViewElementSimple>();
	/// <summary>
	/// Both maps are rebuilt on every list redraw and hold only the entries currently shown, so
	/// select-all, invert, range selection and the selected count all work on visible items only.
	/// </summary>
	private Dictionary<int, CIHelperLoadoutEntry> entriesEquipmentByID = new Dictionary<int, CIHelperLoadoutEntry>();
	private Dictionary<string, CIHelperLoadoutEntry> entriesEquipmentByKey = new Dictionary<string, CIHelperLoadoutEntry>();
	/// <summary>
	/// One pool of loadout entries serves both the part and the subsystem lists; entries are reused
	/// in order, and surplus ones are deactivated rather than destroyed.
	/// </summary>
	private List<CIHelperLoadoutEntry> equipmentSelectorPool = new List<CIHelperLoadoutEntry>();
	private List<CIHelperEquipmentLivery> liverySelectorPool = new List<CIHelperEquipmentLivery>();

	/// <summary>
	/// partsFound holds everything RebuildForInventoryParts gathered, destroyed entities included;
	/// partsLast is the socket-compatible, non-destroyed subset that filtering, grouping and
	/// sorting read.
	/// </summary>
	private List<EquipmentEntity> partsFound = new List<EquipmentEntity>();
	private List<EquipmentEntity> subsystemsFound = new List<EquipmentEntity>();
	/// <summary>
	/// True after a part rebuild and false after a subsystem rebuild. It decides which list
	/// RedrawAnyEquipmentList redraws, which bulk-action buttons show, and whether
	/// RefreshSortingModes offers the level mode.
	/// </summary>
	private bool inventoryLastUsedForParts = true;
	private Dictionary<string, string> filterHistoryPerDirectory = new Dictionary<string, string>();

	private float blockerTimer = 0f;
	private string socketLast;
	private string hardpointLast;
	private bool sortOrderAscending = false;
	/// <summary>
	/// Key of the last requested filter group. It survives rebuilds and is honoured only when the
	/// current list contains that group; otherwise the list is shown unfiltered.
	/// </summary>
	public string filterLast;
	private List<EquipmentEntity> entitiesFiltered = new List<EquipmentEntity>();
	private List<EquipmentEntity> partsLast = new List<EquipmentEntity>();
	private List<EquipmentEntity> subsystemsLast = new List<EquipmentEntity>();
	private List<string> liveriesLast = new List<string>();
	/// <summary>
	/// Scroll index of the range-selection anchor; -1 means no anchor, and RemoveLastSelectionIndex
	/// restores that value.
	/// </summary>
	private int lastSelectedEquipmentIndex = -1;

	/// <summary>
	/// Equipment IDs picked for bulk actions; the scrap and detach handlers read it, and every list
	/// redraw empties it through ResetEquipmentSelection.
	/// </summary>
	private HashSet<int> selectedEquipmentIDs = new HashSet<int>();
	/// <summary>
	/// Filled by RefreshGroupList from the current list: groupKeysFound gives quick membership
	/// tests for filter checks, and groupsFound keeps the entries in sortable order for the filter
	/// menu.
	/// </summary>
	private HashSet<string> groupKeysFound = new HashSet<string>();
	private List<DataContainerEquipmentGroup> groupsFound = new List<DataContainerEquipmentGroup>();
	/// <summary>
	/// Filled by the detach and scrap handlers and not emptied after they finish, so its count also
	/// decides whether RedrawAnyEquipmentList closes the filter menu.
	/// </summary>
	private HashSet<EquipmentEntity> subsystemsToDetach = new HashSet<EquipmentEntity>();

	private List<SortingMode> sortingModes;
	private SortingMode sortingModeLast = null;
	/// <summary>
	/// Position of sortingModeLast inside sortingModes, kept in step by RefreshSortingModes and
	/// OnSortList.
	/// </summary>
	private int sortingModeIndexLast = 0;

	private PartSort sortPartLast;
	private SubsystemSort sortSubsystemLast;

	private Action sortCallbackPart;
	private Action sortCallbackSubsystem;

	/// <summary>
	/// Refreshed from the base select modifier button in UpdateActive; click handlers read it to
	/// choose between toggling and replacing the selection, to allow range selection, and as the
	/// modifier flag passed to AttachPartToUnit.
	/// </summary>
	private bool modifierPressed;
	private bool modifierActiveLast;

	/// <summary>
	/// RefreshScaling offsets the list from this anchor by half the list width and half the height
	/// of its visible rows.
	/// </summary>
	public Vector3 scrollViewPositionBase = new Vector3(16f, -152f, 0f);

	/// <summary>
	/// True only when an instance has registered itself in Awake and the application is in play
	/// mode.
	/// </summary>
	private static bool IsSafe()
	{
		return ins != null && Application.isPlaying;
	}

	public Dictionary<int, CIHelperLoadoutEntry> GetEntriesByID()
	{
		return entriesEquipmentByID;
	}

	/// <summary>
	/// Awake runs before any Start, so other views can reach this instance through ins from their
	/// own Start onwards.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		ins = this;
	}

	/// <summary>
	/// sortingModes must exist before sortingModes[0] is read below; RefreshSortingModes always
	/// produces at least two modes.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		sortCallbackPart = RedrawPartList;
		sortCallbackSubsystem = RedrawSubsystemList;

		RefreshSortingModes();

		// inventoryLastUsedForParts starts out true, so the first mode at this point is the level
		// sort.
		sortingModeLast = sortingModes[0];
		sortingModeIndexLast = 0;
		labelSortName.text = sortingModeLast.text;

		ResetFilterHistory();

		hideableFilterList.SetVisible(false, false);
		hideableSortList.SetVisible(false, false);

		// The arrow points up (90 degrees) for ascending and down for descending; OnSortOrder uses
		// the same mapping.
		spriteSortOrder.transform.rotation = Quaternion.Euler(0f, 0f, sortOrderAscending ? 90f : -90f);

		buttonFilterList.callbackOnClick = new UICallback(OnFilterList);
		buttonSortList.callbackOnClick = new UICallback(OnSortList);
		buttonSortOrder.callbackOnClick = new UICallback(OnSortOrder);

		// The destructive bulk actions fire only on a long press, while reset, select-all and
		// invert react to a normal click.
		buttonSelectionScrapFully.callbackOnClickLong = new UICallback(OnSelectionScrapFully);
		buttonSelectionScrapAndDetach.callbackOnClickLong = new UICallback(OnSelectionScrapAndDetach);
		buttonSelectionDetach.callbackOnClickLong = new UICallback(OnSelectionDetach);
		buttonSelectionReset.callbackOnClick = new UICallback(ResetEquipmentSelection);
		buttonSelectionSelectAll.callbackOnClick = new UICallback(OnSelectionSelectAll);
		buttonSelectionInvert.callbackOnClick = new UICallback(OnSelectionInvert);

		{
			// Creates one filter menu entry per group flagged visibleInFilters, keyed by group
			// key. Entries start hidden, and RefreshGroupList later shows only those that match
			// the listed equipment. Each entry's confirm callback carries its group key into
			// OnFilterRequest.
			var groupEntries = DataMultiLinker<DataContainerEquipmentGroup>.data;
			var entryParent = scrollViewFilterList.panel.transform;
			entriesFilter.Clear();
			foreach (var kvp in groupEntries)
			{
				string groupKey = kvp.Key;
				DataContainerEquipmentGroup groupEntry = kvp.Value;
				if (groupEntry == null || !groupEntry.visibleInFilters)
				{
					continue;
				}

				var sortEntry = UIHelper.CreateUIObject(entryFilter, entryParent);
				sortEntry.name = groupEntry.key;
				sortEntry.callbackOnConfirm = new UICallback(OnFilterRequest, groupKey);
				// Groups without an icon fall back to the generic all-parts icon, the same
				// fallback RedrawCurrentGroupInfo uses for the header.
				var spriteName = string.IsNullOrEmpty(groupEntry.icon) ? "s_icon_l32_part_arch_all" : groupEntry.icon;
				sortEntry.SetIconSprite(0, spriteName);
				entriesFilter.Add(groupKey, sortEntry);

				sortEntry.gameObject.SetActive(false);
			}

			// Labels are set in a separate pass so that RefreshLocalization can re-run only the
			// text part without recreating entries.
			RefreshFilterEntries();
		}

		RefreshColliderList();
	}

	/// <summary>
	/// Rebuilds the mode list from scratch with freshly localized labels: group and quality, with
	/// level inserted in front while parts are listed. When the count differs from the previous
	/// list, the chosen mode is looked up again by key. For example, with quality chosen at index 2
	/// of [level, group, quality], switching to subsystems gives [group, quality] and the index
	/// becomes 1. A chosen level mode is not found and falls back to group at index 0.
	/// </summary>
	private void RefreshSortingModes()
	{
		int countPrev = sortingModes == null ? 0 : sortingModes.Count;
		sortingModes = new List<SortingMode>
		{
			new SortingMode { key = SortingKeys.group, text = Txt.Get("ui_base", "inventory_sort_group"), funcPart = ComparePartForSortingByGroup, funcSubsystem = CompareSubsystemForSortingByGroup },
			new SortingMode { key = SortingKeys.quality, text = Txt.Get("ui_base", "inventory_sort_quality"), funcPart = ComparePartForSortingByQuality, funcSubsystem = CompareSubsystemForSortingByQuality },
		};

		if (inventoryLastUsedForParts)
		{
			sortingModes.Insert(0, new SortingMode { key = SortingKeys.level, text = Txt.Get("ui_base", "inventory_sort_level"), funcPart = ComparePartForSortingByLevel, funcSubsystem = CompareSubsystemForSortingByLevel });
		}

		if (sortingModeLast != null && (sortingModes).Count != countPrev)
		{
			int indexFound = -1;
			for (int i = 0; i < (sortingModes).Count; i++)
			{
				if (sortingModeLast.key == sortingModes[i].key)
				{
					indexFound = i;
					break;
				}
			}

			if (indexFound < 0)
			{
				sortingModeIndexLast = 0;
				sortingModeLast = sortingModes[0];
			}
			else
			{
				sortingModeIndexLast = indexFound;
			}

			// The sort label is refreshed only on this path; when the count is unchanged, both the
			// index and the previously chosen mode object are kept and the label keeps its text.
			labelSortName.text = sortingModeLast.text;
		}
	}

	/// <summary>
	/// Pushes each group's textName onto its existing filter entry; groups that have no entry,
	/// because they are not visible in filters, are skipped.
	/// </summary>
	private void RefreshFilterEntries()
	{
		foreach (var kvp in DataMultiLinker<DataContainerEquipmentGroup>.data)
		{
			string groupKey = kvp.Key;
			DataContainerEquipmentGroup groupEntry = kvp.Value;
			if (entriesFilter.ContainsKey(groupKey) && entriesFilter[groupKey] != null)
			{
				entriesFilter[groupKey].SetText(0, groupEntry.textName);
			}
		}
	}

	/// <summary>
	/// Caches the modifier state so that click callbacks, which run outside this method, can read
	/// it.
	/// </summary>
	protected override void UpdateActive()
	{
		Rewired.Player player = InputHelper.player;
		modifierPressed = player.GetButton(InputAction.BaseSelectModifier);
	}

	/// <summary>
	/// Fits the backgrounds, the row count and the selection holder to the current UI resolution;
	/// scrollView.cells is assigned before UpdatePanel is called.
	/// </summary>
	public void RefreshScaling(UIRoot root)
	{
		Vector2Int gui = UIHelper.GetUIResolution(root, true);

		{
			spriteBackgroundMain.height = gui.y;
			// Rows are floor((height - 246) / entryHeight). With a UI 1080 high and entries 64
			// high, that is floor(834 / 64) = 13 rows, so the list moves down by round(13 * 64 *
			// 0.5) = 416 from scrollViewPositionBase.
			int rows = Mathf.FloorToInt((float)(gui.y - 150 - 16 - 80) / (float)scrollView.entryHeight);
			float offsetV = Mathf.RoundToInt(rows * scrollView.entryHeight * 0.5f);
			float offsetH = Mathf.RoundToInt(scrollView.widgetMain.width * 0.5f);
			scrollView.cells = rows;
			scrollView.UpdatePanel();
			scrollView.transform.localPosition = scrollViewPositionBase + new Vector3(offsetH, -offsetV, 0f);
		}

		{
			spriteBackgroundBlocker.height = gui.y - 80;
		}

		{
			// Follows the bottom edge: for a UI 1080 high, the holder sits at y = -1016.
			holderSelection.transform.localPosition = new Vector3(320, -gui.y + 64);
		}
	}

	/// <summary>
	/// Binding an inventory view switches the list into selection mode before TryEntry is called.
	/// </summary>
	public void BindToInventory(CIViewInventory inventory)
	{
		this.inventory = inventory;
		TryEntry();
	}

	/// <summary>
	/// Clearing inventory switches the list into attach mode, where a long press attaches equipment
	/// to the unit selected in the hangar.
	/// </summary>
	public void BindToHangar()
	{
		this.inventory = null;
		TryEntry();
	}

	/// <summary>
	/// In hangar mode, the hovered part is previewed on the unit model in socketLast, and the
	/// secondary info panel opens when that socket already holds a part. In inventory mode, only
	/// the info panel and the standalone part preview are updated.
	/// </summary>
	private void OnPartHoverStart(int id)
	{
		if (inventory == null)
		{
			CIViewBaseCustomizationInfo.ins.OnPartHoverStartCustomization(id);

			PersistentEntity unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
			EquipmentEntity partEquipped = EquipmentUtility.GetPartInUnit(unitEntity, socketLast);

			if (partEquipped != null)
			{
				CIViewBaseCustomizationInfo.insSecondary.TryEntry();
			}

			// Prevent preview of right-side weapon if there's an ultraheavy weapon already equipped (and vice versa)
			if (socketLast == "equipment_left")
			{
				// A defensive part is not previewed in the left socket while the right socket
				// holds a heavyweight part: the model is reset instead, although the info panel
				// above has already been updated. The right-socket branch below mirrors this.
				EquipmentEntity partEquippedInRightSocket = EquipmentUtility.GetPartInUnit(unitEntity, "equipment_right");
				if (partEquippedInRightSocket != null && EquipmentUtility.IsPartTaggedAs(partEquippedInRightSocket, "type_heavyweight"))
				{
					EquipmentEntity partPreview = IDUtility.GetEquipmentEntity(id);
					if (partPreview != null && EquipmentUtility.IsPartTaggedAs(partPreview, "type_defensive"))
					{
						// Abort update step on the model
						CIViewBaseCustomizationRoot.ins.ResetPartModel(socketLast);
						return;
					}
				}
			}
			else if (socketLast == "equipment_right")
			{
				EquipmentEntity partEquippedInLeftSocket = EquipmentUtility.GetPartInUnit(unitEntity, "equipment_left");
				if (partEquippedInLeftSocket != null && EquipmentUtility.IsPartTaggedAs(partEquippedInLeftSocket, "type_defensive"))
				{
					EquipmentEntity partPreview = IDUtility.GetEquipmentEntity(id);
					if (partPreview != null && EquipmentUtility.IsPartTaggedAs(partPreview, "type_heavyweight"))
					{
						// Abort update step on the model
						CIViewBaseCustomizationRoot.ins.ResetPartModel(socketLast);
						return;
					}
				}
			}

			// Reached only when no heavyweight and defensive pairing was detected for the hovered
			// part.
			CIViewBaseCustomizationRoot.ins.UpdatePartModel(socketLast, id, false, false);
		}
		else
		{
			CIViewBaseCustomizationInfo.ins.OnPartHoverStartInventory(id);
			EquipmentVisualHelper.RequestPartPreview(IDUtility.GetEquipmentEntity(id));
		}
	}

	/// <summary>
	/// In hangar mode, the secondary panel closes and the model in socketLast is reset; in
	/// inventory mode, the preview falls back to the pinned part or is hidden.
	/// </summary>
	private void OnPartHoverEnd(int id)
	{
		CIViewBaseCustomizationInfo.ins.OnPartHoverEnd(id);

		if (inventory == null)
		{
			CIViewBaseCustomizationInfo.insSecondary.TryExit();
			CIViewBaseCustomizationRoot.ins.ResetPartModel(socketLast);
		}
		else
		{
			// Ensure that customization info is ready to present pinned part's info
			EquipmentEntity pinnedPart = CIViewBaseCustomizationInfo.ins.GetPartPinned();
			if (pinnedPart == null)
			{
				EquipmentVisualHelper.Hide();
			}
			else
			{
				EquipmentVisualHelper.RequestPartPreview(pinnedPart);
			}
		}
	}

	/// <summary>
	/// Hangar mode previews the subsystem on the model at socketLast and hardpointLast, which
	/// RebuildForHardpoint sets; inventory mode uses the standalone preview.
	/// </summary>
	private void OnSubsystemHoverStart(int id)
	{
		if (inventory == null)
		{
			CIViewBaseCustomizationInfo.ins.OnSubsystemHoverStart(id);
			CIViewBaseCustomizationRoot.ins.UpdateSubsystemModel(socketLast, hardpointLast, id);
		}
		else
		{
			CIViewBaseCustomizationInfo.ins.OnSubsystemHoverStart(id);
			EquipmentVisualHelper.RequestSubsystemPreview(IDUtility.GetEquipmentEntity(id));
		}
	}

	/// <summary>
	/// Hangar mode resets the model at socketLast and hardpointLast; inventory mode falls back to
	/// the pinned subsystem's preview, or hides it.
	/// </summary>
	private void OnSubsystemHoverEnd(int id)
	{
		if (inventory == null)
		{
			CIViewBaseCustomizationInfo.ins.OnSubsystemHoverEnd(id);
			CIViewBaseCustomizationRoot.ins.ResetSubsystemModel(socketLast, hardpointLast);
		}
		else
		{
			CIViewBaseCustomizationInfo.ins.OnSubsystemHoverEnd(id);

			// Same as equivalent part code - make sure pinned element is presented properly
			EquipmentEntity pinnedSubsystem = CIViewBaseCustomizationInfo.ins.GetSubsystemPinned();
			if (pinnedSubsystem == null)
			{
				EquipmentVisualHelper.Hide();
			}
			else
			{
				EquipmentVisualHelper.RequestSubsystemPreview(pinnedSubsystem);
			}
		}
	}

	/// <summary>
	/// Makes the next redraw show everything, since TryGeneralFilterHistory treats the all key as
	/// no filter.
	/// </summary>
	public void ResetFilterHistory()
	{
		filterLast = FilterKeys.all;
	}

	/// <summary>
	/// Called by the attach and detach handlers: shows the blocker overlay, enables its collider,
	/// and schedules DisableBlocker after timeoutBlocker seconds.
	/// </summary>
	private void RequestBlocker()
	{
		hideableBlocker.SetVisible(true, true);
		colliderBlocker.enabled = true;
		Co.Delay(timeoutBlocker, DisableBlocker);
	}

	private void DisableBlocker()
	{
		hideableBlocker.SetVisible(false, false);
		colliderBlocker.enabled = false;
	}

	public void RefreshLastContext()
	{
	}

	/// <summary>
	/// Builds the part list from the owner's inventory plus the salvageable parts on salvageable
	/// units linked to the owner, then narrows it to the parts that fit socket; a null or empty
	/// socket keeps every non-destroyed part. Bulk-action buttons show only for the player's base.
	/// With refreshFilters false, the filter menu keeps its previous groups.
	/// </summary>
	public void RebuildForInventoryParts(PersistentEntity inventoryOwner, string socket = null, bool refreshFilters = true)
	{
		if (inventoryOwner == null)
		{
			UnityEngine.Debug.LogWarning("Failed to update inventory selector view due to null inventory owner reference");
			return;
		}

		inventoryLastUsedForParts = true;
		// Called after the flag changes, so the level mode is present while parts are listed.
		RefreshSortingModes();

		hardpointLast = null;
		socketLast = socket;

		// Make selection buttons visible only when player base loadout is used
		bool inventoryOwnerIsPlayer = inventoryOwner == IDUtility.playerBasePersistent;
		holderSelection.SetActive(inventoryOwnerIsPlayer);

		// Collect all relevant parts
		partsFound.Clear();

		// - Inventory parts
		var partInventoryFull = EquipmentUtility.GetPartsInInventory(inventoryOwner);
		if (partInventoryFull != null && partInventoryFull.Count > 0)
		{
			foreach (var equipmentEntity in partInventoryFull)
			{
				partsFound.Add(equipmentEntity);
			}
		}

		// - Salvageable mech bay stuff
		var groupEntities = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(inventoryOwner.id.id);
		// Only unit-tagged entities flagged salvageable contribute, and from those only the parts
		// individually flagged salvageable.
		foreach (var groupEntity in groupEntities)
		{
			if (!groupEntity.isUnitTag)
			{
				continue;
			}

			if (!groupEntity.isUnitSalvageable)
			{
				continue;
			}

			var partInventoryMechbay = EquipmentUtility.GetPartsInUnit(groupEntity);
			foreach (EquipmentEntity equipmentEntity in partInventoryMechbay)
			{
				if (equipmentEntity.isSalvageable)
				{
					partsFound.Add(equipmentEntity);
				}
			}
		}

		// The empty case also clears the selection and closes the filter menu; partsLast keeps its
		// contents from the previous rebuild.
		if (partsFound.Count == 0)
		{
			Debug.LogWarning($"Owner {inventoryOwner.nameInternal.s} has no part inventory");
			holderList.SetActive(false);
			holderEmpty.SetActive(true);
			ResetEquipmentSelection();
			SetFilterList(false);
			return;
		}

		// Convert to a different array that only includes parts that can be used in the specified position
		partsLast.Clear();
		bool noSocket = string.IsNullOrEmpty(socket);

		foreach (var equipmentEntity in partsFound)
		{
			if (equipmentEntity.isDestroyed)
			{
				continue;
			}

			PartBlueprint partBlueprint = equipmentEntity.partBlueprint;
			if (noSocket || partBlueprint.sockets.Contains(socket))
			{
				partsLast.Add(equipmentEntity);
			}
		}

		// Both menus close before the filter groups are recomputed from the new partsLast.
		SetFilterList(false);
		SetSortList(false);
		if (refreshFilters)
		{
			RefreshGroupList(true);
		}

		RedrawPartList();
	}

	/// <summary>
	/// Hangar variant for one socket: it uses only the owner's own inventory, with no salvage, and
	/// keeps parts whose blueprint lists socket. It always hides the bulk-action buttons and does
	/// not call RefreshSortingModes. Its empty case returns without clearing the selection or
	/// closing the menus.
	/// </summary>
	public void RebuildForSocket(EquipmentEntity partEquipped, PersistentEntity inventoryOwner, string socket, bool refreshFilters = true)
	{
		if (inventoryOwner == null)
		{
			UnityEngine.Debug.LogWarning("Failed to update inventory selector view due to null inventory owner reference");
			return;
		}

		socketLast = socket;
		hardpointLast = null;
		inventoryLastUsedForParts = true;

		// Make selection buttons visible only when player base loadout is used
		holderSelection.SetActive(false);

		// Setup list
		var partInventory = EquipmentUtility.GetPartsInInventory(inventoryOwner);
		if (partInventory == null || partInventory.Count == 0)
		{
			Debug.LogWarning($"Owner {inventoryOwner.nameInternal.s} has no part inventory");
			holderList.SetActive(false);
			holderEmpty.SetActive(true);
			return;
		}

		partsLast.Clear();
		foreach (var equipmentEntity in partInventory)
		{
			if (equipmentEntity.isDestroyed)
			{
				continue;
			}

			PartBlueprint partBlueprint = equipmentEntity.partBlueprint;
			if (!partBlueprint.sockets.Contains(socket))
			{
				continue;
			}

			partsLast.Add(equipmentEntity);
		}

		SetFilterList(false);
		SetSortList(false);
		if (refreshFilters)
		{
			RefreshGroupList(true);
		}

		RedrawPartList();
	}

	/// <summary>
	/// Rebuilds the visible list from partsLast. The remembered filter group applies when it
	/// matches anything; otherwise every enabled, intact part with a tag cache is shown. The result
	/// is sorted, bound to pooled entries, and the selection is cleared.
	/// </summary>
	public void RedrawPartList()
	{
		RemoveLastSelectionIndex();

		entriesEquipmentByID.Clear();
		entriesEquipmentByKey.Clear();
		scrollView.ClearEntries(false);
		if (partsLast == null)
		{
			Debug.LogWarning("Failed to redraw part list, no entity list available");
			return;
		}

		bool buttonsVisible = inventory != null;

		entitiesFiltered.Clear();
		// Fills entitiesFiltered only when filterLast names a group present in the current list;
		// in every other case filter stays null.
		TryGeneralFilterHistory(false, out var filter);

		// A filter that matches nothing also falls back to the full list, and the header keeps
		// whatever RefreshGroupList last set.
		if (entitiesFiltered.Count == 0 || filter == null)
		{
			foreach (var equipmentEntity in partsLast)
			{
				if (!equipmentEntity.isEnabled)
				{
					continue;
				}
				if (equipmentEntity.isDestroyed)
				{
					continue;
				}
				if (!equipmentEntity.isPart)
				{
					continue;
				}
				if (!equipmentEntity.hasTagCache)
				{
					continue;
				}

				entitiesFiltered.Add(equipmentEntity);
			}
		}
		else
		{
			RedrawCurrentGroupInfo(filter);
		}

		// Sorting uses sortingModeLast and sortOrderAscending as they stand at this call.
		entitiesFiltered.Sort(ComparePartForSorting);

		int entryIndex = 0;
		int poolCount = equipmentSelectorPool.Count;

		for (int i = 0; i < entitiesFiltered.Count; i++)
		{
			EquipmentEntity equipmentEntity = entitiesFiltered[i];
			int partID = equipmentEntity.id.id;

			CIHelperLoadoutEntry loadoutEntry;
			// entryIndex advances only on reuse; once it reaches the pool size captured above,
			// every further entry is created and appended to the pool.
			if (entryIndex < poolCount)
			{
				loadoutEntry = equipmentSelectorPool[entryIndex];
				loadoutEntry.gameObject.SetActive(true);
				entryIndex += 1;
			}
			else
			{
				loadoutEntry = UIHelper.CreateUIObject(entryPrefabLoadout, scrollView.panel.transform);
				equipmentSelectorPool.Add(loadoutEntry);
			}

			scrollView.entries.Add(loadoutEntry.scrollElement);
			// Add throws on a repeated key, so IDs and internal names must be unique across the
			// listed parts.
			entriesEquipmentByID.Add(partID, loadoutEntry);
			entriesEquipmentByKey.Add(equipmentEntity.nameInternal.s, loadoutEntry);
			loadoutEntry.ConfigureForPart(equipmentEntity, buttonsVisible, 264);
			loadoutEntry.name = $"Part_{i}_{IDUtility.ToLog(equipmentEntity)}";

			CIButton buttonBody = loadoutEntry.scrollElement.buttonBody;
			// Pooled entries keep the callbacks from their previous use, so the hover and click
			// callbacks are rebound to this part's ID and the unused click mode is cleared.
			UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnHoverStart, OnPartHoverStart, partID);
			UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnHoverEnd, OnPartHoverEnd, partID);

			// Attach mode attaches on a long press; selection mode handles a plain click through
			// OnEquipmentSelectionVariable.
			if (!buttonsVisible)
			{
				UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnClickLong, OnPartAttachAttempt, partID);
				buttonBody.callbackOnClick = null;
				buttonBody.longPressUsed = true;
			}
			else
			{
				UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnClick, OnEquipmentSelectionVariable, partID);
				buttonBody.callbackOnClickLong = null;
				buttonBody.longPressUsed = false;
			}
		}

		// Pool slots at or beyond the number of shown entries are hidden; with a pool of 20 and 12
		// parts shown, slots 12 to 19 are deactivated.
		int entriesShown = scrollView.entries.Count;
		for (int i = equipmentSelectorPool.Count - 1; i >= entriesShown; i--)
		{
			equipmentSelectorPool[i].scrollElement.gameObject.SetActive(false);
		}

		// Livery entries share the panel and are hidden by every equipment redraw.
		for (int i = 0; i < liverySelectorPool.Count; i++)
		{
			liverySelectorPool[i].scrollElement.gameObject.SetActive(false);
		}

		bool anyParts = entriesEquipmentByID.Count > 0;
		holderList.SetActive(anyParts);
		holderEmpty.SetActive(!anyParts);

		if (anyParts)
		{
			// Force rebuild on button positions because of replicated overlay elements in pooled loadout selectors
			scrollView.OnEntryListChanged(false, true);
		}
		// Every redraw ends with an empty selection, so changing the sort or the filter drops any
		// selection.
		ResetEquipmentSelection();
		RefreshColliderList();
	}

	/// <summary>
	/// Wraps the active mode's part comparer with the direction multiplier: 1 when ascending, -1
	/// when descending, which is the starting state. A null part sorts before a non-null one when
	/// ascending and after it when descending; two nulls are equal. With no active mode, every pair
	/// compares equal.
	/// </summary>
	private int ComparePartForSorting(EquipmentEntity part1, EquipmentEntity part2)
	{
		// Ascending order - reorder multiplier
		int orderMultiplier = sortOrderAscending ? 1 : -1;

		if (part1 == null)
		{
			return part2 == null ? 0 : -1 * orderMultiplier;
		}
		if (part2 == null)
		{
			return 1 * orderMultiplier;
		}

		if (sortingModeLast != null)
		{
			return sortingModeLast.funcPart(part1, part2, orderMultiplier);
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Orders by average part level, then by rating (a missing rating counts as 1), both following
	/// the direction. Next come the first socket key in ordinal order, whatever the direction, then
	/// the preset key and internal name, flipped against it. When descending, a level 3 part comes
	/// before a level 2 one (1 times -1), while otherwise equal names run A to Z.
	/// </summary>
	private int ComparePartForSortingByLevel(EquipmentEntity part1, EquipmentEntity part2, int orderMultiplier)
	{
		float levelAverage1 = DataHelperStats.GetAveragePartLevel(part1);
		float levelAverage2 = DataHelperStats.GetAveragePartLevel(part2);

		int levelComparison = levelAverage1.CompareTo(levelAverage2);
		if (levelComparison != 0)
		{
			return levelComparison * orderMultiplier;
		}

		// Fewer ratings = higher priority
		int rating1 = part1.hasRating ? part1.rating.i : 1;
		int rating2 = part2.hasRating ? part2.rating.i : 1;
		int ratingComparison = rating1.CompareTo(rating2);
		if (ratingComparison != 0)
		{
			return ratingComparison * orderMultiplier;
		}

		string socket1 = part1.partBlueprint.sockets.FirstOrDefault();
		string socket2 = part2.partBlueprint.sockets.FirstOrDefault();

		int socketComparison = string.Compare(socket1, socket2, StringComparison.Ordinal);
		if (socketComparison != 0)
		{
			return socketComparison;
		}

		string presetName1 = part1.hasDataKeyPartPreset ? part1.dataKeyPartPreset.s : null;
		string presetName2 = part2.hasDataKeyPartPreset ? part2.dataKeyPartPreset.s : null;

		int presetNameComparison = string.Compare(presetName1, presetName2, StringComparison.Ordinal);
		if (presetNameComparison != 0)
		{
			return presetNameComparison * -orderMultiplier;
		}

		string displayName1 = part1.nameInternal.s;
		string displayName2 = part2.nameInternal.s;

		return string.Compare(displayName1, displayName2, StringComparison.CurrentCultureIgnoreCase) * -orderMultiplier;
	}

	/// <summary>
	/// Rating comes first and follows the direction. The average-level tie-break is always
	/// reversed, so among equal ratings the higher level is listed first in both directions. The
	/// socket, preset key and name tie-breaks work as in the level mode.
	/// </summary>
	private int ComparePartForSortingByQuality(EquipmentEntity part1, EquipmentEntity part2, int orderMultiplier)
	{
		int rating1 = part1.hasRating ? part1.rating.i : 1;
		int rating2 = part2.hasRating ? part2.rating.i : 1;

		// higher quality = lower rating
		int ratingComparison = rating1.CompareTo(rating2);
		if (ratingComparison != 0)
		{
			return ratingComparison * orderMultiplier;
		}

		// higher level = lower average level
		float levelAverage1 = DataHelperStats.GetAveragePartLevel(part1);
		float levelAverage2 = DataHelperStats.GetAveragePartLevel(part2);

		int levelComparison = levelAverage1.CompareTo(levelAverage2);
		if (levelComparison != 0)
		{
			return levelComparison * -1;
		}

		// socket
		string socket1 = part1.partBlueprint.sockets.FirstOrDefault();
		string socket2 = part2.partBlueprint.sockets.FirstOrDefault();

		int socketComparison = string.Compare(socket1, socket2, StringComparison.Ordinal);
		if (socketComparison != 0)
		{
			return socketComparison;
		}

		string presetName1 = part1.hasDataKeyPartPreset ? part1.dataKeyPartPreset.s : null;
		string presetName2 = part2.hasDataKeyPartPreset ? part2.dataKeyPartPreset.s : null;
		int presetNameComparison = string.Compare(presetName1, presetName2, StringComparison.Ordinal);
		if (presetNameComparison != 0)
		{
			return presetNameComparison * -orderMultiplier;
		}

		string displayName1 = part1.nameInternal.s;
		string displayName2 = part2.nameInternal.s;

		return string.Compare(displayName1, displayName2, StringComparison.CurrentCultureIgnoreCase) * -orderMultiplier;
	}

	/// <summary>
	/// The group comes from the part preset's groupMainKey and is compared with
	/// CompareGroupsForSorting, flipped against the direction, so when descending the lower group
	/// priority comes first. Ties continue with rating and level, both following the direction,
	/// then socket, preset key and name.
	/// </summary>
	private int ComparePartForSortingByGroup(EquipmentEntity part1, EquipmentEntity part2, int orderMultiplier)
	{
		string groupKey1 = part1.hasDataLinkPartPreset ? part1.dataLinkPartPreset.data.groupMainKey : string.Empty;
		string groupKey2 = part2.hasDataLinkPartPreset ? part2.dataLinkPartPreset.data.groupMainKey : string.Empty;

		var group1 = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey1);
		var group2 = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey2);

		int groupComparison = CompareGroupsForSorting(group1, group2);
		if (groupComparison != 0)
		{
			return groupComparison * -orderMultiplier;
		}

		// Continue with quality sorting

		// higher quality = fewer ratings
		int rating1 = part1.hasRating ? part1.rating.i : 1;
		int rating2 = part2.hasRating ? part2.rating.i : 1;

		int ratingComparison = rating1.CompareTo(rating2);
		if (ratingComparison != 0)
		{
			return ratingComparison * orderMultiplier;
		}

		// higher level = fewer levels
		float levelAverage1 = DataHelperStats.GetAveragePartLevel(part1);
		float levelAverage2 = DataHelperStats.GetAveragePartLevel(part2);

		int levelComparison = levelAverage1.CompareTo(levelAverage2);
		if (levelComparison != 0)
		{
			return levelComparison * orderMultiplier;
		}

		string socket1 = part1.partBlueprint.sockets.FirstOrDefault();
		string socket2 = part2.partBlueprint.sockets.FirstOrDefault();
		int socketComparison = string.Compare(socket1, socket2, StringComparison.Ordinal);

		if (socketComparison != 0)
		{
			return socketComparison;
		}

		string presetName1 = part1.hasDataKeyPartPreset ? part1.dataKeyPartPreset.s : null;
		string presetName2 = part2.hasDataKeyPartPreset ? part2.dataKeyPartPreset.s : null;
		int presetNameComparison = string.Compare(presetName1, presetName2, StringComparison.Ordinal);

		if (presetNameComparison != 0)
		{
			return presetNameComparison * -orderMultiplier;
		}

		string displayName1 = part1.nameInternal.s;
		string displayName2 = part2.nameInternal.s;

		return string.Compare(displayName1, displayName2, StringComparison.CurrentCultureIgnoreCase) * -orderMultiplier;
	}

	/// <summary>
	/// Same wrapper for subsystems, except that a null first argument returns -1 whatever the
	/// direction, while a null second argument follows the direction.
	/// </summary>
	private int CompareSubsystemForSorting(EquipmentEntity ss1, EquipmentEntity ss2)
	{
		// Ascending order - reorder multiplier
		int orderMultiplier = sortOrderAscending ? 1 : -1;

		if (ss1 == null)
		{
			return ss2 == null ? 0 : -1;
		}
		if (ss2 == null)
		{
			return 1 * orderMultiplier;
		}

		if (sortingModeLast != null)
		{
			return sortingModeLast.funcSubsystem(ss1, ss2, orderMultiplier);
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Compares the first processed hardpoint key, then the parent key, both ordinal and unaffected
	/// by direction, then the localized name flipped against the direction; no level value is read.
	/// </summary>
	private int CompareSubsystemForSortingByLevel(EquipmentEntity ss1, EquipmentEntity ss2, int orderMultiplier)
	{
		var data1 = ss1.dataLinkSubsystem.data;
		var data2 = ss2.dataLinkSubsystem.data;

		string slotKey1 = data1.hardpointsProcessed.FirstOrDefault();
		string slotKey2 = data2.hardpointsProcessed.FirstOrDefault();

		int slotComparison = string.Compare(slotKey1, slotKey2, StringComparison.Ordinal);
		if (slotComparison != 0)
		{
			return slotComparison;
		}

		var group1 = data1.parent;
		var group2 = data2.parent;
		int groupComparison = string.Compare(group1, group2, StringComparison.Ordinal);
		if (groupComparison != 0)
		{
			return groupComparison;
		}

		string typeName1 = data1.textNameProcessed?.s;
		string typeName2 = data2.textNameProcessed?.s;
		return string.Compare(typeName1, typeName2, StringComparison.CurrentCultureIgnoreCase) * (-orderMultiplier);
	}

	/// <summary>
	/// The data rating comes first and follows the direction, then hardpoint, parent and name, as
	/// in the level comparer.
	/// </summary>
	private int CompareSubsystemForSortingByQuality(EquipmentEntity ss1, EquipmentEntity ss2, int orderMultiplier)
	{
		var data1 = ss1.dataLinkSubsystem.data;
		var data2 = ss2.dataLinkSubsystem.data;

		int quality1 = data1.rating;
		int quality2 = data2.rating;

		int qualityComparison = quality1.CompareTo(quality2);
		if (qualityComparison != 0)
		{
			return qualityComparison * orderMultiplier;
		}

		string slotKey1 = data1.hardpointsProcessed.FirstOrDefault();
		string slotKey2 = data2.hardpointsProcessed.FirstOrDefault();

		int slotComparison = string.Compare(slotKey1, slotKey2, StringComparison.Ordinal);
		if (slotComparison != 0)
		{
			return slotComparison;
		}

		var group1 = data1.parent;
		var group2 = data2.parent;
		int groupComparison = string.Compare(group1, group2, StringComparison.Ordinal);
		if (groupComparison != 0)
		{
			return groupComparison;
		}

		string typeName1 = data1.textNameProcessed?.s;
		string typeName2 = data2.textNameProcessed?.s;
		return string.Compare(typeName1, typeName2, StringComparison.CurrentCultureIgnoreCase) * -orderMultiplier;
	}

	/// <summary>
	/// Hardpoint and parent are compared first, so subsystems stay clustered by slot and parent;
	/// rating then follows the direction, and the name is flipped against it.
	/// </summary>
	private int CompareSubsystemForSortingByGroup(EquipmentEntity ss1, EquipmentEntity ss2, int orderMultiplier)
	{
		var data1 = ss1.dataLinkSubsystem.data;
		var data2 = ss2.dataLinkSubsystem.data;

		string slotKey1 = data1.hardpointsProcessed.FirstOrDefault();
		string slotKey2 = data2.hardpointsProcessed.FirstOrDefault();

		int slotComparison = string.Compare(slotKey1, slotKey2, StringComparison.Ordinal);
		if (slotComparison != 0)
		{
			return slotComparison;
		}

		var group1 = data1.parent;
		var group2 = data2.parent;
		int groupComparison = string.Compare(group1, group2, StringComparison.Ordinal);
		if (groupComparison != 0)
		{
			return groupComparison;
		}

		int quality1 = data1.rating;
		int quality2 = data2.rating;
		int qualityComparison = quality1.CompareTo(quality2);
		if (qualityComparison != 0)
		{
			return qualityComparison * orderMultiplier;
		}

		string typeName1 = data1.textNameProcessed?.s;
		string typeName2 = data2.textNameProcessed?.s;
		return string.Compare(typeName1, typeName2, StringComparison.CurrentCultureIgnoreCase) * -orderMultiplier;
	}

	/// <summary>
	/// Null groups sort first; otherwise lower priority comes first, then the localized name and
	/// then the key, case-insensitively. Used both for ordering parts by group and for ordering the
	/// filter menu.
	/// </summary>
	private int CompareGroupsForSorting(DataContainerEquipmentGroup g1, DataContainerEquipmentGroup g2)
	{
		if (g1 == null)
		{
			return g2 == null ? 0 : -1;
		}
		if (g2 == null)
		{
			return 1;
		}

		int prioritygComparison = g1.priority.CompareTo(g2.priority);
		if (prioritygComparison != 0)
		{
			return prioritygComparison;
		}

		int textNameComparison = string.Compare(g1.textName, g2.textName, StringComparison.CurrentCultureIgnoreCase);
		if (textNameComparison != 0)
		{
			return textNameComparison;
		}

		return string.Compare(g1.key, g2.key, StringComparison.CurrentCultureIgnoreCase);
	}

	/// <summary>
	/// Ratings 1, 2 and 3 add a tiered sound; any other value, including 0 for an entity without a
	/// rating, plays only the generic equip sound that always follows. The subsystem attach uses it
	/// too.
	/// </summary>
	private void PlayPartAttachmentAudio(EquipmentEntity part)
	{
		int rating = Mathf.Max(part.hasRating ? part.rating.i : 0);
		switch (rating)
		{
			case 1: AudioUtility.CreateAudioEvent("ui_customize_part_equip_common"); break;
			case 2: AudioUtility.CreateAudioEvent("ui_customize_part_equip_uncommon"); break;
			case 3: AudioUtility.CreateAudioEvent("ui_customize_part_equip_rare"); break;
		}
		AudioUtility.CreateAudioEvent("ui_customize_part_equip");
	}

	/// <summary>
	/// Attaches the part to the selected unit's selected socket. It then makes sure a heavyweight
	/// right-hand part and a defensive left-hand part are never both equipped: the other one goes
	/// back to the player base inventory, its model is reset, and a log message is added. Unit
	/// info, pinning, the model and the input blocker are updated afterwards.
	/// </summary>
	private void OnPartAttachAttempt(int partID)
	{
		EquipmentEntity partEquipment = IDUtility.GetEquipmentEntity(partID);
		PersistentEntity unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
		string socket = CIViewBaseLoadout.selectedUnitSocket;

		// Restrict weapon attachment to mech loadout during tutorial
		if (socket == "equipment_right" && CIViewTutorial.ins.IsTutorialMatching("base_introduction", 5))
		{
			return;
		}

		// Attaching clears the new-arrival mark on the part.
		if (partEquipment.isInventoryAddition)
		{
			partEquipment.isInventoryAddition = false;
		}

		PlayPartAttachmentAudio(partEquipment);
		// The modifier state is passed as the last argument of AttachPartToUnit.
		bool modifierActive = modifierPressed;
		EquipmentUtility.AttachPartToUnit(partEquipment, unitEntity, socket, true, IDUtility.playerBasePersistent, true, modifierActive);
		CIViewBaseLoadout.ins.RedrawLastContext();

		// Restrict attaching ultraheavy weapon if defensive item is equipped
		if (socket == "equipment_right" && EquipmentUtility.IsPartTaggedAs(partEquipment, "type_heavyweight"))
		{
			EquipmentEntity equippedShield = EquipmentUtility.GetPartInUnit(unitEntity, "equipment_left");
			if (equippedShield != null && EquipmentUtility.IsPartTaggedAs(equippedShield, "type_defensive"))
			{
				EquipmentUtility.AttachPartToInventory(equippedShield, IDUtility.playerBasePersistent);
				Debug.Log("Detached shield due to currently equipped weapon being ultra-heavy");
				CIViewBaseCustomizationRoot.ins.ResetPartModel("equipment_left");
				CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_equipment_blocked_shield_ultraheavy"));
			}
		}

		// Restrict equipping shield if the ultraheavy weapon is already equipped
		if (socket == "equipment_left" && EquipmentUtility.IsPartTaggedAs(partEquipment, "type_defensive"))
		{
			EquipmentEntity equippedWeapon = EquipmentUtility.GetPartInUnit(unitEntity, "equipment_right");
			if (equippedWeapon != null && EquipmentUtility.IsPartTaggedAs(equippedWeapon, "type_heavyweight"))
			{
				EquipmentUtility.AttachPartToInventory(equippedWeapon, IDUtility.playerBasePersistent);
				Debug.Log("Detached ultraheavy weapon due to currently equipped item being a shield");
				CIViewBaseCustomizationRoot.ins.ResetPartModel("equipment_right");
				CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_equipment_blocked_ultraheavy_shield"));
			}
		}

		// Runs after the pairing checks, so the unit info reflects the final loadout.
		CIViewBaseUnitInfo.ins.RedrawForUnit(unitEntity);
		CIViewBaseCustomizationInfo.ins.OnPartPinned(partID);
		CIViewBaseCustomizationRoot.ins.UpdatePartModel(socket, partID, true, true);

		RequestBlocker();

		AchievementChecks.CheckPartAttachAchievement();

		// The tutorial advances only for the right-hand socket, the same socket the check at the
		// top restricts.
		if (socket == "equipment_right")
		{
			CIViewTutorial.ins.AdvanceIfTutorialMatches("base_introduction", -1);
		}
	}

	/// <summary>
	/// Returns the part in the selected socket to the player base inventory. If the unit blueprint
	/// maps that socket to a dependent socket, the part there is removed first and its model reset.
	/// A part must be present in the socket, since its ID is read straight away.
	/// </summary>
	private void OnPartDetachAttempt()
	{
		PersistentEntity unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
		string socket = CIViewBaseLoadout.selectedUnitSocket;

		EquipmentEntity partEquipment = EquipmentUtility.GetPartInUnit(unitEntity, socket);
		int partID = partEquipment.id.id;

		// Unequip dependent equipment
		var blueprintContainer = unitEntity.dataLinkUnitBlueprint.data;
		if (blueprintContainer.dependencies != null && blueprintContainer.dependencies.ContainsKey(socket))
		{
			string socketDependency = blueprintContainer.dependencies[socket];
			EquipmentEntity partDependency = EquipmentUtility.GetPartInUnit(unitEntity, socketDependency);

			if (partDependency != null)
			{
				EquipmentUtility.AttachPartToInventory(partDependency, IDUtility.playerBasePersistent);
				CIViewBaseCustomizationRoot.ins.ResetPartModel(socketDependency);
			}
		}

		// Remove the part itself
		AudioUtility.CreateAudioEvent("ui_customize_part_unequip");
		EquipmentUtility.AttachPartToInventory(partEquipment, IDUtility.playerBasePersistent);
		CIViewBaseLoadout.ins.RedrawLastContext();

		CIViewBaseUnitInfo.ins.RedrawForUnit(unitEntity);
		CIViewBaseCustomizationInfo.ins.OnPartUnpinned(partID);
		CIViewBaseCustomizationInfo.ins.OnPartHoverEnd(partID);
		CIViewBaseCustomizationRoot.ins.ResetPartModel(socket);

		RequestBlocker();
	}

	public void CheckAndRemoveArrivalStatus(EquipmentEntity partOrSubsystem)
	{
		int id = partOrSubsystem.id.id;
		if (entriesEquipmentByID.ContainsKey(id))
		{
			var entry = entriesEquipmentByID[id];
		}
	}

	/// <summary>
	/// Replaces the selection with one part, may extend it by range selection, and pins that part
	/// in the info panel.
	/// </summary>
	private void OnPartSelectionIsolated(int equipmentID)
	{
		hideableFilterList.SetVisible(false);

		selectedEquipmentIDs.Clear();
		selectedEquipmentIDs.Add(equipmentID);

		if (DataShortcuts.sim.inventoryRangeSelection)
		{
			RangeSelectionCheck(equipmentID);
		}

		RedrawSelectionStatus();
		CIViewBaseCustomizationInfo.ins.OnPartPinned(equipmentID);
	}

	/// <summary>
	/// Same as the part variant, but with no range selection.
	/// </summary>
	private void OnSubsystemSelectionIsolated(int equipmentID)
	{
		hideableFilterList.SetVisible(false);

		selectedEquipmentIDs.Clear();
		selectedEquipmentIDs.Add(equipmentID);

		RedrawSelectionStatus();
		CIViewBaseCustomizationInfo.ins.OnSubsystemPinned(equipmentID);
	}

	/// <summary>
	/// Selects an item chosen outside this list. The ID must belong to a shown entry, or nothing
	/// changes; pinning and preview follow whether the entity is a part or a subsystem.
	/// </summary>
	public void OnEquipmentSelectionExternal(int equipmentID)
	{
		if (!entriesEquipmentByID.ContainsKey(equipmentID))
		{
			Debug.LogWarning($"Equipment ID {equipmentID} is not present in the currently displayed list, external selection cancelled");
			return;
		}

		hideableFilterList.SetVisible(false);

		selectedEquipmentIDs.Clear();
		selectedEquipmentIDs.Add(equipmentID);

		var equipmentEntity = IDUtility.GetEquipmentEntity(equipmentID);
		if (equipmentEntity != null)
		{
			if (equipmentEntity.isPart)
			{
				CIViewBaseCustomizationInfo.ins.OnPartPinned(equipmentID);
				EquipmentVisualHelper.RequestPartPreview(equipmentEntity);
			}
			else if (equipmentEntity.isSubsystem)
			{
				CIViewBaseCustomizationInfo.ins.OnSubsystemPinned(equipmentID);
				EquipmentVisualHelper.RequestSubsystemPreview(equipmentEntity);
			}
		}

		RedrawSelectionStatus();
	}

	/// <summary>
	/// Click handler in selection mode. With the modifier held, the clicked item is toggled, and
	/// adding it may extend a range from the last anchor; without the modifier, it becomes the only
	/// selection. Exactly one selected item in inventory mode is pinned in the info panel; any
	/// other count unpins everything and closes the panel.
	/// </summary>
	private void OnEquipmentSelectionVariable(int equipmentID)
	{
		hideableFilterList.SetVisible(false);

		if (modifierPressed)
		{
			if (selectedEquipmentIDs.Contains(equipmentID))
			{
				selectedEquipmentIDs.Remove(equipmentID);
				// Removing an item drops the range anchor, so the next modifier click starts a
				// fresh range.
				RemoveLastSelectionIndex();
			}
			else
			{
				selectedEquipmentIDs.Add(equipmentID);

				if (DataShortcuts.sim.inventoryRangeSelection)
				{
					RangeSelectionCheck(equipmentID);
				}
			}
		}
		else
		{
			selectedEquipmentIDs.Clear();
			selectedEquipmentIDs.Add(equipmentID);
		}

		if (selectedEquipmentIDs.Count == 1 && inventory != null)
		{
			int selectedEquipmentID = selectedEquipmentIDs.First();
			var equipmentEntity = IDUtility.GetEquipmentEntity(selectedEquipmentID);
			if (equipmentEntity != null)
			{
				if (equipmentEntity.isPart)
				{
					CIViewBaseCustomizationInfo.ins.OnPartPinned(selectedEquipmentID);
				}
				else if (equipmentEntity.isSubsystem)
				{
					CIViewBaseCustomizationInfo.ins.OnSubsystemPinned(selectedEquipmentID);
				}
			}
		}
		else
		{
			CIViewBaseCustomizationInfo.ins.UnpinEverything();
			CIViewBaseCustomizationInfo.ins.TryExit();
		}

		RedrawSelectionStatus();
	}

	/// <summary>
	/// Adds every shown entry; IDs that are already selected stay as they are.
	/// </summary>
	private void OnSelectionSelectAll()
	{
		CIViewBaseCustomizationInfo.ins.TryExit();
		hideableFilterList.SetVisible(false);

		foreach (var kvp in entriesEquipmentByID)
		{
			int equipmentID = kvp.Key;
			if (!selectedEquipmentIDs.Contains(equipmentID))
			{
				selectedEquipmentIDs.Add(equipmentID);
			}
		}

		RedrawSelectionStatus();
	}

	/// <summary>
	/// Pins are cleared only in inventory mode, but the info panel is asked to close in both modes.
	/// </summary>
	private void ResetEquipmentSelection()
	{
		if (inventory != null)
		{
			CIViewBaseCustomizationInfo.ins.UnpinEverything();
		}
		CIViewBaseCustomizationInfo.ins.TryExit();

		selectedEquipmentIDs.Clear();
		RedrawSelectionStatus();
	}

	/// <summary>
	/// Flips membership for each shown entry: with entries A, B and C and only B selected, the
	/// result is A and C.
	/// </summary>
	private void OnSelectionInvert()
	{
		RemoveLastSelectionIndex();

		CIViewBaseCustomizationInfo.ins.UnpinEverything();
		CIViewBaseCustomizationInfo.ins.TryExit();

		foreach (var kvp in entriesEquipmentByID)
		{
			int equipmentID = kvp.Key;
			if (selectedEquipmentIDs.Contains(equipmentID))
			{
				selectedEquipmentIDs.Remove(equipmentID);
			}
			else
			{
				selectedEquipmentIDs.Add(equipmentID);
			}
		}

		RedrawSelectionStatus();
	}

	/// <summary>
	/// Whenever something is selected, shows the bulk-action buttons that match the listed
	/// equipment type, stacked from the baseline by the offset. With nothing selected, only
	/// select-all remains, at the baseline. Also updates the count label, the hint text and each
	/// entry's toggle sprite.
	/// </summary>
	private void RedrawSelectionStatus()
	{
		bool anySelected = selectedEquipmentIDs.Count > 0;
		bool allSelected = selectedEquipmentIDs.Count == entriesEquipmentByID.Count;
		if (anySelected)
		{
			var buttonsActive = inventoryLastUsedForParts ? buttonsSelectionParts : buttonsSelectionSubsystems;

			for (int i = 0; i < buttonsActive.Count; i++)
			{
				var buttonActive = buttonsActive[i];
				// Three active buttons land at baseline, baseline + offset and baseline + 2 ×
				// offset.
				buttonActive.transform.localPosition = buttonPositionBaseline + buttonPositionOffset * i;
				buttonActive.gameObject.SetActive(true);
			}

			foreach (var button in buttonsSelection)
			{
				if (buttonsActive.Contains(button))
				{
					continue;
				}

				button.gameObject.SetActive(false);
			}

			// Select-all is hidden once every shown entry is selected, even when it belongs to the
			// active list.
			if (allSelected)
			{
				buttonSelectionSelectAll.gameObject.SetActive(false);
			}
		}
		else
		{
			RemoveLastSelectionIndex();

			foreach (var button in buttonsSelection)
			{
				button.gameObject.SetActive(false);
			}

			buttonSelectionSelectAll.gameObject.SetActive(true);
			buttonSelectionSelectAll.transform.localPosition = buttonPositionBaseline;
		}

		labelSelectionCount.text = anySelected ? selectedEquipmentIDs.Count.ToString() : "—";
		labelSelectionHint.text = Txt.Get("ui_base", anySelected ? "inventory_sort_items" : "inventory_sort_no_selections");

		foreach (var kvp in entriesEquipmentByID)
		{
			int equipmentID = kvp.Key;
			bool selected = selectedEquipmentIDs.Contains(equipmentID);
			var loadoutEntry = kvp.Value;
			loadoutEntry.spriteToggle.applyGradient = !selected;
			loadoutEntry.spriteToggle.spriteName = selected ? "s_toggle_on_alt" : "s_toggle_off";
		}
	}

	private void RemoveLastSelectionIndex()
	{
		lastSelectedEquipmentIndex = -1;
	}

	/// <summary>
	/// With the modifier held and a valid earlier anchor at a different index, selects every shown
	/// entry whose scroll index lies between the anchor and the clicked entry, inclusive; anchor 2
	/// and click 5 adds entries 2, 3, 4 and 5. The clicked entry then becomes the new anchor in
	/// every case. The ID must be in entriesEquipmentByID, because it is looked up directly.
	/// </summary>
	private void RangeSelectionCheck(int equipmentID)
	{
		int equipmentIndexCurrent = entriesEquipmentByID[equipmentID].scrollElement.index;
		if (lastSelectedEquipmentIndex != equipmentIndexCurrent && UtilityMath.IsValidIndex(lastSelectedEquipmentIndex, entriesEquipmentByID) && modifierPressed)
		{
			int indexMin;
			int indexMax;

			if (lastSelectedEquipmentIndex < equipmentIndexCurrent)
			{
				indexMin = lastSelectedEquipmentIndex;
				indexMax = equipmentIndexCurrent;
			}
			else
			{
				indexMin = equipmentIndexCurrent;
				indexMax = lastSelectedEquipmentIndex;
			}

			foreach (var kvp in entriesEquipmentByID)
			{
				int equipmentIDOther = kvp.Key;
				int equipmentIndexOther = kvp.Value.scrollElement.index;
				if (equipmentIndexOther >= indexMin && equipmentIndexOther <= indexMax)
				{
					if (!selectedEquipmentIDs.Contains(equipmentIDOther))
					{
						selectedEquipmentIDs.Add(equipmentIDOther);
					}
				}
			}
		}

		lastSelectedEquipmentIndex = equipmentIndexCurrent;
	}

	/// <summary>
	/// Subsystem counterpart of RebuildForInventoryParts. It gathers the owner's inventory
	/// subsystems plus the salvageable subsystems fitted to non-salvageable parts on salvageable
	/// units. It then keeps those whose processed hardpoints include hardpoint, or every
	/// non-destroyed one when hardpoint is null or empty. socketLast is left as it was.
	/// </summary>
	public void RebuildForInventorySubsystems(PersistentEntity inventoryOwner, string hardpoint = null, bool refreshFilters = true)
	{
		if (inventoryOwner == null)
		{
			UnityEngine.Debug.LogWarning("Failed to update inventory selector view due to null inventory owner reference");
			return;
		}

		inventoryLastUsedForParts = false;
		RefreshSortingModes();

		hardpointLast = hardpoint;

		// Make selection buttons visible only when player base loadout is used
		bool inventoryOwnerIsPlayer = inventoryOwner == IDUtility.playerBasePersistent;
		holderSelection.SetActive(inventoryOwnerIsPlayer);

		// Collect all relevant subsystems
		subsystemsFound.Clear();

		// - Inventory subsystems
		var subsystemInventoryFull = EquipmentUtility.GetSubsystemsInInventory(inventoryOwner);
		if (subsystemInventoryFull != null && subsystemInventoryFull.Count > 0)
		{
			foreach (var equipmentEntity in subsystemInventoryFull)
			{
				subsystemsFound.Add(equipmentEntity);
			}
		}

		// - Salvageable subsystems in non-salvageable mech bay parts
		var groupEntities = Contexts.sharedInstance.persistent.GetEntitiesWithEntityLinkPersistentParent(inventoryOwner.id.id);
		foreach (var groupEntity in groupEntities)
		{
			if (!groupEntity.isUnitTag)
			{
				continue;
			}

			if (!groupEntity.isUnitSalvageable)
			{
				continue;
			}

			var partInventoryMechbay = EquipmentUtility.GetPartsInUnit(groupEntity);
			// Parts that are themselves salvageable are skipped; only subsystems inside parts
			// without that flag are collected.
			foreach (EquipmentEntity partEntity in partInventoryMechbay)
			{
				if (partEntity.isSalvageable)
				{
					continue;
				}

				var subsystemsInPart = EquipmentUtility.GetSubsystemsInPart(partEntity);
				foreach (EquipmentEntity equipmentEntity in subsystemsInPart)
				{
					if (equipmentEntity.isSalvageable)
					{
						subsystemsFound.Add(equipmentEntity);
					}
				}
			}
		}

		if (subsystemsFound.Count == 0)
		{
			Debug.LogWarning($"Owner {inventoryOwner.nameInternal.s} has no subsystem inventory");
			holderList.SetActive(false);
			holderEmpty.SetActive(true);
			ResetEquipmentSelection();
			SetFilterList(false);
			return;
		}

		// Convert to a different array that only includes subsystems that can be used in the specified hardpoint
		subsystemsLast.Clear();
		bool noHardpoint = string.IsNullOrEmpty(hardpoint);
		foreach (var equipmentEntity in subsystemsFound)
		{
			if (equipmentEntity.isDestroyed)
			{
				continue;
			}

			var blueprint = equipmentEntity.dataLinkSubsystem.data;
			if (noHardpoint || blueprint.hardpointsProcessed.Contains(hardpoint))
			{
				subsystemsLast.Add(equipmentEntity);
			}
		}

		SetFilterList(false);
		SetSortList(false);

		if (refreshFilters)
		{
			RefreshGroupList(false);
		}

		RedrawSubsystemList();
	}

	/// <summary>
	/// Hangar variant for one hardpoint: it uses only the owner's inventory, requires hardpoint
	/// among each subsystem's processed hardpoints, hides the bulk-action buttons, and does not
	/// rebuild the sorting modes. The empty case returns with no warning and no selection reset.
	/// </summary>
	public void RebuildForHardpoint(EquipmentEntity subsystemEquipped, PersistentEntity inventoryOwner, string socket, string hardpoint, bool refreshFilters = true)
	{
		if (inventoryOwner == null)
		{
			UnityEngine.Debug.LogWarning("Failed to update inventory selector view due to null inventory owner reference");
			return;
		}

		socketLast = socket;
		hardpointLast = hardpoint;
		inventoryLastUsedForParts = false;

		// Make selection buttons visible only when player base loadout is used
		holderSelection.SetActive(false);

		var subsystemInventory = EquipmentUtility.GetSubsystemsInInventory(inventoryOwner);
		if (subsystemInventory == null || subsystemInventory.Count == 0)
		{
			holderList.SetActive(false);
			holderEmpty.SetActive(true);
			return;
		}

		subsystemsLast.Clear();
		foreach (var equipmentEntity in subsystemInventory)
		{
			if (equipmentEntity.isDestroyed)
			{
				continue;
			}

			var subsystemEntity = equipmentEntity.dataLinkSubsystem.data;
			if (!subsystemEntity.hardpointsProcessed.Contains(hardpoint))
			{
				continue;
			}

			subsystemsLast.Add(equipmentEntity);
		}

		SetFilterList(false);
		SetSortList(false);

		if (refreshFilters)
		{
			RefreshGroupList(false);
		}

		RedrawSubsystemList();
	}

	/// <summary>
	/// Mirrors RedrawPartList for subsystemsLast; the unfiltered path requires a subsystem data
	/// link instead of a tag cache, and entries are named after the subsystem data key.
	/// </summary>
	public void RedrawSubsystemList()
	{
		RemoveLastSelectionIndex();

		entriesEquipmentByID.Clear();
		entriesEquipmentByKey.Clear();
		scrollView.ClearEntries(false);
		if (subsystemsLast == null)
		{
			Debug.LogWarning("Failed to redraw subsystem list, no entity list available");
			return;
		}

		bool buttonsVisible = inventory != null;

		entitiesFiltered.Clear();
		TryGeneralFilterHistory(true, out var filter);

		if (entitiesFiltered.Count == 0 || filter == null)
		{
			foreach (var equipmentEntity in subsystemsLast)
			{
				if (!equipmentEntity.isEnabled)
				{
					continue;
				}
				if (equipmentEntity.isDestroyed)
				{
					continue;
				}
				if (!equipmentEntity.isSubsystem)
				{
					continue;
				}
				if (!equipmentEntity.hasDataLinkSubsystem)
				{
					continue;
				}

				entitiesFiltered.Add(equipmentEntity);
			}
		}
		else
		{
			RedrawCurrentGroupInfo(filter);
		}

		entitiesFiltered.Sort(CompareSubsystemForSorting);

		int poolCount = equipmentSelectorPool.Count;
		int entryIndex = 0;

		for (int i = 0; i < entitiesFiltered.Count; i++)
		{
			EquipmentEntity equipmentEntity = entitiesFiltered[i];
			int subsystemID = equipmentEntity.id.id;

			CIHelperLoadoutEntry loadoutEntry;
			if (entryIndex < poolCount)
			{
				loadoutEntry = equipmentSelectorPool[entryIndex];
				loadoutEntry.gameObject.SetActive(true);
				entryIndex += 1;
			}
			else
			{
				loadoutEntry = UIHelper.CreateUIObject(entryPrefabLoadout, scrollView.panel.transform);
				equipmentSelectorPool.Add(loadoutEntry);
			}

			scrollView.entries.Add(loadoutEntry.scrollElement);
			entriesEquipmentByID.Add(subsystemID, loadoutEntry);
			entriesEquipmentByKey.Add(equipmentEntity.nameInternal.s, loadoutEntry);
			loadoutEntry.ConfigureForSubsystem(equipmentEntity, buttonsVisible, 264);
			loadoutEntry.name = $"Subsystem_{i}_{equipmentEntity.dataKeySubsystem.s}";

			CIButton buttonBody = loadoutEntry.scrollElement.buttonBody;
			UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnHoverStart, OnSubsystemHoverStart, subsystemID);
			UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnHoverEnd, OnSubsystemHoverEnd, subsystemID);
			
			if (!buttonsVisible)
			{
				UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnClickLong, OnSubsystemAttachAttempt, subsystemID);
				buttonBody.callbackOnClick = null;
				buttonBody.longPressUsed = true;
			}
			else
			{
				UIHelper.ReplaceCallbackInt(ref buttonBody.callbackOnClick, OnEquipmentSelectionVariable, subsystemID);
				buttonBody.callbackOnClickLong = null;
				buttonBody.longPressUsed = false;
			}
		}

		int entriesShown = scrollView.entries.Count;
		for (int i = equipmentSelectorPool.Count - 1; i >= entriesShown; i--)
		{
			equipmentSelectorPool[i].scrollElement.gameObject.SetActive(false);
		}

		for (int i = 0; i < liverySelectorPool.Count; i++)
		{
			liverySelectorPool[i].scrollElement.gameObject.SetActive(false);
		}

		bool anySubsystems = entriesEquipmentByID.Count > 0;
		holderList.SetActive(anySubsystems);
		holderEmpty.SetActive(!anySubsystems);

		if (anySubsystems)
		{
			scrollView.OnEntryListChanged(false, true);
		}
		ResetEquipmentSelection();
		RefreshColliderList();
	}

	/// <summary>
	/// Applies filterLast to partsLast or subsystemsLast. The filter is used only when the key is
	/// set, is not the all key, and names one of the groups found for the current list; otherwise
	/// filter is null and entitiesFiltered stays empty. Matching items must carry the key in their
	/// data's groupFilterKeys, and parts also need a part preset link.
	/// </summary>
	private void TryGeneralFilterHistory(bool IsSubsystem, out DataContainerEquipmentGroup filter)
	{
		filter = null;

		if (string.IsNullOrEmpty(filterLast))
		{
			return;
		}

		// After a complete RefreshGroupList, groupKeysFound holds the all group, so a count above
		// 1 means that at least one real group exists.
		bool entryFoundInFilter = filterLast != FilterKeys.all && groupKeysFound.Count > 1 && groupKeysFound.Contains(filterLast);
		if (!entryFoundInFilter)
		{
			return;
		}

		filter = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(filterLast);
		if (filter == null)
		{
			return;
		}

		if (!IsSubsystem)
		{
			foreach (var equipmentEntity in partsLast)
			{
				if (!equipmentEntity.isEnabled)
				{
					continue;
				}
				if (equipmentEntity.isDestroyed)
				{
					continue;
				}
				if (!equipmentEntity.isPart)
				{
					continue;
				}
				if (!equipmentEntity.hasDataLinkPartPreset)
				{
					continue;
				}

				var partData = equipmentEntity.dataLinkPartPreset.data;
				if (partData.groupFilterKeys == null || partData.groupFilterKeys.Count == 0)
				{
					continue;
				}

				if (partData.groupFilterKeys.Contains(filter.key))
				{
					entitiesFiltered.Add(equipmentEntity);
				}
			}
		}
		else
		{
			foreach (var equipmentEntity in subsystemsLast)
			{
				if (!equipmentEntity.isEnabled)
				{
					continue;
				}
				if (equipmentEntity.isDestroyed)
				{
					continue;
				}
				if (!equipmentEntity.isSubsystem)
				{
					continue;
				}
				if (!equipmentEntity.hasDataLinkSubsystem)
				{
					continue;
				}

				var subsystemData = equipmentEntity.dataLinkSubsystem.data;
				if (subsystemData.groupFilterKeys == null || subsystemData.groupFilterKeys.Count == 0)
				{
					continue;
				}

				if (subsystemData.groupFilterKeys.Contains(filter.key))
				{
					entitiesFiltered.Add(equipmentEntity);
				}
			}
		}
	}

	/// <summary>
	/// Fits the subsystem into the part in the selected socket at the selected hardpoint, then
	/// updates the loadout, unit info, pinning and model as the part attach does, without any
	/// pairing checks.
	/// </summary>
	private void OnSubsystemAttachAttempt(int subsystemID)
	{
		EquipmentEntity subsystemEntity = IDUtility.GetEquipmentEntity(subsystemID);
		PersistentEntity unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
		string socket = CIViewBaseLoadout.selectedUnitSocket;
		string hardpoint = CIViewBaseLoadout.selectedUnitHardpoint;
		EquipmentEntity partEquipped = EquipmentUtility.GetPartInUnit(unitEntity, socket);

		if (subsystemEntity.isInventoryAddition)
		{
			subsystemEntity.isInventoryAddition = false;
		}

		PlayPartAttachmentAudio(subsystemEntity);
		EquipmentUtility.AttachSubsystemToPart(subsystemEntity, partEquipped, hardpoint, true, IDUtility.playerBasePersistent, false, true);
		CIViewBaseLoadout.ins.RedrawLastContext();

		CIViewBaseUnitInfo.ins.RedrawForUnitLast();
		CIViewBaseCustomizationInfo.ins.OnSubsystemPinned(subsystemID);
		CIViewBaseCustomizationRoot.ins.UpdateSubsystemModel(socket, hardpoint, subsystemID);

		RequestBlocker();
	}

	/// <summary>
	/// Returns the subsystem at the selected hardpoint to the player base inventory; a fused
	/// subsystem stays in place and nothing else changes.
	/// </summary>
	private void OnSubsystemDetachAttempt()
	{
		PersistentEntity unitEntity = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
		string socket = CIViewBaseLoadout.selectedUnitSocket;
		string hardpoint = CIViewBaseLoadout.selectedUnitHardpoint;
		EquipmentEntity partEquipped = EquipmentUtility.GetPartInUnit(unitEntity, socket);
		EquipmentEntity subsystemEquipped = EquipmentUtility.GetSubsystemInPart(partEquipped, hardpoint);
		int subsystemID = subsystemEquipped.id.id;

		if (subsystemEquipped.isFused)
		{
			return;
		}

		AudioUtility.CreateAudioEvent("ui_customize_part_unequip");
		EquipmentUtility.AttachSubsystemToInventory(subsystemEquipped, IDUtility.playerBasePersistent);
		CIViewBaseLoadout.ins.RedrawLastContext();

		CIViewBaseUnitInfo.ins.RedrawForUnitLast();
		CIViewBaseCustomizationInfo.ins.OnSubsystemUnpinned(subsystemID);
		CIViewBaseCustomizationInfo.ins.OnSubsystemHoverEnd(subsystemID);
		CIViewBaseCustomizationRoot.ins.ResetSubsystemModel(socket, hardpoint);

		RequestBlocker();
	}

	/// <summary>
	/// Sets the filter header to the all group and closes both menus, leaving filterLast untouched.
	/// </summary>
	private void ResetFilterAndSort()
	{
		labelFilterName.text = Txt.Get("ui_base", "inventory_group_all");
		spriteFilterIcon.spriteName = "s_icon_l32_part_arch_all";
		spriteFilterIcon.MakePixelPerfect();

		hideableSortList.SetVisible(false, false);
		hideableFilterList.SetVisible(false, false);
	}

	/// <summary>
	/// Toggles the filter menu, but opens it only when some group other than the all group is
	/// available.
	/// </summary>
	private void OnFilterList()
	{
		bool notVisible = !hideableFilterList.IsVisible() && groupsFound.Count > 1;
		SetFilterList(notVisible);
	}

	/// <summary>
	/// The filter and sort menus are exclusive: SetFilterList and SetSortList each hide the other
	/// menu.
	/// </summary>
	private void SetFilterList(bool visible)
	{
		hideableSortList.SetVisible(false);
		hideableFilterList.SetVisible(visible);
	}

	/// <summary>
	/// Cycles to the next sorting mode, wrapping around (with three modes, index 2 goes to 0), and
	/// redraws; with one mode or none, nothing happens.
	/// </summary>
	private void OnSortList()
	{
		int sortingModesCount = sortingModes == null ? 0 : sortingModes.Count;

		if (sortingModesCount <= 1)
		{
			return;
		}

		sortingModeIndexLast += 1;

		if (sortingModeIndexLast >= sortingModesCount)
		{
			sortingModeIndexLast = 0;
		}

		sortingModeLast = sortingModes[sortingModeIndexLast];
		labelSortName.text = sortingModeLast.text;

		RedrawAnyEquipmentList();
	}

	private void SetSortList(bool visible)
	{
		hideableFilterList.SetVisible(false);
		hideableSortList.SetVisible(visible);
	}

	/// <summary>
	/// Flipping the direction redraws the list, which also empties the selection.
	/// </summary>
	private void OnSortOrder()
	{
		hideableSortList.SetVisible(false);
		hideableFilterList.SetVisible(false);

		// Just change order mode and re-sort
		sortOrderAscending = !sortOrderAscending;

		spriteSortOrder.transform.rotation = Quaternion.Euler(0f, 0f, sortOrderAscending ? 90f : -90f);

		RedrawAnyEquipmentList();
	}

	/// <summary>
	/// Redraws whichever list type was built last. The filter menu closes only while
	/// subsystemsToDetach is empty; after a scrap that queued subsystems, it keeps its visibility.
	/// </summary>
	public void RedrawAnyEquipmentList()
	{
		if (inventoryLastUsedForParts)
		{
			RedrawPartList();
		}
		else
		{
			RedrawSubsystemList();
		}

		if (subsystemsToDetach.Count == 0)
		{
			SetFilterList(false);
		}
	}

	/// <summary>
	/// Filter menu callback; the argument must be the group key string. The header updates at once,
	/// and the key is stored in filterLast, which the redraw then applies.
	/// </summary>
	private void OnFilterRequest([CanBeNull] object filterArg)
	{
		if (!(filterArg is string groupKey))
		{
			return;
		}

		RedrawCurrentGroupInfo(groupKey);
		filterLast = groupKey;

		RedrawAnyEquipmentList();
	}

	private void RedrawCurrentGroupInfo([CanBeNull] DataContainerEquipmentGroup group)
	{
		if (group == null)
		{
			labelFilterName.text = Txt.Get("ui_base", "inventory_group_all");
			spriteFilterIcon.spriteName = "s_icon_l32_part_arch_all";
			spriteFilterIcon.MakePixelPerfect();
			return;
		}

		labelFilterName.text = group.textName;
		spriteFilterIcon.spriteName = string.IsNullOrEmpty(group.icon) ? "s_icon_l32_part_arch_all" : group.icon;
		spriteFilterIcon.MakePixelPerfect();
	}

	/// <summary>
	/// Looks the key up in the group data; a null result shows the all header.
	/// </summary>
	private void RedrawCurrentGroupInfo(string filterKey)
	{
		DataContainerEquipmentGroup filterEntry = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(filterKey, true);
		RedrawCurrentGroupInfo(filterEntry);
	}

	/// <summary>
	/// Works out which filter groups apply to the current parts or subsystems and lays out the
	/// filter menu. It needs group data with an all entry, or the menu stays empty. Each
	/// non-destroyed item adds the groups named in its data's groupFilterKeys, deduplicated by key;
	/// keys without a group entry are ignored.
	/// </summary>
	private void RefreshGroupList(bool partsUsed)
	{
		scrollViewFilterList.ClearEntries(false);

		groupKeysFound.Clear();
		groupsFound.Clear();

		var equipmentSource = partsUsed ? partsLast : subsystemsLast;
		if (equipmentSource == null)
		{
			UnityEngine.Debug.LogWarning("Failed to refresh filters, collection is null");
			return;
		}

		if (DataMultiLinker<DataContainerEquipmentGroup>.data == null)
		{
			return;
		}

		var groupEntryAll = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(FilterKeys.all, true);
		if (groupEntryAll == null)
		{
			return;
		}
		groupKeysFound.Add(groupEntryAll.key);
		groupsFound.Add(groupEntryAll);

		foreach (EquipmentEntity entity in equipmentSource)
		{
			if (entity == null || entity.isDestroyed)
			{
				continue;
			}

			if (entity.isPart)
			{
				var partData = entity.hasDataLinkPartPreset ? entity.dataLinkPartPreset.data : null;
				if (partData == null || partData.groupFilterKeys == null || partData.groupFilterKeys.Count == 0)
				{
					continue;
				}

				foreach (string groupKey in partData.groupFilterKeys)
				{
					if (groupKeysFound.Contains(groupKey))
					{
						continue;
					}

					var groupEntry = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey);
					if (groupEntry == null)
					{
						continue;
					}

					groupKeysFound.Add(groupEntry.key);
					groupsFound.Add(groupEntry);
				}
			}
			else if (entity.isSubsystem)
			{
				var subsystemData = entity.hasDataLinkSubsystem ? entity.dataLinkSubsystem.data : null;
				if (subsystemData == null || subsystemData.groupFilterKeys == null || subsystemData.groupFilterKeys.Count == 0)
				{
					continue;
				}

				foreach (string groupKey in subsystemData.groupFilterKeys)
				{
					if (groupKeysFound.Contains(groupKey))
					{
						continue;
					}

					var groupEntry = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey);
					if (groupEntry == null)
					{
						continue;
					}

					groupKeysFound.Add(groupEntry.key);
					groupsFound.Add(groupEntry);
				}
			}
		}

		// The sorted groups set the menu order. Groups without a filter entry are skipped, so
		// shown entries stack 64 units apart with no gaps; three shown entries sit at y 0, -64 and
		// -128.
		groupsFound.Sort(CompareGroupsForSorting);

		foreach (var kvp in entriesFilter)
		{
			string filterKey = kvp.Key;
			var sortEntry = kvp.Value;
			bool sortVisible = groupKeysFound.Contains(filterKey);
			sortEntry.gameObject.SetActive(sortVisible);
		}

		int sortingEntryIndex = 0;
		foreach (var groupEntry in groupsFound)
		{
			if (!entriesFilter.ContainsKey(groupEntry.key))
			{
				continue;
			}

			var sortEntry = entriesFilter[groupEntry.key];
			sortEntry.transform.localPosition = new Vector3(0f, sortingEntryIndex * -64f, 0f);
			sortEntry.gameObject.SetActive(true);
			sortingEntryIndex += 1;
			scrollViewFilterList.entries.Add(sortEntry);
		} 
		scrollViewFilterList.OnEntryListChanged(false, true);

		// In hangar mode, the header keeps the remembered filter when it still applies to the new
		// list; otherwise, and always in inventory mode, it shows the all group.
		bool currentGroupReset = false;
		if (inventory == null)
		{
			string groupKeyLast = filterLast;
			if (!string.IsNullOrEmpty(groupKeyLast) && groupKeyLast != FilterKeys.all && groupKeysFound.Count > 1 && groupKeysFound.Contains(groupKeyLast))
			{
				currentGroupReset = true;
				RedrawCurrentGroupInfo(groupKeyLast);
			}
		}

		if (!currentGroupReset)
		{
			RedrawCurrentGroupInfo(FilterKeys.all);
		}
	}

	private void OnSelectionScrapFully()
	{
		OnSelectionScrap(false);
	}

	private void OnSelectionScrapAndDetach()
	{
		OnSelectionScrap(true);
	}

	/// <summary>
	/// For each selected part, collects the subsystems that are not fused and sit in an editable
	/// hardpoint, moves them to the player base inventory in one call, then clears the selection
	/// and refreshes navigation for the player base. Selected subsystems are ignored, and the list
	/// is not redrawn here.
	/// </summary>
	private void OnSelectionDetach()
	{
		CIViewBaseCustomizationInfo.ins.UnpinEverything();
		CIViewBaseCustomizationInfo.ins.TryExit();

		subsystemsToDetach.Clear();

		foreach (int equipmentID in selectedEquipmentIDs)
		{
			EquipmentEntity equipmentEntity = IDUtility.GetEquipmentEntity(equipmentID);
			if (equipmentEntity != null)
			{
				if (equipmentEntity.isPart)
				{
					var subsystemsPresent = EquipmentUtility.GetSubsystemsInPart(equipmentEntity);

					foreach (var ss in subsystemsPresent)
					{
						bool removable = false;
						if (!ss.isFused)
						{
							var isHardpointEditable = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(ss.subsystemParentPart.hardpoint, true).editable;
							if (isHardpointEditable)
							{
								removable = true;
							}
						}

						if (removable)
						{
							subsystemsToDetach.Add(ss);
						}
					}
				}
			}
		}

		if (subsystemsToDetach.Count > 0)
		{
			EquipmentUtility.AttachSubsystemsToInventory(subsystemsToDetach, IDUtility.playerBasePersistent, false, true);
		}

		ResetEquipmentSelection();

		var playerEntity = IDUtility.playerBasePersistent;
		CIViewBaseCustomizationNav.ins.RefreshForInventory(playerEntity);
	}

	/// <summary>
	/// Resource totals gathered by ExtractResourcesToDictionary during one scrap; emptied at the
	/// start of each scrap.
	/// </summary>
	Dictionary<string,float> resourcesAdded = new Dictionary<string,float>();

	/// <summary>
	/// Destroys each selected item and credits resources to the player base. With detach false, a
	/// part's resources are extracted, its subsystems destroyed and the part marked destroyed. With
	/// detach true, removable subsystems (not fused, in an editable hardpoint) are queued for the
	/// inventory, resources are extracted from the rest, and the part is marked destroyed. Selected
	/// subsystems are always extracted and marked destroyed.
	/// </summary>
	private void OnSelectionScrap(bool detach)
	{
		CIViewBaseCustomizationInfo.ins.UnpinEverything();
		CIViewBaseCustomizationInfo.ins.TryExit();

		subsystemsToDetach.Clear();
		resourcesAdded.Clear();

		foreach (int equipmentID in selectedEquipmentIDs)
		{
			EquipmentEntity equipmentEntity = IDUtility.GetEquipmentEntity(equipmentID);
			if (equipmentEntity != null)
			{
				if (equipmentEntity.isPart)
				{
					var subsystemsPresent = EquipmentUtility.GetSubsystemsInPart(equipmentEntity);
					if (!detach)
					{
						EquipmentUtility.ExtractResourcesToDictionary(equipmentEntity, resourcesAdded);

						EquipmentUtility.DestroySubsystems(subsystemsPresent);
						equipmentEntity.isDestroyed = true;
					}
					else
					{
						foreach (var ss in subsystemsPresent)
						{
							bool removable = false;

							if (!ss.isFused)
							{
								var isHardpointEditable = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(ss.subsystemParentPart.hardpoint, true).editable;
								if (isHardpointEditable)
								{
									removable = true;
									subsystemsToDetach.Add(ss);
								}
							}

							if (!removable)
							{
								EquipmentUtility.ExtractResourcesToDictionary(ss, resourcesAdded);
							}
						}

						equipmentEntity.isDestroyed = true;
					}
				}
				else if (equipmentEntity.isSubsystem)
				{
					EquipmentUtility.ExtractResourcesToDictionary(equipmentEntity, resourcesAdded);
					equipmentEntity.isDestroyed = true;
				}
			}
		}

		// Resources are applied once for the whole batch, before the queued subsystems return to
		// the inventory.
		EquipmentUtility.ApplyResourceDictionaryToInventory(resourcesAdded, IDUtility.playerBasePersistent);

		if (subsystemsToDetach.Count > 0)
		{
			EquipmentUtility.AttachSubsystemsToInventory(subsystemsToDetach, IDUtility.playerBasePersistent, false, true);
		}

		ResetEquipmentSelection();
		// RedrawPartList and RedrawSubsystemList skip destroyed entities, so the scrapped items
		// drop out of the list here.
		RedrawAnyEquipmentList();

		// Refresh nav icons on a delay
		var playerEntity = IDUtility.playerBasePersistent;
		Co.DelayFrames(1, () =>
		{
			CIViewBaseCustomizationNav.ins.RefreshForInventory(playerEntity);
		});
	}

	// ================ Remaining Interfaces ===============

	public void RefreshLocalization()
	{
		// Rebuilds the mode labels and filter texts in the current language. The OnSortList call
		// then advances to the next sorting mode when more than one exists and redraws, which is
		// also what refreshes labelSortName.
		RefreshSortingModes();
		RefreshFilterEntries();
		OnSortList();
	}

	/// <summary>
	/// Static hooks that hide or show the equipment header on the registered instance; they do
	/// nothing until Awake has set ins.
	/// </summary>
	private static void OnTutorialHeaderHide()
	{
		if (ins != null)
		{
			ins.holderHeaderEquipment.SetActive(false);
		}
	}

	private static void OnTutorialHeaderShow()
	{
		if (ins != null)
		{
			ins.holderHeaderEquipment.SetActive(true);
		}
	}
}
