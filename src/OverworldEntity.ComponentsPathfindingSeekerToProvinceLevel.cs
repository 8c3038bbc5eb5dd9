/*
 * Attaches, reads, swaps and detaches the overworld components on an OverworldEntity through the
 * Entitas entity API. These cover pathfinding seekers, patrol, player detection, position,
 * production and province data. Each data-carrying component follows one path: an index from
 * OverworldComponentsLookup picks the slot, CreateComponent supplies an instance for that slot,
 * the parameters are written into it, and only then is it passed to AddComponent or
 * ReplaceComponent. Marker components are toggled through bool properties instead: true adds an
 * instance popped from the slot's pool or a stored fallback, and false removes it. The entity's
 * component slots are the only shared state, and each has-check reads the same slot that its add,
 * replace and remove calls write.
 */
using Entitas;
using PhantomBrigade.Overworld.Components;

public partial class OverworldEntity {
    /// <summary>
    /// In Entitas, AddComponent throws if the entity already holds a component at this index, so
    /// this form is only for entities without a seeker; use the Replace form when one may already
    /// be attached.
    /// </summary>
    public void AddPathfindingSeeker(Pathfinding.Seeker newSeeker) {
        var index = OverworldComponentsLookup.PathfindingSeeker;
        // CreateComponent can return a recycled instance from this index's pool, so the seeker
        // field is overwritten here rather than assumed to be empty.
        var component = (PathfindingSeeker)CreateComponent(index, typeof(PathfindingSeeker));
        component.seeker = newSeeker;
        // Attaching comes after the field write, so anything notified by AddComponent, such as
        // groups matching this index, already sees the new seeker.
        AddComponent(index, component);
    }

    /// <summary>
    /// Works whether or not a seeker is attached: Entitas adds the component when the slot is empty
    /// and otherwise swaps the new instance in for the old one.
    /// </summary>
    public void ReplacePathfindingSeeker(Pathfinding.Seeker newSeeker) {
        var index = OverworldComponentsLookup.PathfindingSeeker;
        var component = (PathfindingSeeker)CreateComponent(index, typeof(PathfindingSeeker));
        component.seeker = newSeeker;
        // A freshly filled instance replaces the old one instead of editing it in place, so
        // Entitas can report the replacement with both the previous and the new component.
        ReplaceComponent(index, component);
    }

    public void RemovePathfindingSeeker() {
        // In Entitas, removing a component the entity does not hold throws, so callers must know a
        // seeker is attached before calling this.
        RemoveComponent(OverworldComponentsLookup.PathfindingSeeker);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// GetComponent throws in Entitas when the slot is empty, so check hasPatrolSpawningTimer
    /// before reading this property.
    /// </summary>
    public PatrolSpawningTimer patrolSpawningTimer { get { return (PatrolSpawningTimer)GetComponent(OverworldComponentsLookup.PatrolSpawningTimer); } }
    public bool hasPatrolSpawningTimer { get { return HasComponent(OverworldComponentsLookup.PatrolSpawningTimer); } }

    /// <summary>
    /// newTimerLeft is stored exactly as passed, with no clamping, so a negative or zero value is
    /// attached unchanged.
    /// </summary>
    public void AddPatrolSpawningTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.PatrolSpawningTimer;
        var component = (PatrolSpawningTimer)CreateComponent(index, typeof(PatrolSpawningTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each update, for example from 12.5 to 11.5, builds a new instance rather than editing the
    /// attached one, so a change notification fires on every call.
    /// </summary>
    public void ReplacePatrolSpawningTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.PatrolSpawningTimer;
        var component = (PatrolSpawningTimer)CreateComponent(index, typeof(PatrolSpawningTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemovePatrolSpawningTimer() {
        RemoveComponent(OverworldComponentsLookup.PatrolSpawningTimer);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// A marker property: the setter writes no fields into the PatrolSquad component, so only its
    /// presence on the entity carries meaning.
    /// </summary>
    public bool isPatrolSquad {
        get { return HasComponent(OverworldComponentsLookup.PatrolSquad); }
        set {
            // This guard skips redundant toggles. Setting true twice adds only once, and setting
            // false on an entity without the marker does nothing instead of reaching a
            // RemoveComponent that would throw.
            if (value != isPatrolSquad) {
                var index = OverworldComponentsLookup.PatrolSquad;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // A pooled instance is reused when one exists; with two pooled, Pop takes one
                    // and leaves one. With an empty pool, patrolSquadComponent is used instead.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : patrolSquadComponent;

                    AddComponent(index, component);
                } else {
                    // Entitas can push the removed instance back into this index's pool, and the
                    // next true assignment can then pop it.
                    RemoveComponent(index);
                }
            }
        }
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// Toggles the Permanent marker with the same steps as isPatrolSquad: guard against no-op
    /// changes, take from the pool or fall back to permanentComponent, and remove on false.
    /// </summary>
    public bool isPermanent {
        get { return HasComponent(OverworldComponentsLookup.Permanent); }
        set {
            if (value != isPermanent) {
                var index = OverworldComponentsLookup.Permanent;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : permanentComponent;

                    // AddComponent is reached only when the marker was absent, which the guard
                    // above checks, so the add cannot collide with an existing Permanent
                    // component.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// Reads false until something sets it true. Setting it uses the pool-or-fallback steps shown
    /// for the other markers, with playerControllableComponent as the fallback.
    /// </summary>
    public bool isPlayerControllable {
        get { return HasComponent(OverworldComponentsLookup.PlayerControllable); }
        set {
            if (value != isPlayerControllable) {
                var index = OverworldComponentsLookup.PlayerControllable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : playerControllableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Reading this while no meter is attached throws from GetComponent, so guard with
    /// hasPlayerDetectionMeter.
    /// </summary>
    public PlayerDetectionMeter playerDetectionMeter { get { return (PlayerDetectionMeter)GetComponent(OverworldComponentsLookup.PlayerDetectionMeter); } }
    public bool hasPlayerDetectionMeter { get { return HasComponent(OverworldComponentsLookup.PlayerDetectionMeter); } }

    /// <summary>
    /// All three values live in one component and are attached together. To change only
    /// detectionAmount, pass the current other two again; for example, a meter at (7, 0.4, 1.0)
    /// becomes (7, 0.6, 1.0).
    /// </summary>
    public void AddPlayerDetectionMeter(int newIdOverworld, float newDetectionAmount, float newTickTimer) {
        var index = OverworldComponentsLookup.PlayerDetectionMeter;
        // Each of the three fields is written below, so none of them keeps a value left over from
        // a pooled instance's earlier use.
        var component = (PlayerDetectionMeter)CreateComponent(index, typeof(PlayerDetectionMeter));
        component.idOverworld = newIdOverworld;
        component.detectionAmount = newDetectionAmount;
        component.tickTimer = newTickTimer;
        AddComponent(index, component);
    }

    /// <summary>
    /// Fully overwrites idOverworld, detectionAmount and tickTimer in one call. No field keeps its
    /// old value unless the caller passes that value back in.
    /// </summary>
    public void ReplacePlayerDetectionMeter(int newIdOverworld, float newDetectionAmount, float newTickTimer) {
        var index = OverworldComponentsLookup.PlayerDetectionMeter;
        var component = (PlayerDetectionMeter)CreateComponent(index, typeof(PlayerDetectionMeter));
        component.idOverworld = newIdOverworld;
        component.detectionAmount = newDetectionAmount;
        component.tickTimer = newTickTimer;
        ReplaceComponent(index, component);
    }

    public void RemovePlayerDetectionMeter() {
        RemoveComponent(OverworldComponentsLookup.PlayerDetectionMeter);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// GetComponent throws when no status is attached, so callers check hasPlayerDetectionStatus
    /// before reading state.
    /// </summary>
    public PlayerDetectionStatus playerDetectionStatus { get { return (PlayerDetectionStatus)GetComponent(OverworldComponentsLookup.PlayerDetectionStatus); } }
    public bool hasPlayerDetectionStatus { get { return HasComponent(OverworldComponentsLookup.PlayerDetectionStatus); } }

    public void AddPlayerDetectionStatus(PlayerDetectionStatus.DetectionState newState) {
        var index = OverworldComponentsLookup.PlayerDetectionStatus;
        var component = (PlayerDetectionStatus)CreateComponent(index, typeof(PlayerDetectionStatus));
        // state is written before the add, so systems that react to the addition read the new
        // state.
        component.state = newState;
        AddComponent(index, component);
    }

    /// <summary>
    /// Changing state through this method rather than assigning playerDetectionStatus.state
    /// directly matters, because a direct field write raises no Entitas change notification.
    /// </summary>
    public void ReplacePlayerDetectionStatus(PlayerDetectionStatus.DetectionState newState) {
        var index = OverworldComponentsLookup.PlayerDetectionStatus;
        var component = (PlayerDetectionStatus)CreateComponent(index, typeof(PlayerDetectionStatus));
        component.state = newState;
        ReplaceComponent(index, component);
    }

    public void RemovePlayerDetectionStatus() {
        RemoveComponent(OverworldComponentsLookup.PlayerDetectionStatus);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// Marker for PlayerKnown. The guard means only real transitions reach AddComponent or
    /// RemoveComponent, and the fallback instance is playerKnownComponent.
    /// </summary>
    public bool isPlayerKnown {
        get { return HasComponent(OverworldComponentsLookup.PlayerKnown); }
        set {
            if (value != isPlayerKnown) {
                var index = OverworldComponentsLookup.PlayerKnown;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : playerKnownComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// PlayerRecognized is its own slot. Setting it neither sets nor clears isPlayerKnown or the
    /// detection status components; each must be updated on its own.
    /// </summary>
    public bool isPlayerRecognized {
        get { return HasComponent(OverworldComponentsLookup.PlayerRecognized); }
        set {
            if (value != isPlayerRecognized) {
                var index = OverworldComponentsLookup.PlayerRecognized;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : playerRecognizedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Throws through GetComponent when absent, so pair reads with hasPlayerSensorContactTimestamp.
    /// </summary>
    public PlayerSensorContactTimestamp playerSensorContactTimestamp { get { return (PlayerSensorContactTimestamp)GetComponent(OverworldComponentsLookup.PlayerSensorContactTimestamp); } }
    public bool hasPlayerSensorContactTimestamp { get { return HasComponent(OverworldComponentsLookup.PlayerSensorContactTimestamp); } }

    /// <summary>
    /// The float is stored as given; nothing here compares it with an earlier timestamp.
    /// </summary>
    public void AddPlayerSensorContactTimestamp(float newTimeStamp) {
        var index = OverworldComponentsLookup.PlayerSensorContactTimestamp;
        var component = (PlayerSensorContactTimestamp)CreateComponent(index, typeof(PlayerSensorContactTimestamp));
        component.timeStamp = newTimeStamp;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing keeps only the latest value. An earlier timeStamp is lost once this returns,
    /// unless it was read first.
    /// </summary>
    public void ReplacePlayerSensorContactTimestamp(float newTimeStamp) {
        var index = OverworldComponentsLookup.PlayerSensorContactTimestamp;
        var component = (PlayerSensorContactTimestamp)CreateComponent(index, typeof(PlayerSensorContactTimestamp));
        component.timeStamp = newTimeStamp;
        ReplaceComponent(index, component);
    }

    public void RemovePlayerSensorContactTimestamp() {
        RemoveComponent(OverworldComponentsLookup.PlayerSensorContactTimestamp);
    }

    /// <summary>
    /// PlayerWeather holds a single UnityEngine.Color in field c; reading it when absent throws
    /// from GetComponent.
    /// </summary>
    public PlayerWeather playerWeather { get { return (PlayerWeather)GetComponent(OverworldComponentsLookup.PlayerWeather); } }
    public bool hasPlayerWeather { get { return HasComponent(OverworldComponentsLookup.PlayerWeather); } }

    /// <summary>
    /// UnityEngine.Color is a struct, so the component gets its own copy, and later changes to the
    /// caller's variable leave c unchanged.
    /// </summary>
    public void AddPlayerWeather(UnityEngine.Color newC) {
        var index = OverworldComponentsLookup.PlayerWeather;
        var component = (PlayerWeather)CreateComponent(index, typeof(PlayerWeather));
        component.c = newC;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swapping colour goes through a new instance, so listeners see the change; writing
    /// playerWeather.c directly would change the value without notifying them.
    /// </summary>
    public void ReplacePlayerWeather(UnityEngine.Color newC) {
        var index = OverworldComponentsLookup.PlayerWeather;
        var component = (PlayerWeather)CreateComponent(index, typeof(PlayerWeather));
        component.c = newC;
        ReplaceComponent(index, component);
    }

    public void RemovePlayerWeather() {
        RemoveComponent(OverworldComponentsLookup.PlayerWeather);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// The cast type is PhantomBrigade.Components.PositionComponent from another namespace, and it
    /// must match the type that the Add and Replace methods below create for this index.
    /// </summary>
    public PhantomBrigade.Components.PositionComponent position { get { return (PhantomBrigade.Components.PositionComponent)GetComponent(OverworldComponentsLookup.Position); } }
    public bool hasPosition { get { return HasComponent(OverworldComponentsLookup.Position); } }

    /// <summary>
    /// Vector3 is a struct, so v is a copy. Passing (10, 0, 5) and then editing the caller's vector
    /// does not move the entity.
    /// </summary>
    public void AddPosition(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.Position;
        var component = (PhantomBrigade.Components.PositionComponent)CreateComponent(index, typeof(PhantomBrigade.Components.PositionComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Moving an entity goes through this method; assigning position.v directly changes the value
    /// without an Entitas replacement notification.
    /// </summary>
    public void ReplacePosition(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.Position;
        var component = (PhantomBrigade.Components.PositionComponent)CreateComponent(index, typeof(PhantomBrigade.Components.PositionComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePosition() {
        RemoveComponent(OverworldComponentsLookup.Position);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// PositionDetectedLast sits in its own slot. Nothing in these methods keeps it in step with
    /// Position, so each must be written separately.
    /// </summary>
    public PositionDetectedLast positionDetectedLast { get { return (PositionDetectedLast)GetComponent(OverworldComponentsLookup.PositionDetectedLast); } }
    public bool hasPositionDetectedLast { get { return HasComponent(OverworldComponentsLookup.PositionDetectedLast); } }

    /// <summary>
    /// The vector is copied into v, as with Position, and stored without validation.
    /// </summary>
    public void AddPositionDetectedLast(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.PositionDetectedLast;
        var component = (PositionDetectedLast)CreateComponent(index, typeof(PositionDetectedLast));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the last detected position with the new vector; the previous value is not kept
    /// anywhere by this method.
    /// </summary>
    public void ReplacePositionDetectedLast(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.PositionDetectedLast;
        var component = (PositionDetectedLast)CreateComponent(index, typeof(PositionDetectedLast));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePositionDetectedLast() {
        RemoveComponent(OverworldComponentsLookup.PositionDetectedLast);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// PositionTarget is independent of Position. Reaching the target does not remove it here; only
    /// RemovePositionTarget does.
    /// </summary>
    public PositionTarget positionTarget { get { return (PositionTarget)GetComponent(OverworldComponentsLookup.PositionTarget); } }
    public bool hasPositionTarget { get { return HasComponent(OverworldComponentsLookup.PositionTarget); } }

    /// <summary>
    /// Throws in Entitas if a target is already attached; use ReplacePositionTarget to retarget.
    /// </summary>
    public void AddPositionTarget(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.PositionTarget;
        var component = (PositionTarget)CreateComponent(index, typeof(PositionTarget));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Retargeting, for example from (0, 0, 0) to (40, 0, 12), attaches a new instance carrying the
    /// new vector.
    /// </summary>
    public void ReplacePositionTarget(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.PositionTarget;
        var component = (PositionTarget)CreateComponent(index, typeof(PositionTarget));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePositionTarget() {
        RemoveComponent(OverworldComponentsLookup.PositionTarget);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// Marker for PositionUnchecked. Toggling follows the shared guard, pool and fallback steps,
    /// with positionUncheckedComponent as the fallback.
    /// </summary>
    public bool isPositionUnchecked {
        get { return HasComponent(OverworldComponentsLookup.PositionUnchecked); }
        set {
            if (value != isPositionUnchecked) {
                var index = OverworldComponentsLookup.PositionUnchecked;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : positionUncheckedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// CombatSiteEntityID is capitalised unlike the other fields in this class, so code reading it
    /// must use that exact name.
    /// </summary>
    public PostCombatOverworldEntityID postCombatOverworldEntityID { get { return (PostCombatOverworldEntityID)GetComponent(OverworldComponentsLookup.PostCombatOverworldEntityID); } }
    public bool hasPostCombatOverworldEntityID { get { return HasComponent(OverworldComponentsLookup.PostCombatOverworldEntityID); } }

    /// <summary>
    /// The int is stored as passed; nothing here checks that it matches an existing entity.
    /// </summary>
    public void AddPostCombatOverworldEntityID(int newCombatSiteEntityID) {
        var index = OverworldComponentsLookup.PostCombatOverworldEntityID;
        var component = (PostCombatOverworldEntityID)CreateComponent(index, typeof(PostCombatOverworldEntityID));
        component.CombatSiteEntityID = newCombatSiteEntityID;
        AddComponent(index, component);
    }

    public void ReplacePostCombatOverworldEntityID(int newCombatSiteEntityID) {
        var index = OverworldComponentsLookup.PostCombatOverworldEntityID;
        var component = (PostCombatOverworldEntityID)CreateComponent(index, typeof(PostCombatOverworldEntityID));
        component.CombatSiteEntityID = newCombatSiteEntityID;
        ReplaceComponent(index, component);
    }

    public void RemovePostCombatOverworldEntityID() {
        RemoveComponent(OverworldComponentsLookup.PostCombatOverworldEntityID);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// behaviorKey is a string; reading this property without the component attached throws from
    /// GetComponent.
    /// </summary>
    public PreviousAIOrder previousAIOrder { get { return (PreviousAIOrder)GetComponent(OverworldComponentsLookup.PreviousAIOrder); } }
    public bool hasPreviousAIOrder { get { return HasComponent(OverworldComponentsLookup.PreviousAIOrder); } }

    /// <summary>
    /// Strings are immutable, so the stored key cannot change after the call even if the caller
    /// reassigns its variable. A null key is stored as passed.
    /// </summary>
    public void AddPreviousAIOrder(string newBehaviorKey) {
        var index = OverworldComponentsLookup.PreviousAIOrder;
        var component = (PreviousAIOrder)CreateComponent(index, typeof(PreviousAIOrder));
        component.behaviorKey = newBehaviorKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing discards the earlier key, so only the most recent behaviorKey is kept.
    /// </summary>
    public void ReplacePreviousAIOrder(string newBehaviorKey) {
        var index = OverworldComponentsLookup.PreviousAIOrder;
        var component = (PreviousAIOrder)CreateComponent(index, typeof(PreviousAIOrder));
        component.behaviorKey = newBehaviorKey;
        ReplaceComponent(index, component);
    }

    public void RemovePreviousAIOrder() {
        RemoveComponent(OverworldComponentsLookup.PreviousAIOrder);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// Marker for Producer; producerComponent is the fallback when the pool is empty.
    /// </summary>
    public bool isProducer {
        get { return HasComponent(OverworldComponentsLookup.Producer); }
        set {
            if (value != isProducer) {
                var index = OverworldComponentsLookup.Producer;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : producerComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// ProductionActive is independent of Producer: setting it true neither requires nor sets
    /// isProducer.
    /// </summary>
    public bool isProductionActive {
        get { return HasComponent(OverworldComponentsLookup.ProductionActive); }
        set {
            if (value != isProductionActive) {
                var index = OverworldComponentsLookup.ProductionActive;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : productionActiveComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The countdown value lives in field f; read hasProductionCountdown first, since GetComponent
    /// throws when the slot is empty.
    /// </summary>
    public ProductionCountdown productionCountdown { get { return (ProductionCountdown)GetComponent(OverworldComponentsLookup.ProductionCountdown); } }
    public bool hasProductionCountdown { get { return HasComponent(OverworldComponentsLookup.ProductionCountdown); } }

    /// <summary>
    /// The float is stored as passed; any decrementing happens in the caller, which then calls
    /// ReplaceProductionCountdown.
    /// </summary>
    public void AddProductionCountdown(float newF) {
        var index = OverworldComponentsLookup.ProductionCountdown;
        var component = (ProductionCountdown)CreateComponent(index, typeof(ProductionCountdown));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceProductionCountdown(float newF) {
        var index = OverworldComponentsLookup.ProductionCountdown;
        var component = (ProductionCountdown)CreateComponent(index, typeof(ProductionCountdown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveProductionCountdown() {
        RemoveComponent(OverworldComponentsLookup.ProductionCountdown);
    }

    /// <summary>
    /// The stored output count is in field i; there is no range check, so negative counts are
    /// attached unchanged.
    /// </summary>
    public ProductionOutputStored productionOutputStored { get { return (ProductionOutputStored)GetComponent(OverworldComponentsLookup.ProductionOutputStored); } }
    public bool hasProductionOutputStored { get { return HasComponent(OverworldComponentsLookup.ProductionOutputStored); } }

    public void AddProductionOutputStored(int newI) {
        var index = OverworldComponentsLookup.ProductionOutputStored;
        var component = (ProductionOutputStored)CreateComponent(index, typeof(ProductionOutputStored));
        component.i = newI;
        AddComponent(index, component);
    }

    /// <summary>
    /// A caller that adds one unit computes productionOutputStored.i + 1, for example 3 to 4, and
    /// passes the result in here.
    /// </summary>
    public void ReplaceProductionOutputStored(int newI) {
        var index = OverworldComponentsLookup.ProductionOutputStored;
        var component = (ProductionOutputStored)CreateComponent(index, typeof(ProductionOutputStored));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveProductionOutputStored() {
        RemoveComponent(OverworldComponentsLookup.ProductionOutputStored);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// ProvinceAtWar stores an int persistentID and throws on read when absent.
    /// </summary>
    public ProvinceAtWar provinceAtWar { get { return (ProvinceAtWar)GetComponent(OverworldComponentsLookup.ProvinceAtWar); } }
    public bool hasProvinceAtWar { get { return HasComponent(OverworldComponentsLookup.ProvinceAtWar); } }

    public void AddProvinceAtWar(int newPersistentID) {
        var index = OverworldComponentsLookup.ProvinceAtWar;
        var component = (ProvinceAtWar)CreateComponent(index, typeof(ProvinceAtWar));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceProvinceAtWar(int newPersistentID) {
        var index = OverworldComponentsLookup.ProvinceAtWar;
        var component = (ProvinceAtWar)CreateComponent(index, typeof(ProvinceAtWar));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceAtWar() {
        RemoveComponent(OverworldComponentsLookup.ProvinceAtWar);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// Marker for ProvinceAtWarCandidate. It is independent of the ProvinceAtWar data component, so
    /// setting one does not add or remove the other.
    /// </summary>
    public bool isProvinceAtWarCandidate {
        get { return HasComponent(OverworldComponentsLookup.ProvinceAtWarCandidate); }
        set {
            if (value != isProvinceAtWarCandidate) {
                var index = OverworldComponentsLookup.ProvinceAtWarCandidate;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : provinceAtWarCandidateComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// ProvinceCurrent also names its field persistentID, but it occupies a different slot from
    /// ProvinceAtWar, so the two values never overwrite each other.
    /// </summary>
    public ProvinceCurrent provinceCurrent { get { return (ProvinceCurrent)GetComponent(OverworldComponentsLookup.ProvinceCurrent); } }
    public bool hasProvinceCurrent { get { return HasComponent(OverworldComponentsLookup.ProvinceCurrent); } }

    public void AddProvinceCurrent(int newPersistentID) {
        var index = OverworldComponentsLookup.ProvinceCurrent;
        var component = (ProvinceCurrent)CreateComponent(index, typeof(ProvinceCurrent));
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplaceProvinceCurrent(int newPersistentID) {
        var index = OverworldComponentsLookup.ProvinceCurrent;
        var component = (ProvinceCurrent)CreateComponent(index, typeof(ProvinceCurrent));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceCurrent() {
        RemoveComponent(OverworldComponentsLookup.ProvinceCurrent);
    }
}

public partial class OverworldEntity {
    public ProvinceDistances provinceDistances { get { return (ProvinceDistances)GetComponent(OverworldComponentsLookup.ProvinceDistances); } }
    public bool hasProvinceDistances { get { return HasComponent(OverworldComponentsLookup.ProvinceDistances); } }

    /// <summary>
    /// Only the dictionary reference is stored. Later edits the caller makes to that same
    /// dictionary show up through provinceDistances.distanceDict without any Entitas notification.
    /// </summary>
    public void AddProvinceDistances(System.Collections.Generic.Dictionary<string, int> newDistanceDict) {
        var index = OverworldComponentsLookup.ProvinceDistances;
        var component = (ProvinceDistances)CreateComponent(index, typeof(ProvinceDistances));
        component.distanceDict = newDistanceDict;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the same dictionary again still creates a new component instance and goes through
    /// ReplaceComponent.
    /// </summary>
    public void ReplaceProvinceDistances(System.Collections.Generic.Dictionary<string, int> newDistanceDict) {
        var index = OverworldComponentsLookup.ProvinceDistances;
        var component = (ProvinceDistances)CreateComponent(index, typeof(ProvinceDistances));
        component.distanceDict = newDistanceDict;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceDistances() {
        RemoveComponent(OverworldComponentsLookup.ProvinceDistances);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// ProvinceEscalation holds a float, while ProvinceEscalationLevel holds an int. The methods
    /// here write only their own slot, so changing one leaves the other as it was.
    /// </summary>
    public ProvinceEscalation provinceEscalation { get { return (ProvinceEscalation)GetComponent(OverworldComponentsLookup.ProvinceEscalation); } }
    public bool hasProvinceEscalation { get { return HasComponent(OverworldComponentsLookup.ProvinceEscalation); } }

    /// <summary>
    /// The escalation float is stored unclamped, exactly as passed.
    /// </summary>
    public void AddProvinceEscalation(float newEscalation) {
        var index = OverworldComponentsLookup.ProvinceEscalation;
        var component = (ProvinceEscalation)CreateComponent(index, typeof(ProvinceEscalation));
        component.escalation = newEscalation;
        AddComponent(index, component);
    }

    public void ReplaceProvinceEscalation(float newEscalation) {
        var index = OverworldComponentsLookup.ProvinceEscalation;
        var component = (ProvinceEscalation)CreateComponent(index, typeof(ProvinceEscalation));
        component.escalation = newEscalation;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceEscalation() {
        RemoveComponent(OverworldComponentsLookup.ProvinceEscalation);
    }
}

public partial class OverworldEntity {
    public ProvinceEscalationLevel provinceEscalationLevel { get { return (ProvinceEscalationLevel)GetComponent(OverworldComponentsLookup.ProvinceEscalationLevel); } }
    public bool hasProvinceEscalationLevel { get { return HasComponent(OverworldComponentsLookup.ProvinceEscalationLevel); } }

    /// <summary>
    /// level is stored as passed; nothing here derives it from the escalation float.
    /// </summary>
    public void AddProvinceEscalationLevel(int newLevel) {
        var index = OverworldComponentsLookup.ProvinceEscalationLevel;
        var component = (ProvinceEscalationLevel)CreateComponent(index, typeof(ProvinceEscalationLevel));
        component.level = newLevel;
        AddComponent(index, component);
    }

    public void ReplaceProvinceEscalationLevel(int newLevel) {
        var index = OverworldComponentsLookup.ProvinceEscalationLevel;
        var component = (ProvinceEscalationLevel)CreateComponent(index, typeof(ProvinceEscalationLevel));
        component.level = newLevel;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceEscalationLevel() {
        RemoveComponent(OverworldComponentsLookup.ProvinceEscalationLevel);
    }
}

public partial class OverworldEntity {
    public ProvinceFactionApplicationRequest provinceFactionApplicationRequest { get { return (ProvinceFactionApplicationRequest)GetComponent(OverworldComponentsLookup.ProvinceFactionApplicationRequest); } }
    public bool hasProvinceFactionApplicationRequest { get { return HasComponent(OverworldComponentsLookup.ProvinceFactionApplicationRequest); } }

    /// <summary>
    /// Records a faction string plus two bools, complete and log, in one component; all three are
    /// written before attaching.
    /// </summary>
    public void AddProvinceFactionApplicationRequest(string newFaction, bool newComplete, bool newLog) {
        var index = OverworldComponentsLookup.ProvinceFactionApplicationRequest;
        var component = (ProvinceFactionApplicationRequest)CreateComponent(index, typeof(ProvinceFactionApplicationRequest));
        component.faction = newFaction;
        component.complete = newComplete;
        component.log = newLog;
        AddComponent(index, component);
    }

    /// <summary>
    /// Setting complete to true goes through this method with the faction and log values passed
    /// again. The component is rebuilt, so any field not passed would be lost.
    /// </summary>
    public void ReplaceProvinceFactionApplicationRequest(string newFaction, bool newComplete, bool newLog) {
        var index = OverworldComponentsLookup.ProvinceFactionApplicationRequest;
        var component = (ProvinceFactionApplicationRequest)CreateComponent(index, typeof(ProvinceFactionApplicationRequest));
        component.faction = newFaction;
        component.complete = newComplete;
        component.log = newLog;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceFactionApplicationRequest() {
        RemoveComponent(OverworldComponentsLookup.ProvinceFactionApplicationRequest);
    }
}

public partial class OverworldEntity {
    /// <summary>
    /// ProvinceLevel is a separate slot from ProvinceEscalationLevel, even though both store an int
    /// named level.
    /// </summary>
    public ProvinceLevel provinceLevel { get { return (ProvinceLevel)GetComponent(OverworldComponentsLookup.ProvinceLevel); } }
    public bool hasProvinceLevel { get { return HasComponent(OverworldComponentsLookup.ProvinceLevel); } }

    /// <summary>
    /// Throws in Entitas if a ProvinceLevel is already attached; ReplaceProvinceLevel handles both
    /// the attached and unattached cases.
    /// </summary>
    public void AddProvinceLevel(int newLevel) {
        var index = OverworldComponentsLookup.ProvinceLevel;
        var component = (ProvinceLevel)CreateComponent(index, typeof(ProvinceLevel));
        component.level = newLevel;
        AddComponent(index, component);
    }

    public void ReplaceProvinceLevel(int newLevel) {
        var index = OverworldComponentsLookup.ProvinceLevel;
        var component = (ProvinceLevel)CreateComponent(index, typeof(ProvinceLevel));
        component.level = newLevel;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// As with every Remove method here, Entitas throws if the component is absent, so check
    /// hasProvinceLevel first when unsure.
    /// </summary>
    public void RemoveProvinceLevel() {
        RemoveComponent(OverworldComponentsLookup.ProvinceLevel);
    }
}
