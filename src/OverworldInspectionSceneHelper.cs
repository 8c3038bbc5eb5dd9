/*
 * Drives a separate inspection scene through a singleton whose instance is set in Awake, and
 * callers use only its static methods. Activating it shows the scene holder, switches fog, turns
 * off the sky's main light and uses flat ambient light. Deactivating reverses these. Camera
 * helpers switch between the salvage and reward virtual cameras. Reward visuals are chosen by key,
 * with a "default" entry used when no key matches, and the salvage rating effect is forwarded to
 * its helper.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

using Sirenix.OdinInspector;

using Cinemachine;

public class OverworldInspectionSceneHelper : MonoBehaviour
{
    /// <summary>
    /// Every static method works through this field, and each Awake overwrites it, so the most
    /// recently woken instance is the one used.
    /// </summary>
    static OverworldInspectionSceneHelper ins;

    public GameObject sceneHolder;
    public HQHelperUnitVisual helperUnitVisual;
    public EquipmentVisualHelper equipmentVisualHelper;
    public SalvagePreviewFX salvagePartRatingFXHelper;

    public CinemachineVirtualCamera vCamSalvage;
    public CinemachineVirtualCamera vCamRewards;
    public CinemachineVirtualCamera vCamEquipment;

    [ColorUsage(false, true)]
    public Color colorAmbient = Color.white;

    [System.Serializable]
    public class RewardVisualLink
    {
        public string key;
        public GameObject holder;
        public ParticleSystem particleSystem;
    }

    public List<RewardVisualLink> rewardVisualLinks;

    /// <summary>
    /// Holds the last value passed to SetActive, and IsActive reports it.
    /// </summary>
    private bool active;

    void Awake ()
    {
        ins = this;
    }

    /// <summary>
    /// Starts hidden, which also puts fog, the sky light and ambient mode into their overworld
    /// state.
    /// </summary>
    void Start ()
    {
        SetActive(false);
    }

    public static HQHelperUnitVisual GetHelperUnitVisual()
    {
        if (ins != null)
            return ins.helperUnitVisual;

        return null;
    }

    /// <summary>
    /// Reports false in edit mode and before any instance has woken.
    /// </summary>
    public static bool IsActive ()
    {
        if (!Application.isPlaying || ins == null)
            return false;

        return ins.active;
    }

    public static void UpdatePartRatingFX (int newRating)
    {
        if (ins == null)
            return;

        if (ins.salvagePartRatingFXHelper == null)
            return;

        ins.salvagePartRatingFXHelper.currentPartRating = newRating;
        ins.salvagePartRatingFXHelper.UpdatePartRatingFX();
    }

    public static void HideRatingFX ()
    {
        if (ins == null)
            return;

        if (ins.salvagePartRatingFXHelper == null)
            return;

        ins.salvagePartRatingFXHelper.ClearPartRatingFX();
    }

    /// <summary>
    /// Does nothing in edit mode or with no instance. The fog target is 1 when active and 0 when
    /// inactive. The ambient colour is written only on activation, and deactivation just switches
    /// back to skybox ambient.
    /// </summary>
    public static void SetActive (bool active)
    {
        if (!Application.isPlaying)
            return;

        if (ins == null)
            return;

        ins.active = active;
        ins.sceneHolder.gameObject.SetActive(active);

        PostprocessingHelper.SetFogActive(!active);
        PostprocessingHelper.SetFogTargetVirtual(active ? 1f : 0f, true);

        TOD_Sky.Instance.Components.Light.gameObject.SetActive(!active);

        RenderSettings.ambientMode = active ? AmbientMode.Flat : AmbientMode.Skybox;

        if(active)
            RenderSettings.ambientSkyColor = ins.colorAmbient;
    }

    public static void HideUnitVisuals ()
    {
        ins.helperUnitVisual.HideUnitModels();
    }

    /// <summary>
    /// True shows the salvage camera and false shows the reward camera. vCamEquipment is left as it
    /// is here.
    /// </summary>
    public static void UpdateCamera(bool salvageCam)
    {
        if (salvageCam)
        {
            EnableSalvageCam();
            DisableRewardCam();
        }
        else
        {
            DisableSalvageCam();
            EnableRewardCam();
        }
    }

    static void EnableRewardCam ()
    {
        if (!ins.vCamRewards.enabled)
            ins.vCamRewards.enabled = true;
    }

    static void DisableRewardCam()
    {
        if (ins.vCamRewards.enabled)
            ins.vCamRewards.enabled = false;
    }

    static void EnableSalvageCam ()
    {
        if (!ins.vCamSalvage.enabled)
            ins.vCamSalvage.enabled = true;
    }

    static void DisableSalvageCam ()
    {
        if (ins.vCamSalvage.enabled)
            ins.vCamSalvage.enabled = false;
    }

    /// <summary>
    /// Hides every linked holder, then switches back to the salvage camera.
    /// </summary>
    public static void HideRewardVisual ()
    {
        foreach (var entry in ins.rewardVisualLinks)
        {
            if(entry.holder != null)
            {
                entry.holder.SetActive(false);
            }
        }

        UpdateCamera(true);
    }

    /// <summary>
    /// Hides all holders first, so after a match any entries later in the list stay hidden. The
    /// search then shows the first holder whose key matches, plays its particles and returns. For
    /// example, if the key "x" matches nothing, the second loop shows the "default" entry. If
    /// neither is found, everything stays hidden while the reward camera remains on.
    /// </summary>
    public static void ShowRewardVisual (string key)
    {
        HideRewardVisual();
        UpdateCamera(false);

        // Valid key was given: try to show a matching visual

        foreach (var entry in ins.rewardVisualLinks)
        {
            if (entry.holder != null)
            {
                // A null key matches only entries whose key is also null.
                bool select = string.Equals(key, entry.key);
                entry.holder.SetActive(select);

                if (select)
                {
                    if (entry.particleSystem != null)
                        UtilityParticles.SetSystemPlaying(entry.particleSystem, true, false, false);

                    return;
                }
            }
        }

        // Show a default visual if no valid key was given

        foreach (var entry in ins.rewardVisualLinks)
        {
            if (entry.holder != null)
            {
                bool select = string.Equals("default", entry.key);
                entry.holder.SetActive(select);

                if (select)
                {
                    if (entry.particleSystem != null)
                        UtilityParticles.SetSystemPlaying(entry.particleSystem, true, false, false);

                    return;
                }
            }
        }
    }
}
