using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Game;

/// <summary>
/// Entity for one piece of equipment, either a part or a subsystem. Each component type sits at a
/// fixed integer index in the context, and every accessor below hard-codes that index. The index
/// must match the component's position in the context's component list. A mismatch would make
/// GetComponent return a different type and the cast fail at runtime.
/// </summary>
public sealed class EquipmentEntity : Entity, IDataKeyEquipmentLiveryEntity, IDestroyedEntity, IFunctionalEntity, IIdEntity, INameInternalEntity, IPartStateCacheEntity, ITagCacheEntity, IWreckedEntity {

    /// <summary>
    /// When no pooled instance is available, every entity that turns this flag on shares this one
    /// instance. Flag components carry no fields, so sharing it cannot leak state between entities.
    /// </summary>
    private static readonly Active activeComponent = new Active();
    private static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();
    private static readonly Favorite favoriteComponent = new Favorite();
    private static readonly Functional functionalComponent = new Functional();
    private static readonly Fused fusedComponent = new Fused();
    private static readonly InventoryAddition inventoryAdditionComponent = new InventoryAddition();
    private static readonly Part partComponent = new Part();
    private static readonly Salvageable salvageableComponent = new Salvageable();
    private static readonly Subsystem subsystemComponent = new Subsystem();
    private static readonly Wrecked wreckedComponent = new Wrecked();

    public AcquisitionInfo acquisitionInfo { get { return (AcquisitionInfo)GetComponent(10); } }
    public bool hasAcquisitionInfo { get { return HasComponent(10); } }

    /// <summary>
    /// Add requires that the entity does not already hold this component. Entitas throws if it
    /// does. Use ReplaceAcquisitionInfo when the component may already exist.
    /// </summary>
    public void AddAcquisitionInfo(double newTime, string newSource) {
        var index = 10;
        // CreateComponent may return a recycled instance from the index's pool, so every field is
        // written here before the component is attached. A field left unset could keep a value
        // from an earlier owner.
        var component = (AcquisitionInfo)CreateComponent(index, typeof(AcquisitionInfo));
        component.time = newTime;
        component.source = newSource;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace works whether or not the component is present. It adds the component when missing
    /// and swaps it when present, raising the replace event either way.
    /// </summary>
    public void ReplaceAcquisitionInfo(double newTime, string newSource) {
        var index = 10;
        var component = (AcquisitionInfo)CreateComponent(index, typeof(AcquisitionInfo));
        component.time = newTime;
        component.source = newSource;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Remove requires the component to be present, and Entitas throws otherwise. Check
    /// hasAcquisitionInfo first when its presence is not certain.
    /// </summary>
    public void RemoveAcquisitionInfo() {
        RemoveComponent(10);
    }

    public bool isActive {
        get { return HasComponent(11); }
        set {
            // The setter does nothing when the flag already has the requested value. This guard
            // matters because Entitas AddComponent throws if the index is already present and
            // RemoveComponent throws if it is absent. Assigning true twice, or false to an unset
            // flag, is therefore harmless.
            if (value != isActive) {
                var index = 11;
                if (value) {
                    // A pooled instance is reused first, so toggling the flag on and off
                    // repeatedly does not allocate. The static shared instance is used only when
                    // the pool is empty.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : activeComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public BarrierLimitUnscaled barrierLimitUnscaled { get { return (BarrierLimitUnscaled)GetComponent(12); } }
    public bool hasBarrierLimitUnscaled { get { return HasComponent(12); } }

    /// <summary>
    /// Stores the unscaled barrier limit. No scaling is applied here.
    /// </summary>
    public void AddBarrierLimitUnscaled(float newF) {
        var index = 12;
        var component = (BarrierLimitUnscaled)CreateComponent(index, typeof(BarrierLimitUnscaled));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceBarrierLimitUnscaled(float newF) {
        var index = 12;
        var component = (BarrierLimitUnscaled)CreateComponent(index, typeof(BarrierLimitUnscaled));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveBarrierLimitUnscaled() {
        RemoveComponent(12);
    }

    public BarrierNormalized barrierNormalized { get { return (BarrierNormalized)GetComponent(13); } }
    public bool hasBarrierNormalized { get { return HasComponent(13); } }

    /// <summary>
    /// The normalized value is stored as given. Nothing here clamps it to 0..1.
    /// </summary>
    public void AddBarrierNormalized(float newF) {
        var index = 13;
        var component = (BarrierNormalized)CreateComponent(index, typeof(BarrierNormalized));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceBarrierNormalized(float newF) {
        var index = 13;
        var component = (BarrierNormalized)CreateComponent(index, typeof(BarrierNormalized));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveBarrierNormalized() {
        RemoveComponent(13);
    }

    public ChargeCount chargeCount { get { return (ChargeCount)GetComponent(14); } }
    public bool hasChargeCount { get { return HasComponent(14); } }

    /// <summary>
    /// The charge count is stored without bounds, so negative values are accepted.
    /// </summary>
    public void AddChargeCount(int newI) {
        var index = 14;
        var component = (ChargeCount)CreateComponent(index, typeof(ChargeCount));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceChargeCount(int newI) {
        var index = 14;
        var component = (ChargeCount)CreateComponent(index, typeof(ChargeCount));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveChargeCount() {
        RemoveComponent(14);
    }

    public PhantomBrigade.Data.DataKeyEquipmentLivery dataKeyEquipmentLivery { get { return (PhantomBrigade.Data.DataKeyEquipmentLivery)GetComponent(3); } }
    public bool hasDataKeyEquipmentLivery { get { return HasComponent(3); } }

    /// <summary>
    /// Stores the livery key string as passed. No lookup or validation happens here.
    /// </summary>
    public void AddDataKeyEquipmentLivery(string newS) {
        var index = 3;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyEquipmentLivery(string newS) {
        var index = 3;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyEquipmentLivery() {
        RemoveComponent(3);
    }

    public PhantomBrigade.Data.DataKeyPartPreset dataKeyPartPreset { get { return (PhantomBrigade.Data.DataKeyPartPreset)GetComponent(4); } }
    public bool hasDataKeyPartPreset { get { return HasComponent(4); } }

    /// <summary>
    /// Stores the part preset key string as passed. The linked container at index 7 is not updated
    /// with it.
    /// </summary>
    public void AddDataKeyPartPreset(string newS) {
        var index = 4;
        var component = (PhantomBrigade.Data.DataKeyPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyPartPreset));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyPartPreset(string newS) {
        var index = 4;
        var component = (PhantomBrigade.Data.DataKeyPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyPartPreset));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyPartPreset() {
        RemoveComponent(4);
    }

    public PhantomBrigade.Data.DataKeySubsystem dataKeySubsystem { get { return (PhantomBrigade.Data.DataKeySubsystem)GetComponent(5); } }
    public bool hasDataKeySubsystem { get { return HasComponent(5); } }

    /// <summary>
    /// Stores the subsystem key string as passed. The linked container at index 8 is not updated
    /// with it.
    /// </summary>
    public void AddDataKeySubsystem(string newS) {
        var index = 5;
        var component = (PhantomBrigade.Data.DataKeySubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySubsystem));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeySubsystem(string newS) {
        var index = 5;
        var component = (PhantomBrigade.Data.DataKeySubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySubsystem));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeySubsystem() {
        RemoveComponent(5);
    }

    public PhantomBrigade.Data.DataLinkEquipmentRecoil dataLinkEquipmentRecoil { get { return (PhantomBrigade.Data.DataLinkEquipmentRecoil)GetComponent(6); } }
    public bool hasDataLinkEquipmentRecoil { get { return HasComponent(6); } }

    /// <summary>
    /// Holds a reference to the recoil data container. The container itself is not copied.
    /// </summary>
    public void AddDataLinkEquipmentRecoil(PhantomBrigade.Data.DataContainerEquipmentRecoil newData) {
        var index = 6;
        var component = (PhantomBrigade.Data.DataLinkEquipmentRecoil)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkEquipmentRecoil));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkEquipmentRecoil(PhantomBrigade.Data.DataContainerEquipmentRecoil newData) {
        var index = 6;
        var component = (PhantomBrigade.Data.DataLinkEquipmentRecoil)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkEquipmentRecoil));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkEquipmentRecoil() {
        RemoveComponent(6);
    }

    public PhantomBrigade.Data.DataLinkPartPreset dataLinkPartPreset { get { return (PhantomBrigade.Data.DataLinkPartPreset)GetComponent(7); } }
    public bool hasDataLinkPartPreset { get { return HasComponent(7); } }

    /// <summary>
    /// Links the preset data container by reference. It is kept apart from the preset key at index
    /// 4, so the two can drift if only one is replaced.
    /// </summary>
    public void AddDataLinkPartPreset(PhantomBrigade.Data.DataContainerPartPreset newData) {
        var index = 7;
        var component = (PhantomBrigade.Data.DataLinkPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkPartPreset));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkPartPreset(PhantomBrigade.Data.DataContainerPartPreset newData) {
        var index = 7;
        var component = (PhantomBrigade.Data.DataLinkPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkPartPreset));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkPartPreset() {
        RemoveComponent(7);
    }

    public PhantomBrigade.Data.DataLinkSubsystem dataLinkSubsystem { get { return (PhantomBrigade.Data.DataLinkSubsystem)GetComponent(8); } }
    public bool hasDataLinkSubsystem { get { return HasComponent(8); } }

    /// <summary>
    /// The subsystem data container is linked by reference, separately from the subsystem key at
    /// index 5.
    /// </summary>
    public void AddDataLinkSubsystem(PhantomBrigade.Data.DataContainerSubsystem newData) {
        var index = 8;
        var component = (PhantomBrigade.Data.DataLinkSubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystem));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkSubsystem(PhantomBrigade.Data.DataContainerSubsystem newData) {
        var index = 8;
        var component = (PhantomBrigade.Data.DataLinkSubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystem));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkSubsystem() {
        RemoveComponent(8);
    }

    public PhantomBrigade.Data.DataLinkSubsystemsInPart dataLinkSubsystemsInPart { get { return (PhantomBrigade.Data.DataLinkSubsystemsInPart)GetComponent(9); } }
    public bool hasDataLinkSubsystemsInPart { get { return HasComponent(9); } }

    /// <summary>
    /// The list is stored by reference, not copied. Later changes to the caller's list show up in
    /// this component without any replace event firing.
    /// </summary>
    public void AddDataLinkSubsystemsInPart(List<PhantomBrigade.Data.DataContainerSubsystem> newS) {
        var index = 9;
        var component = (PhantomBrigade.Data.DataLinkSubsystemsInPart)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystemsInPart));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// A new component is built even when newS is the same list already held. The replace still
    /// notifies listeners, so this is the way to signal in-place edits to the list.
    /// </summary>
    public void ReplaceDataLinkSubsystemsInPart(List<PhantomBrigade.Data.DataContainerSubsystem> newS) {
        var index = 9;
        var component = (PhantomBrigade.Data.DataLinkSubsystemsInPart)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystemsInPart));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkSubsystemsInPart() {
        RemoveComponent(9);
    }

    /// <summary>
    /// Destroyed flag at index 0. It uses the same guarded toggle as the other flags, so setting it
    /// to its current value fires no add or remove event.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(0); }
        set {
            if (value != isDestroyed) {
                var index = 0;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : destroyedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public DestructionProgress destructionProgress { get { return (DestructionProgress)GetComponent(15); } }
    public bool hasDestructionProgress { get { return HasComponent(15); } }

    /// <summary>
    /// Progress is stored as a raw float. No clamping is applied here.
    /// </summary>
    public void AddDestructionProgress(float newF) {
        var index = 15;
        var component = (DestructionProgress)CreateComponent(index, typeof(DestructionProgress));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceDestructionProgress(float newF) {
        var index = 15;
        var component = (DestructionProgress)CreateComponent(index, typeof(DestructionProgress));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveDestructionProgress() {
        RemoveComponent(15);
    }

    public DestructionTime destructionTime { get { return (DestructionTime)GetComponent(16); } }
    public bool hasDestructionTime { get { return HasComponent(16); } }

    /// <summary>
    /// The destruction time is stored as passed, with no range check.
    /// </summary>
    public void AddDestructionTime(float newF) {
        var index = 16;
        var component = (DestructionTime)CreateComponent(index, typeof(DestructionTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceDestructionTime(float newF) {
        var index = 16;
        var component = (DestructionTime)CreateComponent(index, typeof(DestructionTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveDestructionTime() {
        RemoveComponent(16);
    }

    public EffectivenessData effectivenessData { get { return (EffectivenessData)GetComponent(17); } }
    public bool hasEffectivenessData { get { return HasComponent(17); } }

    /// <summary>
    /// All five values are written before attaching, because the component may come from the pool.
    /// ranges and coverageStats are copied into the component, since Vector4 is a struct.
    /// </summary>
    public void AddEffectivenessData(float newPeakValue, float newPeakDistance, UnityEngine.Vector4 newRanges, float newUiMultiplier, UnityEngine.Vector4 newCoverageStats) {
        var index = 17;
        var component = (EffectivenessData)CreateComponent(index, typeof(EffectivenessData));
        component.peakValue = newPeakValue;
        component.peakDistance = newPeakDistance;
        component.ranges = newRanges;
        component.uiMultiplier = newUiMultiplier;
        component.coverageStats = newCoverageStats;
        AddComponent(index, component);
    }

    /// <summary>
    /// Every field is overwritten on replace. Passing only partial new values is not possible, so
    /// callers must read the current ones and resend those they keep.
    /// </summary>
    public void ReplaceEffectivenessData(float newPeakValue, float newPeakDistance, UnityEngine.Vector4 newRanges, float newUiMultiplier, UnityEngine.Vector4 newCoverageStats) {
        var index = 17;
        var component = (EffectivenessData)CreateComponent(index, typeof(EffectivenessData));
        component.peakValue = newPeakValue;
        component.peakDistance = newPeakDistance;
        component.ranges = newRanges;
        component.uiMultiplier = newUiMultiplier;
        component.coverageStats = newCoverageStats;
        ReplaceComponent(index, component);
    }

    public void RemoveEffectivenessData() {
        RemoveComponent(17);
    }

    public bool isFavorite {
        get { return HasComponent(18); }
        set {
            if (value != isFavorite) {
                var index = 18;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : favoriteComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public bool isFunctional {
        get { return HasComponent(19); }
        set {
            if (value != isFunctional) {
                var index = 19;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : functionalComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public bool isFused {
        get { return HasComponent(20); }
        set {
            if (value != isFused) {
                var index = 20;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : fusedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(1); } }
    public bool hasId { get { return HasComponent(1); } }

    /// <summary>
    /// Sets the entity's ID at index 1. Use ReplaceId to change it, because AddId throws when an ID
    /// already exists.
    /// </summary>
    public void AddId(int newId) {
        var index = 1;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = 1;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(1);
    }

    public IntegrityNormalized integrityNormalized { get { return (IntegrityNormalized)GetComponent(21); } }
    public bool hasIntegrityNormalized { get { return HasComponent(21); } }

    /// <summary>
    /// The integrity value is stored as given. Nothing here clamps it to 0..1.
    /// </summary>
    public void AddIntegrityNormalized(float newF) {
        var index = 21;
        var component = (IntegrityNormalized)CreateComponent(index, typeof(IntegrityNormalized));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceIntegrityNormalized(float newF) {
        var index = 21;
        var component = (IntegrityNormalized)CreateComponent(index, typeof(IntegrityNormalized));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveIntegrityNormalized() {
        RemoveComponent(21);
    }

    public bool isInventoryAddition {
        get { return HasComponent(22); }
        set {
            if (value != isInventoryAddition) {
                var index = 22;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : inventoryAdditionComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public Level level { get { return (Level)GetComponent(23); } }
    public bool hasLevel { get { return HasComponent(23); } }

    /// <summary>
    /// The current level is held separately from levelOriginal at index 24. Changing one never
    /// updates the other.
    /// </summary>
    public void AddLevel(int newI) {
        var index = 23;
        var component = (Level)CreateComponent(index, typeof(Level));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceLevel(int newI) {
        var index = 23;
        var component = (Level)CreateComponent(index, typeof(Level));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveLevel() {
        RemoveComponent(23);
    }

    public LevelOriginal levelOriginal { get { return (LevelOriginal)GetComponent(24); } }
    public bool hasLevelOriginal { get { return HasComponent(24); } }

    /// <summary>
    /// Records the starting level so it can be compared with level at index 23. Replacing level
    /// leaves this value as it was.
    /// </summary>
    public void AddLevelOriginal(int newI) {
        var index = 24;
        var component = (LevelOriginal)CreateComponent(index, typeof(LevelOriginal));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceLevelOriginal(int newI) {
        var index = 24;
        var component = (LevelOriginal)CreateComponent(index, typeof(LevelOriginal));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveLevelOriginal() {
        RemoveComponent(24);
    }

    public PhantomBrigade.Components.NameInternal nameInternal { get { return (PhantomBrigade.Components.NameInternal)GetComponent(2); } }
    public bool hasNameInternal { get { return HasComponent(2); } }

    /// <summary>
    /// The internal name is stored as given. Null is not rejected here.
    /// </summary>
    public void AddNameInternal(string newS) {
        var index = 2;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceNameInternal(string newS) {
        var index = 2;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveNameInternal() {
        RemoveComponent(2);
    }

    public PartBlueprint partBlueprint { get { return (PartBlueprint)GetComponent(26); } }
    public bool hasPartBlueprint { get { return HasComponent(26); } }

    /// <summary>
    /// Both sets are kept by reference. Sharing one HashSet between entities means that editing one
    /// entity's sockets or hardpoints changes the other's too.
    /// </summary>
    public void AddPartBlueprint(HashSet<string> newSockets, HashSet<string> newHardpoints) {
        var index = 26;
        var component = (PartBlueprint)CreateComponent(index, typeof(PartBlueprint));
        component.sockets = newSockets;
        component.hardpoints = newHardpoints;
        AddComponent(index, component);
    }

    public void ReplacePartBlueprint(HashSet<string> newSockets, HashSet<string> newHardpoints) {
        var index = 26;
        var component = (PartBlueprint)CreateComponent(index, typeof(PartBlueprint));
        component.sockets = newSockets;
        component.hardpoints = newHardpoints;
        ReplaceComponent(index, component);
    }

    public void RemovePartBlueprint() {
        RemoveComponent(26);
    }

    public bool isPart {
        get { return HasComponent(25); }
        set {
            if (value != isPart) {
                var index = 25;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : partComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PartParentInventory partParentInventory { get { return (PartParentInventory)GetComponent(27); } }
    public bool hasPartParentInventory { get { return HasComponent(27); } }

    /// <summary>
    /// The inventory parent is kept only as a persistent ID. It does not remove PartParentUnit, so
    /// both parents can coexist unless callers remove the other one.
    /// </summary>
    public void AddPartParentInventory(int newPersistentID) {
        var index = 27;
        var component = (PartParentInventory)CreateComponent(index, typeof(PartParentInventory));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplacePartParentInventory(int newPersistentID) {
        var index = 27;
        var component = (PartParentInventory)CreateComponent(index, typeof(PartParentInventory));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemovePartParentInventory() {
        RemoveComponent(27);
    }

    public PartParentUnit partParentUnit { get { return (PartParentUnit)GetComponent(28); } }
    public bool hasPartParentUnit { get { return HasComponent(28); } }

    /// <summary>
    /// The parent unit is stored as its persistent ID plus the socket name. The socket string is
    /// taken as given, and no check here ties it to the unit's sockets.
    /// </summary>
    public void AddPartParentUnit(int newPersistentID, string newSocket) {
        var index = 28;
        var component = (PartParentUnit)CreateComponent(index, typeof(PartParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing moves the part to a new unit and socket in a single event. Removing and then
    /// adding would fire two events and briefly leave the part without a parent.
    /// </summary>
    public void ReplacePartParentUnit(int newPersistentID, string newSocket) {
        var index = 28;
        var component = (PartParentUnit)CreateComponent(index, typeof(PartParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        ReplaceComponent(index, component);
    }

    public void RemovePartParentUnit() {
        RemoveComponent(28);
    }

    public PartStateCache partStateCache { get { return (PartStateCache)GetComponent(29); } }
    public bool hasPartStateCache { get { return HasComponent(29); } }

    /// <summary>
    /// The per-socket dictionary is attached as given, not copied. Mutating it later bypasses
    /// change notification unless ReplacePartStateCache is called again.
    /// </summary>
    public void AddPartStateCache(Dictionary<string,float> newStatePerSocket) {
        var index = 29;
        var component = (PartStateCache)CreateComponent(index, typeof(PartStateCache));
        component.statePerSocket = newStatePerSocket;
        AddComponent(index, component);
    }

    public void ReplacePartStateCache(Dictionary<string,float> newStatePerSocket) {
        var index = 29;
        var component = (PartStateCache)CreateComponent(index, typeof(PartStateCache));
        component.statePerSocket = newStatePerSocket;
        ReplaceComponent(index, component);
    }

    public void RemovePartStateCache() {
        RemoveComponent(29);
    }

    public PartUsage partUsage { get { return (PartUsage)GetComponent(30); } }
    public bool hasPartUsage { get { return HasComponent(30); } }

    /// <summary>
    /// Turns and activations are separate counters that are always written together. To bump one,
    /// callers must pass the other's current value.
    /// </summary>
    public void AddPartUsage(int newTurns, int newActivations) {
        var index = 30;
        var component = (PartUsage)CreateComponent(index, typeof(PartUsage));
        component.turns = newTurns;
        component.activations = newActivations;
        AddComponent(index, component);
    }

    /// <summary>
    /// No arithmetic is done here. Incrementing means reading partUsage, adding to it, and calling
    /// this method with the results.
    /// </summary>
    public void ReplacePartUsage(int newTurns, int newActivations) {
        var index = 30;
        var component = (PartUsage)CreateComponent(index, typeof(PartUsage));
        component.turns = newTurns;
        component.activations = newActivations;
        ReplaceComponent(index, component);
    }

    public void RemovePartUsage() {
        RemoveComponent(30);
    }

    public PrimaryActivationSubsystem primaryActivationSubsystem { get { return (PrimaryActivationSubsystem)GetComponent(31); } }
    public bool hasPrimaryActivationSubsystem { get { return HasComponent(31); } }

    /// <summary>
    /// Holds the equipment ID of the subsystem that is primary for activation, not a reference to
    /// that entity.
    /// </summary>
    public void AddPrimaryActivationSubsystem(int newEquipmentID) {
        var index = 31;
        var component = (PrimaryActivationSubsystem)CreateComponent(index, typeof(PrimaryActivationSubsystem));
        component.equipmentID = newEquipmentID;
        AddComponent(index, component);
    }

    public void ReplacePrimaryActivationSubsystem(int newEquipmentID) {
        var index = 31;
        var component = (PrimaryActivationSubsystem)CreateComponent(index, typeof(PrimaryActivationSubsystem));
        component.equipmentID = newEquipmentID;
        ReplaceComponent(index, component);
    }

    public void RemovePrimaryActivationSubsystem() {
        RemoveComponent(31);
    }

    public Rating rating { get { return (Rating)GetComponent(32); } }
    public bool hasRating { get { return HasComponent(32); } }

    /// <summary>
    /// The rating is stored without bounds.
    /// </summary>
    public void AddRating(int newI) {
        var index = 32;
        var component = (Rating)CreateComponent(index, typeof(Rating));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceRating(int newI) {
        var index = 32;
        var component = (Rating)CreateComponent(index, typeof(Rating));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveRating() {
        RemoveComponent(32);
    }

    public SalvageSelection salvageSelection { get { return (SalvageSelection)GetComponent(34); } }
    public bool hasSalvageSelection { get { return HasComponent(34); } }

    /// <summary>
    /// The only field records whether the salvage choice is to dismantle. Holding this component at
    /// all marks the item as selected.
    /// </summary>
    public void AddSalvageSelection(bool newDismantle) {
        var index = 34;
        var component = (SalvageSelection)CreateComponent(index, typeof(SalvageSelection));
        component.dismantle = newDismantle;
        AddComponent(index, component);
    }

    public void ReplaceSalvageSelection(bool newDismantle) {
        var index = 34;
        var component = (SalvageSelection)CreateComponent(index, typeof(SalvageSelection));
        component.dismantle = newDismantle;
        ReplaceComponent(index, component);
    }

    public void RemoveSalvageSelection() {
        RemoveComponent(34);
    }

    public bool isSalvageable {
        get { return HasComponent(33); }
        set {
            if (value != isSalvageable) {
                var index = 33;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : salvageableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public Serial serial { get { return (Serial)GetComponent(35); } }
    public bool hasSerial { get { return HasComponent(35); } }

    /// <summary>
    /// The serial number is stored as given. Uniqueness is not checked here.
    /// </summary>
    public void AddSerial(int newI) {
        var index = 35;
        var component = (Serial)CreateComponent(index, typeof(Serial));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceSerial(int newI) {
        var index = 35;
        var component = (Serial)CreateComponent(index, typeof(Serial));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveSerial() {
        RemoveComponent(35);
    }

    public StatCache statCache { get { return (StatCache)GetComponent(36); } }
    public bool hasStatCache { get { return HasComponent(36); } }

    /// <summary>
    /// The totals dictionary is attached as given. Code that edits it in place must call
    /// ReplaceStatCache for groups and reactive systems to see the change.
    /// </summary>
    public void AddStatCache(Dictionary<string,float> newTotals) {
        var index = 36;
        var component = (StatCache)CreateComponent(index, typeof(StatCache));
        component.totals = newTotals;
        AddComponent(index, component);
    }

    public void ReplaceStatCache(Dictionary<string,float> newTotals) {
        var index = 36;
        var component = (StatCache)CreateComponent(index, typeof(StatCache));
        component.totals = newTotals;
        ReplaceComponent(index, component);
    }

    public void RemoveStatCache() {
        RemoveComponent(36);
    }

    public bool isSubsystem {
        get { return HasComponent(37); }
        set {
            if (value != isSubsystem) {
                var index = 37;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : subsystemComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public SubsystemParentInventory subsystemParentInventory { get { return (SubsystemParentInventory)GetComponent(38); } }
    public bool hasSubsystemParentInventory { get { return HasComponent(38); } }

    /// <summary>
    /// The subsystem's inventory parent is kept only as a persistent ID. SubsystemParentPart and
    /// SubsystemParentUnit are left untouched when it is set.
    /// </summary>
    public void AddSubsystemParentInventory(int newPersistentID) {
        var index = 38;
        var component = (SubsystemParentInventory)CreateComponent(index, typeof(SubsystemParentInventory));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemParentInventory(int newPersistentID) {
        var index = 38;
        var component = (SubsystemParentInventory)CreateComponent(index, typeof(SubsystemParentInventory));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemParentInventory() {
        RemoveComponent(38);
    }

    public SubsystemParentPart subsystemParentPart { get { return (SubsystemParentPart)GetComponent(39); } }
    public bool hasSubsystemParentPart { get { return HasComponent(39); } }

    /// <summary>
    /// The parent part is referenced by equipment ID together with the hardpoint name on that part.
    /// </summary>
    public void AddSubsystemParentPart(int newEquipmentID, string newHardpoint) {
        var index = 39;
        var component = (SubsystemParentPart)CreateComponent(index, typeof(SubsystemParentPart));
        component.equipmentID = newEquipmentID;
        component.hardpoint = newHardpoint;
        AddComponent(index, component);
    }

    /// <summary>
    /// Re-parenting to another part or hardpoint goes through one replace event, with both values
    /// set together.
    /// </summary>
    public void ReplaceSubsystemParentPart(int newEquipmentID, string newHardpoint) {
        var index = 39;
        var component = (SubsystemParentPart)CreateComponent(index, typeof(SubsystemParentPart));
        component.equipmentID = newEquipmentID;
        component.hardpoint = newHardpoint;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemParentPart() {
        RemoveComponent(39);
    }

    public SubsystemParentUnit subsystemParentUnit { get { return (SubsystemParentUnit)GetComponent(40); } }
    public bool hasSubsystemParentUnit { get { return HasComponent(40); } }

    /// <summary>
    /// The subsystem's unit link holds a persistent ID and a socket. It is independent of
    /// SubsystemParentPart, so both can be present at once.
    /// </summary>
    public void AddSubsystemParentUnit(int newPersistentID, string newSocket) {
        var index = 40;
        var component = (SubsystemParentUnit)CreateComponent(index, typeof(SubsystemParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemParentUnit(int newPersistentID, string newSocket) {
        var index = 40;
        var component = (SubsystemParentUnit)CreateComponent(index, typeof(SubsystemParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemParentUnit() {
        RemoveComponent(40);
    }

    public SubsystemTargeted subsystemTargeted { get { return (SubsystemTargeted)GetComponent(41); } }
    public bool hasSubsystemTargeted { get { return HasComponent(41); } }

    /// <summary>
    /// Records the socket and hardpoint pair being targeted. Both strings are stored exactly as
    /// passed.
    /// </summary>
    public void AddSubsystemTargeted(string newSocket, string newHardpoint) {
        var index = 41;
        var component = (SubsystemTargeted)CreateComponent(index, typeof(SubsystemTargeted));
        component.socket = newSocket;
        component.hardpoint = newHardpoint;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemTargeted(string newSocket, string newHardpoint) {
        var index = 41;
        var component = (SubsystemTargeted)CreateComponent(index, typeof(SubsystemTargeted));
        component.socket = newSocket;
        component.hardpoint = newHardpoint;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemTargeted() {
        RemoveComponent(41);
    }

    public PhantomBrigade.Game.TagCache tagCache { get { return (PhantomBrigade.Game.TagCache)GetComponent(42); } }
    public bool hasTagCache { get { return HasComponent(42); } }

    /// <summary>
    /// The tag set is stored by reference. Passing one shared set to several entities links their
    /// tags.
    /// </summary>
    public void AddTagCache(HashSet<string> newTags) {
        var index = 42;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing with a new set swaps the reference. The previous set is left untouched for any
    /// other holder.
    /// </summary>
    public void ReplaceTagCache(HashSet<string> newTags) {
        var index = 42;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        ReplaceComponent(index, component);
    }

    public void RemoveTagCache() {
        RemoveComponent(42);
    }

    public bool isWrecked {
        get { return HasComponent(43); }
        set {
            if (value != isWrecked) {
                var index = 43;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : wreckedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}
