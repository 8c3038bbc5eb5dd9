/*
 * Gives a combat entity typed access to a run of its components. Each value component gets a
 * getter, a has check, and Add, Replace and Remove methods that go through the entity's
 * index-based component store, while each marker component is exposed as a bool property that adds
 * or removes it. Values go in through CreateComponent, which hands back a pooled or new instance,
 * and its fields are set before Add or Replace passes it to the entity, so change events only ever
 * see a filled-in component. Listener components hold a list of subscribers, and the
 * single-listener overloads grow or shrink that list and write it back with Replace.
 */
using Entitas;
using PhantomBrigade.Combat.Components;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class CombatEntity
{
    /// <summary>
    /// Works whether or not the entity already has the component, because ReplaceComponent adds it
    /// when absent and swaps in the new instance when present. Callers therefore need no has check
    /// first, and the previous component object is never edited in place.
    /// </summary>
    public void ReplaceCollisionDamageScale(float newF) {
        var index = CombatComponentsLookup.CollisionDamageScale;
        // CreateComponent may return an instance reused from this index's pool, and Entitas does
        // not reset it, so every field must be assigned before the hand-over or a value left from
        // its last use would remain.
        var component = (CollisionDamageScale)CreateComponent(index, typeof(CollisionDamageScale));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas throws when asked to remove a component the entity lacks, so the caller must be sure
    /// the component is present before calling this.
    /// </summary>
    public void RemoveCollisionDamageScale() {
        RemoveComponent(CombatComponentsLookup.CollisionDamageScale);
    }

    /// <summary>
    /// The flag's value is just whether the component is present, and nothing is stored in it. For
    /// example, after isConcussed-style use, reading CollisionEnter returns HasComponent for this
    /// index.
    /// </summary>
    public bool CollisionEnter {
        get { return HasComponent(CombatComponentsLookup.CollisionEnter); }
        set {
            // Comparing with the current state first keeps the setter idempotent: setting true
            // twice would otherwise call AddComponent on a present component and throw, and
            // setting false when absent would make RemoveComponent throw.
            if (value != CollisionEnter) {
                var index = CombatComponentsLookup.CollisionEnter;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Takes an instance from this index's pool when one is free, otherwise falls
                    // back to the single collisionEnterComponent instance. Nothing is assigned to
                    // the component afterwards, so presence alone carries the flag.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : collisionEnterComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// GetComponent throws when the component is missing, so check hasCollisionImpactVector before
    /// reading this.
    /// </summary>
    public CollisionImpactVector collisionImpactVector {
        get { return (CollisionImpactVector)GetComponent(CombatComponentsLookup.CollisionImpactVector); }
    }

    public bool hasCollisionImpactVector {
        get { return HasComponent(CombatComponentsLookup.CollisionImpactVector); }
    }

    /// <summary>
    /// AddComponent throws if the entity already has this component. To overwrite an existing
    /// vector use ReplaceCollisionImpactVector, which also covers the absent case.
    /// </summary>
    public void AddCollisionImpactVector(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.CollisionImpactVector;
        var component = (CollisionImpactVector)CreateComponent(index, typeof(CollisionImpactVector));
        // The Vector3 is a struct, so the component receives its own copy of newV and later
        // changes to the caller's variable do not reach it.
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// A new component instance is filled and then swapped in. Entitas returns the previous
    /// instance to the pool when the two differ, so references to the old component should not be
    /// held after this call.
    /// </summary>
    public void ReplaceCollisionImpactVector(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.CollisionImpactVector;
        var component = (CollisionImpactVector)CreateComponent(index, typeof(CollisionImpactVector));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws if the component is absent, like the other Remove methods in this file.
    /// </summary>
    public void RemoveCollisionImpactVector() {
        RemoveComponent(CombatComponentsLookup.CollisionImpactVector);
    }

    /// <summary>
    /// Read only after hasCollisionImpulse is true, since a missing component makes GetComponent
    /// throw.
    /// </summary>
    public CollisionImpulse collisionImpulse {
        get { return (CollisionImpulse)GetComponent(CombatComponentsLookup.CollisionImpulse); }
    }

    public bool hasCollisionImpulse {
        get { return HasComponent(CombatComponentsLookup.CollisionImpulse); }
    }

    /// <summary>
    /// Use only when hasCollisionImpulse is false. For example, calling it twice in a row throws on
    /// the second call, where ReplaceCollisionImpulse would not.
    /// </summary>
    public void AddCollisionImpulse(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.CollisionImpulse;
        var component = (CollisionImpulse)CreateComponent(index, typeof(CollisionImpulse));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace raises the entity's replaced event even when newV equals the stored vector, because
    /// no comparison is made before the swap.
    /// </summary>
    public void ReplaceCollisionImpulse(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.CollisionImpulse;
        var component = (CollisionImpulse)CreateComponent(index, typeof(CollisionImpulse));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionImpulse() {
        RemoveComponent(CombatComponentsLookup.CollisionImpulse);
    }

    /// <summary>
    /// The returned component holds a Transform reference, so reading it does not check whether
    /// that Unity object still exists.
    /// </summary>
    public CollisionOther collisionOther {
        get { return (CollisionOther)GetComponent(CombatComponentsLookup.CollisionOther); }
    }

    public bool hasCollisionOther {
        get { return HasComponent(CombatComponentsLookup.CollisionOther); }
    }

    /// <summary>
    /// Stores a reference to the given Transform rather than any copy of its position or rotation,
    /// so readers see the object's state at the time they read it.
    /// </summary>
    public void AddCollisionOther(UnityEngine.Transform newT) {
        var index = CombatComponentsLookup.CollisionOther;
        var component = (CollisionOther)CreateComponent(index, typeof(CollisionOther));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Same pattern as AddCollisionOther but safe when the component is already present.
    /// </summary>
    public void ReplaceCollisionOther(UnityEngine.Transform newT) {
        var index = CombatComponentsLookup.CollisionOther;
        var component = (CollisionOther)CreateComponent(index, typeof(CollisionOther));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionOther() {
        RemoveComponent(CombatComponentsLookup.CollisionOther);
    }

    /// <summary>
    /// Marker flag with the same guarded add and remove as CollisionEnter. For example, setting it
    /// to false when it is already false does nothing.
    /// </summary>
    public bool isCollisionPenetrating {
        get { return HasComponent(CombatComponentsLookup.CollisionPenetrating); }
        set {
            if (value != isCollisionPenetrating) {
                var index = CombatComponentsLookup.CollisionPenetrating;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // The pooled instance is used when available; otherwise the single
                    // collisionPenetratingComponent instance is attached.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : collisionPenetratingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Throws via GetComponent when the component is missing, so pair it with
    /// hasCollisionRelativeVelocity.
    /// </summary>
    public CollisionRelativeVelocity collisionRelativeVelocity {
        get { return (CollisionRelativeVelocity)GetComponent(CombatComponentsLookup.CollisionRelativeVelocity); }
    }

    public bool hasCollisionRelativeVelocity {
        get { return HasComponent(CombatComponentsLookup.CollisionRelativeVelocity); }
    }

    /// <summary>
    /// Use for a first assignment only; AddComponent throws if the vector is already attached.
    /// </summary>
    public void AddCollisionRelativeVelocity(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.CollisionRelativeVelocity;
        var component = (CollisionRelativeVelocity)CreateComponent(index, typeof(CollisionRelativeVelocity));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites or adds the vector in one call by swapping in a fresh instance.
    /// </summary>
    public void ReplaceCollisionRelativeVelocity(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.CollisionRelativeVelocity;
        var component = (CollisionRelativeVelocity)CreateComponent(index, typeof(CollisionRelativeVelocity));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionRelativeVelocity() {
        RemoveComponent(CombatComponentsLookup.CollisionRelativeVelocity);
    }

    /// <summary>
    /// Read only after hasCollisionSource is true.
    /// </summary>
    public CollisionSource collisionSource {
        get { return (CollisionSource)GetComponent(CombatComponentsLookup.CollisionSource); }
    }

    public bool hasCollisionSource {
        get { return HasComponent(CombatComponentsLookup.CollisionSource); }
    }

    /// <summary>
    /// Stores the given int as combatID with no range check, so any value, including zero or a
    /// negative one, is accepted.
    /// </summary>
    public void AddCollisionSource(int newCombatID) {
        var index = CombatComponentsLookup.CollisionSource;
        var component = (CollisionSource)CreateComponent(index, typeof(CollisionSource));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored combatID, or adds the component if the entity had none.
    /// </summary>
    public void ReplaceCollisionSource(int newCombatID) {
        var index = CombatComponentsLookup.CollisionSource;
        var component = (CollisionSource)CreateComponent(index, typeof(CollisionSource));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionSource() {
        RemoveComponent(CombatComponentsLookup.CollisionSource);
    }

    /// <summary>
    /// Holds the entity's list of any-asset subscribers. Reading it without the component present
    /// throws.
    /// </summary>
    public CombatAnyAssetListenerComponent combatAnyAssetListener {
        get { return (CombatAnyAssetListenerComponent)GetComponent(CombatComponentsLookup.CombatAnyAssetListener); }
    }

    public bool hasCombatAnyAssetListener {
        get { return HasComponent(CombatComponentsLookup.CombatAnyAssetListener); }
    }

    /// <summary>
    /// The component keeps the caller's list object itself, so later edits through the
    /// single-listener overloads also change that list.
    /// </summary>
    public void AddCombatAnyAssetListener(System.Collections.Generic.List<ICombatAnyAssetListener> newValue) {
        var index = CombatComponentsLookup.CombatAnyAssetListener;
        var component = (CombatAnyAssetListenerComponent)CreateComponent(index, typeof(CombatAnyAssetListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the component with a fresh instance that points at newValue, raising the replaced
    /// event.
    /// </summary>
    public void ReplaceCombatAnyAssetListener(System.Collections.Generic.List<ICombatAnyAssetListener> newValue) {
        var index = CombatComponentsLookup.CombatAnyAssetListener;
        var component = (CombatAnyAssetListenerComponent)CreateComponent(index, typeof(CombatAnyAssetListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Drops the whole component, and with it every subscriber in its list.
    /// </summary>
    public void RemoveCombatAnyAssetListener() {
        RemoveComponent(CombatComponentsLookup.CombatAnyAssetListener);
    }

    /// <summary>
    /// Grows the subscriber list one entry at a time. For example, on an entity with no component
    /// this builds a one-item list and Replace adds the component; on an entity with two
    /// subscribers the existing list becomes three long and is written back.
    /// </summary>
    public void AddCombatAnyAssetListener(ICombatAnyAssetListener value) {
        var list = hasCombatAnyAssetListener
            ? combatAnyAssetListener.value
            : new System.Collections.Generic.List<ICombatAnyAssetListener>();
        // List.Add does no duplicate check, so adding the same listener twice stores it twice.
        list.Add(value);
        // Replace rather than Add is used because the component may already be present; in both
        // branches this call leaves the entity holding the updated list.
        ReplaceCombatAnyAssetListener(list);
    }

    /// <summary>
    /// Reads combatAnyAssetListener without a has check, so the entity must already have the
    /// component or GetComponent throws.
    /// </summary>
    public void RemoveCombatAnyAssetListener(ICombatAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var list = combatAnyAssetListener.value;
        // List.Remove drops only the first matching entry, and a value that is not in the list
        // leaves it unchanged. The component is still replaced afterwards.
        list.Remove(value);
        // With two subscribers [a, b], removing a leaves a count of 1 and the list is written
        // back; removing b then leaves 0 and the component is removed. If removeComponentWhenEmpty
        // is false, the empty list stays attached instead.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatAnyAssetListener();
        } else {
            ReplaceCombatAnyAssetListener(list);
        }
    }

    /// <summary>
    /// Throws when the entity has no facing-listener component; check hasCombatFacingListener
    /// first.
    /// </summary>
    public CombatFacingListenerComponent combatFacingListener {
        get { return (CombatFacingListenerComponent)GetComponent(CombatComponentsLookup.CombatFacingListener); }
    }

    public bool hasCombatFacingListener {
        get { return HasComponent(CombatComponentsLookup.CombatFacingListener); }
    }

    /// <summary>
    /// Keeps the given list object itself, not a copy.
    /// </summary>
    public void AddCombatFacingListener(System.Collections.Generic.List<ICombatFacingListener> newValue) {
        var index = CombatComponentsLookup.CombatFacingListener;
        var component = (CombatFacingListenerComponent)CreateComponent(index, typeof(CombatFacingListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a new component instance that refers to newValue.
    /// </summary>
    public void ReplaceCombatFacingListener(System.Collections.Generic.List<ICombatFacingListener> newValue) {
        var index = CombatComponentsLookup.CombatFacingListener;
        var component = (CombatFacingListenerComponent)CreateComponent(index, typeof(CombatFacingListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatFacingListener() {
        RemoveComponent(CombatComponentsLookup.CombatFacingListener);
    }

    /// <summary>
    /// Appends to the existing list, or to a new one when the component is absent, then writes it
    /// back with Replace, which adds the component in the absent case.
    /// </summary>
    public void AddCombatFacingListener(ICombatFacingListener value) {
        var list = hasCombatFacingListener
            ? combatFacingListener.value
            : new System.Collections.Generic.List<ICombatFacingListener>();
        list.Add(value);
        ReplaceCombatFacingListener(list);
    }

    /// <summary>
    /// Requires the component to be present, because the list is read without a has check.
    /// </summary>
    public void RemoveCombatFacingListener(ICombatFacingListener value, bool removeComponentWhenEmpty = true) {
        var list = combatFacingListener.value;
        list.Remove(value);
        // Once the last subscriber is gone, the component is removed by default. Passing false
        // keeps it with an empty list.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatFacingListener();
        } else {
            ReplaceCombatFacingListener(list);
        }
    }

    /// <summary>
    /// Marker flag guarded like the others, so repeated true or false assignments cause no second
    /// add or remove.
    /// </summary>
    public bool isCombatFinishRequest {
        get { return HasComponent(CombatComponentsLookup.CombatFinishRequest); }
        set {
            if (value != isCombatFinishRequest) {
                var index = CombatComponentsLookup.CombatFinishRequest;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // The combatFinishRequestComponent instance is the fallback when this index's
                    // pool is empty.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatFinishRequestComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Fully qualified because the component type shares its name with this property's purpose;
    /// reading it throws when absent.
    /// </summary>
    public PhantomBrigade.Combat.Components.CombatListener combatListener {
        get { return (PhantomBrigade.Combat.Components.CombatListener)GetComponent(CombatComponentsLookup.CombatListener); }
    }

    public bool hasCombatListener {
        get { return HasComponent(CombatComponentsLookup.CombatListener); }
    }

    /// <summary>
    /// Stores newPosition by value in the component's position field. AddComponent throws if a
    /// CombatListener is already attached.
    /// </summary>
    public void AddCombatListener(UnityEngine.Vector3 newPosition) {
        var index = CombatComponentsLookup.CombatListener;
        var component = (PhantomBrigade.Combat.Components.CombatListener)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatListener));
        component.position = newPosition;
        AddComponent(index, component);
    }

    /// <summary>
    /// Moves the stored position, or attaches the component if it was missing.
    /// </summary>
    public void ReplaceCombatListener(UnityEngine.Vector3 newPosition) {
        var index = CombatComponentsLookup.CombatListener;
        var component = (PhantomBrigade.Combat.Components.CombatListener)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatListener));
        component.position = newPosition;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatListener() {
        RemoveComponent(CombatComponentsLookup.CombatListener);
    }

    /// <summary>
    /// Holds the position subscribers; check hasCombatPositionListener before reading.
    /// </summary>
    public CombatPositionListenerComponent combatPositionListener {
        get { return (CombatPositionListenerComponent)GetComponent(CombatComponentsLookup.CombatPositionListener); }
    }

    public bool hasCombatPositionListener {
        get { return HasComponent(CombatComponentsLookup.CombatPositionListener); }
    }

    /// <summary>
    /// Attaches the given list itself as the subscriber list.
    /// </summary>
    public void AddCombatPositionListener(System.Collections.Generic.List<ICombatPositionListener> newValue) {
        var index = CombatComponentsLookup.CombatPositionListener;
        var component = (CombatPositionListenerComponent)CreateComponent(index, typeof(CombatPositionListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a fresh component pointing at newValue.
    /// </summary>
    public void ReplaceCombatPositionListener(System.Collections.Generic.List<ICombatPositionListener> newValue) {
        var index = CombatComponentsLookup.CombatPositionListener;
        var component = (CombatPositionListenerComponent)CreateComponent(index, typeof(CombatPositionListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatPositionListener() {
        RemoveComponent(CombatComponentsLookup.CombatPositionListener);
    }

    /// <summary>
    /// Creates the list on first use. For example, two calls with different listeners leave a
    /// two-item list and the component present.
    /// </summary>
    public void AddCombatPositionListener(ICombatPositionListener value) {
        var list = hasCombatPositionListener
            ? combatPositionListener.value
            : new System.Collections.Generic.List<ICombatPositionListener>();
        list.Add(value);
        ReplaceCombatPositionListener(list);
    }

    /// <summary>
    /// The component must be present. An absent listener leaves the list as is, but it is still
    /// written back through Replace.
    /// </summary>
    public void RemoveCombatPositionListener(ICombatPositionListener value, bool removeComponentWhenEmpty = true) {
        var list = combatPositionListener.value;
        list.Remove(value);
        // An empty list removes the component unless removeComponentWhenEmpty is false.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatPositionListener();
        } else {
            ReplaceCombatPositionListener(list);
        }
    }

    /// <summary>
    /// Throws when the entity lacks the rotation-listener component.
    /// </summary>
    public CombatRotationListenerComponent combatRotationListener {
        get { return (CombatRotationListenerComponent)GetComponent(CombatComponentsLookup.CombatRotationListener); }
    }

    public bool hasCombatRotationListener {
        get { return HasComponent(CombatComponentsLookup.CombatRotationListener); }
    }

    /// <summary>
    /// Keeps the caller's list rather than copying it.
    /// </summary>
    public void AddCombatRotationListener(System.Collections.Generic.List<ICombatRotationListener> newValue) {
        var index = CombatComponentsLookup.CombatRotationListener;
        var component = (CombatRotationListenerComponent)CreateComponent(index, typeof(CombatRotationListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the component, raising the replaced event even if newValue is the same list.
    /// </summary>
    public void ReplaceCombatRotationListener(System.Collections.Generic.List<ICombatRotationListener> newValue) {
        var index = CombatComponentsLookup.CombatRotationListener;
        var component = (CombatRotationListenerComponent)CreateComponent(index, typeof(CombatRotationListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatRotationListener() {
        RemoveComponent(CombatComponentsLookup.CombatRotationListener);
    }

    /// <summary>
    /// Appends one rotation listener, creating the list when the component is absent. Duplicates
    /// are not filtered.
    /// </summary>
    public void AddCombatRotationListener(ICombatRotationListener value) {
        var list = hasCombatRotationListener
            ? combatRotationListener.value
            : new System.Collections.Generic.List<ICombatRotationListener>();
        list.Add(value);
        ReplaceCombatRotationListener(list);
    }

    /// <summary>
    /// Reads the list without a has check, so calling this on an entity without the component
    /// throws.
    /// </summary>
    public void RemoveCombatRotationListener(ICombatRotationListener value, bool removeComponentWhenEmpty = true) {
        var list = combatRotationListener.value;
        list.Remove(value);
        // Dropping to zero subscribers removes the component by default.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatRotationListener();
        } else {
            ReplaceCombatRotationListener(list);
        }
    }

    /// <summary>
    /// Read only after hasCombatScaleListener is true.
    /// </summary>
    public CombatScaleListenerComponent combatScaleListener {
        get { return (CombatScaleListenerComponent)GetComponent(CombatComponentsLookup.CombatScaleListener); }
    }

    public bool hasCombatScaleListener {
        get { return HasComponent(CombatComponentsLookup.CombatScaleListener); }
    }

    /// <summary>
    /// Attaches the given list object as the scale subscribers.
    /// </summary>
    public void AddCombatScaleListener(System.Collections.Generic.List<ICombatScaleListener> newValue) {
        var index = CombatComponentsLookup.CombatScaleListener;
        var component = (CombatScaleListenerComponent)CreateComponent(index, typeof(CombatScaleListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a new instance holding newValue.
    /// </summary>
    public void ReplaceCombatScaleListener(System.Collections.Generic.List<ICombatScaleListener> newValue) {
        var index = CombatComponentsLookup.CombatScaleListener;
        var component = (CombatScaleListenerComponent)CreateComponent(index, typeof(CombatScaleListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScaleListener() {
        RemoveComponent(CombatComponentsLookup.CombatScaleListener);
    }

    /// <summary>
    /// One listener is added to the existing or a new list, and the result is written back with
    /// Replace.
    /// </summary>
    public void AddCombatScaleListener(ICombatScaleListener value) {
        var list = hasCombatScaleListener
            ? combatScaleListener.value
            : new System.Collections.Generic.List<ICombatScaleListener>();
        list.Add(value);
        ReplaceCombatScaleListener(list);
    }

    /// <summary>
    /// The component must be present. Only the first match of value is removed.
    /// </summary>
    public void RemoveCombatScaleListener(ICombatScaleListener value, bool removeComponentWhenEmpty = true) {
        var list = combatScaleListener.value;
        list.Remove(value);
        // For example, removing the single remaining listener empties the list and removes the
        // component, unless removeComponentWhenEmpty is false.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatScaleListener();
        } else {
            ReplaceCombatScaleListener(list);
        }
    }

    /// <summary>
    /// Returns the view component; check hasCombatView first, since a missing component throws.
    /// </summary>
    public PhantomBrigade.Combat.Components.CombatViewComponent combatView {
        get { return (PhantomBrigade.Combat.Components.CombatViewComponent)GetComponent(CombatComponentsLookup.CombatView); }
    }

    public bool hasCombatView {
        get { return HasComponent(CombatComponentsLookup.CombatView); }
    }

    /// <summary>
    /// Stores a reference to the given view object. AddComponent throws if a view component is
    /// already attached.
    /// </summary>
    public void AddCombatView(PhantomBrigade.Combat.View.CombatView newView) {
        var index = CombatComponentsLookup.CombatView;
        var component = (PhantomBrigade.Combat.Components.CombatViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatViewComponent));
        component.view = newView;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the entity at a different view object, or attaches one if none was present.
    /// </summary>
    public void ReplaceCombatView(PhantomBrigade.Combat.View.CombatView newView) {
        var index = CombatComponentsLookup.CombatView;
        var component = (PhantomBrigade.Combat.Components.CombatViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatView() {
        RemoveComponent(CombatComponentsLookup.CombatView);
    }

    /// <summary>
    /// Marker flag. Setting it to true twice attaches the component once, and the second assignment
    /// is skipped by the comparison.
    /// </summary>
    public bool isConcussed {
        get { return HasComponent(CombatComponentsLookup.Concussed); }
        set {
            if (value != isConcussed) {
                var index = CombatComponentsLookup.Concussed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // The concussedComponent instance is the fallback when no pooled instance is
                    // free.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : concussedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Throws when the entity has no ContextLinkPersistent; check hasContextLinkPersistent first.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkPersistent contextLinkPersistent {
        get { return (PhantomBrigade.Components.ContextLinkPersistent)GetComponent(CombatComponentsLookup.ContextLinkPersistent); }
    }

    public bool hasContextLinkPersistent {
        get { return HasComponent(CombatComponentsLookup.ContextLinkPersistent); }
    }

    /// <summary>
    /// Stores newId unchanged, with no validation of its value. Use only when the component is
    /// absent.
    /// </summary>
    public void AddContextLinkPersistent(int newId) {
        var index = CombatComponentsLookup.ContextLinkPersistent;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the stored id, or adds the component when missing.
    /// </summary>
    public void ReplaceContextLinkPersistent(int newId) {
        var index = CombatComponentsLookup.ContextLinkPersistent;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkPersistent() {
        RemoveComponent(CombatComponentsLookup.ContextLinkPersistent);
    }

    /// <summary>
    /// Marker flag with guarded add and remove, like the other bool properties here.
    /// </summary>
    public bool isCrashable {
        get { return HasComponent(CombatComponentsLookup.Crashable); }
        set {
            if (value != isCrashable) {
                var index = CombatComponentsLookup.Crashable;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Falls back to the crashableComponent instance when the pool is empty.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : crashableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Marker flag that is independent of isCrashable: each has its own index, so either can be set
    /// without the other.
    /// </summary>
    public bool isCrashing {
        get { return HasComponent(CombatComponentsLookup.Crashing); }
        set {
            if (value != isCrashing) {
                var index = CombatComponentsLookup.Crashing;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // The crashingComponent instance is attached when no pooled one is available.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : crashingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Read only after hasCreationTime is true.
    /// </summary>
    public CreationTime creationTime {
        get { return (CreationTime)GetComponent(CombatComponentsLookup.CreationTime); }
    }

    public bool hasCreationTime {
        get { return HasComponent(CombatComponentsLookup.CreationTime); }
    }

    /// <summary>
    /// Stores newF with no check, so any float, including negative or NaN values, is accepted.
    /// AddComponent throws if the component already exists.
    /// </summary>
    public void AddCreationTime(float newF) {
        var index = CombatComponentsLookup.CreationTime;
        var component = (CreationTime)CreateComponent(index, typeof(CreationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the stored float, or adds the component when it is absent.
    /// </summary>
    public void ReplaceCreationTime(float newF) {
        var index = CombatComponentsLookup.CreationTime;
        var component = (CreationTime)CreateComponent(index, typeof(CreationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveCreationTime() {
        RemoveComponent(CombatComponentsLookup.CreationTime);
    }

    /// <summary>
    /// Throws when the entity has no CurrentDashAction.
    /// </summary>
    public CurrentDashAction currentDashAction {
        get { return (CurrentDashAction)GetComponent(CombatComponentsLookup.CurrentDashAction); }
    }

    public bool hasCurrentDashAction {
        get { return HasComponent(CombatComponentsLookup.CurrentDashAction); }
    }

    /// <summary>
    /// Stores newActionID unchecked. A second Add without an intervening Remove throws, so use
    /// Replace to switch actions.
    /// </summary>
    public void AddCurrentDashAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentDashAction;
        var component = (CurrentDashAction)CreateComponent(index, typeof(CurrentDashAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Switches the stored action id, or attaches the component on first use.
    /// </summary>
    public void ReplaceCurrentDashAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentDashAction;
        var component = (CurrentDashAction)CreateComponent(index, typeof(CurrentDashAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentDashAction() {
        RemoveComponent(CombatComponentsLookup.CurrentDashAction);
    }

    /// <summary>
    /// Check hasCurrentEquipmentAction before reading.
    /// </summary>
    public CurrentEquipmentAction currentEquipmentAction {
        get { return (CurrentEquipmentAction)GetComponent(CombatComponentsLookup.CurrentEquipmentAction); }
    }

    public bool hasCurrentEquipmentAction {
        get { return HasComponent(CombatComponentsLookup.CurrentEquipmentAction); }
    }

    /// <summary>
    /// Adds the action id component; throws if one is already attached.
    /// </summary>
    public void AddCurrentEquipmentAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentEquipmentAction;
        var component = (CurrentEquipmentAction)CreateComponent(index, typeof(CurrentEquipmentAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the id in a fresh component instance.
    /// </summary>
    public void ReplaceCurrentEquipmentAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentEquipmentAction;
        var component = (CurrentEquipmentAction)CreateComponent(index, typeof(CurrentEquipmentAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentEquipmentAction() {
        RemoveComponent(CombatComponentsLookup.CurrentEquipmentAction);
    }

    /// <summary>
    /// Separate from currentEquipmentAction: it has its own lookup index, so the two can hold
    /// different ids at once.
    /// </summary>
    public CurrentEquipmentActionGeneral currentEquipmentActionGeneral {
        get { return (CurrentEquipmentActionGeneral)GetComponent(CombatComponentsLookup.CurrentEquipmentActionGeneral); }
    }

    public bool hasCurrentEquipmentActionGeneral {
        get { return HasComponent(CombatComponentsLookup.CurrentEquipmentActionGeneral); }
    }

    /// <summary>
    /// Adds the component with newActionID; throws if it is already present.
    /// </summary>
    public void AddCurrentEquipmentActionGeneral(int newActionID) {
        var index = CombatComponentsLookup.CurrentEquipmentActionGeneral;
        var component = (CurrentEquipmentActionGeneral)CreateComponent(index, typeof(CurrentEquipmentActionGeneral));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites or adds the id in one call.
    /// </summary>
    public void ReplaceCurrentEquipmentActionGeneral(int newActionID) {
        var index = CombatComponentsLookup.CurrentEquipmentActionGeneral;
        var component = (CurrentEquipmentActionGeneral)CreateComponent(index, typeof(CurrentEquipmentActionGeneral));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentEquipmentActionGeneral() {
        RemoveComponent(CombatComponentsLookup.CurrentEquipmentActionGeneral);
    }

    /// <summary>
    /// Reading without the component present throws.
    /// </summary>
    public CurrentMeleeAction currentMeleeAction {
        get { return (CurrentMeleeAction)GetComponent(CombatComponentsLookup.CurrentMeleeAction); }
    }

    public bool hasCurrentMeleeAction {
        get { return HasComponent(CombatComponentsLookup.CurrentMeleeAction); }
    }

    /// <summary>
    /// Use only when hasCurrentMeleeAction is false.
    /// </summary>
    public void AddCurrentMeleeAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentMeleeAction;
        var component = (CurrentMeleeAction)CreateComponent(index, typeof(CurrentMeleeAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Switches to a new melee action id, or adds the component.
    /// </summary>
    public void ReplaceCurrentMeleeAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentMeleeAction;
        var component = (CurrentMeleeAction)CreateComponent(index, typeof(CurrentMeleeAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentMeleeAction() {
        RemoveComponent(CombatComponentsLookup.CurrentMeleeAction);
    }

    /// <summary>
    /// Throws when the entity has no CurrentMovementAction.
    /// </summary>
    public CurrentMovementAction currentMovementAction {
        get { return (CurrentMovementAction)GetComponent(CombatComponentsLookup.CurrentMovementAction); }
    }

    public bool hasCurrentMovementAction {
        get { return HasComponent(CombatComponentsLookup.CurrentMovementAction); }
    }

    /// <summary>
    /// Adds the component; a second Add throws, so use Replace to change actions.
    /// </summary>
    public void AddCurrentMovementAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentMovementAction;
        var component = (CurrentMovementAction)CreateComponent(index, typeof(CurrentMovementAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces or adds the movement action id.
    /// </summary>
    public void ReplaceCurrentMovementAction(int newActionID) {
        var index = CombatComponentsLookup.CurrentMovementAction;
        var component = (CurrentMovementAction)CreateComponent(index, typeof(CurrentMovementAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentMovementAction() {
        RemoveComponent(CombatComponentsLookup.CurrentMovementAction);
    }

    /// <summary>
    /// Check hasCurrentMovementActionOutput before reading.
    /// </summary>
    public CurrentMovementActionOutput currentMovementActionOutput {
        get { return (CurrentMovementActionOutput)GetComponent(CombatComponentsLookup.CurrentMovementActionOutput); }
    }

    public bool hasCurrentMovementActionOutput {
        get { return HasComponent(CombatComponentsLookup.CurrentMovementActionOutput); }
    }

    /// <summary>
    /// Both vectors are assigned before AddComponent, so listeners of the add event never see a
    /// pooled instance with only one field updated. Throws if the component is already attached.
    /// </summary>
    public void AddCurrentMovementActionOutput(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newDirection) {
        var index = CombatComponentsLookup.CurrentMovementActionOutput;
        var component = (CurrentMovementActionOutput)CreateComponent(index, typeof(CurrentMovementActionOutput));
        component.position = newPosition;
        component.direction = newDirection;
        AddComponent(index, component);
    }
}
