/*
 * Holds the input state of an Entitas context, where each piece of state lives on at most one
 * entity and is found by asking the group for its component's matcher for that single entity. A
 * flag is a bool property: its setter creates an entity carrying the flag, or destroys the entity
 * that holds it. A valued component has a value getter, a has-check, and Set, Replace and Remove
 * methods. Set refuses to run when a holder already exists, Replace falls back to Set when none
 * does, and Remove destroys the whole holder entity. The constructor ties the context to the
 * component lookup tables and to the entity factory.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Input.Components;
using Area;
/// <summary>
/// Every accessor goes through GetGroup, and Entitas keeps groups current as components are added,
/// replaced or removed. A property read right after a change on any entity of this context
/// therefore already reflects that change.
/// </summary>
public sealed class InputContext : Entitas.Context<InputEntity>
{
    /// <summary>
    /// Returns null when no entity carries ActionCameraMove. GetSingleEntity throws when two or
    /// more do, which is why the setter below never creates a second holder.
    /// </summary>
    public InputEntity actionCameraMoveEntity { get { return GetGroup(InputMatcher.ActionCameraMove).GetSingleEntity(); } }
    public bool isActionCameraMove
    {
        // The flag has no stored bool; its value is simply whether a holder entity exists.
        get { return actionCameraMoveEntity != null; }
        set
        {
            var entity = actionCameraMoveEntity;
            // Acts only when the requested value differs from the current one. Example: with the
            // flag off, setting true creates one entity. Setting true again compares true with
            // (entity != null), which is true, so nothing happens and the count stays at one.
            if (value != (entity != null))
            {
                if (value)
                {
                    // A fresh entity is created only to carry the flag; this setter puts nothing
                    // else on it.
                    CreateEntity().isActionCameraMove = true;
                }
                else
                {
                    // Destroys the whole holder entity rather than just clearing the flag, so any
                    // other component placed on that entity elsewhere is lost too.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Looks up a single entity over the ActionCancel matcher, returning null when there is none,
    /// like the lookups above.
    /// </summary>
    public InputEntity actionCancelEntity { get { return GetGroup(InputMatcher.ActionCancel).GetSingleEntity(); } }
    public bool isActionCancel
    {
        get { return actionCancelEntity != null; }
        set
        {
            // Reads the current holder once, so the comparison and the destroy branch act on the
            // same entity.
            var entity = actionCancelEntity;
            if (value != (entity != null))
            {
                if (value)
                {
                    // Creates a dedicated entity for the cancel flag. Two cancel flags never
                    // coexist, because this branch runs only when no holder was found.
                    CreateEntity().isActionCancel = true;
                }
                else
                {
                    // Clearing the flag destroys its holder entity; setting false when no holder
                    // exists skips this branch entirely.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns null if ActionConfirm is absent and throws if it is present on more than one entity.
    /// </summary>
    public InputEntity actionConfirmEntity { get { return GetGroup(InputMatcher.ActionConfirm).GetSingleEntity(); } }
    public bool isActionConfirm
    {
        get { return actionConfirmEntity != null; }
        set
        {
            var entity = actionConfirmEntity;
            // Same change-only guard as the other flags, so repeated writes of the same value cost
            // only a group lookup.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isActionConfirm = true;
                }
                else
                {
                    // The confirm holder is destroyed as a whole entity.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the one entity flagged ActionSelect, or null.
    /// </summary>
    public InputEntity actionSelectEntity { get { return GetGroup(InputMatcher.ActionSelect).GetSingleEntity(); } }
    public bool isActionSelect
    {
        get { return actionSelectEntity != null; }
        set
        {
            var entity = actionSelectEntity;
            // A false-to-true change creates the holder, a true-to-false change destroys it, and a
            // write of the current value does nothing.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isActionSelect = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the one entity flagged ActionValidated, or null.
    /// </summary>
    public InputEntity actionValidatedEntity { get { return GetGroup(InputMatcher.ActionValidated).GetSingleEntity(); } }
    public bool isActionValidated
    {
        get { return actionValidatedEntity != null; }
        set
        {
            var entity = actionValidatedEntity;
            if (value != (entity != null))
            {
                if (value)
                {
                    // Only reached when no validated holder exists, which keeps the single-entity
                    // rule.
                    CreateEntity().isActionValidated = true;
                }
                else
                {
                    // Destroying the holder is how this flag is cleared.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the entity holding CombatUIMode, or null when the mode has never been set or was
    /// removed.
    /// </summary>
    public InputEntity combatUIModeEntity { get { return GetGroup(InputMatcher.CombatUIMode).GetSingleEntity(); } }
    /// <summary>
    /// Dereferences the holder without a null check, so this throws a NullReferenceException when
    /// no CombatUIMode entity exists. Test hasCombatUIMode first.
    /// </summary>
    public PhantomBrigade.Input.Components.CombatUIMode combatUIMode { get { return combatUIModeEntity.combatUIMode; } }
    public bool hasCombatUIMode { get { return combatUIModeEntity != null; } }

    /// <summary>
    /// Creates the one CombatUIMode holder and returns it, so the caller can add more to it.
    /// Precondition: hasCombatUIMode is false.
    /// </summary>
    public InputEntity SetCombatUIMode(PhantomBrigade.Input.Components.CombatUIModes newE)
    {
        // This guard keeps the one-holder rule that GetSingleEntity depends on; a second holder
        // would make every later lookup for this component throw.
        if (hasCombatUIMode)
            throw new EntitasException("Could not set CombatUIMode!\n" + this + " already has an entity with PhantomBrigade.Input.Components.CombatUIMode!",
                "You should check if the context already has a combatUIModeEntity before setting it or use context.ReplaceCombatUIMode().");
        var entity = CreateEntity();
        entity.AddCombatUIMode(newE);
        return entity;
    }

    /// <summary>
    /// Works whether or not a holder exists. With none, it goes through SetCombatUIMode, whose
    /// guard then passes; otherwise it replaces the value on the existing entity, which keeps its
    /// identity.
    /// </summary>
    public void ReplaceCombatUIMode(PhantomBrigade.Input.Components.CombatUIModes newE)
    {
        var entity = combatUIModeEntity;
        if (entity == null)
        {
            entity = SetCombatUIMode(newE);
        }
        else
        {
            // Replaces the component on the same entity instead of destroying and recreating it,
            // so references to the holder stay valid.
            entity.ReplaceCombatUIMode(newE);
        }
    }

    /// <summary>
    /// Destroys the holder entity. With no holder, combatUIModeEntity is null and the call throws,
    /// so check hasCombatUIMode first.
    /// </summary>
    public void RemoveCombatUIMode()
    {
        combatUIModeEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of CurrentDirectionInterpolant, or null.
    /// </summary>
    public InputEntity currentDirectionInterpolantEntity { get { return GetGroup(InputMatcher.CurrentDirectionInterpolant).GetSingleEntity(); } }
    /// <summary>
    /// Throws when no holder exists; guard with hasCurrentDirectionInterpolant.
    /// </summary>
    public PhantomBrigade.Input.Components.CurrentDirectionInterpolant currentDirectionInterpolant { get { return currentDirectionInterpolantEntity.currentDirectionInterpolant; } }
    public bool hasCurrentDirectionInterpolant { get { return currentDirectionInterpolantEntity != null; } }

    /// <summary>
    /// Precondition: no holder yet, otherwise an EntitasException is thrown before any entity is
    /// created.
    /// </summary>
    public InputEntity SetCurrentDirectionInterpolant(float newF)
    {
        if (hasCurrentDirectionInterpolant)
            throw new EntitasException("Could not set CurrentDirectionInterpolant!\n" + this + " already has an entity with PhantomBrigade.Input.Components.CurrentDirectionInterpolant!",
                "You should check if the context already has a currentDirectionInterpolantEntity before setting it or use context.ReplaceCurrentDirectionInterpolant().");
        var entity = CreateEntity();
        entity.AddCurrentDirectionInterpolant(newF);
        return entity;
    }

    /// <summary>
    /// Example: the first call with 0.25 creates the holder through Set. A second call with 0.75
    /// finds that holder and replaces its value, so exactly one entity still carries the component,
    /// now holding 0.75.
    /// </summary>
    public void ReplaceCurrentDirectionInterpolant(float newF)
    {
        var entity = currentDirectionInterpolantEntity;
        if (entity == null)
        {
            entity = SetCurrentDirectionInterpolant(newF);
        }
        else
        {
            entity.ReplaceCurrentDirectionInterpolant(newF);
        }
    }

    /// <summary>
    /// Precondition: a holder exists; the whole entity is destroyed.
    /// </summary>
    public void RemoveCurrentDirectionInterpolant()
    {
        currentDirectionInterpolantEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of EquipmentSelection, or null.
    /// </summary>
    public InputEntity equipmentSelectionEntity { get { return GetGroup(InputMatcher.EquipmentSelection).GetSingleEntity(); } }
    /// <summary>
    /// Reading this without a holder throws; check hasEquipmentSelection.
    /// </summary>
    public PhantomBrigade.Input.Components.EquipmentSelection equipmentSelection { get { return equipmentSelectionEntity.equipmentSelection; } }
    public bool hasEquipmentSelection { get { return equipmentSelectionEntity != null; } }

    /// <summary>
    /// Fails with an EntitasException if a selection holder already exists; use
    /// ReplaceEquipmentSelection to overwrite an existing value.
    /// </summary>
    public InputEntity SetEquipmentSelection(int newId)
    {
        if (hasEquipmentSelection)
            throw new EntitasException("Could not set EquipmentSelection!\n" + this + " already has an entity with PhantomBrigade.Input.Components.EquipmentSelection!",
                "You should check if the context already has a equipmentSelectionEntity before setting it or use context.ReplaceEquipmentSelection().");
        var entity = CreateEntity();
        entity.AddEquipmentSelection(newId);
        return entity;
    }

    /// <summary>
    /// Creates the holder on first use and overwrites the id on later calls, so callers need no
    /// has-check.
    /// </summary>
    public void ReplaceEquipmentSelection(int newId)
    {
        var entity = equipmentSelectionEntity;
        if (entity == null)
        {
            entity = SetEquipmentSelection(newId);
        }
        else
        {
            entity.ReplaceEquipmentSelection(newId);
        }
    }

    /// <summary>
    /// Destroys the selection holder; calling it when hasEquipmentSelection is false throws.
    /// </summary>
    public void RemoveEquipmentSelection()
    {
        equipmentSelectionEntity.Destroy();
    }
    /// <summary>
    /// Returns the one entity flagged ModifierUsed, or null.
    /// </summary>
    public InputEntity modifierUsedEntity { get { return GetGroup(InputMatcher.ModifierUsed).GetSingleEntity(); } }
    public bool isModifierUsed
    {
        get { return modifierUsedEntity != null; }
        set
        {
            var entity = modifierUsedEntity;
            // Change-only guard: the modifier flag never gets a second holder.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isModifierUsed = true;
                }
                else
                {
                    // Clearing the modifier flag destroys its holder entity.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the holder of PaintedDataDash, or null.
    /// </summary>
    public InputEntity paintedDataDashEntity { get { return GetGroup(InputMatcher.PaintedDataDash).GetSingleEntity(); } }
    /// <summary>
    /// Dereferences the holder directly, so check hasPaintedDataDash first.
    /// </summary>
    public PhantomBrigade.Input.Components.PaintedDataDash paintedDataDash { get { return paintedDataDashEntity.paintedDataDash; } }
    public bool hasPaintedDataDash { get { return paintedDataDashEntity != null; } }

    /// <summary>
    /// Both durations go onto a single new component on a new entity. Precondition: no
    /// PaintedDataDash holder exists.
    /// </summary>
    public InputEntity SetPaintedDataDash(float newDurationDashOut, float newDurationDashAlign)
    {
        if (hasPaintedDataDash)
            throw new EntitasException("Could not set PaintedDataDash!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PaintedDataDash!",
                "You should check if the context already has a paintedDataDashEntity before setting it or use context.ReplacePaintedDataDash().");
        var entity = CreateEntity();
        entity.AddPaintedDataDash(newDurationDashOut, newDurationDashAlign);
        return entity;
    }

    /// <summary>
    /// Example: SetPaintedDataDash(1.5, 0.5) followed by ReplacePaintedDataDash(2, 0.5) leaves one
    /// entity holding 2 and 0.5. Calling Replace first would create that entity itself.
    /// </summary>
    public void ReplacePaintedDataDash(float newDurationDashOut, float newDurationDashAlign)
    {
        var entity = paintedDataDashEntity;
        if (entity == null)
        {
            entity = SetPaintedDataDash(newDurationDashOut, newDurationDashAlign);
        }
        else
        {
            entity.ReplacePaintedDataDash(newDurationDashOut, newDurationDashAlign);
        }
    }

    /// <summary>
    /// Destroys the dash holder; throws when there is none.
    /// </summary>
    public void RemovePaintedDataDash()
    {
        paintedDataDashEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of PaintedDataMelee, or null.
    /// </summary>
    public InputEntity paintedDataMeleeEntity { get { return GetGroup(InputMatcher.PaintedDataMelee).GetSingleEntity(); } }
    /// <summary>
    /// Throws without a holder; check hasPaintedDataMelee.
    /// </summary>
    public PhantomBrigade.Input.Components.PaintedDataMelee paintedDataMelee { get { return paintedDataMeleeEntity.paintedDataMelee; } }
    public bool hasPaintedDataMelee { get { return paintedDataMeleeEntity != null; } }

    /// <summary>
    /// Stores the offset side, the shockwave key and the used flag together on one new holder. This
    /// throws if a holder already exists.
    /// </summary>
    public InputEntity SetPaintedDataMelee(bool newIsOffsetRight, string newShockwaveKey, bool newPartUsed)
    {
        if (hasPaintedDataMelee)
            throw new EntitasException("Could not set PaintedDataMelee!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PaintedDataMelee!",
                "You should check if the context already has a paintedDataMeleeEntity before setting it or use context.ReplacePaintedDataMelee().");
        var entity = CreateEntity();
        entity.AddPaintedDataMelee(newIsOffsetRight, newShockwaveKey, newPartUsed);
        return entity;
    }

    /// <summary>
    /// All three values are replaced together; there is no way here to change one field and keep
    /// the others.
    /// </summary>
    public void ReplacePaintedDataMelee(bool newIsOffsetRight, string newShockwaveKey, bool newPartUsed)
    {
        var entity = paintedDataMeleeEntity;
        if (entity == null)
        {
            entity = SetPaintedDataMelee(newIsOffsetRight, newShockwaveKey, newPartUsed);
        }
        else
        {
            entity.ReplacePaintedDataMelee(newIsOffsetRight, newShockwaveKey, newPartUsed);
        }
    }

    /// <summary>
    /// Precondition: hasPaintedDataMelee is true.
    /// </summary>
    public void RemovePaintedDataMelee()
    {
        paintedDataMeleeEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of PaintedDuration, or null.
    /// </summary>
    public InputEntity paintedDurationEntity { get { return GetGroup(InputMatcher.PaintedDuration).GetSingleEntity(); } }
    /// <summary>
    /// Reading this with no holder throws.
    /// </summary>
    public PhantomBrigade.Input.Components.PaintedDuration paintedDuration { get { return paintedDurationEntity.paintedDuration; } }
    public bool hasPaintedDuration { get { return paintedDurationEntity != null; } }

    /// <summary>
    /// Throws when a PaintedDuration holder already exists, before anything is created.
    /// </summary>
    public InputEntity SetPaintedDuration(float newF)
    {
        if (hasPaintedDuration)
            throw new EntitasException("Could not set PaintedDuration!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PaintedDuration!",
                "You should check if the context already has a paintedDurationEntity before setting it or use context.ReplacePaintedDuration().");
        var entity = CreateEntity();
        entity.AddPaintedDuration(newF);
        return entity;
    }

    /// <summary>
    /// Sets or overwrites the single PaintedDuration value, creating its holder on first use.
    /// </summary>
    public void ReplacePaintedDuration(float newF)
    {
        var entity = paintedDurationEntity;
        if (entity == null)
        {
            entity = SetPaintedDuration(newF);
        }
        else
        {
            entity.ReplacePaintedDuration(newF);
        }
    }

    /// <summary>
    /// Destroys the holder entity; it must exist.
    /// </summary>
    public void RemovePaintedDuration()
    {
        paintedDurationEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of PaintedPath, or null.
    /// </summary>
    public InputEntity paintedPathEntity { get { return GetGroup(InputMatcher.PaintedPath).GetSingleEntity(); } }
    /// <summary>
    /// Throws when no path holder exists; guard with hasPaintedPath.
    /// </summary>
    public PhantomBrigade.Input.Components.PaintedPath paintedPath { get { return paintedPathEntity.paintedPath; } }
    public bool hasPaintedPath { get { return paintedPathEntity != null; } }

    /// <summary>
    /// Passes the points, directions, links, time-remap curve and length straight to one new
    /// component; the values are not checked here. It throws if a path holder already exists.
    /// </summary>
    public InputEntity SetPaintedPath(List<Vector3> newPoints, List<Vector3> newDirections, List<Area.AreaNavLink> newLinks, AnimationCurve newTimeRemapCurve, float newLength)
    {
        if (hasPaintedPath)
            throw new EntitasException("Could not set PaintedPath!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PaintedPath!",
                "You should check if the context already has a paintedPathEntity before setting it or use context.ReplacePaintedPath().");
        var entity = CreateEntity();
        entity.AddPaintedPath(newPoints, newDirections, newLinks, newTimeRemapCurve, newLength);
        return entity;
    }

    /// <summary>
    /// Creates the path holder if needed, otherwise replaces all five values at once on the
    /// existing entity.
    /// </summary>
    public void ReplacePaintedPath(List<Vector3> newPoints, List<Vector3> newDirections, List<Area.AreaNavLink> newLinks, AnimationCurve newTimeRemapCurve, float newLength)
    {
        var entity = paintedPathEntity;
        if (entity == null)
        {
            entity = SetPaintedPath(newPoints, newDirections, newLinks, newTimeRemapCurve, newLength);
        }
        else
        {
            entity.ReplacePaintedPath(newPoints, newDirections, newLinks, newTimeRemapCurve, newLength);
        }
    }

    /// <summary>
    /// Destroying the path holder requires that one exists.
    /// </summary>
    public void RemovePaintedPath()
    {
        paintedPathEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of PaintedStartTime, or null.
    /// </summary>
    public InputEntity paintedStartTimeEntity { get { return GetGroup(InputMatcher.PaintedStartTime).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.PaintedStartTime paintedStartTime { get { return paintedStartTimeEntity.paintedStartTime; } }
    public bool hasPaintedStartTime { get { return paintedStartTimeEntity != null; } }

    /// <summary>
    /// Precondition: hasPaintedStartTime is false.
    /// </summary>
    public InputEntity SetPaintedStartTime(float newF)
    {
        if (hasPaintedStartTime)
            throw new EntitasException("Could not set PaintedStartTime!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PaintedStartTime!",
                "You should check if the context already has a paintedStartTimeEntity before setting it or use context.ReplacePaintedStartTime().");
        var entity = CreateEntity();
        entity.AddPaintedStartTime(newF);
        return entity;
    }

    /// <summary>
    /// Create-or-overwrite for the start time.
    /// </summary>
    public void ReplacePaintedStartTime(float newF)
    {
        var entity = paintedStartTimeEntity;
        if (entity == null)
        {
            entity = SetPaintedStartTime(newF);
        }
        else
        {
            entity.ReplacePaintedStartTime(newF);
        }
    }

    /// <summary>
    /// Throws if no start-time holder exists.
    /// </summary>
    public void RemovePaintedStartTime()
    {
        paintedStartTimeEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of PathPaintOrigin, or null.
    /// </summary>
    public InputEntity pathPaintOriginEntity { get { return GetGroup(InputMatcher.PathPaintOrigin).GetSingleEntity(); } }
    /// <summary>
    /// Throws without a holder.
    /// </summary>
    public PhantomBrigade.Input.Components.PathPaintOrigin pathPaintOrigin { get { return pathPaintOriginEntity.pathPaintOrigin; } }
    public bool hasPathPaintOrigin { get { return pathPaintOriginEntity != null; } }

    /// <summary>
    /// Throws when an origin holder exists; Replace is the overwrite path.
    /// </summary>
    public InputEntity SetPathPaintOrigin(Vector3 newV)
    {
        if (hasPathPaintOrigin)
            throw new EntitasException("Could not set PathPaintOrigin!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PathPaintOrigin!",
                "You should check if the context already has a pathPaintOriginEntity before setting it or use context.ReplacePathPaintOrigin().");
        var entity = CreateEntity();
        entity.AddPathPaintOrigin(newV);
        return entity;
    }

    /// <summary>
    /// Keeps one origin holder: it is created on the first call and updated in place afterwards.
    /// </summary>
    public void ReplacePathPaintOrigin(Vector3 newV)
    {
        var entity = pathPaintOriginEntity;
        if (entity == null)
        {
            entity = SetPathPaintOrigin(newV);
        }
        else
        {
            entity.ReplacePathPaintOrigin(newV);
        }
    }

    /// <summary>
    /// Destroys the origin holder, which must exist.
    /// </summary>
    public void RemovePathPaintOrigin()
    {
        pathPaintOriginEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of PathPaintTarget, or null.
    /// </summary>
    public InputEntity pathPaintTargetEntity { get { return GetGroup(InputMatcher.PathPaintTarget).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.PathPaintTarget pathPaintTarget { get { return pathPaintTargetEntity.pathPaintTarget; } }
    public bool hasPathPaintTarget { get { return pathPaintTargetEntity != null; } }

    /// <summary>
    /// Precondition: no target holder yet.
    /// </summary>
    public InputEntity SetPathPaintTarget(Vector3 newV)
    {
        if (hasPathPaintTarget)
            throw new EntitasException("Could not set PathPaintTarget!\n" + this + " already has an entity with PhantomBrigade.Input.Components.PathPaintTarget!",
                "You should check if the context already has a pathPaintTargetEntity before setting it or use context.ReplacePathPaintTarget().");
        var entity = CreateEntity();
        entity.AddPathPaintTarget(newV);
        return entity;
    }

    /// <summary>
    /// Create-or-overwrite for the target point.
    /// </summary>
    public void ReplacePathPaintTarget(Vector3 newV)
    {
        var entity = pathPaintTargetEntity;
        if (entity == null)
        {
            entity = SetPathPaintTarget(newV);
        }
        else
        {
            entity.ReplacePathPaintTarget(newV);
        }
    }

    /// <summary>
    /// Throws when hasPathPaintTarget is false.
    /// </summary>
    public void RemovePathPaintTarget()
    {
        pathPaintTargetEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of SelectedAction, or null.
    /// </summary>
    public InputEntity selectedActionEntity { get { return GetGroup(InputMatcher.SelectedAction).GetSingleEntity(); } }
    /// <summary>
    /// Throws when no action is selected; check hasSelectedAction.
    /// </summary>
    public PhantomBrigade.Input.Components.SelectedAction selectedAction { get { return selectedActionEntity.selectedAction; } }
    public bool hasSelectedAction { get { return selectedActionEntity != null; } }

    /// <summary>
    /// The lookup key is stored as given, including null or empty. This throws if a selection
    /// already exists.
    /// </summary>
    public InputEntity SetSelectedAction(string newLookupKey)
    {
        if (hasSelectedAction)
            throw new EntitasException("Could not set SelectedAction!\n" + this + " already has an entity with PhantomBrigade.Input.Components.SelectedAction!",
                "You should check if the context already has a selectedActionEntity before setting it or use context.ReplaceSelectedAction().");
        var entity = CreateEntity();
        entity.AddSelectedAction(newLookupKey);
        return entity;
    }

    /// <summary>
    /// Switching from one key to another keeps the same holder entity and replaces its component.
    /// </summary>
    public void ReplaceSelectedAction(string newLookupKey)
    {
        var entity = selectedActionEntity;
        if (entity == null)
        {
            entity = SetSelectedAction(newLookupKey);
        }
        else
        {
            entity.ReplaceSelectedAction(newLookupKey);
        }
    }

    /// <summary>
    /// Destroying the holder is how the selection is cleared; it must exist.
    /// </summary>
    public void RemoveSelectedAction()
    {
        selectedActionEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of SelectedDirectionInterpolant, or null.
    /// </summary>
    public InputEntity selectedDirectionInterpolantEntity { get { return GetGroup(InputMatcher.SelectedDirectionInterpolant).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.SelectedDirectionInterpolant selectedDirectionInterpolant { get { return selectedDirectionInterpolantEntity.selectedDirectionInterpolant; } }
    public bool hasSelectedDirectionInterpolant { get { return selectedDirectionInterpolantEntity != null; } }

    /// <summary>
    /// Precondition: hasSelectedDirectionInterpolant is false.
    /// </summary>
    public InputEntity SetSelectedDirectionInterpolant(float newF)
    {
        if (hasSelectedDirectionInterpolant)
            throw new EntitasException("Could not set SelectedDirectionInterpolant!\n" + this + " already has an entity with PhantomBrigade.Input.Components.SelectedDirectionInterpolant!",
                "You should check if the context already has a selectedDirectionInterpolantEntity before setting it or use context.ReplaceSelectedDirectionInterpolant().");
        var entity = CreateEntity();
        entity.AddSelectedDirectionInterpolant(newF);
        return entity;
    }

    /// <summary>
    /// Create-or-overwrite, the same flow as ReplaceCurrentDirectionInterpolant but on its own
    /// holder entity.
    /// </summary>
    public void ReplaceSelectedDirectionInterpolant(float newF)
    {
        var entity = selectedDirectionInterpolantEntity;
        if (entity == null)
        {
            entity = SetSelectedDirectionInterpolant(newF);
        }
        else
        {
            entity.ReplaceSelectedDirectionInterpolant(newF);
        }
    }

    /// <summary>
    /// Throws if no holder exists.
    /// </summary>
    public void RemoveSelectedDirectionInterpolant()
    {
        selectedDirectionInterpolantEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of SelectorLocation, or null.
    /// </summary>
    public InputEntity selectorLocationEntity { get { return GetGroup(InputMatcher.SelectorLocation).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.SelectorLocation selectorLocation { get { return selectorLocationEntity.selectorLocation; } }
    public bool hasSelectorLocation { get { return selectorLocationEntity != null; } }

    /// <summary>
    /// Throws when a location holder already exists.
    /// </summary>
    public InputEntity SetSelectorLocation(Vector3 newV)
    {
        if (hasSelectorLocation)
            throw new EntitasException("Could not set SelectorLocation!\n" + this + " already has an entity with PhantomBrigade.Input.Components.SelectorLocation!",
                "You should check if the context already has a selectorLocationEntity before setting it or use context.ReplaceSelectorLocation().");
        var entity = CreateEntity();
        entity.AddSelectorLocation(newV);
        return entity;
    }

    /// <summary>
    /// Creates the location holder on first use and updates it in place afterwards.
    /// </summary>
    public void ReplaceSelectorLocation(Vector3 newV)
    {
        var entity = selectorLocationEntity;
        if (entity == null)
        {
            entity = SetSelectorLocation(newV);
        }
        else
        {
            entity.ReplaceSelectorLocation(newV);
        }
    }

    /// <summary>
    /// Precondition: hasSelectorLocation is true.
    /// </summary>
    public void RemoveSelectorLocation()
    {
        selectorLocationEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of SelectorSize, or null.
    /// </summary>
    public InputEntity selectorSizeEntity { get { return GetGroup(InputMatcher.SelectorSize).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.SelectorSize selectorSize { get { return selectorSizeEntity.selectorSize; } }
    public bool hasSelectorSize { get { return selectorSizeEntity != null; } }

    /// <summary>
    /// Throws when a size holder already exists.
    /// </summary>
    public InputEntity SetSelectorSize(Vector3 newV)
    {
        if (hasSelectorSize)
            throw new EntitasException("Could not set SelectorSize!\n" + this + " already has an entity with PhantomBrigade.Input.Components.SelectorSize!",
                "You should check if the context already has a selectorSizeEntity before setting it or use context.ReplaceSelectorSize().");
        var entity = CreateEntity();
        entity.AddSelectorSize(newV);
        return entity;
    }

    /// <summary>
    /// Create-or-overwrite for the selector size.
    /// </summary>
    public void ReplaceSelectorSize(Vector3 newV)
    {
        var entity = selectorSizeEntity;
        if (entity == null)
        {
            entity = SetSelectorSize(newV);
        }
        else
        {
            entity.ReplaceSelectorSize(newV);
        }
    }

    /// <summary>
    /// Throws when no size holder exists.
    /// </summary>
    public void RemoveSelectorSize()
    {
        selectorSizeEntity.Destroy();
    }
    /// <summary>
    /// Returns the one entity flagged ShowPaths, or null.
    /// </summary>
    public InputEntity showPathsEntity { get { return GetGroup(InputMatcher.ShowPaths).GetSingleEntity(); } }
    /// <summary>
    /// A flag like the others despite lacking the is prefix: true means a holder exists.
    /// </summary>
    public bool ShowPaths
    {
        get { return showPathsEntity != null; }
        set
        {
            var entity = showPathsEntity;
            // Writes that match the current state are ignored, so toggling on twice still leaves
            // one holder.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().ShowPaths = true;
                }
                else
                {
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the one entity flagged ShowProjections, or null.
    /// </summary>
    public InputEntity showProjectionsEntity { get { return GetGroup(InputMatcher.ShowProjections).GetSingleEntity(); } }
    public bool ShowProjections
    {
        get { return showProjectionsEntity != null; }
        set
        {
            var entity = showProjectionsEntity;
            // The same change-only create-or-destroy flow as ShowPaths, on a separate holder.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().ShowProjections = true;
                }
                else
                {
                    // Turning projections off destroys their holder entity.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the holder of TargetPaintPoint, or null.
    /// </summary>
    public InputEntity targetPaintPointEntity { get { return GetGroup(InputMatcher.TargetPaintPoint).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.TargetPaintPoint targetPaintPoint { get { return targetPaintPointEntity.targetPaintPoint; } }
    public bool hasTargetPaintPoint { get { return targetPaintPointEntity != null; } }

    /// <summary>
    /// Throws when a paint-point holder already exists.
    /// </summary>
    public InputEntity SetTargetPaintPoint(Vector3 newV)
    {
        if (hasTargetPaintPoint)
            throw new EntitasException("Could not set TargetPaintPoint!\n" + this + " already has an entity with PhantomBrigade.Input.Components.TargetPaintPoint!",
                "You should check if the context already has a targetPaintPointEntity before setting it or use context.ReplaceTargetPaintPoint().");
        var entity = CreateEntity();
        entity.AddTargetPaintPoint(newV);
        return entity;
    }

    /// <summary>
    /// Create-or-overwrite for the paint point.
    /// </summary>
    public void ReplaceTargetPaintPoint(Vector3 newV)
    {
        var entity = targetPaintPointEntity;
        if (entity == null)
        {
            entity = SetTargetPaintPoint(newV);
        }
        else
        {
            entity.ReplaceTargetPaintPoint(newV);
        }
    }

    /// <summary>
    /// Precondition: hasTargetPaintPoint is true.
    /// </summary>
    public void RemoveTargetPaintPoint()
    {
        targetPaintPointEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of TargetPart, or null.
    /// </summary>
    public InputEntity targetPartEntity { get { return GetGroup(InputMatcher.TargetPart).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.TargetPart targetPart { get { return targetPartEntity.targetPart; } }
    public bool hasTargetPart { get { return targetPartEntity != null; } }

    /// <summary>
    /// Throws when a part holder already exists; the id is stored without a range check.
    /// </summary>
    public InputEntity SetTargetPart(int newId)
    {
        if (hasTargetPart)
            throw new EntitasException("Could not set TargetPart!\n" + this + " already has an entity with PhantomBrigade.Input.Components.TargetPart!",
                "You should check if the context already has a targetPartEntity before setting it or use context.ReplaceTargetPart().");
        var entity = CreateEntity();
        entity.AddTargetPart(newId);
        return entity;
    }

    /// <summary>
    /// The first call creates the holder; later calls replace the id on that entity.
    /// </summary>
    public void ReplaceTargetPart(int newId)
    {
        var entity = targetPartEntity;
        if (entity == null)
        {
            entity = SetTargetPart(newId);
        }
        else
        {
            entity.ReplaceTargetPart(newId);
        }
    }

    /// <summary>
    /// Throws if no part holder exists.
    /// </summary>
    public void RemoveTargetPart()
    {
        targetPartEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of TargetPosition, or null.
    /// </summary>
    public InputEntity targetPositionEntity { get { return GetGroup(InputMatcher.TargetPosition).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.TargetPosition targetPosition { get { return targetPositionEntity.targetPosition; } }
    public bool hasTargetPosition { get { return targetPositionEntity != null; } }

    /// <summary>
    /// Precondition: hasTargetPosition is false.
    /// </summary>
    public InputEntity SetTargetPosition(Vector3 newV)
    {
        if (hasTargetPosition)
            throw new EntitasException("Could not set TargetPosition!\n" + this + " already has an entity with PhantomBrigade.Input.Components.TargetPosition!",
                "You should check if the context already has a targetPositionEntity before setting it or use context.ReplaceTargetPosition().");
        var entity = CreateEntity();
        entity.AddTargetPosition(newV);
        return entity;
    }

    /// <summary>
    /// Create-or-overwrite for the target position.
    /// </summary>
    public void ReplaceTargetPosition(Vector3 newV)
    {
        var entity = targetPositionEntity;
        if (entity == null)
        {
            entity = SetTargetPosition(newV);
        }
        else
        {
            entity.ReplaceTargetPosition(newV);
        }
    }

    /// <summary>
    /// Destroys the position holder, which must exist.
    /// </summary>
    public void RemoveTargetPosition()
    {
        targetPositionEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of TimeWithoutInput, or null.
    /// </summary>
    public InputEntity timeWithoutInputEntity { get { return GetGroup(InputMatcher.TimeWithoutInput).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.TimeWithoutInput timeWithoutInput { get { return timeWithoutInputEntity.timeWithoutInput; } }
    public bool hasTimeWithoutInput { get { return timeWithoutInputEntity != null; } }

    /// <summary>
    /// Throws if a holder already exists; per-update writes should go through Replace.
    /// </summary>
    public InputEntity SetTimeWithoutInput(float newF)
    {
        if (hasTimeWithoutInput)
            throw new EntitasException("Could not set TimeWithoutInput!\n" + this + " already has an entity with PhantomBrigade.Input.Components.TimeWithoutInput!",
                "You should check if the context already has a timeWithoutInputEntity before setting it or use context.ReplaceTimeWithoutInput().");
        var entity = CreateEntity();
        entity.AddTimeWithoutInput(newF);
        return entity;
    }

    /// <summary>
    /// Safe to call repeatedly: after the first call creates the holder, each later value replaces
    /// the previous one on that same entity.
    /// </summary>
    public void ReplaceTimeWithoutInput(float newF)
    {
        var entity = timeWithoutInputEntity;
        if (entity == null)
        {
            entity = SetTimeWithoutInput(newF);
        }
        else
        {
            entity.ReplaceTimeWithoutInput(newF);
        }
    }

    /// <summary>
    /// Throws when no holder exists.
    /// </summary>
    public void RemoveTimeWithoutInput()
    {
        timeWithoutInputEntity.Destroy();
    }
    /// <summary>
    /// Returns the one entity flagged TimelineFocused, or null.
    /// </summary>
    public InputEntity timelineFocusedEntity { get { return GetGroup(InputMatcher.TimelineFocused).GetSingleEntity(); } }
    public bool isTimelineFocused
    {
        get { return timelineFocusedEntity != null; }
        set
        {
            var entity = timelineFocusedEntity;
            // Creates or destroys a holder only when the focus state actually changes.
            if (value != (entity != null))
            {
                if (value)
                {
                    CreateEntity().isTimelineFocused = true;
                }
                else
                {
                    // Losing focus destroys the holder entity.
                    entity.Destroy();
                }
            }
        }
    }
    /// <summary>
    /// Returns the holder of UnitToFollow, or null.
    /// </summary>
    public InputEntity unitToFollowEntity { get { return GetGroup(InputMatcher.UnitToFollow).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.UnitToFollow unitToFollow { get { return unitToFollowEntity.unitToFollow; } }
    public bool hasUnitToFollow { get { return unitToFollowEntity != null; } }

    /// <summary>
    /// Throws when a follow holder already exists.
    /// </summary>
    public InputEntity SetUnitToFollow(int newId)
    {
        if (hasUnitToFollow)
            throw new EntitasException("Could not set UnitToFollow!\n" + this + " already has an entity with PhantomBrigade.Input.Components.UnitToFollow!",
                "You should check if the context already has a unitToFollowEntity before setting it or use context.ReplaceUnitToFollow().");
        var entity = CreateEntity();
        entity.AddUnitToFollow(newId);
        return entity;
    }

    /// <summary>
    /// Retargets the follow id in place once a holder exists.
    /// </summary>
    public void ReplaceUnitToFollow(int newId)
    {
        var entity = unitToFollowEntity;
        if (entity == null)
        {
            entity = SetUnitToFollow(newId);
        }
        else
        {
            entity.ReplaceUnitToFollow(newId);
        }
    }

    /// <summary>
    /// Destroying the holder clears the follow target; it must exist.
    /// </summary>
    public void RemoveUnitToFollow()
    {
        unitToFollowEntity.Destroy();
    }
    /// <summary>
    /// Returns the holder of UnitToSensorProximity, or null.
    /// </summary>
    public InputEntity unitToSensorProximityEntity { get { return GetGroup(InputMatcher.UnitToSensorProximity).GetSingleEntity(); } }
    public PhantomBrigade.Input.Components.UnitToSensorProximity unitToSensorProximity { get { return unitToSensorProximityEntity.unitToSensorProximity; } }
    public bool hasUnitToSensorProximity { get { return unitToSensorProximityEntity != null; } }

    /// <summary>
    /// Stores the id and the vector together on one new holder. This throws if one already exists.
    /// </summary>
    public InputEntity SetUnitToSensorProximity(int newId, Vector3 newV)
    {
        if (hasUnitToSensorProximity)
            throw new EntitasException("Could not set UnitToSensorProximity!\n" + this + " already has an entity with PhantomBrigade.Input.Components.UnitToSensorProximity!",
                "You should check if the context already has a unitToSensorProximityEntity before setting it or use context.ReplaceUnitToSensorProximity().");
        var entity = CreateEntity();
        entity.AddUnitToSensorProximity(newId, newV);
        return entity;
    }

    /// <summary>
    /// Example: the first call with (3, v) creates the holder; a later call with (5, w) replaces
    /// both values on it, so the holder never carries a mix of old and new values.
    /// </summary>
    public void ReplaceUnitToSensorProximity(int newId, Vector3 newV)
    {
        var entity = unitToSensorProximityEntity;
        if (entity == null)
        {
            entity = SetUnitToSensorProximity(newId, newV);
        }
        else
        {
            entity.ReplaceUnitToSensorProximity(newId, newV);
        }
    }

    /// <summary>
    /// Precondition: hasUnitToSensorProximity is true.
    /// </summary>
    public void RemoveUnitToSensorProximity()
    {
        unitToSensorProximityEntity.Destroy();
    }

    /// <summary>
    /// 34 is passed as the per-entity component count, and Entitas checks it against the length of
    /// the lookup's component names. Entity creation indices start at 0. Each entity gets a
    /// SafeAERC, and the factory builds new InputEntity instances when the context has no destroyed
    /// entities to reuse.
    /// </summary>
    public InputContext()
        : base(
            34,
            0,
            new ContextInfo("Input", InputComponentsLookup.componentNames, InputComponentsLookup.componentTypes),
            entity => new SafeAERC(entity),
            () => new InputEntity())
    {
    }
}
