/*
 * Gives overworld entities typed access to a run of Entitas components: event bookkeeping, timers,
 * facing, flags, interaction state and movement speed. Valued components share one path:
 * CreateComponent supplies an instance from the per-index pool or a new one, the new values are
 * written into it, and AddComponent or ReplaceComponent attaches it under the index from
 * OverworldComponentsLookup. Flag components carry no data, so a bool property adds or removes
 * them. The has-properties let callers guard the getters, and Add and Remove expect the component
 * to be absent or present respectively.
 */
using PhantomBrigade.Overworld.Components;

public sealed partial class OverworldEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IFacingEntity, IHiddenEntity, IIdEntity, INameInternalEntity, IPositionEntity, IRotationEntity, IScaleEntity, ITransformLinkEntity {
    /// <summary>
    /// Writes the list reference into the component rather than a copy, so later changes the caller
    /// makes to newRecords show through the entity. ReplaceComponent attaches the component even if
    /// none is present yet.
    /// </summary>
    public void ReplaceEventHistory(System.Collections.Generic.List<PhantomBrigade.Overworld.Components.EventHistory.Record> newRecords) {
        var index = OverworldComponentsLookup.EventHistory;
        var component = (EventHistory)CreateComponent(index, typeof(EventHistory));
        component.records = newRecords;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas throws if the entity has no EventHistory component, so callers that are unsure
    /// should check first.
    /// </summary>
    public void RemoveEventHistory() {
        RemoveComponent(OverworldComponentsLookup.EventHistory);
    }

    /// <summary>
    /// Entitas GetComponent throws on an absent index, so check hasEventInProgressActorPilots
    /// before reading this.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgressActorPilots eventInProgressActorPilots { get { return (PhantomBrigade.Overworld.Components.EventInProgressActorPilots)GetComponent(OverworldComponentsLookup.EventInProgressActorPilots); } }
    public bool hasEventInProgressActorPilots { get { return HasComponent(OverworldComponentsLookup.EventInProgressActorPilots); } }

    /// <summary>
    /// AddComponent throws if the component is already present, so use the Replace form when the
    /// entity may already carry it. The field is set before attaching so listeners notified by
    /// AddComponent never see a pooled instance with stale persistentIDs.
    /// </summary>
    public void AddEventInProgressActorPilots(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressActorPilots;
        var component = (EventInProgressActorPilots)CreateComponent(index, typeof(EventInProgressActorPilots));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// ReplaceComponent either attaches the new instance or swaps it in for the current one, which
    /// goes back to the pool. The dictionary is shared by reference, not copied.
    /// </summary>
    public void ReplaceEventInProgressActorPilots(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressActorPilots;
        var component = (EventInProgressActorPilots)CreateComponent(index, typeof(EventInProgressActorPilots));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws in Entitas when the component is absent, unlike the flag setters below, which check
    /// before removing.
    /// </summary>
    public void RemoveEventInProgressActorPilots() {
        RemoveComponent(OverworldComponentsLookup.EventInProgressActorPilots);
    }

    /// <summary>
    /// Reads the unit-side dictionary, which has the same string-to-int shape as the pilot and
    /// world variants but sits under its own lookup index.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgressActorUnits eventInProgressActorUnits { get { return (PhantomBrigade.Overworld.Components.EventInProgressActorUnits)GetComponent(OverworldComponentsLookup.EventInProgressActorUnits); } }
    public bool hasEventInProgressActorUnits { get { return HasComponent(OverworldComponentsLookup.EventInProgressActorUnits); } }

    /// <summary>
    /// Same add path as the pilot variant: pooled or new instance, field written, then attached. A
    /// second call without a Remove in between throws.
    /// </summary>
    public void AddEventInProgressActorUnits(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressActorUnits;
        var component = (EventInProgressActorUnits)CreateComponent(index, typeof(EventInProgressActorUnits));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Safe to call whether or not the component is present; the previous instance, if any, is
    /// handed back to the component pool by Entitas.
    /// </summary>
    public void ReplaceEventInProgressActorUnits(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressActorUnits;
        var component = (EventInProgressActorUnits)CreateComponent(index, typeof(EventInProgressActorUnits));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removal returns the instance to the pool. The dictionary it held stays reachable from any
    /// caller that kept the reference.
    /// </summary>
    public void RemoveEventInProgressActorUnits() {
        RemoveComponent(OverworldComponentsLookup.EventInProgressActorUnits);
    }

    /// <summary>
    /// The getter casts the stored IComponent to EventInProgressActorWorld, so the index and type
    /// must stay in step in OverworldComponentsLookup.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgressActorWorld eventInProgressActorWorld { get { return (PhantomBrigade.Overworld.Components.EventInProgressActorWorld)GetComponent(OverworldComponentsLookup.EventInProgressActorWorld); } }
    public bool hasEventInProgressActorWorld { get { return HasComponent(OverworldComponentsLookup.EventInProgressActorWorld); } }

    /// <summary>
    /// Throws on a duplicate add. Setting persistentIDs first keeps reactive systems from reading
    /// an empty or reused map.
    /// </summary>
    public void AddEventInProgressActorWorld(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressActorWorld;
        var component = (EventInProgressActorWorld)CreateComponent(index, typeof(EventInProgressActorWorld));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use this form for repeat writes. Passing the same dictionary again still builds a fresh
    /// pooled component around it.
    /// </summary>
    public void ReplaceEventInProgressActorWorld(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressActorWorld;
        var component = (EventInProgressActorWorld)CreateComponent(index, typeof(EventInProgressActorWorld));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgressActorWorld() {
        RemoveComponent(OverworldComponentsLookup.EventInProgressActorWorld);
    }

    /// <summary>
    /// The has-property guards this getter. The component holds three values that the Add and
    /// Replace methods always set together.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgress eventInProgress { get { return (PhantomBrigade.Overworld.Components.EventInProgress)GetComponent(OverworldComponentsLookup.EventInProgress); } }
    public bool hasEventInProgress { get { return HasComponent(OverworldComponentsLookup.EventInProgress); } }

    /// <summary>
    /// All three fields are written before AddComponent, because a pooled instance may still carry
    /// key, step and target from an earlier event. A second add without Remove throws.
    /// </summary>
    public void AddEventInProgress(string newKey, string newStep, int newTargetOverworldID) {
        var index = OverworldComponentsLookup.EventInProgress;
        var component = (EventInProgress)CreateComponent(index, typeof(EventInProgress));
        component.key = newKey;
        component.step = newStep;
        component.targetOverworldID = newTargetOverworldID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites key, step and targetOverworldID in one call. To change only the step, pass the
    /// current key and target again from eventInProgress.
    /// </summary>
    public void ReplaceEventInProgress(string newKey, string newStep, int newTargetOverworldID) {
        var index = OverworldComponentsLookup.EventInProgress;
        var component = (EventInProgress)CreateComponent(index, typeof(EventInProgress));
        component.key = newKey;
        component.step = newStep;
        component.targetOverworldID = newTargetOverworldID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws if no event is in progress. The companion EventInProgress* components are separate
    /// indices and are not removed by this call.
    /// </summary>
    public void RemoveEventInProgress() {
        RemoveComponent(OverworldComponentsLookup.EventInProgress);
    }

    /// <summary>
    /// Unlike the string-keyed actor maps, this one is keyed and valued by int.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup eventInProgressPersistentLookup { get { return (PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup)GetComponent(OverworldComponentsLookup.EventInProgressPersistentLookup); } }
    public bool hasEventInProgressPersistentLookup { get { return HasComponent(OverworldComponentsLookup.EventInProgressPersistentLookup); } }

    /// <summary>
    /// Stores the int-to-int dictionary by reference. AddComponent throws if the entity already has
    /// this lookup.
    /// </summary>
    public void AddEventInProgressPersistentLookup(System.Collections.Generic.Dictionary<int, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressPersistentLookup;
        var component = (EventInProgressPersistentLookup)CreateComponent(index, typeof(EventInProgressPersistentLookup));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component when absent or replaces the current one, so it suits code that rebuilds
    /// the lookup on each step.
    /// </summary>
    public void ReplaceEventInProgressPersistentLookup(System.Collections.Generic.Dictionary<int, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressPersistentLookup;
        var component = (EventInProgressPersistentLookup)CreateComponent(index, typeof(EventInProgressPersistentLookup));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent. Other holders of the dictionary can still mutate it after removal.
    /// </summary>
    public void RemoveEventInProgressPersistentLookup() {
        RemoveComponent(OverworldComponentsLookup.EventInProgressPersistentLookup);
    }

    /// <summary>
    /// Same string-to-int shape as the actor maps, under its own index, so spawns can be set or
    /// cleared independently.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgressSpawns eventInProgressSpawns { get { return (PhantomBrigade.Overworld.Components.EventInProgressSpawns)GetComponent(OverworldComponentsLookup.EventInProgressSpawns); } }
    public bool hasEventInProgressSpawns { get { return HasComponent(OverworldComponentsLookup.EventInProgressSpawns); } }

    /// <summary>
    /// Throws on a duplicate add. The field is assigned before attachment so observers see the
    /// final map.
    /// </summary>
    public void AddEventInProgressSpawns(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressSpawns;
        var component = (EventInProgressSpawns)CreateComponent(index, typeof(EventInProgressSpawns));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces or adds. The old component returns to the pool while the caller's dictionary
    /// reference lives on in the new one.
    /// </summary>
    public void ReplaceEventInProgressSpawns(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = OverworldComponentsLookup.EventInProgressSpawns;
        var component = (EventInProgressSpawns)CreateComponent(index, typeof(EventInProgressSpawns));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws if the entity carries no spawns component.
    /// </summary>
    public void RemoveEventInProgressSpawns() {
        RemoveComponent(OverworldComponentsLookup.EventInProgressSpawns);
    }

    /// <summary>
    /// Keys are held in a List, so duplicates and order are kept as the caller supplies them; the
    /// completed and entered sets below use HashSet instead.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventsAvailable eventsAvailable { get { return (PhantomBrigade.Overworld.Components.EventsAvailable)GetComponent(OverworldComponentsLookup.EventsAvailable); } }
    public bool hasEventsAvailable { get { return HasComponent(OverworldComponentsLookup.EventsAvailable); } }

    /// <summary>
    /// AddComponent throws if EventsAvailable is already attached. The list is stored by reference.
    /// </summary>
    public void AddEventsAvailable(System.Collections.Generic.List<string> newKeys) {
        var index = OverworldComponentsLookup.EventsAvailable;
        var component = (EventsAvailable)CreateComponent(index, typeof(EventsAvailable));
        component.keys = newKeys;
        AddComponent(index, component);
    }

    /// <summary>
    /// To append a key, a caller can mutate eventsAvailable.keys directly, but that raises no
    /// Entitas event; calling this method does.
    /// </summary>
    public void ReplaceEventsAvailable(System.Collections.Generic.List<string> newKeys) {
        var index = OverworldComponentsLookup.EventsAvailable;
        var component = (EventsAvailable)CreateComponent(index, typeof(EventsAvailable));
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveEventsAvailable() {
        RemoveComponent(OverworldComponentsLookup.EventsAvailable);
    }

    /// <summary>
    /// Backed by a HashSet, so adding the same key twice leaves one entry and membership checks do
    /// not scan.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventsCompleted eventsCompleted { get { return (PhantomBrigade.Overworld.Components.EventsCompleted)GetComponent(OverworldComponentsLookup.EventsCompleted); } }
    public bool hasEventsCompleted { get { return HasComponent(OverworldComponentsLookup.EventsCompleted); } }

    /// <summary>
    /// Stores the set by reference and throws if the component already exists.
    /// </summary>
    public void AddEventsCompleted(System.Collections.Generic.HashSet<string> newKeys) {
        var index = OverworldComponentsLookup.EventsCompleted;
        var component = (EventsCompleted)CreateComponent(index, typeof(EventsCompleted));
        component.keys = newKeys;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces. Mutating the existing set in place would not notify listeners, which this
    /// call does.
    /// </summary>
    public void ReplaceEventsCompleted(System.Collections.Generic.HashSet<string> newKeys) {
        var index = OverworldComponentsLookup.EventsCompleted;
        var component = (EventsCompleted)CreateComponent(index, typeof(EventsCompleted));
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveEventsCompleted() {
        RemoveComponent(OverworldComponentsLookup.EventsCompleted);
    }

    /// <summary>
    /// Same HashSet shape as eventsCompleted, under a separate index, so the two sets are tracked
    /// independently.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventsEntered eventsEntered { get { return (PhantomBrigade.Overworld.Components.EventsEntered)GetComponent(OverworldComponentsLookup.EventsEntered); } }
    public bool hasEventsEntered { get { return HasComponent(OverworldComponentsLookup.EventsEntered); } }

    /// <summary>
    /// Throws on a duplicate add. The set is not copied.
    /// </summary>
    public void AddEventsEntered(System.Collections.Generic.HashSet<string> newKeys) {
        var index = OverworldComponentsLookup.EventsEntered;
        var component = (EventsEntered)CreateComponent(index, typeof(EventsEntered));
        component.keys = newKeys;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the set reference and raises the replace notification.
    /// </summary>
    public void ReplaceEventsEntered(System.Collections.Generic.HashSet<string> newKeys) {
        var index = OverworldComponentsLookup.EventsEntered;
        var component = (EventsEntered)CreateComponent(index, typeof(EventsEntered));
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveEventsEntered() {
        RemoveComponent(OverworldComponentsLookup.EventsEntered);
    }

    /// <summary>
    /// Holds two floats written together. The shown code does not combine them, so how expiry is
    /// computed is up to the reader of this component.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ExpirationTimer expirationTimer { get { return (PhantomBrigade.Overworld.Components.ExpirationTimer)GetComponent(OverworldComponentsLookup.ExpirationTimer); } }
    public bool hasExpirationTimer { get { return HasComponent(OverworldComponentsLookup.ExpirationTimer); } }

    /// <summary>
    /// Both fields are set before attaching, so a pooled timer never shows its old start with a new
    /// duration. Adding twice throws.
    /// </summary>
    public void AddExpirationTimer(float newStartTime, float newDuration) {
        var index = OverworldComponentsLookup.ExpirationTimer;
        var component = (ExpirationTimer)CreateComponent(index, typeof(ExpirationTimer));
        component.startTime = newStartTime;
        component.duration = newDuration;
        AddComponent(index, component);
    }

    /// <summary>
    /// Restarting a timer means passing a new start time. Passing only a new duration keeps nothing
    /// from the old component, so the caller must resend startTime.
    /// </summary>
    public void ReplaceExpirationTimer(float newStartTime, float newDuration) {
        var index = OverworldComponentsLookup.ExpirationTimer;
        var component = (ExpirationTimer)CreateComponent(index, typeof(ExpirationTimer));
        component.startTime = newStartTime;
        component.duration = newDuration;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveExpirationTimer() {
        RemoveComponent(OverworldComponentsLookup.ExpirationTimer);
    }

    /// <summary>
    /// Uses the shared PhantomBrigade.Components.FacingComponent type, fully qualified here because
    /// it lives outside the Overworld components namespace.
    /// </summary>
    public PhantomBrigade.Components.FacingComponent facing { get { return (PhantomBrigade.Components.FacingComponent)GetComponent(OverworldComponentsLookup.Facing); } }
    public bool hasFacing { get { return HasComponent(OverworldComponentsLookup.Facing); } }

    /// <summary>
    /// The vector is a struct, so the component holds its own copy. Adding when a facing already
    /// exists throws.
    /// </summary>
    public void AddFacing(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.Facing;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces. Changing a field on the returned facing component in place would skip the
    /// replace notification.
    /// </summary>
    public void ReplaceFacing(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.Facing;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveFacing() {
        RemoveComponent(OverworldComponentsLookup.Facing);
    }

    /// <summary>
    /// Flag component: presence is the value. The setter compares with the current state first, so
    /// setting true twice adds once, and setting false on an entity without the flag does nothing
    /// instead of making RemoveComponent throw.
    /// </summary>
    public bool isGeneratedSite {
        get { return HasComponent(OverworldComponentsLookup.GeneratedSite); }
        set {
            if (value != isGeneratedSite) {
                var index = OverworldComponentsLookup.GeneratedSite;
                if (value) {
                    // Reuses a pooled instance when one exists, for example popping one from a
                    // pool of 2 leaves 1. Only an empty pool falls back to generatedSiteComponent.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : generatedSiteComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a single string field set through the methods below.
    /// </summary>
    public PhantomBrigade.Overworld.Components.GraphLoadRequest graphLoadRequest { get { return (PhantomBrigade.Overworld.Components.GraphLoadRequest)GetComponent(OverworldComponentsLookup.GraphLoadRequest); } }
    public bool hasGraphLoadRequest { get { return HasComponent(OverworldComponentsLookup.GraphLoadRequest); } }

    /// <summary>
    /// Throws if a load request is already attached. Repeat requests should go through Replace.
    /// </summary>
    public void AddGraphLoadRequest(string newS) {
        var index = OverworldComponentsLookup.GraphLoadRequest;
        var component = (GraphLoadRequest)CreateComponent(index, typeof(GraphLoadRequest));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces, so a second request overwrites the string of the first.
    /// </summary>
    public void ReplaceGraphLoadRequest(string newS) {
        var index = OverworldComponentsLookup.GraphLoadRequest;
        var component = (GraphLoadRequest)CreateComponent(index, typeof(GraphLoadRequest));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveGraphLoadRequest() {
        RemoveComponent(OverworldComponentsLookup.GraphLoadRequest);
    }

    /// <summary>
    /// Backs IHiddenEntity. Like the other flags, the equality guard makes repeated sets no-ops and
    /// avoids Entitas throwing on a double add or remove.
    /// </summary>
    public bool isHidden {
        get { return HasComponent(OverworldComponentsLookup.Hidden); }
        set {
            if (value != isHidden) {
                var index = OverworldComponentsLookup.Hidden;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // The pool holds instances released by earlier removals. When it is empty,
                    // hiddenComponent is attached instead.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : hiddenComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a single int field.
    /// </summary>
    public PhantomBrigade.Overworld.Components.Hope hope { get { return (PhantomBrigade.Overworld.Components.Hope)GetComponent(OverworldComponentsLookup.Hope); } }
    public bool hasHope { get { return HasComponent(OverworldComponentsLookup.Hope); } }

    /// <summary>
    /// Throws on a duplicate add. Later changes go through ReplaceHope.
    /// </summary>
    public void AddHope(int newI) {
        var index = OverworldComponentsLookup.Hope;
        var component = (Hope)CreateComponent(index, typeof(Hope));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if missing, otherwise swaps it and pools the previous instance.
    /// </summary>
    public void ReplaceHope(int newI) {
        var index = OverworldComponentsLookup.Hope;
        var component = (Hope)CreateComponent(index, typeof(Hope));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveHope() {
        RemoveComponent(OverworldComponentsLookup.Hope);
    }

    /// <summary>
    /// Stores an int id, not an entity reference, so the reader must resolve it against the
    /// matching context.
    /// </summary>
    public PhantomBrigade.Overworld.Components.HoveredEntity hoveredEntity { get { return (PhantomBrigade.Overworld.Components.HoveredEntity)GetComponent(OverworldComponentsLookup.HoveredEntity); } }
    public bool hasHoveredEntity { get { return HasComponent(OverworldComponentsLookup.HoveredEntity); } }

    /// <summary>
    /// Throws if a hovered id is already set. Use Replace when hover moves between entities.
    /// </summary>
    public void AddHoveredEntity(int newId) {
        var index = OverworldComponentsLookup.HoveredEntity;
        var component = (HoveredEntity)CreateComponent(index, typeof(HoveredEntity));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces, which suits per-frame hover updates.
    /// </summary>
    public void ReplaceHoveredEntity(int newId) {
        var index = OverworldComponentsLookup.HoveredEntity;
        var component = (HoveredEntity)CreateComponent(index, typeof(HoveredEntity));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent, so guard it with hasHoveredEntity when clearing hover.
    /// </summary>
    public void RemoveHoveredEntity() {
        RemoveComponent(OverworldComponentsLookup.HoveredEntity);
    }

    /// <summary>
    /// Backs IIdEntity using the shared PhantomBrigade.Components.Id type.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(OverworldComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(OverworldComponentsLookup.Id); } }

    /// <summary>
    /// Throws if the entity already has an id.
    /// </summary>
    public void AddId(int newId) {
        var index = OverworldComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces. Any index keyed on this component sees the replace notification.
    /// </summary>
    public void ReplaceId(int newId) {
        var index = OverworldComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveId() {
        RemoveComponent(OverworldComponentsLookup.Id);
    }

    /// <summary>
    /// Flag toggled by assignment. Because of the equality check, setting it true each frame while
    /// in range attaches the component only on the first frame.
    /// </summary>
    public bool isInPlayerInteractionRange {
        get { return HasComponent(OverworldComponentsLookup.InPlayerInteractionRange); }
        set {
            if (value != isInPlayerInteractionRange) {
                var index = OverworldComponentsLookup.InPlayerInteractionRange;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : inPlayerInteractionRangeComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Same guarded flag pattern as interaction range, on its own index, so vision and interaction
    /// range are set independently.
    /// </summary>
    public bool isInPlayerVisionRange {
        get { return HasComponent(OverworldComponentsLookup.InPlayerVisionRange); }
        set {
            if (value != isInPlayerVisionRange) {
                var index = OverworldComponentsLookup.InPlayerVisionRange;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : inPlayerVisionRangeComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Guarded flag. Assigning false when the flag is absent leaves the entity untouched.
    /// </summary>
    public bool isInSecondaryInteraction {
        get { return HasComponent(OverworldComponentsLookup.InSecondaryInteraction); }
        set {
            if (value != isInSecondaryInteraction) {
                var index = OverworldComponentsLookup.InSecondaryInteraction;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : inSecondaryInteractionComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Guarded flag. The pooled instance is preferred, and intelLockedComponent is used only when
    /// the pool is empty.
    /// </summary>
    public bool isIntelLocked {
        get { return HasComponent(OverworldComponentsLookup.IntelLocked); }
        set {
            if (value != isIntelLocked) {
                var index = OverworldComponentsLookup.IntelLocked;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : intelLockedComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Guarded flag. Add and remove happen only on a real change of state, so events fire once per
    /// transition.
    /// </summary>
    public bool isInteractable {
        get { return HasComponent(OverworldComponentsLookup.Interactable); }
        set {
            if (value != isInteractable) {
                var index = OverworldComponentsLookup.Interactable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : interactableComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Guarded flag, so repeated true or false assignments raise no component events.
    /// </summary>
    public bool isInteractingCurrently {
        get { return HasComponent(OverworldComponentsLookup.InteractingCurrently); }
        set {
            if (value != isInteractingCurrently) {
                var index = OverworldComponentsLookup.InteractingCurrently;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : interactingCurrentlyComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a single float field.
    /// </summary>
    public PhantomBrigade.Overworld.Components.InteractionCooldown interactionCooldown { get { return (PhantomBrigade.Overworld.Components.InteractionCooldown)GetComponent(OverworldComponentsLookup.InteractionCooldown); } }
    public bool hasInteractionCooldown { get { return HasComponent(OverworldComponentsLookup.InteractionCooldown); } }

    /// <summary>
    /// Throws if a cooldown is already attached. Use Replace to extend or reset it.
    /// </summary>
    public void AddInteractionCooldown(float newF) {
        var index = OverworldComponentsLookup.InteractionCooldown;
        var component = (InteractionCooldown)CreateComponent(index, typeof(InteractionCooldown));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces, so it can be called each tick to update the value.
    /// </summary>
    public void ReplaceInteractionCooldown(float newF) {
        var index = OverworldComponentsLookup.InteractionCooldown;
        var component = (InteractionCooldown)CreateComponent(index, typeof(InteractionCooldown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveInteractionCooldown() {
        RemoveComponent(OverworldComponentsLookup.InteractionCooldown);
    }

    /// <summary>
    /// Guarded flag. The pool is checked before interactionEventLockComponent is used.
    /// </summary>
    public bool isInteractionEventLock {
        get { return HasComponent(OverworldComponentsLookup.InteractionEventLock); }
        set {
            if (value != isInteractionEventLock) {
                var index = OverworldComponentsLookup.InteractionEventLock;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : interactionEventLockComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a position with a float time, both written together by the methods below.
    /// </summary>
    public PhantomBrigade.Overworld.Components.LastKnownPlayerLocation lastKnownPlayerLocation { get { return (PhantomBrigade.Overworld.Components.LastKnownPlayerLocation)GetComponent(OverworldComponentsLookup.LastKnownPlayerLocation); } }
    public bool hasLastKnownPlayerLocation { get { return HasComponent(OverworldComponentsLookup.LastKnownPlayerLocation); } }

    /// <summary>
    /// The vector is copied by value. Both fields are set before AddComponent, which throws if the
    /// component is already present.
    /// </summary>
    public void AddLastKnownPlayerLocation(UnityEngine.Vector3 newV, float newTime) {
        var index = OverworldComponentsLookup.LastKnownPlayerLocation;
        var component = (LastKnownPlayerLocation)CreateComponent(index, typeof(LastKnownPlayerLocation));
        component.v = newV;
        component.time = newTime;
        AddComponent(index, component);
    }

    /// <summary>
    /// Updating only the position still needs the old time passed back in, since the fresh
    /// component starts from pooled or default values.
    /// </summary>
    public void ReplaceLastKnownPlayerLocation(UnityEngine.Vector3 newV, float newTime) {
        var index = OverworldComponentsLookup.LastKnownPlayerLocation;
        var component = (LastKnownPlayerLocation)CreateComponent(index, typeof(LastKnownPlayerLocation));
        component.v = newV;
        component.time = newTime;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveLastKnownPlayerLocation() {
        RemoveComponent(OverworldComponentsLookup.LastKnownPlayerLocation);
    }

    /// <summary>
    /// Guarded flag. Clearing it when absent is a no-op instead of an exception.
    /// </summary>
    public bool isMovable {
        get { return HasComponent(OverworldComponentsLookup.Movable); }
        set {
            if (value != isMovable) {
                var index = OverworldComponentsLookup.Movable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : movableComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Guarded flag. Setting it true while a request is pending adds nothing, so a second request
    /// merges into the first until the flag is cleared.
    /// </summary>
    public bool isMovementAttemptRequest {
        get { return HasComponent(OverworldComponentsLookup.MovementAttemptRequest); }
        set {
            if (value != isMovementAttemptRequest) {
                var index = OverworldComponentsLookup.MovementAttemptRequest;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : movementAttemptRequestComponent
                    ;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a single float field, kept on a separate index from the limit below.
    /// </summary>
    public PhantomBrigade.Overworld.Components.MovementSpeedCurrent movementSpeedCurrent { get { return (PhantomBrigade.Overworld.Components.MovementSpeedCurrent)GetComponent(OverworldComponentsLookup.MovementSpeedCurrent); } }
    public bool hasMovementSpeedCurrent { get { return HasComponent(OverworldComponentsLookup.MovementSpeedCurrent); } }

    /// <summary>
    /// Throws if a current speed is already attached.
    /// </summary>
    public void AddMovementSpeedCurrent(float newF) {
        var index = OverworldComponentsLookup.MovementSpeedCurrent;
        var component = (MovementSpeedCurrent)CreateComponent(index, typeof(MovementSpeedCurrent));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces. Nothing here clamps the value to movementSpeedLimit, so callers must apply
    /// any limit themselves.
    /// </summary>
    public void ReplaceMovementSpeedCurrent(float newF) {
        var index = OverworldComponentsLookup.MovementSpeedCurrent;
        var component = (MovementSpeedCurrent)CreateComponent(index, typeof(MovementSpeedCurrent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent.
    /// </summary>
    public void RemoveMovementSpeedCurrent() {
        RemoveComponent(OverworldComponentsLookup.MovementSpeedCurrent);
    }

    /// <summary>
    /// Holds a single float field. No code shown here compares it with the current speed.
    /// </summary>
    public PhantomBrigade.Overworld.Components.MovementSpeedLimit movementSpeedLimit { get { return (PhantomBrigade.Overworld.Components.MovementSpeedLimit)GetComponent(OverworldComponentsLookup.MovementSpeedLimit); } }
    public bool hasMovementSpeedLimit { get { return HasComponent(OverworldComponentsLookup.MovementSpeedLimit); } }

    /// <summary>
    /// Throws on a duplicate add. Later changes go through ReplaceMovementSpeedLimit.
    /// </summary>
    public void AddMovementSpeedLimit(float newF) {
        var index = OverworldComponentsLookup.MovementSpeedLimit;
        var component = (MovementSpeedLimit)CreateComponent(index, typeof(MovementSpeedLimit));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or replaces, pooling the previous instance.
    /// </summary>
    public void ReplaceMovementSpeedLimit(float newF) {
        var index = OverworldComponentsLookup.MovementSpeedLimit;
        var component = (MovementSpeedLimit)CreateComponent(index, typeof(MovementSpeedLimit));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when absent. Removing the limit leaves movementSpeedCurrent as it is.
    /// </summary>
    public void RemoveMovementSpeedLimit() {
        RemoveComponent(OverworldComponentsLookup.MovementSpeedLimit);
    }
}
