/*
 * Wraps an Entitas entity for overworld actions with typed accessors, one set per component slot
 * index taken from OverworldActionComponentsLookup. Marker components are toggled through bool
 * properties, which add a pooled or shared static instance on true and remove it on false. Value
 * components each get a getter, a has-check, and Add, Replace and Remove methods. Those methods
 * build a component through CreateComponent, fill its fields and hand it to the base entity. All
 * state lives in the base entity's component array and per-slot pools, so callers should test the
 * has-property before reading a getter or calling Add.
 */
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Components;
using Entitas;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inherits component storage, pooling and change events from Entitas.Entity. Every member below
/// only maps a name to a lookup index and calls the base HasComponent, GetComponent, AddComponent,
/// ReplaceComponent or RemoveComponent.
/// </summary>
public sealed class OverworldActionEntity : Entitas.Entity, IDestroyedEntity, IIdEntity
{
    /// <summary>
    /// Fallback instance that AddComponent receives when the Active slot's pool is empty. The
    /// setter never writes fields on it, so this one object can be attached to many entities at the
    /// same time.
    /// </summary>
    static readonly PhantomBrigade.Overworld.Components.Active activeComponent = new PhantomBrigade.Overworld.Components.Active();

    public bool isActive
    {
        get { return HasComponent(OverworldActionComponentsLookup.Active); }
        set
        {
            // Comparing with the current state turns repeated writes into no-ops. Without this
            // check, setting true twice would call AddComponent on an occupied slot, and setting
            // false twice would remove a missing component; Entitas throws in both cases.
            if (value != isActive)
            {
                var index = OverworldActionComponentsLookup.Active;
                if (value)
                {
                    // Reuses a previously removed component from this slot's pool before falling
                    // back to the static instance. For example, a pool count of 1 reuses that
                    // object and leaves the pool at 0.
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                    ? componentPool.Pop()
                    : activeComponent;

                    AddComponent(index, component);
                }
                else
                {
                    // The base entity handles removal, and in Entitas it pushes the instance back
                    // into this slot's pool. A later set to true can pop it again, and the shared
                    // static instance can end up in that pool too.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback for the Cancelled marker, used the same way as the Active one above.
    /// </summary>
    static readonly PhantomBrigade.Overworld.Components.Cancelled cancelledComponent = new PhantomBrigade.Overworld.Components.Cancelled();

    public bool isCancelled
    {
        get { return HasComponent(OverworldActionComponentsLookup.Cancelled); }
        set
        {
            // Same guard as isActive: only a real change from absent to present, or present to
            // absent, reaches AddComponent or RemoveComponent.
            if (value != isCancelled)
            {
                var index = OverworldActionComponentsLookup.Cancelled;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Pool first, static instance second, so toggling the flag repeatedly does not
                    // allocate.
                    var component = (componentPool.Count > 0)
                    ? componentPool.Pop()
                    : cancelledComponent;

                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback for the Completed marker. Nothing here stops Completed and Cancelled from
    /// being set together, because each flag uses its own independent slot.
    /// </summary>
    static readonly PhantomBrigade.Overworld.Components.Completed completedComponent = new PhantomBrigade.Overworld.Components.Completed();

    public bool isCompleted
    {
        get { return HasComponent(OverworldActionComponentsLookup.Completed); }
        set
        {
            // Setting isCompleted to its current value does nothing and raises no component
            // events.
            if (value != isCompleted)
            {
                var index = OverworldActionComponentsLookup.Completed;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                    ? componentPool.Pop()
                    : completedComponent;

                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Casts whatever sits in the DataKeyOverworldAction slot. In Entitas, GetComponent on an empty
    /// slot throws, so check hasDataKeyOverworldAction first.
    /// </summary>
    public PhantomBrigade.Data.DataKeyOverworldAction dataKeyOverworldAction { get { return (PhantomBrigade.Data.DataKeyOverworldAction)GetComponent(OverworldActionComponentsLookup.DataKeyOverworldAction); } }
    public bool hasDataKeyOverworldAction { get { return HasComponent(OverworldActionComponentsLookup.DataKeyOverworldAction); } }

    public void AddDataKeyOverworldAction(string newS)
    {
        var index = OverworldActionComponentsLookup.DataKeyOverworldAction;
        // CreateComponent can return a pooled instance that still holds an old value, so the key
        // field is always reassigned before the component is attached.
        var component = (PhantomBrigade.Data.DataKeyOverworldAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldAction));
        component.s = newS;
        // AddComponent requires the slot to be empty. Use ReplaceDataKeyOverworldAction when the
        // key may already be present.
        AddComponent(index, component);
    }

    public void ReplaceDataKeyOverworldAction(string newS)
    {
        var index = OverworldActionComponentsLookup.DataKeyOverworldAction;
        var component = (PhantomBrigade.Data.DataKeyOverworldAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataKeyOverworldAction));
        component.s = newS;
        // ReplaceComponent adds on an empty slot and swaps out an existing component, so this call
        // is valid in both states. The old instance goes back to the pool.
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws in Entitas if no key component is present; check hasDataKeyOverworldAction first.
    /// </summary>
    public void RemoveDataKeyOverworldAction()
    {
        RemoveComponent(OverworldActionComponentsLookup.DataKeyOverworldAction);
    }

    /// <summary>
    /// Same read rule as the key getter: only valid while hasDataLinkOverworldAction is true.
    /// </summary>
    public PhantomBrigade.Data.DataLinkOverworldAction dataLinkOverworldAction { get { return (PhantomBrigade.Data.DataLinkOverworldAction)GetComponent(OverworldActionComponentsLookup.DataLinkOverworldAction); } }
    public bool hasDataLinkOverworldAction { get { return HasComponent(OverworldActionComponentsLookup.DataLinkOverworldAction); } }

    public void AddDataLinkOverworldAction(PhantomBrigade.Data.DataContainerOverworldAction newData)
    {
        var index = OverworldActionComponentsLookup.DataLinkOverworldAction;
        var component = (PhantomBrigade.Data.DataLinkOverworldAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldAction));
        // Stores the container reference as given. The component and the caller then share the
        // same object, so later edits to the container show through here without a Replace.
        component.data = newData;
        AddComponent(index, component);
    }

    public void ReplaceDataLinkOverworldAction(PhantomBrigade.Data.DataContainerOverworldAction newData)
    {
        var index = OverworldActionComponentsLookup.DataLinkOverworldAction;
        var component = (PhantomBrigade.Data.DataLinkOverworldAction)CreateComponent(index, typeof(PhantomBrigade.Data.DataLinkOverworldAction));
        component.data = newData;
        // Replacing with the same container reference still installs a fresh component, so
        // listeners on the slot are notified of a replacement.
        ReplaceComponent(index, component);
    }

    public void RemoveDataLinkOverworldAction()
    {
        RemoveComponent(OverworldActionComponentsLookup.DataLinkOverworldAction);
    }

    /// <summary>
    /// Shared fallback for the Destroyed marker, handed out like the other marker instances when
    /// the pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();

    public bool isDestroyed
    {
        get { return HasComponent(OverworldActionComponentsLookup.Destroyed); }
        set
        {
            // The guard keeps repeated isDestroyed = true writes from throwing. Systems can
            // therefore mark an entity without first checking whether another system already did.
            if (value != isDestroyed)
            {
                var index = OverworldActionComponentsLookup.Destroyed;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                    ? componentPool.Pop()
                    : destroyedComponent;

                    AddComponent(index, component);
                }
                else
                {
                    // Clearing the flag only removes the marker; it does not undo anything else
                    // done to the entity.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Reads the float stored at the Duration slot; it throws in Entitas when hasDuration is false.
    /// </summary>
    public PhantomBrigade.Overworld.Components.Duration duration { get { return (PhantomBrigade.Overworld.Components.Duration)GetComponent(OverworldActionComponentsLookup.Duration); } }
    public bool hasDuration { get { return HasComponent(OverworldActionComponentsLookup.Duration); } }

    public void AddDuration(float newF)
    {
        var index = OverworldActionComponentsLookup.Duration;
        var component = (PhantomBrigade.Overworld.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.Duration));
        // No range check: zero, negative or non-finite durations are stored exactly as passed.
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceDuration(float newF)
    {
        var index = OverworldActionComponentsLookup.Duration;
        var component = (PhantomBrigade.Overworld.Components.Duration)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.Duration));
        component.f = newF;
        // Use Replace for every later update; calling AddDuration on an entity that already has
        // one throws.
        ReplaceComponent(index, component);
    }

    public void RemoveDuration()
    {
        RemoveComponent(OverworldActionComponentsLookup.Duration);
    }

    /// <summary>
    /// Id getter. Like the other value getters, it needs hasId to be true first.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(OverworldActionComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(OverworldActionComponentsLookup.Id); } }

    public void AddId(int newId)
    {
        var index = OverworldActionComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        // The integer is stored unchecked; this entity does nothing to prevent two entities from
        // getting the same id.
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId)
    {
        var index = OverworldActionComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        // Replacing the id swaps in a new component rather than editing the old one in place, so
        // the slot registers a replacement.
        ReplaceComponent(index, component);
    }

    public void RemoveId()
    {
        RemoveComponent(OverworldActionComponentsLookup.Id);
    }

    /// <summary>
    /// Shared fallback for the InteractionEvent marker.
    /// </summary>
    static readonly PhantomBrigade.Overworld.Components.InteractionEvent interactionEventComponent = new PhantomBrigade.Overworld.Components.InteractionEvent();

    public bool isInteractionEvent
    {
        get { return HasComponent(OverworldActionComponentsLookup.InteractionEvent); }
        set
        {
            // Same change-only guard as the other marker properties.
            if (value != isInteractionEvent)
            {
                var index = OverworldActionComponentsLookup.InteractionEvent;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                    ? componentPool.Pop()
                    : interactionEventComponent;

                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback for the InteractionRangeEvent marker.
    /// </summary>
    static readonly PhantomBrigade.Overworld.Components.InteractionRangeEvent interactionRangeEventComponent = new PhantomBrigade.Overworld.Components.InteractionRangeEvent();

    /// <summary>
    /// Marker property exposed under exactly this name. It toggles its slot like isInteractionEvent
    /// does, with the same pool-then-static choice.
    /// </summary>
    public bool InteractionRangeEvent
    {
        get { return HasComponent(OverworldActionComponentsLookup.InteractionRangeEvent); }
        set
        {
            // The comparison reads the property itself, so it reflects the slot's current state at
            // the moment of the write.
            if (value != InteractionRangeEvent)
            {
                var index = OverworldActionComponentsLookup.InteractionRangeEvent;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                    ? componentPool.Pop()
                    : interactionRangeEventComponent;

                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Returns the component whose dictionary field s holds per-key integer counts. Only valid
    /// while hasInvestedCharges is true.
    /// </summary>
    public PhantomBrigade.Overworld.Components.InvestedCharges investedCharges { get { return (PhantomBrigade.Overworld.Components.InvestedCharges)GetComponent(OverworldActionComponentsLookup.InvestedCharges); } }
    public bool hasInvestedCharges { get { return HasComponent(OverworldActionComponentsLookup.InvestedCharges); } }

    public void AddInvestedCharges(Dictionary<string, int> newS)
    {
        var index = OverworldActionComponentsLookup.InvestedCharges;
        var component = (PhantomBrigade.Overworld.Components.InvestedCharges)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.InvestedCharges));
        // The dictionary is stored by reference, not copied. Mutating it after Add changes the
        // component's contents without any Replace, so no replacement event fires for that change.
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceInvestedCharges(Dictionary<string, int> newS)
    {
        var index = OverworldActionComponentsLookup.InvestedCharges;
        var component = (PhantomBrigade.Overworld.Components.InvestedCharges)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.InvestedCharges));
        component.s = newS;
        // To make a change visible to listeners, pass the dictionary through this Replace call
        // even if it is the same instance.
        ReplaceComponent(index, component);
    }

    public void RemoveInvestedCharges()
    {
        RemoveComponent(OverworldActionComponentsLookup.InvestedCharges);
    }

    /// <summary>
    /// Same shape as InvestedCharges but in its own slot, so the two dictionaries are independent
    /// unless the caller passes one instance to both.
    /// </summary>
    public PhantomBrigade.Overworld.Components.InvestedResources investedResources { get { return (PhantomBrigade.Overworld.Components.InvestedResources)GetComponent(OverworldActionComponentsLookup.InvestedResources); } }
    public bool hasInvestedResources { get { return HasComponent(OverworldActionComponentsLookup.InvestedResources); } }

    public void AddInvestedResources(Dictionary<string, int> newS)
    {
        var index = OverworldActionComponentsLookup.InvestedResources;
        var component = (PhantomBrigade.Overworld.Components.InvestedResources)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.InvestedResources));
        // Null or empty dictionaries are accepted as they are; nothing here creates a default.
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceInvestedResources(Dictionary<string, int> newS)
    {
        var index = OverworldActionComponentsLookup.InvestedResources;
        var component = (PhantomBrigade.Overworld.Components.InvestedResources)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.InvestedResources));
        component.s = newS;
        // Replace installs a freshly filled component, so any old pooled contents are overwritten.
        ReplaceComponent(index, component);
    }

    public void RemoveInvestedResources()
    {
        RemoveComponent(OverworldActionComponentsLookup.InvestedResources);
    }

    /// <summary>
    /// Holds an integer overworldID for the owner. The value is only stored here and is not looked
    /// up or checked against any entity.
    /// </summary>
    public PhantomBrigade.Overworld.Components.OverworldOwner overworldOwner { get { return (PhantomBrigade.Overworld.Components.OverworldOwner)GetComponent(OverworldActionComponentsLookup.OverworldOwner); } }
    public bool hasOverworldOwner { get { return HasComponent(OverworldActionComponentsLookup.OverworldOwner); } }

    public void AddOverworldOwner(int newOverworldID)
    {
        var index = OverworldActionComponentsLookup.OverworldOwner;
        var component = (PhantomBrigade.Overworld.Components.OverworldOwner)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldOwner));
        // No check that the id refers to an existing entity; a stale or unused id is stored as it
        // is.
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    public void ReplaceOverworldOwner(int newOverworldID)
    {
        var index = OverworldActionComponentsLookup.OverworldOwner;
        var component = (PhantomBrigade.Overworld.Components.OverworldOwner)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldOwner));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldOwner()
    {
        RemoveComponent(OverworldActionComponentsLookup.OverworldOwner);
    }

    /// <summary>
    /// String key stored alongside the owner slot. Present or absent independently of
    /// overworldOwner.
    /// </summary>
    public PhantomBrigade.Overworld.Components.OverworldOwnerEventReset overworldOwnerEventReset { get { return (PhantomBrigade.Overworld.Components.OverworldOwnerEventReset)GetComponent(OverworldActionComponentsLookup.OverworldOwnerEventReset); } }
    public bool hasOverworldOwnerEventReset { get { return HasComponent(OverworldActionComponentsLookup.OverworldOwnerEventReset); } }

    public void AddOverworldOwnerEventReset(string newKey)
    {
        var index = OverworldActionComponentsLookup.OverworldOwnerEventReset;
        var component = (PhantomBrigade.Overworld.Components.OverworldOwnerEventReset)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldOwnerEventReset));
        // Null or empty keys are accepted unchanged.
        component.key = newKey;
        AddComponent(index, component);
    }

    public void ReplaceOverworldOwnerEventReset(string newKey)
    {
        var index = OverworldActionComponentsLookup.OverworldOwnerEventReset;
        var component = (PhantomBrigade.Overworld.Components.OverworldOwnerEventReset)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldOwnerEventReset));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldOwnerEventReset()
    {
        RemoveComponent(OverworldActionComponentsLookup.OverworldOwnerEventReset);
    }

    /// <summary>
    /// Target counterpart of the owner slot, also an integer overworldID.
    /// </summary>
    public PhantomBrigade.Overworld.Components.OverworldTarget overworldTarget { get { return (PhantomBrigade.Overworld.Components.OverworldTarget)GetComponent(OverworldActionComponentsLookup.OverworldTarget); } }
    public bool hasOverworldTarget { get { return HasComponent(OverworldActionComponentsLookup.OverworldTarget); } }

    public void AddOverworldTarget(int newOverworldID)
    {
        var index = OverworldActionComponentsLookup.OverworldTarget;
        var component = (PhantomBrigade.Overworld.Components.OverworldTarget)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldTarget));
        // The target id is stored without comparison to the owner id, so an action can name the
        // same id for both.
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    public void ReplaceOverworldTarget(int newOverworldID)
    {
        var index = OverworldActionComponentsLookup.OverworldTarget;
        var component = (PhantomBrigade.Overworld.Components.OverworldTarget)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldTarget));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldTarget()
    {
        RemoveComponent(OverworldActionComponentsLookup.OverworldTarget);
    }

    /// <summary>
    /// String key for the target side, mirroring overworldOwnerEventReset.
    /// </summary>
    public PhantomBrigade.Overworld.Components.OverworldTargetEventReset overworldTargetEventReset { get { return (PhantomBrigade.Overworld.Components.OverworldTargetEventReset)GetComponent(OverworldActionComponentsLookup.OverworldTargetEventReset); } }
    public bool hasOverworldTargetEventReset { get { return HasComponent(OverworldActionComponentsLookup.OverworldTargetEventReset); } }

    public void AddOverworldTargetEventReset(string newKey)
    {
        var index = OverworldActionComponentsLookup.OverworldTargetEventReset;
        var component = (PhantomBrigade.Overworld.Components.OverworldTargetEventReset)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldTargetEventReset));
        // Add throws if this slot is already filled; Replace does not.
        component.key = newKey;
        AddComponent(index, component);
    }

    public void ReplaceOverworldTargetEventReset(string newKey)
    {
        var index = OverworldActionComponentsLookup.OverworldTargetEventReset;
        var component = (PhantomBrigade.Overworld.Components.OverworldTargetEventReset)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.OverworldTargetEventReset));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldTargetEventReset()
    {
        RemoveComponent(OverworldActionComponentsLookup.OverworldTargetEventReset);
    }

    /// <summary>
    /// Exposes the component with three string keys: the project and two variants. Reading it
    /// requires hasPayloadWorkshopProject.
    /// </summary>
    public PhantomBrigade.Overworld.Components.PayloadWorkshopProject payloadWorkshopProject { get { return (PhantomBrigade.Overworld.Components.PayloadWorkshopProject)GetComponent(OverworldActionComponentsLookup.PayloadWorkshopProject); } }
    public bool hasPayloadWorkshopProject { get { return HasComponent(OverworldActionComponentsLookup.PayloadWorkshopProject); } }

    public void AddPayloadWorkshopProject(string newProjectKey, string newVariantPrimaryKey, string newVariantSecondaryKey)
    {
        var index = OverworldActionComponentsLookup.PayloadWorkshopProject;
        var component = (PhantomBrigade.Overworld.Components.PayloadWorkshopProject)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.PayloadWorkshopProject));
        // All three fields are written before AddComponent, so listeners on the slot never see a
        // half-filled component. Any of the strings may be null.
        component.projectKey = newProjectKey;
        component.variantPrimaryKey = newVariantPrimaryKey;
        component.variantSecondaryKey = newVariantSecondaryKey;
        AddComponent(index, component);
    }

    public void ReplacePayloadWorkshopProject(string newProjectKey, string newVariantPrimaryKey, string newVariantSecondaryKey)
    {
        var index = OverworldActionComponentsLookup.PayloadWorkshopProject;
        var component = (PhantomBrigade.Overworld.Components.PayloadWorkshopProject)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.PayloadWorkshopProject));
        component.projectKey = newProjectKey;
        component.variantPrimaryKey = newVariantPrimaryKey;
        component.variantSecondaryKey = newVariantSecondaryKey;
        // Every call must pass all three keys; omitted variants cannot be kept from the old
        // component because a new one replaces it.
        ReplaceComponent(index, component);
    }

    public void RemovePayloadWorkshopProject()
    {
        RemoveComponent(OverworldActionComponentsLookup.PayloadWorkshopProject);
    }

    /// <summary>
    /// Integer persistentID of the target, kept in a separate slot from overworldTarget so either
    /// can be present alone.
    /// </summary>
    public PhantomBrigade.Overworld.Components.PersistentTarget persistentTarget { get { return (PhantomBrigade.Overworld.Components.PersistentTarget)GetComponent(OverworldActionComponentsLookup.PersistentTarget); } }
    public bool hasPersistentTarget { get { return HasComponent(OverworldActionComponentsLookup.PersistentTarget); } }

    public void AddPersistentTarget(int newPersistentID)
    {
        var index = OverworldActionComponentsLookup.PersistentTarget;
        var component = (PhantomBrigade.Overworld.Components.PersistentTarget)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.PersistentTarget));
        // Stored unchecked. Zero and negative values are kept just like any other integer.
        component.persistentID = newPersistentID;
        AddComponent(index, component);
    }

    public void ReplacePersistentTarget(int newPersistentID)
    {
        var index = OverworldActionComponentsLookup.PersistentTarget;
        var component = (PhantomBrigade.Overworld.Components.PersistentTarget)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.PersistentTarget));
        component.persistentID = newPersistentID;
        ReplaceComponent(index, component);
    }

    public void RemovePersistentTarget()
    {
        RemoveComponent(OverworldActionComponentsLookup.PersistentTarget);
    }

    /// <summary>
    /// Position of the action as a UnityEngine Vector3.
    /// </summary>
    public PhantomBrigade.Overworld.Components.Position position { get { return (PhantomBrigade.Overworld.Components.Position)GetComponent(OverworldActionComponentsLookup.Position); } }
    public bool hasPosition { get { return HasComponent(OverworldActionComponentsLookup.Position); } }

    public void AddPosition(Vector3 newV)
    {
        var index = OverworldActionComponentsLookup.Position;
        var component = (PhantomBrigade.Overworld.Components.Position)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.Position));
        // Vector3 is a struct, so this copies the value. Later changes to the caller's variable do
        // not move the stored position.
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplacePosition(Vector3 newV)
    {
        var index = OverworldActionComponentsLookup.Position;
        var component = (PhantomBrigade.Overworld.Components.Position)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.Position));
        component.v = newV;
        // Moving the position means calling Replace with a new vector. Editing position.v in place
        // changes the value without any replacement event.
        ReplaceComponent(index, component);
    }

    public void RemovePosition()
    {
        RemoveComponent(OverworldActionComponentsLookup.Position);
    }

    /// <summary>
    /// Progress value read from its slot; it throws in Entitas when hasProgress is false.
    /// </summary>
    public PhantomBrigade.Overworld.Components.Progress progress { get { return (PhantomBrigade.Overworld.Components.Progress)GetComponent(OverworldActionComponentsLookup.Progress); } }
    public bool hasProgress { get { return HasComponent(OverworldActionComponentsLookup.Progress); } }

    public void AddProgress(float newF)
    {
        var index = OverworldActionComponentsLookup.Progress;
        var component = (PhantomBrigade.Overworld.Components.Progress)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.Progress));
        // No clamping: values outside any expected range, such as -1 or 2.5, are stored as given.
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceProgress(float newF)
    {
        var index = OverworldActionComponentsLookup.Progress;
        var component = (PhantomBrigade.Overworld.Components.Progress)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.Progress));
        component.f = newF;
        // Each progress update goes through Replace, which returns the previous component to the
        // pool and installs a new one.
        ReplaceComponent(index, component);
    }

    public void RemoveProgress()
    {
        RemoveComponent(OverworldActionComponentsLookup.Progress);
    }

    /// <summary>
    /// Float start time. Nothing on this entity links it to duration or progress; any relation
    /// between them is kept by the calling code.
    /// </summary>
    public PhantomBrigade.Overworld.Components.StartTime startTime { get { return (PhantomBrigade.Overworld.Components.StartTime)GetComponent(OverworldActionComponentsLookup.StartTime); } }
    public bool hasStartTime { get { return HasComponent(OverworldActionComponentsLookup.StartTime); } }

    public void AddStartTime(float newF)
    {
        var index = OverworldActionComponentsLookup.StartTime;
        var component = (PhantomBrigade.Overworld.Components.StartTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.StartTime));
        // Stored as passed, with no check against the current time.
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceStartTime(float newF)
    {
        var index = OverworldActionComponentsLookup.StartTime;
        var component = (PhantomBrigade.Overworld.Components.StartTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.StartTime));
        component.f = newF;
        // Replace can also be used to add a start time to an entity that lacks one.
        ReplaceComponent(index, component);
    }

    public void RemoveStartTime()
    {
        // Throws in Entitas if hasStartTime is false; the removed component goes back to the pool
        // for later CreateComponent calls.
        RemoveComponent(OverworldActionComponentsLookup.StartTime);
    }
}
