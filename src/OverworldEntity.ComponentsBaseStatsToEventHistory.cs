using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;
using Entitas;
using UnityEngine;

public sealed partial class OverworldEntity
{
    public void RemoveBaseStats()
    {
        // Index 45 is the base stats slot. It must stay the same index the matching Add and getter
        // use, or removal would clear a different component.
        RemoveComponent(45);
    }

    /// <summary>
    /// The getter casts whatever sits at index 46, so it should be guarded by hasBattleSite. Index
    /// 46 must match the context's component table and be unique per component type.
    /// </summary>
    public BattleSite battleSite { get { return (BattleSite)GetComponent(46); } }

    public bool hasBattleSite { get { return HasComponent(46); } }

    /// <summary>
    /// Each Add and Replace method follows the same order: fetch an instance through
    /// CreateComponent, which may hand back a reused object, assign every field, and only then add
    /// it. Assigning before AddComponent means listeners that run on the add see the new value
    /// rather than a leftover value from a reused instance.
    /// </summary>
    public void AddBattleSite(float newTimeRemaining) {
        var index = 46;
        var component = (BattleSite)CreateComponent(index, typeof(BattleSite));
        component.timeRemaining = newTimeRemaining;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace works whether or not a battle site is already present, so it can be used without a
    /// hasBattleSite check. Add is the call for when the component is known to be absent.
    /// </summary>
    public void ReplaceBattleSite(float newTimeRemaining) {
        var index = 46;
        var component = (BattleSite)CreateComponent(index, typeof(BattleSite));
        component.timeRemaining = newTimeRemaining;
        ReplaceComponent(index, component);
    }

    public void RemoveBattleSite() {
        RemoveComponent(46);
    }

    public BattleSiteSpawningTimer battleSiteSpawningTimer { get { return (BattleSiteSpawningTimer)GetComponent(47); } }

    public bool hasBattleSiteSpawningTimer { get { return HasComponent(47); } }

    public void AddBattleSiteSpawningTimer(float newTimerLeft) {
        var index = 47;
        var component = (BattleSiteSpawningTimer)CreateComponent(index, typeof(BattleSiteSpawningTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    public void ReplaceBattleSiteSpawningTimer(float newTimerLeft) {
        var index = 47;
        var component = (BattleSiteSpawningTimer)CreateComponent(index, typeof(BattleSiteSpawningTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveBattleSiteSpawningTimer() {
        RemoveComponent(47);
    }

    public Blip blip { get { return (Blip)GetComponent(48); } }

    public bool hasBlip { get { return HasComponent(48); } }

    public void AddBlip(float newSize) {
        var index = 48;
        var component = (Blip)CreateComponent(index, typeof(Blip));
        component.size = newSize;
        AddComponent(index, component);
    }

    public void ReplaceBlip(float newSize) {
        var index = 48;
        var component = (Blip)CreateComponent(index, typeof(Blip));
        component.size = newSize;
        ReplaceComponent(index, component);
    }

    public void RemoveBlip() {
        RemoveComponent(48);
    }

    public CameraFocusRequest cameraFocusRequest { get { return (CameraFocusRequest)GetComponent(49); } }

    public bool hasCameraFocusRequest { get { return HasComponent(49); } }

    /// <summary>
    /// The focus point is copied in because Vector3 is a value type, so later changes to the
    /// caller's vector do not move the camera request.
    /// </summary>
    public void AddCameraFocusRequest(Vector3 newV) {
        var index = 49;
        var component = (CameraFocusRequest)CreateComponent(index, typeof(CameraFocusRequest));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceCameraFocusRequest(Vector3 newV) {
        var index = 49;
        var component = (CameraFocusRequest)CreateComponent(index, typeof(CameraFocusRequest));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCameraFocusRequest() {
        RemoveComponent(49);
    }

    public CameraFollowTarget cameraFollowTarget { get { return (CameraFollowTarget)GetComponent(50); } }

    public bool hasCameraFollowTarget { get { return HasComponent(50); } }

    /// <summary>
    /// The id is a plain int naming another entity. Nothing here checks that such an entity exists
    /// or is still alive.
    /// </summary>
    public void AddCameraFollowTarget(int newId) {
        var index = 50;
        var component = (CameraFollowTarget)CreateComponent(index, typeof(CameraFollowTarget));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceCameraFollowTarget(int newId) {
        var index = 50;
        var component = (CameraFollowTarget)CreateComponent(index, typeof(CameraFollowTarget));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveCameraFollowTarget() {
        RemoveComponent(50);
    }

    /// <summary>
    /// Flag components carry no data, so presence alone is the state: the getter only checks
    /// whether index 51 is set, and the setter adds or removes the component.
    /// </summary>
    public bool isCloaked {
        get { return HasComponent(51); }
        set {
            // Only a real change touches the entity. Setting true when already cloaked would
            // otherwise add index 51 twice, and setting false when absent would remove a component
            // that is not there.
            if (value != isCloaked) {
                var index = 51;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // A pooled instance is reused when the pool for this index has one. Otherwise
                    // the single shared cloakedComponent instance is added, so every cloaked
                    // entity may hold the same object and nothing may be stored in it.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : cloakedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// This component lives in a shared namespace and sits at index 8, a low index shared with
    /// other contexts, unlike the overworld-only components from 45 up. Renumbering it here alone
    /// would split it from those contexts.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkPersistent contextLinkPersistent { get { return (PhantomBrigade.Components.ContextLinkPersistent)GetComponent(8); } }

    public bool hasContextLinkPersistent { get { return HasComponent(8); } }

    public void AddContextLinkPersistent(int newId) {
        var index = 8;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceContextLinkPersistent(int newId) {
        var index = 8;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkPersistent() {
        RemoveComponent(8);
    }

    public ConvoySpawningTimer convoySpawningTimer { get { return (ConvoySpawningTimer)GetComponent(52); } }

    public bool hasConvoySpawningTimer { get { return HasComponent(52); } }

    public void AddConvoySpawningTimer(float newTimerLeft) {
        var index = 52;
        var component = (ConvoySpawningTimer)CreateComponent(index, typeof(ConvoySpawningTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    public void ReplaceConvoySpawningTimer(float newTimerLeft) {
        var index = 52;
        var component = (ConvoySpawningTimer)CreateComponent(index, typeof(ConvoySpawningTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveConvoySpawningTimer() {
        RemoveComponent(52);
    }

    /// <summary>
    /// The convoy squad flag follows the same pattern as isCloaked. When the pool is empty, the
    /// shared convoySquadComponent is reused across entities, so the instance must carry no
    /// per-entity state.
    /// </summary>
    public bool isConvoySquad {
        get { return HasComponent(53); }
        set {
            if (value != isConvoySquad) {
                var index = 53;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : convoySquadComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public CurrentAIOrder currentAIOrder { get { return (CurrentAIOrder)GetComponent(54); } }

    public bool hasCurrentAIOrder { get { return HasComponent(54); } }

    public void AddCurrentAIOrder(string newBehaviorKey) {
        var index = 54;
        var component = (CurrentAIOrder)CreateComponent(index, typeof(CurrentAIOrder));
        component.behaviorKey = newBehaviorKey;
        AddComponent(index, component);
    }

    public void ReplaceCurrentAIOrder(string newBehaviorKey) {
        var index = 54;
        var component = (CurrentAIOrder)CreateComponent(index, typeof(CurrentAIOrder));
        component.behaviorKey = newBehaviorKey;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentAIOrder() {
        RemoveComponent(54);
    }

    /// <summary>
    /// The blueprint key at index 18 holds a string, while the data link at index 20 holds the
    /// resolved container. The two are set separately and nothing here keeps them in step, so
    /// changing the key does not refresh the link.
    /// </summary>
    public PhantomBrigade.Data.DataKeyOverworldEntityBlueprint dataKeyOverworldEntityBlueprint { get { return (PhantomBrigade.Data.DataKeyOverworldEntityBlueprint)GetComponent(18); } }

    public bool hasDataKeyOverworldEntityBlueprint { get { return HasComponent(18); } }

    public void AddDataKeyOverworldEntityBlueprint(string newS) {
        var index = 18;
        var component = (PhantomBrigade.Data.DataKeyOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldEntityBlueprint));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyOverworldEntityBlueprint(string newS) {
        var index = 18;
        var component = (PhantomBrigade.Data.DataKeyOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldEntityBlueprint));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyOverworldEntityBlueprint() {
        RemoveComponent(18);
    }

    public PhantomBrigade.Data.DataKeyOverworldProvince dataKeyOverworldProvince { get { return (PhantomBrigade.Data.DataKeyOverworldProvince)GetComponent(19); } }

    public bool hasDataKeyOverworldProvince { get { return HasComponent(19); } }

    public void AddDataKeyOverworldProvince(string newS) {
        var index = 19;
        var component = (PhantomBrigade.Data.DataKeyOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldProvince));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyOverworldProvince(string newS) {
        var index = 19;
        var component = (PhantomBrigade.Data.DataKeyOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldProvince));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyOverworldProvince() {
        RemoveComponent(19);
    }

    public PhantomBrigade.Data.DataLinkOverworldEntityBlueprint dataLinkOverworldEntityBlueprint { get { return (PhantomBrigade.Data.DataLinkOverworldEntityBlueprint)GetComponent(20); } }

    public bool hasDataLinkOverworldEntityBlueprint { get { return HasComponent(20); } }

    /// <summary>
    /// Only the reference to newData is stored; the container is not copied. Every entity linked to
    /// the same blueprint therefore sees edits made to it.
    /// </summary>
    public void AddDataLinkOverworldEntityBlueprint(PhantomBrigade.Data.DataContainerOverworldEntityBlueprint newData) {
        var index = 20;
        var component = (PhantomBrigade.Data.DataLinkOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldEntityBlueprint));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkOverworldEntityBlueprint(PhantomBrigade.Data.DataContainerOverworldEntityBlueprint newData) {
        var index = 20;
        var component = (PhantomBrigade.Data.DataLinkOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldEntityBlueprint));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkOverworldEntityBlueprint() {
        RemoveComponent(20);
    }

    public PhantomBrigade.Data.DataLinkOverworldProvince dataLinkOverworldProvince { get { return (PhantomBrigade.Data.DataLinkOverworldProvince)GetComponent(21); } }

    public bool hasDataLinkOverworldProvince { get { return HasComponent(21); } }

    public void AddDataLinkOverworldProvince(PhantomBrigade.Data.DataContainerOverworldProvinceBlueprint newData) {
        var index = 21;
        var component = (PhantomBrigade.Data.DataLinkOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldProvince));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkOverworldProvince(PhantomBrigade.Data.DataContainerOverworldProvinceBlueprint newData) {
        var index = 21;
        var component = (PhantomBrigade.Data.DataLinkOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldProvince));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkOverworldProvince() {
        RemoveComponent(21);
    }

    /// <summary>
    /// Deployed is a flag. Setting it to a value it already has does nothing, so repeated
    /// assignments in a loop cause no add or remove traffic.
    /// </summary>
    public bool isDeployed {
        get { return HasComponent(55); }
        set {
            if (value != isDeployed) {
                var index = 55;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : deployedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public DestinationEntity destinationEntity { get { return (DestinationEntity)GetComponent(56); } }

    public bool hasDestinationEntity { get { return HasComponent(56); } }

    public void AddDestinationEntity(int newId) {
        var index = 56;
        var component = (DestinationEntity)CreateComponent(index, typeof(DestinationEntity));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceDestinationEntity(int newId) {
        var index = 56;
        var component = (DestinationEntity)CreateComponent(index, typeof(DestinationEntity));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveDestinationEntity() {
        RemoveComponent(56);
    }

    public DestinationNodeId destinationNodeId { get { return (DestinationNodeId)GetComponent(57); } }

    public bool hasDestinationNodeId { get { return HasComponent(57); } }

    /// <summary>
    /// The node id is stored as given. No range check is made, so a negative or out-of-range value
    /// is kept unchanged.
    /// </summary>
    public void AddDestinationNodeId(int newI) {
        var index = 57;
        var component = (DestinationNodeId)CreateComponent(index, typeof(DestinationNodeId));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceDestinationNodeId(int newI) {
        var index = 57;
        var component = (DestinationNodeId)CreateComponent(index, typeof(DestinationNodeId));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveDestinationNodeId() {
        RemoveComponent(57);
    }

    public DestinationPosition destinationPosition { get { return (DestinationPosition)GetComponent(58); } }

    public bool hasDestinationPosition { get { return HasComponent(58); } }

    public void AddDestinationPosition(Vector3 newV) {
        var index = 58;
        var component = (DestinationPosition)CreateComponent(index, typeof(DestinationPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceDestinationPosition(Vector3 newV) {
        var index = 58;
        var component = (DestinationPosition)CreateComponent(index, typeof(DestinationPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveDestinationPosition() {
        RemoveComponent(58);
    }

    /// <summary>
    /// The destination-reached flag is separate from the destination components at 56 to 58.
    /// Clearing a destination does not clear this flag; callers must reset it themselves.
    /// </summary>
    public bool isDestinationReached {
        get { return HasComponent(59); }
        set {
            if (value != isDestinationReached) {
                var index = 59;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : destinationReachedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The destroyed flag sits at the shared low index 9, alongside index 8. It only marks the
    /// entity and does not tear it down here; whatever watches this component must act on it.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(9); }
        set {
            if (value != isDestroyed) {
                var index = 9;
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
    /// The destroyed-later flag at index 60 is a distinct component from isDestroyed at index 9. An
    /// entity can carry both, and setting one does not set the other.
    /// </summary>
    public bool isDestroyedLater {
        get { return HasComponent(60); }
        set {
            if (value != isDestroyedLater) {
                var index = 60;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : destroyedLaterComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public bool isDetectable {
        get { return HasComponent(61); }
        set {
            if (value != isDetectable) {
                var index = 61;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : detectableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public DirectionTarget directionTarget { get { return (DirectionTarget)GetComponent(62); } }

    public bool hasDirectionTarget { get { return HasComponent(62); } }

    public void AddDirectionTarget(Vector3 newV) {
        var index = 62;
        var component = (DirectionTarget)CreateComponent(index, typeof(DirectionTarget));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceDirectionTarget(Vector3 newV) {
        var index = 62;
        var component = (DirectionTarget)CreateComponent(index, typeof(DirectionTarget));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveDirectionTarget() {
        RemoveComponent(62);
    }

    public EntitySpawningManager entitySpawningManager { get { return (EntitySpawningManager)GetComponent(63); } }

    public bool hasEntitySpawningManager { get { return HasComponent(63); } }

    /// <summary>
    /// The queue is stored by reference. Requests enqueued on the caller's queue after this call
    /// show up in the component without a Replace, and a Replace with the same queue swaps in no
    /// new data.
    /// </summary>
    public void AddEntitySpawningManager(Queue<EntitySpawningManager.SpawnRequest> newRequestQueue) {
        var index = 63;
        var component = (EntitySpawningManager)CreateComponent(index, typeof(EntitySpawningManager));
        component.requestQueue = newRequestQueue;
        AddComponent(index, component);
    }

    public void ReplaceEntitySpawningManager(Queue<EntitySpawningManager.SpawnRequest> newRequestQueue) {
        var index = 63;
        var component = (EntitySpawningManager)CreateComponent(index, typeof(EntitySpawningManager));
        component.requestQueue = newRequestQueue;
        ReplaceComponent(index, component);
    }

    public void RemoveEntitySpawningManager() {
        RemoveComponent(63);
    }

    /// <summary>
    /// The availability refresh flag uses the same pooled-or-shared add as the other flags. It is
    /// set and cleared by presence only, with no payload.
    /// </summary>
    public bool isEventAvailabilityRefresh {
        get { return HasComponent(64); }
        set {
            if (value != isEventAvailabilityRefresh) {
                var index = 64;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : eventAvailabilityRefreshComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The long, medium and short cooldowns are three independent components at 65, 66 and 67. Each
    /// holds its own float, and nothing here orders or links their values.
    /// </summary>
    public EventEvaluationCooldownLong eventEvaluationCooldownLong { get { return (EventEvaluationCooldownLong)GetComponent(65); } }

    public bool hasEventEvaluationCooldownLong { get { return HasComponent(65); } }

    public void AddEventEvaluationCooldownLong(float newF) {
        var index = 65;
        var component = (EventEvaluationCooldownLong)CreateComponent(index, typeof(EventEvaluationCooldownLong));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceEventEvaluationCooldownLong(float newF) {
        var index = 65;
        var component = (EventEvaluationCooldownLong)CreateComponent(index, typeof(EventEvaluationCooldownLong));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveEventEvaluationCooldownLong() {
        RemoveComponent(65);
    }

    public EventEvaluationCooldownMedium eventEvaluationCooldownMedium { get { return (EventEvaluationCooldownMedium)GetComponent(66); } }

    public bool hasEventEvaluationCooldownMedium { get { return HasComponent(66); } }

    public void AddEventEvaluationCooldownMedium(float newF) {
        var index = 66;
        var component = (EventEvaluationCooldownMedium)CreateComponent(index, typeof(EventEvaluationCooldownMedium));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceEventEvaluationCooldownMedium(float newF) {
        var index = 66;
        var component = (EventEvaluationCooldownMedium)CreateComponent(index, typeof(EventEvaluationCooldownMedium));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveEventEvaluationCooldownMedium() {
        RemoveComponent(66);
    }

    public EventEvaluationCooldownShort eventEvaluationCooldownShort { get { return (EventEvaluationCooldownShort)GetComponent(67); } }

    public bool hasEventEvaluationCooldownShort { get { return HasComponent(67); } }

    public void AddEventEvaluationCooldownShort(float newF) {
        var index = 67;
        var component = (EventEvaluationCooldownShort)CreateComponent(index, typeof(EventEvaluationCooldownShort));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceEventEvaluationCooldownShort(float newF) {
        var index = 67;
        var component = (EventEvaluationCooldownShort)CreateComponent(index, typeof(EventEvaluationCooldownShort));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveEventEvaluationCooldownShort() {
        RemoveComponent(67);
    }

    public EventHistory eventHistory { get { return (EventHistory)GetComponent(68); } }

    public bool hasEventHistory { get { return HasComponent(68); } }

    /// <summary>
    /// The list is stored by reference, so records appended to it later by the caller appear in the
    /// component. Passing null stores null, and readers of records must allow for that.
    /// </summary>
    public void AddEventHistory(List<EventHistory.Record> newRecords) {
        var index = 68;
        var component = (EventHistory)CreateComponent(index, typeof(EventHistory));
        component.records = newRecords;
        AddComponent(index, component);
    }
}
