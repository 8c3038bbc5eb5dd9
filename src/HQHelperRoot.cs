/*
 * Coordinates the HQ scene as a singleton that holds the other HQ helpers and passes state changes
 * on to them. SetActive shows or hides the moving environment and vehicle, and refreshes
 * animations when shown. SetEnvironmentMode switches between the physical scene and a virtual one
 * through fog, sun light, ambient lighting and posing. The movement setters record the used flag
 * and mode key, and RefreshMovementVisuals then pushes them to scenes, visuals, cameras, NPC,
 * wheels, environment speed and audio. Static members reach the instance through ins, which is set
 * in Awake.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class HQHelperRoot : MonoBehaviour
{
    /// <summary>
    /// Global switch. When false, RefreshMovementVisuals treats the vehicle as stopped even while
    /// movement is used.
    /// </summary>
    public static bool enableMovement = true;

    public static HQHelperRoot ins;
    public HQHelperEnvironment helperEnvironment;
    public HQHelperCameras helperCameras;
    public HQHelperUnitCustomization helperUnitCustomization;
    public HQHelperVehicleAnimation helperVehicleAnimation;
    public HQHelperVehicleWheels helperVehicleWheels;
    public HQHelperVehicleScenes helperVehicleScenes;
    public HQHelperVehicleVisuals helperVehicleVisuals;
    public HQHelperWorkshop helperWorkshop;
    public HQHelperUnitVisualBriefing helperUnitVisualBriefing;
    public HQHelperBriefingTable helperBriefingTable;
    public HQHelperPilots helperPilots;

    public CrawlerStateRelay helperNPC;

    public List<HQHelperUnitHangar> helperUnitHangars;

    public GameObject holderDebugAsset;

    [ColorUsage(false, true)]
    public Color colorAmbient = Color.white;

    private bool environmentIsVirtual = false;
    private bool environmentChanging = false;
    private bool activeLast = false;
    private bool movementUsedLast = false;
    private string movementModeKeyLast = "normal";
    private MaterialPropertyBlock mpb;
    int propertyIDColor = Shader.PropertyToID("_Color");

    private void Awake()
    {
        // Other helpers reach this component through ins, for example
        // HQHelperCameras.ChangeCamera.
        ins = this;
        this.mpb = new MaterialPropertyBlock();

        // Starting inactive lets the first SetActive(true) pass the same-state check and run the
        // activation steps. A SetActive(false) at this point does nothing.
        this.activeLast = false;
        this.helperEnvironment.gameObject.SetActive(false);
        this.helperVehicleAnimation.gameObject.SetActive(false);
        this.environmentIsVirtual = false;
        this.helperVehicleScenes.SetEnvironmentMode(this.environmentIsVirtual);
        this.helperVehicleVisuals.SetAlarmStatus(false);
        helperEnvironment.gameObject.SetActive(activeLast && !environmentIsVirtual);

        // includeInactive must be true because helperVehicleAnimation's object was just
        // deactivated. The relay may still be null, and RefreshMovementVisuals handles that with a
        // null-conditional call.
        this.helperNPC = this.helperVehicleAnimation.GetComponentInChildren<CrawlerStateRelay>(true);

        CIViewBaseLoadoutSidebar.ins.OnEnvironmentMode(environmentIsVirtual);
    }
    
    public static void SetActive(bool active)
    {
        if (ins == null) { return; }
        
        // A call with the current state returns before anything is touched.
        if (active == ins.activeLast)
        {
            return;
        }

        ins.activeLast = active;
        ins.helperEnvironment.gameObject.SetActive(active);
        ins.helperVehicleAnimation.gameObject.SetActive(active);

        if (active)
        {
            ins.helperUnitCustomization.SetPosing(ins.environmentIsVirtual);
            ins.helperVehicleAnimation.ResetAnimator();
            ins.helperVehicleWheels.InitializeVisibility();
            ins.helperUnitVisualBriefing.RecheckForAnimationUpdates();
            ins.helperPilots.RefreshPilotAnimations();
            foreach (HQHelperUnitHangar hangar in ins.helperUnitHangars)
            {
                hangar.RefreshAnimations();
            }
            // The workshop animator reset is deferred by one frame instead of running with the
            // other resets.
            Co.DelayFrames(1, ins.helperWorkshop.ResetAnimator);
        }

        // Movement visuals are refreshed on both activation and deactivation.
        ins.RefreshMovementVisuals();
    }

    public void ToggleEnvironmentMode()
    {
        if (ins == null || ins.environmentChanging) { return; }
        
        this.SetEnvironmentMode(!environmentIsVirtual);
    }

    public void SetEnvironmentMode(bool environmentIsVirtual)
    {
        // A request for the mode that is already current does nothing.
        if (ins == null || ins.environmentIsVirtual == environmentIsVirtual || ins.environmentChanging) { return; }

        this.environmentIsVirtual = environmentIsVirtual;
        PostprocessingHelper.SetFadeTarget(1f);
        PostprocessingHelper.SetFadeTarget(0f, false);

        helperVehicleScenes.SetEnvironmentMode(environmentIsVirtual);
        // Posing and the sidebar update only while the loadout view is entered. SetActive
        // reapplies posing on activation.
        if (CIViewBaseLoadout.ins.IsEntered())
        {
            helperUnitCustomization.SetPosing(environmentIsVirtual);
        }
        // The scrolling environment shows only while the HQ is active and the scene is physical.
        helperEnvironment.gameObject.SetActive(activeLast && !environmentIsVirtual);
        PostprocessingHelper.SetFogActive(!environmentIsVirtual);
        // The virtual fog target is set even in virtual mode, where fog is off: 1.0 for virtual,
        // 0.66 for physical.
        PostprocessingHelper.SetFogTargetVirtual(environmentIsVirtual ? 1.0f : 0.66f);

        TOD_Sky.Instance.Components.Light.gameObject.SetActive(!environmentIsVirtual);

        // Virtual mode uses flat ambient light from colorAmbient. Physical mode returns to skybox
        // ambient and leaves ambientSkyColor as it was.
        RenderSettings.ambientMode = environmentIsVirtual ? UnityEngine.Rendering.AmbientMode.Flat : UnityEngine.Rendering.AmbientMode.Skybox;
        if (environmentIsVirtual)
        {
            RenderSettings.ambientSkyColor = colorAmbient;
        }

        if (CIViewBaseLoadout.ins.IsEntered())
        {
            CIViewBaseLoadoutSidebar.ins.OnEnvironmentMode(environmentIsVirtual);
        }
    }

    public void OnMovementModeChange(string key)
    {
        movementModeKeyLast = key;
        this.RefreshMovementVisuals();
    }

    public void OnMovementUsed(bool used)
    {
        movementUsedLast = used;
        this.RefreshMovementVisuals();
    }

    public bool IsMoving()
    {
        return movementUsedLast;
    }

    public bool IsMovingInOverdrive()
    {
        // Overdrive means moving with mode key "fast".
        return movementUsedLast && movementModeKeyLast == "fast";
    }

    public void RefreshMovementVisuals()
    {
        // Values while active (wheel speed, wheel noise, environment speed): stealth 2.5, 0.1, 5;
        // fast 15, 1, 30; any other key 10, 1, 20. When stopped, all three are zero.
        bool active = movementUsedLast && enableMovement;
        this.helperVehicleScenes.SetMovementMode(active, movementModeKeyLast);
        this.helperVehicleVisuals.SetMovementMode(active, movementModeKeyLast);
        this.helperCameras.SetMovementMode(active, movementModeKeyLast);
        this.helperNPC?.SetMovementMode(active, movementModeKeyLast);

        if (!active)
        {
            helperVehicleWheels.mainSpeed = 0f;
            helperVehicleWheels.noiseMultiplier = 0f;
            helperEnvironment.speed = 0f;
            // The "movement_mode_stop" sync value is 1 while stopped and 0 while moving.
            AudioUtility.CreateAudioSyncUpdate("movement_mode_stop", 1f);

        }
        else
        {
            AudioUtility.CreateAudioSyncUpdate("movement_mode_stop", 0f);
            if (movementModeKeyLast == "stealth")
            {
                helperVehicleWheels.noiseMultiplier = 0.1f;
                helperVehicleWheels.mainSpeed = 2.5f;
                helperEnvironment.speed = 5f;
            }
            else if (movementModeKeyLast == "fast")
            {
                helperVehicleWheels.noiseMultiplier = 1f;
                helperVehicleWheels.mainSpeed = 15f;
                helperEnvironment.speed = 30f;
            }
            else
            {
                helperVehicleWheels.noiseMultiplier = 1f;
                helperVehicleWheels.mainSpeed = 10f;
                helperEnvironment.speed = 20f;
            }
        }
    }

    public bool IsVirtualEnvironment()
    {
        return environmentIsVirtual;
    }

    /// <summary>
    /// These overrides change the same recorded state as the movement callbacks and refresh in the
    /// same way.
    /// </summary>
    public void OverrideMovementToggle()
    {
        movementUsedLast = !movementUsedLast;
        this.RefreshMovementVisuals();
    }

    public void OverrideMovementModeStealth()
    {
        movementModeKeyLast = "stealth";
        this.RefreshMovementVisuals();
    }

    public void OverrideMovementModeNormal()
    {
        movementModeKeyLast = "normal";
        this.RefreshMovementVisuals();
    }

    public void OverrideMovementModeFast()
    {
        movementModeKeyLast = "fast";
        this.RefreshMovementVisuals();
    }

    public static void PreviewAssetPrefab(GameObject prefab)
    {
        // Previews pile up under holderDebugAsset until ClearAssetPreview removes all its children
        // and hides the holder.
        if (HQHelperRoot.ins == null || HQHelperRoot.ins.holderDebugAsset == null) { return; }
        if (prefab == null) { return; }

        GameObject asset = UnityEngine.Object.Instantiate<GameObject>(prefab);
        asset.transform.parent = HQHelperRoot.ins.holderDebugAsset.transform;
        UtilityTransform.SetLocalTransformationToZero(asset.transform);
        HQHelperRoot.ins.holderDebugAsset.SetActive(true);
    }

    public static void ClearAssetPreview()
    {
        if (HQHelperRoot.ins == null || HQHelperRoot.ins.holderDebugAsset == null) { return; }
        UtilityGameObjects.ClearChildren(HQHelperRoot.ins.holderDebugAsset);
        HQHelperRoot.ins.holderDebugAsset.SetActive(false);
    }
}
