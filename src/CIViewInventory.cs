/*
 * An inventory screen that reuses the shared customization info, selector and nav views. On entry
 * it binds all three to itself and lists every part for the owner unit; on exit it closes them and
 * removes the info binding. The nav view calls back into the four virtual handlers. Each handler
 * rebuilds the selector for the persistent entity with id persistentIDOwner, filtered to all
 * parts, all subsystems, one socket or one hardpoint, and subclasses can override them to change
 * what is listed.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

public class CIViewInventory : CIView
{
    /// <summary>
    /// Starts as the invalid id. Each handler looks the owner up again by this id, so a new value
    /// takes effect on the next rebuild.
    /// </summary>
    public int persistentIDOwner = IDUtility.invalidID;

    // Persistent customization 'memory'
    public CIViewBaseCustomizationInfo.IntelLevel intelLevel;
    public bool visualize;
    public string socketFilter;
    public string hardpointFilter;

    protected override void Start()
    {
        base.Start();
    }

    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        // The info view is unpinned and moved to the inventory location before it is bound, then
        // the selector and nav views are bound with the four handlers.
        CIViewBaseCustomizationInfo.ins.UnpinEverything();
        CIViewBaseCustomizationInfo.ins.SetLocation(CIViewBaseCustomizationInfo.Location.Inventory);
        CIViewBaseCustomizationInfo.ins.BindToInventory(this);
        CIViewBaseCustomizationSelector.ins.BindToInventory(this);
        CIViewBaseCustomizationNav.ins.BindToInventory
        (
            this,
            OnNavToPartsAll,
            OnNavToSubsystemsAll,
            OnNavToSocket,
            OnNavToHardpoint
        );

        // Entry always starts on the full parts list, whatever filter was used last.
        OnNavToPartsAll();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        // This is done in case the player decides to close the view early by closing Info
        if (visualize)
        {
            EquipmentVisualHelper.Hide();
        }

        // The shared views are closed together with this one; only the info view has its inventory
        // binding removed here.
        CIViewBaseCustomizationInfo.ins.TryExit();
        CIViewBaseCustomizationSelector.ins.TryExit();
        CIViewBaseCustomizationNav.ins.TryExit();

        CIViewBaseCustomizationInfo.ins.RemoveInventoryBinding();
    }

    protected virtual void OnNavToPartsAll()
    {
        PersistentEntity personaUnit = IDUtility.GetPersistentEntity(persistentIDOwner);
        CIViewBaseCustomizationSelector.ins.RebuildForInventoryParts(personaUnit);
    }

    protected virtual void OnNavToSubsystemsAll()
    {
        PersistentEntity personaUnit = IDUtility.GetPersistentEntity(persistentIDOwner);
        CIViewBaseCustomizationSelector.ins.RebuildForInventorySubsystems(personaUnit);
    }

    protected virtual void OnNavToSocket(string socket)
    {
        PersistentEntity personaUnit = IDUtility.GetPersistentEntity(persistentIDOwner);
        CIViewBaseCustomizationSelector.ins.RebuildForInventoryParts(personaUnit, socket);
    }

    protected virtual void OnNavToHardpoint(string hardpoint)
    {
        PersistentEntity personaUnit = IDUtility.GetPersistentEntity(persistentIDOwner);
        CIViewBaseCustomizationSelector.ins.RebuildForInventorySubsystems(personaUnit, hardpoint);
    }
}
