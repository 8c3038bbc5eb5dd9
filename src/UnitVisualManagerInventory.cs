/*
 * Shows one equipment part's visuals on a preview rig. On first use it builds sorted lookup tables
 * from the serialized socket links. Each call then hides every socket body and shows the body for
 * the part's socket. For each subsystem it looks up that socket's link for the subsystem's
 * hardpoint and places the subsystem's visuals and attachments under the link's holder transforms.
 * VisualizeElement requests each visual instance, parents and positions it, and switches the
 * matching base renderer on or off.
 */
using PhantomBrigade;
using System;
using System.Collections.Generic; using Sirenix.OdinInspector;
using System.Linq;
using PhantomBrigade.Data;
using UnityEngine;

public class UnitVisualManagerInventory : MonoBehaviour
{
    [NonSerialized]
    public bool showDictionary;

    /// <summary>
    /// The only source for both lookup tables. Initialize reads it once, and nothing here resets
    /// the initialized flag, so later edits to this list are not picked up.
    /// </summary>
    public List<SocketLink> linksSerialized;

    /// <summary>
    /// Maps socket key to hardpoint key to link. One HardpointLink can appear under several
    /// hardpoint keys because it lists more than one.
    /// </summary>
    SortedDictionary<string, SortedDictionary<string, HardpointLink>> hardpointLinks;
    SortedDictionary<string, SocketLink> socketLinks;

    bool initalized;

    /// <summary>
    /// For a duplicated socket key, the first SocketLink's body is kept, but the hardpoint links of
    /// every duplicate are merged into one inner table. Within a socket, the first link naming a
    /// hardpoint key wins. Entries with empty socket or hardpoint keys are ignored.
    /// </summary>
    void Initialize ()
    {
        initalized = true;

        hardpointLinks = new SortedDictionary<string, SortedDictionary<string, HardpointLink>>();
        socketLinks = new SortedDictionary<string, SocketLink>();

        foreach (SocketLink socketLinkCurrent in linksSerialized)
        {
            string socketKeyCurrent = socketLinkCurrent.socketKey;
            if (!string.IsNullOrEmpty(socketKeyCurrent))
            {
                if (!socketLinks.ContainsKey(socketKeyCurrent))
                {
                    socketLinks.Add(socketKeyCurrent, socketLinkCurrent);
                }

                if (!hardpointLinks.ContainsKey(socketKeyCurrent))
                {
                    hardpointLinks.Add(socketKeyCurrent, new SortedDictionary<string, HardpointLink>());
                }

                var dictHL = hardpointLinks[socketKeyCurrent];
                foreach (var hardpointLinkCurrent in socketLinkCurrent.hardpointLinks)
                {
                    var list = hardpointLinkCurrent.hardpointKeys;
                    foreach (var hardpointCurrent in list)
                    {
                        if (!string.IsNullOrEmpty(hardpointCurrent))
                        {
                            if (!dictHL.ContainsKey(hardpointCurrent))
                            {
                                dictHL.Add(hardpointCurrent, hardpointLinkCurrent);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns without touching any visuals when the entity is null or not a part. Initialization
    /// happens lazily here, so this is the only entry point that needs it.
    /// </summary>
    public void VisualizePart(EquipmentEntity part)
    {
        if (part == null || !part.isPart) return;

        if (!initalized)
        {
            Initialize();
        }

        //Disable all bodies
        foreach (KeyValuePair<string, SocketLink> kvp in socketLinks)
        {
            var sl = kvp.Value;
            if (sl.body != null)
            {
                sl.body.gameObject.SetActive(false);
            }
        }

        // Uses the blueprint's first socket, which is null if the blueprint has none. A part
        // attached to a unit uses the socket it actually occupies instead.
        string socketKey = part.partBlueprint.sockets.FirstOrDefault();
        if (part.hasPartParentUnit)
        {
            socketKey = part.partParentUnit.socket;
        }

        // Left-side sockets are mapped to their right-side counterparts, so left parts are shown
        // with the right-side links.
        if (socketKey == "equipment_left")
        {
            socketKey = "equipment_right";
        }
        else if (socketKey == "optional_left")
        {
            socketKey = "optional_right";
        }

        // A null key, such as from a blueprint without sockets, is also rejected here, after every
        // body has already been hidden.
        if (socketKey == null || !hardpointLinks.ContainsKey(socketKey) || !socketLinks.ContainsKey(socketKey))
        {
            Debug.LogWarning($"UVI | Failed to find socket link {socketKey}");
            return;
        }

        var dictHardpointLinks = hardpointLinks[socketKey];

        var socketLink = socketLinks[socketKey];
        if (socketLink.body != null)
        {
            socketLink.body.gameObject.SetActive(true);
        }

        //Set info for each subsystem, based on its hardpoint
        var subsystems = EquipmentUtility.GetSubsystemsInPart(part);
        foreach (var subsystem in subsystems)
        {
            var subsystemDL = subsystem.dataLinkSubsystem.data;
            string hardpointKey = subsystem.subsystemParentPart.hardpoint;
            var dataHardpoint = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpointKey, true);
            if (dataHardpoint == null)
            {
                Debug.LogWarning($"UVI | Failed to find hardpoint info {hardpointKey}");
                continue;
            }

            // Subsystems whose hardpoint has no link on this socket are skipped without a warning.
            if (dictHardpointLinks.ContainsKey(hardpointKey))
            {
                var link = dictHardpointLinks[hardpointKey];

                // Base renderers are switched on first, so that VisualizeElement can switch one
                // off again when the visual brings its own base.
                foreach (var mr in link.meshRenderersBase)
                {
                    if (mr != null)
                    {
                        mr.enabled = true;
                    }
                }

                var holders = link.holders;
                if (holders == null || holders.Count == 0)
                {
                    if (!dataHardpoint.isInternal)
                    {
                        Debug.LogWarning($"UVI | Failed to get holders (null or empty collection) for subsystem {subsystemDL.key} meant for hardpoint {socketKey}/{hardpointKey}");
                    }
                    // This skips only the current subsystem, so subsystems after this one are
                    // still visualized. The warning shows only for non-internal hardpoints, because
                    // internal ones are expected to have no holders.
                    continue;
                }

                var visuals = subsystemDL.visualsProcessed;
                if (visuals != null && visuals.Count > 0)
                {
                    for (int v = 0; v < subsystemDL.visualsProcessed.Count; v++)
                    {
                        // With holderPerVisual set, visual v goes to holder v; otherwise every
                        // visual shares holder 0. For example, with 3 visuals and 2 holders in
                        // per-visual mode, visuals 0 and 1 are placed and visual 2 hits the
                        // warning below.
                        int holderIndex = link.holderPerVisual ? v : 0;
                        bool indexValid = holderIndex.IsValidIndex(holders);
                        if (!indexValid)
                        {
                            Debug.LogWarning($"Subsystem {subsystemDL.key} can't be visualized in hardpoint {hardpointKey} | Used index: {holderIndex} | Holder count: {holders.Count} | Holder per visual: {link.holderPerVisual}");
                            continue;
                        }

                        var holder = holders[holderIndex];
                        if (holder == null)
                        {
                            Debug.LogWarning($"Subsystem {subsystemDL.key} could not add a visual {v} to hardpoint {hardpointKey} due to holder at that index being null");
                            continue;
                        }

                        string visualKey = visuals[v];
                        // The base renderer is matched to the holder by the same index. When there
                        // is no renderer at that index, null is passed and no base renderer is
                        // toggled.
                        MeshRenderer mrBase = holderIndex.IsValidIndex(link.meshRenderersBase) ? link.meshRenderersBase[holderIndex] : null;
                        VisualizeElement(visualKey, holder, Vector3.zero, Vector3.zero, Vector3.one, mrBase, false);
                    }
                }

                var attachments = subsystemDL.attachmentsProcessed;
                if (attachments != null && attachments.Count > 0)
                {
                    // Attachments always go to the first holder. The empty-holder check above
                    // guarantees that this index exists.
                    var holder = link.holders[0];
                    // A null first holder skips only this subsystem's attachments.
                    if (holder == null) continue;

                    foreach (var kvpAtt in attachments)
                    {
                        var attachmentValue = kvpAtt.Value;
                        if (attachmentValue != null)
                        {
                            VisualizeElement(attachmentValue.key,
                                holder,
                                attachmentValue.position,
                                attachmentValue.rotation,
                                attachmentValue.scale,
                                null,
                                attachmentValue.centered);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for an empty key or when no visual instance is returned. Position and rotation
    /// are local to the holder, and rotation is given as Euler angles.
    /// </summary>
    private void VisualizeElement(string visualKey, Transform holder, Vector3 position, Vector3 rotation, Vector3 scale, MeshRenderer mrBase, bool centered)
    {
        if (string.IsNullOrEmpty(visualKey)) return;

        var vis = EquipmentVisualHelper.RequestVisual(visualKey);
        if (vis == null) return;

        var visTransform = vis.transform;
        var rotQuaternion = Quaternion.Euler(rotation);

        // Shifts the requested position by the rotated, scaled center of the renderer bounds, so
        // the bounds center sits at the requested point. For example, a bounds center of (0,1,0)
        // with scale (2,2,2) and no rotation lowers the position by (0,2,0). The visual's custom
        // offset is added afterwards and is not part of this correction.
        if (centered)
        {
            if (vis.renderers != null && vis.renderers.Count > 0)
            {
                var bounds = new Bounds(Vector3.zero, Vector3.zero);
                bounds = vis.GetRendererBounds();
                var boundCenter = new Vector3(bounds.center.x * scale.x, bounds.center.y * scale.y, bounds.center.z * scale.z);
                position -= rotQuaternion * boundCenter;
            }
        }

        visTransform.parent = holder;
        // When the visual defines a custom transform, its own offset and rotation come first and
        // the requested values are applied on top of them.
        visTransform.localPosition = (vis.customTransform ? vis.customPosition : Vector3.zero) + position;
        visTransform.localRotation = (vis.customTransform ? Quaternion.Euler(vis.customRotation) : Quaternion.identity) * Quaternion.Euler(rotation);
        visTransform.localScale = scale;

        if (mrBase != null)
        {
            // Hides the rig's base mesh when the visual includes its own base, and shows it
            // otherwise.
            mrBase.enabled = !vis.includesBase;
        }
    }

    #region Subclasses
    /// <summary>
    /// Set up in the inspector. The body is the object that is switched on only while a part for
    /// this socket is shown.
    /// </summary>
    [Serializable]
    public class SocketLink
    {
        public string socketKey;
        public Transform body;
        public List<HardpointLink> hardpointLinks;
    }

    [Serializable]
    public class HardpointLink
    {
        /// <summary>
        /// Ordered list: visuals pick holders by index, and attachments use the first one.
        /// </summary>
        public List<Transform> holders = new List<Transform>();
        public bool holderPerVisual;
        /// <summary>
        /// Read in parallel with holders, with the same index selecting a holder's base renderer.
        /// </summary>
        public List<MeshRenderer> meshRenderersBase;
        public List<string> hardpointKeys;
    }
    #endregion
}

/// <summary>
/// Pairs an ItemVisual with a last contact position. Without the Serializable attribute, Unity does
/// not serialize fields of this type.
/// </summary>
public class ItemVisualCycleLink
{
    public Vector3 positionContactLast;
    public ItemVisual visual;
}
