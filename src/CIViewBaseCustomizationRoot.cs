/*
 * Top-level base customization page that coordinates its sibling views through their static ins
 * fields. Entering sets UI time scale and postprocessing targets, hides the overworld main holder,
 * binds the selector to the hangar, clears the info view's inventory binding and pushes an input
 * context. Exiting re-shows the overworld holder, exits every customization view and pops the same
 * context. The remaining methods resolve the selected unit through
 * CIViewBaseLoadout.selectedUnitName and forward model and livery changes to the unit
 * customization helper.
 */
using System;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using Unity.Entities;

public class CIViewBaseCustomizationRoot : CIViewBasePage
{
    #region Instance
    
    public static CIViewBaseCustomizationRoot ins;
    /// <summary>
    /// Pushed on entry and popped on exit; both calls must use this same string.
    /// </summary>
    private static string inputContext = "BaseCustomizationRoot";

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }
    
    #endregion
    
    public enum CustomizationLayer
    {
        Unit,
        Socket,
        Hardpoint
    }

    private Action callbackOnExit;

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The entered guard keeps a repeated call from re-binding views or pushing the input context
    /// twice.
    /// </summary>
    public override void TryEntry()
    {
        if (entered) return;
        base.TryEntry();

        var contextGame = Contexts.sharedInstance.game;

        contextGame.ReplaceUITimeScaleTarget(0.1f);
        PostprocessingHelper.SetOutlineTarget(1f);
        PostprocessingHelper.SetFogTarget(1f);
            
        CIViewOverworldLog.ins.entryAllowed = true;
        CIViewOverworldLog.ins.SetLocation(CIViewOverworldLog.LogLocation.Inventory);
            
        CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(false);

        CIViewBaseUnitInfo.ins.SetAnchor(false);

        // Binding the selector to the hangar and removing the info view's inventory binding opens
        // the page in hangar mode rather than inventory mode.
        CIViewBaseCustomizationSelector.ins.BindToHangar();

        CIViewBaseCustomizationInfo.ins.RemoveInventoryBinding();
        CIViewInternalBuildInfo.ins.RefreshPosition();
        // Overlays are entered here, but the navigation list is not; exit still calls TryExit on
        // both, which is harmless for the list because its TryExit returns when not entered.
        CIViewBaseCustomizationOverlays.ins.TryEntry();
            
        AudioUtility.CreateAudioEvent("transition_base_short");
        InputHelper.EnterInputContext(inputContext);
        CIViewBaseUnitInfo.ins.SetVerticalOffset(0);
        HQHelperRoot.ins.helperUnitCustomization.RefreshLightHolders();
    }

    /// <summary>
    /// Guarded like TryEntry so the input context is popped only after a matching push.
    /// </summary>
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered) return;
        base.TryExit(callbackOnComplete);

        // Leaves the HQ environment mode, refreshes light holders and disables socket and
        // hardpoint volumes before the views close.
        HQHelperRoot.ins.SetEnvironmentMode(false);

        HQHelperRoot.ins.helperUnitCustomization.RefreshLightHolders();

        HQHelperRoot.ins.helperUnitCustomization.SetVolumeSocketsActive(false);
        HQHelperRoot.ins.helperUnitCustomization.SetVolumeHardpointsActive(false);

        PostprocessingHelper.SetOutlineTarget(0f);

        CIViewOverworldNav.ins.buttonBaseUnits.available = true;
        CIViewOverworldLog.ins.entryAllowed = true;

        CIViewOverworldRoot.ins.hideableMainHolder.SetVisible(true);

        CIViewBaseUnitInfo.ins.TryExit();

        CIViewBaseCustomizationInfo.ins.TryExit();
        CIViewBaseCustomizationSelector.ins.TryExit();
        CIViewBaseCustomizationOverlays.ins.TryExit();
        CIViewBaseCustomizationValidator.ins.TryExit();

        CIViewBaseCustomizationFooter.ins.TryExit();
        CIViewBaseCustomizationNav.ins.TryExit();
        CIViewBaseHeader.ins.OnBackButtonStatus(false);

        InputHelper.ExitInputContext(inputContext);
    }

    /// <summary>
    /// Shows the equipment with the given id in the socket of the selected unit, with optional
    /// highlight and animation; ResetPartModel restores what the unit actually has installed.
    /// </summary>
    public void UpdatePartModel(string socket, int partID, bool partHightlight = false, bool partAnim = false)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        EquipmentEntity partEntity = partID.GetEquipmentEntity();
        HQHelperRoot.ins.helperUnitCustomization.UpdatePartModel(socket, partEntity, unitEntity, partHightlight, partAnim);
    }

    public void ResetPartModel(string socket)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        EquipmentEntity partEntity = unitEntity.GetPartInUnit(socket);
        // Named arguments make the reset explicit: no highlight and no animation.
        HQHelperRoot.ins.helperUnitCustomization.UpdatePartModel(socket, partEntity, unitEntity, partHighlight:false, partAnim:false);
    }

    /// <summary>
    /// The host part is read from the unit's current socket, so the subsystem preview appears on
    /// the installed part.
    /// </summary>
    public void UpdateSubsystemModel(string socket, string hardpoint, int subsystemID, bool partHighlight = false)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        EquipmentEntity partEntity = unitEntity.GetPartInUnit(socket);
        EquipmentEntity subsystemEntity = subsystemID.GetEquipmentEntity();
        HQHelperRoot.ins.helperUnitCustomization.UpdateSubsystemModel(socket, hardpoint, partEntity, subsystemEntity, unitEntity, partHighlight);
    }

    /// <summary>
    /// Restores the subsystem actually installed in the hardpoint of the part currently in the
    /// socket.
    /// </summary>
    public void ResetSubsystemModel(string socket, string hardpoint)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        EquipmentEntity partEntity = unitEntity.GetPartInUnit(socket);
        EquipmentEntity subsystemEntity = partEntity.GetSubsystemInPart(hardpoint);
        HQHelperRoot.ins.helperUnitCustomization.UpdateSubsystemModel(socket, hardpoint, partEntity, subsystemEntity, unitEntity);
    }

    /// <summary>
    /// Livery methods pass the override string through unchanged; the null default is forwarded as
    /// is.
    /// </summary>
    public void UpdateUnitLivery(string liveryOverride = null)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        HQHelperRoot.ins.helperUnitCustomization.UpdateUnitLivery(unitEntity, liveryOverride);
    }

    public void UpdatePartLivery(string socket, string liveryOverride = null)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        HQHelperRoot.ins.helperUnitCustomization.UpdatePartLivery(unitEntity, socket, liveryOverride);
    }

    public void UpdateSubsystemLivery(string socket, string hardpoint, string liveryOverride = null)
    {
        PersistentEntity unitEntity = CIViewBaseLoadout.selectedUnitName.GetPersistentEntity();
        HQHelperRoot.ins.helperUnitCustomization.UpdateSubsystemLivery(unitEntity, socket, hardpoint, liveryOverride);
    }
}
