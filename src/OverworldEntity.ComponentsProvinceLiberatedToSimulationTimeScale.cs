/*
 * Gives each overworld entity typed accessors for a set of components; every accessor calls the
 * Entitas entity base methods with an index from OverworldComponentsLookup. Two patterns repeat.
 * Flag components are presence-only and are exposed as a bool property: setting it to true
 * attaches an instance and setting it to false detaches it. Data components get a getter, a
 * has-check and Add, Replace and Remove methods, and each of those methods writes the arguments
 * into an instance taken from CreateComponent. Every change goes through AddComponent,
 * ReplaceComponent or RemoveComponent, so groups and reactive systems watching the entity are
 * notified.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

public sealed partial class OverworldEntity {

    /// <summary>
    /// Presence-only flag: the getter reports whether the component index is attached, and the
    /// setter attaches or detaches it. Reading it costs one HasComponent lookup and allocates
    /// nothing.
    /// </summary>
    public bool isProvinceLiberatedEventRefresh {
        get { return HasComponent(OverworldComponentsLookup.ProvinceLiberatedEventRefresh); }
        set {
            // Setting the value it already has does nothing. Without this guard, setting true
            // twice would call AddComponent on an index that is already present, and setting false
            // twice would call RemoveComponent on an absent one; Entitas throws in both cases.
            if (value != isProvinceLiberatedEventRefresh) {
                var index = OverworldComponentsLookup.ProvinceLiberatedEventRefresh;
                if (value) {
                    // A flag carries no data, so any instance will do. A pooled instance is reused
                    // when one exists; otherwise the provinceLiberatedEventRefreshComponent field
                    // is attached.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceLiberatedEventRefreshComponent;

                    // Attaching raises the entity's component-added event, which is how groups and
                    // collectors matching this index learn that the flag was set.
                    AddComponent(index, component);
                } else {
                    // Removing raises the component-removed event, and Entitas pushes the detached
                    // instance into this index's pool, where the next set to true can pop it.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Same flag pattern as the property above. Because setting true while already true is skipped,
    /// no second added event fires; a reactive system that must run again has to see the flag
    /// cleared and then set.
    /// </summary>
    public bool isProvinceOwnershipRefresh {
        get { return HasComponent(OverworldComponentsLookup.ProvinceOwnershipRefresh); }
        set {
            // Comparing against the live getter makes the setter idempotent in both directions, so
            // callers need not check first.
            if (value != isProvinceOwnershipRefresh) {
                var index = OverworldComponentsLookup.ProvinceOwnershipRefresh;
                if (value) {
                    // An empty pool falls back to the provinceOwnershipRefreshComponent field, so
                    // no allocation happens here in either case.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceOwnershipRefreshComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Casts whatever is stored at this index to ProvinceResidentSpawnInfo. Entitas throws when the
    /// component is absent, so check hasProvinceResidentSpawnInfo before reading.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo provinceResidentSpawnInfo { get { return (PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo)GetComponent(OverworldComponentsLookup.ProvinceResidentSpawnInfo); } }
    public bool hasProvinceResidentSpawnInfo { get { return HasComponent(OverworldComponentsLookup.ProvinceResidentSpawnInfo); } }

    /// <summary>
    /// Attaches a new spawn-info component holding newGroup and newIndex. Entitas throws if the
    /// entity already has one, so use the Replace method when the component may already be
    /// attached.
    /// </summary>
    public void AddProvinceResidentSpawnInfo(string newGroup, int newIndex) {
        var index = OverworldComponentsLookup.ProvinceResidentSpawnInfo;
        // CreateComponent can return a pooled instance that still holds values from an earlier
        // owner. Assigning both group and index here is what stops old data leaking through, so
        // any field added to this component must also be assigned in Add and Replace.
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo));
        component.group = newGroup;
        component.index = newIndex;
        AddComponent(index, component);
    }

    /// <summary>
    /// ReplaceComponent adds the component when it is absent, and otherwise swaps in this fresh
    /// instance and raises the replaced event. The event fires even when newGroup and newIndex
    /// equal the current values.
    /// </summary>
    public void ReplaceProvinceResidentSpawnInfo(string newGroup, int newIndex) {
        var index = OverworldComponentsLookup.ProvinceResidentSpawnInfo;
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo));
        component.group = newGroup;
        component.index = newIndex;
        // The previous instance goes back into the pool and can be reissued by the next
        // CreateComponent. A reference fetched earlier through provinceResidentSpawnInfo must not
        // be kept and read after this call.
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the spawn info; Entitas throws if the entity has none, so pair this call with
    /// hasProvinceResidentSpawnInfo when presence is uncertain.
    /// </summary>
    public void RemoveProvinceResidentSpawnInfo() {
        RemoveComponent(OverworldComponentsLookup.ProvinceResidentSpawnInfo);
    }

    /// <summary>
    /// Read-only cast of the ProvinceResidentStatic component; it throws when the component is
    /// missing, like the other getters.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ProvinceResidentStatic provinceResidentStatic { get { return (PhantomBrigade.Overworld.Components.ProvinceResidentStatic)GetComponent(OverworldComponentsLookup.ProvinceResidentStatic); } }
    public bool hasProvinceResidentStatic { get { return HasComponent(OverworldComponentsLookup.ProvinceResidentStatic); } }

    /// <summary>
    /// Stores a single province name string. The string is assigned as given, and no null or empty
    /// check is made here.
    /// </summary>
    public void AddProvinceResidentStatic(string newProvinceNameInternal) {
        var index = OverworldComponentsLookup.ProvinceResidentStatic;
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentStatic)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentStatic));
        component.provinceNameInternal = newProvinceNameInternal;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing with the same name still creates a new component and raises the replaced event, so
    /// systems reacting to this index will run even when nothing changed.
    /// </summary>
    public void ReplaceProvinceResidentStatic(string newProvinceNameInternal) {
        var index = OverworldComponentsLookup.ProvinceResidentStatic;
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentStatic)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentStatic));
        component.provinceNameInternal = newProvinceNameInternal;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws if the component is absent, like every Remove method here.
    /// </summary>
    public void RemoveProvinceResidentStatic() {
        RemoveComponent(OverworldComponentsLookup.ProvinceResidentStatic);
    }

    /// <summary>
    /// Flag whose presence alone carries the meaning; it uses the same guard, pool pop and fallback
    /// as the other flags, here with provinceSimulationAwakeComponent.
    /// </summary>
    public bool isProvinceSimulationAwake {
        get { return HasComponent(OverworldComponentsLookup.ProvinceSimulationAwake); }
        set {
            if (value != isProvinceSimulationAwake) {
                var index = OverworldComponentsLookup.ProvinceSimulationAwake;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Pop returns the most recently released instance; an empty pool falls back to
                    // the flag field, so no allocation happens here.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceSimulationAwakeComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for the sleep timer component, whose float field is timerLeft.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ProvinceSleepTimer provinceSleepTimer { get { return (PhantomBrigade.Overworld.Components.ProvinceSleepTimer)GetComponent(OverworldComponentsLookup.ProvinceSleepTimer); } }
    public bool hasProvinceSleepTimer { get { return HasComponent(OverworldComponentsLookup.ProvinceSleepTimer); } }

    /// <summary>
    /// Adds the sleep timer with timerLeft set to the argument; negative or zero values are stored
    /// unchanged, because no range check is made here.
    /// </summary>
    public void AddProvinceSleepTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.ProvinceSleepTimer;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSleepTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSleepTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call takes a fresh instance and releases the old one. After an Add that attaches
    /// instance A, a first Replace creates B and pools A, and a second Replace pops A and pools B,
    /// so repeated updates alternate between two instances and do not keep allocating.
    /// </summary>
    public void ReplaceProvinceSleepTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.ProvinceSleepTimer;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSleepTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSleepTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the timer and pools its instance; the getter throws from then on until it is added
    /// again.
    /// </summary>
    public void RemoveProvinceSleepTimer() {
        RemoveComponent(OverworldComponentsLookup.ProvinceSleepTimer);
    }

    /// <summary>
    /// Getter for the component that maps a group name to a set of indexes.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability provinceSpawnAvailability { get { return (PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability)GetComponent(OverworldComponentsLookup.ProvinceSpawnAvailability); } }
    public bool hasProvinceSpawnAvailability { get { return HasComponent(OverworldComponentsLookup.ProvinceSpawnAvailability); } }

    /// <summary>
    /// Assigning newIndexesPerGroup stores the caller's dictionary reference, not a copy. Later
    /// changes the caller makes to that dictionary or its sets are visible through this component
    /// and raise no Entitas event.
    /// </summary>
    public void AddProvinceSpawnAvailability(System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<int>> newIndexesPerGroup) {
        var index = OverworldComponentsLookup.ProvinceSpawnAvailability;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability));
        // Keeping the reference also means two entities given the same dictionary share one
        // mapping.
        component.indexesPerGroup = newIndexesPerGroup;
        AddComponent(index, component);
    }

    /// <summary>
    /// This is the only call in this group that raises the replaced event for an availability
    /// change. Editing the dictionary in place and then calling Replace with the same reference
    /// still produces a new component and notifies watchers.
    /// </summary>
    public void ReplaceProvinceSpawnAvailability(System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<int>> newIndexesPerGroup) {
        var index = OverworldComponentsLookup.ProvinceSpawnAvailability;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability));
        component.indexesPerGroup = newIndexesPerGroup;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaching does not touch the dictionary; the caller's reference stays valid.
    /// </summary>
    public void RemoveProvinceSpawnAvailability() {
        RemoveComponent(OverworldComponentsLookup.ProvinceSpawnAvailability);
    }

    /// <summary>
    /// Getter for ProvinceSpawnOwner; it throws when absent.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ProvinceSpawnOwner provinceSpawnOwner { get { return (PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)GetComponent(OverworldComponentsLookup.ProvinceSpawnOwner); } }
    public bool hasProvinceSpawnOwner { get { return HasComponent(OverworldComponentsLookup.ProvinceSpawnOwner); } }

    /// <summary>
    /// Stores a province name string. ProvinceSpawnOwner has its own lookup index, separate from
    /// ProvinceResidentStatic, so an entity can carry both, each with a different name.
    /// </summary>
    public void AddProvinceSpawnOwner(string newProvinceNameInternal) {
        var index = OverworldComponentsLookup.ProvinceSpawnOwner;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnOwner));
        component.provinceNameInternal = newProvinceNameInternal;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise swaps instances, pools the old one and raises the
    /// replaced event.
    /// </summary>
    public void ReplaceProvinceSpawnOwner(string newProvinceNameInternal) {
        var index = OverworldComponentsLookup.ProvinceSpawnOwner;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnOwner));
        component.provinceNameInternal = newProvinceNameInternal;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws if the entity has no spawn owner.
    /// </summary>
    public void RemoveProvinceSpawnOwner() {
        RemoveComponent(OverworldComponentsLookup.ProvinceSpawnOwner);
    }

    /// <summary>
    /// Presence flag; assigning true or false repeatedly is harmless because of the equality guard
    /// below.
    /// </summary>
    public bool isProvinceTracked {
        get { return HasComponent(OverworldComponentsLookup.ProvinceTracked); }
        set {
            if (value != isProvinceTracked) {
                var index = OverworldComponentsLookup.ProvinceTracked;
                if (value) {
                    // Reuses a pooled instance when one exists, else provinceTrackedComponent; the
                    // choice makes no difference to readers because the flag holds no fields.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceTrackedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Request-style flag: it is set with a plain assignment of true, and clearing it is needed
    /// before the next set can raise another added event.
    /// </summary>
    public bool isProvinceWarCheckRequested {
        get { return HasComponent(OverworldComponentsLookup.ProvinceWarCheckRequested); }
        set {
            if (value != isProvinceWarCheckRequested) {
                var index = OverworldComponentsLookup.ProvinceWarCheckRequested;
                if (value) {
                    // Same pooling fallback, here to provinceWarCheckRequestedComponent.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceWarCheckRequestedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for recapture progress, whose float field is timeRemaining.
    /// </summary>
    public PhantomBrigade.Overworld.Components.RecaptureProgress recaptureProgress { get { return (PhantomBrigade.Overworld.Components.RecaptureProgress)GetComponent(OverworldComponentsLookup.RecaptureProgress); } }
    public bool hasRecaptureProgress { get { return HasComponent(OverworldComponentsLookup.RecaptureProgress); } }

    /// <summary>
    /// Adds the progress component with timeRemaining set to the argument; it throws if it is
    /// already present.
    /// </summary>
    public void AddRecaptureProgress(float newTimeRemaining) {
        var index = OverworldComponentsLookup.RecaptureProgress;
        var component = (PhantomBrigade.Overworld.Components.RecaptureProgress)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureProgress));
        component.timeRemaining = newTimeRemaining;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing, otherwise swaps instances and raises the replaced event.
    /// </summary>
    public void ReplaceRecaptureProgress(float newTimeRemaining) {
        var index = OverworldComponentsLookup.RecaptureProgress;
        var component = (PhantomBrigade.Overworld.Components.RecaptureProgress)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureProgress));
        component.timeRemaining = newTimeRemaining;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component and pools it.
    /// </summary>
    public void RemoveRecaptureProgress() {
        RemoveComponent(OverworldComponentsLookup.RecaptureProgress);
    }

    /// <summary>
    /// Getter for the recapture timer, a separate component from recapture progress with its own
    /// index and a field named timerLeft.
    /// </summary>
    public PhantomBrigade.Overworld.Components.RecaptureTimer recaptureTimer { get { return (PhantomBrigade.Overworld.Components.RecaptureTimer)GetComponent(OverworldComponentsLookup.RecaptureTimer); } }
    public bool hasRecaptureTimer { get { return HasComponent(OverworldComponentsLookup.RecaptureTimer); } }

    /// <summary>
    /// Throws if a recapture timer is already attached; use the Replace method to update it.
    /// </summary>
    public void AddRecaptureTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.RecaptureTimer;
        var component = (PhantomBrigade.Overworld.Components.RecaptureTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the timer if missing; otherwise the new value arrives in a fresh instance and the old
    /// one is pooled.
    /// </summary>
    public void ReplaceRecaptureTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.RecaptureTimer;
        var component = (PhantomBrigade.Overworld.Components.RecaptureTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveRecaptureTimer() {
        RemoveComponent(OverworldComponentsLookup.RecaptureTimer);
    }

    /// <summary>
    /// Presence flag using the recognisableComponent fallback when the pool is empty.
    /// </summary>
    public bool isRecognisable {
        get { return HasComponent(OverworldComponentsLookup.Recognisable); }
        set {
            if (value != isRecognisable) {
                var index = OverworldComponentsLookup.Recognisable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : recognisableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for the RecoveryCooldown component; check hasRecoveryCooldown first.
    /// </summary>
    public PhantomBrigade.Overworld.Components.RecoveryCooldown recoveryCooldown { get { return (PhantomBrigade.Overworld.Components.RecoveryCooldown)GetComponent(OverworldComponentsLookup.RecoveryCooldown); } }
    public bool hasRecoveryCooldown { get { return HasComponent(OverworldComponentsLookup.RecoveryCooldown); } }

    /// <summary>
    /// Writes the argument into the component's f field before attaching; it throws if the
    /// component is already attached.
    /// </summary>
    public void AddRecoveryCooldown(float newF) {
        var index = OverworldComponentsLookup.RecoveryCooldown;
        var component = (PhantomBrigade.Overworld.Components.RecoveryCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecoveryCooldown));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise raises the replaced event even when newF equals the
    /// stored value.
    /// </summary>
    public void ReplaceRecoveryCooldown(float newF) {
        var index = OverworldComponentsLookup.RecoveryCooldown;
        var component = (PhantomBrigade.Overworld.Components.RecoveryCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecoveryCooldown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveRecoveryCooldown() {
        RemoveComponent(OverworldComponentsLookup.RecoveryCooldown);
    }

    /// <summary>
    /// Getter for ReinforcementCooldown, which has its own lookup index and is independent of
    /// RecoveryCooldown.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ReinforcementCooldown reinforcementCooldown { get { return (PhantomBrigade.Overworld.Components.ReinforcementCooldown)GetComponent(OverworldComponentsLookup.ReinforcementCooldown); } }
    public bool hasReinforcementCooldown { get { return HasComponent(OverworldComponentsLookup.ReinforcementCooldown); } }

    /// <summary>
    /// Throws if already present; use the Replace method for updates.
    /// </summary>
    public void AddReinforcementCooldown(float newF) {
        var index = OverworldComponentsLookup.ReinforcementCooldown;
        var component = (PhantomBrigade.Overworld.Components.ReinforcementCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ReinforcementCooldown));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise swaps in a pooled or new instance.
    /// </summary>
    public void ReplaceReinforcementCooldown(float newF) {
        var index = OverworldComponentsLookup.ReinforcementCooldown;
        var component = (PhantomBrigade.Overworld.Components.ReinforcementCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ReinforcementCooldown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveReinforcementCooldown() {
        RemoveComponent(OverworldComponentsLookup.ReinforcementCooldown);
    }

    /// <summary>
    /// Presence flag backed by responseSquadComponent when no pooled instance is available.
    /// </summary>
    public bool isResponseSquad {
        get { return HasComponent(OverworldComponentsLookup.ResponseSquad); }
        set {
            if (value != isResponseSquad) {
                var index = OverworldComponentsLookup.ResponseSquad;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : responseSquadComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Presence flag. It is independent of the ResupplySiteActive data component below, so an
    /// entity can have either one without the other.
    /// </summary>
    public bool isResupplySite {
        get { return HasComponent(OverworldComponentsLookup.ResupplySite); }
        set {
            if (value != isResupplySite) {
                var index = OverworldComponentsLookup.ResupplySite;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : resupplySiteComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for ResupplySiteActive, which holds an int named overworldID.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ResupplySiteActive resupplySiteActive { get { return (PhantomBrigade.Overworld.Components.ResupplySiteActive)GetComponent(OverworldComponentsLookup.ResupplySiteActive); } }
    public bool hasResupplySiteActive { get { return HasComponent(OverworldComponentsLookup.ResupplySiteActive); } }

    /// <summary>
    /// Stores the integer as given; no check that it refers to an existing entity is made here.
    /// </summary>
    public void AddResupplySiteActive(int newOverworldID) {
        var index = OverworldComponentsLookup.ResupplySiteActive;
        var component = (PhantomBrigade.Overworld.Components.ResupplySiteActive)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ResupplySiteActive));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise replaces it and raises the replaced event.
    /// </summary>
    public void ReplaceResupplySiteActive(int newOverworldID) {
        var index = OverworldComponentsLookup.ResupplySiteActive;
        var component = (PhantomBrigade.Overworld.Components.ResupplySiteActive)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ResupplySiteActive));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveResupplySiteActive() {
        RemoveComponent(OverworldComponentsLookup.ResupplySiteActive);
    }

    /// <summary>
    /// Presence flag using the rotateToFacingComponent fallback.
    /// </summary>
    public bool isRotateToFacing {
        get { return HasComponent(OverworldComponentsLookup.RotateToFacing); }
        set {
            if (value != isRotateToFacing) {
                var index = OverworldComponentsLookup.RotateToFacing;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : rotateToFacingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The component type comes from PhantomBrigade.Components, not from the Overworld namespace
    /// the others use, but it is still stored at the index from OverworldComponentsLookup.
    /// </summary>
    public PhantomBrigade.Components.RotationComponent rotation { get { return (PhantomBrigade.Components.RotationComponent)GetComponent(OverworldComponentsLookup.Rotation); } }
    public bool hasRotation { get { return HasComponent(OverworldComponentsLookup.Rotation); } }

    /// <summary>
    /// UnityEngine.Quaternion is a struct, so newQ is copied into q. Later changes to the caller's
    /// variable do not reach the component; call the Replace method to apply a new rotation.
    /// </summary>
    public void AddRotation(UnityEngine.Quaternion newQ) {
        var index = OverworldComponentsLookup.Rotation;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the rotation if missing; otherwise swaps in a fresh instance holding the copied
    /// quaternion and raises the replaced event.
    /// </summary>
    public void ReplaceRotation(UnityEngine.Quaternion newQ) {
        var index = OverworldComponentsLookup.Rotation;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        ReplaceComponent(index, component);
    }

    public void RemoveRotation() {
        RemoveComponent(OverworldComponentsLookup.Rotation);
    }

    /// <summary>
    /// Getter for RotationDampingVelocity, whose field v is a Vector3.
    /// </summary>
    public PhantomBrigade.Overworld.Components.RotationDampingVelocity rotationDampingVelocity { get { return (PhantomBrigade.Overworld.Components.RotationDampingVelocity)GetComponent(OverworldComponentsLookup.RotationDampingVelocity); } }
    public bool hasRotationDampingVelocity { get { return HasComponent(OverworldComponentsLookup.RotationDampingVelocity); } }

    /// <summary>
    /// Vector3 is a struct, so the argument is copied into v.
    /// </summary>
    public void AddRotationDampingVelocity(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.RotationDampingVelocity;
        var component = (PhantomBrigade.Overworld.Components.RotationDampingVelocity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RotationDampingVelocity));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise writes the new velocity into a fresh instance and
    /// pools the old one.
    /// </summary>
    public void ReplaceRotationDampingVelocity(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.RotationDampingVelocity;
        var component = (PhantomBrigade.Overworld.Components.RotationDampingVelocity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RotationDampingVelocity));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveRotationDampingVelocity() {
        RemoveComponent(OverworldComponentsLookup.RotationDampingVelocity);
    }

    /// <summary>
    /// Getter for ScaleComponent, which, like RotationComponent, comes from the
    /// PhantomBrigade.Components namespace.
    /// </summary>
    public PhantomBrigade.Components.ScaleComponent scale { get { return (PhantomBrigade.Components.ScaleComponent)GetComponent(OverworldComponentsLookup.Scale); } }
    public bool hasScale { get { return HasComponent(OverworldComponentsLookup.Scale); } }

    /// <summary>
    /// Copies the Vector3 into v and attaches it; it throws if a scale is already present.
    /// </summary>
    public void AddScale(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.Scale;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the scale if missing; otherwise replaces it and raises the replaced event.
    /// </summary>
    public void ReplaceScale(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.Scale;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveScale() {
        RemoveComponent(OverworldComponentsLookup.Scale);
    }

    /// <summary>
    /// Presence flag using the selectableComponent fallback.
    /// </summary>
    public bool isSelectable {
        get { return HasComponent(OverworldComponentsLookup.Selectable); }
        set {
            if (value != isSelectable) {
                var index = OverworldComponentsLookup.Selectable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : selectableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for SelectedEntity, which holds an int named id.
    /// </summary>
    public PhantomBrigade.Overworld.Components.SelectedEntity selectedEntity { get { return (PhantomBrigade.Overworld.Components.SelectedEntity)GetComponent(OverworldComponentsLookup.SelectedEntity); } }
    public bool hasSelectedEntity { get { return HasComponent(OverworldComponentsLookup.SelectedEntity); } }

    /// <summary>
    /// Stores the id without checking it against any entity.
    /// </summary>
    public void AddSelectedEntity(int newId) {
        var index = OverworldComponentsLookup.SelectedEntity;
        var component = (PhantomBrigade.Overworld.Components.SelectedEntity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SelectedEntity));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise replaces it and raises the replaced event even when
    /// newId is unchanged.
    /// </summary>
    public void ReplaceSelectedEntity(int newId) {
        var index = OverworldComponentsLookup.SelectedEntity;
        var component = (PhantomBrigade.Overworld.Components.SelectedEntity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SelectedEntity));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectedEntity() {
        RemoveComponent(OverworldComponentsLookup.SelectedEntity);
    }

    /// <summary>
    /// Presence flag using the simulateOneFrameComponent fallback. As with every flag here, it
    /// stays attached until it is set to false.
    /// </summary>
    public bool isSimulateOneFrame {
        get { return HasComponent(OverworldComponentsLookup.SimulateOneFrame); }
        set {
            if (value != isSimulateOneFrame) {
                var index = OverworldComponentsLookup.SimulateOneFrame;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : simulateOneFrameComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for SimulationDeltaTime; it throws when absent.
    /// </summary>
    public PhantomBrigade.Overworld.Components.SimulationDeltaTime simulationDeltaTime { get { return (PhantomBrigade.Overworld.Components.SimulationDeltaTime)GetComponent(OverworldComponentsLookup.SimulationDeltaTime); } }
    public bool hasSimulationDeltaTime { get { return HasComponent(OverworldComponentsLookup.SimulationDeltaTime); } }

    /// <summary>
    /// Stores newF in the component's f field; no range check is made.
    /// </summary>
    public void AddSimulationDeltaTime(float newF) {
        var index = OverworldComponentsLookup.SimulationDeltaTime;
        var component = (PhantomBrigade.Overworld.Components.SimulationDeltaTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationDeltaTime));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing. Called repeatedly, it alternates between two pooled instances
    /// as traced for the sleep timer.
    /// </summary>
    public void ReplaceSimulationDeltaTime(float newF) {
        var index = OverworldComponentsLookup.SimulationDeltaTime;
        var component = (PhantomBrigade.Overworld.Components.SimulationDeltaTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationDeltaTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationDeltaTime() {
        RemoveComponent(OverworldComponentsLookup.SimulationDeltaTime);
    }

    /// <summary>
    /// Getter for SimulationLockCountdown; it throws when absent.
    /// </summary>
    public PhantomBrigade.Overworld.Components.SimulationLockCountdown simulationLockCountdown { get { return (PhantomBrigade.Overworld.Components.SimulationLockCountdown)GetComponent(OverworldComponentsLookup.SimulationLockCountdown); } }
    public bool hasSimulationLockCountdown { get { return HasComponent(OverworldComponentsLookup.SimulationLockCountdown); } }

    /// <summary>
    /// Throws if already attached; use the Replace method to change the value.
    /// </summary>
    public void AddSimulationLockCountdown(float newF) {
        var index = OverworldComponentsLookup.SimulationLockCountdown;
        var component = (PhantomBrigade.Overworld.Components.SimulationLockCountdown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationLockCountdown));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise swaps instances and raises the replaced event.
    /// </summary>
    public void ReplaceSimulationLockCountdown(float newF) {
        var index = OverworldComponentsLookup.SimulationLockCountdown;
        var component = (PhantomBrigade.Overworld.Components.SimulationLockCountdown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationLockCountdown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationLockCountdown() {
        RemoveComponent(OverworldComponentsLookup.SimulationLockCountdown);
    }

    /// <summary>
    /// Getter for SimulationTime; check hasSimulationTime first, since Entitas throws on a missing
    /// component.
    /// </summary>
    public PhantomBrigade.Overworld.Components.SimulationTime simulationTime { get { return (PhantomBrigade.Overworld.Components.SimulationTime)GetComponent(OverworldComponentsLookup.SimulationTime); } }
    public bool hasSimulationTime { get { return HasComponent(OverworldComponentsLookup.SimulationTime); } }

    /// <summary>
    /// Attaches the component with f set to the argument.
    /// </summary>
    public void AddSimulationTime(float newF) {
        var index = OverworldComponentsLookup.SimulationTime;
        var component = (PhantomBrigade.Overworld.Components.SimulationTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise each call raises the replaced event, even for an
    /// unchanged value.
    /// </summary>
    public void ReplaceSimulationTime(float newF) {
        var index = OverworldComponentsLookup.SimulationTime;
        var component = (PhantomBrigade.Overworld.Components.SimulationTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationTime() {
        RemoveComponent(OverworldComponentsLookup.SimulationTime);
    }

    /// <summary>
    /// Getter for SimulationTimeScale; it is stored at a different index from
    /// SimulationTimeScaleBackUp, so the two hold separate values.
    /// </summary>
    public PhantomBrigade.Overworld.Components.SimulationTimeScale simulationTimeScale { get { return (PhantomBrigade.Overworld.Components.SimulationTimeScale)GetComponent(OverworldComponentsLookup.SimulationTimeScale); } }
    public bool hasSimulationTimeScale { get { return HasComponent(OverworldComponentsLookup.SimulationTimeScale); } }

    /// <summary>
    /// Throws if the component is already present.
    /// </summary>
    public void AddSimulationTimeScale(float newF) {
        var index = OverworldComponentsLookup.SimulationTimeScale;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScale)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScale));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise writes newF into a fresh instance and pools the
    /// previous one.
    /// </summary>
    public void ReplaceSimulationTimeScale(float newF) {
        var index = OverworldComponentsLookup.SimulationTimeScale;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScale)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScale));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationTimeScale() {
        RemoveComponent(OverworldComponentsLookup.SimulationTimeScale);
    }

    /// <summary>
    /// Getter for SimulationTimeScaleBackUp, a separate component whose float field is also named
    /// f.
    /// </summary>
    public PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp simulationTimeScaleBackUp { get { return (PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp)GetComponent(OverworldComponentsLookup.SimulationTimeScaleBackUp); } }
    public bool hasSimulationTimeScaleBackUp { get { return HasComponent(OverworldComponentsLookup.SimulationTimeScaleBackUp); } }

    /// <summary>
    /// Throws if the component is already present.
    /// </summary>
    public void AddSimulationTimeScaleBackUp(float newF) {
        var index = OverworldComponentsLookup.SimulationTimeScaleBackUp;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing; otherwise replaces it and raises the replaced event.
    /// </summary>
    public void ReplaceSimulationTimeScaleBackUp(float newF) {
        var index = OverworldComponentsLookup.SimulationTimeScaleBackUp;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component and pools its instance.
    /// </summary>
    public void RemoveSimulationTimeScaleBackUp() {
        RemoveComponent(OverworldComponentsLookup.SimulationTimeScaleBackUp);
    }

    /// <summary>
    /// Read-only cast of the StateMachineMessages component at its lookup index; Entitas throws
    /// when it is absent, so check hasStateMachineMessages first.
    /// </summary>
    public PhantomBrigade.Overworld.Components.StateMachineMessages stateMachineMessages { get { return (PhantomBrigade.Overworld.Components.StateMachineMessages)GetComponent(OverworldComponentsLookup.StateMachineMessages); } }
    public bool hasStateMachineMessages { get { return HasComponent(OverworldComponentsLookup.StateMachineMessages); } }

}
