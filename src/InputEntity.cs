using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Components;
using PhantomBrigade.Input.Components;

/// <summary>
/// Generated accessors for the input context. Each member reads or writes one component slot by a
/// fixed index, and that index must match the slot the component type is registered under, or the
/// casts in the getters fail. The getters call GetComponent, which throws when the slot is empty,
/// so check the matching has/is member first.
/// </summary>
public sealed class InputEntity : Entity, IHiddenEntity, IIdEntity
{
    /// <summary>
    /// Flag component: presence in slot 5 is the whole value, so the getter is just a presence
    /// check.
    /// </summary>
    public bool isActionCameraMove
    {
        get { return HasComponent(5); }
        set
        {
            // Setting the value it already has does nothing. Without this guard, AddComponent
            // would throw on a second true and RemoveComponent would throw on a second false.
            if (value != isActionCameraMove)
            {
                var index = 5;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // A flag carries no data, so a pooled instance and the single static instance
                    // are interchangeable. Sharing one instance across entities only works because
                    // nothing is stored on it.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : actionCameraMoveComponent;
                    AddComponent(index, component);
                }
                else
                {
                    // The removed instance goes back into the slot's pool, so it may be the shared
                    // static one. A later Pop can return it, which is fine for a stateless flag.
                    RemoveComponent(index);
                }
            }
        }
    }

    public bool isActionCancel
    {
        get { return HasComponent(6); }
        set
        {
            if (value != isActionCancel)
            {
                var index = 6;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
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

    public bool isActionConfirm
    {
        get { return HasComponent(7); }
        set
        {
            if (value != isActionConfirm)
            {
                var index = 7;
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

    public bool isActionSelect
    {
        get { return HasComponent(8); }
        set
        {
            if (value != isActionSelect)
            {
                var index = 8;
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
    /// Same flag pattern on slot 9.
    /// </summary>
    public bool isActionValidated
    {
        get { return HasComponent(9); }
        set
        {
            if (value != isActionValidated)
            {
                var index = 9;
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
    /// The component holds the listener list itself. The helper overloads below change that list in
    /// place.
    /// </summary>
    public AnyPaintedPathListenerComponent anyPaintedPathListener { get { return (AnyPaintedPathListenerComponent)GetComponent(0); } }
    public bool hasAnyPaintedPathListener { get { return HasComponent(0); } }

    /// <summary>
    /// Throws if a list is already attached. The given list is stored by reference, not copied.
    /// </summary>
    public void AddAnyPaintedPathListener(List<IAnyPaintedPathListener> newValue)
    {
        var index = 0;
        var component = (AnyPaintedPathListenerComponent)CreateComponent(index, typeof(AnyPaintedPathListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds the component if it is missing. CreateComponent gives a fresh or pooled instance, and
    /// the previous instance returns to the pool, so a reference to the old component must not be
    /// used after this call.
    /// </summary>
    public void ReplaceAnyPaintedPathListener(List<IAnyPaintedPathListener> newValue)
    {
        var index = 0;
        var component = (AnyPaintedPathListenerComponent)CreateComponent(index, typeof(AnyPaintedPathListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAnyPaintedPathListener()
    {
        RemoveComponent(0);
    }

    /// <summary>
    /// Works whether or not the component exists, because the Replace call adds it when it is
    /// missing. Adding the same listener twice puts it in the list twice, and it is then notified
    /// twice.
    /// </summary>
    public void AddAnyPaintedPathListener(IAnyPaintedPathListener value)
    {
        // Reuses the stored list rather than copying it. Anyone still holding that list sees the
        // new entry at once.
        var listeners = hasAnyPaintedPathListener ? anyPaintedPathListener.value : new List<IAnyPaintedPathListener>();
        listeners.Add(value);
        // Replace runs even though the list was changed in place, so that replace events fire and
        // listeners get registered.
        ReplaceAnyPaintedPathListener(listeners);
    }

    /// <summary>
    /// Requires the component to be present, since the first read throws otherwise. A listener that
    /// is not in the list leaves it unchanged, but the component is still replaced and events still
    /// fire.
    /// </summary>
    public void RemoveAnyPaintedPathListener(IAnyPaintedPathListener value, bool removeComponentWhenEmpty = true)
    {
        var listeners = anyPaintedPathListener.value;
        // List.Remove drops only the first match, so a listener added twice stays registered once.
        listeners.Remove(value);
        // With removeComponentWhenEmpty false, an empty list stays attached and
        // hasAnyPaintedPathListener remains true.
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
    /// Same listener pattern as slot 0, on slot 1.
    /// </summary>
    public AnyShowProjectionsListenerComponent anyShowProjectionsListener { get { return (AnyShowProjectionsListenerComponent)GetComponent(1); } }
    public bool hasAnyShowProjectionsListener { get { return HasComponent(1); } }

    public void AddAnyShowProjectionsListener(List<IAnyShowProjectionsListener> newValue)
    {
        var index = 1;
        var component = (AnyShowProjectionsListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceAnyShowProjectionsListener(List<IAnyShowProjectionsListener> newValue)
    {
        var index = 1;
        var component = (AnyShowProjectionsListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAnyShowProjectionsListener()
    {
        RemoveComponent(1);
    }

    public void AddAnyShowProjectionsListener(IAnyShowProjectionsListener value)
    {
        var listeners = hasAnyShowProjectionsListener ? anyShowProjectionsListener.value : new List<IAnyShowProjectionsListener>();
        listeners.Add(value);
        ReplaceAnyShowProjectionsListener(listeners);
    }

    /// <summary>
    /// Same rules as RemoveAnyPaintedPathListener: throws when the component is absent, and removes
    /// only the first match.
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
    /// Same listener pattern on slot 2.
    /// </summary>
    public AnyShowProjectionsRemovedListenerComponent anyShowProjectionsRemovedListener { get { return (AnyShowProjectionsRemovedListenerComponent)GetComponent(2); } }
    public bool hasAnyShowProjectionsRemovedListener { get { return HasComponent(2); } }

    public void AddAnyShowProjectionsRemovedListener(List<IAnyShowProjectionsRemovedListener> newValue)
    {
        var index = 2;
        var component = (AnyShowProjectionsRemovedListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsRemovedListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceAnyShowProjectionsRemovedListener(List<IAnyShowProjectionsRemovedListener> newValue)
    {
        var index = 2;
        var component = (AnyShowProjectionsRemovedListenerComponent)CreateComponent(index, typeof(AnyShowProjectionsRemovedListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAnyShowProjectionsRemovedListener()
    {
        RemoveComponent(2);
    }

    public void AddAnyShowProjectionsRemovedListener(IAnyShowProjectionsRemovedListener value)
    {
        var listeners = hasAnyShowProjectionsRemovedListener ? anyShowProjectionsRemovedListener.value : new List<IAnyShowProjectionsRemovedListener>();
        listeners.Add(value);
        ReplaceAnyShowProjectionsRemovedListener(listeners);
    }

    /// <summary>
    /// Throws when the component is absent. An emptied list removes the component unless the flag
    /// says to keep it.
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
    /// Getter, Add, Replace and Remove below follow the usual rules: Add throws if the component is
    /// present, Replace also adds, and Remove throws if it is absent.
    /// </summary>
    public CombatUIMode combatUIMode { get { return (CombatUIMode)GetComponent(10); } }
    public bool hasCombatUIMode { get { return HasComponent(10); } }

    /// <summary>
    /// Add throws if slot 10 already has a component. Use ReplaceCombatUIMode to change a mode that
    /// is already set.
    /// </summary>
    public void AddCombatUIMode(CombatUIModes newE)
    {
        var index = 10;
        var component = (CombatUIMode)CreateComponent(index, typeof(CombatUIMode));
        component.e = newE;
        AddComponent(index, component);
    }

    public void ReplaceCombatUIMode(CombatUIModes newE)
    {
        var index = 10;
        var component = (CombatUIMode)CreateComponent(index, typeof(CombatUIMode));
        component.e = newE;
        ReplaceComponent(index, component);
    }

    public void RemoveCombatUIMode()
    {
        RemoveComponent(10);
    }

    public CurrentDirectionInterpolant currentDirectionInterpolant { get { return (CurrentDirectionInterpolant)GetComponent(11); } }
    public bool hasCurrentDirectionInterpolant { get { return HasComponent(11); } }

    public void AddCurrentDirectionInterpolant(float newF)
    {
        var index = 11;
        var component = (CurrentDirectionInterpolant)CreateComponent(index, typeof(CurrentDirectionInterpolant));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceCurrentDirectionInterpolant(float newF)
    {
        var index = 11;
        var component = (CurrentDirectionInterpolant)CreateComponent(index, typeof(CurrentDirectionInterpolant));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveCurrentDirectionInterpolant()
    {
        RemoveComponent(11);
    }

    public EquipmentSelection equipmentSelection { get { return (EquipmentSelection)GetComponent(12); } }
    public bool hasEquipmentSelection { get { return HasComponent(12); } }

    public void AddEquipmentSelection(int newId)
    {
        var index = 12;
        var component = (EquipmentSelection)CreateComponent(index, typeof(EquipmentSelection));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceEquipmentSelection(int newId)
    {
        var index = 12;
        var component = (EquipmentSelection)CreateComponent(index, typeof(EquipmentSelection));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveEquipmentSelection()
    {
        RemoveComponent(12);
    }

    /// <summary>
    /// This flag sits on slot 3, separate from the action flags.
    /// </summary>
    public bool isHidden
    {
        get { return HasComponent(3); }
        set
        {
            if (value != isHidden)
            {
                var index = 3;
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
    /// Slot 4.
    /// </summary>
    public Id id { get { return (Id)GetComponent(4); } }
    public bool hasId { get { return HasComponent(4); } }

    public void AddId(int newId)
    {
        var index = 4;
        var component = (Id)CreateComponent(index, typeof(Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId)
    {
        var index = 4;
        var component = (Id)CreateComponent(index, typeof(Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId()
    {
        RemoveComponent(4);
    }

    /// <summary>
    /// Flag on slot 13, with the same set-only-on-change guard.
    /// </summary>
    public bool isModifierUsed
    {
        get { return HasComponent(13); }
        set
        {
            if (value != isModifierUsed)
            {
                var index = 13;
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

    public PaintedDataDash paintedDataDash { get { return (PaintedDataDash)GetComponent(14); } }
    public bool hasPaintedDataDash { get { return HasComponent(14); } }

    public void AddPaintedDataDash(float newDurationDashOut, float newDurationDashAlign)
    {
        var index = 14;
        var component = (PaintedDataDash)CreateComponent(index, typeof(PaintedDataDash));
        component.durationDashOut = newDurationDashOut;
        component.durationDashAlign = newDurationDashAlign;
        AddComponent(index, component);
    }

    public void ReplacePaintedDataDash(float newDurationDashOut, float newDurationDashAlign)
    {
        var index = 14;
        var component = (PaintedDataDash)CreateComponent(index, typeof(PaintedDataDash));
        component.durationDashOut = newDurationDashOut;
        component.durationDashAlign = newDurationDashAlign;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedDataDash()
    {
        RemoveComponent(14);
    }

    public PaintedDataMelee paintedDataMelee { get { return (PaintedDataMelee)GetComponent(15); } }
    public bool hasPaintedDataMelee { get { return HasComponent(15); } }

    /// <summary>
    /// shockwaveKey is stored as given, and null is not rejected here.
    /// </summary>
    public void AddPaintedDataMelee(bool newIsOffsetRight, string newShockwaveKey, bool newPartUsed)
    {
        var index = 15;
        var component = (PaintedDataMelee)CreateComponent(index, typeof(PaintedDataMelee));
        component.isOffsetRight = newIsOffsetRight;
        component.shockwaveKey = newShockwaveKey;
        component.partUsed = newPartUsed;
        AddComponent(index, component);
    }

    public void ReplacePaintedDataMelee(bool newIsOffsetRight, string newShockwaveKey, bool newPartUsed)
    {
        var index = 15;
        var component = (PaintedDataMelee)CreateComponent(index, typeof(PaintedDataMelee));
        component.isOffsetRight = newIsOffsetRight;
        component.shockwaveKey = newShockwaveKey;
        component.partUsed = newPartUsed;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedDataMelee()
    {
        RemoveComponent(15);
    }

    public PaintedDuration paintedDuration { get { return (PaintedDuration)GetComponent(16); } }
    public bool hasPaintedDuration { get { return HasComponent(16); } }

    public void AddPaintedDuration(float newF)
    {
        var index = 16;
        var component = (PaintedDuration)CreateComponent(index, typeof(PaintedDuration));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePaintedDuration(float newF)
    {
        var index = 16;
        var component = (PaintedDuration)CreateComponent(index, typeof(PaintedDuration));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedDuration()
    {
        RemoveComponent(16);
    }

    public PaintedPath paintedPath { get { return (PaintedPath)GetComponent(17); } }
    public bool hasPaintedPath { get { return HasComponent(17); } }

    /// <summary>
    /// All three lists and the curve are stored by reference. Changing them afterwards alters the
    /// component's contents without firing a replace event, so call ReplacePaintedPath to publish a
    /// change.
    /// </summary>
    public void AddPaintedPath(List<Vector3> newPoints, List<Vector3> newDirections, List<Area.AreaNavLink> newLinks, AnimationCurve newTimeRemapCurve, float newLength)
    {
        var index = 17;
        var component = (PaintedPath)CreateComponent(index, typeof(PaintedPath));
        component.points = newPoints;
        component.directions = newDirections;
        component.links = newLinks;
        component.timeRemapCurve = newTimeRemapCurve;
        component.length = newLength;
        AddComponent(index, component);
    }

    /// <summary>
    /// Builds a new component instance each time. Passing the same lists again still fires a
    /// replace event.
    /// </summary>
    public void ReplacePaintedPath(List<Vector3> newPoints, List<Vector3> newDirections, List<Area.AreaNavLink> newLinks, AnimationCurve newTimeRemapCurve, float newLength)
    {
        var index = 17;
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
        RemoveComponent(17);
    }

    public PaintedStartTime paintedStartTime { get { return (PaintedStartTime)GetComponent(18); } }
    public bool hasPaintedStartTime { get { return HasComponent(18); } }

    public void AddPaintedStartTime(float newF)
    {
        var index = 18;
        var component = (PaintedStartTime)CreateComponent(index, typeof(PaintedStartTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePaintedStartTime(float newF)
    {
        var index = 18;
        var component = (PaintedStartTime)CreateComponent(index, typeof(PaintedStartTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedStartTime()
    {
        RemoveComponent(18);
    }

    public PathPaintOrigin pathPaintOrigin { get { return (PathPaintOrigin)GetComponent(19); } }
    public bool hasPathPaintOrigin { get { return HasComponent(19); } }

    public void AddPathPaintOrigin(Vector3 newV)
    {
        var index = 19;
        var component = (PathPaintOrigin)CreateComponent(index, typeof(PathPaintOrigin));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplacePathPaintOrigin(Vector3 newV)
    {
        var index = 19;
        var component = (PathPaintOrigin)CreateComponent(index, typeof(PathPaintOrigin));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePathPaintOrigin()
    {
        RemoveComponent(19);
    }

    public PathPaintTarget pathPaintTarget { get { return (PathPaintTarget)GetComponent(20); } }
    public bool hasPathPaintTarget { get { return HasComponent(20); } }

    public void AddPathPaintTarget(Vector3 newV)
    {
        var index = 20;
        var component = (PathPaintTarget)CreateComponent(index, typeof(PathPaintTarget));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplacePathPaintTarget(Vector3 newV)
    {
        var index = 20;
        var component = (PathPaintTarget)CreateComponent(index, typeof(PathPaintTarget));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePathPaintTarget()
    {
        RemoveComponent(20);
    }

    public SelectedAction selectedAction { get { return (SelectedAction)GetComponent(21); } }
    public bool hasSelectedAction { get { return HasComponent(21); } }

    public void AddSelectedAction(string newLookupKey)
    {
        var index = 21;
        var component = (SelectedAction)CreateComponent(index, typeof(SelectedAction));
        component.lookupKey = newLookupKey;
        AddComponent(index, component);
    }

    public void ReplaceSelectedAction(string newLookupKey)
    {
        var index = 21;
        var component = (SelectedAction)CreateComponent(index, typeof(SelectedAction));
        component.lookupKey = newLookupKey;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectedAction()
    {
        RemoveComponent(21);
    }

    public SelectedDirectionInterpolant selectedDirectionInterpolant { get { return (SelectedDirectionInterpolant)GetComponent(22); } }
    public bool hasSelectedDirectionInterpolant { get { return HasComponent(22); } }

    public void AddSelectedDirectionInterpolant(float newF)
    {
        var index = 22;
        var component = (SelectedDirectionInterpolant)CreateComponent(index, typeof(SelectedDirectionInterpolant));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSelectedDirectionInterpolant(float newF)
    {
        var index = 22;
        var component = (SelectedDirectionInterpolant)CreateComponent(index, typeof(SelectedDirectionInterpolant));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectedDirectionInterpolant()
    {
        RemoveComponent(22);
    }

    public SelectorLocation selectorLocation { get { return (SelectorLocation)GetComponent(23); } }
    public bool hasSelectorLocation { get { return HasComponent(23); } }

    public void AddSelectorLocation(Vector3 newV)
    {
        var index = 23;
        var component = (SelectorLocation)CreateComponent(index, typeof(SelectorLocation));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceSelectorLocation(Vector3 newV)
    {
        var index = 23;
        var component = (SelectorLocation)CreateComponent(index, typeof(SelectorLocation));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectorLocation()
    {
        RemoveComponent(23);
    }

    public SelectorSize selectorSize { get { return (SelectorSize)GetComponent(24); } }
    public bool hasSelectorSize { get { return HasComponent(24); } }

    public void AddSelectorSize(Vector3 newV)
    {
        var index = 24;
        var component = (SelectorSize)CreateComponent(index, typeof(SelectorSize));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceSelectorSize(Vector3 newV)
    {
        var index = 24;
        var component = (SelectorSize)CreateComponent(index, typeof(SelectorSize));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectorSize()
    {
        RemoveComponent(24);
    }

    /// <summary>
    /// The property name drops the "is" prefix, but it behaves like the other flags: presence in
    /// slot 25.
    /// </summary>
    public bool ShowPaths
    {
        get { return HasComponent(25); }
        set
        {
            if (value != ShowPaths)
            {
                var index = 25;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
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
    /// Flag on slot 26. It is separate from the ShowProjections listener components on slots 1 and
    /// 2.
    /// </summary>
    public bool ShowProjections
    {
        get { return HasComponent(26); }
        set
        {
            if (value != ShowProjections)
            {
                var index = 26;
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

    public TargetPaintPoint targetPaintPoint { get { return (TargetPaintPoint)GetComponent(27); } }
    public bool hasTargetPaintPoint { get { return HasComponent(27); } }

    public void AddTargetPaintPoint(Vector3 newV)
    {
        var index = 27;
        var component = (TargetPaintPoint)CreateComponent(index, typeof(TargetPaintPoint));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceTargetPaintPoint(Vector3 newV)
    {
        var index = 27;
        var component = (TargetPaintPoint)CreateComponent(index, typeof(TargetPaintPoint));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveTargetPaintPoint()
    {
        RemoveComponent(27);
    }

    public TargetPart targetPart { get { return (TargetPart)GetComponent(28); } }
    public bool hasTargetPart { get { return HasComponent(28); } }

    public void AddTargetPart(int newId)
    {
        var index = 28;
        var component = (TargetPart)CreateComponent(index, typeof(TargetPart));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceTargetPart(int newId)
    {
        var index = 28;
        var component = (TargetPart)CreateComponent(index, typeof(TargetPart));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveTargetPart()
    {
        RemoveComponent(28);
    }

    public TargetPosition targetPosition { get { return (TargetPosition)GetComponent(29); } }
    public bool hasTargetPosition { get { return HasComponent(29); } }

    public void AddTargetPosition(Vector3 newV)
    {
        var index = 29;
        var component = (TargetPosition)CreateComponent(index, typeof(TargetPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceTargetPosition(Vector3 newV)
    {
        var index = 29;
        var component = (TargetPosition)CreateComponent(index, typeof(TargetPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveTargetPosition()
    {
        RemoveComponent(29);
    }

    /// <summary>
    /// Uses slot 31, while isTimelineFocused below uses 30. Declaration order here does not follow
    /// the slot numbers, so read each index from its own line.
    /// </summary>
    public TimeWithoutInput timeWithoutInput { get { return (TimeWithoutInput)GetComponent(31); } }
    public bool hasTimeWithoutInput { get { return HasComponent(31); } }

    public void AddTimeWithoutInput(float newF)
    {
        var index = 31;
        var component = (TimeWithoutInput)CreateComponent(index, typeof(TimeWithoutInput));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceTimeWithoutInput(float newF)
    {
        var index = 31;
        var component = (TimeWithoutInput)CreateComponent(index, typeof(TimeWithoutInput));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveTimeWithoutInput()
    {
        RemoveComponent(31);
    }

    /// <summary>
    /// Flag on slot 30.
    /// </summary>
    public bool isTimelineFocused
    {
        get { return HasComponent(30); }
        set
        {
            if (value != isTimelineFocused)
            {
                var index = 30;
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

    public UnitToFollow unitToFollow { get { return (UnitToFollow)GetComponent(32); } }
    public bool hasUnitToFollow { get { return HasComponent(32); } }

    public void AddUnitToFollow(int newId)
    {
        var index = 32;
        var component = (UnitToFollow)CreateComponent(index, typeof(UnitToFollow));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceUnitToFollow(int newId)
    {
        var index = 32;
        var component = (UnitToFollow)CreateComponent(index, typeof(UnitToFollow));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitToFollow()
    {
        RemoveComponent(32);
    }

    public UnitToSensorProximity unitToSensorProximity { get { return (UnitToSensorProximity)GetComponent(33); } }
    public bool hasUnitToSensorProximity { get { return HasComponent(33); } }

    /// <summary>
    /// Both values go into one component, so they are always replaced together.
    /// </summary>
    public void AddUnitToSensorProximity(int newId, Vector3 newV)
    {
        var index = 33;
        var component = (UnitToSensorProximity)CreateComponent(index, typeof(UnitToSensorProximity));
        component.id = newId;
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceUnitToSensorProximity(int newId, Vector3 newV)
    {
        var index = 33;
        var component = (UnitToSensorProximity)CreateComponent(index, typeof(UnitToSensorProximity));
        component.id = newId;
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveUnitToSensorProximity()
    {
        RemoveComponent(33);
    }

    /// <summary>
    /// These single instances are the fallback when a flag's pool is empty. They are shared by
    /// every InputEntity, so no state may be stored on them.
    /// </summary>
    static readonly ActionCameraMove actionCameraMoveComponent = new ActionCameraMove();
    static readonly ActionCancel actionCancelComponent = new ActionCancel();
    static readonly ActionConfirm actionConfirmComponent = new ActionConfirm();
    static readonly ActionSelect actionSelectComponent = new ActionSelect();
    static readonly ActionValidated actionValidatedComponent = new ActionValidated();
    static readonly HiddenComponent hiddenComponent = new HiddenComponent();
    static readonly ModifierUsed modifierUsedComponent = new ModifierUsed();
    static readonly PhantomBrigade.Input.Components.ShowPaths showPathsComponent = new PhantomBrigade.Input.Components.ShowPaths();
    static readonly PhantomBrigade.Input.Components.ShowProjections showProjectionsComponent = new PhantomBrigade.Input.Components.ShowProjections();
    static readonly TimelineFocused timelineFocusedComponent = new TimelineFocused();
}
