/*
 * Gives one kind of Entitas entity typed access to a large fixed set of components, each kept in a
 * slot whose index comes from PersistentComponentsLookup. Data components get a getter, a
 * has-check, and Add, Replace and Remove methods. Marker components get a single bool property
 * whose setter adds or removes the marker. Instances come from CreateComponent, the slot's
 * component pool or a shared static object, and every method here changes state only through the
 * base AddComponent, ReplaceComponent or RemoveComponent, which raise the entity's change events.
 * Add needs an empty slot and Remove a filled one, while Replace works either way; one slot holds
 * a listener list that can also grow or shrink one listener at a time.
 */
using System.Collections.Generic;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;

/// <summary>
/// Sealed subclass of Entitas.Entity. The base class owns the component array, the component pools
/// and the change events, and this class only adds typed wrappers over them. No explicit interface
/// implementations appear, so whatever the twelve listed interfaces declare must be met by the
/// public members below. Every wrapper looks up its slot through a PersistentComponentsLookup
/// constant, so the order of those constants, not the order of members here, decides where each
/// component lives.
/// </summary>
public sealed class PersistentEntity : Entitas.Entity, IAssetEntity, IContextLinkCombatEntity, IDataKeyEquipmentLiveryEntity, IDestroyedEntity, IFunctionalEntity, IHiddenEntity, IIdEntity, INameInternalEntity, IPartStateCacheEntity, ITagCacheEntity, IUnitTagEntity, IWreckedEntity {
    /// <summary>
    /// Casts whatever the base class holds in the AccessStatus slot. Reading it when the slot is
    /// empty fails in the base getter, so callers test hasAccessStatus first. The returned object
    /// is the live component: writing to its i field in place changes the entity's state without
    /// raising any replaced event, so groups and reactive systems would not notice.
    /// </summary>
    public PhantomBrigade.Game.AccessStatus accessStatus { get { return (PhantomBrigade.Game.AccessStatus)GetComponent(PersistentComponentsLookup.AccessStatus); } }
    public bool hasAccessStatus { get { return HasComponent(PersistentComponentsLookup.AccessStatus); } }

    /// <summary>
    /// CreateComponent pops an instance from this slot's pool when one is waiting and builds a new
    /// one otherwise, so the field is written every time to clear a value left by a former owner.
    /// AddComponent then fails if the entity already has this component or is not enabled; use
    /// ReplaceAccessStatus when the slot may already be filled.
    /// </summary>
    public void AddAccessStatus(int newI) {
        var index = PersistentComponentsLookup.AccessStatus;
        var component = (PhantomBrigade.Game.AccessStatus)CreateComponent(index, typeof(PhantomBrigade.Game.AccessStatus));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Builds a fresh instance instead of editing the current one, so ReplaceComponent can report
    /// both old and new component to observers; the old instance is then pushed into the pool. When
    /// the slot is empty the base call falls through to a plain add, so this works whether or not
    /// AddAccessStatus ran first.
    /// </summary>
    public void ReplaceAccessStatus(int newI) {
        var index = PersistentComponentsLookup.AccessStatus;
        var component = (PhantomBrigade.Game.AccessStatus)CreateComponent(index, typeof(PhantomBrigade.Game.AccessStatus));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Fails when the component is absent, so pair it with hasAccessStatus when unsure. The removed
    /// instance is pushed into the pool and may later be handed out again by CreateComponent, which
    /// is why Add and Replace overwrite every field they set.
    /// </summary>
    public void RemoveAccessStatus() {
        RemoveComponent(PersistentComponentsLookup.AccessStatus);
    }

    /// <summary>
    /// Holds one string in s. Whatever string is passed in is stored as given, null included,
    /// because nothing here checks it; the getter hands back the live object, so code that
    /// reassigns s directly skips the replace event that ReplaceAsset would raise.
    /// </summary>
    public PhantomBrigade.Components.AssetComponent asset { get { return (PhantomBrigade.Components.AssetComponent)GetComponent(PersistentComponentsLookup.Asset); } }
    public bool hasAsset { get { return HasComponent(PersistentComponentsLookup.Asset); } }

    /// <summary>
    /// The field is set before AddComponent because the add event fires inside that call; any
    /// listener reacting to it reads s immediately, and assigning afterwards would expose a pooled
    /// instance's stale string to those listeners.
    /// </summary>
    public void AddAsset(string newS) {
        var index = PersistentComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceAsset(string newS) {
        var index = PersistentComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removal pushes the component into the pool; because the string reference stays on the pooled
    /// instance until the next Add or Replace overwrites it, the old value is not cleared at this
    /// point.
    /// </summary>
    public void RemoveAsset() {
        RemoveComponent(PersistentComponentsLookup.Asset);
    }

    /// <summary>
    /// Wraps a component with one int field, level. Example: AddBaseProvinceLevel(2) and then
    /// ReplaceBaseProvinceLevel(3) leave the entity holding a new instance with level 3, while the
    /// instance with level 2 sits in the pool until CreateComponent hands it out again and
    /// overwrites level.
    /// </summary>
    public PhantomBrigade.Game.BaseProvinceLevel baseProvinceLevel { get { return (PhantomBrigade.Game.BaseProvinceLevel)GetComponent(PersistentComponentsLookup.BaseProvinceLevel); } }
    public bool hasBaseProvinceLevel { get { return HasComponent(PersistentComponentsLookup.BaseProvinceLevel); } }

    /// <summary>
    /// Fails if a BaseProvinceLevel is already present; code that only wants the final value to be
    /// right, regardless of prior state, should call ReplaceBaseProvinceLevel, which covers both
    /// the empty and the filled slot.
    /// </summary>
    public void AddBaseProvinceLevel(int newLevel) {
        var index = PersistentComponentsLookup.BaseProvinceLevel;
        var component = (PhantomBrigade.Game.BaseProvinceLevel)CreateComponent(index, typeof(PhantomBrigade.Game.BaseProvinceLevel));
        component.level = newLevel;
        AddComponent(index, component);
    }

    public void ReplaceBaseProvinceLevel(int newLevel) {
        var index = PersistentComponentsLookup.BaseProvinceLevel;
        var component = (PhantomBrigade.Game.BaseProvinceLevel)CreateComponent(index, typeof(PhantomBrigade.Game.BaseProvinceLevel));
        component.level = newLevel;
        ReplaceComponent(index, component);
    }

    public void RemoveBaseProvinceLevel() {
        RemoveComponent(PersistentComponentsLookup.BaseProvinceLevel);
    }

    /// <summary>
    /// One float field, timestamp, copied in by value. Nothing here clamps or validates it, so
    /// negative or NaN values are stored as given; whatever reads batteryLastUsed gets exactly the
    /// float passed to the last Add or Replace.
    /// </summary>
    public PhantomBrigade.Game.BatteryLastUsed batteryLastUsed { get { return (PhantomBrigade.Game.BatteryLastUsed)GetComponent(PersistentComponentsLookup.BatteryLastUsed); } }
    public bool hasBatteryLastUsed { get { return HasComponent(PersistentComponentsLookup.BatteryLastUsed); } }

    public void AddBatteryLastUsed(float newTimestamp) {
        var index = PersistentComponentsLookup.BatteryLastUsed;
        var component = (PhantomBrigade.Game.BatteryLastUsed)CreateComponent(index, typeof(PhantomBrigade.Game.BatteryLastUsed));
        component.timestamp = newTimestamp;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call produces a replace event even when the new timestamp equals the stored one,
    /// because a new instance is always created and ReplaceComponent does not compare field values.
    /// </summary>
    public void ReplaceBatteryLastUsed(float newTimestamp) {
        var index = PersistentComponentsLookup.BatteryLastUsed;
        var component = (PhantomBrigade.Game.BatteryLastUsed)CreateComponent(index, typeof(PhantomBrigade.Game.BatteryLastUsed));
        component.timestamp = newTimestamp;
        ReplaceComponent(index, component);
    }

    public void RemoveBatteryLastUsed() {
        RemoveComponent(PersistentComponentsLookup.BatteryLastUsed);
    }

    /// <summary>
    /// Stores a single int persistentID. The id is kept only as a number; nothing here checks that
    /// an entity with that id exists, so a link can point at an entity that was never created or
    /// has since been removed.
    /// </summary>
    public PhantomBrigade.Game.CombatAdversaryLink combatAdversaryLink { get { return (PhantomBrigade.Game.CombatAdversaryLink)GetComponent(PersistentComponentsLookup.CombatAdversaryLink); } }
    public bool hasCombatAdversaryLink { get { return HasComponent(PersistentComponentsLookup.CombatAdversaryLink); } }

    /// <summary>
    /// Fails if the link is already present; the sequence RemoveCombatAdversaryLink then
    /// AddCombatAdversaryLink raises a removed event and an added event, while
    /// ReplaceCombatAdversaryLink raises one replaced event for the same end state.
    /// </summary>
    public void AddCombatAdversaryLink(int newPersistentID) {
        var index = PersistentComponentsLookup.CombatAdversaryLink;
        var component = (PhantomBrigade.Game.CombatAdversaryLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAdversaryLink));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceCombatAdversaryLink(int newPersistentID) {
        var index = PersistentComponentsLookup.CombatAdversaryLink;
        var component = (PhantomBrigade.Game.CombatAdversaryLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAdversaryLink));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// After removal, hasCombatAdversaryLink turns false and reading combatAdversaryLink fails, so
    /// any code holding on to the id must have copied it out beforehand.
    /// </summary>
    public void RemoveCombatAdversaryLink() {
        RemoveComponent(PersistentComponentsLookup.CombatAdversaryLink);
    }

    /// <summary>
    /// One string field, s, stored by reference. The same Add, Replace and Remove contract applies:
    /// add on a filled slot fails, replace works in both states, remove on an empty slot fails.
    /// </summary>
    public PhantomBrigade.Game.CombatAreaKey combatAreaKey { get { return (PhantomBrigade.Game.CombatAreaKey)GetComponent(PersistentComponentsLookup.CombatAreaKey); } }
    public bool hasCombatAreaKey { get { return HasComponent(PersistentComponentsLookup.CombatAreaKey); } }

    public void AddCombatAreaKey(string newS) {
        var index = PersistentComponentsLookup.CombatAreaKey;
        var component = (PhantomBrigade.Game.CombatAreaKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAreaKey));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing with the same string still swaps in a new component instance and raises a replaced
    /// event; callers that want to avoid redundant events must compare combatAreaKey.s themselves
    /// before calling.
    /// </summary>
    public void ReplaceCombatAreaKey(string newS) {
        var index = PersistentComponentsLookup.CombatAreaKey;
        var component = (PhantomBrigade.Game.CombatAreaKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatAreaKey));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatAreaKey() {
        RemoveComponent(PersistentComponentsLookup.CombatAreaKey);
    }

    /// <summary>
    /// Created once for the whole type and handed to every entity whose CombatInProgress pool is
    /// empty when the flag is set, so several entities can hold the very same object. Anything
    /// stored on it would be visible through all of them.
    /// </summary>
    static readonly PhantomBrigade.Game.CombatInProgress combatInProgressComponent = new PhantomBrigade.Game.CombatInProgress();

    /// <summary>
    /// Exposes the marker as a bool: the getter only asks whether the slot is filled, and the
    /// setter turns true or false into an add or a remove. There is no data accessor because the
    /// presence of the component is the whole state.
    /// </summary>
    public bool isCombatInProgress {
        get { return HasComponent(PersistentComponentsLookup.CombatInProgress); }
        set {
            // Comparing with the current state first makes the setter idempotent. Setting true on
            // an entity that already has the marker, or false on one that lacks it, does nothing,
            // instead of reaching AddComponent or RemoveComponent, which fail on a filled or an
            // empty slot, and no event fires.
            if (value != isCombatInProgress) {
                var index = PersistentComponentsLookup.CombatInProgress;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Reuses a pooled instance when one exists and otherwise falls back to the
                    // shared static one, so no new object is allocated here. Example: with 2
                    // instances pooled, Count is 2, one is popped and 1 remains; with an empty
                    // pool the static instance is added.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatInProgressComponent;

                    // The add event fires inside this call, so any group matching CombatInProgress
                    // sees the entity before the setter returns.
                    AddComponent(index, component);
                } else {
                    // On removal the base class pushes the instance into the slot's pool, so the
                    // shared static object itself can end up pooled and later be popped for
                    // another entity.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// A separate static instance for the CombatIncoming marker; its pool is keyed by its own slot
    /// index, so instances never cross between this marker and CombatInProgress even though both
    /// types are handled the same way.
    /// </summary>
    static readonly PhantomBrigade.Game.CombatIncoming combatIncomingComponent = new PhantomBrigade.Game.CombatIncoming();

    /// <summary>
    /// Setting isCombatIncoming = true twice in a row adds once and then returns early the second
    /// time because the comparison sees the marker already present.
    /// </summary>
    public bool isCombatIncoming {
        get { return HasComponent(PersistentComponentsLookup.CombatIncoming); }
        set {
            if (value != isCombatIncoming) {
                var index = PersistentComponentsLookup.CombatIncoming;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatIncomingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One int field, i, written from newI. As with every data getter here, the value returned is
    /// the live component, so reading combatLevelLast.i is cheap, but changing it should go through
    /// ReplaceCombatLevelLast to keep observers informed.
    /// </summary>
    public PhantomBrigade.Game.CombatLevelLast combatLevelLast { get { return (PhantomBrigade.Game.CombatLevelLast)GetComponent(PersistentComponentsLookup.CombatLevelLast); } }
    public bool hasCombatLevelLast { get { return HasComponent(PersistentComponentsLookup.CombatLevelLast); } }

    public void AddCombatLevelLast(int newI) {
        var index = PersistentComponentsLookup.CombatLevelLast;
        var component = (PhantomBrigade.Game.CombatLevelLast)CreateComponent(index, typeof(PhantomBrigade.Game.CombatLevelLast));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: entity holds i = 4; ReplaceCombatLevelLast(5) pops or builds an instance, sets i to
    /// 5, installs it, and pushes the i = 4 instance into the pool, from which a later call on any
    /// entity sharing the pool may take it.
    /// </summary>
    public void ReplaceCombatLevelLast(int newI) {
        var index = PersistentComponentsLookup.CombatLevelLast;
        var component = (PhantomBrigade.Game.CombatLevelLast)CreateComponent(index, typeof(PhantomBrigade.Game.CombatLevelLast));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatLevelLast() {
        RemoveComponent(PersistentComponentsLookup.CombatLevelLast);
    }

    /// <summary>
    /// Shared instance for the CombatLoading marker, used only when that slot's pool is empty at
    /// the moment the flag is switched on.
    /// </summary>
    static readonly PhantomBrigade.Game.CombatLoading combatLoadingComponent = new PhantomBrigade.Game.CombatLoading();

    /// <summary>
    /// Toggling isCombatLoading from false to true adds the marker; from true to false removes it
    /// and pools the instance. A true-to-true or false-to-false assignment leaves the entity
    /// untouched.
    /// </summary>
    public bool isCombatLoading {
        get { return HasComponent(PersistentComponentsLookup.CombatLoading); }
        set {
            if (value != isCombatLoading) {
                var index = PersistentComponentsLookup.CombatLoading;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatLoadingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Carries two fields, a CombatOutcome playerOutcome and an int sitePersistentID. Both are set
    /// before the base call, so any listener triggered by the add or replace sees a complete pair
    /// and never a half-updated one.
    /// </summary>
    public PhantomBrigade.Game.CombatOutcomeAINotification combatOutcomeAINotification { get { return (PhantomBrigade.Game.CombatOutcomeAINotification)GetComponent(PersistentComponentsLookup.CombatOutcomeAINotification); } }
    public bool hasCombatOutcomeAINotification { get { return HasComponent(PersistentComponentsLookup.CombatOutcomeAINotification); } }

    /// <summary>
    /// Both arguments are written onto the instance from CreateComponent; since that instance may
    /// come from the pool, skipping either assignment would leave the previous owner's value in
    /// that field.
    /// </summary>
    public void AddCombatOutcomeAINotification(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, int newSitePersistentID) {
        var index = PersistentComponentsLookup.CombatOutcomeAINotification;
        var component = (PhantomBrigade.Game.CombatOutcomeAINotification)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeAINotification));
        component.playerOutcome = newPlayerOutcome;
        component.sitePersistentID = newSitePersistentID;
        AddComponent(index, component);
    }

    public void ReplaceCombatOutcomeAINotification(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, int newSitePersistentID) {
        var index = PersistentComponentsLookup.CombatOutcomeAINotification;
        var component = (PhantomBrigade.Game.CombatOutcomeAINotification)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeAINotification));
        component.playerOutcome = newPlayerOutcome;
        component.sitePersistentID = newSitePersistentID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removal takes both fields away at once; there is no way here to drop only one of them, so a
    /// partial change needs ReplaceCombatOutcomeAINotification with the field to keep passed back
    /// in.
    /// </summary>
    public void RemoveCombatOutcomeAINotification() {
        RemoveComponent(PersistentComponentsLookup.CombatOutcomeAINotification);
    }

    /// <summary>
    /// Holds playerOutcome and a bool early. The same two-field shape appears in CombatResolved
    /// below, but the two live in different slots, so adding one never affects the other.
    /// </summary>
    public PhantomBrigade.Game.CombatOutcomeProcessing combatOutcomeProcessing { get { return (PhantomBrigade.Game.CombatOutcomeProcessing)GetComponent(PersistentComponentsLookup.CombatOutcomeProcessing); } }
    public bool hasCombatOutcomeProcessing { get { return HasComponent(PersistentComponentsLookup.CombatOutcomeProcessing); } }

    /// <summary>
    /// Fails if the entity already carries CombatOutcomeProcessing; AddComponent is the only call
    /// here that refuses a filled slot, so sequences that may run twice should use the Replace
    /// form.
    /// </summary>
    public void AddCombatOutcomeProcessing(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = PersistentComponentsLookup.CombatOutcomeProcessing;
        var component = (PhantomBrigade.Game.CombatOutcomeProcessing)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeProcessing));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the same outcome and early flag as the current component still raises a replaced
    /// event, as no field comparison is made before the new instance is installed.
    /// </summary>
    public void ReplaceCombatOutcomeProcessing(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = PersistentComponentsLookup.CombatOutcomeProcessing;
        var component = (PhantomBrigade.Game.CombatOutcomeProcessing)CreateComponent(index, typeof(PhantomBrigade.Game.CombatOutcomeProcessing));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatOutcomeProcessing() {
        RemoveComponent(PersistentComponentsLookup.CombatOutcomeProcessing);
    }

    /// <summary>
    /// Static instance for the CombatParticipant marker; the setter below picks it only when no
    /// pooled instance of this slot is available.
    /// </summary>
    static readonly PhantomBrigade.Game.CombatParticipant combatParticipantComponent = new PhantomBrigade.Game.CombatParticipant();

    /// <summary>
    /// The marker has no Add or Remove methods of its own; this property is the only way in this
    /// class to set or clear it, and its getter is a plain slot check that does not fail on an
    /// absent marker.
    /// </summary>
    public bool isCombatParticipant {
        get { return HasComponent(PersistentComponentsLookup.CombatParticipant); }
        set {
            if (value != isCombatParticipant) {
                var index = PersistentComponentsLookup.CombatParticipant;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatParticipantComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a string scenarioStateKey and a bool activated. The string is stored as passed, null
    /// included; the bool is copied by value.
    /// </summary>
    public PhantomBrigade.Game.CombatParticipantIndirect combatParticipantIndirect { get { return (PhantomBrigade.Game.CombatParticipantIndirect)GetComponent(PersistentComponentsLookup.CombatParticipantIndirect); } }
    public bool hasCombatParticipantIndirect { get { return HasComponent(PersistentComponentsLookup.CombatParticipantIndirect); } }

    public void AddCombatParticipantIndirect(string newScenarioStateKey, bool newActivated) {
        var index = PersistentComponentsLookup.CombatParticipantIndirect;
        var component = (PhantomBrigade.Game.CombatParticipantIndirect)CreateComponent(index, typeof(PhantomBrigade.Game.CombatParticipantIndirect));
        component.scenarioStateKey = newScenarioStateKey;
        component.activated = newActivated;
        AddComponent(index, component);
    }

    /// <summary>
    /// To flip only activated, callers pass the current scenarioStateKey back in, because Replace
    /// always installs a new instance built solely from its arguments and keeps nothing from the
    /// old one.
    /// </summary>
    public void ReplaceCombatParticipantIndirect(string newScenarioStateKey, bool newActivated) {
        var index = PersistentComponentsLookup.CombatParticipantIndirect;
        var component = (PhantomBrigade.Game.CombatParticipantIndirect)CreateComponent(index, typeof(PhantomBrigade.Game.CombatParticipantIndirect));
        component.scenarioStateKey = newScenarioStateKey;
        component.activated = newActivated;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatParticipantIndirect() {
        RemoveComponent(PersistentComponentsLookup.CombatParticipantIndirect);
    }

    /// <summary>
    /// Request component with seven fields set from the arguments. The string fields and the
    /// modifiersActive set are references; the bools and the ints are copied by value.
    /// </summary>
    public PhantomBrigade.Game.CombatRequest combatRequest { get { return (PhantomBrigade.Game.CombatRequest)GetComponent(PersistentComponentsLookup.CombatRequest); } }
    public bool hasCombatRequest { get { return HasComponent(PersistentComponentsLookup.CombatRequest); } }

    /// <summary>
    /// modifiersActive is stored as the same HashSet object the caller passed, not a copy, so later
    /// edits to that set through any other reference change this component's contents without an
    /// event. Passing null stores null, as nothing here checks it.
    /// </summary>
    public void AddCombatRequest(bool newCreateCombatSite, string newScenarioKey, int newScenarioSeed, string newAreaOverrideKey, int newHostPersistentID, HashSet<string> newModifiersActive, bool newOptional) {
        var index = PersistentComponentsLookup.CombatRequest;
        var component = (PhantomBrigade.Game.CombatRequest)CreateComponent(index, typeof(PhantomBrigade.Game.CombatRequest));
        component.createCombatSite = newCreateCombatSite;
        component.scenarioKey = newScenarioKey;
        component.scenarioSeed = newScenarioSeed;
        component.areaOverrideKey = newAreaOverrideKey;
        component.hostPersistentID = newHostPersistentID;
        component.modifiersActive = newModifiersActive;
        component.optional = newOptional;
        AddComponent(index, component);
    }

    /// <summary>
    /// Every one of the seven fields must be supplied; a pooled instance may still carry the prior
    /// request's set and strings, and each is overwritten here before ReplaceComponent installs the
    /// instance.
    /// </summary>
    public void ReplaceCombatRequest(bool newCreateCombatSite, string newScenarioKey, int newScenarioSeed, string newAreaOverrideKey, int newHostPersistentID, HashSet<string> newModifiersActive, bool newOptional) {
        var index = PersistentComponentsLookup.CombatRequest;
        var component = (PhantomBrigade.Game.CombatRequest)CreateComponent(index, typeof(PhantomBrigade.Game.CombatRequest));
        component.createCombatSite = newCreateCombatSite;
        component.scenarioKey = newScenarioKey;
        component.scenarioSeed = newScenarioSeed;
        component.areaOverrideKey = newAreaOverrideKey;
        component.hostPersistentID = newHostPersistentID;
        component.modifiersActive = newModifiersActive;
        component.optional = newOptional;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removing the request pushes the instance into the pool with its field references still set
    /// until the next Add or Replace on this slot overwrites them.
    /// </summary>
    public void RemoveCombatRequest() {
        RemoveComponent(PersistentComponentsLookup.CombatRequest);
    }

    /// <summary>
    /// Holds a CombatOutcome playerOutcome and a bool early, written in that order before the base
    /// call. The getter reads the live instance and fails when the slot is empty.
    /// </summary>
    public PhantomBrigade.Game.CombatResolved combatResolved { get { return (PhantomBrigade.Game.CombatResolved)GetComponent(PersistentComponentsLookup.CombatResolved); } }
    public bool hasCombatResolved { get { return HasComponent(PersistentComponentsLookup.CombatResolved); } }

    /// <summary>
    /// Fails if CombatResolved is already present or the entity is not enabled; both fields are
    /// assigned before AddComponent so the add event carries the final values.
    /// </summary>
    public void AddCombatResolved(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = PersistentComponentsLookup.CombatResolved;
        var component = (PhantomBrigade.Game.CombatResolved)CreateComponent(index, typeof(PhantomBrigade.Game.CombatResolved));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        AddComponent(index, component);
    }

    public void ReplaceCombatResolved(PhantomBrigade.Game.CombatOutcome newPlayerOutcome, bool newEarly) {
        var index = PersistentComponentsLookup.CombatResolved;
        var component = (PhantomBrigade.Game.CombatResolved)CreateComponent(index, typeof(PhantomBrigade.Game.CombatResolved));
        component.playerOutcome = newPlayerOutcome;
        component.early = newEarly;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatResolved() {
        RemoveComponent(PersistentComponentsLookup.CombatResolved);
    }

    /// <summary>
    /// Holds a string s and an int seed. Both come from the same call, so a replace changes them
    /// together; there is no path here to update one of them alone.
    /// </summary>
    public PhantomBrigade.Game.CombatScenarioKey combatScenarioKey { get { return (PhantomBrigade.Game.CombatScenarioKey)GetComponent(PersistentComponentsLookup.CombatScenarioKey); } }
    public bool hasCombatScenarioKey { get { return HasComponent(PersistentComponentsLookup.CombatScenarioKey); } }

    public void AddCombatScenarioKey(string newS, int newSeed) {
        var index = PersistentComponentsLookup.CombatScenarioKey;
        var component = (PhantomBrigade.Game.CombatScenarioKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioKey));
        component.s = newS;
        component.seed = newSeed;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: current s is the same key and seed is 7; ReplaceCombatScenarioKey with that key and
    /// 8 installs a new instance with seed 8 and pools the one with seed 7.
    /// </summary>
    public void ReplaceCombatScenarioKey(string newS, int newSeed) {
        var index = PersistentComponentsLookup.CombatScenarioKey;
        var component = (PhantomBrigade.Game.CombatScenarioKey)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioKey));
        component.s = newS;
        component.seed = newSeed;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScenarioKey() {
        RemoveComponent(PersistentComponentsLookup.CombatScenarioKey);
    }

    /// <summary>
    /// Holds a List of ScenarioStateCallDescription in s. The list object is stored by reference,
    /// so appending to it elsewhere changes this component's content with no replaced event unless
    /// Replace is called afterwards.
    /// </summary>
    public PhantomBrigade.Game.CombatScenarioStateCallsDelayed combatScenarioStateCallsDelayed { get { return (PhantomBrigade.Game.CombatScenarioStateCallsDelayed)GetComponent(PersistentComponentsLookup.CombatScenarioStateCallsDelayed); } }
    public bool hasCombatScenarioStateCallsDelayed { get { return HasComponent(PersistentComponentsLookup.CombatScenarioStateCallsDelayed); } }

    /// <summary>
    /// An empty list and a null list are both stored as given; code reading
    /// combatScenarioStateCallsDelayed.s must handle whichever the caller passed.
    /// </summary>
    public void AddCombatScenarioStateCallsDelayed(List<PhantomBrigade.Data.ScenarioStateCallDescription> newS) {
        var index = PersistentComponentsLookup.CombatScenarioStateCallsDelayed;
        var component = (PhantomBrigade.Game.CombatScenarioStateCallsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateCallsDelayed));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceCombatScenarioStateCallsDelayed(List<PhantomBrigade.Data.ScenarioStateCallDescription> newS) {
        var index = PersistentComponentsLookup.CombatScenarioStateCallsDelayed;
        var component = (PhantomBrigade.Game.CombatScenarioStateCallsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateCallsDelayed));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScenarioStateCallsDelayed() {
        RemoveComponent(PersistentComponentsLookup.CombatScenarioStateCallsDelayed);
    }

    /// <summary>
    /// Holds a Dictionary from string to int in s, stored by reference. Two entities given the same
    /// dictionary object share it, so an edit through one is visible through the other.
    /// </summary>
    public PhantomBrigade.Game.CombatScenarioStateRewardsDelayed combatScenarioStateRewardsDelayed { get { return (PhantomBrigade.Game.CombatScenarioStateRewardsDelayed)GetComponent(PersistentComponentsLookup.CombatScenarioStateRewardsDelayed); } }
    public bool hasCombatScenarioStateRewardsDelayed { get { return HasComponent(PersistentComponentsLookup.CombatScenarioStateRewardsDelayed); } }

    public void AddCombatScenarioStateRewardsDelayed(Dictionary<string, int> newS) {
        var index = PersistentComponentsLookup.CombatScenarioStateRewardsDelayed;
        var component = (PhantomBrigade.Game.CombatScenarioStateRewardsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateRewardsDelayed));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Re-passing the same dictionary after editing it is how a caller turns a silent in-place
    /// change into a replaced event; the new component instance points at that same dictionary.
    /// </summary>
    public void ReplaceCombatScenarioStateRewardsDelayed(Dictionary<string, int> newS) {
        var index = PersistentComponentsLookup.CombatScenarioStateRewardsDelayed;
        var component = (PhantomBrigade.Game.CombatScenarioStateRewardsDelayed)CreateComponent(index, typeof(PhantomBrigade.Game.CombatScenarioStateRewardsDelayed));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScenarioStateRewardsDelayed() {
        RemoveComponent(PersistentComponentsLookup.CombatScenarioStateRewardsDelayed);
    }

    /// <summary>
    /// Holds a string and three nested SortedDictionary structures plus a bool. The dictionaries
    /// are stored by reference, so this component holds the caller's objects and not copies of
    /// them.
    /// </summary>
    public PhantomBrigade.Game.CombatSetupData combatSetupData { get { return (PhantomBrigade.Game.CombatSetupData)GetComponent(PersistentComponentsLookup.CombatSetupData); } }
    public bool hasCombatSetupData { get { return HasComponent(PersistentComponentsLookup.CombatSetupData); } }

    /// <summary>
    /// All five values are written before AddComponent; the add event fires inside that call, and a
    /// listener reading spawnsAndGroupsPerState would otherwise see the pooled instance's old map.
    /// </summary>
    public void AddCombatSetupData(string newSpawnKeyPlayer, SortedDictionary<string, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>> newSpawnsAndGroupsPerStep, SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>>> newSpawnsAndGroupsPerState, SortedDictionary<string, int> newSpawnPointsUsed, bool newOptional) {
        var index = PersistentComponentsLookup.CombatSetupData;
        var component = (PhantomBrigade.Game.CombatSetupData)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSetupData));
        component.spawnKeyPlayer = newSpawnKeyPlayer;
        component.spawnsAndGroupsPerStep = newSpawnsAndGroupsPerStep;
        component.spawnsAndGroupsPerState = newSpawnsAndGroupsPerState;
        component.spawnPointsUsed = newSpawnPointsUsed;
        component.optional = newOptional;
        AddComponent(index, component);
    }

    /// <summary>
    /// The nested maps in spawnsAndGroupsPerStep and spawnsAndGroupsPerState are assigned as whole
    /// objects; no merge with the existing component takes place, so entries not present in the new
    /// maps are gone after the replace.
    /// </summary>
    public void ReplaceCombatSetupData(string newSpawnKeyPlayer, SortedDictionary<string, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>> newSpawnsAndGroupsPerStep, SortedDictionary<string, SortedDictionary<int, SortedDictionary<int, PhantomBrigade.Game.CombatSetupStepSlot>>> newSpawnsAndGroupsPerState, SortedDictionary<string, int> newSpawnPointsUsed, bool newOptional) {
        var index = PersistentComponentsLookup.CombatSetupData;
        var component = (PhantomBrigade.Game.CombatSetupData)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSetupData));
        component.spawnKeyPlayer = newSpawnKeyPlayer;
        component.spawnsAndGroupsPerStep = newSpawnsAndGroupsPerStep;
        component.spawnsAndGroupsPerState = newSpawnsAndGroupsPerState;
        component.spawnPointsUsed = newSpawnPointsUsed;
        component.optional = newOptional;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removal drops all five fields together, and the maps stay referenced by the pooled instance
    /// until the slot is filled again.
    /// </summary>
    public void RemoveCombatSetupData() {
        RemoveComponent(PersistentComponentsLookup.CombatSetupData);
    }

    /// <summary>
    /// One int persistentID, stored as a number. No link between entities is enforced here; the id
    /// is not checked against any existing entity.
    /// </summary>
    public PhantomBrigade.Game.CombatSiteLink combatSiteLink { get { return (PhantomBrigade.Game.CombatSiteLink)GetComponent(PersistentComponentsLookup.CombatSiteLink); } }
    public bool hasCombatSiteLink { get { return HasComponent(PersistentComponentsLookup.CombatSiteLink); } }

    public void AddCombatSiteLink(int newPersistentID) {
        var index = PersistentComponentsLookup.CombatSiteLink;
        var component = (PhantomBrigade.Game.CombatSiteLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSiteLink));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    /// <summary>
    /// A new instance replaces the old one even if the id is unchanged, so reactive systems
    /// watching CombatSiteLink receive a replaced event on every call.
    /// </summary>
    public void ReplaceCombatSiteLink(int newPersistentID) {
        var index = PersistentComponentsLookup.CombatSiteLink;
        var component = (PhantomBrigade.Game.CombatSiteLink)CreateComponent(index, typeof(PhantomBrigade.Game.CombatSiteLink));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatSiteLink() {
        RemoveComponent(PersistentComponentsLookup.CombatSiteLink);
    }

    /// <summary>
    /// Holds a Dictionary from string to float, stats, stored by reference. Changing a value in
    /// place through combatStats.stats updates the data immediately but raises no event;
    /// ReplaceCombatStats with the same dictionary raises one.
    /// </summary>
    public PhantomBrigade.Game.CombatStats combatStats { get { return (PhantomBrigade.Game.CombatStats)GetComponent(PersistentComponentsLookup.CombatStats); } }
    public bool hasCombatStats { get { return HasComponent(PersistentComponentsLookup.CombatStats); } }

    public void AddCombatStats(Dictionary<string, float> newStats) {
        var index = PersistentComponentsLookup.CombatStats;
        var component = (PhantomBrigade.Game.CombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStats));
        component.stats = newStats;
        AddComponent(index, component);
    }

    public void ReplaceCombatStats(Dictionary<string, float> newStats) {
        var index = PersistentComponentsLookup.CombatStats;
        var component = (PhantomBrigade.Game.CombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStats));
        component.stats = newStats;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatStats() {
        RemoveComponent(PersistentComponentsLookup.CombatStats);
    }

    /// <summary>
    /// Same field shape as CombatStats, but a separate slot, so the two dictionaries are
    /// independent unless the caller passes the same object to both, in which case an edit through
    /// either is visible in both.
    /// </summary>
    public PhantomBrigade.Game.CombatStatsShared combatStatsShared { get { return (PhantomBrigade.Game.CombatStatsShared)GetComponent(PersistentComponentsLookup.CombatStatsShared); } }
    public bool hasCombatStatsShared { get { return HasComponent(PersistentComponentsLookup.CombatStatsShared); } }

    public void AddCombatStatsShared(Dictionary<string, float> newStats) {
        var index = PersistentComponentsLookup.CombatStatsShared;
        var component = (PhantomBrigade.Game.CombatStatsShared)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStatsShared));
        component.stats = newStats;
        AddComponent(index, component);
    }

    public void ReplaceCombatStatsShared(Dictionary<string, float> newStats) {
        var index = PersistentComponentsLookup.CombatStatsShared;
        var component = (PhantomBrigade.Game.CombatStatsShared)CreateComponent(index, typeof(PhantomBrigade.Game.CombatStatsShared));
        component.stats = newStats;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatStatsShared() {
        RemoveComponent(PersistentComponentsLookup.CombatStatsShared);
    }

    /// <summary>
    /// One int, i, set from newI. Add, Replace and Remove behave as for the other single-field
    /// components: add fails on a filled slot, replace works in both states, remove fails on an
    /// empty slot.
    /// </summary>
    public PhantomBrigade.Game.CombatUnitLevel combatUnitLevel { get { return (PhantomBrigade.Game.CombatUnitLevel)GetComponent(PersistentComponentsLookup.CombatUnitLevel); } }
    public bool hasCombatUnitLevel { get { return HasComponent(PersistentComponentsLookup.CombatUnitLevel); } }

    public void AddCombatUnitLevel(int newI) {
        var index = PersistentComponentsLookup.CombatUnitLevel;
        var component = (PhantomBrigade.Game.CombatUnitLevel)CreateComponent(index, typeof(PhantomBrigade.Game.CombatUnitLevel));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// The previous CombatUnitLevel instance is pooled on every replace; its i keeps the old number
    /// until the pool hands it out and the next Add or Replace overwrites it.
    /// </summary>
    public void ReplaceCombatUnitLevel(int newI) {
        var index = PersistentComponentsLookup.CombatUnitLevel;
        var component = (PhantomBrigade.Game.CombatUnitLevel)CreateComponent(index, typeof(PhantomBrigade.Game.CombatUnitLevel));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatUnitLevel() {
        RemoveComponent(PersistentComponentsLookup.CombatUnitLevel);
    }

    /// <summary>
    /// Shared instance for the CombatUnits marker, picked only when the slot's pool is empty at the
    /// time the property is set to true.
    /// </summary>
    static readonly PhantomBrigade.Game.CombatUnits combatUnitsComponent = new PhantomBrigade.Game.CombatUnits();

    /// <summary>
    /// Named with a has prefix but settable: unlike the other has properties here, which are
    /// read-only checks beside a data getter, this one is the marker's only accessor and adds or
    /// removes it.
    /// </summary>
    public bool hasCombatUnits {
        get { return HasComponent(PersistentComponentsLookup.CombatUnits); }
        set {
            if (value != hasCombatUnits) {
                var index = PersistentComponentsLookup.CombatUnits;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatUnitsComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One int field, id. The getter fails on an empty slot; because the same slot can be filled
    /// through ReplaceContextLinkCombat as well as AddContextLinkCombat, checking
    /// hasContextLinkCombat is the reliable test.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkCombat contextLinkCombat { get { return (PhantomBrigade.Components.ContextLinkCombat)GetComponent(PersistentComponentsLookup.ContextLinkCombat); } }
    public bool hasContextLinkCombat { get { return HasComponent(PersistentComponentsLookup.ContextLinkCombat); } }

    /// <summary>
    /// Fails if a ContextLinkCombat is already present; reassigning an existing link needs
    /// ReplaceContextLinkCombat.
    /// </summary>
    public void AddContextLinkCombat(int newId) {
        var index = PersistentComponentsLookup.ContextLinkCombat;
        var component = (PhantomBrigade.Components.ContextLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkCombat));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceContextLinkCombat(int newId) {
        var index = PersistentComponentsLookup.ContextLinkCombat;
        var component = (PhantomBrigade.Components.ContextLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkCombat));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkCombat() {
        RemoveComponent(PersistentComponentsLookup.ContextLinkCombat);
    }

    /// <summary>
    /// Same single int id field as ContextLinkCombat in a separate slot, so an entity can carry
    /// both at once with different numbers.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkOverworld contextLinkOverworld { get { return (PhantomBrigade.Components.ContextLinkOverworld)GetComponent(PersistentComponentsLookup.ContextLinkOverworld); } }
    public bool hasContextLinkOverworld { get { return HasComponent(PersistentComponentsLookup.ContextLinkOverworld); } }

    public void AddContextLinkOverworld(int newId) {
        var index = PersistentComponentsLookup.ContextLinkOverworld;
        var component = (PhantomBrigade.Components.ContextLinkOverworld)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkOverworld));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call swaps in a new instance and pools the old one, regardless of whether the id
    /// changed.
    /// </summary>
    public void ReplaceContextLinkOverworld(int newId) {
        var index = PersistentComponentsLookup.ContextLinkOverworld;
        var component = (PhantomBrigade.Components.ContextLinkOverworld)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkOverworld));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkOverworld() {
        RemoveComponent(PersistentComponentsLookup.ContextLinkOverworld);
    }

    /// <summary>
    /// Holds a SortedDictionary from string to CustomMemoryValue in s. SortedDictionary keeps its
    /// keys ordered by comparer, so enumeration order of this component's entries is by key and
    /// does not depend on insertion order.
    /// </summary>
    public PhantomBrigade.Game.CustomMemory customMemory { get { return (PhantomBrigade.Game.CustomMemory)GetComponent(PersistentComponentsLookup.CustomMemory); } }
    public bool hasCustomMemory { get { return HasComponent(PersistentComponentsLookup.CustomMemory); } }

    public void AddCustomMemory(SortedDictionary<string, PhantomBrigade.Data.CustomMemoryValue> newS) {
        var index = PersistentComponentsLookup.CustomMemory;
        var component = (PhantomBrigade.Game.CustomMemory)CreateComponent(index, typeof(PhantomBrigade.Game.CustomMemory));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// The dictionary is installed by reference; passing a fresh dictionary discards all prior
    /// entries from the component's point of view, while passing the same one after editing keeps
    /// them and simply raises a replaced event.
    /// </summary>
    public void ReplaceCustomMemory(SortedDictionary<string, PhantomBrigade.Data.CustomMemoryValue> newS) {
        var index = PersistentComponentsLookup.CustomMemory;
        var component = (PhantomBrigade.Game.CustomMemory)CreateComponent(index, typeof(PhantomBrigade.Game.CustomMemory));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveCustomMemory() {
        RemoveComponent(PersistentComponentsLookup.CustomMemory);
    }

    /// <summary>
    /// One string s in the DataKeyEquipmentLivery slot; the component type lives in the Data
    /// namespace but is handled exactly like the Game components, through the same pool and index
    /// lookup.
    /// </summary>
    public PhantomBrigade.Data.DataKeyEquipmentLivery dataKeyEquipmentLivery { get { return (PhantomBrigade.Data.DataKeyEquipmentLivery)GetComponent(PersistentComponentsLookup.DataKeyEquipmentLivery); } }
    public bool hasDataKeyEquipmentLivery { get { return HasComponent(PersistentComponentsLookup.DataKeyEquipmentLivery); } }

    public void AddDataKeyEquipmentLivery(string newS) {
        var index = PersistentComponentsLookup.DataKeyEquipmentLivery;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing null stores null, so readers of dataKeyEquipmentLivery.s must expect it unless every
    /// caller is known to pass a non-null key.
    /// </summary>
    public void ReplaceDataKeyEquipmentLivery(string newS) {
        var index = PersistentComponentsLookup.DataKeyEquipmentLivery;
        var component = (PhantomBrigade.Data.DataKeyEquipmentLivery)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyEquipmentLivery));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyEquipmentLivery() {
        RemoveComponent(PersistentComponentsLookup.DataKeyEquipmentLivery);
    }

    /// <summary>
    /// One string s. No lookup against any data set happens here; the key is stored as text and any
    /// resolution is left to the code that reads it.
    /// </summary>
    public PhantomBrigade.Data.DataKeySave dataKeySave { get { return (PhantomBrigade.Data.DataKeySave)GetComponent(PersistentComponentsLookup.DataKeySave); } }
    public bool hasDataKeySave { get { return HasComponent(PersistentComponentsLookup.DataKeySave); } }

    public void AddDataKeySave(string newS) {
        var index = PersistentComponentsLookup.DataKeySave;
        var component = (PhantomBrigade.Data.DataKeySave)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySave));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing fires the replaced event even when the new key equals the old one, since strings
    /// are not compared before the swap.
    /// </summary>
    public void ReplaceDataKeySave(string newS) {
        var index = PersistentComponentsLookup.DataKeySave;
        var component = (PhantomBrigade.Data.DataKeySave)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeySave));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeySave() {
        RemoveComponent(PersistentComponentsLookup.DataKeySave);
    }

    /// <summary>
    /// One string s, stored as given. The DataLinkUnitBlueprint slot further down holds a separate
    /// container reference; setting this key does not fill or refresh that link here.
    /// </summary>
    public PhantomBrigade.Data.DataKeyUnitBlueprint dataKeyUnitBlueprint { get { return (PhantomBrigade.Data.DataKeyUnitBlueprint)GetComponent(PersistentComponentsLookup.DataKeyUnitBlueprint); } }
    public bool hasDataKeyUnitBlueprint { get { return HasComponent(PersistentComponentsLookup.DataKeyUnitBlueprint); } }

    public void AddDataKeyUnitBlueprint(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitBlueprint;
        var component = (PhantomBrigade.Data.DataKeyUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitBlueprint));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// To keep the key and a linked container consistent, callers have to replace both components;
    /// nothing in this class ties the two slots together.
    /// </summary>
    public void ReplaceDataKeyUnitBlueprint(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitBlueprint;
        var component = (PhantomBrigade.Data.DataKeyUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitBlueprint));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitBlueprint() {
        RemoveComponent(PersistentComponentsLookup.DataKeyUnitBlueprint);
    }

    /// <summary>
    /// One string s, with the usual contract: add on a filled slot fails, replace always succeeds
    /// on an enabled entity, remove on an empty slot fails.
    /// </summary>
    public PhantomBrigade.Data.DataKeyUnitClass dataKeyUnitClass { get { return (PhantomBrigade.Data.DataKeyUnitClass)GetComponent(PersistentComponentsLookup.DataKeyUnitClass); } }
    public bool hasDataKeyUnitClass { get { return HasComponent(PersistentComponentsLookup.DataKeyUnitClass); } }

    public void AddDataKeyUnitClass(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitClass;
        var component = (PhantomBrigade.Data.DataKeyUnitClass)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitClass));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitClass(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitClass;
        var component = (PhantomBrigade.Data.DataKeyUnitClass)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitClass));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitClass() {
        RemoveComponent(PersistentComponentsLookup.DataKeyUnitClass);
    }

    /// <summary>
    /// One string s. Like every data getter here, dataKeyUnitGroup returns the live component, so
    /// caching the reference and reading it after a later replace gives the old, pooled instance
    /// rather than the current one.
    /// </summary>
    public PhantomBrigade.Data.DataKeyUnitGroup dataKeyUnitGroup { get { return (PhantomBrigade.Data.DataKeyUnitGroup)GetComponent(PersistentComponentsLookup.DataKeyUnitGroup); } }
    public bool hasDataKeyUnitGroup { get { return HasComponent(PersistentComponentsLookup.DataKeyUnitGroup); } }

    public void AddDataKeyUnitGroup(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitGroup;
        var component = (PhantomBrigade.Data.DataKeyUnitGroup)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitGroup));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitGroup(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitGroup;
        var component = (PhantomBrigade.Data.DataKeyUnitGroup)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitGroup));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitGroup() {
        RemoveComponent(PersistentComponentsLookup.DataKeyUnitGroup);
    }

    /// <summary>
    /// One string s in its own slot; removing it leaves the other DataKey slots untouched, since
    /// each has its own index and pool.
    /// </summary>
    public PhantomBrigade.Data.DataKeyUnitPreset dataKeyUnitPreset { get { return (PhantomBrigade.Data.DataKeyUnitPreset)GetComponent(PersistentComponentsLookup.DataKeyUnitPreset); } }
    public bool hasDataKeyUnitPreset { get { return HasComponent(PersistentComponentsLookup.DataKeyUnitPreset); } }

    public void AddDataKeyUnitPreset(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitPreset;
        var component = (PhantomBrigade.Data.DataKeyUnitPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitPreset));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyUnitPreset(string newS) {
        var index = PersistentComponentsLookup.DataKeyUnitPreset;
        var component = (PhantomBrigade.Data.DataKeyUnitPreset)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyUnitPreset));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyUnitPreset() {
        RemoveComponent(PersistentComponentsLookup.DataKeyUnitPreset);
    }

    /// <summary>
    /// Holds a reference to a DataContainerUnitBlueprint in data. The container object itself is
    /// shared with whoever passed it; changes made to it elsewhere are seen through this component
    /// with no event.
    /// </summary>
    public PhantomBrigade.Data.DataLinkUnitBlueprint dataLinkUnitBlueprint { get { return (PhantomBrigade.Data.DataLinkUnitBlueprint)GetComponent(PersistentComponentsLookup.DataLinkUnitBlueprint); } }
    public bool hasDataLinkUnitBlueprint { get { return HasComponent(PersistentComponentsLookup.DataLinkUnitBlueprint); } }

    public void AddDataLinkUnitBlueprint(PhantomBrigade.Data.DataContainerUnitBlueprint newData) {
        var index = PersistentComponentsLookup.DataLinkUnitBlueprint;
        var component = (PhantomBrigade.Data.DataLinkUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitBlueprint));
        component.data = newData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Installs a new component that points at newData; the previous component goes to the pool
    /// still referencing the old container until it is reused and overwritten.
    /// </summary>
    public void ReplaceDataLinkUnitBlueprint(PhantomBrigade.Data.DataContainerUnitBlueprint newData) {
        var index = PersistentComponentsLookup.DataLinkUnitBlueprint;
        var component = (PhantomBrigade.Data.DataLinkUnitBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitBlueprint));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkUnitBlueprint() {
        RemoveComponent(PersistentComponentsLookup.DataLinkUnitBlueprint);
    }

    /// <summary>
    /// Holds a DataContainerUnitHitTable reference in data, stored as given with no null check, so
    /// a null link can be added and will read back as null.
    /// </summary>
    public PhantomBrigade.Data.DataLinkUnitHitTable dataLinkUnitHitTable { get { return (PhantomBrigade.Data.DataLinkUnitHitTable)GetComponent(PersistentComponentsLookup.DataLinkUnitHitTable); } }
    public bool hasDataLinkUnitHitTable { get { return HasComponent(PersistentComponentsLookup.DataLinkUnitHitTable); } }

    public void AddDataLinkUnitHitTable(PhantomBrigade.Data.DataContainerUnitHitTable newData) {
        var index = PersistentComponentsLookup.DataLinkUnitHitTable;
        var component = (PhantomBrigade.Data.DataLinkUnitHitTable)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitHitTable));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkUnitHitTable(PhantomBrigade.Data.DataContainerUnitHitTable newData) {
        var index = PersistentComponentsLookup.DataLinkUnitHitTable;
        var component = (PhantomBrigade.Data.DataLinkUnitHitTable)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkUnitHitTable));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkUnitHitTable() {
        RemoveComponent(PersistentComponentsLookup.DataLinkUnitHitTable);
    }

    /// <summary>
    /// Static instance for the Deceased marker; once added to one entity and later removed, it is
    /// pooled and can be popped for a different entity.
    /// </summary>
    static readonly PhantomBrigade.Game.Deceased deceasedComponent = new PhantomBrigade.Game.Deceased();

    /// <summary>
    /// Example: on a fresh entity isDeceased reads false; setting true adds the marker and raises
    /// an added event; setting true again returns early; setting false removes it and raises a
    /// removed event.
    /// </summary>
    public bool isDeceased {
        get { return HasComponent(PersistentComponentsLookup.Deceased); }
        set {
            if (value != isDeceased) {
                var index = PersistentComponentsLookup.Deceased;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : deceasedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared DestroyedComponent for the Destroyed slot. The type lives in the Components namespace
    /// rather than Game, but the toggling scheme below is identical to the other markers.
    /// </summary>
    static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();

    /// <summary>
    /// The getter is a pure slot check and never fails, unlike the data getters, so it is safe to
    /// read in any state of the entity's components.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(PersistentComponentsLookup.Destroyed); }
        set {
            if (value != isDestroyed) {
                var index = PersistentComponentsLookup.Destroyed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : destroyedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Static instance for DisposableOutsideCombat, used whenever the marker is switched on and its
    /// pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.DisposableOutsideCombat disposableOutsideCombatComponent = new PhantomBrigade.Game.DisposableOutsideCombat();

    /// <summary>
    /// Setting this flag only adds or removes the marker; nothing here disposes of anything, so any
    /// effect depends on code that watches for the component.
    /// </summary>
    public bool isDisposableOutsideCombat {
        get { return HasComponent(PersistentComponentsLookup.DisposableOutsideCombat); }
        set {
            if (value != isDisposableOutsideCombat) {
                var index = PersistentComponentsLookup.DisposableOutsideCombat;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : disposableOutsideCombatComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for DisposableOutsideCutscene; its pool and the one for
    /// DisposableOutsideCombat are keyed by different indices and never exchange instances.
    /// </summary>
    static readonly PhantomBrigade.Game.DisposableOutsideCutscene disposableOutsideCutsceneComponent = new PhantomBrigade.Game.DisposableOutsideCutscene();

    /// <summary>
    /// Early return on an unchanged value keeps repeated true assignments from failing in
    /// AddComponent and from emitting duplicate add events.
    /// </summary>
    public bool isDisposableOutsideCutscene {
        get { return HasComponent(PersistentComponentsLookup.DisposableOutsideCutscene); }
        set {
            if (value != isDisposableOutsideCutscene) {
                var index = PersistentComponentsLookup.DisposableOutsideCutscene;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : disposableOutsideCutsceneComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the Ejected marker, used only when no pooled Ejected is waiting.
    /// </summary>
    static readonly PhantomBrigade.Game.Ejected ejectedComponent = new PhantomBrigade.Game.Ejected();

    /// <summary>
    /// Turning the marker off pushes whichever instance was attached, pooled or static, into the
    /// pool; turning it on again pops that same instance back.
    /// </summary>
    public bool isEjected {
        get { return HasComponent(PersistentComponentsLookup.Ejected); }
        set {
            if (value != isEjected) {
                var index = PersistentComponentsLookup.Ejected;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : ejectedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One int overworldID. The number is stored as given; this entity keeps no reference to any
    /// entity in another context, only the id.
    /// </summary>
    public PhantomBrigade.Game.EntityLinkOverworldParent entityLinkOverworldParent { get { return (PhantomBrigade.Game.EntityLinkOverworldParent)GetComponent(PersistentComponentsLookup.EntityLinkOverworldParent); } }
    public bool hasEntityLinkOverworldParent { get { return HasComponent(PersistentComponentsLookup.EntityLinkOverworldParent); } }

    public void AddEntityLinkOverworldParent(int newOverworldID) {
        var index = PersistentComponentsLookup.EntityLinkOverworldParent;
        var component = (PhantomBrigade.Game.EntityLinkOverworldParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkOverworldParent));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Rewrites the link by installing a new component; the old id stays on the pooled instance
    /// until that instance is reused.
    /// </summary>
    public void ReplaceEntityLinkOverworldParent(int newOverworldID) {
        var index = PersistentComponentsLookup.EntityLinkOverworldParent;
        var component = (PhantomBrigade.Game.EntityLinkOverworldParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkOverworldParent));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveEntityLinkOverworldParent() {
        RemoveComponent(PersistentComponentsLookup.EntityLinkOverworldParent);
    }

    /// <summary>
    /// One int persistentID. A value equal to this entity's own id is stored without complaint, as
    /// no check compares it with anything.
    /// </summary>
    public PhantomBrigade.Game.EntityLinkPersistentParent entityLinkPersistentParent { get { return (PhantomBrigade.Game.EntityLinkPersistentParent)GetComponent(PersistentComponentsLookup.EntityLinkPersistentParent); } }
    public bool hasEntityLinkPersistentParent { get { return HasComponent(PersistentComponentsLookup.EntityLinkPersistentParent); } }

    public void AddEntityLinkPersistentParent(int newPersistentID) {
        var index = PersistentComponentsLookup.EntityLinkPersistentParent;
        var component = (PhantomBrigade.Game.EntityLinkPersistentParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPersistentParent));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceEntityLinkPersistentParent(int newPersistentID) {
        var index = PersistentComponentsLookup.EntityLinkPersistentParent;
        var component = (PhantomBrigade.Game.EntityLinkPersistentParent)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPersistentParent));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveEntityLinkPersistentParent() {
        RemoveComponent(PersistentComponentsLookup.EntityLinkPersistentParent);
    }

    /// <summary>
    /// One int persistentID. The link is one-way as stored here; adding it does not place any
    /// matching component on the entity the id refers to.
    /// </summary>
    public PhantomBrigade.Game.EntityLinkPilot entityLinkPilot { get { return (PhantomBrigade.Game.EntityLinkPilot)GetComponent(PersistentComponentsLookup.EntityLinkPilot); } }
    public bool hasEntityLinkPilot { get { return HasComponent(PersistentComponentsLookup.EntityLinkPilot); } }

    public void AddEntityLinkPilot(int newPersistentID) {
        var index = PersistentComponentsLookup.EntityLinkPilot;
        var component = (PhantomBrigade.Game.EntityLinkPilot)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPilot));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacement raises a replaced event with old and new instances, letting observers compare
    /// the previous and new ids.
    /// </summary>
    public void ReplaceEntityLinkPilot(int newPersistentID) {
        var index = PersistentComponentsLookup.EntityLinkPilot;
        var component = (PhantomBrigade.Game.EntityLinkPilot)CreateComponent(index, typeof(PhantomBrigade.Game.EntityLinkPilot));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveEntityLinkPilot() {
        RemoveComponent(PersistentComponentsLookup.EntityLinkPilot);
    }

    /// <summary>
    /// Shared instance for the EquipmentInventory marker.
    /// </summary>
    static readonly PhantomBrigade.Game.EquipmentInventory equipmentInventoryComponent = new PhantomBrigade.Game.EquipmentInventory();

    /// <summary>
    /// Setter flow: compare with the current state, then on true pop from the pool or take the
    /// static instance and add it, on false remove it. Both branches reach the base class only when
    /// the state actually changes.
    /// </summary>
    public bool isEquipmentInventory {
        get { return HasComponent(PersistentComponentsLookup.EquipmentInventory); }
        set {
            if (value != isEquipmentInventory) {
                var index = PersistentComponentsLookup.EquipmentInventory;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : equipmentInventoryComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a SortedDictionary from string to float in s, stored by reference. Because entries are
    /// ordered by key, two memories with the same content enumerate identically no matter in what
    /// order the entries were inserted.
    /// </summary>
    public PhantomBrigade.Game.EventMemory eventMemory { get { return (PhantomBrigade.Game.EventMemory)GetComponent(PersistentComponentsLookup.EventMemory); } }
    public bool hasEventMemory { get { return HasComponent(PersistentComponentsLookup.EventMemory); } }

    public void AddEventMemory(SortedDictionary<string, float> newS) {
        var index = PersistentComponentsLookup.EventMemory;
        var component = (PhantomBrigade.Game.EventMemory)CreateComponent(index, typeof(PhantomBrigade.Game.EventMemory));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Supplying a new dictionary drops every entry of the old one from this component; supplying
    /// the same dictionary keeps the entries and only raises a replaced event.
    /// </summary>
    public void ReplaceEventMemory(SortedDictionary<string, float> newS) {
        var index = PersistentComponentsLookup.EventMemory;
        var component = (PhantomBrigade.Game.EventMemory)CreateComponent(index, typeof(PhantomBrigade.Game.EventMemory));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveEventMemory() {
        RemoveComponent(PersistentComponentsLookup.EventMemory);
    }

    /// <summary>
    /// One string s. The getter fails on an empty slot, so code that handles entities with and
    /// without this component checks hasFaction first.
    /// </summary>
    public PhantomBrigade.Game.Faction faction { get { return (PhantomBrigade.Game.Faction)GetComponent(PersistentComponentsLookup.Faction); } }
    public bool hasFaction { get { return HasComponent(PersistentComponentsLookup.Faction); } }

    public void AddFaction(string newS) {
        var index = PersistentComponentsLookup.Faction;
        var component = (PhantomBrigade.Game.Faction)CreateComponent(index, typeof(PhantomBrigade.Game.Faction));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceFaction(string newS) {
        var index = PersistentComponentsLookup.Faction;
        var component = (PhantomBrigade.Game.Faction)CreateComponent(index, typeof(PhantomBrigade.Game.Faction));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveFaction() {
        RemoveComponent(PersistentComponentsLookup.Faction);
    }

    /// <summary>
    /// One string s in a slot separate from Faction; the two can be present, absent or replaced
    /// independently.
    /// </summary>
    public PhantomBrigade.Game.FactionBranch factionBranch { get { return (PhantomBrigade.Game.FactionBranch)GetComponent(PersistentComponentsLookup.FactionBranch); } }
    public bool hasFactionBranch { get { return HasComponent(PersistentComponentsLookup.FactionBranch); } }

    public void AddFactionBranch(string newS) {
        var index = PersistentComponentsLookup.FactionBranch;
        var component = (PhantomBrigade.Game.FactionBranch)CreateComponent(index, typeof(PhantomBrigade.Game.FactionBranch));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceFactionBranch(string newS) {
        var index = PersistentComponentsLookup.FactionBranch;
        var component = (PhantomBrigade.Game.FactionBranch)CreateComponent(index, typeof(PhantomBrigade.Game.FactionBranch));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveFactionBranch() {
        RemoveComponent(PersistentComponentsLookup.FactionBranch);
    }

    /// <summary>
    /// Shared instance for the FeatureFlagChange marker.
    /// </summary>
    static readonly PhantomBrigade.Game.FeatureFlagChange featureFlagChangeComponent = new PhantomBrigade.Game.FeatureFlagChange();

    /// <summary>
    /// An assignment equal to the current state is ignored, so toggling this marker from a loop
    /// that sets it every frame raises at most one added event until it is cleared.
    /// </summary>
    public bool isFeatureFlagChange {
        get { return HasComponent(PersistentComponentsLookup.FeatureFlagChange); }
        set {
            if (value != isFeatureFlagChange) {
                var index = PersistentComponentsLookup.FeatureFlagChange;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : featureFlagChangeComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the Functional marker, handed out when the slot's pool has no instance
    /// to reuse.
    /// </summary>
    static readonly PhantomBrigade.Game.Functional functionalComponent = new PhantomBrigade.Game.Functional();

    /// <summary>
    /// Clearing the marker goes through RemoveComponent, which raises a removed event; setting
    /// false on an entity already lacking it raises nothing because of the early comparison.
    /// </summary>
    public bool isFunctional {
        get { return HasComponent(PersistentComponentsLookup.Functional); }
        set {
            if (value != isFunctional) {
                var index = PersistentComponentsLookup.Functional;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : functionalComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared HiddenComponent instance for the Hidden slot.
    /// </summary>
    static readonly PhantomBrigade.Components.HiddenComponent hiddenComponent = new PhantomBrigade.Components.HiddenComponent();

    /// <summary>
    /// The getter only reports presence; whether anything is actually hidden depends entirely on
    /// code that reacts to this component.
    /// </summary>
    public bool isHidden {
        get { return HasComponent(PersistentComponentsLookup.Hidden); }
        set {
            if (value != isHidden) {
                var index = PersistentComponentsLookup.Hidden;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : hiddenComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One int i, set from newI. The getter returns the live instance, and replacing pools it.
    /// </summary>
    public PhantomBrigade.Game.HopeOnDefeat hopeOnDefeat { get { return (PhantomBrigade.Game.HopeOnDefeat)GetComponent(PersistentComponentsLookup.HopeOnDefeat); } }
    public bool hasHopeOnDefeat { get { return HasComponent(PersistentComponentsLookup.HopeOnDefeat); } }

    public void AddHopeOnDefeat(int newI) {
        var index = PersistentComponentsLookup.HopeOnDefeat;
        var component = (PhantomBrigade.Game.HopeOnDefeat)CreateComponent(index, typeof(PhantomBrigade.Game.HopeOnDefeat));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: with i = 10, ReplaceHopeOnDefeat(12) installs a new instance with i = 12 and pools
    /// the one with i = 10.
    /// </summary>
    public void ReplaceHopeOnDefeat(int newI) {
        var index = PersistentComponentsLookup.HopeOnDefeat;
        var component = (PhantomBrigade.Game.HopeOnDefeat)CreateComponent(index, typeof(PhantomBrigade.Game.HopeOnDefeat));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveHopeOnDefeat() {
        RemoveComponent(PersistentComponentsLookup.HopeOnDefeat);
    }

    /// <summary>
    /// One int id in the Id slot. Nothing here enforces uniqueness across entities, so two entities
    /// can be given the same number.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(PersistentComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(PersistentComponentsLookup.Id); } }

    /// <summary>
    /// Fails if an Id is already set; reassigning it needs ReplaceId, which raises a replaced event
    /// carrying both old and new instances.
    /// </summary>
    public void AddId(int newId) {
        var index = PersistentComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = PersistentComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// After removal, hasId is false and reading id fails, so code looking entities up by this
    /// value must no longer expect to find this one through it.
    /// </summary>
    public void RemoveId() {
        RemoveComponent(PersistentComponentsLookup.Id);
    }

    /// <summary>
    /// Holds a HashSet of strings in s, stored by reference. Adding to that set elsewhere changes
    /// this component's contents without an event; duplicates are ignored by the set itself.
    /// </summary>
    public PhantomBrigade.Game.InventoryLiveries inventoryLiveries { get { return (PhantomBrigade.Game.InventoryLiveries)GetComponent(PersistentComponentsLookup.InventoryLiveries); } }
    public bool hasInventoryLiveries { get { return HasComponent(PersistentComponentsLookup.InventoryLiveries); } }

    public void AddInventoryLiveries(HashSet<string> newS) {
        var index = PersistentComponentsLookup.InventoryLiveries;
        var component = (PhantomBrigade.Game.InventoryLiveries)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryLiveries));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Re-passing the same set after modifying it is enough to raise a replaced event; passing a
    /// new set discards the old contents from this component.
    /// </summary>
    public void ReplaceInventoryLiveries(HashSet<string> newS) {
        var index = PersistentComponentsLookup.InventoryLiveries;
        var component = (PhantomBrigade.Game.InventoryLiveries)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryLiveries));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveInventoryLiveries() {
        RemoveComponent(PersistentComponentsLookup.InventoryLiveries);
    }

    /// <summary>
    /// Holds a SortedDictionary from string to float in s. Values are stored without bounds checks,
    /// so negative amounts pass through unchanged.
    /// </summary>
    public PhantomBrigade.Game.InventoryResources inventoryResources { get { return (PhantomBrigade.Game.InventoryResources)GetComponent(PersistentComponentsLookup.InventoryResources); } }
    public bool hasInventoryResources { get { return HasComponent(PersistentComponentsLookup.InventoryResources); } }

    public void AddInventoryResources(SortedDictionary<string, float> newS) {
        var index = PersistentComponentsLookup.InventoryResources;
        var component = (PhantomBrigade.Game.InventoryResources)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryResources));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: a dictionary with one entry mapped to 5 is edited to 3 and passed back here; the
    /// new component points at the same dictionary and observers get a replaced event.
    /// </summary>
    public void ReplaceInventoryResources(SortedDictionary<string, float> newS) {
        var index = PersistentComponentsLookup.InventoryResources;
        var component = (PhantomBrigade.Game.InventoryResources)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryResources));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveInventoryResources() {
        RemoveComponent(PersistentComponentsLookup.InventoryResources);
    }

    /// <summary>
    /// Holds a SortedDictionary from string to int in s, stored by reference and ordered by key.
    /// </summary>
    public PhantomBrigade.Game.InventoryWorkshopCharges inventoryWorkshopCharges { get { return (PhantomBrigade.Game.InventoryWorkshopCharges)GetComponent(PersistentComponentsLookup.InventoryWorkshopCharges); } }
    public bool hasInventoryWorkshopCharges { get { return HasComponent(PersistentComponentsLookup.InventoryWorkshopCharges); } }

    public void AddInventoryWorkshopCharges(SortedDictionary<string, int> newS) {
        var index = PersistentComponentsLookup.InventoryWorkshopCharges;
        var component = (PhantomBrigade.Game.InventoryWorkshopCharges)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryWorkshopCharges));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// The old component is pooled still pointing at the previous dictionary, which may be the very
    /// same object as the new one if the caller passed it back.
    /// </summary>
    public void ReplaceInventoryWorkshopCharges(SortedDictionary<string, int> newS) {
        var index = PersistentComponentsLookup.InventoryWorkshopCharges;
        var component = (PhantomBrigade.Game.InventoryWorkshopCharges)CreateComponent(index, typeof(PhantomBrigade.Game.InventoryWorkshopCharges));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveInventoryWorkshopCharges() {
        RemoveComponent(PersistentComponentsLookup.InventoryWorkshopCharges);
    }

    /// <summary>
    /// Shared instance for the KnockedOut marker.
    /// </summary>
    static readonly PhantomBrigade.Game.KnockedOut knockedOutComponent = new PhantomBrigade.Game.KnockedOut();

    /// <summary>
    /// The setter never fails: the comparison guarantees AddComponent runs only on an empty slot
    /// and RemoveComponent only on a filled one.
    /// </summary>
    public bool isKnockedOut {
        get { return HasComponent(PersistentComponentsLookup.KnockedOut); }
        set {
            if (value != isKnockedOut) {
                var index = PersistentComponentsLookup.KnockedOut;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : knockedOutComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One float f, copied by value. The getter fails on an empty slot, so a missing override must
    /// be detected through hasMovementSpeedOverride.
    /// </summary>
    public PhantomBrigade.Game.MovementSpeedOverride movementSpeedOverride { get { return (PhantomBrigade.Game.MovementSpeedOverride)GetComponent(PersistentComponentsLookup.MovementSpeedOverride); } }
    public bool hasMovementSpeedOverride { get { return HasComponent(PersistentComponentsLookup.MovementSpeedOverride); } }

    public void AddMovementSpeedOverride(float newF) {
        var index = PersistentComponentsLookup.MovementSpeedOverride;
        var component = (PhantomBrigade.Game.MovementSpeedOverride)CreateComponent(index, typeof(PhantomBrigade.Game.MovementSpeedOverride));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the same float still installs a new instance and raises a replaced event.
    /// </summary>
    public void ReplaceMovementSpeedOverride(float newF) {
        var index = PersistentComponentsLookup.MovementSpeedOverride;
        var component = (PhantomBrigade.Game.MovementSpeedOverride)CreateComponent(index, typeof(PhantomBrigade.Game.MovementSpeedOverride));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveMovementSpeedOverride() {
        RemoveComponent(PersistentComponentsLookup.MovementSpeedOverride);
    }

    /// <summary>
    /// One string s. Removing it leaves hasNameInternal false, and any code that reads
    /// nameInternal.s without that check would fail.
    /// </summary>
    public PhantomBrigade.Components.NameInternal nameInternal { get { return (PhantomBrigade.Components.NameInternal)GetComponent(PersistentComponentsLookup.NameInternal); } }
    public bool hasNameInternal { get { return HasComponent(PersistentComponentsLookup.NameInternal); } }

    public void AddNameInternal(string newS) {
        var index = PersistentComponentsLookup.NameInternal;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// The string is stored by reference; strings are immutable in C#, so later changes by the
    /// caller can only rebind their own variable and never alter this component.
    /// </summary>
    public void ReplaceNameInternal(string newS) {
        var index = PersistentComponentsLookup.NameInternal;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveNameInternal() {
        RemoveComponent(PersistentComponentsLookup.NameInternal);
    }

    /// <summary>
    /// Shared instance for the OverworldTag marker.
    /// </summary>
    static readonly PhantomBrigade.Game.OverworldTag overworldTagComponent = new PhantomBrigade.Game.OverworldTag();

    /// <summary>
    /// As with the other markers, the property is the only accessor; a true-to-false change raises
    /// a removed event and pools the instance.
    /// </summary>
    public bool isOverworldTag {
        get { return HasComponent(PersistentComponentsLookup.OverworldTag); }
        set {
            if (value != isOverworldTag) {
                var index = PersistentComponentsLookup.OverworldTag;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : overworldTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a Dictionary from string to float, statePerSocket, stored by reference. In-place edits
    /// update it silently; ReplacePartStateCache raises the event.
    /// </summary>
    public PhantomBrigade.Game.PartStateCache partStateCache { get { return (PhantomBrigade.Game.PartStateCache)GetComponent(PersistentComponentsLookup.PartStateCache); } }
    public bool hasPartStateCache { get { return HasComponent(PersistentComponentsLookup.PartStateCache); } }

    public void AddPartStateCache(Dictionary<string, float> newStatePerSocket) {
        var index = PersistentComponentsLookup.PartStateCache;
        var component = (PhantomBrigade.Game.PartStateCache)CreateComponent(index, typeof(PhantomBrigade.Game.PartStateCache));
        component.statePerSocket = newStatePerSocket;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: passing a dictionary with two entries replaces whatever dictionary was attached;
    /// the entries of the old dictionary are no longer reachable through this component unless it
    /// was the same object.
    /// </summary>
    public void ReplacePartStateCache(Dictionary<string, float> newStatePerSocket) {
        var index = PersistentComponentsLookup.PartStateCache;
        var component = (PhantomBrigade.Game.PartStateCache)CreateComponent(index, typeof(PhantomBrigade.Game.PartStateCache));
        component.statePerSocket = newStatePerSocket;
        ReplaceComponent(index, component);
    }

    public void RemovePartStateCache() {
        RemoveComponent(PersistentComponentsLookup.PartStateCache);
    }

    /// <summary>
    /// Holds a List of IPersistentAnyAssetListener in value. The list is the only state, and the
    /// single-listener overloads below edit it in place before calling Replace.
    /// </summary>
    public PersistentAnyAssetListenerComponent persistentAnyAssetListener { get { return (PersistentAnyAssetListenerComponent)GetComponent(PersistentComponentsLookup.PersistentAnyAssetListener); } }
    public bool hasPersistentAnyAssetListener { get { return HasComponent(PersistentComponentsLookup.PersistentAnyAssetListener); } }

    /// <summary>
    /// Stores the caller's list object directly, so edits to that list change which listeners are
    /// registered without raising an event until the next Replace.
    /// </summary>
    public void AddPersistentAnyAssetListener(List<IPersistentAnyAssetListener> newValue) {
        var index = PersistentComponentsLookup.PersistentAnyAssetListener;
        var component = (PersistentAnyAssetListenerComponent)CreateComponent(index, typeof(PersistentAnyAssetListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Installs a new component pointing at newValue; when newValue is the list already attached,
    /// both the pooled old instance and the new one reference it.
    /// </summary>
    public void ReplacePersistentAnyAssetListener(List<IPersistentAnyAssetListener> newValue) {
        var index = PersistentComponentsLookup.PersistentAnyAssetListener;
        var component = (PersistentAnyAssetListenerComponent)CreateComponent(index, typeof(PersistentAnyAssetListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Drops the whole list at once and fails if no listener component is present.
    /// </summary>
    public void RemovePersistentAnyAssetListener() {
        RemoveComponent(PersistentComponentsLookup.PersistentAnyAssetListener);
    }

    /// <summary>
    /// Appends one listener, creating the list on first use, and then always calls Replace, which
    /// both fills an empty slot and raises a replaced event on a filled one. List.Add does not
    /// check for duplicates, so registering the same listener twice stores it twice.
    /// </summary>
    public void AddPersistentAnyAssetListener(IPersistentAnyAssetListener value) {
        // The existing list is reused rather than copied; only when the slot is empty is a new
        // list created.
        var list = hasPersistentAnyAssetListener ? persistentAnyAssetListener.value : new List<IPersistentAnyAssetListener>();
        list.Add(value);
        // Example: list holds A; adding B gives A and B in the same list object, and Replace
        // installs a new component instance pointing at it.
        ReplacePersistentAnyAssetListener(list);
    }

    /// <summary>
    /// The component must already be present, since the getter on the next line fails on an empty
    /// slot. The removeComponentWhenEmpty default of true means the last removal clears the slot
    /// unless the caller passes false.
    /// </summary>
    public void RemovePersistentAnyAssetListener(IPersistentAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var list = persistentAnyAssetListener.value;
        // List.Remove drops only the first matching entry and returns false, changing nothing,
        // when the listener is not in the list; the method still goes on to replace the component
        // in that case unless the list is empty.
        list.Remove(value);
        // Example with the default: A and B minus A leaves B, Count is 1, so Replace runs; then
        // minus B leaves Count 0 and the component is removed. With false the empty list stays
        // attached and Replace runs instead.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemovePersistentAnyAssetListener();
        } else {
            ReplacePersistentAnyAssetListener(list);
        }
    }

    /// <summary>
    /// Holds a DataBlockPilotAppearance reference in data, shared with the caller; edits to that
    /// block elsewhere appear here without an event.
    /// </summary>
    public PhantomBrigade.Game.PilotAppearance pilotAppearance { get { return (PhantomBrigade.Game.PilotAppearance)GetComponent(PersistentComponentsLookup.PilotAppearance); } }
    public bool hasPilotAppearance { get { return HasComponent(PersistentComponentsLookup.PilotAppearance); } }

    public void AddPilotAppearance(PhantomBrigade.Data.DataBlockPilotAppearance newData) {
        var index = PersistentComponentsLookup.PilotAppearance;
        var component = (PhantomBrigade.Game.PilotAppearance)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearance));
        component.data = newData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Installs a new component pointing at newData; the previous instance is pooled still
    /// referencing its old block until reused.
    /// </summary>
    public void ReplacePilotAppearance(PhantomBrigade.Data.DataBlockPilotAppearance newData) {
        var index = PersistentComponentsLookup.PilotAppearance;
        var component = (PhantomBrigade.Game.PilotAppearance)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearance));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemovePilotAppearance() {
        RemoveComponent(PersistentComponentsLookup.PilotAppearance);
    }

    /// <summary>
    /// Holds a Texture2D reference in tex. Removing or replacing the component only drops this
    /// reference; nothing here destroys the texture, so its lifetime is managed by whoever created
    /// it.
    /// </summary>
    public PhantomBrigade.Game.PilotAppearanceRender pilotAppearanceRender { get { return (PhantomBrigade.Game.PilotAppearanceRender)GetComponent(PersistentComponentsLookup.PilotAppearanceRender); } }
    public bool hasPilotAppearanceRender { get { return HasComponent(PersistentComponentsLookup.PilotAppearanceRender); } }

    public void AddPilotAppearanceRender(UnityEngine.Texture2D newTex) {
        var index = PersistentComponentsLookup.PilotAppearanceRender;
        var component = (PhantomBrigade.Game.PilotAppearanceRender)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearanceRender));
        component.tex = newTex;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing with a new texture leaves the old one referenced by the pooled instance until that
    /// instance is reused and overwritten.
    /// </summary>
    public void ReplacePilotAppearanceRender(UnityEngine.Texture2D newTex) {
        var index = PersistentComponentsLookup.PilotAppearanceRender;
        var component = (PhantomBrigade.Game.PilotAppearanceRender)CreateComponent(index, typeof(PhantomBrigade.Game.PilotAppearanceRender));
        component.tex = newTex;
        ReplaceComponent(index, component);
    }

    public void RemovePilotAppearanceRender() {
        RemoveComponent(PersistentComponentsLookup.PilotAppearanceRender);
    }

    /// <summary>
    /// One string s, stored as given with no null or length check.
    /// </summary>
    public PhantomBrigade.Game.PilotBio pilotBio { get { return (PhantomBrigade.Game.PilotBio)GetComponent(PersistentComponentsLookup.PilotBio); } }
    public bool hasPilotBio { get { return HasComponent(PersistentComponentsLookup.PilotBio); } }

    public void AddPilotBio(string newS) {
        var index = PersistentComponentsLookup.PilotBio;
        var component = (PhantomBrigade.Game.PilotBio)CreateComponent(index, typeof(PhantomBrigade.Game.PilotBio));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplacePilotBio(string newS) {
        var index = PersistentComponentsLookup.PilotBio;
        var component = (PhantomBrigade.Game.PilotBio)CreateComponent(index, typeof(PhantomBrigade.Game.PilotBio));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemovePilotBio() {
        RemoveComponent(PersistentComponentsLookup.PilotBio);
    }

    /// <summary>
    /// Holds two floats, healthOrigin and concussionThreshold, both copied by value and set
    /// together before the base call.
    /// </summary>
    public PhantomBrigade.Game.PilotConcussionInputs pilotConcussionInputs { get { return (PhantomBrigade.Game.PilotConcussionInputs)GetComponent(PersistentComponentsLookup.PilotConcussionInputs); } }
    public bool hasPilotConcussionInputs { get { return HasComponent(PersistentComponentsLookup.PilotConcussionInputs); } }

    public void AddPilotConcussionInputs(float newHealthOrigin, float newConcussionThreshold) {
        var index = PersistentComponentsLookup.PilotConcussionInputs;
        var component = (PhantomBrigade.Game.PilotConcussionInputs)CreateComponent(index, typeof(PhantomBrigade.Game.PilotConcussionInputs));
        component.healthOrigin = newHealthOrigin;
        component.concussionThreshold = newConcussionThreshold;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both values must be supplied on every replace; to change one, pass the current value of the
    /// other from pilotConcussionInputs.
    /// </summary>
    public void ReplacePilotConcussionInputs(float newHealthOrigin, float newConcussionThreshold) {
        var index = PersistentComponentsLookup.PilotConcussionInputs;
        var component = (PhantomBrigade.Game.PilotConcussionInputs)CreateComponent(index, typeof(PhantomBrigade.Game.PilotConcussionInputs));
        component.healthOrigin = newHealthOrigin;
        component.concussionThreshold = newConcussionThreshold;
        ReplaceComponent(index, component);
    }

    public void RemovePilotConcussionInputs() {
        RemoveComponent(PersistentComponentsLookup.PilotConcussionInputs);
    }

    /// <summary>
    /// One float f, copied by value with no clamping, so values outside whatever range readers
    /// expect are stored unchanged.
    /// </summary>
    public PhantomBrigade.Game.PilotHealth pilotHealth { get { return (PhantomBrigade.Game.PilotHealth)GetComponent(PersistentComponentsLookup.PilotHealth); } }
    public bool hasPilotHealth { get { return HasComponent(PersistentComponentsLookup.PilotHealth); } }

    public void AddPilotHealth(float newF) {
        var index = PersistentComponentsLookup.PilotHealth;
        var component = (PhantomBrigade.Game.PilotHealth)CreateComponent(index, typeof(PhantomBrigade.Game.PilotHealth));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call raises a replaced event and pools the previous instance, even when the float is
    /// identical.
    /// </summary>
    public void ReplacePilotHealth(float newF) {
        var index = PersistentComponentsLookup.PilotHealth;
        var component = (PhantomBrigade.Game.PilotHealth)CreateComponent(index, typeof(PhantomBrigade.Game.PilotHealth));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePilotHealth() {
        RemoveComponent(PersistentComponentsLookup.PilotHealth);
    }

    /// <summary>
    /// Five fields: two index ints and three strings. The override strings are stored as given,
    /// including null; nothing here decides between an index and an override.
    /// </summary>
    public PhantomBrigade.Game.PilotIdentification pilotIdentification { get { return (PhantomBrigade.Game.PilotIdentification)GetComponent(PersistentComponentsLookup.PilotIdentification); } }
    public bool hasPilotIdentification { get { return HasComponent(PersistentComponentsLookup.PilotIdentification); } }

    /// <summary>
    /// All five are written before AddComponent so the add event sees a fully set component; a
    /// pooled instance would otherwise keep the former owner's override strings.
    /// </summary>
    public void AddPilotIdentification(int newCallsignIndex, string newCallsignOverride, int newNameIndexPrimary, int newNameIndexSecondary, string newNameOverride) {
        var index = PersistentComponentsLookup.PilotIdentification;
        var component = (PhantomBrigade.Game.PilotIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIdentification));
        component.callsignIndex = newCallsignIndex;
        component.callsignOverride = newCallsignOverride;
        component.nameIndexPrimary = newNameIndexPrimary;
        component.nameIndexSecondary = newNameIndexSecondary;
        component.nameOverride = newNameOverride;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all five fields at once; keeping any unchanged requires reading them from
    /// pilotIdentification and passing them back.
    /// </summary>
    public void ReplacePilotIdentification(int newCallsignIndex, string newCallsignOverride, int newNameIndexPrimary, int newNameIndexSecondary, string newNameOverride) {
        var index = PersistentComponentsLookup.PilotIdentification;
        var component = (PhantomBrigade.Game.PilotIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIdentification));
        component.callsignIndex = newCallsignIndex;
        component.callsignOverride = newCallsignOverride;
        component.nameIndexPrimary = newNameIndexPrimary;
        component.nameIndexSecondary = newNameIndexSecondary;
        component.nameOverride = newNameOverride;
        ReplaceComponent(index, component);
    }

    public void RemovePilotIdentification() {
        RemoveComponent(PersistentComponentsLookup.PilotIdentification);
    }

    /// <summary>
    /// Holds an int severity and a HashSet of strings keys, the set stored by reference. Nothing
    /// here derives severity from keys; both are stored exactly as passed.
    /// </summary>
    public PhantomBrigade.Game.PilotIssues pilotIssues { get { return (PhantomBrigade.Game.PilotIssues)GetComponent(PersistentComponentsLookup.PilotIssues); } }
    public bool hasPilotIssues { get { return HasComponent(PersistentComponentsLookup.PilotIssues); } }

    public void AddPilotIssues(int newSeverity, HashSet<string> newKeys) {
        var index = PersistentComponentsLookup.PilotIssues;
        var component = (PhantomBrigade.Game.PilotIssues)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing a set that is already attached after editing it raises a replaced event with both
    /// instances pointing at that same set.
    /// </summary>
    public void ReplacePilotIssues(int newSeverity, HashSet<string> newKeys) {
        var index = PersistentComponentsLookup.PilotIssues;
        var component = (PhantomBrigade.Game.PilotIssues)CreateComponent(index, typeof(PhantomBrigade.Game.PilotIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemovePilotIssues() {
        RemoveComponent(PersistentComponentsLookup.PilotIssues);
    }

    /// <summary>
    /// Holds two strings, homeSettlement and homeProvince, stored as given and replaced together.
    /// </summary>
    public PhantomBrigade.Game.PilotOrigin pilotOrigin { get { return (PhantomBrigade.Game.PilotOrigin)GetComponent(PersistentComponentsLookup.PilotOrigin); } }
    public bool hasPilotOrigin { get { return HasComponent(PersistentComponentsLookup.PilotOrigin); } }

    public void AddPilotOrigin(string newHomeSettlement, string newHomeProvince) {
        var index = PersistentComponentsLookup.PilotOrigin;
        var component = (PhantomBrigade.Game.PilotOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.PilotOrigin));
        component.homeSettlement = newHomeSettlement;
        component.homeProvince = newHomeProvince;
        AddComponent(index, component);
    }

    public void ReplacePilotOrigin(string newHomeSettlement, string newHomeProvince) {
        var index = PersistentComponentsLookup.PilotOrigin;
        var component = (PhantomBrigade.Game.PilotOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.PilotOrigin));
        component.homeSettlement = newHomeSettlement;
        component.homeProvince = newHomeProvince;
        ReplaceComponent(index, component);
    }

    public void RemovePilotOrigin() {
        RemoveComponent(PersistentComponentsLookup.PilotOrigin);
    }

    /// <summary>
    /// One string key, stored by reference; null is accepted since nothing checks it.
    /// </summary>
    public PhantomBrigade.Game.PilotPersonality pilotPersonality { get { return (PhantomBrigade.Game.PilotPersonality)GetComponent(PersistentComponentsLookup.PilotPersonality); } }
    public bool hasPilotPersonality { get { return HasComponent(PersistentComponentsLookup.PilotPersonality); } }

    public void AddPilotPersonality(string newKey) {
        var index = PersistentComponentsLookup.PilotPersonality;
        var component = (PhantomBrigade.Game.PilotPersonality)CreateComponent(index, typeof(PhantomBrigade.Game.PilotPersonality));
        component.key = newKey;
        AddComponent(index, component);
    }

    public void ReplacePilotPersonality(string newKey) {
        var index = PersistentComponentsLookup.PilotPersonality;
        var component = (PhantomBrigade.Game.PilotPersonality)CreateComponent(index, typeof(PhantomBrigade.Game.PilotPersonality));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemovePilotPersonality() {
        RemoveComponent(PersistentComponentsLookup.PilotPersonality);
    }

    /// <summary>
    /// Holds two floats, healthLimit and concussionOffset. No relation between them or with
    /// pilotHealth is enforced here.
    /// </summary>
    public PhantomBrigade.Game.PilotStats pilotStats { get { return (PhantomBrigade.Game.PilotStats)GetComponent(PersistentComponentsLookup.PilotStats); } }
    public bool hasPilotStats { get { return HasComponent(PersistentComponentsLookup.PilotStats); } }

    public void AddPilotStats(float newHealthLimit, float newConcussionOffset) {
        var index = PersistentComponentsLookup.PilotStats;
        var component = (PhantomBrigade.Game.PilotStats)CreateComponent(index, typeof(PhantomBrigade.Game.PilotStats));
        component.healthLimit = newHealthLimit;
        component.concussionOffset = newConcussionOffset;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: ReplacePilotStats with new values installs a new instance holding both and pools
    /// the old instance with its previous pair.
    /// </summary>
    public void ReplacePilotStats(float newHealthLimit, float newConcussionOffset) {
        var index = PersistentComponentsLookup.PilotStats;
        var component = (PhantomBrigade.Game.PilotStats)CreateComponent(index, typeof(PhantomBrigade.Game.PilotStats));
        component.healthLimit = newHealthLimit;
        component.concussionOffset = newConcussionOffset;
        ReplaceComponent(index, component);
    }

    public void RemovePilotStats() {
        RemoveComponent(PersistentComponentsLookup.PilotStats);
    }

    /// <summary>
    /// Shared instance for the PilotTag marker, handed out when the slot's pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.PilotTag pilotTagComponent = new PhantomBrigade.Game.PilotTag();

    public bool isPilotTag {
        get { return HasComponent(PersistentComponentsLookup.PilotTag); }
        set {
            if (value != isPilotTag) {
                var index = PersistentComponentsLookup.PilotTag;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : pilotTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the PlayerBase marker; setting isPlayerBase on several entities with an
    /// empty pool attaches this one object to all of them.
    /// </summary>
    static readonly PhantomBrigade.Game.PlayerBase playerBaseComponent = new PhantomBrigade.Game.PlayerBase();

    public bool isPlayerBase {
        get { return HasComponent(PersistentComponentsLookup.PlayerBase); }
        set {
            if (value != isPlayerBase) {
                var index = PersistentComponentsLookup.PlayerBase;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : playerBaseComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the PlayerCombatReadinessChecked marker.
    /// </summary>
    static readonly PhantomBrigade.Game.PlayerCombatReadinessChecked playerCombatReadinessCheckedComponent = new PhantomBrigade.Game.PlayerCombatReadinessChecked();

    /// <summary>
    /// Clearing this marker does not touch PlayerCombatReady; the two live in separate slots and
    /// each changes only when its own property is set.
    /// </summary>
    public bool isPlayerCombatReadinessChecked {
        get { return HasComponent(PersistentComponentsLookup.PlayerCombatReadinessChecked); }
        set {
            if (value != isPlayerCombatReadinessChecked) {
                var index = PersistentComponentsLookup.PlayerCombatReadinessChecked;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : playerCombatReadinessCheckedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the PlayerCombatReady marker.
    /// </summary>
    static readonly PhantomBrigade.Game.PlayerCombatReady playerCombatReadyComponent = new PhantomBrigade.Game.PlayerCombatReady();

    public bool isPlayerCombatReady {
        get { return HasComponent(PersistentComponentsLookup.PlayerCombatReady); }
        set {
            if (value != isPlayerCombatReady) {
                var index = PersistentComponentsLookup.PlayerCombatReady;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : playerCombatReadyComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds two floats, unitThreat and unitTopLevel, and two ints, unitCountReady and
    /// unitPilotCountReady-style counts named unitCountReady and pilotCountReady. All four are set
    /// before the base call and replaced as a unit.
    /// </summary>
    public PhantomBrigade.Game.PlayerCombatStats playerCombatStats { get { return (PhantomBrigade.Game.PlayerCombatStats)GetComponent(PersistentComponentsLookup.PlayerCombatStats); } }
    public bool hasPlayerCombatStats { get { return HasComponent(PersistentComponentsLookup.PlayerCombatStats); } }

    public void AddPlayerCombatStats(float newUnitThreat, float newUnitTopLevel, int newUnitCountReady, int newPilotCountReady) {
        var index = PersistentComponentsLookup.PlayerCombatStats;
        var component = (PhantomBrigade.Game.PlayerCombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.PlayerCombatStats));
        component.unitThreat = newUnitThreat;
        component.unitTopLevel = newUnitTopLevel;
        component.unitCountReady = newUnitCountReady;
        component.pilotCountReady = newPilotCountReady;
        AddComponent(index, component);
    }

    /// <summary>
    /// Nothing here checks the counts against anything, so a negative count passed in is stored as
    /// given.
    /// </summary>
    public void ReplacePlayerCombatStats(float newUnitThreat, float newUnitTopLevel, int newUnitCountReady, int newPilotCountReady) {
        var index = PersistentComponentsLookup.PlayerCombatStats;
        var component = (PhantomBrigade.Game.PlayerCombatStats)CreateComponent(index, typeof(PhantomBrigade.Game.PlayerCombatStats));
        component.unitThreat = newUnitThreat;
        component.unitTopLevel = newUnitTopLevel;
        component.unitCountReady = newUnitCountReady;
        component.pilotCountReady = newPilotCountReady;
        ReplaceComponent(index, component);
    }

    public void RemovePlayerCombatStats() {
        RemoveComponent(PersistentComponentsLookup.PlayerCombatStats);
    }

    /// <summary>
    /// One string s with the usual contract: add fails on a filled slot, remove fails on an empty
    /// one, replace works in both.
    /// </summary>
    public PhantomBrigade.Game.ProvinceOfOrigin provinceOfOrigin { get { return (PhantomBrigade.Game.ProvinceOfOrigin)GetComponent(PersistentComponentsLookup.ProvinceOfOrigin); } }
    public bool hasProvinceOfOrigin { get { return HasComponent(PersistentComponentsLookup.ProvinceOfOrigin); } }

    public void AddProvinceOfOrigin(string newS) {
        var index = PersistentComponentsLookup.ProvinceOfOrigin;
        var component = (PhantomBrigade.Game.ProvinceOfOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.ProvinceOfOrigin));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceProvinceOfOrigin(string newS) {
        var index = PersistentComponentsLookup.ProvinceOfOrigin;
        var component = (PhantomBrigade.Game.ProvinceOfOrigin)CreateComponent(index, typeof(PhantomBrigade.Game.ProvinceOfOrigin));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceOfOrigin() {
        RemoveComponent(PersistentComponentsLookup.ProvinceOfOrigin);
    }

    /// <summary>
    /// Shared instance for the ProvinceTag marker.
    /// </summary>
    static readonly PhantomBrigade.Game.ProvinceTag provinceTagComponent = new PhantomBrigade.Game.ProvinceTag();

    /// <summary>
    /// The comparison in the setter makes repeated assignments harmless; only a real change reaches
    /// AddComponent or RemoveComponent.
    /// </summary>
    public bool isProvinceTag {
        get { return HasComponent(PersistentComponentsLookup.ProvinceTag); }
        set {
            if (value != isProvinceTag) {
                var index = PersistentComponentsLookup.ProvinceTag;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : provinceTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One int i set from newI; replacing pools the old instance with its previous number.
    /// </summary>
    public PhantomBrigade.Game.Renown renown { get { return (PhantomBrigade.Game.Renown)GetComponent(PersistentComponentsLookup.Renown); } }
    public bool hasRenown { get { return HasComponent(PersistentComponentsLookup.Renown); } }

    public void AddRenown(int newI) {
        var index = PersistentComponentsLookup.Renown;
        var component = (PhantomBrigade.Game.Renown)CreateComponent(index, typeof(PhantomBrigade.Game.Renown));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceRenown(int newI) {
        var index = PersistentComponentsLookup.Renown;
        var component = (PhantomBrigade.Game.Renown)CreateComponent(index, typeof(PhantomBrigade.Game.Renown));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveRenown() {
        RemoveComponent(PersistentComponentsLookup.Renown);
    }

    /// <summary>
    /// Holds a bool paused and a float ehpNormalized, both copied by value. The float is not
    /// clamped here, so any value passed is stored.
    /// </summary>
    public PhantomBrigade.Game.RepairStatus repairStatus { get { return (PhantomBrigade.Game.RepairStatus)GetComponent(PersistentComponentsLookup.RepairStatus); } }
    public bool hasRepairStatus { get { return HasComponent(PersistentComponentsLookup.RepairStatus); } }

    public void AddRepairStatus(bool newPaused, float newEhpNormalized) {
        var index = PersistentComponentsLookup.RepairStatus;
        var component = (PhantomBrigade.Game.RepairStatus)CreateComponent(index, typeof(PhantomBrigade.Game.RepairStatus));
        component.paused = newPaused;
        component.ehpNormalized = newEhpNormalized;
        AddComponent(index, component);
    }

    /// <summary>
    /// Flipping paused alone means passing the current ehpNormalized back in, as a replace keeps
    /// nothing from the old instance.
    /// </summary>
    public void ReplaceRepairStatus(bool newPaused, float newEhpNormalized) {
        var index = PersistentComponentsLookup.RepairStatus;
        var component = (PhantomBrigade.Game.RepairStatus)CreateComponent(index, typeof(PhantomBrigade.Game.RepairStatus));
        component.paused = newPaused;
        component.ehpNormalized = newEhpNormalized;
        ReplaceComponent(index, component);
    }

    public void RemoveRepairStatus() {
        RemoveComponent(PersistentComponentsLookup.RepairStatus);
    }

    /// <summary>
    /// Shared instance for the SalvageUnitFrame marker.
    /// </summary>
    static readonly PhantomBrigade.Game.SalvageUnitFrame salvageUnitFrameComponent = new PhantomBrigade.Game.SalvageUnitFrame();

    /// <summary>
    /// Setting false on an entity that never had the marker does nothing, avoiding a failing
    /// RemoveComponent call.
    /// </summary>
    public bool isSalvageUnitFrame {
        get { return HasComponent(PersistentComponentsLookup.SalvageUnitFrame); }
        set {
            if (value != isSalvageUnitFrame) {
                var index = PersistentComponentsLookup.SalvageUnitFrame;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : salvageUnitFrameComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a List of SquadSlot in slots, stored by reference; editing the list elsewhere changes
    /// this component silently until the next Replace.
    /// </summary>
    public PhantomBrigade.Game.SquadComposition squadComposition { get { return (PhantomBrigade.Game.SquadComposition)GetComponent(PersistentComponentsLookup.SquadComposition); } }
    public bool hasSquadComposition { get { return HasComponent(PersistentComponentsLookup.SquadComposition); } }

    public void AddSquadComposition(List<PhantomBrigade.Game.SquadSlot> newSlots) {
        var index = PersistentComponentsLookup.SquadComposition;
        var component = (PhantomBrigade.Game.SquadComposition)CreateComponent(index, typeof(PhantomBrigade.Game.SquadComposition));
        component.slots = newSlots;
        AddComponent(index, component);
    }

    public void ReplaceSquadComposition(List<PhantomBrigade.Game.SquadSlot> newSlots) {
        var index = PersistentComponentsLookup.SquadComposition;
        var component = (PhantomBrigade.Game.SquadComposition)CreateComponent(index, typeof(PhantomBrigade.Game.SquadComposition));
        component.slots = newSlots;
        ReplaceComponent(index, component);
    }

    public void RemoveSquadComposition() {
        RemoveComponent(PersistentComponentsLookup.SquadComposition);
    }

    /// <summary>
    /// Holds two Dictionary references, totalsBaseline and totals. They are independent objects
    /// unless the caller passes the same dictionary for both, in which case an edit through either
    /// changes both.
    /// </summary>
    public PhantomBrigade.Game.StatCacheUnit statCacheUnit { get { return (PhantomBrigade.Game.StatCacheUnit)GetComponent(PersistentComponentsLookup.StatCacheUnit); } }
    public bool hasStatCacheUnit { get { return HasComponent(PersistentComponentsLookup.StatCacheUnit); } }

    public void AddStatCacheUnit(Dictionary<string, float> newTotalsBaseline, Dictionary<string, float> newTotals) {
        var index = PersistentComponentsLookup.StatCacheUnit;
        var component = (PhantomBrigade.Game.StatCacheUnit)CreateComponent(index, typeof(PhantomBrigade.Game.StatCacheUnit));
        component.totalsBaseline = newTotalsBaseline;
        component.totals = newTotals;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both dictionaries are assigned as given with no merge, so entries absent from the new
    /// dictionaries are gone from the component after the replace.
    /// </summary>
    public void ReplaceStatCacheUnit(Dictionary<string, float> newTotalsBaseline, Dictionary<string, float> newTotals) {
        var index = PersistentComponentsLookup.StatCacheUnit;
        var component = (PhantomBrigade.Game.StatCacheUnit)CreateComponent(index, typeof(PhantomBrigade.Game.StatCacheUnit));
        component.totalsBaseline = newTotalsBaseline;
        component.totals = newTotals;
        ReplaceComponent(index, component);
    }

    public void RemoveStatCacheUnit() {
        RemoveComponent(PersistentComponentsLookup.StatCacheUnit);
    }

    /// <summary>
    /// Holds a Dictionary from string to float, multipliers, stored by reference. Nothing here
    /// applies the multipliers to any other component.
    /// </summary>
    public PhantomBrigade.Game.StatMultipliers statMultipliers { get { return (PhantomBrigade.Game.StatMultipliers)GetComponent(PersistentComponentsLookup.StatMultipliers); } }
    public bool hasStatMultipliers { get { return HasComponent(PersistentComponentsLookup.StatMultipliers); } }

    public void AddStatMultipliers(Dictionary<string, float> newMultipliers) {
        var index = PersistentComponentsLookup.StatMultipliers;
        var component = (PhantomBrigade.Game.StatMultipliers)CreateComponent(index, typeof(PhantomBrigade.Game.StatMultipliers));
        component.multipliers = newMultipliers;
        AddComponent(index, component);
    }

    public void ReplaceStatMultipliers(Dictionary<string, float> newMultipliers) {
        var index = PersistentComponentsLookup.StatMultipliers;
        var component = (PhantomBrigade.Game.StatMultipliers)CreateComponent(index, typeof(PhantomBrigade.Game.StatMultipliers));
        component.multipliers = newMultipliers;
        ReplaceComponent(index, component);
    }

    public void RemoveStatMultipliers() {
        RemoveComponent(PersistentComponentsLookup.StatMultipliers);
    }

    /// <summary>
    /// Holds a HashSet of strings, tags, stored by reference; the set itself rejects duplicate
    /// entries.
    /// </summary>
    public PhantomBrigade.Game.TagCache tagCache { get { return (PhantomBrigade.Game.TagCache)GetComponent(PersistentComponentsLookup.TagCache); } }
    public bool hasTagCache { get { return HasComponent(PersistentComponentsLookup.TagCache); } }

    public void AddTagCache(HashSet<string> newTags) {
        var index = PersistentComponentsLookup.TagCache;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the attached set back after editing it raises a replaced event so observers can
    /// react to the new tags.
    /// </summary>
    public void ReplaceTagCache(HashSet<string> newTags) {
        var index = PersistentComponentsLookup.TagCache;
        var component = (PhantomBrigade.Game.TagCache)CreateComponent(index, typeof(PhantomBrigade.Game.TagCache));
        component.tags = newTags;
        ReplaceComponent(index, component);
    }

    public void RemoveTagCache() {
        RemoveComponent(PersistentComponentsLookup.TagCache);
    }

    /// <summary>
    /// Takes an int and stores it in the component's f field. The getter returns the live instance
    /// and fails on an empty slot.
    /// </summary>
    public PhantomBrigade.Game.ThreatRatingBase threatRatingBase { get { return (PhantomBrigade.Game.ThreatRatingBase)GetComponent(PersistentComponentsLookup.ThreatRatingBase); } }
    public bool hasThreatRatingBase { get { return HasComponent(PersistentComponentsLookup.ThreatRatingBase); } }

    public void AddThreatRatingBase(int newF) {
        var index = PersistentComponentsLookup.ThreatRatingBase;
        var component = (PhantomBrigade.Game.ThreatRatingBase)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingBase));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceThreatRatingBase(int newF) {
        var index = PersistentComponentsLookup.ThreatRatingBase;
        var component = (PhantomBrigade.Game.ThreatRatingBase)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingBase));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveThreatRatingBase() {
        RemoveComponent(PersistentComponentsLookup.ThreatRatingBase);
    }

    /// <summary>
    /// Also takes an int into f, in a slot separate from ThreatRatingBase, so the two values change
    /// independently.
    /// </summary>
    public PhantomBrigade.Game.ThreatRatingEscalated threatRatingEscalated { get { return (PhantomBrigade.Game.ThreatRatingEscalated)GetComponent(PersistentComponentsLookup.ThreatRatingEscalated); } }
    public bool hasThreatRatingEscalated { get { return HasComponent(PersistentComponentsLookup.ThreatRatingEscalated); } }

    public void AddThreatRatingEscalated(int newF) {
        var index = PersistentComponentsLookup.ThreatRatingEscalated;
        var component = (PhantomBrigade.Game.ThreatRatingEscalated)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingEscalated));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceThreatRatingEscalated(int newF) {
        var index = PersistentComponentsLookup.ThreatRatingEscalated;
        var component = (PhantomBrigade.Game.ThreatRatingEscalated)CreateComponent(index, typeof(PhantomBrigade.Game.ThreatRatingEscalated));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveThreatRatingEscalated() {
        RemoveComponent(PersistentComponentsLookup.ThreatRatingEscalated);
    }

    /// <summary>
    /// Holds a Dictionary from string to TimeStamp in s, stored by reference and unordered, unlike
    /// the SortedDictionary components.
    /// </summary>
    public PhantomBrigade.Game.TimeStamps timeStamps { get { return (PhantomBrigade.Game.TimeStamps)GetComponent(PersistentComponentsLookup.TimeStamps); } }
    public bool hasTimeStamps { get { return HasComponent(PersistentComponentsLookup.TimeStamps); } }

    public void AddTimeStamps(Dictionary<string, PhantomBrigade.Game.TimeStamp> newS) {
        var index = PersistentComponentsLookup.TimeStamps;
        var component = (PhantomBrigade.Game.TimeStamps)CreateComponent(index, typeof(PhantomBrigade.Game.TimeStamps));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceTimeStamps(Dictionary<string, PhantomBrigade.Game.TimeStamp> newS) {
        var index = PersistentComponentsLookup.TimeStamps;
        var component = (PhantomBrigade.Game.TimeStamps)CreateComponent(index, typeof(PhantomBrigade.Game.TimeStamps));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveTimeStamps() {
        RemoveComponent(PersistentComponentsLookup.TimeStamps);
    }

    /// <summary>
    /// Holds a HashSet of strings, types, stored by reference.
    /// </summary>
    public PhantomBrigade.Game.TutorialsActivated tutorialsActivated { get { return (PhantomBrigade.Game.TutorialsActivated)GetComponent(PersistentComponentsLookup.TutorialsActivated); } }
    public bool hasTutorialsActivated { get { return HasComponent(PersistentComponentsLookup.TutorialsActivated); } }

    public void AddTutorialsActivated(HashSet<string> newTypes) {
        var index = PersistentComponentsLookup.TutorialsActivated;
        var component = (PhantomBrigade.Game.TutorialsActivated)CreateComponent(index, typeof(PhantomBrigade.Game.TutorialsActivated));
        component.types = newTypes;
        AddComponent(index, component);
    }

    public void ReplaceTutorialsActivated(HashSet<string> newTypes) {
        var index = PersistentComponentsLookup.TutorialsActivated;
        var component = (PhantomBrigade.Game.TutorialsActivated)CreateComponent(index, typeof(PhantomBrigade.Game.TutorialsActivated));
        component.types = newTypes;
        ReplaceComponent(index, component);
    }

    public void RemoveTutorialsActivated() {
        RemoveComponent(PersistentComponentsLookup.TutorialsActivated);
    }

    /// <summary>
    /// Shared instance for the TutorialsAllowed marker.
    /// </summary>
    static readonly PhantomBrigade.Game.TutorialsAllowed tutorialsAllowedComponent = new PhantomBrigade.Game.TutorialsAllowed();

    /// <summary>
    /// Named with an are prefix but built like every other marker: the getter checks the slot and
    /// the setter adds or removes only on a real change.
    /// </summary>
    public bool areTutorialsAllowed {
        get { return HasComponent(PersistentComponentsLookup.TutorialsAllowed); }
        set {
            if (value != areTutorialsAllowed) {
                var index = PersistentComponentsLookup.TutorialsAllowed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : tutorialsAllowedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds three floats, amount, max and costMultiplier. Nothing here keeps amount within max; a
    /// value above it is stored as given.
    /// </summary>
    public PhantomBrigade.Game.UnitBarrierRepairCharges unitBarrierRepairCharges { get { return (PhantomBrigade.Game.UnitBarrierRepairCharges)GetComponent(PersistentComponentsLookup.UnitBarrierRepairCharges); } }
    public bool hasUnitBarrierRepairCharges { get { return HasComponent(PersistentComponentsLookup.UnitBarrierRepairCharges); } }

    public void AddUnitBarrierRepairCharges(float newAmount, float newMax, float newCostMultiplier) {
        var index = PersistentComponentsLookup.UnitBarrierRepairCharges;
        var component = (PhantomBrigade.Game.UnitBarrierRepairCharges)CreateComponent(index, typeof(PhantomBrigade.Game.UnitBarrierRepairCharges));
        component.amount = newAmount;
        component.max = newMax;
        component.costMultiplier = newCostMultiplier;
        AddComponent(index, component);
    }

    /// <summary>
    /// Example: ReplaceUnitBarrierRepairCharges(2, 3, 1) installs a new instance with those three
    /// values and pools the previous one.
    /// </summary>
    public void ReplaceUnitBarrierRepairCharges(float newAmount, float newMax, float newCostMultiplier) {
        var index = PersistentComponentsLookup.UnitBarrierRepairCharges;
        var component = (PhantomBrigade.Game.UnitBarrierRepairCharges)CreateComponent(index, typeof(PhantomBrigade.Game.UnitBarrierRepairCharges));
        component.amount = newAmount;
        component.max = newMax;
        component.costMultiplier = newCostMultiplier;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitBarrierRepairCharges() {
        RemoveComponent(PersistentComponentsLookup.UnitBarrierRepairCharges);
    }

    /// <summary>
    /// Shared instance for the UnitDeployed marker.
    /// </summary>
    static readonly PhantomBrigade.Game.UnitDeployed unitDeployedComponent = new PhantomBrigade.Game.UnitDeployed();

    public bool isUnitDeployed {
        get { return HasComponent(PersistentComponentsLookup.UnitDeployed); }
        set {
            if (value != isUnitDeployed) {
                var index = PersistentComponentsLookup.UnitDeployed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitDeployedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds three bools, isPlayerControllable, isAIControllable and isVisible, all set together
    /// before the base call.
    /// </summary>
    public PhantomBrigade.Game.UnitDeploymentInfo unitDeploymentInfo { get { return (PhantomBrigade.Game.UnitDeploymentInfo)GetComponent(PersistentComponentsLookup.UnitDeploymentInfo); } }
    public bool hasUnitDeploymentInfo { get { return HasComponent(PersistentComponentsLookup.UnitDeploymentInfo); } }

    public void AddUnitDeploymentInfo(bool newIsPlayerControllable, bool newIsAIControllable, bool newIsVisible) {
        var index = PersistentComponentsLookup.UnitDeploymentInfo;
        var component = (PhantomBrigade.Game.UnitDeploymentInfo)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentInfo));
        component.isPlayerControllable = newIsPlayerControllable;
        component.isAIControllable = newIsAIControllable;
        component.isVisible = newIsVisible;
        AddComponent(index, component);
    }

    public void ReplaceUnitDeploymentInfo(bool newIsPlayerControllable, bool newIsAIControllable, bool newIsVisible) {
        var index = PersistentComponentsLookup.UnitDeploymentInfo;
        var component = (PhantomBrigade.Game.UnitDeploymentInfo)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentInfo));
        component.isPlayerControllable = newIsPlayerControllable;
        component.isAIControllable = newIsAIControllable;
        component.isVisible = newIsVisible;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitDeploymentInfo() {
        RemoveComponent(PersistentComponentsLookup.UnitDeploymentInfo);
    }

    /// <summary>
    /// Holds two Vector3 values, position and rotation. Vector3 is a struct, so both are copied in
    /// and later changes to the caller's variables do not affect the component.
    /// </summary>
    public PhantomBrigade.Game.UnitDeploymentLocation unitDeploymentLocation { get { return (PhantomBrigade.Game.UnitDeploymentLocation)GetComponent(PersistentComponentsLookup.UnitDeploymentLocation); } }
    public bool hasUnitDeploymentLocation { get { return HasComponent(PersistentComponentsLookup.UnitDeploymentLocation); } }

    public void AddUnitDeploymentLocation(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newRotation) {
        var index = PersistentComponentsLookup.UnitDeploymentLocation;
        var component = (PhantomBrigade.Game.UnitDeploymentLocation)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentLocation));
        component.position = newPosition;
        component.rotation = newRotation;
        AddComponent(index, component);
    }

    public void ReplaceUnitDeploymentLocation(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newRotation) {
        var index = PersistentComponentsLookup.UnitDeploymentLocation;
        var component = (PhantomBrigade.Game.UnitDeploymentLocation)CreateComponent(index, typeof(PhantomBrigade.Game.UnitDeploymentLocation));
        component.position = newPosition;
        component.rotation = newRotation;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitDeploymentLocation() {
        RemoveComponent(PersistentComponentsLookup.UnitDeploymentLocation);
    }

    /// <summary>
    /// Holds two ints and two strings, nameSerial, nameIndex, nameOverride and role, all replaced
    /// together.
    /// </summary>
    public PhantomBrigade.Game.UnitIdentification unitIdentification { get { return (PhantomBrigade.Game.UnitIdentification)GetComponent(PersistentComponentsLookup.UnitIdentification); } }
    public bool hasUnitIdentification { get { return HasComponent(PersistentComponentsLookup.UnitIdentification); } }

    public void AddUnitIdentification(int newNameSerial, int newNameIndex, string newNameOverride, string newRole) {
        var index = PersistentComponentsLookup.UnitIdentification;
        var component = (PhantomBrigade.Game.UnitIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIdentification));
        component.nameSerial = newNameSerial;
        component.nameIndex = newNameIndex;
        component.nameOverride = newNameOverride;
        component.role = newRole;
        AddComponent(index, component);
    }

    public void ReplaceUnitIdentification(int newNameSerial, int newNameIndex, string newNameOverride, string newRole) {
        var index = PersistentComponentsLookup.UnitIdentification;
        var component = (PhantomBrigade.Game.UnitIdentification)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIdentification));
        component.nameSerial = newNameSerial;
        component.nameIndex = newNameIndex;
        component.nameOverride = newNameOverride;
        component.role = newRole;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitIdentification() {
        RemoveComponent(PersistentComponentsLookup.UnitIdentification);
    }

    /// <summary>
    /// Holds an int severity and a HashSet keys, the set stored by reference.
    /// </summary>
    public PhantomBrigade.Game.UnitIssues unitIssues { get { return (PhantomBrigade.Game.UnitIssues)GetComponent(PersistentComponentsLookup.UnitIssues); } }
    public bool hasUnitIssues { get { return HasComponent(PersistentComponentsLookup.UnitIssues); } }

    public void AddUnitIssues(int newSeverity, HashSet<string> newKeys) {
        var index = PersistentComponentsLookup.UnitIssues;
        var component = (PhantomBrigade.Game.UnitIssues)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        AddComponent(index, component);
    }

    public void ReplaceUnitIssues(int newSeverity, HashSet<string> newKeys) {
        var index = PersistentComponentsLookup.UnitIssues;
        var component = (PhantomBrigade.Game.UnitIssues)CreateComponent(index, typeof(PhantomBrigade.Game.UnitIssues));
        component.severity = newSeverity;
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitIssues() {
        RemoveComponent(PersistentComponentsLookup.UnitIssues);
    }

    /// <summary>
    /// One int actionID; the getter fails on an empty slot, so hasUnitRepaired is the test for
    /// whether any id has been recorded.
    /// </summary>
    public PhantomBrigade.Game.UnitRepaired unitRepaired { get { return (PhantomBrigade.Game.UnitRepaired)GetComponent(PersistentComponentsLookup.UnitRepaired); } }
    public bool hasUnitRepaired { get { return HasComponent(PersistentComponentsLookup.UnitRepaired); } }

    public void AddUnitRepaired(int newActionID) {
        var index = PersistentComponentsLookup.UnitRepaired;
        var component = (PhantomBrigade.Game.UnitRepaired)CreateComponent(index, typeof(PhantomBrigade.Game.UnitRepaired));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceUnitRepaired(int newActionID) {
        var index = PersistentComponentsLookup.UnitRepaired;
        var component = (PhantomBrigade.Game.UnitRepaired)CreateComponent(index, typeof(PhantomBrigade.Game.UnitRepaired));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitRepaired() {
        RemoveComponent(PersistentComponentsLookup.UnitRepaired);
    }

    /// <summary>
    /// Shared instance for the UnitSalvageable marker.
    /// </summary>
    static readonly PhantomBrigade.Game.UnitSalvageable unitSalvageableComponent = new PhantomBrigade.Game.UnitSalvageable();

    public bool isUnitSalvageable {
        get { return HasComponent(PersistentComponentsLookup.UnitSalvageable); }
        set {
            if (value != isUnitSalvageable) {
                var index = PersistentComponentsLookup.UnitSalvageable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitSalvageableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the UnitSalvageExempted marker; it and UnitSalvageable sit in separate
    /// slots, and nothing here stops both from being set on one entity.
    /// </summary>
    static readonly PhantomBrigade.Game.UnitSalvageExempted unitSalvageExemptedComponent = new PhantomBrigade.Game.UnitSalvageExempted();

    public bool isUnitSalvageExempted {
        get { return HasComponent(PersistentComponentsLookup.UnitSalvageExempted); }
        set {
            if (value != isUnitSalvageExempted) {
                var index = PersistentComponentsLookup.UnitSalvageExempted;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitSalvageExemptedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the UnitTag marker.
    /// </summary>
    static readonly PhantomBrigade.Game.UnitTag unitTagComponent = new PhantomBrigade.Game.UnitTag();

    public bool isUnitTag {
        get { return HasComponent(PersistentComponentsLookup.UnitTag); }
        set {
            if (value != isUnitTag) {
                var index = PersistentComponentsLookup.UnitTag;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : unitTagComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a List of DataBlockVirtualPilots, descriptions, stored by reference.
    /// </summary>
    public PhantomBrigade.Game.VirtualPilotGroup virtualPilotGroup { get { return (PhantomBrigade.Game.VirtualPilotGroup)GetComponent(PersistentComponentsLookup.VirtualPilotGroup); } }
    public bool hasVirtualPilotGroup { get { return HasComponent(PersistentComponentsLookup.VirtualPilotGroup); } }

    public void AddVirtualPilotGroup(List<PhantomBrigade.Data.DataBlockVirtualPilots> newDescriptions) {
        var index = PersistentComponentsLookup.VirtualPilotGroup;
        var component = (PhantomBrigade.Game.VirtualPilotGroup)CreateComponent(index, typeof(PhantomBrigade.Game.VirtualPilotGroup));
        component.descriptions = newDescriptions;
        AddComponent(index, component);
    }

    public void ReplaceVirtualPilotGroup(List<PhantomBrigade.Data.DataBlockVirtualPilots> newDescriptions) {
        var index = PersistentComponentsLookup.VirtualPilotGroup;
        var component = (PhantomBrigade.Game.VirtualPilotGroup)CreateComponent(index, typeof(PhantomBrigade.Game.VirtualPilotGroup));
        component.descriptions = newDescriptions;
        ReplaceComponent(index, component);
    }

    public void RemoveVirtualPilotGroup() {
        RemoveComponent(PersistentComponentsLookup.VirtualPilotGroup);
    }

    /// <summary>
    /// One int level, with the usual add, replace and remove contract.
    /// </summary>
    public PhantomBrigade.Game.WorkshopLevel workshopLevel { get { return (PhantomBrigade.Game.WorkshopLevel)GetComponent(PersistentComponentsLookup.WorkshopLevel); } }
    public bool hasWorkshopLevel { get { return HasComponent(PersistentComponentsLookup.WorkshopLevel); } }

    public void AddWorkshopLevel(int newLevel) {
        var index = PersistentComponentsLookup.WorkshopLevel;
        var component = (PhantomBrigade.Game.WorkshopLevel)CreateComponent(index, typeof(PhantomBrigade.Game.WorkshopLevel));
        component.level = newLevel;
        AddComponent(index, component);
    }

    public void ReplaceWorkshopLevel(int newLevel) {
        var index = PersistentComponentsLookup.WorkshopLevel;
        var component = (PhantomBrigade.Game.WorkshopLevel)CreateComponent(index, typeof(PhantomBrigade.Game.WorkshopLevel));
        component.level = newLevel;
        ReplaceComponent(index, component);
    }

    public void RemoveWorkshopLevel() {
        RemoveComponent(PersistentComponentsLookup.WorkshopLevel);
    }

    /// <summary>
    /// Shared instance for the WorldGenerated marker.
    /// </summary>
    static readonly PhantomBrigade.Game.WorldGenerated worldGeneratedComponent = new PhantomBrigade.Game.WorldGenerated();

    public bool isWorldGenerated {
        get { return HasComponent(PersistentComponentsLookup.WorldGenerated); }
        set {
            if (value != isWorldGenerated) {
                var index = PersistentComponentsLookup.WorldGenerated;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : worldGeneratedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared instance for the WorldGenerationRequired marker; setting it does not clear
    /// WorldGenerated, as each marker changes only through its own property.
    /// </summary>
    static readonly PhantomBrigade.Game.WorldGenerationRequired worldGenerationRequiredComponent = new PhantomBrigade.Game.WorldGenerationRequired();

    public bool isWorldGenerationRequired {
        get { return HasComponent(PersistentComponentsLookup.WorldGenerationRequired); }
        set {
            if (value != isWorldGenerationRequired) {
                var index = PersistentComponentsLookup.WorldGenerationRequired;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : worldGenerationRequiredComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// One int i set from newI; replacing pools the old instance with its previous value.
    /// </summary>
    public PhantomBrigade.Game.WorldGenerationSeed worldGenerationSeed { get { return (PhantomBrigade.Game.WorldGenerationSeed)GetComponent(PersistentComponentsLookup.WorldGenerationSeed); } }
    public bool hasWorldGenerationSeed { get { return HasComponent(PersistentComponentsLookup.WorldGenerationSeed); } }

    public void AddWorldGenerationSeed(int newI) {
        var index = PersistentComponentsLookup.WorldGenerationSeed;
        var component = (PhantomBrigade.Game.WorldGenerationSeed)CreateComponent(index, typeof(PhantomBrigade.Game.WorldGenerationSeed));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceWorldGenerationSeed(int newI) {
        var index = PersistentComponentsLookup.WorldGenerationSeed;
        var component = (PhantomBrigade.Game.WorldGenerationSeed)CreateComponent(index, typeof(PhantomBrigade.Game.WorldGenerationSeed));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveWorldGenerationSeed() {
        RemoveComponent(PersistentComponentsLookup.WorldGenerationSeed);
    }

    /// <summary>
    /// Shared instance for the Wrecked marker, used when the slot's pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.Wrecked wreckedComponent = new PhantomBrigade.Game.Wrecked();

    /// <summary>
    /// Final marker property: like the others, it reaches AddComponent or RemoveComponent only when
    /// the requested state differs from the current one, so repeated sets raise no further events.
    /// </summary>
    public bool isWrecked {
        get { return HasComponent(PersistentComponentsLookup.Wrecked); }
        set {
            if (value != isWrecked) {
                var index = PersistentComponentsLookup.Wrecked;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : wreckedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}
