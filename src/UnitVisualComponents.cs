/*
 * Declares the serializable data that links unit sockets, hardpoint groups and renderers to visual
 * effects. It also declares UnitVisualUtility, which sets a unit's projection look, plays socket
 * destruction effects and finds effect transforms for parts and subsystems. Serialized fields hold
 * setup data, while fields marked NonSerialized are filled at runtime and start empty or default.
 * UnitVisualUtility works with a unit's visuals only through IUnitVisualManager. It gets the
 * manager as a parameter, or finds it by walking from an equipment entity to its persistent unit,
 * then the linked combat entity, then that entity's view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;
using RootMotion.FinalIK;

[Serializable]
public class HardpointGroupLink
{
    public List<Renderer> renderersBase = new List<Renderer>();

    public string hardpointGroupKey;
    public bool holderPerVisual = false;
    public bool visualsAffectBody = true;
    public List<Transform> visualHolders = new List<Transform>();
    [NonSerialized]
    public List<Transform> visualHoldersOverride = new List<Transform>();

    /// <summary>
    /// The root that FindBaseVisuals searches; when it is null, that method does nothing.
    /// </summary>
    [NonSerialized]
    public Transform holderForSearch;

    /// <summary>
    /// Adds each MeshRenderer found under holderForSearch to renderersBase unless it is already
    /// listed, and logs a warning for each one added. Existing entries are cast to MeshRenderer
    /// before comparing, so a renderer of another type in the list never counts as a match.
    /// </summary>
    private void FindBaseVisuals()
    {
        if (holderForSearch == null)
            return;

        MeshRenderer[] renderers = holderForSearch.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer rend in renderers)
        {
            bool alreadyThere = false;
            for (int i = 0; i < renderersBase.Count; i++)
            {
                MeshRenderer rendForComparison = renderersBase[i] as MeshRenderer;
                if (rendForComparison == rend)
                {
                    alreadyThere = true;
                    break;
                }
            }

            if (!alreadyThere)
            {
                renderersBase.Add(rend);
                Debug.LogWarning($"Added object {rend.gameObject} to base renderers");
            }
        }
    }
}

[Serializable]
public class HardpointGroupLinkMech : HardpointGroupLink
{
    public List<int> boneIndexes = new List<int>();
    public List<int> boneIndexesStandalone = new List<int>();
}

[Serializable]
public class UnitSocketVisualExtended : UnitSocketVisual
{
    public List<HardpointGroupLink> hardpointGroupLinks;
    public Transform ejectionTransform;
    public AimIK ejectionIKToDisable;
    public float ejectionForce = 10f;
    public float ejectionTorque = 10f;
    public float ejectionWeight;
    public Vector3 ejectionDirection;
    public float ejectionDrag;
    public float ejectionAngularDrag = 0.05f;

    private const string foldoutGroupEjection = "Ejection";
    private const string showIfEjection = "IsEjectionGroupVisible";
    /// <summary>
    /// True only when an ejection transform is assigned. The showIfEjection string holds exactly
    /// this property's name.
    /// </summary>
    private bool IsEjectionGroupVisible => (ejectionTransform != null);
}

[Serializable]
public class UnitSocketVisualMech : UnitSocketVisual
{
    public List<HardpointGroupLinkMech> hardpointGroupLinks;
    [NonSerialized]
    public List<MeshRenderer> holderAbsentRenderers;
    public GameObject holderAbsentIntact, holderAbsentDestroyed;
}

[Serializable]
public class UnitSocketVisual
{
    public string socketName;
    public Transform fxTransformFallback;
    public List<UnitFXElement> fxOnDestruction;
    public bool destructionShaderEffect = true;
    public float destructionShaderMultiplier = 1f;
    [NonSerialized]
    public int activationIndex = 0;
    [NonSerialized]
    public Dictionary<string, List<ItemVisual>> visuals = new Dictionary<string, List<ItemVisual>>();

    [NonSerialized]
    public List<ItemActivationLink> activationLinks = new List<ItemActivationLink>();
}

[Serializable]
public class UnitFXElement
{
    public Transform fxTransform;
    public string fxName;
    /// <summary>
    /// When true, OnSocketDestruction spawns the effect along this transform's forward direction
    /// and parents it to the transform. When false, it uses world forward and no parent.
    /// </summary>
    public bool fxParented = true;

    /// <summary>
    /// Audio plays only when this is set, the event name is not empty and the caller of
    /// OnSocketDestruction allows audio.
    /// </summary>
    public bool audioEventUsed = false;
    public string audioEventName = "explosion_part";
}

[Serializable]
public class UnitRendererSocketMapped
{
    public Renderer renderer;
    public List<UnitRendererSocketMapping> socketMappings;
}

[Serializable]
public class UnitRendererSocketMapping
{
    public string socketName;

    /// <summary>
    /// Not serialized, so it is 0 after loading until something assigns it at runtime.
    /// </summary>
    [NonSerialized]
    public int socketHashCode;

    public int targetChannel;
}

[Serializable]
public class UnitRendererOutline
{
    public Renderer renderer;
    public Knife.PostProcessing.OutlineRegister outline;
    public Material material;
}

[Serializable]
public class UnitRendererConfig
{
    public Knife.PostProcessing.OutlineRegister outline;
    public Renderer renderer;
    public List<UnitRendererSocketMapping> socketMappings;
}

public static class UnitVisualUtility
{
    /// <summary>
    /// Guards the one-time creation of the shared property block and the loading of the projection
    /// material.
    /// </summary>
    private static bool initialized = false;
    static Material projectionMaterial;
    static MaterialPropertyBlock projectionBlock;

    /// <summary>
    /// Shader property ids are looked up once in static field initializers, so later calls skip the
    /// string lookup.
    /// </summary>
    static int
        propertyID_VertexGridDensity = Shader.PropertyToID("_VertexGridDensity"),
        propertyID_Visibility = Shader.PropertyToID("_Visibility"),
        propertyID_RimColorMin = Shader.PropertyToID("_RimColorMin"),
        propertyID_RimColorMax = Shader.PropertyToID("_RimColorMax"),
        propertyID_ScanColorMin = Shader.PropertyToID("_ScanColorMin"),
        propertyID_ScanColorMax = Shader.PropertyToID("_ScanColorMax"),
        propertyID_Damage = Shader.PropertyToID("_Damage");

    private static void CheckInitialization()
    {
        if (initialized)
            return;

        // Set before the load, so a load that fails is not tried again on later calls.
        initialized = true;

        projectionBlock = new MaterialPropertyBlock();
        projectionMaterial = Resources.Load<Material>("Content/Objects/Units/Materials/UnitProjection");
    }

    /// <summary>
    /// Fills one shared property block and passes it to the manager, clearing it first so no value
    /// from a previous unit remains. Visibility is the value doubled and clamped, so it is full
    /// from 0.5 upward. Grid density goes from 0.1 to 0.6 as the value goes from 0 to 1, so a value
    /// of 0.25 gives visibility 0.5 and density 0.225. Colors blend from the faction config, which
    /// also depends on selection, toward the collision config by collisionFactor.
    /// </summary>
    public static void UpdateProjection(IUnitVisualManager uvm, float value, float collisionFactor = 0f)
    {
        CheckInitialization();

        if (uvm == null)
            return;

        var factionOriginal = uvm.GetFaction();
        var projectionConfig = PhantomBrigade.Data.UI.DataHelperUI.GetProjectionConfig(factionOriginal, uvm.IsSelected());
        var projectionConfigCollision = PhantomBrigade.Data.UI.DataHelperUI.GetProjectionConfigCollision();

        projectionBlock.Clear();
        projectionBlock.SetFloat(propertyID_Visibility, Mathf.Clamp01(value * 2f));
        projectionBlock.SetFloat(propertyID_VertexGridDensity, Mathf.Lerp(0.1f, 0.6f, Mathf.Clamp01(value)));
        projectionBlock.SetColor(propertyID_RimColorMin, Color.Lerp(projectionConfig.rimColorMin, projectionConfigCollision.rimColorMin, collisionFactor));
        projectionBlock.SetColor(propertyID_RimColorMax, Color.Lerp(projectionConfig.rimColorMax, projectionConfigCollision.rimColorMax, collisionFactor));
        projectionBlock.SetColor(propertyID_ScanColorMin, Color.Lerp(projectionConfig.scanColorMin, projectionConfigCollision.scanColorMin, collisionFactor));
        projectionBlock.SetColor(propertyID_ScanColorMax, Color.Lerp(projectionConfig.scanColorMax, projectionConfigCollision.scanColorMax, collisionFactor));
        uvm.ApplyProjectionBlock(projectionBlock);
    }

    /// <summary>
    /// Sends a destruction change of 0 for the socket to the manager, then plays each configured
    /// effect. An entry with a null transform gets a warning and is skipped, audio included. An
    /// entry with no effect name is logged but can still play audio. A null manager or an unknown
    /// socket name ends the method with no output.
    /// </summary>
    public static void OnSocketDestruction(IUnitVisualManager uvm, string socketName, bool audioUsed)
    {
        CheckInitialization();

        if (uvm == null)
            return;

        var socketLink = uvm.GetSocketLink(socketName);
        if (socketLink == null)
            return;

        uvm.OnSocketDestructionChange(socketName, 0f);

        foreach (UnitFXElement fxElement in socketLink.fxOnDestruction)
        {
            if (fxElement.fxTransform == null)
            {
                Debug.LogWarning("One of the FX entries for destruction of socket " + socketName + " has null transform");
                continue;
            }

            if (!string.IsNullOrEmpty(fxElement.fxName))
            {
                Vector3 posFX = fxElement.fxTransform.position;
                Vector3 dirFX = fxElement.fxParented ? fxElement.fxTransform.forward : Vector3.forward;
                Transform parentFX = fxElement.fxParented ? fxElement.fxTransform : null;
                PhantomBrigade.Data.AssetPoolUtility.ActivateInstance(fxElement.fxName, posFX, dirFX, parentFX);
            }
            else
            {
                Debug.Log("One of the FX entries for destruction of socket " + socketName + " has no prefab name");
            }

            if (audioUsed && fxElement.audioEventUsed && !string.IsNullOrEmpty(fxElement.audioEventName))
            {
                Transform tf = fxElement.fxTransform;
                Vector3 pos = tf.position;
                PhantomBrigade.AudioUtility.CreateAudioEvent(fxElement.audioEventName, pos);
            }
        }
    }

    /// <summary>
    /// Walks from the part to its parent persistent unit, then the linked combat entity, its view's
    /// visual manager, and finally the FX transform for the part's socket. If any step is missing,
    /// it returns false with result null.
    /// </summary>
    public static bool TryGetPartTransform(this EquipmentEntity part, out Transform result)
    {
        result = null;
        if (part == null || !part.isPart || !part.hasPartParentUnit)
            return false;

        var unitEntityParent = PhantomBrigade.IDUtility.GetPersistentEntity(part.partParentUnit.persistentID);
        if (unitEntityParent == null)
            return false;

        var combatEntityParent = PhantomBrigade.IDUtility.GetLinkedCombatEntity(unitEntityParent);
        if (combatEntityParent == null || !combatEntityParent.hasCombatView)
            return false;

        var uvmParent = combatEntityParent.combatView.view.visualManager;
        if (uvmParent == null)
            return false;

        var targetTf = uvmParent.GetFXTransform(part.partParentUnit.socket);
        if (targetTf == null)
            return false;

        result = targetTf;
        return true;
    }

    /// <summary>
    /// Follows the same walk as TryGetPartTransform, with one extra step from the subsystem to its
    /// parent part. When hardpointUsed is true, the lookup also passes the subsystem's hardpoint;
    /// otherwise it passes null.
    /// </summary>
    public static bool TryGetSubsystemTransform(this EquipmentEntity subsystem, bool hardpointUsed, out Transform result)
    {
        result = null;
        if (subsystem == null || !subsystem.isSubsystem || !subsystem.hasSubsystemParentPart)
            return false;

        var part = PhantomBrigade.IDUtility.GetEquipmentEntity(subsystem.subsystemParentPart.equipmentID);
        if (part == null || !part.hasPartParentUnit)
            return false;

        var unit = PhantomBrigade.IDUtility.GetPersistentEntity(part.partParentUnit.persistentID);
        if (unit == null)
            return false;

        var combatEntityParent = PhantomBrigade.IDUtility.GetLinkedCombatEntity(unit);
        if (combatEntityParent == null || !combatEntityParent.hasCombatView)
            return false;

        var uvmParent = combatEntityParent.combatView.view.visualManager;
        if (uvmParent == null)
            return false;

        var targetTf = uvmParent.GetFXTransform(part.partParentUnit.socket, hardpointUsed ? subsystem.subsystemParentPart.hardpoint : null);
        if (targetTf == null)
            return false;

        result = targetTf;
        return true;
    }
}
