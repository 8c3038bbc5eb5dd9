/*
 * Switches the HQ between Cinemachine virtual cameras addressed by string key, and drives each
 * camera's Perlin noise from the vehicle's movement state. Initialize turns the serialized
 * vcamsList into lookup tables, either in Awake or lazily from the first static ChangeCamera call.
 * ChangeCamera enables only the chosen camera, applies or clears its weather camera effect,
 * refreshes noise, passes the camera's scene to the vehicle visuals and sets the shadow distance.
 * SetMovementMode stores the latest movement state, so later camera switches reuse it when noise
 * is recomputed.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Linq;
using PhantomBrigade.Data;
using UnityEngine;

public class HQHelperCameras : MonoBehaviour
{
    public TweenRotation briefingCameraParentTween;
    public Transform loadoutCameraPivot;
    public Transform inventoryCamera;

    public List<VirtualCameraData> vcamsList;
    /// <summary>
    /// Keyed by VirtualCameraData.key. Only entries with a vcam are present, and for a duplicate
    /// key the first list entry wins.
    /// </summary>
    private Dictionary<string, VirtualCameraData> vcamsDictionary;
    /// <summary>
    /// Holds only keys whose entry has a camera effect object. A key missing here makes
    /// ChangeCamera remove the current effect.
    /// </summary>
    private Dictionary<string, GameObject> cameraFX;

    private bool initialized = false;

    private void Awake()
    {
        if (!initialized) { Initialize(); }
    }

    private void Initialize()
    {
        initialized = true;
        vcamsDictionary = new Dictionary<string, VirtualCameraData>();
        cameraFX = new Dictionary<string, GameObject>();
        foreach (VirtualCameraData entry in this.vcamsList)
        {
            if (entry.vcam != null)
            {
                if (this.vcamsDictionary.ContainsKey(entry.key) == false)
                {
                    vcamsDictionary.Add(entry.key, entry);
                    if (entry.cameraFX != null)
                    {
                        cameraFX.Add(entry.key, entry.cameraFX);
                    }
                    
                    // Caches the noise component and its authored gains in noiseBase.
                    // UpdateCameraNoise scales by these gains when noiseOverridesComponents is
                    // false.
                    entry.noiseComponent = entry.vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                    if (entry.noiseComponent != null)
                    {
                        entry.noiseBase = new Vector2(entry.noiseComponent.m_AmplitudeGain, entry.noiseComponent.m_FrequencyGain);
                    }
                    else
                    {
                        // Without a noise component, noise is turned off for the entry so
                        // UpdateCameraNoise skips it.
                        entry.noiseUsed = false;
                    }
                }
            }
        }
    }

    public Transform GetInventoryCameraTransform()
    {
        return this.inventoryCamera;
    }

    /// <summary>
    /// Last camera chosen by ChangeCamera. It is null until the first switch, so IsInteriorCamera
    /// returns false before then.
    /// </summary>
    VirtualCameraData vcamLast;

    public static void ChangeCamera(string key)
    {
        HQHelperCameras ins = HQHelperRoot.ins.helperCameras;
        if (ins == null) { Debug.LogWarning("Failed to change camera to shot " + key + " due to null HQ helper"); return; }
        // ChangeCamera can run before this component's Awake, so the tables are built here on
        // demand.
        if (!ins.initialized) { ins.Initialize(); }
        if (String.IsNullOrEmpty(key)) { Debug.LogWarning("Failed to change camera to shot " + key + " due to null or empty key received"); return; }
        // An unknown key returns without a warning and leaves the current camera active.
        if (ins.vcamsDictionary.ContainsKey(key) == false) { return; }
        VirtualCameraData vcamData = ins.vcamsDictionary[key];
        if (vcamData == null) { Debug.LogWarning("Failed to change camera due reference received through key " + key + " being null"); return; }
        ins.vcamLast = vcamData;

        foreach (KeyValuePair<string, VirtualCameraData> kvp in ins.vcamsDictionary)
        {
            VirtualCameraData entry = kvp.Value;
            // Initialize skips null vcams, so every dictionary entry has one. This enables the
            // chosen camera and disables all the others.
            entry.vcam.enabled = entry == vcamData;
        }

        if (ins.cameraFX.ContainsKey(key))
        {
            WeatherManager.instance.SetCameraFX(ins.cameraFX[key]);
        }
        else
        {
            WeatherManager.instance.RemoveCameraFX();
        }

        ins.UpdateCameraNoise();
        HQHelperRoot.ins.helperVehicleVisuals.ChangeCamera(vcamData.scene);

        // Uses the per-camera shadow distance when the key is listed and the base distance
        // otherwise. The base offset is used in both cases.
        SortedDictionary<string, int> cpcsd = DataShortcuts.cam.shadowDistanceBasePerCamera;
        int csds = DataShortcuts.cam.shadowDistanceBase;
        if (cpcsd != null && cpcsd.ContainsKey(key))
        {
            csds = cpcsd[key];
        }
        UtilityCameraLinker.OnShadowDistanceChange(csds, DataShortcuts.cam.shadowOffsetBase);
    }

    /// <summary>
    /// When true, profile values replace the camera gains outright. When false, they are multiplied
    /// by each camera's authored gains.
    /// </summary>
    public bool noiseOverridesComponents = true;
    public VirtualCameraNoiseProfile noiseProfileExterior = new VirtualCameraNoiseProfile()
    { 
        noiseMovementStealth = new Vector2(2.0f, 0.01f), 
        noiseMovementNormal = new Vector2(1.0f, 0.1f), 
        noiseMovementFast = new Vector2(1.0f, 1.0f) 
    }; 

    public VirtualCameraNoiseProfile noiseProfileInterior = new VirtualCameraNoiseProfile()
    { 
        noiseMovementStealth = new Vector2(0.01f, 0.5f), 
        noiseMovementNormal = new Vector2(0.025f, 1.0f), 
        noiseMovementFast = new Vector2(0.075f, 2.0f) 
    };

    public static bool IsInteriorCamera()
    {
        HQHelperCameras ins = HQHelperRoot.ins.helperCameras;
        return ins.vcamLast != null && ins.vcamLast.isInterior;
    }

    bool movementUsedLast = false;
    string movementModeLast = null;

    public void SetMovementMode(bool used, string modeKey)
    {
        movementModeLast = modeKey;
        movementUsedLast = used;
        UpdateCameraNoise();
    }

    /// <summary>
    /// Vectors are (amplitude, frequency). When movement is off, both gains become zero and the
    /// noise stops. Any mode key other than "stealth" or "fast", including null, uses the normal
    /// profile. Example with noiseOverridesComponents false: an interior camera moving normally
    /// uses (0.025, 1.0), and with authored gains (2, 0.5) it ends up with (0.05, 0.5).
    /// </summary>
    private void UpdateCameraNoise()
    {
        bool stealth = movementModeLast == "stealth";
        bool fast = movementModeLast == "fast";

        foreach (VirtualCameraData entry in vcamsList)
        {
            if (entry.noiseUsed == false || entry.noiseComponent == null) { continue; }

            VirtualCameraNoiseProfile profile = entry.isInterior ? noiseProfileInterior : noiseProfileExterior;
            Vector2 noiseParameters = new Vector2(0.0f, 0.0f);
            if (movementUsedLast)
            {
                if (fast)
                {
                    noiseParameters = profile.noiseMovementFast;
                }
                else if (stealth)
                {
                    noiseParameters = profile.noiseMovementStealth;
                }
                else
                {
                    noiseParameters = profile.noiseMovementNormal;
                }
            }
            
            if (noiseOverridesComponents == false)
            {
                noiseParameters = new Vector2(noiseParameters.x * entry.noiseBase.x, noiseParameters.y * entry.noiseBase.y);
            }

            entry.noiseComponent.m_AmplitudeGain = noiseParameters.x;
            entry.noiseComponent.m_FrequencyGain = noiseParameters.y;
        }
    }

    public void ResetBriefingCameraRotation()
    {
        if (briefingCameraParentTween == null) { return; }
        // Snaps the parent back to the tween's starting angle before rewinding the tween.
        briefingCameraParentTween.transform.localRotation = Quaternion.Euler(briefingCameraParentTween.@from);
        briefingCameraParentTween.ResetToBeginning();
    }

    public void ToggleBriefingCameraRotation()
    {
        if (briefingCameraParentTween == null) { return; }
        // Flips only the tween's enabled state. Rewinding is left to ResetBriefingCameraRotation.
        briefingCameraParentTween.enabled = !briefingCameraParentTween.enabled;
    }

    public void SetLoadoutCameraPivot(Vector3 localPosition, Vector3 localRotation)
    {
        this.loadoutCameraPivot.localPosition = localPosition;
        this.loadoutCameraPivot.localRotation = Quaternion.Euler(localRotation);
    }

    /// <summary>
    /// Camera entry set up in the inspector. noiseBase and noiseComponent are not serialized and
    /// are filled in by Initialize.
    /// </summary>
    [Serializable]
    public class VirtualCameraData
    {
        public string key;
        public HQHelperVehicleScenes.VehicleScenes scene;
        public CinemachineVirtualCamera vcam;
        public bool noiseUsed = false;
        public bool isInterior = false;
        public GameObject cameraFX;

        [NonSerialized]
        public Vector2 noiseBase = new Vector2(0.0f, 0.0f);
        [NonSerialized]
        public CinemachineBasicMultiChannelPerlin noiseComponent;
    }

    /// <summary>
    /// Holds (amplitude, frequency) pairs for each movement mode. The two profile fields on
    /// HQHelperCameras set their own values in place of these defaults.
    /// </summary>
    [Serializable]
    public class VirtualCameraNoiseProfile
    {
        public Vector2 noiseMovementStealth = new Vector2(1.0f, 0.1f);
        public Vector2 noiseMovementNormal = new Vector2(1.0f, 1.0f);
        public Vector2 noiseMovementFast = new Vector2(1.0f, 1.5f);
    }

}
