using PhantomBrigade.Overworld.Components;

public sealed partial class OverworldEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IFacingEntity, IHiddenEntity, IIdEntity, INameInternalEntity, IPositionEntity, IRotationEntity, IScaleEntity, ITransformLinkEntity {
    public void ReplaceEventHistory(System.Collections.Generic.List<PhantomBrigade.Overworld.Components.EventHistory.Record> newRecords) {
        var index = 68;
        // CreateComponent may hand back a pooled instance that still holds an earlier entity's
        // values, so every field has to be assigned before the component is attached.
        var component = (EventHistory)CreateComponent(index, typeof(EventHistory));
        // The list is stored by reference, not copied. Later edits by the caller change this
        // entity's history without raising any replace event.
        component.records = newRecords;
        // Replace works whether or not the component is present. It adds the component when absent
        // and swaps it otherwise, and groups observing index 68 are notified either way.
        ReplaceComponent(index, component);
    }

    public void RemoveEventHistory() {
        // In Entitas, removing a component the entity does not have throws, so check
        // hasEventHistory first when the state is uncertain.
        RemoveComponent(68);
    }

    /// <summary>
    /// Every accessor for this component must use index 70. Changing the number in one place only
    /// would make reads and writes target different components.
    /// </summary>
    public PhantomBrigade.Overworld.Components.EventInProgressActorPilots eventInProgressActorPilots { get { return (PhantomBrigade.Overworld.Components.EventInProgressActorPilots)GetComponent(70); } }
    public bool hasEventInProgressActorPilots { get { return HasComponent(70); } }

    /// <summary>
    /// Add throws in Entitas if the component is already present. Use Replace when the entity may
    /// already track pilots for an event.
    /// </summary>
    public void AddEventInProgressActorPilots(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 70;
        var component = (EventInProgressActorPilots)CreateComponent(index, typeof(EventInProgressActorPilots));
        // The dictionary is attached as given. The actor, unit, world and spawn components each
        // keep their own reference, so passing one dictionary to several of them makes them share
        // it.
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    public void ReplaceEventInProgressActorPilots(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 70;
        var component = (EventInProgressActorPilots)CreateComponent(index, typeof(EventInProgressActorPilots));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgressActorPilots() {
        RemoveComponent(70);
    }

    public PhantomBrigade.Overworld.Components.EventInProgressActorUnits eventInProgressActorUnits { get { return (PhantomBrigade.Overworld.Components.EventInProgressActorUnits)GetComponent(71); } }
    public bool hasEventInProgressActorUnits { get { return HasComponent(71); } }

    public void AddEventInProgressActorUnits(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 71;
        var component = (EventInProgressActorUnits)CreateComponent(index, typeof(EventInProgressActorUnits));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    public void ReplaceEventInProgressActorUnits(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 71;
        var component = (EventInProgressActorUnits)CreateComponent(index, typeof(EventInProgressActorUnits));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgressActorUnits() {
        RemoveComponent(71);
    }

    public PhantomBrigade.Overworld.Components.EventInProgressActorWorld eventInProgressActorWorld { get { return (PhantomBrigade.Overworld.Components.EventInProgressActorWorld)GetComponent(72); } }
    public bool hasEventInProgressActorWorld { get { return HasComponent(72); } }

    public void AddEventInProgressActorWorld(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 72;
        var component = (EventInProgressActorWorld)CreateComponent(index, typeof(EventInProgressActorWorld));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    public void ReplaceEventInProgressActorWorld(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 72;
        var component = (EventInProgressActorWorld)CreateComponent(index, typeof(EventInProgressActorWorld));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgressActorWorld() {
        RemoveComponent(72);
    }

    public PhantomBrigade.Overworld.Components.EventInProgress eventInProgress { get { return (PhantomBrigade.Overworld.Components.EventInProgress)GetComponent(69); } }
    public bool hasEventInProgress { get { return HasComponent(69); } }

    /// <summary>
    /// The key, step and target id are always set together. A partial update still needs all three
    /// values, taken from eventInProgress.
    /// </summary>
    public void AddEventInProgress(string newKey, string newStep, int newTargetOverworldID) {
        var index = 69;
        var component = (EventInProgress)CreateComponent(index, typeof(EventInProgress));
        component.key = newKey;
        component.step = newStep;
        // The target is an overworld id rather than an entity reference, so the target can be
        // destroyed while this value stays in place.
        component.targetOverworldID = newTargetOverworldID;
        AddComponent(index, component);
    }

    public void ReplaceEventInProgress(string newKey, string newStep, int newTargetOverworldID) {
        var index = 69;
        var component = (EventInProgress)CreateComponent(index, typeof(EventInProgress));
        component.key = newKey;
        component.step = newStep;
        component.targetOverworldID = newTargetOverworldID;
        // Replacing with a new step fires a replace event. Reactive systems see each step change
        // even when the key stays the same.
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgress() {
        RemoveComponent(69);
    }

    public PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup eventInProgressPersistentLookup { get { return (PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup)GetComponent(73); } }
    public bool hasEventInProgressPersistentLookup { get { return HasComponent(73); } }

    /// <summary>
    /// Unlike the other event lookups, this one maps int to int, so it is keyed by id rather than
    /// by string name.
    /// </summary>
    public void AddEventInProgressPersistentLookup(System.Collections.Generic.Dictionary<int, int> newPersistentIDs) {
        var index = 73;
        var component = (EventInProgressPersistentLookup)CreateComponent(index, typeof(EventInProgressPersistentLookup));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    public void ReplaceEventInProgressPersistentLookup(System.Collections.Generic.Dictionary<int, int> newPersistentIDs) {
        var index = 73;
        var component = (EventInProgressPersistentLookup)CreateComponent(index, typeof(EventInProgressPersistentLookup));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgressPersistentLookup() {
        RemoveComponent(73);
    }

    public PhantomBrigade.Overworld.Components.EventInProgressSpawns eventInProgressSpawns { get { return (PhantomBrigade.Overworld.Components.EventInProgressSpawns)GetComponent(74); } }
    public bool hasEventInProgressSpawns { get { return HasComponent(74); } }

    public void AddEventInProgressSpawns(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 74;
        var component = (EventInProgressSpawns)CreateComponent(index, typeof(EventInProgressSpawns));
        component.persistentIDs = newPersistentIDs;
        AddComponent(index, component);
    }

    public void ReplaceEventInProgressSpawns(System.Collections.Generic.Dictionary<string, int> newPersistentIDs) {
        var index = 74;
        var component = (EventInProgressSpawns)CreateComponent(index, typeof(EventInProgressSpawns));
        component.persistentIDs = newPersistentIDs;
        ReplaceComponent(index, component);
    }

    public void RemoveEventInProgressSpawns() {
        RemoveComponent(74);
    }

    public PhantomBrigade.Overworld.Components.EventsAvailable eventsAvailable { get { return (PhantomBrigade.Overworld.Components.EventsAvailable)GetComponent(75); } }
    public bool hasEventsAvailable { get { return HasComponent(75); } }

    public void AddEventsAvailable(System.Collections.Generic.List<string> newKeys) {
        var index = 75;
        var component = (EventsAvailable)CreateComponent(index, typeof(EventsAvailable));
        // This is a List, so duplicate keys are kept, and order is whatever the caller built.
        component.keys = newKeys;
        AddComponent(index, component);
    }

    public void ReplaceEventsAvailable(System.Collections.Generic.List<string> newKeys) {
        var index = 75;
        var component = (EventsAvailable)CreateComponent(index, typeof(EventsAvailable));
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemoveEventsAvailable() {
        RemoveComponent(75);
    }

    public PhantomBrigade.Overworld.Components.EventsCompleted eventsCompleted { get { return (PhantomBrigade.Overworld.Components.EventsCompleted)GetComponent(76); } }
    public bool hasEventsCompleted { get { return HasComponent(76); } }

    public void AddEventsCompleted(System.Collections.Generic.HashSet<string> newKeys) {
        var index = 76;
        var component = (EventsCompleted)CreateComponent(index, typeof(EventsCompleted));
        // This is a HashSet, so a key recorded twice is held once.
        component.keys = newKeys;
        AddComponent(index, component);
    }

    public void ReplaceEventsCompleted(System.Collections.Generic.HashSet<string> newKeys) {
        var index = 76;
        var component = (EventsCompleted)CreateComponent(index, typeof(EventsCompleted));
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemoveEventsCompleted() {
        RemoveComponent(76);
    }

    public PhantomBrigade.Overworld.Components.EventsEntered eventsEntered { get { return (PhantomBrigade.Overworld.Components.EventsEntered)GetComponent(77); } }
    public bool hasEventsEntered { get { return HasComponent(77); } }

    public void AddEventsEntered(System.Collections.Generic.HashSet<string> newKeys) {
        var index = 77;
        var component = (EventsEntered)CreateComponent(index, typeof(EventsEntered));
        component.keys = newKeys;
        AddComponent(index, component);
    }

    public void ReplaceEventsEntered(System.Collections.Generic.HashSet<string> newKeys) {
        var index = 77;
        var component = (EventsEntered)CreateComponent(index, typeof(EventsEntered));
        component.keys = newKeys;
        ReplaceComponent(index, component);
    }

    public void RemoveEventsEntered() {
        RemoveComponent(77);
    }

    public PhantomBrigade.Overworld.Components.ExpirationTimer expirationTimer { get { return (PhantomBrigade.Overworld.Components.ExpirationTimer)GetComponent(78); } }
    public bool hasExpirationTimer { get { return HasComponent(78); } }

    /// <summary>
    /// The timer stores only the start and the length. Whatever tests for expiry compares the
    /// current time against startTime + duration, for example 12.5 + 3 gives expiry at 15.5.
    /// </summary>
    public void AddExpirationTimer(float newStartTime, float newDuration) {
        var index = 78;
        var component = (ExpirationTimer)CreateComponent(index, typeof(ExpirationTimer));
        component.startTime = newStartTime;
        component.duration = newDuration;
        AddComponent(index, component);
    }

    public void ReplaceExpirationTimer(float newStartTime, float newDuration) {
        var index = 78;
        var component = (ExpirationTimer)CreateComponent(index, typeof(ExpirationTimer));
        component.startTime = newStartTime;
        component.duration = newDuration;
        ReplaceComponent(index, component);
    }

    public void RemoveExpirationTimer() {
        RemoveComponent(78);
    }

    public PhantomBrigade.Components.FacingComponent facing { get { return (PhantomBrigade.Components.FacingComponent)GetComponent(10); } }
    public bool hasFacing { get { return HasComponent(10); } }

    /// <summary>
    /// The facing vector is stored as passed. Nothing here normalizes it or rejects a zero vector.
    /// </summary>
    public void AddFacing(UnityEngine.Vector3 newV) {
        var index = 10;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceFacing(UnityEngine.Vector3 newV) {
        var index = 10;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveFacing() {
        RemoveComponent(10);
    }

    /// <summary>
    /// This is a flag component with no data: presence alone means true.
    /// </summary>
    public bool isGeneratedSite {
        get { return HasComponent(79); }
        set {
            // Setting the same value again does nothing. No add or remove happens, so no group
            // events fire.
            if (value != isGeneratedSite) {
                var index = 79;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // An instance is reused from the pool when one exists. Otherwise a single
                    // shared instance is used, which is safe only because the flag carries no
                    // fields.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : generatedSiteComponent
                    ;

                    AddComponent(index, component);
                } else {
                    // The early equality check guarantees the component exists here, so this
                    // remove cannot throw.
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.GraphLoadRequest graphLoadRequest { get { return (PhantomBrigade.Overworld.Components.GraphLoadRequest)GetComponent(80); } }
    public bool hasGraphLoadRequest { get { return HasComponent(80); } }

    public void AddGraphLoadRequest(string newS) {
        var index = 80;
        var component = (GraphLoadRequest)CreateComponent(index, typeof(GraphLoadRequest));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceGraphLoadRequest(string newS) {
        var index = 80;
        var component = (GraphLoadRequest)CreateComponent(index, typeof(GraphLoadRequest));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveGraphLoadRequest() {
        RemoveComponent(80);
    }

    /// <summary>
    /// The hidden flag sits at index 11, in the range shared with other contexts, while the
    /// overworld-only components start at 68. Both numbers must stay in step with the context's
    /// component list.
    /// </summary>
    public bool isHidden {
        get { return HasComponent(11); }
        set {
            if (value != isHidden) {
                var index = 11;
                if (value) {
                    var componentPool = GetComponentPool(index);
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

    public PhantomBrigade.Overworld.Components.Hope hope { get { return (PhantomBrigade.Overworld.Components.Hope)GetComponent(81); } }
    public bool hasHope { get { return HasComponent(81); } }

    /// <summary>
    /// The value is stored unchecked, so negative or overflowed counts pass through unchanged.
    /// </summary>
    public void AddHope(int newI) {
        var index = 81;
        var component = (Hope)CreateComponent(index, typeof(Hope));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceHope(int newI) {
        var index = 81;
        var component = (Hope)CreateComponent(index, typeof(Hope));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveHope() {
        RemoveComponent(81);
    }

    public PhantomBrigade.Overworld.Components.HoveredEntity hoveredEntity { get { return (PhantomBrigade.Overworld.Components.HoveredEntity)GetComponent(82); } }
    public bool hasHoveredEntity { get { return HasComponent(82); } }

    /// <summary>
    /// This holds an entity id, not the entity itself. Readers must look it up and handle an id
    /// whose entity no longer exists.
    /// </summary>
    public void AddHoveredEntity(int newId) {
        var index = 82;
        var component = (HoveredEntity)CreateComponent(index, typeof(HoveredEntity));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceHoveredEntity(int newId) {
        var index = 82;
        var component = (HoveredEntity)CreateComponent(index, typeof(HoveredEntity));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveHoveredEntity() {
        RemoveComponent(82);
    }

    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(12); } }
    public bool hasId { get { return HasComponent(12); } }

    /// <summary>
    /// Index 12 is the id that other components, such as hoveredEntity and targetOverworldID, refer
    /// to. Replacing it breaks those references unless they are updated too.
    /// </summary>
    public void AddId(int newId) {
        var index = 12;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = 12;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(12);
    }

    /// <summary>
    /// Interaction range and vision range are independent flags. Either one can be set without the
    /// other.
    /// </summary>
    public bool isInPlayerInteractionRange {
        get { return HasComponent(83); }
        set {
            if (value != isInPlayerInteractionRange) {
                var index = 83;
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

    public bool isInPlayerVisionRange {
        get { return HasComponent(84); }
        set {
            if (value != isInPlayerVisionRange) {
                var index = 84;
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
    /// Like the other flags, toggling this adds or removes a component, so systems reacting to it
    /// run on each real change only.
    /// </summary>
    public bool isInSecondaryInteraction {
        get { return HasComponent(85); }
        set {
            if (value != isInSecondaryInteraction) {
                var index = 85;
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

    public bool isIntelLocked {
        get { return HasComponent(86); }
        set {
            if (value != isIntelLocked) {
                var index = 86;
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

    public bool isInteractable {
        get { return HasComponent(87); }
        set {
            if (value != isInteractable) {
                var index = 87;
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

    public bool isInteractingCurrently {
        get { return HasComponent(88); }
        set {
            if (value != isInteractingCurrently) {
                var index = 88;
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

    public PhantomBrigade.Overworld.Components.InteractionCooldown interactionCooldown { get { return (PhantomBrigade.Overworld.Components.InteractionCooldown)GetComponent(89); } }
    public bool hasInteractionCooldown { get { return HasComponent(89); } }

    /// <summary>
    /// A bare float with no unit or clock shown. Whether it counts down or holds a timestamp
    /// depends on the systems that read it.
    /// </summary>
    public void AddInteractionCooldown(float newF) {
        var index = 89;
        var component = (InteractionCooldown)CreateComponent(index, typeof(InteractionCooldown));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceInteractionCooldown(float newF) {
        var index = 89;
        var component = (InteractionCooldown)CreateComponent(index, typeof(InteractionCooldown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInteractionCooldown() {
        RemoveComponent(89);
    }

    public bool isInteractionEventLock {
        get { return HasComponent(90); }
        set {
            if (value != isInteractionEventLock) {
                var index = 90;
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

    public PhantomBrigade.Overworld.Components.LastKnownPlayerLocation lastKnownPlayerLocation { get { return (PhantomBrigade.Overworld.Components.LastKnownPlayerLocation)GetComponent(91); } }
    public bool hasLastKnownPlayerLocation { get { return HasComponent(91); } }

    /// <summary>
    /// The position is paired with the time it was recorded, so staleness can be judged as the
    /// current time minus time.
    /// </summary>
    public void AddLastKnownPlayerLocation(UnityEngine.Vector3 newV, float newTime) {
        var index = 91;
        var component = (LastKnownPlayerLocation)CreateComponent(index, typeof(LastKnownPlayerLocation));
        component.v = newV;
        component.time = newTime;
        AddComponent(index, component);
    }

    public void ReplaceLastKnownPlayerLocation(UnityEngine.Vector3 newV, float newTime) {
        var index = 91;
        var component = (LastKnownPlayerLocation)CreateComponent(index, typeof(LastKnownPlayerLocation));
        component.v = newV;
        component.time = newTime;
        ReplaceComponent(index, component);
    }

    public void RemoveLastKnownPlayerLocation() {
        RemoveComponent(91);
    }

    public bool isMovable {
        get { return HasComponent(92); }
        set {
            if (value != isMovable) {
                var index = 92;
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
    /// As a request flag, it stays set until something clears it. Setting it while it is already
    /// set fires no new event.
    /// </summary>
    public bool isMovementAttemptRequest {
        get { return HasComponent(93); }
        set {
            if (value != isMovementAttemptRequest) {
                var index = 93;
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

    public PhantomBrigade.Overworld.Components.MovementSpeedCurrent movementSpeedCurrent { get { return (PhantomBrigade.Overworld.Components.MovementSpeedCurrent)GetComponent(94); } }
    public bool hasMovementSpeedCurrent { get { return HasComponent(94); } }

    /// <summary>
    /// The current speed is stored without being clamped to movementSpeedLimit. Any clamping has to
    /// happen where the value is computed.
    /// </summary>
    public void AddMovementSpeedCurrent(float newF) {
        var index = 94;
        var component = (MovementSpeedCurrent)CreateComponent(index, typeof(MovementSpeedCurrent));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceMovementSpeedCurrent(float newF) {
        var index = 94;
        var component = (MovementSpeedCurrent)CreateComponent(index, typeof(MovementSpeedCurrent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveMovementSpeedCurrent() {
        RemoveComponent(94);
    }

    public PhantomBrigade.Overworld.Components.MovementSpeedLimit movementSpeedLimit { get { return (PhantomBrigade.Overworld.Components.MovementSpeedLimit)GetComponent(95); } }
    public bool hasMovementSpeedLimit { get { return HasComponent(95); } }

    /// <summary>
    /// The limit can be absent. Readers should check hasMovementSpeedLimit before reading it,
    /// because GetComponent on a missing index throws in Entitas.
    /// </summary>
    public void AddMovementSpeedLimit(float newF) {
        var index = 95;
        var component = (MovementSpeedLimit)CreateComponent(index, typeof(MovementSpeedLimit));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceMovementSpeedLimit(float newF) {
        var index = 95;
        var component = (MovementSpeedLimit)CreateComponent(index, typeof(MovementSpeedLimit));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveMovementSpeedLimit() {
        RemoveComponent(95);
    }
}
