/*
 * Gives equipment entities typed access to their components, each stored in a slot of the Entity
 * base at a fixed index taken from EquipmentComponentsLookup. Each data component gets a getter
 * that casts its slot, a has-check, and Add, Replace and Remove methods. Add and Replace both get
 * an instance from CreateComponent, which may return a pooled object, set every field from the
 * arguments, and then attach it with AddComponent or ReplaceComponent. Each flag component is a
 * single bool property whose setter attaches a pooled or shared static instance on true and
 * detaches it on false. The class keeps no per-entity fields, so every change goes through the
 * base and fires its component events, and the index in each member must match the type it casts
 * to.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Game;

/// <summary>
/// The class declares only static fields, so all per-entity state lives in the component slots of
/// the Entity base. Being sealed, no subclass can add state outside those slots.
/// </summary>
public sealed class EquipmentEntity : Entity, IDataKeyEquipmentLiveryEntity, IDestroyedEntity, IFunctionalEntity, IIdEntity, INameInternalEntity, IPartStateCacheEntity, ITagCacheEntity, IWreckedEntity {

    /// <summary>
    /// These are shared fallback instances for the ten flag properties below. The setters never
    /// write fields on the object they attach, so one instance can sit on many entities at once.
    /// Each is used only when the pool for its index is empty.
    /// </summary>
    private static readonly Active activeComponent = new Active();
    /// <summary>
    /// This one is named by its full namespace to reach the PhantomBrigade.Components type;
    /// isDestroyed falls back to this instance.
    /// </summary>
    private static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();
    private static readonly Favorite favoriteComponent = new Favorite();
    private static readonly Functional functionalComponent = new Functional();
    private static readonly Fused fusedComponent = new Fused();
    private static readonly InventoryAddition inventoryAdditionComponent = new InventoryAddition();
    private static readonly Part partComponent = new Part();
    private static readonly Salvageable salvageableComponent = new Salvageable();
    private static readonly Subsystem subsystemComponent = new Subsystem();
    private static readonly Wrecked wreckedComponent = new Wrecked();

    /// <summary>
    /// Casts the slot at the AcquisitionInfo index. Check hasAcquisitionInfo first, because Entitas
    /// throws when asked for a component the entity lacks.
    /// </summary>
    public AcquisitionInfo acquisitionInfo { get { return (AcquisitionInfo)GetComponent(EquipmentComponentsLookup.AcquisitionInfo); } }
    public bool hasAcquisitionInfo { get { return HasComponent(EquipmentComponentsLookup.AcquisitionInfo); } }

    /// <summary>
    /// Precondition: the entity has no AcquisitionInfo yet. Entitas AddComponent throws on a filled
    /// slot, so a caller that may run twice on the same entity should use ReplaceAcquisitionInfo
    /// instead.
    /// </summary>
    public void AddAcquisitionInfo(double newTime, string newSource) {
        var index = EquipmentComponentsLookup.AcquisitionInfo;
        // CreateComponent pops a pooled instance for this index when one exists and constructs a
        // new one otherwise. A pooled object still carries its last owner's values, which is why
        // both time and source are assigned before the component is attached.
        var component = (AcquisitionInfo)CreateComponent(index, typeof(AcquisitionInfo));
        component.time = newTime;
        component.source = newSource;
        AddComponent(index, component);
    }

    /// <summary>
    /// Builds a new component instead of editing acquisitionInfo in place, so replace listeners see
    /// distinct old and new objects. It also works on an entity without the component, because
    /// Entitas ReplaceComponent adds the component when the slot is empty.
    /// </summary>
    public void ReplaceAcquisitionInfo(double newTime, string newSource) {
        var index = EquipmentComponentsLookup.AcquisitionInfo;
        var component = (AcquisitionInfo)CreateComponent(index, typeof(AcquisitionInfo));
        component.time = newTime;
        component.source = newSource;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas throws when the component is absent, so guard this call with hasAcquisitionInfo. The
    /// detached instance goes back to the pool for reuse by a later CreateComponent.
    /// </summary>
    public void RemoveAcquisitionInfo() {
        RemoveComponent(EquipmentComponentsLookup.AcquisitionInfo);
    }

    /// <summary>
    /// The value is simply whether the Active component is present. Reading asks the base, and
    /// writing adds or removes the component; no bool is stored anywhere.
    /// </summary>
    public bool isActive {
        get { return HasComponent(EquipmentComponentsLookup.Active); }
        set {
            // Writing the current value does nothing. Without this check, setting true twice would
            // call AddComponent on a filled slot, and setting false on a bare entity would call
            // RemoveComponent on an empty one; Entitas throws in both cases.
            if (value != isActive) {
                var index = EquipmentComponentsLookup.Active;
                if (value) {
                    // A pooled instance is preferred over the static fallback. With two instances
                    // in the pool, one is popped and one remains; with none, the shared
                    // activeComponent is attached.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : activeComponent;

                    AddComponent(index, component);
                } else {
                    // Detaching goes through the base, so groups matching on Active drop this
                    // entity and the instance returns to the pool.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The component holds one float, f. As with every data getter in this class, check
    /// hasBarrierLimitUnscaled before reading.
    /// </summary>
    public BarrierLimitUnscaled barrierLimitUnscaled { get { return (BarrierLimitUnscaled)GetComponent(EquipmentComponentsLookup.BarrierLimitUnscaled); } }
    public bool hasBarrierLimitUnscaled { get { return HasComponent(EquipmentComponentsLookup.BarrierLimitUnscaled); } }

    /// <summary>
    /// Example: AddBarrierLimitUnscaled(40) followed by AddBarrierLimitUnscaled(50) fails on the
    /// second call, because the slot is already filled. ReplaceBarrierLimitUnscaled(50) would
    /// instead leave f at 50.
    /// </summary>
    public void AddBarrierLimitUnscaled(float newF) {
        var index = EquipmentComponentsLookup.BarrierLimitUnscaled;
        var component = (BarrierLimitUnscaled)CreateComponent(index, typeof(BarrierLimitUnscaled));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing hands the previous instance back to the pool. A reference to barrierLimitUnscaled
    /// taken before this call may later be refilled by another CreateComponent, so read f again
    /// after replacing.
    /// </summary>
    public void ReplaceBarrierLimitUnscaled(float newF) {
        var index = EquipmentComponentsLookup.BarrierLimitUnscaled;
        var component = (BarrierLimitUnscaled)CreateComponent(index, typeof(BarrierLimitUnscaled));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveBarrierLimitUnscaled() {
        RemoveComponent(EquipmentComponentsLookup.BarrierLimitUnscaled);
    }

    /// <summary>
    /// BarrierNormalized stores f exactly as given. Nothing here clamps it or links it to
    /// barrierLimitUnscaled, so keeping the two consistent is up to the callers.
    /// </summary>
    public BarrierNormalized barrierNormalized { get { return (BarrierNormalized)GetComponent(EquipmentComponentsLookup.BarrierNormalized); } }
    public bool hasBarrierNormalized { get { return HasComponent(EquipmentComponentsLookup.BarrierNormalized); } }

    public void AddBarrierNormalized(float newF) {
        var index = EquipmentComponentsLookup.BarrierNormalized;
        var component = (BarrierNormalized)CreateComponent(index, typeof(BarrierNormalized));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceBarrierNormalized(float newF) {
        var index = EquipmentComponentsLookup.BarrierNormalized;
        var component = (BarrierNormalized)CreateComponent(index, typeof(BarrierNormalized));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveBarrierNormalized() {
        RemoveComponent(EquipmentComponentsLookup.BarrierNormalized);
    }

    /// <summary>
    /// ChargeCount keeps a single int in i. Reading it on an entity without the component throws,
    /// so check hasChargeCount first.
    /// </summary>
    public ChargeCount chargeCount { get { return (ChargeCount)GetComponent(EquipmentComponentsLookup.ChargeCount); } }
    public bool hasChargeCount { get { return HasComponent(EquipmentComponentsLookup.ChargeCount); } }

    public void AddChargeCount(int newI) {
        var index = EquipmentComponentsLookup.ChargeCount;
        var component = (ChargeCount)CreateComponent(index, typeof(ChargeCount));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: with chargeCount.i at 3, ReplaceChargeCount(2) attaches a new object with i = 2,
    /// and the object that held 3 is pooled and may reappear on another entity. To count down, call
    /// Replace with the new value rather than writing chargeCount.i directly, since a direct write
    /// fires no replace event.
    /// </summary>
    public void ReplaceChargeCount(int newI) {
        var index = EquipmentComponentsLookup.ChargeCount;
        var component = (ChargeCount)CreateComponent(index, typeof(ChargeCount));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveChargeCount() {
        RemoveComponent(EquipmentComponentsLookup.ChargeCount);
    }

    /// <summary>
    /// Holds a string in s. The component type is reached by its full PhantomBrigade.Data name.
    /// </summary>
    public PhantomBrigade.Data.DataKeyEquipmentLivery dataKeyEquipmentLivery { get { return (PhantomBrigade.Data.DataKeyEquipmentLivery)GetComponent(EquipmentComponentsLookup.DataKeyEquipmentLivery); } }
    public bool hasDataKeyEquipmentLivery { get { return HasComponent(EquipmentComponentsLookup.DataKeyEquipmentLivery); } }

    /// <summary>
    /// newS is stored unchanged, including null or empty; nothing here checks its value.
    /// </summary>
    public void AddDataKeyEquipmentLivery(string newS) {
        var index = EquipmentComponentsLookup.DataKeyEquipmentLivery;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyEquipmentLivery(string newS) {
        var index = EquipmentComponentsLookup.DataKeyEquipmentLivery;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyEquipmentLivery() {
        RemoveComponent(EquipmentComponentsLookup.DataKeyEquipmentLivery);
    }

    /// <summary>
    /// Holds one string in s, in the same layout as the livery key above.
    /// </summary>
    public PhantomBrigade.Data.DataKeyPartPreset dataKeyPartPreset { get { return (PhantomBrigade.Data.DataKeyPartPreset)GetComponent(EquipmentComponentsLookup.DataKeyPartPreset); } }
    public bool hasDataKeyPartPreset { get { return HasComponent(EquipmentComponentsLookup.DataKeyPartPreset); } }

    public void AddDataKeyPartPreset(string newS) {
        var index = EquipmentComponentsLookup.DataKeyPartPreset;
        var component = (PhantomBrigade.Data.DataKeyPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyPartPreset));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyPartPreset(string newS) {
        var index = EquipmentComponentsLookup.DataKeyPartPreset;
        var component = (PhantomBrigade.Data.DataKeyPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyPartPreset));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyPartPreset() {
        RemoveComponent(EquipmentComponentsLookup.DataKeyPartPreset);
    }

    /// <summary>
    /// All three DataKey components hold one string in s, so each can be set from a plain string
    /// with no lookup in this class.
    /// </summary>
    public PhantomBrigade.Data.DataKeySubsystem dataKeySubsystem { get { return (PhantomBrigade.Data.DataKeySubsystem)GetComponent(EquipmentComponentsLookup.DataKeySubsystem); } }
    public bool hasDataKeySubsystem { get { return HasComponent(EquipmentComponentsLookup.DataKeySubsystem); } }

    public void AddDataKeySubsystem(string newS) {
        var index = EquipmentComponentsLookup.DataKeySubsystem;
        var component = (PhantomBrigade.Data.DataKeySubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySubsystem));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeySubsystem(string newS) {
        var index = EquipmentComponentsLookup.DataKeySubsystem;
        var component = (PhantomBrigade.Data.DataKeySubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySubsystem));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeySubsystem() {
        RemoveComponent(EquipmentComponentsLookup.DataKeySubsystem);
    }

    /// <summary>
    /// Holds the passed DataContainerEquipmentRecoil in data. Presence and content are separate:
    /// hasDataLinkEquipmentRecoil reports only that the slot is filled, whatever data holds.
    /// </summary>
    public PhantomBrigade.Data.DataLinkEquipmentRecoil dataLinkEquipmentRecoil { get { return (PhantomBrigade.Data.DataLinkEquipmentRecoil)GetComponent(EquipmentComponentsLookup.DataLinkEquipmentRecoil); } }
    public bool hasDataLinkEquipmentRecoil { get { return HasComponent(EquipmentComponentsLookup.DataLinkEquipmentRecoil); } }

    public void AddDataLinkEquipmentRecoil(PhantomBrigade.Data.DataContainerEquipmentRecoil newData) {
        var index = EquipmentComponentsLookup.DataLinkEquipmentRecoil;
        var component = (PhantomBrigade.Data.DataLinkEquipmentRecoil)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkEquipmentRecoil));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkEquipmentRecoil(PhantomBrigade.Data.DataContainerEquipmentRecoil newData) {
        var index = EquipmentComponentsLookup.DataLinkEquipmentRecoil;
        var component = (PhantomBrigade.Data.DataLinkEquipmentRecoil)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkEquipmentRecoil));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkEquipmentRecoil() {
        RemoveComponent(EquipmentComponentsLookup.DataLinkEquipmentRecoil);
    }

    /// <summary>
    /// Nothing here ties dataLinkPartPreset to dataKeyPartPreset. Setting one leaves the other
    /// untouched, so a caller that needs both must set both.
    /// </summary>
    public PhantomBrigade.Data.DataLinkPartPreset dataLinkPartPreset { get { return (PhantomBrigade.Data.DataLinkPartPreset)GetComponent(EquipmentComponentsLookup.DataLinkPartPreset); } }
    public bool hasDataLinkPartPreset { get { return HasComponent(EquipmentComponentsLookup.DataLinkPartPreset); } }

    public void AddDataLinkPartPreset(PhantomBrigade.Data.DataContainerPartPreset newData) {
        var index = EquipmentComponentsLookup.DataLinkPartPreset;
        var component = (PhantomBrigade.Data.DataLinkPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkPartPreset));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkPartPreset(PhantomBrigade.Data.DataContainerPartPreset newData) {
        var index = EquipmentComponentsLookup.DataLinkPartPreset;
        var component = (PhantomBrigade.Data.DataLinkPartPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkPartPreset));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkPartPreset() {
        RemoveComponent(EquipmentComponentsLookup.DataLinkPartPreset);
    }

    /// <summary>
    /// As with the part preset pair, dataLinkSubsystem and dataKeySubsystem are separate slots that
    /// change independently.
    /// </summary>
    public PhantomBrigade.Data.DataLinkSubsystem dataLinkSubsystem { get { return (PhantomBrigade.Data.DataLinkSubsystem)GetComponent(EquipmentComponentsLookup.DataLinkSubsystem); } }
    public bool hasDataLinkSubsystem { get { return HasComponent(EquipmentComponentsLookup.DataLinkSubsystem); } }

    public void AddDataLinkSubsystem(PhantomBrigade.Data.DataContainerSubsystem newData) {
        var index = EquipmentComponentsLookup.DataLinkSubsystem;
        var component = (PhantomBrigade.Data.DataLinkSubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystem));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkSubsystem(PhantomBrigade.Data.DataContainerSubsystem newData) {
        var index = EquipmentComponentsLookup.DataLinkSubsystem;
        var component = (PhantomBrigade.Data.DataLinkSubsystem)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystem));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkSubsystem() {
        RemoveComponent(EquipmentComponentsLookup.DataLinkSubsystem);
    }

    /// <summary>
    /// The list is stored by reference, not copied. Adding to or removing from it later changes
    /// what dataLinkSubsystemsInPart.s returns without any replace event, so listeners learn of a
    /// new list only through ReplaceDataLinkSubsystemsInPart.
    /// </summary>
    public PhantomBrigade.Data.DataLinkSubsystemsInPart dataLinkSubsystemsInPart { get { return (PhantomBrigade.Data.DataLinkSubsystemsInPart)GetComponent(EquipmentComponentsLookup.DataLinkSubsystemsInPart); } }
    public bool hasDataLinkSubsystemsInPart { get { return HasComponent(EquipmentComponentsLookup.DataLinkSubsystemsInPart); } }

    public void AddDataLinkSubsystemsInPart(List<PhantomBrigade.Data.DataContainerSubsystem> newS) {
        var index = EquipmentComponentsLookup.DataLinkSubsystemsInPart;
        var component = (PhantomBrigade.Data.DataLinkSubsystemsInPart)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystemsInPart));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the list that is already attached still creates a new component instance, so
    /// ReplaceComponent sees a different object and notifies listeners even though the contents are
    /// unchanged.
    /// </summary>
    public void ReplaceDataLinkSubsystemsInPart(List<PhantomBrigade.Data.DataContainerSubsystem> newS) {
        var index = EquipmentComponentsLookup.DataLinkSubsystemsInPart;
        var component = (PhantomBrigade.Data.DataLinkSubsystemsInPart)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkSubsystemsInPart));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkSubsystemsInPart() {
        RemoveComponent(EquipmentComponentsLookup.DataLinkSubsystemsInPart);
    }

    /// <summary>
    /// Uses the same add-or-remove scheme as isActive, with destroyedComponent as the fallback.
    /// Setting it false removes the flag again, so this state can be undone through this property.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(EquipmentComponentsLookup.Destroyed); }
        set {
            if (value != isDestroyed) {
                var index = EquipmentComponentsLookup.Destroyed;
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

    /// <summary>
    /// DestructionProgress and DestructionTime are separate components, each holding a single float
    /// f. Changing one leaves the other as it is, and either can exist without the other.
    /// </summary>
    public DestructionProgress destructionProgress { get { return (DestructionProgress)GetComponent(EquipmentComponentsLookup.DestructionProgress); } }
    public bool hasDestructionProgress { get { return HasComponent(EquipmentComponentsLookup.DestructionProgress); } }

    public void AddDestructionProgress(float newF) {
        var index = EquipmentComponentsLookup.DestructionProgress;
        var component = (DestructionProgress)CreateComponent(index, typeof(DestructionProgress));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceDestructionProgress(float newF) {
        var index = EquipmentComponentsLookup.DestructionProgress;
        var component = (DestructionProgress)CreateComponent(index, typeof(DestructionProgress));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveDestructionProgress() {
        RemoveComponent(EquipmentComponentsLookup.DestructionProgress);
    }

    public DestructionTime destructionTime { get { return (DestructionTime)GetComponent(EquipmentComponentsLookup.DestructionTime); } }
    public bool hasDestructionTime { get { return HasComponent(EquipmentComponentsLookup.DestructionTime); } }

    public void AddDestructionTime(float newF) {
        var index = EquipmentComponentsLookup.DestructionTime;
        var component = (DestructionTime)CreateComponent(index, typeof(DestructionTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceDestructionTime(float newF) {
        var index = EquipmentComponentsLookup.DestructionTime;
        var component = (DestructionTime)CreateComponent(index, typeof(DestructionTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveDestructionTime() {
        RemoveComponent(EquipmentComponentsLookup.DestructionTime);
    }

    public EffectivenessData effectivenessData { get { return (EffectivenessData)GetComponent(EquipmentComponentsLookup.EffectivenessData); } }
    public bool hasEffectivenessData { get { return HasComponent(EquipmentComponentsLookup.EffectivenessData); } }

    /// <summary>
    /// Five values share one component, so changing any of them takes a full Add or Replace with
    /// all five. The two Vector4 arguments are Unity structs and are copied into the component,
    /// unlike the collections taken by other members.
    /// </summary>
    public void AddEffectivenessData(float newPeakValue, float newPeakDistance, UnityEngine.Vector4 newRanges, float newUiMultiplier, UnityEngine.Vector4 newCoverageStats) {
        var index = EquipmentComponentsLookup.EffectivenessData;
        var component = (EffectivenessData)CreateComponent(index, typeof(EffectivenessData));
        component.peakValue = newPeakValue;
        component.peakDistance = newPeakDistance;
        component.ranges = newRanges;
        component.uiMultiplier = newUiMultiplier;
        component.coverageStats = newCoverageStats;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: to change only peakValue, read effectivenessData and call ReplaceEffectivenessData
    /// with the new peakValue plus the four values just read. Passing zeros for the others would
    /// overwrite them.
    /// </summary>
    public void ReplaceEffectivenessData(float newPeakValue, float newPeakDistance, UnityEngine.Vector4 newRanges, float newUiMultiplier, UnityEngine.Vector4 newCoverageStats) {
        var index = EquipmentComponentsLookup.EffectivenessData;
        var component = (EffectivenessData)CreateComponent(index, typeof(EffectivenessData));
        component.peakValue = newPeakValue;
        component.peakDistance = newPeakDistance;
        component.ranges = newRanges;
        component.uiMultiplier = newUiMultiplier;
        component.coverageStats = newCoverageStats;
        ReplaceComponent(index, component);
    }

    public void RemoveEffectivenessData() {
        RemoveComponent(EquipmentComponentsLookup.EffectivenessData);
    }

    /// <summary>
    /// Uses favoriteComponent as its fallback. Each real change fires an add or remove event on the
    /// entity; writing the same value fires nothing.
    /// </summary>
    public bool isFavorite {
        get { return HasComponent(EquipmentComponentsLookup.Favorite); }
        set {
            if (value != isFavorite) {
                var index = EquipmentComponentsLookup.Favorite;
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
        // The reader is a plain presence test, so an entity never given the flag reads false
        // rather than throwing, unlike the data getters.
        get { return HasComponent(EquipmentComponentsLookup.Functional); }
        set {
            if (value != isFunctional) {
                var index = EquipmentComponentsLookup.Functional;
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

    /// <summary>
    /// Same scheme with fusedComponent as the fallback. This flag and the others change
    /// independently of each other.
    /// </summary>
    public bool isFused {
        get { return HasComponent(EquipmentComponentsLookup.Fused); }
        set {
            if (value != isFused) {
                var index = EquipmentComponentsLookup.Fused;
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

    /// <summary>
    /// The Id component keeps its int in a field also named id, so the value is read as id.id.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(EquipmentComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(EquipmentComponentsLookup.Id); } }

    /// <summary>
    /// Adding Id when one already exists throws, so use ReplaceId to change it. Nothing here checks
    /// that newId differs from other entities' ids.
    /// </summary>
    public void AddId(int newId) {
        var index = EquipmentComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = EquipmentComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(EquipmentComponentsLookup.Id);
    }

    /// <summary>
    /// IntegrityNormalized keeps f exactly as passed; no range is enforced in this class.
    /// </summary>
    public IntegrityNormalized integrityNormalized { get { return (IntegrityNormalized)GetComponent(EquipmentComponentsLookup.IntegrityNormalized); } }
    public bool hasIntegrityNormalized { get { return HasComponent(EquipmentComponentsLookup.IntegrityNormalized); } }

    public void AddIntegrityNormalized(float newF) {
        var index = EquipmentComponentsLookup.IntegrityNormalized;
        var component = (IntegrityNormalized)CreateComponent(index, typeof(IntegrityNormalized));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceIntegrityNormalized(float newF) {
        var index = EquipmentComponentsLookup.IntegrityNormalized;
        var component = (IntegrityNormalized)CreateComponent(index, typeof(IntegrityNormalized));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveIntegrityNormalized() {
        RemoveComponent(EquipmentComponentsLookup.IntegrityNormalized);
    }

    /// <summary>
    /// Falls back to inventoryAdditionComponent when the pool is empty; toggling it does not touch
    /// any parent-inventory component.
    /// </summary>
    public bool isInventoryAddition {
        get { return HasComponent(EquipmentComponentsLookup.InventoryAddition); }
        set {
            if (value != isInventoryAddition) {
                var index = EquipmentComponentsLookup.InventoryAddition;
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

    /// <summary>
    /// Level and LevelOriginal are independent slots, and ReplaceLevel leaves levelOriginal
    /// unchanged. Example: AddLevelOriginal(3) and then ReplaceLevel(5) give level.i = 5 and
    /// levelOriginal.i = 3.
    /// </summary>
    public Level level { get { return (Level)GetComponent(EquipmentComponentsLookup.Level); } }
    public bool hasLevel { get { return HasComponent(EquipmentComponentsLookup.Level); } }

    public void AddLevel(int newI) {
        var index = EquipmentComponentsLookup.Level;
        var component = (Level)CreateComponent(index, typeof(Level));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceLevel(int newI) {
        var index = EquipmentComponentsLookup.Level;
        var component = (Level)CreateComponent(index, typeof(Level));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveLevel() {
        RemoveComponent(EquipmentComponentsLookup.Level);
    }

    public LevelOriginal levelOriginal { get { return (LevelOriginal)GetComponent(EquipmentComponentsLookup.LevelOriginal); } }
    public bool hasLevelOriginal { get { return HasComponent(EquipmentComponentsLookup.LevelOriginal); } }

    public void AddLevelOriginal(int newI) {
        var index = EquipmentComponentsLookup.LevelOriginal;
        var component = (LevelOriginal)CreateComponent(index, typeof(LevelOriginal));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceLevelOriginal(int newI) {
        var index = EquipmentComponentsLookup.LevelOriginal;
        var component = (LevelOriginal)CreateComponent(index, typeof(LevelOriginal));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveLevelOriginal() {
        RemoveComponent(EquipmentComponentsLookup.LevelOriginal);
    }

    /// <summary>
    /// Stores the string in s as given; the has-check is the only way to tell a missing component
    /// from one holding null.
    /// </summary>
    public PhantomBrigade.Components.NameInternal nameInternal { get { return (PhantomBrigade.Components.NameInternal)GetComponent(EquipmentComponentsLookup.NameInternal); } }
    public bool hasNameInternal { get { return HasComponent(EquipmentComponentsLookup.NameInternal); } }

    public void AddNameInternal(string newS) {
        var index = EquipmentComponentsLookup.NameInternal;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceNameInternal(string newS) {
        var index = EquipmentComponentsLookup.NameInternal;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveNameInternal() {
        RemoveComponent(EquipmentComponentsLookup.NameInternal);
    }

    public PartBlueprint partBlueprint { get { return (PartBlueprint)GetComponent(EquipmentComponentsLookup.PartBlueprint); } }
    public bool hasPartBlueprint { get { return HasComponent(EquipmentComponentsLookup.PartBlueprint); } }

    /// <summary>
    /// Both sets are stored by reference. Passing the same HashSet for sockets and hardpoints makes
    /// them one object, so adding to one adds to the other; pass separate sets when they must
    /// differ.
    /// </summary>
    public void AddPartBlueprint(HashSet<string> newSockets, HashSet<string> newHardpoints) {
        var index = EquipmentComponentsLookup.PartBlueprint;
        var component = (PartBlueprint)CreateComponent(index, typeof(PartBlueprint));
        component.sockets = newSockets;
        component.hardpoints = newHardpoints;
        AddComponent(index, component);
    }

    public void ReplacePartBlueprint(HashSet<string> newSockets, HashSet<string> newHardpoints) {
        var index = EquipmentComponentsLookup.PartBlueprint;
        var component = (PartBlueprint)CreateComponent(index, typeof(PartBlueprint));
        component.sockets = newSockets;
        component.hardpoints = newHardpoints;
        ReplaceComponent(index, component);
    }

    public void RemovePartBlueprint() {
        RemoveComponent(EquipmentComponentsLookup.PartBlueprint);
    }

    /// <summary>
    /// isPart and isSubsystem are separate flags, and nothing here stops an entity from carrying
    /// both or neither.
    /// </summary>
    public bool isPart {
        get { return HasComponent(EquipmentComponentsLookup.Part); }
        set {
            if (value != isPart) {
                var index = EquipmentComponentsLookup.Part;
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

    /// <summary>
    /// Holds a single int, persistentID. This and PartParentUnit are separate slots, so moving a
    /// part from one parent kind to the other means removing one component and adding the other;
    /// nothing here enforces that only one is present.
    /// </summary>
    public PartParentInventory partParentInventory { get { return (PartParentInventory)GetComponent(EquipmentComponentsLookup.PartParentInventory); } }
    public bool hasPartParentInventory { get { return HasComponent(EquipmentComponentsLookup.PartParentInventory); } }

    public void AddPartParentInventory(int newPersistentID) {
        var index = EquipmentComponentsLookup.PartParentInventory;
        var component = (PartParentInventory)CreateComponent(index, typeof(PartParentInventory));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplacePartParentInventory(int newPersistentID) {
        var index = EquipmentComponentsLookup.PartParentInventory;
        var component = (PartParentInventory)CreateComponent(index, typeof(PartParentInventory));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemovePartParentInventory() {
        RemoveComponent(EquipmentComponentsLookup.PartParentInventory);
    }

    public PartParentUnit partParentUnit { get { return (PartParentUnit)GetComponent(EquipmentComponentsLookup.PartParentUnit); } }
    public bool hasPartParentUnit { get { return HasComponent(EquipmentComponentsLookup.PartParentUnit); } }

    /// <summary>
    /// Both persistentID and socket are written on every Add and Replace, so changing only the
    /// socket still requires passing the current persistentID.
    /// </summary>
    public void AddPartParentUnit(int newPersistentID, string newSocket) {
        var index = EquipmentComponentsLookup.PartParentUnit;
        var component = (PartParentUnit)CreateComponent(index, typeof(PartParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        AddComponent(index, component);
    }

    public void ReplacePartParentUnit(int newPersistentID, string newSocket) {
        var index = EquipmentComponentsLookup.PartParentUnit;
        var component = (PartParentUnit)CreateComponent(index, typeof(PartParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        ReplaceComponent(index, component);
    }

    public void RemovePartParentUnit() {
        RemoveComponent(EquipmentComponentsLookup.PartParentUnit);
    }

    public PartStateCache partStateCache { get { return (PartStateCache)GetComponent(EquipmentComponentsLookup.PartStateCache); } }
    public bool hasPartStateCache { get { return HasComponent(EquipmentComponentsLookup.PartStateCache); } }

    /// <summary>
    /// The dictionary is stored by reference. Writing to partStateCache.statePerSocket changes the
    /// cached values in place without a replace event; call ReplacePartStateCache when listeners
    /// must react.
    /// </summary>
    public void AddPartStateCache(Dictionary<string,float> newStatePerSocket) {
        var index = EquipmentComponentsLookup.PartStateCache;
        var component = (PartStateCache)CreateComponent(index, typeof(PartStateCache));
        component.statePerSocket = newStatePerSocket;
        AddComponent(index, component);
    }

    public void ReplacePartStateCache(Dictionary<string,float> newStatePerSocket) {
        var index = EquipmentComponentsLookup.PartStateCache;
        var component = (PartStateCache)CreateComponent(index, typeof(PartStateCache));
        component.statePerSocket = newStatePerSocket;
        ReplaceComponent(index, component);
    }

    public void RemovePartStateCache() {
        RemoveComponent(EquipmentComponentsLookup.PartStateCache);
    }

    public PartUsage partUsage { get { return (PartUsage)GetComponent(EquipmentComponentsLookup.PartUsage); } }
    public bool hasPartUsage { get { return HasComponent(EquipmentComponentsLookup.PartUsage); } }

    /// <summary>
    /// Example: ReplacePartUsage(2, 5) stores turns = 2 and activations = 5 in a new instance. To
    /// add one activation, read partUsage first and pass activations + 1, since the component is
    /// never edited in place here.
    /// </summary>
    public void AddPartUsage(int newTurns, int newActivations) {
        var index = EquipmentComponentsLookup.PartUsage;
        var component = (PartUsage)CreateComponent(index, typeof(PartUsage));
        component.turns = newTurns;
        component.activations = newActivations;
        AddComponent(index, component);
    }

    public void ReplacePartUsage(int newTurns, int newActivations) {
        var index = EquipmentComponentsLookup.PartUsage;
        var component = (PartUsage)CreateComponent(index, typeof(PartUsage));
        component.turns = newTurns;
        component.activations = newActivations;
        ReplaceComponent(index, component);
    }

    public void RemovePartUsage() {
        RemoveComponent(EquipmentComponentsLookup.PartUsage);
    }

    /// <summary>
    /// Holds an int in equipmentID. Nothing in this class resolves it to an entity or checks that
    /// such an entity exists.
    /// </summary>
    public PrimaryActivationSubsystem primaryActivationSubsystem { get { return (PrimaryActivationSubsystem)GetComponent(EquipmentComponentsLookup.PrimaryActivationSubsystem); } }
    public bool hasPrimaryActivationSubsystem { get { return HasComponent(EquipmentComponentsLookup.PrimaryActivationSubsystem); } }

    public void AddPrimaryActivationSubsystem(int newEquipmentID) {
        var index = EquipmentComponentsLookup.PrimaryActivationSubsystem;
        var component = (PrimaryActivationSubsystem)CreateComponent(index, typeof(PrimaryActivationSubsystem));
        component.equipmentID = newEquipmentID;
        AddComponent(index, component);
    }

    public void ReplacePrimaryActivationSubsystem(int newEquipmentID) {
        var index = EquipmentComponentsLookup.PrimaryActivationSubsystem;
        var component = (PrimaryActivationSubsystem)CreateComponent(index, typeof(PrimaryActivationSubsystem));
        component.equipmentID = newEquipmentID;
        ReplaceComponent(index, component);
    }

    public void RemovePrimaryActivationSubsystem() {
        RemoveComponent(EquipmentComponentsLookup.PrimaryActivationSubsystem);
    }

    /// <summary>
    /// Rating keeps one int in i, with the same Add/Replace/Remove rules as Level.
    /// </summary>
    public Rating rating { get { return (Rating)GetComponent(EquipmentComponentsLookup.Rating); } }
    public bool hasRating { get { return HasComponent(EquipmentComponentsLookup.Rating); } }

    public void AddRating(int newI) {
        var index = EquipmentComponentsLookup.Rating;
        var component = (Rating)CreateComponent(index, typeof(Rating));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceRating(int newI) {
        var index = EquipmentComponentsLookup.Rating;
        var component = (Rating)CreateComponent(index, typeof(Rating));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveRating() {
        RemoveComponent(EquipmentComponentsLookup.Rating);
    }

    public SalvageSelection salvageSelection { get { return (SalvageSelection)GetComponent(EquipmentComponentsLookup.SalvageSelection); } }
    public bool hasSalvageSelection { get { return HasComponent(EquipmentComponentsLookup.SalvageSelection); } }

    /// <summary>
    /// Presence and content differ here: AddSalvageSelection(false) still makes hasSalvageSelection
    /// true, with dismantle false. Only RemoveSalvageSelection clears the selection itself.
    /// </summary>
    public void AddSalvageSelection(bool newDismantle) {
        var index = EquipmentComponentsLookup.SalvageSelection;
        var component = (SalvageSelection)CreateComponent(index, typeof(SalvageSelection));
        component.dismantle = newDismantle;
        AddComponent(index, component);
    }

    public void ReplaceSalvageSelection(bool newDismantle) {
        var index = EquipmentComponentsLookup.SalvageSelection;
        var component = (SalvageSelection)CreateComponent(index, typeof(SalvageSelection));
        component.dismantle = newDismantle;
        ReplaceComponent(index, component);
    }

    public void RemoveSalvageSelection() {
        RemoveComponent(EquipmentComponentsLookup.SalvageSelection);
    }

    /// <summary>
    /// isSalvageable is separate from salvageSelection; setting either one leaves the other
    /// unchanged.
    /// </summary>
    public bool isSalvageable {
        get { return HasComponent(EquipmentComponentsLookup.Salvageable); }
        set {
            if (value != isSalvageable) {
                var index = EquipmentComponentsLookup.Salvageable;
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

    /// <summary>
    /// Serial keeps one int in i; nothing here checks it for uniqueness or range.
    /// </summary>
    public Serial serial { get { return (Serial)GetComponent(EquipmentComponentsLookup.Serial); } }
    public bool hasSerial { get { return HasComponent(EquipmentComponentsLookup.Serial); } }

    public void AddSerial(int newI) {
        var index = EquipmentComponentsLookup.Serial;
        var component = (Serial)CreateComponent(index, typeof(Serial));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceSerial(int newI) {
        var index = EquipmentComponentsLookup.Serial;
        var component = (Serial)CreateComponent(index, typeof(Serial));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveSerial() {
        RemoveComponent(EquipmentComponentsLookup.Serial);
    }

    public StatCache statCache { get { return (StatCache)GetComponent(EquipmentComponentsLookup.StatCache); } }
    public bool hasStatCache { get { return HasComponent(EquipmentComponentsLookup.StatCache); } }

    /// <summary>
    /// The totals dictionary is stored by reference, just like statePerSocket. In-place edits
    /// bypass replace events, and passing one dictionary to two entities makes them share totals.
    /// </summary>
    public void AddStatCache(Dictionary<string,float> newTotals) {
        var index = EquipmentComponentsLookup.StatCache;
        var component = (StatCache)CreateComponent(index, typeof(StatCache));
        component.totals = newTotals;
        AddComponent(index, component);
    }

    public void ReplaceStatCache(Dictionary<string,float> newTotals) {
        var index = EquipmentComponentsLookup.StatCache;
        var component = (StatCache)CreateComponent(index, typeof(StatCache));
        component.totals = newTotals;
        ReplaceComponent(index, component);
    }

    public void RemoveStatCache() {
        RemoveComponent(EquipmentComponentsLookup.StatCache);
    }

    /// <summary>
    /// Falls back to subsystemComponent when the pool is empty. Like every flag setter, it is a
    /// no-op when the value is unchanged.
    /// </summary>
    public bool isSubsystem {
        get { return HasComponent(EquipmentComponentsLookup.Subsystem); }
        set {
            if (value != isSubsystem) {
                var index = EquipmentComponentsLookup.Subsystem;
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

    /// <summary>
    /// Subsystems have three separate parent slots: inventory and unit parents are keyed by
    /// persistentID, while the part parent is keyed by equipmentID and hardpoint. Nothing here
    /// keeps them mutually exclusive.
    /// </summary>
    public SubsystemParentInventory subsystemParentInventory { get { return (SubsystemParentInventory)GetComponent(EquipmentComponentsLookup.SubsystemParentInventory); } }
    public bool hasSubsystemParentInventory { get { return HasComponent(EquipmentComponentsLookup.SubsystemParentInventory); } }

    public void AddSubsystemParentInventory(int newPersistentID) {
        var index = EquipmentComponentsLookup.SubsystemParentInventory;
        var component = (SubsystemParentInventory)CreateComponent(index, typeof(SubsystemParentInventory));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemParentInventory(int newPersistentID) {
        var index = EquipmentComponentsLookup.SubsystemParentInventory;
        var component = (SubsystemParentInventory)CreateComponent(index, typeof(SubsystemParentInventory));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemParentInventory() {
        RemoveComponent(EquipmentComponentsLookup.SubsystemParentInventory);
    }

    public SubsystemParentPart subsystemParentPart { get { return (SubsystemParentPart)GetComponent(EquipmentComponentsLookup.SubsystemParentPart); } }
    public bool hasSubsystemParentPart { get { return HasComponent(EquipmentComponentsLookup.SubsystemParentPart); } }

    /// <summary>
    /// equipmentID and hardpoint are always written together, so re-pointing a subsystem to another
    /// hardpoint on the same part still needs the current equipmentID.
    /// </summary>
    public void AddSubsystemParentPart(int newEquipmentID, string newHardpoint) {
        var index = EquipmentComponentsLookup.SubsystemParentPart;
        var component = (SubsystemParentPart)CreateComponent(index, typeof(SubsystemParentPart));
        component.equipmentID = newEquipmentID;
        component.hardpoint = newHardpoint;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemParentPart(int newEquipmentID, string newHardpoint) {
        var index = EquipmentComponentsLookup.SubsystemParentPart;
        var component = (SubsystemParentPart)CreateComponent(index, typeof(SubsystemParentPart));
        component.equipmentID = newEquipmentID;
        component.hardpoint = newHardpoint;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemParentPart() {
        RemoveComponent(EquipmentComponentsLookup.SubsystemParentPart);
    }

    public SubsystemParentUnit subsystemParentUnit { get { return (SubsystemParentUnit)GetComponent(EquipmentComponentsLookup.SubsystemParentUnit); } }
    public bool hasSubsystemParentUnit { get { return HasComponent(EquipmentComponentsLookup.SubsystemParentUnit); } }

    /// <summary>
    /// Example: AddSubsystemParentUnit(7, socket) on an entity that already has this component
    /// throws; ReplaceSubsystemParentUnit(7, socket) succeeds whether or not it exists.
    /// </summary>
    public void AddSubsystemParentUnit(int newPersistentID, string newSocket) {
        var index = EquipmentComponentsLookup.SubsystemParentUnit;
        var component = (SubsystemParentUnit)CreateComponent(index, typeof(SubsystemParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemParentUnit(int newPersistentID, string newSocket) {
        var index = EquipmentComponentsLookup.SubsystemParentUnit;
        var component = (SubsystemParentUnit)CreateComponent(index, typeof(SubsystemParentUnit));
        component.persistentID = newPersistentID;
        component.socket = newSocket;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemParentUnit() {
        RemoveComponent(EquipmentComponentsLookup.SubsystemParentUnit);
    }

    public SubsystemTargeted subsystemTargeted { get { return (SubsystemTargeted)GetComponent(EquipmentComponentsLookup.SubsystemTargeted); } }
    public bool hasSubsystemTargeted { get { return HasComponent(EquipmentComponentsLookup.SubsystemTargeted); } }

    /// <summary>
    /// socket and hardpoint are both assigned on every call, so passing null for one leaves it null
    /// in the new component.
    /// </summary>
    public void AddSubsystemTargeted(string newSocket, string newHardpoint) {
        var index = EquipmentComponentsLookup.SubsystemTargeted;
        var component = (SubsystemTargeted)CreateComponent(index, typeof(SubsystemTargeted));
        component.socket = newSocket;
        component.hardpoint = newHardpoint;
        AddComponent(index, component);
    }

    public void ReplaceSubsystemTargeted(string newSocket, string newHardpoint) {
        var index = EquipmentComponentsLookup.SubsystemTargeted;
        var component = (SubsystemTargeted)CreateComponent(index, typeof(SubsystemTargeted));
        component.socket = newSocket;
        component.hardpoint = newHardpoint;
        ReplaceComponent(index, component);
    }

    public void RemoveSubsystemTargeted() {
        RemoveComponent(EquipmentComponentsLookup.SubsystemTargeted);
    }

    public PhantomBrigade.Game.TagCache tagCache { get { return (PhantomBrigade.Game.TagCache)GetComponent(EquipmentComponentsLookup.TagCache); } }
    public bool hasTagCache { get { return HasComponent(EquipmentComponentsLookup.TagCache); } }

    /// <summary>
    /// The tag set is stored by reference. Adding tags to it later changes tagCache.tags without a
    /// replace event, so use ReplaceTagCache when listeners must see the change.
    /// </summary>
    public void AddTagCache(HashSet<string> newTags) {
        var index = EquipmentComponentsLookup.TagCache;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        AddComponent(index, component);
    }

    public void ReplaceTagCache(HashSet<string> newTags) {
        var index = EquipmentComponentsLookup.TagCache;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        ReplaceComponent(index, component);
    }

    public void RemoveTagCache() {
        RemoveComponent(EquipmentComponentsLookup.TagCache);
    }

    /// <summary>
    /// Falls back to wreckedComponent. This flag is separate from isDestroyed, and setting one does
    /// not set the other.
    /// </summary>
    public bool isWrecked {
        get { return HasComponent(EquipmentComponentsLookup.Wrecked); }
        set {
            if (value != isWrecked) {
                var index = EquipmentComponentsLookup.Wrecked;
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
