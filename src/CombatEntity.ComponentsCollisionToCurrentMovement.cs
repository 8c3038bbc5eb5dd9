using Entitas;
using PhantomBrigade.Combat.Components;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class CombatEntity
{
    /// <summary>
    /// Replace works whether or not the component is present. Entitas adds it when absent and
    /// otherwise swaps it in, returning the previous instance to the pool for index 33. The value
    /// is written before the call so replace observers see the new scale.
    /// </summary>
    public void ReplaceCollisionDamageScale(float newF) {
        var index = 33;
        // CreateComponent may hand back a pooled instance that still holds an old value, so every
        // field must be assigned before the component is attached.
        var component = (CollisionDamageScale)CreateComponent(index, typeof(CollisionDamageScale));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas throws when the entity lacks the component. Check for presence first when it is
    /// uncertain.
    /// </summary>
    public void RemoveCollisionDamageScale() {
        RemoveComponent(33);
    }

    /// <summary>
    /// Flag component: presence is the whole state, so the getter is only a HasComponent check on
    /// index 34.
    /// </summary>
    public bool CollisionEnter {
        get { return HasComponent(34); }
        set {
            // Only a real change does anything. Without this guard, setting true twice would call
            // AddComponent on an occupied index, which Entitas rejects, and setting false twice
            // would remove a missing component.
            if (value != CollisionEnter) {
                var index = 34;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Reuses a pooled instance when one exists and otherwise falls back to
                    // collisionEnterComponent. No fields are set because the flag carries no data.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : collisionEnterComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// GetComponent throws when index 35 is absent, so read hasCollisionImpactVector first.
    /// </summary>
    public CollisionImpactVector collisionImpactVector {
        get { return (CollisionImpactVector)GetComponent(35); }
    }

    public bool hasCollisionImpactVector {
        get { return HasComponent(35); }
    }

    /// <summary>
    /// AddComponent expects the slot to be empty. Use the Replace variant when the vector may
    /// already be set.
    /// </summary>
    public void AddCollisionImpactVector(UnityEngine.Vector3 newV) {
        var index = 35;
        var component = (CollisionImpactVector)CreateComponent(index, typeof(CollisionImpactVector));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceCollisionImpactVector(UnityEngine.Vector3 newV) {
        var index = 35;
        var component = (CollisionImpactVector)CreateComponent(index, typeof(CollisionImpactVector));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionImpactVector() {
        RemoveComponent(35);
    }

    public CollisionImpulse collisionImpulse {
        get { return (CollisionImpulse)GetComponent(36); }
    }

    public bool hasCollisionImpulse {
        get { return HasComponent(36); }
    }

    public void AddCollisionImpulse(UnityEngine.Vector3 newV) {
        var index = 36;
        var component = (CollisionImpulse)CreateComponent(index, typeof(CollisionImpulse));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceCollisionImpulse(UnityEngine.Vector3 newV) {
        var index = 36;
        var component = (CollisionImpulse)CreateComponent(index, typeof(CollisionImpulse));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionImpulse() {
        RemoveComponent(36);
    }

    public CollisionOther collisionOther {
        get { return (CollisionOther)GetComponent(37); }
    }

    public bool hasCollisionOther {
        get { return HasComponent(37); }
    }

    public void AddCollisionOther(UnityEngine.Transform newT) {
        var index = 37;
        var component = (CollisionOther)CreateComponent(index, typeof(CollisionOther));
        component.t = newT;
        AddComponent(index, component);
    }

    public void ReplaceCollisionOther(UnityEngine.Transform newT) {
        var index = 37;
        var component = (CollisionOther)CreateComponent(index, typeof(CollisionOther));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionOther() {
        RemoveComponent(37);
    }

    /// <summary>
    /// Same guarded toggle as CollisionEnter, on index 38.
    /// </summary>
    public bool isCollisionPenetrating {
        get { return HasComponent(38); }
        set {
            if (value != isCollisionPenetrating) {
                var index = 38;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : collisionPenetratingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public CollisionRelativeVelocity collisionRelativeVelocity {
        get { return (CollisionRelativeVelocity)GetComponent(39); }
    }

    public bool hasCollisionRelativeVelocity {
        get { return HasComponent(39); }
    }

    public void AddCollisionRelativeVelocity(UnityEngine.Vector3 newV) {
        var index = 39;
        var component = (CollisionRelativeVelocity)CreateComponent(index, typeof(CollisionRelativeVelocity));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceCollisionRelativeVelocity(UnityEngine.Vector3 newV) {
        var index = 39;
        var component = (CollisionRelativeVelocity)CreateComponent(index, typeof(CollisionRelativeVelocity));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionRelativeVelocity() {
        RemoveComponent(39);
    }

    public CollisionSource collisionSource {
        get { return (CollisionSource)GetComponent(40); }
    }

    public bool hasCollisionSource {
        get { return HasComponent(40); }
    }

    public void AddCollisionSource(int newCombatID) {
        var index = 40;
        var component = (CollisionSource)CreateComponent(index, typeof(CollisionSource));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    public void ReplaceCollisionSource(int newCombatID) {
        var index = 40;
        var component = (CollisionSource)CreateComponent(index, typeof(CollisionSource));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionSource() {
        RemoveComponent(40);
    }

    public CombatAnyAssetListenerComponent combatAnyAssetListener {
        get { return (CombatAnyAssetListenerComponent)GetComponent(2); }
    }

    public bool hasCombatAnyAssetListener {
        get { return HasComponent(2); }
    }

    /// <summary>
    /// Stores the caller's list by reference. Later single-listener adds and removes mutate that
    /// same list object, so the caller sees those changes too.
    /// </summary>
    public void AddCombatAnyAssetListener(System.Collections.Generic.List<ICombatAnyAssetListener> newValue) {
        var index = 2;
        var component = (CombatAnyAssetListenerComponent)CreateComponent(index, typeof(CombatAnyAssetListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceCombatAnyAssetListener(System.Collections.Generic.List<ICombatAnyAssetListener> newValue) {
        var index = 2;
        var component = (CombatAnyAssetListenerComponent)CreateComponent(index, typeof(CombatAnyAssetListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatAnyAssetListener() {
        RemoveComponent(2);
    }

    /// <summary>
    /// Appends one listener and reattaches the list. The list is created on the first call, when
    /// the component is not yet present.
    /// </summary>
    public void AddCombatAnyAssetListener(ICombatAnyAssetListener value) {
        var list = hasCombatAnyAssetListener
            ? combatAnyAssetListener.value
            : new System.Collections.Generic.List<ICombatAnyAssetListener>();
        // List.Add does not check for duplicates. Registering the same listener twice puts it in
        // the list twice.
        list.Add(value);
        // The list was changed in place, so only this Replace makes the change visible as a
        // component replacement to groups and reactive systems. Without it, observers would never
        // learn of the new listener.
        ReplaceCombatAnyAssetListener(list);
    }

    /// <summary>
    /// Requires the component to be present, because the getter below throws otherwise. Passing
    /// false for removeComponentWhenEmpty keeps an empty list attached, so
    /// hasCombatAnyAssetListener stays true.
    /// </summary>
    public void RemoveCombatAnyAssetListener(ICombatAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var list = combatAnyAssetListener.value;
        // Removes only the first matching entry, so a listener added twice needs two calls.
        // Removing one that is not in the list changes nothing but still reaches the replace
        // below.
        list.Remove(value);
        // With the default of true, the last removal detaches the component entirely. The next
        // single-listener add then starts a fresh list.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatAnyAssetListener();
        } else {
            ReplaceCombatAnyAssetListener(list);
        }
    }

    public CombatFacingListenerComponent combatFacingListener {
        get { return (CombatFacingListenerComponent)GetComponent(3); }
    }

    public bool hasCombatFacingListener {
        get { return HasComponent(3); }
    }

    public void AddCombatFacingListener(System.Collections.Generic.List<ICombatFacingListener> newValue) {
        var index = 3;
        var component = (CombatFacingListenerComponent)CreateComponent(index, typeof(CombatFacingListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceCombatFacingListener(System.Collections.Generic.List<ICombatFacingListener> newValue) {
        var index = 3;
        var component = (CombatFacingListenerComponent)CreateComponent(index, typeof(CombatFacingListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatFacingListener() {
        RemoveComponent(3);
    }

    /// <summary>
    /// Same list handling as the asset listener overload: no duplicate check, in-place mutation,
    /// then Replace so observers are notified.
    /// </summary>
    public void AddCombatFacingListener(ICombatFacingListener value) {
        var list = hasCombatFacingListener
            ? combatFacingListener.value
            : new System.Collections.Generic.List<ICombatFacingListener>();
        list.Add(value);
        ReplaceCombatFacingListener(list);
    }

    /// <summary>
    /// Throws when no facing listener component exists. The empty-list rule matches the asset
    /// listener remove.
    /// </summary>
    public void RemoveCombatFacingListener(ICombatFacingListener value, bool removeComponentWhenEmpty = true) {
        var list = combatFacingListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatFacingListener();
        } else {
            ReplaceCombatFacingListener(list);
        }
    }

    /// <summary>
    /// Same guarded toggle as the other flags, on index 41.
    /// </summary>
    public bool isCombatFinishRequest {
        get { return HasComponent(41); }
        set {
            if (value != isCombatFinishRequest) {
                var index = 41;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : combatFinishRequestComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Despite the name, this is a data component holding a single position, not a listener list
    /// like the Combat*Listener components.
    /// </summary>
    public PhantomBrigade.Combat.Components.CombatListener combatListener {
        get { return (PhantomBrigade.Combat.Components.CombatListener)GetComponent(42); }
    }

    public bool hasCombatListener {
        get { return HasComponent(42); }
    }

    public void AddCombatListener(UnityEngine.Vector3 newPosition) {
        var index = 42;
        var component = (PhantomBrigade.Combat.Components.CombatListener)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatListener));
        component.position = newPosition;
        AddComponent(index, component);
    }

    public void ReplaceCombatListener(UnityEngine.Vector3 newPosition) {
        var index = 42;
        var component = (PhantomBrigade.Combat.Components.CombatListener)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatListener));
        component.position = newPosition;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatListener() {
        RemoveComponent(42);
    }

    public CombatPositionListenerComponent combatPositionListener {
        get { return (CombatPositionListenerComponent)GetComponent(4); }
    }

    public bool hasCombatPositionListener {
        get { return HasComponent(4); }
    }

    public void AddCombatPositionListener(System.Collections.Generic.List<ICombatPositionListener> newValue) {
        var index = 4;
        var component = (CombatPositionListenerComponent)CreateComponent(index, typeof(CombatPositionListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceCombatPositionListener(System.Collections.Generic.List<ICombatPositionListener> newValue) {
        var index = 4;
        var component = (CombatPositionListenerComponent)CreateComponent(index, typeof(CombatPositionListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatPositionListener() {
        RemoveComponent(4);
    }

    /// <summary>
    /// Same append-then-replace handling as the other single-listener adds. Duplicates are kept.
    /// </summary>
    public void AddCombatPositionListener(ICombatPositionListener value) {
        var list = hasCombatPositionListener
            ? combatPositionListener.value
            : new System.Collections.Generic.List<ICombatPositionListener>();
        list.Add(value);
        ReplaceCombatPositionListener(list);
    }

    /// <summary>
    /// Throws when no position listener component exists. An emptied list detaches the component
    /// unless told otherwise.
    /// </summary>
    public void RemoveCombatPositionListener(ICombatPositionListener value, bool removeComponentWhenEmpty = true) {
        var list = combatPositionListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatPositionListener();
        } else {
            ReplaceCombatPositionListener(list);
        }
    }

    public CombatRotationListenerComponent combatRotationListener {
        get { return (CombatRotationListenerComponent)GetComponent(5); }
    }

    public bool hasCombatRotationListener {
        get { return HasComponent(5); }
    }

    public void AddCombatRotationListener(System.Collections.Generic.List<ICombatRotationListener> newValue) {
        var index = 5;
        var component = (CombatRotationListenerComponent)CreateComponent(index, typeof(CombatRotationListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceCombatRotationListener(System.Collections.Generic.List<ICombatRotationListener> newValue) {
        var index = 5;
        var component = (CombatRotationListenerComponent)CreateComponent(index, typeof(CombatRotationListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatRotationListener() {
        RemoveComponent(5);
    }

    /// <summary>
    /// Same append-then-replace handling as the other single-listener adds.
    /// </summary>
    public void AddCombatRotationListener(ICombatRotationListener value) {
        var list = hasCombatRotationListener
            ? combatRotationListener.value
            : new System.Collections.Generic.List<ICombatRotationListener>();
        list.Add(value);
        ReplaceCombatRotationListener(list);
    }

    /// <summary>
    /// Throws when no rotation listener component exists. Only the first matching entry is removed.
    /// </summary>
    public void RemoveCombatRotationListener(ICombatRotationListener value, bool removeComponentWhenEmpty = true) {
        var list = combatRotationListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatRotationListener();
        } else {
            ReplaceCombatRotationListener(list);
        }
    }

    public CombatScaleListenerComponent combatScaleListener {
        get { return (CombatScaleListenerComponent)GetComponent(6); }
    }

    public bool hasCombatScaleListener {
        get { return HasComponent(6); }
    }

    public void AddCombatScaleListener(System.Collections.Generic.List<ICombatScaleListener> newValue) {
        var index = 6;
        var component = (CombatScaleListenerComponent)CreateComponent(index, typeof(CombatScaleListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceCombatScaleListener(System.Collections.Generic.List<ICombatScaleListener> newValue) {
        var index = 6;
        var component = (CombatScaleListenerComponent)CreateComponent(index, typeof(CombatScaleListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatScaleListener() {
        RemoveComponent(6);
    }

    /// <summary>
    /// Same append-then-replace handling as the other single-listener adds.
    /// </summary>
    public void AddCombatScaleListener(ICombatScaleListener value) {
        var list = hasCombatScaleListener
            ? combatScaleListener.value
            : new System.Collections.Generic.List<ICombatScaleListener>();
        list.Add(value);
        ReplaceCombatScaleListener(list);
    }

    /// <summary>
    /// Throws when no scale listener component exists. Passing false keeps an empty list attached.
    /// </summary>
    public void RemoveCombatScaleListener(ICombatScaleListener value, bool removeComponentWhenEmpty = true) {
        var list = combatScaleListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveCombatScaleListener();
        } else {
            ReplaceCombatScaleListener(list);
        }
    }

    public PhantomBrigade.Combat.Components.CombatViewComponent combatView {
        get { return (PhantomBrigade.Combat.Components.CombatViewComponent)GetComponent(43); }
    }

    public bool hasCombatView {
        get { return HasComponent(43); }
    }

    public void AddCombatView(PhantomBrigade.Combat.View.CombatView newView) {
        var index = 43;
        var component = (PhantomBrigade.Combat.Components.CombatViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatViewComponent));
        component.view = newView;
        AddComponent(index, component);
    }

    public void ReplaceCombatView(PhantomBrigade.Combat.View.CombatView newView) {
        var index = 43;
        var component = (PhantomBrigade.Combat.Components.CombatViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.CombatViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatView() {
        RemoveComponent(43);
    }

    /// <summary>
    /// Same guarded toggle as the other flags, on index 44.
    /// </summary>
    public bool isConcussed {
        get { return HasComponent(44); }
        set {
            if (value != isConcussed) {
                var index = 44;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : concussedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Index 273 lies far outside the range used by the rest of this file. Each index here must
    /// match the one the context assigns to the component type. Otherwise HasComponent and
    /// GetComponent read a different slot, and the cast in the getter fails.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkPersistent contextLinkPersistent {
        get { return (PhantomBrigade.Components.ContextLinkPersistent)GetComponent(273); }
    }

    public bool hasContextLinkPersistent {
        get { return HasComponent(273); }
    }

    public void AddContextLinkPersistent(int newId) {
        var index = 273;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceContextLinkPersistent(int newId) {
        var index = 273;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkPersistent() {
        RemoveComponent(273);
    }

    /// <summary>
    /// Same guarded toggle as the other flags, on index 45. It is independent of isCrashing on
    /// index 46, so both can be set at once.
    /// </summary>
    public bool isCrashable {
        get { return HasComponent(45); }
        set {
            if (value != isCrashable) {
                var index = 45;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : crashableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public bool isCrashing {
        get { return HasComponent(46); }
        set {
            if (value != isCrashing) {
                var index = 46;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : crashingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public CreationTime creationTime {
        get { return (CreationTime)GetComponent(47); }
    }

    public bool hasCreationTime {
        get { return HasComponent(47); }
    }

    public void AddCreationTime(float newF) {
        var index = 47;
        var component = (CreationTime)CreateComponent(index, typeof(CreationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceCreationTime(float newF) {
        var index = 47;
        var component = (CreationTime)CreateComponent(index, typeof(CreationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveCreationTime() {
        RemoveComponent(47);
    }

    /// <summary>
    /// The action components from index 48 to 52 each store only an action ID. Holding one says
    /// nothing about the others, so each must be added and removed on its own.
    /// </summary>
    public CurrentDashAction currentDashAction {
        get { return (CurrentDashAction)GetComponent(48); }
    }

    public bool hasCurrentDashAction {
        get { return HasComponent(48); }
    }

    public void AddCurrentDashAction(int newActionID) {
        var index = 48;
        var component = (CurrentDashAction)CreateComponent(index, typeof(CurrentDashAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceCurrentDashAction(int newActionID) {
        var index = 48;
        var component = (CurrentDashAction)CreateComponent(index, typeof(CurrentDashAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentDashAction() {
        RemoveComponent(48);
    }

    public CurrentEquipmentAction currentEquipmentAction {
        get { return (CurrentEquipmentAction)GetComponent(49); }
    }

    public bool hasCurrentEquipmentAction {
        get { return HasComponent(49); }
    }

    public void AddCurrentEquipmentAction(int newActionID) {
        var index = 49;
        var component = (CurrentEquipmentAction)CreateComponent(index, typeof(CurrentEquipmentAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceCurrentEquipmentAction(int newActionID) {
        var index = 49;
        var component = (CurrentEquipmentAction)CreateComponent(index, typeof(CurrentEquipmentAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentEquipmentAction() {
        RemoveComponent(49);
    }

    public CurrentEquipmentActionGeneral currentEquipmentActionGeneral {
        get { return (CurrentEquipmentActionGeneral)GetComponent(50); }
    }

    public bool hasCurrentEquipmentActionGeneral {
        get { return HasComponent(50); }
    }

    public void AddCurrentEquipmentActionGeneral(int newActionID) {
        var index = 50;
        var component = (CurrentEquipmentActionGeneral)CreateComponent(index, typeof(CurrentEquipmentActionGeneral));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceCurrentEquipmentActionGeneral(int newActionID) {
        var index = 50;
        var component = (CurrentEquipmentActionGeneral)CreateComponent(index, typeof(CurrentEquipmentActionGeneral));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentEquipmentActionGeneral() {
        RemoveComponent(50);
    }

    public CurrentMeleeAction currentMeleeAction {
        get { return (CurrentMeleeAction)GetComponent(51); }
    }

    public bool hasCurrentMeleeAction {
        get { return HasComponent(51); }
    }

    public void AddCurrentMeleeAction(int newActionID) {
        var index = 51;
        var component = (CurrentMeleeAction)CreateComponent(index, typeof(CurrentMeleeAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceCurrentMeleeAction(int newActionID) {
        var index = 51;
        var component = (CurrentMeleeAction)CreateComponent(index, typeof(CurrentMeleeAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentMeleeAction() {
        RemoveComponent(51);
    }

    public CurrentMovementAction currentMovementAction {
        get { return (CurrentMovementAction)GetComponent(52); }
    }

    public bool hasCurrentMovementAction {
        get { return HasComponent(52); }
    }

    public void AddCurrentMovementAction(int newActionID) {
        var index = 52;
        var component = (CurrentMovementAction)CreateComponent(index, typeof(CurrentMovementAction));
        component.actionID = newActionID;
        AddComponent(index, component);
    }

    public void ReplaceCurrentMovementAction(int newActionID) {
        var index = 52;
        var component = (CurrentMovementAction)CreateComponent(index, typeof(CurrentMovementAction));
        component.actionID = newActionID;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentMovementAction() {
        RemoveComponent(52);
    }

    public CurrentMovementActionOutput currentMovementActionOutput {
        get { return (CurrentMovementActionOutput)GetComponent(53); }
    }

    public bool hasCurrentMovementActionOutput {
        get { return HasComponent(53); }
    }

    /// <summary>
    /// Both fields are written before AddComponent, so handlers triggered by the add see position
    /// and direction together and never a half-filled component.
    /// </summary>
    public void AddCurrentMovementActionOutput(UnityEngine.Vector3 newPosition, UnityEngine.Vector3 newDirection) {
        var index = 53;
        var component = (CurrentMovementActionOutput)CreateComponent(index, typeof(CurrentMovementActionOutput));
        component.position = newPosition;
        component.direction = newDirection;
        AddComponent(index, component);
    }
}
