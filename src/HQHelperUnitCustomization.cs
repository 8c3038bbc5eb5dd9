/*
 * Drives the customization view of one mech. It wires clickable socket and hardpoint interaction
 * volumes to hover and click handlers, toggles which volumes are active, and forwards unit, part,
 * subsystem and livery changes to the UnitVisualManager. Awake builds the socket and hardpoint
 * lookups and styles every volume; Start then attaches callbacks and hides all volumes. The hover
 * handlers share socketHoverLast, hardpointHoverLast and volumeHoverLast, so repeated or
 * overlapping hover events on one socket's volumes give one outline change and one sound. The side
 * weapon parts are mapped to an integer loadout index that the animator reads.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class HQHelperUnitCustomization : MonoBehaviour
{
    /// <summary>
    /// Animator parameter names and their hashes, computed once when the class loads so the setters
    /// below pass integer IDs instead of strings.
    /// </summary>
    public static class AnimParams
    {
        public const string inStorage = "inStorage";
        public const string inCustomization = "inCustomization";
        public const string immediateStanding = "immediateStanding";
        public const string isPosed = "isPosed";
        public const string quickSkip = "quickSkip";
        public const string vrStateIndex = "vrStateIndex";
        public const string weaponLoadoutIndex = "weaponLoadoutIndex";

        public static readonly int inStorageHash = Animator.StringToHash(inStorage);
        public static readonly int inCustomizationHash = Animator.StringToHash(inCustomization);
        public static readonly int immediateStandingHash = Animator.StringToHash(immediateStanding);
        public static readonly int isPosedHash = Animator.StringToHash(isPosed);
        public static readonly int quickSkipHash = Animator.StringToHash(quickSkip);
        public static readonly int vrStateIndexHash = Animator.StringToHash(vrStateIndex);
        public static readonly int weaponLoadoutIndexHash = Animator.StringToHash(weaponLoadoutIndex);
    }

    public UnitVisualManager visualManager;
    public Animator animator;
    /// <summary>
    /// Name used to find the unit in the persistent context; UpdateUnitModel overwrites it with the
    /// name of any unit it is given.
    /// </summary>
    public string unitPersistentName;
    /// <summary>
    /// Copied into every volume's log flag in Awake.
    /// </summary>
    public bool log = false;

    [Space]
    public Color socketOutlineColorIdle;
    public Color socketOutlineColorHover;
    public Color socketOutlineColorPress;
    public Color hardpointOutlineColorIdle;
    public Color hardpointOutlineColorHover;
    public Color hardpointOutlineColorPress;
    public List<GameObject> lightHolders;

    [Space]
    public List<CustomizationVolumeSocket> volumesSockets;
    /// <summary>
    /// One entry per socket and hardpoint pair; Awake throws if a socket repeats a hardpoint name,
    /// because the inner dictionary is filled with Add.
    /// </summary>
    public List<CustomizationVolumeHardpoint> volumesHardpoints;

    [Space]
    public FXPartHighlight partHighlight;

    /// <summary>
    /// Socket name to its entry; if a socket appears twice in volumesSockets only the first entry
    /// is kept, though the volumes of both are still styled.
    /// </summary>
    private Dictionary<string, CustomizationVolumeSocket> volumesSocketsLookup;
    /// <summary>
    /// Socket name, then hardpoint name, to the hardpoint entry.
    /// </summary>
    private Dictionary<string, Dictionary<string, CustomizationVolumeHardpoint>> volumesHardpointsLookup;

    /// <summary>
    /// Socket whose hover is currently recorded; hardpoint hovers also set it, and it is null when
    /// nothing is hovered.
    /// </summary>
    private string socketHoverLast;
    private string hardpointHoverLast;

    /// <summary>
    /// Volume that last received a hover start, used to ignore a repeated start on that volume
    /// until its hover end clears it.
    /// </summary>
    private CIHelperInteractionVolume volumeHoverLast;

    private bool showHardpoints;

    [Serializable]
    public class CustomizationVolumeSocket
    {
        public string socket;
        public List<CIHelperInteractionVolume> volumes;
    }

    [Serializable]
    public class CustomizationVolumeHardpoint
    {
        public string socket;
        public string hardpoint;
        public CIHelperInteractionVolume volume;
    }

    /// <summary>
    /// Builds both lookups and styles the volumes. Socket volumes get manageVisibility false and
    /// hardpoint volumes true. Both start with the renderer hidden and the idle outline shown in
    /// their matching colour set.
    /// </summary>
    private void Awake()
    {
        volumesSocketsLookup = new Dictionary<string, CustomizationVolumeSocket>();
        foreach (var volumeData in volumesSockets)
        {
            if (!volumesSocketsLookup.ContainsKey(volumeData.socket))
            {
                volumesSocketsLookup.Add(volumeData.socket, volumeData);
            }

            foreach (var volume in volumeData.volumes)
            {
                volume.log = log;
                volume.manageVisibility = false;
                volume.rendererVisible = false;
                volume.outlineVisibleIdle = true;
                volume.outlineColorIdle = socketOutlineColorIdle;
                volume.outlineColorHover = socketOutlineColorHover;
                volume.outlineColorPress = socketOutlineColorPress;
            }
        }

        volumesHardpointsLookup = new Dictionary<string, Dictionary<string, CustomizationVolumeHardpoint>>();
        foreach (var volumeData in volumesHardpoints)
        {
            if (!volumesHardpointsLookup.ContainsKey(volumeData.socket))
            {
                volumesHardpointsLookup.Add(volumeData.socket, new Dictionary<string, CustomizationVolumeHardpoint>());
            }
            volumesHardpointsLookup[volumeData.socket].Add(volumeData.hardpoint, volumeData);

            var volume = volumeData.volume;
            volume.log = log;
            volume.manageVisibility = true;
            volume.rendererVisible = false;
            volume.outlineVisibleIdle = true;
            volume.outlineColorIdle = hardpointOutlineColorIdle;
            volume.outlineColorHover = hardpointOutlineColorHover;
            volume.outlineColorPress = hardpointOutlineColorPress;
        }
    }

    /// <summary>
    /// Runs after Awake has filled the lookups. CIViewBaseCustomizationOverlays.ins must be
    /// non-null by this point for the overlay registration below.
    /// </summary>
    private void Start()
    {
        foreach (var volumeData in volumesSockets)
        {
            foreach (var volume in volumeData.volumes)
            {
                volume.callbackOnClick = new UICallback(OnSocketClick, volumeData.socket);
                // Each socket volume passes both its socket and itself, so the two-argument hover
                // overloads can track the exact volume.
                volume.callbackOnHoverStart = new UICallback(OnSocketHoverStart, volumeData.socket, volume);
                volume.callbackOnHoverEnd = new UICallback(OnSocketHoverEnd, volumeData.socket, volume);
            }
        }

        foreach (var volumeData in volumesHardpoints)
        {
            var volume = volumeData.volume;
            volume.callbackOnClick = new UICallback(OnHardpointClick, volumeData.socket, volumeData.hardpoint);
            // Hardpoint hovers receive the whole entry, giving the handlers its socket, hardpoint
            // and volume together.
            volume.callbackOnHoverStart = new UICallback(OnHardpointHoverStart, volumeData);
            volume.callbackOnHoverEnd = new UICallback(OnHardpointHoverEnd, volumeData);
            CIViewBaseCustomizationOverlays.ins.RegisterHardpointOverlay(volumeData.volume.transform, volumeData.socket, volumeData.hardpoint);
        }

        // All volumes start hidden.
        SetVolumeSocketsActive(false);
        SetVolumeHardpointsActive(false, null, false);
    }

    /// <summary>
    /// Lights are shown while either the customization root view or the units view is entered, and
    /// hidden otherwise. Null entries are skipped, and nothing happens outside play mode.
    /// </summary>
    public void RefreshLightHolders()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        var customizationEntered = CIViewBaseCustomizationRoot.ins.IsEntered();
        var unitsEntered = CIViewBaseUnits.ins.IsEntered();
        var visible = customizationEntered || unitsEntered;

        foreach (var lightObject in lightHolders)
        {
            if (lightObject != null)
            {
                lightObject.SetActive(visible);
            }
        }
    }

    /// <summary>
    /// Only plays the select sound; an empty or non-string argument plays nothing.
    /// </summary>
    public void OnSocketClick(object arg)
    {
        if (string.IsNullOrEmpty(arg as string))
        {
            return;
        }
        AudioUtility.CreateAudioEvent("ui_customize_socket_select");
    }

    /// <summary>
    /// String-only variant: it ignores unknown sockets and a socket already hovered. Otherwise it
    /// records the socket and enables the outline on all its volumes, without sound.
    /// </summary>
    public void OnSocketHoverStart(string socket)
    {
        var instance = !string.IsNullOrEmpty(socket) && volumesSocketsLookup.ContainsKey(socket) ? volumesSocketsLookup[socket] : null;
        if (instance == null || string.Equals(socket, socketHoverLast))
        {
            return;
        }
        socketHoverLast = socket;

        foreach (var volume in instance.volumes)
        {
            volume.outline.enabled = true;
        }
    }

    /// <summary>
    /// Volume-aware variant wired in Start. Example: moving the pointer from volume A to volume B
    /// of the same socket sets volumeHoverLast to B but returns at the socketHoverLast check, so
    /// the outline stays on and the sound is not replayed.
    /// </summary>
    public void OnSocketHoverStart(object arg1, object arg2)
    {
        var socket = arg1 as string;
        var volume = arg2 as CIHelperInteractionVolume;
        if (socket == null || volume == null)
        {
            return;
        }

        if (volume == volumeHoverLast)
        {
            return;
        }
        volumeHoverLast = volume;

        if (string.Equals(socket, socketHoverLast))
        {
            return;
        }

        if (!volumesSocketsLookup.ContainsKey(socket))
        {
            return;
        }

        socketHoverLast = socket;

        foreach (var otherVolume in volumesSocketsLookup[socket].volumes)
        {
            otherVolume.outline.enabled = true;
        }

        AudioUtility.CreateAudioEvent("ui_customize_socket_physical_hover");
    }

    /// <summary>
    /// Clears the outlines only when socket is the one recorded as hovered.
    /// </summary>
    public void OnSocketHoverEnd(string socket)
    {
        var instance = !string.IsNullOrEmpty(socket) && volumesSocketsLookup.ContainsKey(socket) ? volumesSocketsLookup[socket] : null;
        if (instance == null || !string.Equals(socket, socketHoverLast))
        {
            return;
        }
        socketHoverLast = null;

        foreach (var volume in instance.volumes)
        {
            volume.outline.enabled = false;
        }
    }

    /// <summary>
    /// Forgets the volume if it was the last one hovered. Then, if its socket is the hovered one,
    /// it turns off the outlines on every volume of that socket.
    /// </summary>
    private void OnSocketHoverEnd(object arg1, object arg2)
    {
        var socket = arg1 as string;
        var volume = arg2 as CIHelperInteractionVolume;
        if (socket == null || volume == null)
        {
            return;
        }

        if (volume == volumeHoverLast)
        {
            volumeHoverLast = null;
        }

        if (string.Equals(socket, socketHoverLast))
        {
            socketHoverLast = null;

            foreach (var otherVolume in volumesSocketsLookup[socket].volumes)
            {
                otherVolume.outline.enabled = false;
            }
        }
    }

    /// <summary>
    /// Static, so it reads no instance state; plays the select sound only when socket and hardpoint
    /// are both non-empty strings.
    /// </summary>
    public static void OnHardpointClick(object arg1, object arg2)
    {
        string socket = arg1 as string;
        string hardpoint = arg2 as string;
        if (string.IsNullOrEmpty(socket) || string.IsNullOrEmpty(hardpoint))
        {
            return;
        }
        AudioUtility.CreateAudioEvent("ui_customize_hardpoint_select");
    }

    /// <summary>
    /// Records the hovered socket and hardpoint and plays the hover sound, but changes no outline
    /// itself. It returns early for a repeated volume, for a hardpoint name equal to the one
    /// already hovered, or for a pair missing from the lookup.
    /// </summary>
    private void OnHardpointHoverStart(object arg)
    {
        var instance = arg as CustomizationVolumeHardpoint;
        if (instance == null)
        {
            return;
        }
        if (instance.volume == volumeHoverLast)
        {
            return;
        }
        volumeHoverLast = instance.volume;

        if (string.Equals(instance.hardpoint, hardpointHoverLast) || !volumesHardpointsLookup.ContainsKey(instance.socket))
        {
            return;
        }

        if (!volumesHardpointsLookup[instance.socket].ContainsKey(instance.hardpoint))
        {
            return;
        }

        socketHoverLast = instance.socket;
        hardpointHoverLast = instance.hardpoint;

        AudioUtility.CreateAudioEvent("ui_customize_socket_physical_hover");
    }

    /// <summary>
    /// The recorded socket and hardpoint are cleared only when both match this entry, so a late
    /// hover end from another hardpoint leaves the current one recorded.
    /// </summary>
    private void OnHardpointHoverEnd(object arg)
    {
        var instance = arg as CustomizationVolumeHardpoint;
        if (instance == null)
        {
            return;
        }

        if (instance.volume == volumeHoverLast)
        {
            volumeHoverLast = null;
        }

        if (string.Equals(instance.socket, socketHoverLast) && string.Equals(instance.hardpoint, hardpointHoverLast))
        {
            socketHoverLast = null;
            hardpointHoverLast = null;
        }
    }

    /// <summary>
    /// Turns every socket's volumes on or off together. When activating with a unit, a socket that
    /// appears as a value in the blueprint's dependencies stays off if any key mapped to it has no
    /// part in the unit.
    /// </summary>
    public void SetVolumeSocketsActive(bool active, PersistentEntity unitPersistent = null)
    {
        foreach (var pairData in volumesSockets)
        {
            var activeOverride = active;
            // if active = true and entity is not null, check if this socket has an obligatory dependency
            if (activeOverride && unitPersistent != null)
            {
                var parts = unitPersistent.dataLinkUnitBlueprint.data.dependencies;
                // For example, a dependency entry mapping key K to this socket deactivates the
                // socket when EquipmentUtility.GetPartInUnit finds nothing for K. With null
                // dependencies or no matching entry, the socket follows active.
                var partsHit = parts != null && parts.ContainsValue(pairData.socket);
                if (partsHit)
                {
                    foreach (var partPairData in parts)
                    {
                        if (string.Equals(partPairData.Value, pairData.socket))
                        {
                            // target support part found
                            var partTargetSocket = EquipmentUtility.GetPartInUnit(unitPersistent, partPairData.Key);
                            // target is missing -> deactivate the socket
                            if (partTargetSocket == null)
                            {
                                activeOverride = false;
                            }
                        }
                    }
                }
            }

            foreach (var volume in pairData.volumes)
            {
                volume.gameObject.SetActive(activeOverride);
            }
        }
    }

    /// <summary>
    /// With no targetSocket, every hardpoint volume is set to active. With a target, and only in
    /// play mode, each socket is filtered by the comparison below, and its hardpoints are shown
    /// according to their DataContainerSubsystemHardpoint isInternal flag.
    /// </summary>
    public void SetVolumeHardpointsActive(bool active, string targetSocket = null, bool showInternals = false)
    {
        if (active)
            return;
        showHardpoints = active;

        if (string.IsNullOrEmpty(targetSocket))
        {
            foreach (var volumeData in volumesHardpoints)
            {
                volumeData.volume.gameObject.SetActive(active);
            }
        }
        else if (Application.isPlaying)
        {
            foreach (var pairData in volumesHardpointsLookup)
            {
                // show is true when the result of comparing the key with targetSocket equals
                // active: active true selects only the target socket, and active false selects
                // every other socket.
                var show = string.Equals(pairData.Key, targetSocket) == active;
                var showInternals_ = showInternals;
                if (show)
                {
                    foreach (var hardpointPairData in pairData.Value)
                    {
                        var hardpointEntry = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpointPairData.Key);
                        // showInternals shows internal hardpoints only; otherwise only
                        // non-internal ones are shown. The entry is looked up by hardpoint name,
                        // and sockets that are not selected keep their current state.
                        if (showInternals_)
                        {
                            hardpointPairData.Value.volume.gameObject.SetActive(hardpointEntry.isInternal);
                        }
                        else
                        {
                            hardpointPairData.Value.volume.gameObject.SetActive(!hardpointEntry.isInternal);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Animator calls are skipped in edit mode and when no animator is assigned, so every setter
    /// below does nothing then.
    /// </summary>
    private bool IsSafeToAnimate()
    {
        return Application.isPlaying && animator != null;
    }

    public void SetStorage(bool inStorage)
    {
        if (!IsSafeToAnimate())
        {
            return;
        }
        // Entering storage also clears the customization and immediate-standing flags, leaving
        // inStorage as the only one of the three that is set.
        if (inStorage)
        {
            animator.SetBool(AnimParams.inCustomizationHash, false);
            animator.SetBool(AnimParams.immediateStandingHash, false);
        }
        animator.SetBool(AnimParams.inStorageHash, inStorage);
    }

    public void SetPosing(bool isPosed)
    {
        if (!IsSafeToAnimate())
        {
            return;
        }

        animator.SetBool(AnimParams.isPosedHash, isPosed);
    }

    public void SetPoseVirtual(int poseIndex)
    {
        if (!IsSafeToAnimate())
        {
            return;
        }
        // The integer index is written to a float parameter.
        animator.SetFloat(AnimParams.vrStateIndexHash, poseIndex);
    }

    public void SetWeaponLoadoutIndex(int weaponLoadoutIndex)
    {
        if (!IsSafeToAnimate())
        {
            return;
        }
        animator.SetInteger(AnimParams.weaponLoadoutIndexHash, weaponLoadoutIndex);
    }

    /// <summary>
    /// Resolves the unit from unitPersistentName in the shared persistent context before applying
    /// it.
    /// </summary>
    private void UpdateUnitModel()
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        var unit = persistentContext.GetEntityWithNameInternal(unitPersistentName);

        UpdateUnitModel(unit);
    }

    /// <summary>
    /// A null unit only logs and returns. Otherwise unitPersistentName is synced to the unit, so
    /// later lookups by name, such as the livery methods, reach this unit; then the visuals are
    /// applied and the pose is recomputed.
    /// </summary>
    public void UpdateUnitModel(PersistentEntity unit)
    {
        if (unit == null)
        {
            Debug.Log("Failed to find persistent unit with name " + unitPersistentName);
            return;
        }

        if (!string.Equals(unitPersistentName, unit.nameInternal.s))
        {
            unitPersistentName = unit.nameInternal.s;
        }

        visualManager.ApplyUnit(unit);
        UpdateUnitPose(unit);
    }

    public void UpdatePartModel(string socket, EquipmentEntity part, PersistentEntity unit, bool partHighlight = false, bool partAnim = false)
    {
        visualManager.UpdatePartVisual(socket, part, false, partHighlight, partAnim);

        // Only these four side sockets refresh the weapon pose; parts in any other socket update
        // visuals alone.
        if (socket == "equipment_left" || socket == "optional_left" || socket == "equipment_right" || socket == "optional_right")
        {
            UpdateUnitPose(socket, part, unit);
        }
    }

    public void UpdateSubsystemModel(string socket, string hardpoint, EquipmentEntity part, EquipmentEntity subsystem, PersistentEntity unit, bool partHighlight = false)
    {
        visualManager.UpdateSubsystemVisual(socket, hardpoint, part, subsystem, partHighlight);
    }

    /// <summary>
    /// The given part stands in for its own socket when that socket is an equipment side, and the
    /// other side is read from the unit. For an optional socket, both sides come from the unit.
    /// </summary>
    public void UpdateUnitPose(string socket, EquipmentEntity part, PersistentEntity unit)
    {
        var partRight = socket == "equipment_right" ? part : EquipmentUtility.GetPartInUnit(unit, "equipment_right");
        var partLeft = socket == "equipment_left" ? part : EquipmentUtility.GetPartInUnit(unit, "equipment_left");

        UpdateUnitPose(partLeft, partRight);
    }

    public void UpdateUnitPose(PersistentEntity unitPersistent)
    {
        var partLeft = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_left");
        var partRight = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right");

        UpdateUnitPose(partLeft, partRight);
    }

    /// <summary>
    /// Maps the two hand parts to a loadout index from their tags. A right heavyweight non-melee
    /// part overrides everything with 14. Otherwise a left part decides the group: defensive gives
    /// 5 alone, 9 with a right melee part, else 6. Melee gives 10 alone, then 12, 13 or 11 for a
    /// right ballistic, melee or other part. Any other left part gives 3 alone, then 7, 8 or 2.
    /// With only a right part the index is 7, 8 or 4, and with no parts it is 0.
    /// </summary>
    private void UpdateUnitPose(EquipmentEntity partLeft, EquipmentEntity partRight)
    {
        var hasLeft = partLeft != null;
        var hasRight = partRight != null;

        var leftShield = hasLeft && EquipmentUtility.IsPartTaggedAs(partLeft, "type_defensive");
        // Ballistic here means a right part tagged as none of lightweight, heavyweight or melee.
        var rightBallistic = partRight != null && !EquipmentUtility.IsPartTaggedAs(partRight, "type_lightweight") && !EquipmentUtility.IsPartTaggedAs(partRight, "type_heavyweight") && !EquipmentUtility.IsPartTaggedAs(partRight, "type_melee");
        var rightHeavy = partRight != null && EquipmentUtility.IsPartTaggedAs(partRight, "type_heavyweight") && !EquipmentUtility.IsPartTaggedAs(partRight, "type_melee");
        var leftMelee = hasLeft && EquipmentUtility.IsPartTaggedAs(partLeft, "type_melee");
        var rightMelee = partRight != null && EquipmentUtility.IsPartTaggedAs(partRight, "type_melee");

        var weaponLoadoutIndex = 0;

        if (rightHeavy)
        {
            weaponLoadoutIndex = 14;
        }
        else if (hasLeft)
        {
            if (leftShield)
            {
                weaponLoadoutIndex = hasRight
                    ? (rightMelee ? 9 : 6)
                    : 5;
            }
            else if (leftMelee)
            {
                weaponLoadoutIndex = hasRight
                    ? (rightBallistic ? 12 : (rightMelee ? 13 : 11))
                    : 10;
            }
            else
            {
                weaponLoadoutIndex = hasRight
                    ? (rightBallistic ? 7 : (rightMelee ? 8 : 2))
                    : 3;
            }
        }
        else if (hasRight)
        {
            weaponLoadoutIndex = rightBallistic ? 7 : (rightMelee ? 8 : 4);
        }

        // inStorage is cleared first, so it is always false once the loadout index is set here.
        SetStorage(false);
        SetWeaponLoadoutIndex(weaponLoadoutIndex);
    }

    /// <summary>
    /// Resolves the unit by unitPersistentName, which UpdateUnitModel keeps in sync. It then
    /// applies the livery to that unit and all its parts, passing liveryOverrideForUnit through.
    /// </summary>
    public void UpdateUnitLivery(PersistentEntity unit, string liveryOverrideForUnit = null)
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        var unit_ = persistentContext.GetEntityWithNameInternal(unitPersistentName);
        var parts = EquipmentUtility.GetPartsInUnit(unit_);
        visualManager.ApplyLivery(unit_, parts, liveryOverrideForUnit);
    }

    /// <summary>
    /// Same name lookup, limited to the part currently in socket.
    /// </summary>
    public void UpdatePartLivery(PersistentEntity unit, string socket, string liveryOverrideForPart = null)
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        var unit_ = persistentContext.GetEntityWithNameInternal(unitPersistentName);
        var part = EquipmentUtility.GetPartInUnit(unit_, socket);
        visualManager.ApplyLiveryToSocket(unit_, socket, part, null, liveryOverrideForPart);
    }

    /// <summary>
    /// Same name lookup, narrowed to the subsystem on hardpoint of the part in socket.
    /// </summary>
    public void UpdateSubsystemLivery(PersistentEntity unit, string socket, string hardpoint, string liveryOverrideForSubsystem = null)
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        var unit_ = persistentContext.GetEntityWithNameInternal(unitPersistentName);
        var part = EquipmentUtility.GetPartInUnit(unit_, socket);
        var subsystem = EquipmentUtility.GetSubsystemInPart(part, hardpoint);
        visualManager.ApplyMaterialToSubsystem(unit_, socket, hardpoint, part, subsystem, null, null, liveryOverrideForSubsystem);
    }

    /// <summary>
    /// Does nothing when no visual manager is assigned.
    /// </summary>
    public void ReturnAllVisuals()
    {
        if (visualManager != null)
        {
            visualManager.ClearAllVisuals();
        }
    }
}
