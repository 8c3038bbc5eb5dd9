/*
 * Gives OverworldEntity typed access to Entitas components, each picked by its slot number in
 * OverworldComponentsLookup. Components that carry data get a casting getter, a has-check, and
 * Add, Replace and Remove methods; Add and Replace both get an instance from CreateComponent, fill
 * its one field, then hand it to the entity. Components without data are exposed as a bool
 * property whose setter adds or removes the component. The entity's own component array is the
 * only state these members touch, so any change they make raises the entity's component events and
 * updates the groups that match on it.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;
using Entitas;
using UnityEngine;

public sealed partial class OverworldEntity
{
    /// <summary>
    /// Entitas RemoveComponent throws when the entity lacks the component, so callers should check
    /// hasBaseStats first; the removed instance goes back to the component pool for reuse.
    /// </summary>
    public void RemoveBaseStats()
    {
        RemoveComponent(OverworldComponentsLookup.BaseStats);
    }

    /// <summary>
    /// GetComponent throws when the component is absent rather than returning null, so read this
    /// only after hasBattleSite is true; the cast cannot fail because the slot only ever receives a
    /// BattleSite.
    /// </summary>
    public BattleSite battleSite { get { return (BattleSite)GetComponent(OverworldComponentsLookup.BattleSite); } }

    public bool hasBattleSite { get { return HasComponent(OverworldComponentsLookup.BattleSite); } }

    /// <summary>
    /// Add throws if the entity already has a BattleSite; use ReplaceBattleSite when the component
    /// may already exist.
    /// </summary>
    public void AddBattleSite(float newTimeRemaining) {
        var index = OverworldComponentsLookup.BattleSite;
        // CreateComponent pops a pooled instance when one exists and only allocates when the pool
        // is empty, so the instance may hold an earlier entity's value until the next line
        // overwrites it.
        var component = (BattleSite)CreateComponent(index, typeof(BattleSite));
        component.timeRemaining = newTimeRemaining;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace adds the component when absent and swaps it when present, returning the old instance
    /// to the pool; it raises a replaced event, so reactive systems see the change, unlike writing
    /// timeRemaining on the existing component directly.
    /// </summary>
    public void ReplaceBattleSite(float newTimeRemaining) {
        var index = OverworldComponentsLookup.BattleSite;
        var component = (BattleSite)CreateComponent(index, typeof(BattleSite));
        component.timeRemaining = newTimeRemaining;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws when no BattleSite is present; the instance returns to the pool, so any reference
    /// kept to it may later be reused by another entity.
    /// </summary>
    public void RemoveBattleSite() {
        RemoveComponent(OverworldComponentsLookup.BattleSite);
    }

    /// <summary>
    /// Read only after hasBattleSiteSpawningTimer is true, since GetComponent throws on a missing
    /// component.
    /// </summary>
    public BattleSiteSpawningTimer battleSiteSpawningTimer { get { return (BattleSiteSpawningTimer)GetComponent(OverworldComponentsLookup.BattleSiteSpawningTimer); } }

    public bool hasBattleSiteSpawningTimer { get { return HasComponent(OverworldComponentsLookup.BattleSiteSpawningTimer); } }

    /// <summary>
    /// Throws if the timer already exists; a countdown that is reset each tick belongs in
    /// ReplaceBattleSiteSpawningTimer instead.
    /// </summary>
    public void AddBattleSiteSpawningTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.BattleSiteSpawningTimer;
        var component = (BattleSiteSpawningTimer)CreateComponent(index, typeof(BattleSiteSpawningTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call takes a fresh or pooled instance instead of changing the current one in place, so
    /// the old timer object is handed back to the pool after the swap.
    /// </summary>
    public void ReplaceBattleSiteSpawningTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.BattleSiteSpawningTimer;
        var component = (BattleSiteSpawningTimer)CreateComponent(index, typeof(BattleSiteSpawningTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveBattleSiteSpawningTimer() {
        RemoveComponent(OverworldComponentsLookup.BattleSiteSpawningTimer);
    }

    /// <summary>
    /// Throws when absent; check hasBlip first.
    /// </summary>
    public Blip blip { get { return (Blip)GetComponent(OverworldComponentsLookup.Blip); } }

    public bool hasBlip { get { return HasComponent(OverworldComponentsLookup.Blip); } }

    /// <summary>
    /// The pooled instance keeps its previous size until it is set here, so size must always be
    /// assigned before AddComponent.
    /// </summary>
    public void AddBlip(float newSize) {
        var index = OverworldComponentsLookup.Blip;
        var component = (Blip)CreateComponent(index, typeof(Blip));
        component.size = newSize;
        AddComponent(index, component);
    }

    public void ReplaceBlip(float newSize) {
        var index = OverworldComponentsLookup.Blip;
        var component = (Blip)CreateComponent(index, typeof(Blip));
        component.size = newSize;
        ReplaceComponent(index, component);
    }

    public void RemoveBlip() {
        RemoveComponent(OverworldComponentsLookup.Blip);
    }

    /// <summary>
    /// Read only after hasCameraFocusRequest; the returned component is the live instance, and
    /// changing its v field directly raises no replaced event.
    /// </summary>
    public CameraFocusRequest cameraFocusRequest { get { return (CameraFocusRequest)GetComponent(OverworldComponentsLookup.CameraFocusRequest); } }

    public bool hasCameraFocusRequest { get { return HasComponent(OverworldComponentsLookup.CameraFocusRequest); } }

    /// <summary>
    /// Adding raises the entity's component-added event, which is how systems matching on this
    /// component pick the request up; a second Add before removal throws.
    /// </summary>
    public void AddCameraFocusRequest(Vector3 newV) {
        var index = OverworldComponentsLookup.CameraFocusRequest;
        var component = (CameraFocusRequest)CreateComponent(index, typeof(CameraFocusRequest));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use this when a request may already be pending; it overwrites the stored Vector3 with newV
    /// instead of throwing.
    /// </summary>
    public void ReplaceCameraFocusRequest(Vector3 newV) {
        var index = OverworldComponentsLookup.CameraFocusRequest;
        var component = (CameraFocusRequest)CreateComponent(index, typeof(CameraFocusRequest));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCameraFocusRequest() {
        RemoveComponent(OverworldComponentsLookup.CameraFocusRequest);
    }

    /// <summary>
    /// Throws when absent; the stored id is a plain int, so nothing here checks that it still
    /// refers to a live entity.
    /// </summary>
    public CameraFollowTarget cameraFollowTarget { get { return (CameraFollowTarget)GetComponent(OverworldComponentsLookup.CameraFollowTarget); } }

    public bool hasCameraFollowTarget { get { return HasComponent(OverworldComponentsLookup.CameraFollowTarget); } }

    /// <summary>
    /// Stores the int as given; no lookup or range check happens here.
    /// </summary>
    public void AddCameraFollowTarget(int newId) {
        var index = OverworldComponentsLookup.CameraFollowTarget;
        var component = (CameraFollowTarget)CreateComponent(index, typeof(CameraFollowTarget));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceCameraFollowTarget(int newId) {
        var index = OverworldComponentsLookup.CameraFollowTarget;
        var component = (CameraFollowTarget)CreateComponent(index, typeof(CameraFollowTarget));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveCameraFollowTarget() {
        RemoveComponent(OverworldComponentsLookup.CameraFollowTarget);
    }

    /// <summary>
    /// Flag component: having the component means true and lacking it means false, with no data of
    /// its own.
    /// </summary>
    public bool isCloaked {
        get { return HasComponent(OverworldComponentsLookup.Cloaked); }
        set {
            // This comparison keeps the setter idempotent: setting true twice would otherwise make
            // AddComponent throw, and setting false on an entity without the flag would make
            // RemoveComponent throw.
            if (value != isCloaked) {
                var index = OverworldComponentsLookup.Cloaked;
                if (value) {
                    // Flag instances are taken from this entity's pool for the Cloaked slot, so
                    // setting the flag does not allocate when an earlier removal left an instance
                    // behind.
                    var componentPool = GetComponentPool(index);
                    // With an empty pool the cloakedComponent instance is added instead of
                    // creating a new object.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : cloakedComponent;

                    AddComponent(index, component);
                } else {
                    // Removal pushes the instance onto the pool, where the next true assignment on
                    // this entity can pop it.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The type comes from PhantomBrigade.Components, not the overworld namespace, but it is stored
    /// in the ContextLinkPersistent slot of this entity's lookup like the rest.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkPersistent contextLinkPersistent { get { return (PhantomBrigade.Components.ContextLinkPersistent)GetComponent(OverworldComponentsLookup.ContextLinkPersistent); } }

    public bool hasContextLinkPersistent { get { return HasComponent(OverworldComponentsLookup.ContextLinkPersistent); } }

    /// <summary>
    /// Throws if the entity already holds a ContextLinkPersistent; the id is stored without
    /// validation.
    /// </summary>
    public void AddContextLinkPersistent(int newId) {
        var index = OverworldComponentsLookup.ContextLinkPersistent;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceContextLinkPersistent(int newId) {
        var index = OverworldComponentsLookup.ContextLinkPersistent;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkPersistent() {
        RemoveComponent(OverworldComponentsLookup.ContextLinkPersistent);
    }

    /// <summary>
    /// Throws when absent; check hasConvoySpawningTimer first.
    /// </summary>
    public ConvoySpawningTimer convoySpawningTimer { get { return (ConvoySpawningTimer)GetComponent(OverworldComponentsLookup.ConvoySpawningTimer); } }

    public bool hasConvoySpawningTimer { get { return HasComponent(OverworldComponentsLookup.ConvoySpawningTimer); } }

    /// <summary>
    /// Throws if a convoy timer is already present; ReplaceConvoySpawningTimer covers both the
    /// first set and later updates.
    /// </summary>
    public void AddConvoySpawningTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.ConvoySpawningTimer;
        var component = (ConvoySpawningTimer)CreateComponent(index, typeof(ConvoySpawningTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    public void ReplaceConvoySpawningTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.ConvoySpawningTimer;
        var component = (ConvoySpawningTimer)CreateComponent(index, typeof(ConvoySpawningTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveConvoySpawningTimer() {
        RemoveComponent(OverworldComponentsLookup.ConvoySpawningTimer);
    }

    /// <summary>
    /// Same pattern as isCloaked: the early equality check makes repeated writes of the same value
    /// do nothing instead of throwing.
    /// </summary>
    public bool isConvoySquad {
        get { return HasComponent(OverworldComponentsLookup.ConvoySquad); }
        set {
            if (value != isConvoySquad) {
                var index = OverworldComponentsLookup.ConvoySquad;
                if (value) {
                    // Pooled instances are reused before falling back to convoySquadComponent.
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

    /// <summary>
    /// Throws when absent; check hasCurrentAIOrder before reading behaviorKey.
    /// </summary>
    public CurrentAIOrder currentAIOrder { get { return (CurrentAIOrder)GetComponent(OverworldComponentsLookup.CurrentAIOrder); } }

    public bool hasCurrentAIOrder { get { return HasComponent(OverworldComponentsLookup.CurrentAIOrder); } }

    /// <summary>
    /// The string is stored as given; an empty or null behaviorKey is accepted here without checks.
    /// </summary>
    public void AddCurrentAIOrder(string newBehaviorKey) {
        var index = OverworldComponentsLookup.CurrentAIOrder;
        var component = (CurrentAIOrder)CreateComponent(index, typeof(CurrentAIOrder));
        component.behaviorKey = newBehaviorKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing raises the replaced event even if newBehaviorKey equals the current key, because
    /// the comparison is never made.
    /// </summary>
    public void ReplaceCurrentAIOrder(string newBehaviorKey) {
        var index = OverworldComponentsLookup.CurrentAIOrder;
        var component = (CurrentAIOrder)CreateComponent(index, typeof(CurrentAIOrder));
        component.behaviorKey = newBehaviorKey;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentAIOrder() {
        RemoveComponent(OverworldComponentsLookup.CurrentAIOrder);
    }

    /// <summary>
    /// Read only after hasDataKeyOverworldEntityBlueprint; GetComponent throws otherwise.
    /// </summary>
    public PhantomBrigade.Data.DataKeyOverworldEntityBlueprint dataKeyOverworldEntityBlueprint { get { return (PhantomBrigade.Data.DataKeyOverworldEntityBlueprint)GetComponent(OverworldComponentsLookup.DataKeyOverworldEntityBlueprint); } }

    public bool hasDataKeyOverworldEntityBlueprint { get { return HasComponent(OverworldComponentsLookup.DataKeyOverworldEntityBlueprint); } }

    /// <summary>
    /// newS is stored unchecked; nothing here confirms it matches any blueprint.
    /// </summary>
    public void AddDataKeyOverworldEntityBlueprint(string newS) {
        var index = OverworldComponentsLookup.DataKeyOverworldEntityBlueprint;
        var component = (PhantomBrigade.Data.DataKeyOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldEntityBlueprint));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces or adds; no check is made that the DataLink component on the same entity agrees
    /// with the new key.
    /// </summary>
    public void ReplaceDataKeyOverworldEntityBlueprint(string newS) {
        var index = OverworldComponentsLookup.DataKeyOverworldEntityBlueprint;
        var component = (PhantomBrigade.Data.DataKeyOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldEntityBlueprint));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyOverworldEntityBlueprint() {
        RemoveComponent(OverworldComponentsLookup.DataKeyOverworldEntityBlueprint);
    }

    /// <summary>
    /// Read only after hasDataKeyOverworldProvince, since a missing component throws.
    /// </summary>
    public PhantomBrigade.Data.DataKeyOverworldProvince dataKeyOverworldProvince { get { return (PhantomBrigade.Data.DataKeyOverworldProvince)GetComponent(OverworldComponentsLookup.DataKeyOverworldProvince); } }

    public bool hasDataKeyOverworldProvince { get { return HasComponent(OverworldComponentsLookup.DataKeyOverworldProvince); } }

    /// <summary>
    /// Throws if a province key is already present; newS is stored as given.
    /// </summary>
    public void AddDataKeyOverworldProvince(string newS) {
        var index = OverworldComponentsLookup.DataKeyOverworldProvince;
        var component = (PhantomBrigade.Data.DataKeyOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldProvince));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceDataKeyOverworldProvince(string newS) {
        var index = OverworldComponentsLookup.DataKeyOverworldProvince;
        var component = (PhantomBrigade.Data.DataKeyOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldProvince));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveDataKeyOverworldProvince() {
        RemoveComponent(OverworldComponentsLookup.DataKeyOverworldProvince);
    }

    /// <summary>
    /// The returned component holds a reference to a DataContainerOverworldEntityBlueprint; read it
    /// only after hasDataLinkOverworldEntityBlueprint is true.
    /// </summary>
    public PhantomBrigade.Data.DataLinkOverworldEntityBlueprint dataLinkOverworldEntityBlueprint { get { return (PhantomBrigade.Data.DataLinkOverworldEntityBlueprint)GetComponent(OverworldComponentsLookup.DataLinkOverworldEntityBlueprint); } }

    public bool hasDataLinkOverworldEntityBlueprint { get { return HasComponent(OverworldComponentsLookup.DataLinkOverworldEntityBlueprint); } }

    /// <summary>
    /// Stores the container reference itself; later changes made through that reference are visible
    /// here without any component event.
    /// </summary>
    public void AddDataLinkOverworldEntityBlueprint(PhantomBrigade.Data.DataContainerOverworldEntityBlueprint newData) {
        var index = OverworldComponentsLookup.DataLinkOverworldEntityBlueprint;
        var component = (PhantomBrigade.Data.DataLinkOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldEntityBlueprint));
        component.data = newData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in the new container reference and raises a replaced event; the old component instance
    /// is pooled, not the container.
    /// </summary>
    public void ReplaceDataLinkOverworldEntityBlueprint(PhantomBrigade.Data.DataContainerOverworldEntityBlueprint newData) {
        var index = OverworldComponentsLookup.DataLinkOverworldEntityBlueprint;
        var component = (PhantomBrigade.Data.DataLinkOverworldEntityBlueprint)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldEntityBlueprint));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkOverworldEntityBlueprint() {
        RemoveComponent(OverworldComponentsLookup.DataLinkOverworldEntityBlueprint);
    }

    /// <summary>
    /// Despite the name, the data field holds a DataContainerOverworldProvinceBlueprint; check
    /// hasDataLinkOverworldProvince before reading.
    /// </summary>
    public PhantomBrigade.Data.DataLinkOverworldProvince dataLinkOverworldProvince { get { return (PhantomBrigade.Data.DataLinkOverworldProvince)GetComponent(OverworldComponentsLookup.DataLinkOverworldProvince); } }

    public bool hasDataLinkOverworldProvince { get { return HasComponent(OverworldComponentsLookup.DataLinkOverworldProvince); } }

    /// <summary>
    /// Stores the reference as given; a null container is not rejected here.
    /// </summary>
    public void AddDataLinkOverworldProvince(PhantomBrigade.Data.DataContainerOverworldProvinceBlueprint newData) {
        var index = OverworldComponentsLookup.DataLinkOverworldProvince;
        var component = (PhantomBrigade.Data.DataLinkOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldProvince));
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkOverworldProvince(PhantomBrigade.Data.DataContainerOverworldProvinceBlueprint newData) {
        var index = OverworldComponentsLookup.DataLinkOverworldProvince;
        var component = (PhantomBrigade.Data.DataLinkOverworldProvince)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldProvince));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkOverworldProvince() {
        RemoveComponent(OverworldComponentsLookup.DataLinkOverworldProvince);
    }

    /// <summary>
    /// Flag property; the inequality check guards AddComponent and RemoveComponent against the
    /// duplicate and missing cases that would throw.
    /// </summary>
    public bool isDeployed {
        get { return HasComponent(OverworldComponentsLookup.Deployed); }
        set {
            if (value != isDeployed) {
                var index = OverworldComponentsLookup.Deployed;
                if (value) {
                    // Reuses a pooled instance first, otherwise falls back to deployedComponent.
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

    /// <summary>
    /// Throws when absent; the id is a plain int with no liveness check here.
    /// </summary>
    public DestinationEntity destinationEntity { get { return (DestinationEntity)GetComponent(OverworldComponentsLookup.DestinationEntity); } }

    public bool hasDestinationEntity { get { return HasComponent(OverworldComponentsLookup.DestinationEntity); } }

    /// <summary>
    /// Throws if a destination entity is already set; ReplaceDestinationEntity handles retargeting.
    /// </summary>
    public void AddDestinationEntity(int newId) {
        var index = OverworldComponentsLookup.DestinationEntity;
        var component = (DestinationEntity)CreateComponent(index, typeof(DestinationEntity));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceDestinationEntity(int newId) {
        var index = OverworldComponentsLookup.DestinationEntity;
        var component = (DestinationEntity)CreateComponent(index, typeof(DestinationEntity));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveDestinationEntity() {
        RemoveComponent(OverworldComponentsLookup.DestinationEntity);
    }

    /// <summary>
    /// Read only after hasDestinationNodeId; GetComponent throws otherwise.
    /// </summary>
    public DestinationNodeId destinationNodeId { get { return (DestinationNodeId)GetComponent(OverworldComponentsLookup.DestinationNodeId); } }

    public bool hasDestinationNodeId { get { return HasComponent(OverworldComponentsLookup.DestinationNodeId); } }

    /// <summary>
    /// Stores newI unchecked; no range check against any node list is made here.
    /// </summary>
    public void AddDestinationNodeId(int newI) {
        var index = OverworldComponentsLookup.DestinationNodeId;
        var component = (DestinationNodeId)CreateComponent(index, typeof(DestinationNodeId));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceDestinationNodeId(int newI) {
        var index = OverworldComponentsLookup.DestinationNodeId;
        var component = (DestinationNodeId)CreateComponent(index, typeof(DestinationNodeId));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveDestinationNodeId() {
        RemoveComponent(OverworldComponentsLookup.DestinationNodeId);
    }

    /// <summary>
    /// Throws when absent; check hasDestinationPosition first.
    /// </summary>
    public DestinationPosition destinationPosition { get { return (DestinationPosition)GetComponent(OverworldComponentsLookup.DestinationPosition); } }

    public bool hasDestinationPosition { get { return HasComponent(OverworldComponentsLookup.DestinationPosition); } }

    /// <summary>
    /// Throws if a destination position already exists; use ReplaceDestinationPosition to move it.
    /// </summary>
    public void AddDestinationPosition(Vector3 newV) {
        var index = OverworldComponentsLookup.DestinationPosition;
        var component = (DestinationPosition)CreateComponent(index, typeof(DestinationPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceDestinationPosition(Vector3 newV) {
        var index = OverworldComponentsLookup.DestinationPosition;
        var component = (DestinationPosition)CreateComponent(index, typeof(DestinationPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveDestinationPosition() {
        RemoveComponent(OverworldComponentsLookup.DestinationPosition);
    }

    /// <summary>
    /// Setting true when already true, or false when already false, does nothing because of the
    /// comparison below.
    /// </summary>
    public bool isDestinationReached {
        get { return HasComponent(OverworldComponentsLookup.DestinationReached); }
        set {
            if (value != isDestinationReached) {
                var index = OverworldComponentsLookup.DestinationReached;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Takes a pooled instance when available, otherwise
                    // destinationReachedComponent.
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
    /// Setting this adds the Destroyed component and raises the added event; the guard keeps
    /// repeated writes from throwing.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(OverworldComponentsLookup.Destroyed); }
        set {
            if (value != isDestroyed) {
                var index = OverworldComponentsLookup.Destroyed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Pooled instance first, otherwise destroyedComponent; this is a separate
                    // component slot from DestroyedLater.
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
    /// A separate component from Destroyed; setting one leaves the other unchanged.
    /// </summary>
    public bool isDestroyedLater {
        get { return HasComponent(OverworldComponentsLookup.DestroyedLater); }
        set {
            if (value != isDestroyedLater) {
                var index = OverworldComponentsLookup.DestroyedLater;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Pooled instance first, otherwise destroyedLaterComponent.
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

    /// <summary>
    /// Flag property; writing the current value is a no-op, so callers need not check it first.
    /// </summary>
    public bool isDetectable {
        get { return HasComponent(OverworldComponentsLookup.Detectable); }
        set {
            if (value != isDetectable) {
                var index = OverworldComponentsLookup.Detectable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Pooled instance first, otherwise detectableComponent.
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

    /// <summary>
    /// Throws when absent; check hasDirectionTarget before reading v.
    /// </summary>
    public DirectionTarget directionTarget { get { return (DirectionTarget)GetComponent(OverworldComponentsLookup.DirectionTarget); } }

    public bool hasDirectionTarget { get { return HasComponent(OverworldComponentsLookup.DirectionTarget); } }

    /// <summary>
    /// Throws if a direction target is already set; use ReplaceDirectionTarget when updating it
    /// each frame.
    /// </summary>
    public void AddDirectionTarget(Vector3 newV) {
        var index = OverworldComponentsLookup.DirectionTarget;
        var component = (DirectionTarget)CreateComponent(index, typeof(DirectionTarget));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceDirectionTarget(Vector3 newV) {
        var index = OverworldComponentsLookup.DirectionTarget;
        var component = (DirectionTarget)CreateComponent(index, typeof(DirectionTarget));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveDirectionTarget() {
        RemoveComponent(OverworldComponentsLookup.DirectionTarget);
    }

    /// <summary>
    /// The returned component exposes its Queue directly, so enqueuing through it changes state
    /// without raising any component event.
    /// </summary>
    public EntitySpawningManager entitySpawningManager { get { return (EntitySpawningManager)GetComponent(OverworldComponentsLookup.EntitySpawningManager); } }

    public bool hasEntitySpawningManager { get { return HasComponent(OverworldComponentsLookup.EntitySpawningManager); } }

    /// <summary>
    /// Stores the queue reference passed in, not a copy; callers that keep the same Queue share it
    /// with this component.
    /// </summary>
    public void AddEntitySpawningManager(Queue<EntitySpawningManager.SpawnRequest> newRequestQueue) {
        var index = OverworldComponentsLookup.EntitySpawningManager;
        var component = (EntitySpawningManager)CreateComponent(index, typeof(EntitySpawningManager));
        component.requestQueue = newRequestQueue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swapping in a new queue drops the old component's reference; requests left in the old queue
    /// stay only in that Queue object.
    /// </summary>
    public void ReplaceEntitySpawningManager(Queue<EntitySpawningManager.SpawnRequest> newRequestQueue) {
        var index = OverworldComponentsLookup.EntitySpawningManager;
        var component = (EntitySpawningManager)CreateComponent(index, typeof(EntitySpawningManager));
        component.requestQueue = newRequestQueue;
        ReplaceComponent(index, component);
    }

    public void RemoveEntitySpawningManager() {
        RemoveComponent(OverworldComponentsLookup.EntitySpawningManager);
    }

    /// <summary>
    /// Flag property; the comparison makes setting true when already set a no-op, so it raises no
    /// second added event.
    /// </summary>
    public bool isEventAvailabilityRefresh {
        get { return HasComponent(OverworldComponentsLookup.EventAvailabilityRefresh); }
        set {
            if (value != isEventAvailabilityRefresh) {
                var index = OverworldComponentsLookup.EventAvailabilityRefresh;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Pooled instance first, otherwise eventAvailabilityRefreshComponent.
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
    /// Throws when absent; this slot is separate from the medium and short cooldown slots, so each
    /// has its own has-check.
    /// </summary>
    public EventEvaluationCooldownLong eventEvaluationCooldownLong { get { return (EventEvaluationCooldownLong)GetComponent(OverworldComponentsLookup.EventEvaluationCooldownLong); } }

    public bool hasEventEvaluationCooldownLong { get { return HasComponent(OverworldComponentsLookup.EventEvaluationCooldownLong); } }

    /// <summary>
    /// Throws if a long cooldown is already present; use ReplaceEventEvaluationCooldownLong to
    /// update or reset it.
    /// </summary>
    public void AddEventEvaluationCooldownLong(float newF) {
        var index = OverworldComponentsLookup.EventEvaluationCooldownLong;
        var component = (EventEvaluationCooldownLong)CreateComponent(index, typeof(EventEvaluationCooldownLong));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceEventEvaluationCooldownLong(float newF) {
        var index = OverworldComponentsLookup.EventEvaluationCooldownLong;
        var component = (EventEvaluationCooldownLong)CreateComponent(index, typeof(EventEvaluationCooldownLong));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveEventEvaluationCooldownLong() {
        RemoveComponent(OverworldComponentsLookup.EventEvaluationCooldownLong);
    }

    /// <summary>
    /// Read only after hasEventEvaluationCooldownMedium; GetComponent throws otherwise.
    /// </summary>
    public EventEvaluationCooldownMedium eventEvaluationCooldownMedium { get { return (EventEvaluationCooldownMedium)GetComponent(OverworldComponentsLookup.EventEvaluationCooldownMedium); } }

    public bool hasEventEvaluationCooldownMedium { get { return HasComponent(OverworldComponentsLookup.EventEvaluationCooldownMedium); } }

    /// <summary>
    /// Throws on a duplicate; newF is stored as given, including zero or negative values.
    /// </summary>
    public void AddEventEvaluationCooldownMedium(float newF) {
        var index = OverworldComponentsLookup.EventEvaluationCooldownMedium;
        var component = (EventEvaluationCooldownMedium)CreateComponent(index, typeof(EventEvaluationCooldownMedium));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceEventEvaluationCooldownMedium(float newF) {
        var index = OverworldComponentsLookup.EventEvaluationCooldownMedium;
        var component = (EventEvaluationCooldownMedium)CreateComponent(index, typeof(EventEvaluationCooldownMedium));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveEventEvaluationCooldownMedium() {
        RemoveComponent(OverworldComponentsLookup.EventEvaluationCooldownMedium);
    }

    /// <summary>
    /// Read only after hasEventEvaluationCooldownShort; GetComponent throws otherwise.
    /// </summary>
    public EventEvaluationCooldownShort eventEvaluationCooldownShort { get { return (EventEvaluationCooldownShort)GetComponent(OverworldComponentsLookup.EventEvaluationCooldownShort); } }

    public bool hasEventEvaluationCooldownShort { get { return HasComponent(OverworldComponentsLookup.EventEvaluationCooldownShort); } }

    /// <summary>
    /// Throws on a duplicate; newF is stored unchecked.
    /// </summary>
    public void AddEventEvaluationCooldownShort(float newF) {
        var index = OverworldComponentsLookup.EventEvaluationCooldownShort;
        var component = (EventEvaluationCooldownShort)CreateComponent(index, typeof(EventEvaluationCooldownShort));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceEventEvaluationCooldownShort(float newF) {
        var index = OverworldComponentsLookup.EventEvaluationCooldownShort;
        var component = (EventEvaluationCooldownShort)CreateComponent(index, typeof(EventEvaluationCooldownShort));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveEventEvaluationCooldownShort() {
        RemoveComponent(OverworldComponentsLookup.EventEvaluationCooldownShort);
    }

    /// <summary>
    /// Throws when absent; the returned component holds a List reference, so adding records through
    /// it raises no replaced event.
    /// </summary>
    public EventHistory eventHistory { get { return (EventHistory)GetComponent(OverworldComponentsLookup.EventHistory); } }

    public bool hasEventHistory { get { return HasComponent(OverworldComponentsLookup.EventHistory); } }

    /// <summary>
    /// Throws if an event history already exists on this entity.
    /// </summary>
    public void AddEventHistory(List<EventHistory.Record> newRecords) {
        var index = OverworldComponentsLookup.EventHistory;
        var component = (EventHistory)CreateComponent(index, typeof(EventHistory));
        // Stores the list reference as given, not a copy, so the caller's list and the component
        // share the same records.
        component.records = newRecords;
        AddComponent(index, component);
    }
}
