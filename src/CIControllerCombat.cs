/*
 * Tracks which unit is shown in the combat selection panel and which in the target panel, using
 * their persistent IDs, and forwards unit notifications to the matching panel. The static On...
 * handlers are the entry points, and all but OnTargetUnitChange return early when the game is not
 * playing or no instance exists yet. Each per-unit handler compares the unit's ID with the two
 * stored IDs. The selection panel wins when both match, and IDs matching neither are ignored.
 * Awake sets the instance and registers blocking elements, and Start clears all state. Update runs
 * only while combat is in progress.
 */
using Entitas;
using UnityEngine;
using UnityEngine.Events;
using Rewired;
using System.Collections.Generic;
using UnityEngine.UI;
using Rewired.Integration.UnityUI;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using Rewired.UI;
using Sirenix.OdinInspector;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld;

public class CIControllerCombat : MonoBehaviour
{ 
    /// <summary>
    /// Scene instance assigned in Awake; the static handlers read and write the two stored IDs
    /// through it.
    /// </summary>
    public static CIControllerCombat ins;
    
    /// <summary>
    /// Persistent ID of the unit last given to the selection panel, or IDUtility.invalidID when
    /// nothing is selected.
    /// </summary>
    public int unitPersistentIDSelectedLast = IDUtility.invalidID;
    /// <summary>
    /// Persistent ID of the unit last given to the target panel, or IDUtility.invalidID when there
    /// is no target.
    /// </summary>
    public int unitPersistentIDTargetLast = IDUtility.invalidID;

    /// <summary>
    /// Popup keys used by OnTargetUnitChange in Targeting_Units mode: the start key plays on the
    /// newly targeted unit, the end key on the one losing target status.
    /// </summary>
    public string popupOnTargetStart = "vision_exit";
    public string popupOnTargetEnd = "vision_entry";

    /// <summary>
    /// Elements that block clicks; Awake registers each with the flags (true, false). The sensor
    /// list below uses (false, true).
    /// </summary>
    public List<CIHoverable> hoverableObstructionsForClicks;
    public List<CIHoverable> hoverableObstructionsForSensor;
    
    public void Awake()
    { 
        ins = this;
        
        //Register all hoverable non-interactive elements that have to block clicks/sensor raycasts
        for (int i = 0; i < hoverableObstructionsForClicks.Count; i++)
        {
            // Registration happens after ins is set, so static handlers called during registration
            // already see the instance.
            CIInputHelper.RegisterObstruction(hoverableObstructionsForClicks[i], true, false);
        }
        for (int i = 0; i < hoverableObstructionsForSensor.Count; i++)
        {
            CIInputHelper.RegisterObstruction(hoverableObstructionsForSensor[i], false, true);
        }
    }
    public void Start()
    {
        // Resets both stored IDs and closes both panels, so a new scene starts with nothing
        // selected or targeted.
        ClearEverything();
    }

    public void Update()
    {
        // Outside an active combat no pointer or input handling runs at all.
        if (!Contexts.sharedInstance.persistent.isCombatInProgress)
            return;
        
        UpdatePointerStatus();
        UpdateInput();
    }

    private void UpdateInput()
    {
        
    }
    
    /// <summary>
    /// Resets both IDs to invalid, asks each existing unit panel to exit, and resets the execution
    /// and timeline views. Does nothing outside play mode or before Awake has set the instance.
    /// </summary>
    public static void ClearEverything()
    {
        if (!Application.isPlaying || ins == null)
            return;
        
        ins.unitPersistentIDSelectedLast = IDUtility.invalidID;
        ins.unitPersistentIDTargetLast = IDUtility.invalidID;
        
        if (CIViewCombatUnitData.instanceSelection != null)
            CIViewCombatUnitData.instanceSelection.OnExitRequest();
        
        if (CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnExitRequest();
        
        CIViewCombatExecution.ins.Reset();
        CIViewCombatTimeline.ins.Reset();
    }

    public static void OnSelectedUnitChange(PersistentEntity unitPersistent)
    {
        if (!Application.isPlaying || ins == null)
            return;
            
        // A null unit maps to invalidID, so deselecting clears the stored selection.
        int id = unitPersistent != null ? unitPersistent.id.id : IDUtility.invalidID;
        ins.unitPersistentIDSelectedLast = id;
            
        if (CIViewCombatUnitData.instanceSelection != null)
            CIViewCombatUnitData.instanceSelection.OnUnitSelection(unitPersistent);
                
        // If the newly selected unit was also the target, the target is cleared and its panel
        // exits, so one unit never fills both panels.
        if (ins.unitPersistentIDTargetLast == id)
        {
            ins.unitPersistentIDTargetLast = IDUtility.invalidID;
            if (CIViewCombatUnitData.instanceTarget != null)
                CIViewCombatUnitData.instanceTarget.OnExitRequest();
        }
    }
    
    /// <summary>
    /// Routing used by every per-unit handler below. Example: selected ID 5 and target ID 9. An
    /// update for 9 redraws the target panel, an update for 5 redraws the selection panel, and an
    /// update for 7 does nothing. The selection check comes first, so a unit matching both IDs only
    /// updates the selection panel.
    /// </summary>
    public static void OnUnitStatusUpdate(PersistentEntity unitPersistent)
    {
        if (!Application.isPlaying || ins == null)
            return;

        int id = unitPersistent.id.id;
        if (id == ins.unitPersistentIDSelectedLast)
        {
            if (CIViewCombatUnitData.instanceSelection != null)
                CIViewCombatUnitData.instanceSelection.OnStatusRedraw(unitPersistent);
        }
        else if (id == ins.unitPersistentIDTargetLast && CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnStatusRedraw(unitPersistent);
    }
    
    /// <summary>
    /// The socket identifies which part changed and is forwarded with the flag true to whichever
    /// panel shows the unit.
    /// </summary>
    public static void OnUnitIntegrityUpdate(PersistentEntity unitPersistent, string socket)
    {
        if (!Application.isPlaying || ins == null)
            return;

        int id = unitPersistent.id.id;
        if (id == ins.unitPersistentIDSelectedLast)
        {
            if (CIViewCombatUnitData.instanceSelection != null)
                CIViewCombatUnitData.instanceSelection.OnPartStateRedraw(unitPersistent, socket, true);
        }
        else if (id == ins.unitPersistentIDTargetLast && CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnPartStateRedraw(unitPersistent, socket, true);
    }
    
    public static void OnUnitBarrierRegeneration(PersistentEntity unitPersistent)
    {
        if (!Application.isPlaying || ins == null)
            return;

        int id = unitPersistent.id.id;
        if (id == ins.unitPersistentIDSelectedLast)
        {
            if (CIViewCombatUnitData.instanceSelection != null)
                CIViewCombatUnitData.instanceSelection.OnBarrierStateRedraw(unitPersistent);
        }
        else if (id == ins.unitPersistentIDTargetLast && CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnBarrierStateRedraw(unitPersistent);
    }
    
    public static void OnBarrierRepairChargeChange(PersistentEntity unitPersistent)
    {
        if (!Application.isPlaying || ins == null)
            return;

        int id = unitPersistent.id.id;
        if (id == ins.unitPersistentIDSelectedLast)
        {
            if (CIViewCombatUnitData.instanceSelection != null)
                CIViewCombatUnitData.instanceSelection.OnBarrierChargeRedraw(unitPersistent);
        }
        else if (id == ins.unitPersistentIDTargetLast && CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnBarrierChargeRedraw(unitPersistent);
    }
    
    /// <summary>
    /// fullRedrawRequired is passed through unchanged to the panel's pilot redraw.
    /// </summary>
    public static void OnPilotUpdate(PersistentEntity unitPersistent, bool fullRedrawRequired = false)
    {
        if (!Application.isPlaying || ins == null)
            return;

        int id = unitPersistent.id.id;
        if (id == ins.unitPersistentIDSelectedLast)
        {
            if (CIViewCombatUnitData.instanceSelection != null)
                CIViewCombatUnitData.instanceSelection.OnPilotStateRedraw(unitPersistent, fullRedrawRequired);
        }
        else if (id == ins.unitPersistentIDTargetLast && CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnPilotStateRedraw(unitPersistent, fullRedrawRequired);
    }
    
    /// <summary>
    /// Only the selection panel reacts, and only while it is entered.
    /// </summary>
    public static void OnAnyUnitSimulationChange(bool simulating)
    {
        if (!Application.isPlaying || ins == null)
            return;

        if (CIViewCombatUnitData.instanceSelection != null && CIViewCombatUnitData.instanceSelection.IsEntered())
            CIViewCombatUnitData.instanceSelection.OnAnyUnitSimulationChange(simulating);
        //Target panel shouldn't be impacted by this
    }
    
    /// <summary>
    /// Not tied to one unit: each panel is redrawn if it exists and is currently entered.
    /// </summary>
    public static void OnAnyPilotUpdate()
    {
        if (!Application.isPlaying || ins == null)
            return;

        if (CIViewCombatUnitData.instanceSelection != null && CIViewCombatUnitData.instanceSelection.IsEntered())
            CIViewCombatUnitData.instanceSelection.OnAnyPilotStateRedraw();

        if (CIViewCombatUnitData.instanceTarget != null && CIViewCombatUnitData.instanceTarget.IsEntered())
            CIViewCombatUnitData.instanceTarget.OnAnyPilotStateRedraw();
    }

    /// <summary>
    /// A full redraw also reaches the target panel when the unit is the current target rather than
    /// the selection.
    /// </summary>
    public static void OnRedrawIfSelected(PersistentEntity unitPersistent)
    {
        if (!Application.isPlaying || ins == null)
            return;
        
        int id = unitPersistent.id.id;
        if (id == ins.unitPersistentIDSelectedLast)
        {
            if (CIViewCombatUnitData.instanceSelection != null)
                CIViewCombatUnitData.instanceSelection.OnFullRedraw();
        }
        else if (id == ins.unitPersistentIDTargetLast && CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnFullRedraw();
    }

    /// <summary>
    /// Resolves the combat entities for both the new target and the previous target before the
    /// stored ID is overwritten. The previous ID is still needed here to find the old unit.
    /// </summary>
    public static void OnTargetUnitChange(PersistentEntity unitPersistent)
    {
        CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);

        //Need to clear painting for the previously targeted unit if it's still stored
        PersistentEntity persistentEntityTargetLast = IDUtility.GetPersistentEntity(ins.unitPersistentIDTargetLast);
        CombatEntity unitCombatTargetLast = IDUtility.GetLinkedCombatEntity(persistentEntityTargetLast);

        // Popups and world marker painting only happen while the combat UI is in Targeting_Units
        // mode. In other modes only the stored ID, the panel and the isPainted flags change.
        if (Contexts.sharedInstance.input.combatUIMode.e == PhantomBrigade.Input.Components.CombatUIModes.Targeting_Units)
        {
            if (unitCombat != null)
            {
                TriggerPopupOnUnit(unitCombat, ins.popupOnTargetStart);
                CIHelperWorldMarkers.OnUnitTargetPainting(unitCombat.id.id, true, "Invaders");
            }
            
            // Retargeting the same unit skips this branch, so it does not get the end popup or
            // lose its marker painting.
            if (unitCombatTargetLast != null && unitCombatTargetLast != unitCombat)
            {
                TriggerPopupOnUnit(unitCombatTargetLast, ins.popupOnTargetEnd);
                CIHelperWorldMarkers.OnUnitTargetPainting(unitCombatTargetLast.id.id, false, "Invaders");
            }
        }
        
        // A null target maps to invalidID, which clears the stored target.
        int id = unitPersistent != null ? unitPersistent.id.id : IDUtility.invalidID;
        ins.unitPersistentIDTargetLast = id;
        
        if (CIViewCombatUnitData.instanceTarget != null)
            CIViewCombatUnitData.instanceTarget.OnUnitSelection(unitPersistent);

        // The previous unit is unpainted before the new one is painted. isPainted is only changed
        // on units that have a combat view. When the same unit is targeted again, the first step
        // is skipped and it stays painted.
        if (unitCombatTargetLast != null && unitCombatTargetLast != unitCombat && unitCombatTargetLast.hasCombatView)
            unitCombatTargetLast.isPainted = false;
        
        if (unitCombat != null && unitCombat.hasCombatView)
            unitCombat.isPainted = true;
    }

    /// <summary>
    /// Projects the unit's center point and adds the popup with the given key at that position.
    /// </summary>
    public static void TriggerPopupOnUnit(CombatEntity unitCombat, string key)
    {
        var pos3 = UnitUtilities.GetCenterPointProjected(unitCombat);
        CIViewCombatPopups.AddPopup(
            key, 
            true, null,
            pos3, false);
    }

    /// <summary>
    /// Ends in-world timeline scrubbing on every frame in which UI covers the sensor, as long as
    /// the combat UI reports it is safe to use.
    /// </summary>
    private void UpdatePointerStatus()
    {
        if (PhantomBrigade.CombatUIUtility.IsCombatUISafe() && Contexts.sharedInstance.game.isUIObstructingSensor)
            CIViewCombatTimeline.ins.OnInWorldScrubbingEnd();
    }
}
