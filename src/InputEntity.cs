/*
 * Gives an input-context Entitas entity a typed accessor set for each of its components, all of
 * them thin wrappers over the inherited component slots keyed by InputComponentsLookup indices.
 * Data components share one shape: a getter casts GetComponent, a has-check calls HasComponent,
 * Add and Replace fill an instance obtained from CreateComponent and pass it to AddComponent or
 * ReplaceComponent, and Remove clears the index. Flag components are bool properties whose setter
 * attaches a pooled or shared static instance on true and removes it on false, doing nothing when
 * the state already matches. Three listener components hold lists that single-listener overloads
 * grow and shrink in place, then re-replace the component so replacement events fire.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Components;
using PhantomBrigade.Input.Components;

/// <summary>
/// Holds no per-entity fields of its own: every value lives in the inherited component slots, and
/// the only fields are the static flag instances at the end, which every InputEntity shares.
/// </summary>
public sealed class InputEntity : Entity, IHiddenEntity, IIdEntity
{
    /// <summary>
    /// The getter only tests whether the ActionCameraMove slot is filled. The setter compares with
    /// the current state first because Entitas' AddComponent refuses an index that is already
    /// filled and RemoveComponent refuses an empty one; with the check, setting true twice in a row
    /// is a no-op instead of an error.
    /// </summary>
    public bool isActionCameraMove
    {
        get { return HasComponent(InputComponentsLookup.ActionCameraMove); }
        set
        {
            if (value != isActionCameraMove)
            {
                var index = InputComponentsLookup.ActionCameraMove;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Reuses an instance previously returned to this index's pool when there is
                    // one; otherwise it falls back to the single static instance, so with an empty
                    // pool several entities can hold the very same object at once.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : actionCameraMoveComponent;
                    AddComponent(index, component);
                }
                else
                {
                    // Removal hands the component back to this index's pool, which is where the
                    // Pop above finds it the next time the flag is set on any entity.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Same presence toggle as isActionCameraMove, bound to the ActionCancel index and its own
    /// shared fallback instance.
    /// </summary>
    public bool isActionCancel
    {
        get { return HasComponent(InputComponentsLookup.ActionCancel); }
        set
        {
            if (value != isActionCancel)
            {
                var index = InputComponentsLookup.ActionCancel;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Pool first, shared static instance second, exactly as for the other flags.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : actionCancelComponent;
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
    /// Presence toggle for ActionConfirm; reading it never changes state, and writing the value it
    /// already has does nothing.
    /// </summary>
    public bool isActionConfirm
    {
        get { return HasComponent(InputComponentsLookup.ActionConfirm); }
        set
        {
            if (value != isActionConfirm)
            {
                var index = InputComponentsLookup.ActionConfirm;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : actionConfirmComponent;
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
    /// Presence toggle for ActionSelect, following the same guard-then-add-or-remove steps.
    /// </summary>
    public bool isActionSelect
    {
        get { return HasComponent(InputComponentsLookup.ActionSelect); }
        set
        {
            if (value != isActionSelect)
            {
                var index = InputComponentsLookup.ActionSelect;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : actionSelectComponent;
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
    /// Presence toggle for ActionValidated; false removes the component and returns it to the pool
    /// for later reuse.
    /// </summary>
    public bool isActionValidated
    {
        get { return HasComponent(InputComponentsLookup.ActionValidated); }
        set
        {
            if (value != isActionValidated)
            {
                var index = InputComponentsLookup.ActionValidated;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : actionValidatedComponent;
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
    /// Casts whatever sits in the slot without a presence check, so callers should test
    /// hasAnyPaintedPathListener first when the component may be missing.
    /// </summary>
    public AnyPaintedPathListenerComponent anyPaintedPathListener { get { return (AnyPaintedPathListenerComponent)GetComponent(InputComponentsLookup.AnyPaintedPathListener); } }
    public bool hasAnyPaintedPathListener { get { return HasComponent(InputComponentsLookup.AnyPaintedPathListener); } }

    /// <summary>
    /// Stores the caller's list reference itself, not a copy, so later changes to that list show up
    /// in the component. Use it only while the component is absent; ReplaceAnyPaintedPathListener
    /// covers both cases.
    /// </summary>
    public void AddAnyPaintedPathListener(List<IAnyPaintedPathListener> newValue)
    {
        var index = InputComponentsLookup.AnyPaintedPathListener;
        // CreateComponent may hand back a pooled instance from an earlier owner, so every field
        // must be assigned before the component is attached, or a stale value would survive.
        var component = (AnyPaintedPathListenerComponent)CreateComponent(index, typeof(AnyPaintedPathListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Works whether or not the component is present: ReplaceComponent adds it when the slot is
    /// empty, otherwise swaps the new instance in and returns the old one to the pool.
    /// </summary>
    public void ReplaceAnyPaintedPathListener(List<IAnyPaintedPathListener> newValue)
    {
        var index = InputComponentsLookup.AnyPaintedPathListener;
        var component = (AnyPaintedPathListenerComponent)CreateComponent(index, typeof(AnyPaintedPathListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAnyPaintedPathListener()
    {
        RemoveComponent(InputComponentsLookup.AnyPaintedPathListener);
    }

    /// <summary>
    /// Appends to the existing list in place when the component exists, or to a fresh list
    /// otherwise, then replaces the component with that list so replacement observers see the
    /// change. Nothing checks for duplicates: adding the same listener twice leaves a list of count
    /// 2 with two entries for it.
    /// </summary>
    public void AddAnyPaintedPathListener(IAnyPaintedPathListener value)
    {
        var listeners = hasAnyPaintedPathListener ? anyPaintedPathListener.value : new List<IAnyPaintedPathListener>();
        listeners.Add(value);
        ReplaceAnyPaintedPathListener(listeners);
    }

    /// <summary>
    /// Requires the component to be present, since it reads anyPaintedPathListener with no
    /// has-check. List.Remove drops only the first match. Example: list [a], remove a with the
    /// default flag → count 0 → the whole component is removed; with removeComponentWhenEmpty false
    /// it is replaced instead and stays, holding an empty list.
    /// </summary>
    public void RemoveAnyPaintedPathListener(IAnyPaintedPathListener value, bool removeComponentWhenEmpty = true)
    {
        var listeners = anyPaintedPathListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0)
        {
            RemoveAnyPaintedPathListener();
        }
        else
        {
            ReplaceAnyPaintedPathListener(listeners);
        }
    }

    /// <summary>
    /// Unchecked cast of the ShowProjections listener slot; pair it with
    /// hasAnyShowProjectionsListener.
    /// </summary>
    public AnyShowProjectionsListenerComponent anyShowProjectionsListener { get { return (AnyShowProjectionsListenerComponent)GetComponent(InputComponentsLookup.AnyShowProjectionsListener); } }
    public bool hasAnyShowProjectionsListener { get { return HasComponent(InputComponentsLookup.AnyShowProjectionsListener); } }

    /// <summary>
    /// Stores the given list by reference and needs the slot to be empty; use the Replace form when
    /// it may already be filled.
    /// </summary>
    public void AddAnyShowProjectionsListener(List<IAnyShowProjectionsListener> newValue)
    {
        var index = InputComponentsLookup.AnyShowProjectionsListener;
        var component = (AnyShowProjectionsListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or swaps the listener component; any previous instance goes back to the pool.
    /// </summary>
    public void ReplaceAnyShowProjectionsListener(List<IAnyShowProjectionsListener> newValue)
    {
        var index = InputComponentsLookup.AnyShowProjectionsListener;
        var component = (AnyShowProjectionsListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAnyShowProjectionsListener()
    {
        RemoveComponent(InputComponentsLookup.AnyShowProjectionsListener);
    }

    /// <summary>
    /// Grows the current list in place, or starts a new one, then re-replaces the component so the
    /// change raises a replacement event; duplicates are kept.
    /// </summary>
    public void AddAnyShowProjectionsListener(IAnyShowProjectionsListener value)
    {
        var listeners = hasAnyShowProjectionsListener ? anyShowProjectionsListener.value : new List<IAnyShowProjectionsListener>();
        listeners.Add(value);
        ReplaceAnyShowProjectionsListener(listeners);
    }

    /// <summary>
    /// Needs the component present. Removes one occurrence; when that empties the list and
    /// removeComponentWhenEmpty is true the component is dropped, otherwise it is re-replaced with
    /// the shortened list.
    /// </summary>
    public void RemoveAnyShowProjectionsListener(IAnyShowProjectionsListener value, bool removeComponentWhenEmpty = true)
    {
        var listeners = anyShowProjectionsListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0)
        {
            RemoveAnyShowProjectionsListener();
        }
        else
        {
            ReplaceAnyShowProjectionsListener(listeners);
        }
    }

    /// <summary>
    /// Unchecked cast of the ShowProjectionsRemoved listener slot; test
    /// hasAnyShowProjectionsRemovedListener before reading when unsure.
    /// </summary>
    public AnyShowProjectionsRemovedListenerComponent anyShowProjectionsRemovedListener { get { return (AnyShowProjectionsRemovedListenerComponent)GetComponent(InputComponentsLookup.AnyShowProjectionsRemovedListener); } }
    public bool hasAnyShowProjectionsRemovedListener { get { return HasComponent(InputComponentsLookup.AnyShowProjectionsRemovedListener); } }

    /// <summary>
    /// Attaches a new listener component holding the given list reference; the slot must be empty.
    /// </summary>
    public void AddAnyShowProjectionsRemovedListener(List<IAnyShowProjectionsRemovedListener> newValue)
    {
        var index = InputComponentsLookup.AnyShowProjectionsRemovedListener;
        var component = (AnyShowProjectionsRemovedListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsRemovedListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Fills the slot whether or not it is occupied, pooling any instance it displaces.
    /// </summary>
    public void ReplaceAnyShowProjectionsRemovedListener(List<IAnyShowProjectionsRemovedListener> newValue)
    {
        var index = InputComponentsLookup.AnyShowProjectionsRemovedListener;
        var component = (AnyShowProjectionsRemovedListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsRemovedListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAnyShowProjectionsRemovedListener()
    {
        RemoveComponent(InputComponentsLookup.AnyShowProjectionsRemovedListener);
    }

    /// <summary>
    /// Same grow-in-place-then-replace as the other single-listener adders; a new list is created
    /// only when the component is absent.
    /// </summary>
    public void AddAnyShowProjectionsRemovedListener(IAnyShowProjectionsRemovedListener value)
    {
        var listeners = hasAnyShowProjectionsRemovedListener ? anyShowProjectionsRemovedListener.value : new List<IAnyShowProjectionsRemovedListener>();
        listeners.Add(value);
        ReplaceAnyShowProjectionsRemovedListener(listeners);
    }

    /// <summary>
    /// Example: list [a, b], remove a → count 1 → component replaced with [b]; remove b next →
    /// count 0 → component removed unless removeComponentWhenEmpty is false.
    /// </summary>
    public void RemoveAnyShowProjectionsRemovedListener(IAnyShowProjectionsRemovedListener value, bool removeComponentWhenEmpty = true)
    {
        var listeners = anyShowProjectionsRemovedListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0)
        {
            RemoveAnyShowProjectionsRemovedListener();
        }
        else
        {
            ReplaceAnyShowProjectionsRemovedListener(listeners);
        }
    }

    /// <summary>
    /// Holds one CombatUIModes value in its field e; the getter casts without a presence check.
    /// </summary>
    public CombatUIMode combatUIMode { get { return (CombatUIMode)GetComponent(InputComponentsLookup.CombatUIMode); } }
    public bool hasCombatUIMode { get { return HasComponent(InputComponentsLookup.CombatUIMode); } }

    /// <summary>
    /// Call only while hasCombatUIMode is false, since AddComponent rejects a filled index;
    /// ReplaceCombatUIMode works in either state.
    /// </summary>
    public void AddCombatUIMode(CombatUIModes newE)
    {
        var index = InputComponentsLookup.CombatUIMode;
        var component = (CombatUIMode)CreateComponent(index, typeof(CombatUIMode));
        component.e = newE;
        AddComponent(index, component);
    }

    /// <summary>
    /// Writes e into a possibly pooled instance before swapping it in, so no old mode value leaks
    /// through.
    /// </summary>
    public void ReplaceCombatUIMode(CombatUIModes newE)
    {
        var index = InputComponentsLookup.CombatUIMode;
        var component = (CombatUIMode)CreateComponent(index, typeof(CombatUIMode));
        component.e = newE;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatUIMode()
    {
        RemoveComponent(InputComponentsLookup.CombatUIMode);
    }

    /// <summary>
    /// Wraps a single float f; no range is enforced here, so any float, including negatives, is
    /// stored as given.
    /// </summary>
    public CurrentDirectionInterpolant currentDirectionInterpolant { get { return (CurrentDirectionInterpolant)GetComponent(InputComponentsLookup.CurrentDirectionInterpolant); } }
    public bool hasCurrentDirectionInterpolant { get { return HasComponent(InputComponentsLookup.CurrentDirectionInterpolant); } }

    /// <summary>
    /// Add form for the float; the slot must be empty.
    /// </summary>
    public void AddCurrentDirectionInterpolant(float newF)
    {
        var index = InputComponentsLookup.CurrentDirectionInterpolant;
        var component = (CurrentDirectionInterpolant)CreateComponent(index, typeof(CurrentDirectionInterpolant));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace form; swaps in a fresh or pooled instance carrying newF.
    /// </summary>
    public void ReplaceCurrentDirectionInterpolant(float newF)
    {
        var index = InputComponentsLookup.CurrentDirectionInterpolant;
        var component = (CurrentDirectionInterpolant)CreateComponent(index, typeof(CurrentDirectionInterpolant));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentDirectionInterpolant()
    {
        RemoveComponent(InputComponentsLookup.CurrentDirectionInterpolant);
    }

    /// <summary>
    /// Wraps an int id taken as given; nothing here checks that it refers to anything.
    /// </summary>
    public EquipmentSelection equipmentSelection { get { return (EquipmentSelection)GetComponent(InputComponentsLookup.EquipmentSelection); } }
    public bool hasEquipmentSelection { get { return HasComponent(InputComponentsLookup.EquipmentSelection); } }

    /// <summary>
    /// Add form; use ReplaceEquipmentSelection when a selection may already exist.
    /// </summary>
    public void AddEquipmentSelection(int newId)
    {
        var index = InputComponentsLookup.EquipmentSelection;
        var component = (EquipmentSelection)CreateComponent(index, typeof(EquipmentSelection));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceEquipmentSelection(int newId)
    {
        var index = InputComponentsLookup.EquipmentSelection;
        var component = (EquipmentSelection)CreateComponent(index, typeof(EquipmentSelection));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveEquipmentSelection()
    {
        RemoveComponent(InputComponentsLookup.EquipmentSelection);
    }

    /// <summary>
    /// Presence toggle for the hidden marker, using the shared HiddenComponent instance when the
    /// pool is empty.
    /// </summary>
    public bool isHidden
    {
        get { return HasComponent(InputComponentsLookup.Hidden); }
        set
        {
            if (value != isHidden)
            {
                var index = InputComponentsLookup.Hidden;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : hiddenComponent;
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
    /// Unchecked cast of the Id slot; hasId tells whether it is filled.
    /// </summary>
    public Id id { get { return (Id)GetComponent(InputComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(InputComponentsLookup.Id); } }

    /// <summary>
    /// Attaches the id; the slot must be empty, so changing an existing id goes through ReplaceId.
    /// </summary>
    public void AddId(int newId)
    {
        var index = InputComponentsLookup.Id;
        var component = (Id)CreateComponent(index, typeof(Id));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the id value in place of the old instance, which returns to the pool.
    /// </summary>
    public void ReplaceId(int newId)
    {
        var index = InputComponentsLookup.Id;
        var component = (Id)CreateComponent(index, typeof(Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId()
    {
        RemoveComponent(InputComponentsLookup.Id);
    }

    /// <summary>
    /// Presence toggle for ModifierUsed, guarded so repeated writes of the same value are harmless.
    /// </summary>
    public bool isModifierUsed
    {
        get { return HasComponent(InputComponentsLookup.ModifierUsed); }
        set
        {
            if (value != isModifierUsed)
            {
                var index = InputComponentsLookup.ModifierUsed;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : modifierUsedComponent;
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
    /// Two float durations kept together in one component.
    /// </summary>
    public PaintedDataDash paintedDataDash { get { return (PaintedDataDash)GetComponent(InputComponentsLookup.PaintedDataDash); } }
    public bool hasPaintedDataDash { get { return HasComponent(InputComponentsLookup.PaintedDataDash); } }

    /// <summary>
    /// Both durations are set on every call, so changing one means passing the other again; read
    /// paintedDataDash first to keep its current value.
    /// </summary>
    public void AddPaintedDataDash(float newDurationDashOut, float newDurationDashAlign)
    {
        var index = InputComponentsLookup.PaintedDataDash;
        var component = (PaintedDataDash)CreateComponent(index, typeof(PaintedDataDash));
        component.durationDashOut = newDurationDashOut;
        component.durationDashAlign = newDurationDashAlign;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace form; writes both fields before swapping, clearing any values left in a pooled
    /// instance.
    /// </summary>
    public void ReplacePaintedDataDash(float newDurationDashOut, float newDurationDashAlign)
    {
        var index = InputComponentsLookup.PaintedDataDash;
        var component = (PaintedDataDash)CreateComponent(index, typeof(PaintedDataDash));
        component.durationDashOut = newDurationDashOut;
        component.durationDashAlign = newDurationDashAlign;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedDataDash()
    {
        RemoveComponent(InputComponentsLookup.PaintedDataDash);
    }

    /// <summary>
    /// Three fields: an offset side flag, a shockwave key string and a part-used flag.
    /// </summary>
    public PaintedDataMelee paintedDataMelee { get { return (PaintedDataMelee)GetComponent(InputComponentsLookup.PaintedDataMelee); } }
    public bool hasPaintedDataMelee { get { return HasComponent(InputComponentsLookup.PaintedDataMelee); } }

    /// <summary>
    /// All three fields are written on every call because the instance may come from the pool with
    /// an earlier owner's values; the string is stored as given, null included.
    /// </summary>
    public void AddPaintedDataMelee(bool newIsOffsetRight, string newShockwaveKey, bool newPartUsed)
    {
        var index = InputComponentsLookup.PaintedDataMelee;
        var component = (PaintedDataMelee)CreateComponent(index, typeof(PaintedDataMelee));
        component.isOffsetRight = newIsOffsetRight;
        component.shockwaveKey = newShockwaveKey;
        component.partUsed = newPartUsed;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace form with the same full overwrite of all three fields.
    /// </summary>
    public void ReplacePaintedDataMelee(bool newIsOffsetRight, string newShockwaveKey, bool newPartUsed)
    {
        var index = InputComponentsLookup.PaintedDataMelee;
        var component = (PaintedDataMelee)CreateComponent(index, typeof(PaintedDataMelee));
        component.isOffsetRight = newIsOffsetRight;
        component.shockwaveKey = newShockwaveKey;
        component.partUsed = newPartUsed;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedDataMelee()
    {
        RemoveComponent(InputComponentsLookup.PaintedDataMelee);
    }

    /// <summary>
    /// Single float f; the getter casts without checking presence.
    /// </summary>
    public PaintedDuration paintedDuration { get { return (PaintedDuration)GetComponent(InputComponentsLookup.PaintedDuration); } }
    public bool hasPaintedDuration { get { return HasComponent(InputComponentsLookup.PaintedDuration); } }

    /// <summary>
    /// Add form; requires an empty slot.
    /// </summary>
    public void AddPaintedDuration(float newF)
    {
        var index = InputComponentsLookup.PaintedDuration;
        var component = (PaintedDuration)CreateComponent(index, typeof(PaintedDuration));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePaintedDuration(float newF)
    {
        var index = InputComponentsLookup.PaintedDuration;
        var component = (PaintedDuration)CreateComponent(index, typeof(PaintedDuration));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedDuration()
    {
        RemoveComponent(InputComponentsLookup.PaintedDuration);
    }

    /// <summary>
    /// Groups points, directions, nav links, a time remap curve and a length into one component.
    /// </summary>
    public PaintedPath paintedPath { get { return (PaintedPath)GetComponent(InputComponentsLookup.PaintedPath); } }
    public bool hasPaintedPath { get { return HasComponent(InputComponentsLookup.PaintedPath); } }

    /// <summary>
    /// The three lists and the curve are stored as references, so the component shares them with
    /// the caller; mutating them later changes the stored path without any Replace call and without
    /// a replacement event. length is kept as passed and is not derived from the points here.
    /// </summary>
    public void AddPaintedPath(List<Vector3> newPoints, List<Vector3> newDirections, List<Area.AreaNavLink> newLinks, AnimationCurve newTimeRemapCurve, float newLength)
    {
        var index = InputComponentsLookup.PaintedPath;
        var component = (PaintedPath)CreateComponent(index, typeof(PaintedPath));
        component.points = newPoints;
        component.directions = newDirections;
        component.links = newLinks;
        component.timeRemapCurve = newTimeRemapCurve;
        component.length = newLength;
        AddComponent(index, component);
    }

    /// <summary>
    /// Same reference semantics as the Add form; Replace is the way to signal a new path to
    /// replacement observers.
    /// </summary>
    public void ReplacePaintedPath(List<Vector3> newPoints, List<Vector3> newDirections, List<Area.AreaNavLink> newLinks, AnimationCurve newTimeRemapCurve, float newLength)
    {
        var index = InputComponentsLookup.PaintedPath;
        var component = (PaintedPath)CreateComponent(index, typeof(PaintedPath));
        component.points = newPoints;
        component.directions = newDirections;
        component.links = newLinks;
        component.timeRemapCurve = newTimeRemapCurve;
        component.length = newLength;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedPath()
    {
        RemoveComponent(InputComponentsLookup.PaintedPath);
    }

    /// <summary>
    /// Single float f; any value is accepted.
    /// </summary>
    public PaintedStartTime paintedStartTime { get { return (PaintedStartTime)GetComponent(InputComponentsLookup.PaintedStartTime); } }
    public bool hasPaintedStartTime { get { return HasComponent(InputComponentsLookup.PaintedStartTime); } }

    /// <summary>
    /// Add form; the slot must be empty.
    /// </summary>
    public void AddPaintedStartTime(float newF)
    {
        var index = InputComponentsLookup.PaintedStartTime;
        var component = (PaintedStartTime)CreateComponent(index, typeof(PaintedStartTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePaintedStartTime(float newF)
    {
        var index = InputComponentsLookup.PaintedStartTime;
        var component = (PaintedStartTime)CreateComponent(index, typeof(PaintedStartTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedStartTime()
    {
        RemoveComponent(InputComponentsLookup.PaintedStartTime);
    }

    /// <summary>
    /// Vector3 is a struct, so v holds a copy and later changes to the caller's variable do not
    /// reach the component.
    /// </summary>
    public PathPaintOrigin pathPaintOrigin { get { return (PathPaintOrigin)GetComponent(InputComponentsLookup.PathPaintOrigin); } }
    public bool hasPathPaintOrigin { get { return HasComponent(InputComponentsLookup.PathPaintOrigin); } }

    /// <summary>
    /// Add form for the origin; use Replace when it may already be set.
    /// </summary>
    public void AddPathPaintOrigin(Vector3 newV)
    {
        var index = InputComponentsLookup.PathPaintOrigin;
        var component = (PathPaintOrigin)CreateComponent(index, typeof(PathPaintOrigin));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplacePathPaintOrigin(Vector3 newV)
    {
        var index = InputComponentsLookup.PathPaintOrigin;
        var component = (PathPaintOrigin)CreateComponent(index, typeof(PathPaintOrigin));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePathPaintOrigin()
    {
        RemoveComponent(InputComponentsLookup.PathPaintOrigin);
    }

    /// <summary>
    /// Same copied Vector3 layout as the origin component.
    /// </summary>
    public PathPaintTarget pathPaintTarget { get { return (PathPaintTarget)GetComponent(InputComponentsLookup.PathPaintTarget); } }
    public bool hasPathPaintTarget { get { return HasComponent(InputComponentsLookup.PathPaintTarget); } }

    /// <summary>
    /// Add form; requires an empty slot.
    /// </summary>
    public void AddPathPaintTarget(Vector3 newV)
    {
        var index = InputComponentsLookup.PathPaintTarget;
        var component = (PathPaintTarget)CreateComponent(index, typeof(PathPaintTarget));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplacePathPaintTarget(Vector3 newV)
    {
        var index = InputComponentsLookup.PathPaintTarget;
        var component = (PathPaintTarget)CreateComponent(index, typeof(PathPaintTarget));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePathPaintTarget()
    {
        RemoveComponent(InputComponentsLookup.PathPaintTarget);
    }

    /// <summary>
    /// Holds a lookupKey string; neither empty nor null keys are rejected here.
    /// </summary>
    public SelectedAction selectedAction { get { return (SelectedAction)GetComponent(InputComponentsLookup.SelectedAction); } }
    public bool hasSelectedAction { get { return HasComponent(InputComponentsLookup.SelectedAction); } }

    /// <summary>
    /// Add form; the slot must be empty.
    /// </summary>
    public void AddSelectedAction(string newLookupKey)
    {
        var index = InputComponentsLookup.SelectedAction;
        var component = (SelectedAction)CreateComponent(index, typeof(SelectedAction));
        component.lookupKey = newLookupKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace form; overwrites lookupKey in the new instance before swapping.
    /// </summary>
    public void ReplaceSelectedAction(string newLookupKey)
    {
        var index = InputComponentsLookup.SelectedAction;
        var component = (SelectedAction)CreateComponent(index, typeof(SelectedAction));
        component.lookupKey = newLookupKey;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectedAction()
    {
        RemoveComponent(InputComponentsLookup.SelectedAction);
    }

    /// <summary>
    /// Single float f; no clamping is applied, so any float is stored as given.
    /// </summary>
    public SelectedDirectionInterpolant selectedDirectionInterpolant { get { return (SelectedDirectionInterpolant)GetComponent(InputComponentsLookup.SelectedDirectionInterpolant); } }
    public bool hasSelectedDirectionInterpolant { get { return HasComponent(InputComponentsLookup.SelectedDirectionInterpolant); } }

    public void AddSelectedDirectionInterpolant(float newF)
    {
        var index = InputComponentsLookup.SelectedDirectionInterpolant;
        var component = (SelectedDirectionInterpolant)CreateComponent(index, typeof(SelectedDirectionInterpolant));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSelectedDirectionInterpolant(float newF)
    {
        var index = InputComponentsLookup.SelectedDirectionInterpolant;
        var component = (SelectedDirectionInterpolant)CreateComponent(index, typeof(SelectedDirectionInterpolant));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectedDirectionInterpolant()
    {
        RemoveComponent(InputComponentsLookup.SelectedDirectionInterpolant);
    }

    /// <summary>
    /// Stores a Vector3 location by value.
    /// </summary>
    public SelectorLocation selectorLocation { get { return (SelectorLocation)GetComponent(InputComponentsLookup.SelectorLocation); } }
    public bool hasSelectorLocation { get { return HasComponent(InputComponentsLookup.SelectorLocation); } }

    public void AddSelectorLocation(Vector3 newV)
    {
        var index = InputComponentsLookup.SelectorLocation;
        var component = (SelectorLocation)CreateComponent(index, typeof(SelectorLocation));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceSelectorLocation(Vector3 newV)
    {
        var index = InputComponentsLookup.SelectorLocation;
        var component = (SelectorLocation)CreateComponent(index, typeof(SelectorLocation));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectorLocation()
    {
        RemoveComponent(InputComponentsLookup.SelectorLocation);
    }

    /// <summary>
    /// Stores a Vector3 size by value; nothing here checks for negative components.
    /// </summary>
    public SelectorSize selectorSize { get { return (SelectorSize)GetComponent(InputComponentsLookup.SelectorSize); } }
    public bool hasSelectorSize { get { return HasComponent(InputComponentsLookup.SelectorSize); } }

    public void AddSelectorSize(Vector3 newV)
    {
        var index = InputComponentsLookup.SelectorSize;
        var component = (SelectorSize)CreateComponent(index, typeof(SelectorSize));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceSelectorSize(Vector3 newV)
    {
        var index = InputComponentsLookup.SelectorSize;
        var component = (SelectorSize)CreateComponent(index, typeof(SelectorSize));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectorSize()
    {
        RemoveComponent(InputComponentsLookup.SelectorSize);
    }

    /// <summary>
    /// Unlike the other flags this property has no is prefix and shares its name with the component
    /// type, which is why the static instance at the end must spell out the namespace.
    /// </summary>
    public bool ShowPaths
    {
        get { return HasComponent(InputComponentsLookup.ShowPaths); }
        set
        {
            if (value != ShowPaths)
            {
                var index = InputComponentsLookup.ShowPaths;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Pool first, shared static instance when the pool is empty.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : showPathsComponent;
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
    /// Presence toggle for ShowProjections, following the same guard-then-add-or-remove steps as
    /// ShowPaths.
    /// </summary>
    public bool ShowProjections
    {
        get { return HasComponent(InputComponentsLookup.ShowProjections); }
        set
        {
            if (value != ShowProjections)
            {
                var index = InputComponentsLookup.ShowProjections;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : showProjectionsComponent;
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
    /// Stores a Vector3 point by value.
    /// </summary>
    public TargetPaintPoint targetPaintPoint { get { return (TargetPaintPoint)GetComponent(InputComponentsLookup.TargetPaintPoint); } }
    public bool hasTargetPaintPoint { get { return HasComponent(InputComponentsLookup.TargetPaintPoint); } }

    public void AddTargetPaintPoint(Vector3 newV)
    {
        var index = InputComponentsLookup.TargetPaintPoint;
        var component = (TargetPaintPoint)CreateComponent(index, typeof(TargetPaintPoint));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceTargetPaintPoint(Vector3 newV)
    {
        var index = InputComponentsLookup.TargetPaintPoint;
        var component = (TargetPaintPoint)CreateComponent(index, typeof(TargetPaintPoint));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveTargetPaintPoint()
    {
        RemoveComponent(InputComponentsLookup.TargetPaintPoint);
    }

    /// <summary>
    /// Wraps an int id stored as given.
    /// </summary>
    public TargetPart targetPart { get { return (TargetPart)GetComponent(InputComponentsLookup.TargetPart); } }
    public bool hasTargetPart { get { return HasComponent(InputComponentsLookup.TargetPart); } }

    public void AddTargetPart(int newId)
    {
        var index = InputComponentsLookup.TargetPart;
        var component = (TargetPart)CreateComponent(index, typeof(TargetPart));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceTargetPart(int newId)
    {
        var index = InputComponentsLookup.TargetPart;
        var component = (TargetPart)CreateComponent(index, typeof(TargetPart));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveTargetPart()
    {
        RemoveComponent(InputComponentsLookup.TargetPart);
    }

    /// <summary>
    /// Stores a Vector3 position by value.
    /// </summary>
    public TargetPosition targetPosition { get { return (TargetPosition)GetComponent(InputComponentsLookup.TargetPosition); } }
    public bool hasTargetPosition { get { return HasComponent(InputComponentsLookup.TargetPosition); } }

    public void AddTargetPosition(Vector3 newV)
    {
        var index = InputComponentsLookup.TargetPosition;
        var component = (TargetPosition)CreateComponent(index, typeof(TargetPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceTargetPosition(Vector3 newV)
    {
        var index = InputComponentsLookup.TargetPosition;
        var component = (TargetPosition)CreateComponent(index, typeof(TargetPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveTargetPosition()
    {
        RemoveComponent(InputComponentsLookup.TargetPosition);
    }

    /// <summary>
    /// Single float f, stored unchanged.
    /// </summary>
    public TimeWithoutInput timeWithoutInput { get { return (TimeWithoutInput)GetComponent(InputComponentsLookup.TimeWithoutInput); } }
    public bool hasTimeWithoutInput { get { return HasComponent(InputComponentsLookup.TimeWithoutInput); } }

    /// <summary>
    /// Add form; use Replace when the value may already exist, as with any repeated update.
    /// </summary>
    public void AddTimeWithoutInput(float newF)
    {
        var index = InputComponentsLookup.TimeWithoutInput;
        var component = (TimeWithoutInput)CreateComponent(index, typeof(TimeWithoutInput));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceTimeWithoutInput(float newF)
    {
        var index = InputComponentsLookup.TimeWithoutInput;
        var component = (TimeWithoutInput)CreateComponent(index, typeof(TimeWithoutInput));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveTimeWithoutInput()
    {
        RemoveComponent(InputComponentsLookup.TimeWithoutInput);
    }

    /// <summary>
    /// Presence toggle for TimelineFocused; setting false returns the instance to the pool.
    /// </summary>
    public bool isTimelineFocused
    {
        get { return HasComponent(InputComponentsLookup.TimelineFocused); }
        set
        {
            if (value != isTimelineFocused)
            {
                var index = InputComponentsLookup.TimelineFocused;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0 ? componentPool.Pop() : timelineFocusedComponent;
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
    /// Wraps an int id stored as given.
    /// </summary>
    public UnitToFollow unitToFollow { get { return (UnitToFollow)GetComponent(InputComponentsLookup.UnitToFollow); } }
    public bool hasUnitToFollow { get { return HasComponent(InputComponentsLookup.UnitToFollow); } }

    public void AddUnitToFollow(int newId)
    {
        var index = InputComponentsLookup.UnitToFollow;
        var component = (UnitToFollow)CreateComponent(index, typeof(UnitToFollow));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceUnitToFollow(int newId)
    {
        var index = InputComponentsLookup.UnitToFollow;
        var component = (UnitToFollow)CreateComponent(index, typeof(UnitToFollow));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitToFollow()
    {
        RemoveComponent(InputComponentsLookup.UnitToFollow);
    }

    /// <summary>
    /// Pairs an int id with a Vector3 in one component.
    /// </summary>
    public UnitToSensorProximity unitToSensorProximity { get { return (UnitToSensorProximity)GetComponent(InputComponentsLookup.UnitToSensorProximity); } }
    public bool hasUnitToSensorProximity { get { return HasComponent(InputComponentsLookup.UnitToSensorProximity); } }

    /// <summary>
    /// Both values are set together on every call, so updating one requires passing the current
    /// other value again.
    /// </summary>
    public void AddUnitToSensorProximity(int newId, Vector3 newV)
    {
        var index = InputComponentsLookup.UnitToSensorProximity;
        var component = (UnitToSensorProximity)CreateComponent(index, typeof(UnitToSensorProximity));
        component.id = newId;
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace form; writes both fields into a fresh or pooled instance before swapping.
    /// </summary>
    public void ReplaceUnitToSensorProximity(int newId, Vector3 newV)
    {
        var index = InputComponentsLookup.UnitToSensorProximity;
        var component = (UnitToSensorProximity)CreateComponent(index, typeof(UnitToSensorProximity));
        component.id = newId;
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitToSensorProximity()
    {
        RemoveComponent(InputComponentsLookup.UnitToSensorProximity);
    }

    /// <summary>
    /// One instance per flag type, shared by every InputEntity and used only when that flag's pool
    /// is empty. Because removal pushes components into the pool, one of these instances can later
    /// be popped and attached again through the pool path too.
    /// </summary>
    static readonly ActionCameraMove actionCameraMoveComponent = new ActionCameraMove();
    static readonly ActionCancel actionCancelComponent = new ActionCancel();
    static readonly ActionConfirm actionConfirmComponent = new ActionConfirm();
    static readonly ActionSelect actionSelectComponent = new ActionSelect();
    static readonly ActionValidated actionValidatedComponent = new ActionValidated();
    static readonly HiddenComponent hiddenComponent = new HiddenComponent();
    static readonly ModifierUsed modifierUsedComponent = new ModifierUsed();
    /// <summary>
    /// Fully qualified because inside this class the simple names ShowPaths and ShowProjections
    /// resolve to the bool properties above, not to the component types.
    /// </summary>
    static readonly PhantomBrigade.Input.Components.ShowPaths showPathsComponent = new PhantomBrigade.Input.Components.ShowPaths();
    static readonly PhantomBrigade.Input.Components.ShowProjections showProjectionsComponent = new PhantomBrigade.Input.Components.ShowProjections();
    static readonly TimelineFocused timelineFocusedComponent = new TimelineFocused();
}
