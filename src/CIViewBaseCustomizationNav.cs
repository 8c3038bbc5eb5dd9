/*
 * Builds and drives a vertical list of inventory filters: two fixed "all" entries, one row per
 * socket of the "unit_mech" blueprint, and one row per hardpoint that is exposed, editable and
 * internal. Start creates every row once, and each row starts hidden. RefreshForInventory then
 * counts parts and subsystems of the player base, groups the bound owner's parts into a
 * socket-to-hardpoint lookup, and gives each visible row a target position and alpha. UpdateActive
 * eases the rows toward those targets every active frame. BindToInventory stores the inventory and
 * its callbacks, which the selection handlers need before they do anything. Selecting a socket
 * forwards to the inventory, expands that socket's hardpoint rows beneath it and disables the
 * chosen row.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using Unity.Entities;
using UnityEngine.Assertions;
using UnityEngine.Events;

public class CIViewBaseCustomizationNav : CIView, IViewLocalized, IViewScaled
{
    public enum Location
    {
        Hangar,
        Inventory
    }
    
    #region Instance
    
    /// <summary>
    /// Set in Awake; other views reach this list through it, such as the customization root calling
    /// TryExit on it.
    /// </summary>
    public static CIViewBaseCustomizationNav ins;
    
    /// <summary>
    /// True only while the application is playing and an instance has registered itself.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }
    
    #endregion

    public UISprite spriteBackgroundFull;
    
    public Transform slotHolder;
    public CIHelperLoadoutInventorySlot slotPrefab;

    /// <summary>
    /// Fixed entries from the scene, not built from slotPrefab; RefreshForInventory always places
    /// them as the first two rows.
    /// </summary>
    public CIHelperLoadoutInventorySlot entryPartsAll;
    public CIHelperLoadoutInventorySlot entrySubsystemsAll;
    
    /// <summary>
    /// Keyed by the blueprint's socket key and filled once by OnEntrySetup; refreshes only toggle
    /// and move these slots, never create them.
    /// </summary>
    private Dictionary<string, CIHelperLoadoutInventorySlot> entriesSockets = new Dictionary<string, CIHelperLoadoutInventorySlot>();
    /// <summary>
    /// Holds only hardpoints passing the exposed/editable/internal filter, so lookup hardpoints
    /// missing here never get a row.
    /// </summary>
    private Dictionary<string, CIHelperLoadoutInventorySlot> entriesHardpoints = new Dictionary<string, CIHelperLoadoutInventorySlot>();

    /// <summary>
    /// Smoothing time handed to UtilityEasing.SmoothOverTime for both position and alpha.
    /// </summary>
    public float animationTime = 0.1f;
    /// <summary>
    /// Vertical step per visible row: with 80, parts-all sits at y 0, subsystems-all at y -80 and
    /// the first socket row at y -160.
    /// </summary>
    public int slotSpacing = 80;
    public int slotWidthSocket = 280;
    /// <summary>
    /// The gap to slotWidthSocket becomes the hardpoint rows' x indent: 280 - 260 = 20.
    /// </summary>
    public int slotWidthHardpoint = 260;
    
    private CIViewInventory inventory;
    
    /// <summary>
    /// The four callbacks are supplied by BindToInventory; each handler returns early while its
    /// callback is null.
    /// </summary>
    private Action inventoryActionOnPartsAll;
    private Action inventoryActionOnSubsystemsAll;
    
    private Action<string> inventoryActionOnSocket;
    private Action<string> inventoryActionOnHardpoint;

    /// <summary>
    /// Socket whose hardpoint rows are expanded; null keeps every socket collapsed.
    /// </summary>
    private string inventorySocketLast;

    /// <summary>
    /// Socket key to a deduplicated, sorted list of known hardpoints offered by inventory parts
    /// fitting that socket; rebuilt on each refresh.
    /// </summary>
    private Dictionary<string, List<string>> inventoryLookup = new Dictionary<string, List<string>>();
    /// <summary>
    /// Counters filled by RefreshCounters; the "new" variants count only entities flagged as
    /// inventory additions and drive the highlight holders.
    /// </summary>
    private Dictionary<string, int> partCountBySocket = new Dictionary<string, int>();
    private Dictionary<string, int> subsystemCountByHardpoint = new Dictionary<string, int>();
    private Dictionary<string, int> newPartCountBySocket = new Dictionary<string, int>();
    private Dictionary<string, int> newSubsystemCountByHardpoint = new Dictionary<string, int>();

    /// <summary>
    /// Totals shown on the two "all" entries; a part or subsystem adds one here no matter how many
    /// sockets or hardpoints it lists.
    /// </summary>
    private int totalParts, totalNewParts, totalSubsystems, totalNewSubsystems;

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
        // Slots are built here so they exist before any BindToInventory call refreshes them.
        OnEntrySetup();
    }

    /// <summary>
    /// Entering selects parts-all, which only invokes the callback and refreshes once
    /// BindToInventory has stored the callbacks.
    /// </summary>
    public override void TryEntry()
    {
        if (entered) return;
        base.TryEntry();
        OnPartsAllSelected();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered) return;
        base.TryExit(callbackOnComplete);
    }
    
    /// <summary>
    /// Eases every shown row toward the targets RefreshForInventory assigned; without this, target
    /// changes would never reach the transforms.
    /// </summary>
    protected override void UpdateActive()
    {
        base.UpdateActive();

        UtilityEasing.SmoothOverTime(entryPartsAll.transform, entryPartsAll.targetPosition, animationTime);
        entryPartsAll.button.widget.alpha = UtilityEasing.SmoothOverTime(entryPartsAll.button.widget.alpha, entryPartsAll.targetAlpha, animationTime);
        UtilityEasing.SmoothOverTime(entrySubsystemsAll.transform, entrySubsystemsAll.targetPosition, animationTime);
        entrySubsystemsAll.button.widget.alpha = UtilityEasing.SmoothOverTime(entrySubsystemsAll.button.widget.alpha, entrySubsystemsAll.targetAlpha, animationTime);
        
        foreach (KeyValuePair<string, CIHelperLoadoutInventorySlot> kvp in entriesSockets)
        {
            CIHelperLoadoutInventorySlot slot = kvp.Value;
            // Hidden slots are not animated, so a slot shown again glides from the position it had
            // when it was hidden.
            if (slot.gameObject.activeSelf)
            {
                UtilityEasing.SmoothOverTime(slot.transform, slot.targetPosition, animationTime);
                slot.button.widget.alpha = UtilityEasing.SmoothOverTime(slot.button.widget.alpha, slot.targetAlpha, animationTime);
            }
        }

        foreach (KeyValuePair<string, CIHelperLoadoutInventorySlot> kvp in entriesHardpoints)
        {
            CIHelperLoadoutInventorySlot slot = kvp.Value;
            if (slot.gameObject.activeSelf)
            {
                UtilityEasing.SmoothOverTime(slot.transform, slot.targetPosition, animationTime);
                slot.button.widget.alpha = UtilityEasing.SmoothOverTime(slot.button.widget.alpha, slot.targetAlpha, animationTime);
            }
        }
    }
    
    /// <summary>
    /// Callbacks must be stored before TryEntry, because TryEntry calls OnPartsAllSelected, which
    /// reads them and the inventory.
    /// </summary>
    public void BindToInventory
    (
    CIViewInventory inventory,
    System.Action callbackOnPartsAll,
    System.Action callbackOnSubsystemsAll,
    System.Action<string> callbackOnSocket,
    System.Action<string> callbackOnHardpoint
    )
    {
        this.inventory = inventory;
        this.inventoryActionOnPartsAll = callbackOnPartsAll;
        this.inventoryActionOnSubsystemsAll = callbackOnSubsystemsAll;
        this.inventoryActionOnSocket = callbackOnSocket;
        this.inventoryActionOnHardpoint = callbackOnHardpoint;

        // Does nothing if already entered; on first entry it already invokes the parts-all
        // callback and refreshes once.
        TryEntry();
        
        // A new binding starts collapsed, even when TryEntry was skipped because the view was
        // already entered.
        inventorySocketLast = null;

        PersistentEntity ownerEntity = inventory.persistentIDOwner.GetPersistentEntity();
        RefreshForInventory(ownerEntity);
    }

    /// <summary>
    /// Recreates every slot from data: sockets from the "unit_mech" blueprint, hardpoints from the
    /// hardpoint data set.
    /// </summary>
    public void OnEntrySetup()
    {
        // Removing old children and clearing both dictionaries lets this run again without
        // duplicates; Dictionary.Add would throw on a repeated key.
        slotHolder.ClearChildren();
        
        entriesSockets.Clear();
        foreach (KeyValuePair<string, DataBlockUnitBlueprintSocket> kvp in DataMultiLinkerUnitBlueprint.GetEntry("unit_mech").sockets)
        {
            string socket = kvp.Key;
            DataContainerPartSocket socketData = DataMultiLinker<DataContainerPartSocket>.GetEntry(socket.ToLowerInvariant());
            
            CIHelperLoadoutInventorySlot slotHelper = UIHelper.CreateUIObject<CIHelperLoadoutInventorySlot>(slotPrefab, slotHolder);
            slotHelper.name = "Socket_" + socket;
            // The socket key is the callback argument, which OnSocketSelected unpacks as a string.
            slotHelper.button.callbackOnClick = new UICallback(OnSocketSelected, socket);
            slotHelper.SetWidth(slotWidthSocket);
            entriesSockets.Add(socket, slotHelper);
            slotHelper.gameObject.SetActive(false);
        }

        entriesHardpoints.Clear();
        foreach (KeyValuePair<string, DataContainerSubsystemHardpoint> kvp in DataMultiLinkerSubsystemHardpoint.data)
        {
            string hardpoint = kvp.Key;
            DataContainerSubsystemHardpoint hardpointData = kvp.Value;
            // A hardpoint gets a row only if all three flags are set.
            if (!hardpointData.exposed || !hardpointData.editable || !hardpointData.isInternal) continue;
            CIHelperLoadoutInventorySlot slotHelper = UIHelper.CreateUIObject<CIHelperLoadoutInventorySlot>(slotPrefab, slotHolder);
            slotHelper.name = "Hardpoint_" + hardpoint;
            slotHelper.button.callbackOnClick = new UICallback(OnHardpointSelected, hardpoint);
            slotHelper.SetWidth(slotWidthHardpoint);
            entriesHardpoints.Add(hardpoint, slotHelper);
            slotHelper.gameObject.SetActive(false);
        }
        
        // Labels are written after both dictionaries are filled, because RefreshEntryText walks
        // them.
        RefreshEntryText();
        
        entryPartsAll.button.callbackOnClick = new UICallback(OnPartsAllSelected);
        entryPartsAll.gameObject.SetActive(false);
        // Both "all" entries use the socket width so they line up with socket rows.
        entryPartsAll.SetWidth(slotWidthSocket);
        
        entrySubsystemsAll.button.callbackOnClick = new UICallback(OnSubsystemsAllSelected);
        entrySubsystemsAll.gameObject.SetActive(false);
        entrySubsystemsAll.SetWidth(slotWidthSocket);
        
        // Refreshes the view's collider list after new slot objects were added under slotHolder.
        RefreshColliderList();
    }

    private void RefreshEntryText()
    {
        foreach (KeyValuePair<string, CIHelperLoadoutInventorySlot> kvp in entriesSockets)
        {
            string socket = kvp.Key;
            CIHelperLoadoutInventorySlot assetSlot = kvp.Value;
            DataContainerPartSocket socketData = DataMultiLinker<DataContainerPartSocket>.GetEntry(socket);
            string socketName = socketData.textName;
            // The two optional sockets show the same localized arm text instead of their own data
            // names.
            if (socket == "optional_right" || socket == "optional_left")
            {
                socketName = Txt.Get("ui_base", "inventory_socket_suffix_arm");
            }

            assetSlot.labelName.text = socketName;
        }

        foreach (KeyValuePair<string, CIHelperLoadoutInventorySlot> kvp in entriesHardpoints)
        {
            string hardpoint = kvp.Key;
            CIHelperLoadoutInventorySlot assetSlot = kvp.Value;
            DataContainerSubsystemHardpoint hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint);
            assetSlot.labelName.text = hardpointData.textName;
        }
    }

    /// <summary>
    /// Comparer for hardpoint lists: a null key or unknown hardpoint sorts first, and two such
    /// compare equal. Otherwise lower sortPriority comes first, with ties broken by
    /// invariant-culture key order. Example: priorities 2 and 1 put the second key first; equal
    /// priorities fall to the key comparison.
    /// </summary>
    private int CompareHardpointKey(string hardpoint1, string hardpoint2)
    {
        DataContainerSubsystemHardpoint container1 = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint1);
        DataContainerSubsystemHardpoint container2 = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint2);
        if (hardpoint1 == null || container1 == null)
        {
            if (hardpoint2 == null || container2 == null) return 0;
            return -1;
        }
        else if (hardpoint2 == null || container2 == null)
        {
            return 1;
        }
        int order = container1.sortPriority.CompareTo(container2.sortPriority);
        if (order != 0)
        {
            return order;
        }
        int compare = string.Compare(hardpoint1, hardpoint2, StringComparison.InvariantCulture);
        return compare;
    }

    /// <summary>
    /// Returns without clearing when the owner is null or not an equipment inventory, so the
    /// previous counts stay in place.
    /// </summary>
    private void RefreshCounters(PersistentEntity owner)
    {
        if (owner == null || !owner.isEquipmentInventory) return;

        var partEntities = owner.GetPartsInInventory();
        var subsystemEntities = owner.GetSubsystemsInInventory();
        
        partCountBySocket.Clear();
        newPartCountBySocket.Clear();
        subsystemCountByHardpoint.Clear();
        newSubsystemCountByHardpoint.Clear();
        
        totalParts = 0;
        totalNewParts = 0;
        totalSubsystems = 0;
        totalNewSubsystems = 0;

        foreach (EquipmentEntity part in partEntities)
        {
            HashSet<string> partSockets = part.partBlueprint.sockets;
            HashSet<string> partHardpoints = part.partBlueprint.hardpoints;

            totalParts++;
            if (part.isInventoryAddition) totalNewParts++;
            
            foreach (string socket in partSockets)
            {
                // Parts are not counted under "optional_left", so only "optional_right"
                // accumulates arm counts, matching the lookup, which skips the same socket.
                if (socket == "optional_left") continue;

                // Each part adds one to every socket it lists: a part fitting sockets A and B
                // raises both A and B by 1 but totalParts by 1 only.
                if (!partCountBySocket.ContainsKey(socket)) partCountBySocket.Add(socket, 1);
                else partCountBySocket[socket] += 1;
                
                if (part.isInventoryAddition)
                {
                    if (!newPartCountBySocket.ContainsKey(socket)) newPartCountBySocket.Add(socket, 1);
                    else newPartCountBySocket[socket] += 1;
                }
            }
        }

        foreach (EquipmentEntity subsystem in subsystemEntities)
        {
            DataContainerSubsystem subsystemData = subsystem.dataLinkSubsystem.data;
            List<string> subsystemHardpoints = subsystemData.hardpointsProcessed;

            totalSubsystems++;
            if (subsystem.isInventoryAddition) totalNewSubsystems++;
            
            // Same scheme for subsystems, keyed by the data's processed hardpoint list.
            foreach (string hardpoint in subsystemHardpoints)
            {
                if (!subsystemCountByHardpoint.ContainsKey(hardpoint)) subsystemCountByHardpoint.Add(hardpoint, 1);
                else subsystemCountByHardpoint[hardpoint] += 1;
                
                if (subsystem.isInventoryAddition)
                {
                    if (!newSubsystemCountByHardpoint.ContainsKey(hardpoint)) newSubsystemCountByHardpoint.Add(hardpoint, 1);
                    else newSubsystemCountByHardpoint[hardpoint] += 1;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the lookup from the owner's parts, resets every row, then lays rows out top to
    /// bottom while accumulating offsetPosition.
    /// </summary>
    public void RefreshForInventory(PersistentEntity owner)
    {
        if (owner == null || !owner.isEquipmentInventory)
        {
            Debug.LogWarning("Failed to refresh inventory with owner " + owner.ToLog());
            return;
        }
            
        HashSet<EquipmentEntity> partEntities = owner.GetPartsInInventory();
        HashSet<EquipmentEntity> subsystemEntities = owner.GetSubsystemsInInventory();

        // Counts always come from the player base, while the lookup's structure comes from the
        // owner passed in.
        RefreshCounters(IDUtility.playerBasePersistent);

        inventoryLookup.Clear();
            
        foreach (EquipmentEntity part in partEntities)
        {
            HashSet<string> sockets = part.partBlueprint.sockets;
            HashSet<string> hardpoints = part.partBlueprint.hardpoints;
                
            foreach (string socket in sockets)
            {
                if (socket == "optional_left") continue;
                    
                if (!inventoryLookup.ContainsKey(socket)) inventoryLookup.Add(socket, new List<string>());
                List<string> hardpointList = inventoryLookup[socket];
                    
                foreach (string hardpoint in hardpoints)
                {
                    // Several parts can offer the same hardpoint for a socket; each is listed
                    // once.
                    if (hardpointList.Contains(hardpoint)) continue;
                        
                    // Hardpoints without data are logged and left out, so they never affect
                    // visibility or layout.
                    DataContainerSubsystemHardpoint hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint, false);
                    if (hardpointData == null)
                    {
                        Debug.LogWarning("Part " + part.ToLog() + " has unknown hardpoint " + hardpoint);                            
                        continue;
                    }
                        
                    hardpointList.Add(hardpoint);
                }
            }
        }
            
        // Sort lists in the lookup by hardpoint priority, then by key
        foreach (KeyValuePair<string, List<string>> kvp in inventoryLookup)
        {
            kvp.Value.Sort(CompareHardpointKey);
        }
            
        // Hide all UI entries beforehand
        foreach (KeyValuePair<string, CIHelperLoadoutInventorySlot> kvp in entriesHardpoints)
        {
            CIHelperLoadoutInventorySlot slot = kvp.Value;
            slot.gameObject.SetActive(false);
            // Availability is reset here, and the selection handlers set it again after
            // refreshing.
            slot.button.available = true;
        }
        foreach (KeyValuePair<string, CIHelperLoadoutInventorySlot> kvp in entriesSockets)
        {
            CIHelperLoadoutInventorySlot slot = kvp.Value;
            slot.gameObject.SetActive(false);
            slot.button.available = true;
        }
            
        // Go through both sockets and hardpoints in stable order, with a fixed y offset coefficient, and update highlight, part/subsystem counters
        
        int offsetPosition = 0;

        // Both "all" entries are shown even when their totals are zero.
        entryPartsAll.gameObject.SetActive(true);
        entryPartsAll.labelCount.text = totalParts.ToString();
        entryPartsAll.holderHighlight.SetActive(totalNewParts > 0);
        entryPartsAll.targetPosition = new Vector3(0, -offsetPosition, 0f);
        entryPartsAll.targetAlpha = 1f;
        offsetPosition += slotSpacing;
        
        entrySubsystemsAll.gameObject.SetActive(true);
        entrySubsystemsAll.labelCount.text = totalSubsystems.ToString();
        entrySubsystemsAll.holderHighlight.SetActive(totalNewSubsystems > 0);
        entrySubsystemsAll.targetPosition = new Vector3(0, -offsetPosition, 0f);
        entrySubsystemsAll.targetAlpha = 1f;
        offsetPosition += slotSpacing;
            
        // Socket rows follow the lookup dictionary's enumeration order, each directly followed by
        // its hardpoint rows when expanded.
        foreach (KeyValuePair<string, List<string>> lookupEntry in inventoryLookup)
        {
            string socket = lookupEntry.Key;
            List<string> hardpointsForSocket = lookupEntry.Value;
                
            // Only the socket last chosen in OnSocketSelected is expanded.
            bool detailed = inventorySocketLast == socket;
            int countParts = partCountBySocket.ContainsKey(socket) ? partCountBySocket[socket] : 0;
            bool highlightParts = (newPartCountBySocket.ContainsKey(socket) ? newPartCountBySocket[socket] : 0) > 0;
                
            // A socket without parts still shows if any listed hardpoint that has a row holds at
            // least one subsystem.
            bool visible = countParts > 0;
            if (!visible)
            {
                foreach (string hardpoint in hardpointsForSocket)
                {
                    if (!entriesHardpoints.ContainsKey(hardpoint)) continue;
                    int count = subsystemCountByHardpoint.ContainsKey(hardpoint) ? subsystemCountByHardpoint[hardpoint] : 0;                        
                    if (count <= 0) continue;
                    visible = true;
                    break;
                }
            }

            if (!visible) continue;
                
            // The indexer requires every lookup socket to have a slot from OnEntrySetup, i.e. to
            // be a "unit_mech" blueprint socket.
            CIHelperLoadoutInventorySlot slot = entriesSockets[socket];            
            slot.gameObject.SetActive(true);
            slot.labelCount.text = countParts.ToString();
            slot.holderHighlight.SetActive(highlightParts);
            slot.targetPosition = new Vector3(0, -offsetPosition, 0f);
            slot.targetAlpha = 1f;
            offsetPosition += slotSpacing;
                
            // Collapsed sockets take a single row; their hardpoint rows stay hidden from the reset
            // above.
            if (!detailed) continue;
                
            foreach (string hardpoint in hardpointsForSocket)
            {
                if (!entriesHardpoints.ContainsKey(hardpoint)) continue;
                                        
                int countSubsystems = subsystemCountByHardpoint.ContainsKey(hardpoint) ? subsystemCountByHardpoint[hardpoint] : 0;
                bool highlightSubsystems = (newSubsystemCountByHardpoint.ContainsKey(hardpoint) ? newSubsystemCountByHardpoint[hardpoint] : 0) > 0;
                    
                // Hardpoints with no subsystems get no row even under an expanded socket.
                if (countSubsystems <= 0) continue;
                    
                CIHelperLoadoutInventorySlot slotHardpoint = entriesHardpoints[hardpoint];
                slotHardpoint.gameObject.SetActive(true);
                slotHardpoint.labelCount.text = countSubsystems.ToString();
                slotHardpoint.holderHighlight.SetActive(highlightSubsystems);
                // Indented right by the width difference so the hardpoint row's right edge lines
                // up with the socket row.
                slotHardpoint.targetPosition = new Vector3(slotWidthSocket - slotWidthHardpoint, -offsetPosition, 0f);
                slotHardpoint.targetAlpha = 1f;
                offsetPosition += slotSpacing;
            }
        }
    }

    /// <summary>
    /// Forwards the socket to the inventory, expands it, re-lays the list, then disables only the
    /// chosen socket row.
    /// </summary>
    private void OnSocketSelected(object arg)
    {
        if (!(arg is string socket)) return;
        // Without a bound callback nothing changes, not even the expanded socket.
        if (inventoryActionOnSocket == null) return;
        
        inventoryActionOnSocket(socket);
        // Set before the refresh so RefreshForInventory expands this socket.
        inventorySocketLast = socket;
        
        PersistentEntity ownerEntity = inventory.persistentIDOwner.GetPersistentEntity();
        RefreshForInventory(ownerEntity);

        // These assignments follow the refresh, which had reset every row's availability to true.
        entryPartsAll.button.available = true;
        entrySubsystemsAll.button.available = true;
        foreach (var kvp in entriesSockets)
        {
            kvp.Value.button.available = kvp.Key != socket;    
        }
        foreach (var kvp in entriesHardpoints)
        {
            kvp.Value.button.available = true;    
        }
    }
    
    /// <summary>
    /// Does not refresh the layout, so the expanded socket and row positions stay as they were;
    /// only availability changes.
    /// </summary>
    private void OnHardpointSelected(object arg)
    {
        if (!(arg is string hardpoint)) return;
        if (inventoryActionOnHardpoint == null) return;

        inventoryActionOnHardpoint(hardpoint);

        entryPartsAll.button.available = true;
        entrySubsystemsAll.button.available = true;
        foreach (var kvp in entriesSockets)
        {
            kvp.Value.button.available = true;    
        }
        foreach (var kvp in entriesHardpoints)
        {
            kvp.Value.button.available = kvp.Key != hardpoint;
        }
    }
    
    /// <summary>
    /// Collapses all sockets and disables the parts-all entry itself, leaving every other row
    /// clickable.
    /// </summary>
    private void OnPartsAllSelected()
    {
        if (inventoryActionOnPartsAll == null) return;
            
        inventoryActionOnPartsAll.Invoke();
        inventorySocketLast = null;
        
        PersistentEntity ownerEntity = inventory.persistentIDOwner.GetPersistentEntity();
        RefreshForInventory(ownerEntity);

        entrySubsystemsAll.button.available = true;
        entryPartsAll.button.available = false;
        foreach (var kvp in entriesSockets)
        {
            kvp.Value.button.available = true;    
        }
        foreach (var kvp in entriesHardpoints)
        {
            kvp.Value.button.available = true;    
        }
    }
    
    /// <summary>
    /// Mirror of OnPartsAllSelected for subsystems: collapses sockets and disables the
    /// subsystems-all entry.
    /// </summary>
    private void OnSubsystemsAllSelected()
    {
        if (inventoryActionOnSubsystemsAll == null) return;
            
        inventoryActionOnSubsystemsAll.Invoke();
        inventorySocketLast = null;
        
        PersistentEntity ownerEntity = inventory.persistentIDOwner.GetPersistentEntity();
        RefreshForInventory(ownerEntity);

        entrySubsystemsAll.button.available = false;
        entryPartsAll.button.available = true;
        foreach (var kvp in entriesSockets)
        {
            kvp.Value.button.available = true;    
        }
        foreach (var kvp in entriesHardpoints)
        {
            kvp.Value.button.available = true;    
        }
    }
    
    /// <summary>
    /// Localization only rewrites labels; counts and layout are left as they are.
    /// </summary>
    public void RefreshLocalization()
    {
        RefreshEntryText();
    }

    /// <summary>
    /// Stretches the full background to the UI root's vertical resolution.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        Vector2Int resolution = UIHelper.GetUIResolution(root);
        spriteBackgroundFull.height = resolution.y;
    }
}
