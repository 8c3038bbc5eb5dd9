/*
 * Shows short popups on the overworld. OverworldPopupType holds the key strings, and
 * CIViewOverworldPopups passes a key, anchoring flag, optional entity and position to its base
 * popup logic.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using Rewired;
using UnityEngine;

public class OverworldPopupType
{
    public const string simplePing = "simple_ping";
    public const string groupPing = "group_ping";
    public const string visionEntry = "vision_entry";
    public const string visionExit = "vision_exit";
    public const string intelKnown = "intel_known";
    public const string intelRecognized = "intel_recognized";
    public const string aiCalm = "ai_calm";
    public const string aiInvestigating = "ai_investigating";
    public const string aiAlerted = "ai_alerted";
    public const string targetLost = "target_lost";
    public const string targetScanned = "target_scanned";
    public const string targetLocked = "target_locked";
    public const string powerFull = "power_full";
    public const string powerEmpty = "power_empty";
}

public class CIViewOverworldPopups : CIViewPopups
{
    public static CIViewOverworldPopups ins;

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    /// <summary>
    /// Calls made before Awake has assigned the instance are silently dropped. The position
    /// defaults to the zero vector.
    /// </summary>
    public static void AddPopup(string key, bool anchored, OverworldEntity entityOverworld = null, Vector3 position = default)
    {
        if (ins == null) { return; }
        ins.AddPopupBase(key, anchored, position, entityOverworld, null);
    }
}
