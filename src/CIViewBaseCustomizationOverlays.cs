/*
 * Maintains floating name labels for subsystem hardpoints, grouped by socket and then by
 * hardpoint, each following an anchor transform. Registration creates one hidden overlay per
 * socket/hardpoint pair that has hardpoint data. Showing a socket hides every other socket's
 * overlays and reveals its own, with internal hardpoints only on request. The container is created
 * in Awake, so registration must come after Awake.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld;
using PhantomBrigade;

public class CIViewBaseCustomizationOverlays : CIView
{
    #region Instance
    
    public static CIViewBaseCustomizationOverlays ins;
    
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }
    
    #endregion
    
    public CIHelperOverlayHardpoint hardpointOverlayPrefab;
    public Transform hardpointOverlayParent;

    /// <summary>
    /// Socket key to hardpoint key to overlay; a pair can hold only one overlay.
    /// </summary>
    private Dictionary<string, Dictionary<string, CIHelperOverlayHardpoint>> hardpointOverlays;

    protected override void Awake()
    {
        base.Awake();
        ins = this;

        hardpointOverlays = new Dictionary<string, Dictionary<string, CIHelperOverlayHardpoint>>();
    }

    protected override void Start()
    {
        base.Start();
    }
    
    public void RegisterHardpointOverlay(Transform anchor, string socket, string hardpoint)
    {
        // The socket group is created before the checks below, so a rejected hardpoint can leave
        // an empty group.
        if (!hardpointOverlays.ContainsKey(socket)) hardpointOverlays.Add(socket, new Dictionary<string, CIHelperOverlayHardpoint>());
        Dictionary<string, CIHelperOverlayHardpoint> overlaysForSocket = hardpointOverlays[socket];
        // The first registration wins; later ones for the same pair are logged and dropped.
        if (overlaysForSocket.ContainsKey(hardpoint))
        {
            Debug.LogWarning("Failed to register overlay for hardpoint " + hardpoint + ", another is already registered");
            return;
        }
        DataContainerSubsystemHardpoint hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint, false);
        // Hardpoints without data get no overlay and no warning.
        if (hardpointData == null) return;

        CIHelperOverlayHardpoint hardpointOverlay = UIHelper.CreateUIObject<CIHelperOverlayHardpoint>(hardpointOverlayPrefab, hardpointOverlayParent);
        hardpointOverlay.name = "HardpointOverlay_" + socket + "_" + hardpoint;
        // The overlay follows the given anchor; it starts inactive and is shown later through its
        // hideable.
        hardpointOverlay.anchor.target = anchor;
        hardpointOverlay.gameObject.SetActive(false);
        hardpointOverlay.label.text = hardpointData.textName;
        overlaysForSocket.Add(hardpoint, hardpointOverlay);

        RefreshColliderList();
    }

    public void SetHardpointOverlaysForSocket(string socket, bool showInternals = false)
    {
        foreach (KeyValuePair<string, Dictionary<string, CIHelperOverlayHardpoint>> kvpSocket in hardpointOverlays)
        {
            // Every group except the requested socket is hidden first, so at most one socket's
            // overlays remain visible.
            if (string.Equals(kvpSocket.Key, socket)) continue;
            
            foreach (KeyValuePair<string, CIHelperOverlayHardpoint> kvpHardpoint in kvpSocket.Value)
            {
                kvpHardpoint.Value.hideable.SetVisible(false);
            }
        }

        if (hardpointOverlays.ContainsKey(socket))
        {
            foreach (KeyValuePair<string, CIHelperOverlayHardpoint> kvpHardpoint in hardpointOverlays[socket])
            {
                string hardpoint = kvpHardpoint.Key;
                CIHelperOverlayHardpoint overlay = kvpHardpoint.Value;
                DataContainerSubsystemHardpoint hardpointData = DataMultiLinkerSubsystemHardpoint.GetEntry(hardpoint);
                // An internal hardpoint shows only with showInternals set; for example, with the
                // default false only non-internal labels appear.
                bool isOverlayVisible = !hardpointData.isInternal || showInternals;
                overlay.hideable.SetVisible(isOverlayVisible);
            }
        }
    }

    /// <summary>
    /// Hides every registered overlay without removing any, so later calls can show them again.
    /// </summary>
    public void HideHardpointOverlays()
    {
        foreach (KeyValuePair<string, Dictionary<string, CIHelperOverlayHardpoint>> kvpSocket in hardpointOverlays)
        {
            foreach (KeyValuePair<string, CIHelperOverlayHardpoint> kvpHardpoint in kvpSocket.Value)
            {
                kvpHardpoint.Value.hideable.SetVisible(false);
            }
        }
    }
}
