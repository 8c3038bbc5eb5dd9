/*
 * Builds and maintains the rendered look of one unit prefab. It spawns item visual prefabs for
 * each part's subsystems into socket and hardpoint-group holders, pushes damage, destruction, heat
 * and livery values to renderers through one shared MaterialPropertyBlock, and drives recoil,
 * joints, cycle contacts and leg stepping. CheckInitialization builds the socket, hardpoint-group
 * and joint lookups once; ApplyUnit then runs UpdateAllPartVisuals, ApplyProjectionMaterial,
 * ApplyLivery and RefreshRecordedBones in that order. Per-socket integrity, destruction progress,
 * hidden state and part IDs live in dictionaries that RefreshPropertyBlock and
 * ApplyMaterialToSubsystem both read. In projection mode the VFX, lights, outlines and livery are
 * skipped, and renderers get a projection material instead.
 */
using System;
using System.Collections.Generic;
using Knife.PostProcessing;
using PhantomBrigade;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using UnityEngine;

/// <summary>
/// Entry points such as ApplyUnit and OnIntegrityChange call CheckInitialization themselves, so
/// callers that reach this component before Awake still find the lookups built.
/// </summary>
public class UnitVisualManagerSimple : MonoBehaviour, IUnitVisualManager
{
    #region Initialization
    /// <summary>
    /// Shader property names are converted to integer IDs once per type, so the per-renderer
    /// updates below pass ints instead of strings. The two packed vectors carry four channels each,
    /// which RefreshPropertyBlock fills per renderer.
    /// </summary>
    static int propertyID_IntegrityPacked = Shader.PropertyToID("_IntegrityPacked");
    static int propertyID_DestructionPacked = Shader.PropertyToID("_DestructionPacked");
    /// <summary>
    /// Receives the socket's destructionShaderMultiplier in RefreshPropertyBlock, unless the item
    /// visual has shaderDestructionLimitLocked set.
    /// </summary>
    static int propertyID_DestructionLimit = Shader.PropertyToID("_DestructionLimit");

    /// <summary>
    /// ApplyMaterialToSubsystem sets the override mode to 1 and the index to 0. This matches the
    /// array values below, because this class writes only element 0 of each array.
    /// </summary>
    public static int propertyID_ArrayOverrideMode = Shader.PropertyToID("_ArrayOverrideMode");
    public static int propertyID_ArrayOverrideIndex = Shader.PropertyToID("_ArrayOverrideIndex");
    /// <summary>
    /// Each of these array properties is backed by a list of UnitHelper.locationShaderArraySize
    /// vectors. SetArrayElementsFromLivery and SetArrayElementsFromDamage overwrite only element 0.
    /// </summary>
    static int propertyID_ArrayForColorPrimary = Shader.PropertyToID("_ArrayForColorPrimary");
    static int propertyID_ArrayForColorSecondary = Shader.PropertyToID("_ArrayForColorSecondary");
    static int propertyID_ArrayForColorTertiary = Shader.PropertyToID("_ArrayForColorTertiary");
    static int propertyID_ArrayForSmoothnessPrimary = Shader.PropertyToID("_ArrayForSmoothnessPrimary");
    static int propertyID_ArrayForSmoothnessSecondary = Shader.PropertyToID("_ArrayForSmoothnessSecondary");
    static int propertyID_ArrayForSmoothnessTertiary = Shader.PropertyToID("_ArrayForSmoothnessTertiary");
    static int propertyID_ArrayForMetalness = Shader.PropertyToID("_ArrayForMetalness");
    static int propertyID_ArrayForDamage = Shader.PropertyToID("_ArrayForDamage");

    static int propertyID_PaintTex = Shader.PropertyToID("_PaintTex");
    static int propertyID_OverheatColor = Shader.PropertyToID("_OverheatColor");

    public static int propertyID_HSBOffsetsPrimary = Shader.PropertyToID("_HSBOffsetsPrimary");
    public static int propertyID_HSBOffsetsSecondary = Shader.PropertyToID("_HSBOffsetsSecondary");
    public static int propertyID_MaterialPrimary = Shader.PropertyToID("_MaterialDataPrimary");
    public static int propertyID_MaterialSecondary = Shader.PropertyToID("_MaterialDataSecondary");

    public bool fullDestructionAllowed = true;
    /// <summary>
    /// OnUnitDestruction reads this transform's position without a null check, for both the FX and
    /// the audio event. VisualizeElement may move it onto an impact collider override.
    /// </summary>
    public Transform fxTransformDestruction;
    /// <summary>
    /// An item visual with a non-empty fxDestructionOverride replaces this name. When several
    /// visuals carry one, the one processed last wins.
    /// </summary>
    public string fxNameDestruction;

    /// <summary>
    /// GetFXTransform starts a 0 to 1 tween lasting recoilDuration seconds. AnimateRecoil passes
    /// each tween value through recoilAnimationCurve when recoilCurveUsed is true, and the curve
    /// must then be assigned.
    /// </summary>
    public bool recoilCurveUsed = true;
    public AnimationCurve recoilAnimationCurve;
    public float recoilDuration = 1f;

    /// <summary>
    /// Scales the first component of the damage vector: (1 - damageVisual) * damageCeiling. With
    /// integrity 0.5 and a damage weight of 1, that is 0.5 * 0.69 = 0.345.
    /// </summary>
    public float damageCeiling = 0.69f;
    /// <summary>
    /// For a hidden socket this replaces the destruction value in the damage vector, and the alpha
    /// influence is forced to 1.
    /// </summary>
    public float hiddenSocketDamageCritical = 1f;

    /// <summary>
    /// Per-socket state keyed by socket name. A socket with no integrity entry counts as 1.
    /// Destruction progress holds only values above 0; OnSocketDestructionChange removes the entry
    /// at 0. partIDs maps a socket to the ID of the part last applied there, or to invalidID for an
    /// empty socket.
    /// </summary>
    string unitFaction = string.Empty;
    Dictionary<string, float> socketsIntegrities = new Dictionary<string, float>();
    Dictionary<string, float> socketsDestructionProgress = new Dictionary<string, float>();
    HashSet<string> socketsHidden = new HashSet<string>();
    Dictionary<string, int> partIDs = new Dictionary<string, int>();

    /// <summary>
    /// When true, CheckInitialization disables VFX and lights. Livery, outlines, effects and heat
    /// updates return early, and ApplyProjectionMaterial swaps in the projection materials.
    /// </summary>
    public bool projectionMode;
    public bool debugMaterials;
    /// <summary>
    /// logUpdate turns on warnings in OnSocketVisibility and ApplyMaterialToSubsystem.
    /// debugMaterials turns on per-renderer logs in RefreshPropertyBlock.
    /// </summary>
    public bool logUpdate;
    
    // Prefab components and references
    public UnitVFXManagerBase vfx;
    /// <summary>
    /// vfx and lightManager are dereferenced without null checks in CheckInitialization, so the
    /// prefab must assign both.
    /// </summary>
    public UnitLightManager lightManager;
    public AnimationClip landingTrajectoryClip;
    public AnimationClip airliftTrajectoryClip;
    /// <summary>
    /// The sampling root and joint are shared: GetLandingDependencies and GetAirliftDependencies
    /// differ only in the clip they return.
    /// </summary>
    public GameObject landingSamplingRoot;
    public Transform landingSamplingJoint;
    /// <summary>
    /// Parent for visuals whose prefab sets instantiateAtRoot, or whose hardpoint sets
    /// forceVisualRoot. It is used instead of the hardpoint group holders.
    /// </summary>
    public Transform visualHolderRoot;
    /// <summary>
    /// Replaced by the center of mass of the last spawned visual that has one. ClearVisual resets
    /// it to null when such a visual is removed, and GetCenterPosition then returns zero.
    /// </summary>
    public Transform centerOfMass;
    [Space(8f)]
    public List<UnitSocketVisualExtended> socketVisuals;
    /// <summary>
    /// Copied into jointsLookup. Null entries, null transforms and empty keys are skipped, and for
    /// a repeated key the first entry wins.
    /// </summary>
    public List<ItemVisualJoint> joints;
    /// <summary>
    /// Rebuilt in place by RefreshRecordedBones. GetRecordedBones returns this same list, so
    /// holders of the reference see each rebuild.
    /// </summary>
    public List<Transform> recordedBones;

    const string foldoutGroupDestructionFX = "Destruction FX";
    const string foldoutGroupRecoil = "Recoil";
    const string foldoutGroupLookups = "Lookups";
    const string foldoutGroupLegs = "Legs";

    // Mode flags
    bool unitPainted;
    bool unitSelected;

    // Varied internal data
    Dictionary<string, UnitSocketVisualExtended> socketVisualsLookup = null;
    Dictionary<string, UnitSocketVisual> socketVisualsLookupShareable = null;
    /// <summary>
    /// Maps socket name, then hardpoint group key, to the link holding that group's visual holders
    /// and base renderers. Most socket operations check this map before acting.
    /// </summary>
    Dictionary<string, Dictionary<string, HardpointGroupLink>> hardpointGroupLinks = null;
    Dictionary<string, Transform> jointsLookup = null;
    /// <summary>
    /// Registries filled by VisualizeElement and pruned by ClearVisual. SetJoint*,
    /// SetAnimationParameters, OnTimeChange and RefreshRecordedBones iterate over them.
    /// </summary>
    List<ItemVisual> visualsWithJoints = null;
    List<ItemVisual> visualsWithAnimators = null;
    List<ItemVisualCycleLink> visualsWithCycles = null;
    [NonSerialized] public List<ItemVisualLegGroup> visualLegGroups = null;
    /// <summary>
    /// Static, so the Resources loads happen once for all instances. A material that fails to load
    /// leaves its key absent, and ApplyProjectionMaterial then changes nothing for that type.
    /// </summary>
    static Dictionary<ProjectionMaterialType, Material> projectionMaterials;
    /// <summary>
    /// One block is shared by every instance. Each writer calls Clear before filling it, so values
    /// meant for one renderer do not carry over to the next.
    /// </summary>
    static MaterialPropertyBlock mpb;

    /// <summary>
    /// Set at the start of CheckInitialization, so each later call returns at once.
    /// </summary>
    bool initialized;

    /// <summary>
    /// Backing lists for the shader arrays, allocated to full length in CheckInitialization.
    /// SetVectorArray is given the whole list each time.
    /// </summary>
    List<Vector4> propertyValue_ArrayForColorPrimary;
    List<Vector4> propertyValue_ArrayForColorSecondary;
    List<Vector4> propertyValue_ArrayForColorTertiary;
    List<Vector4> propertyValue_ArrayForSmoothnessPrimary;
    List<Vector4> propertyValue_ArrayForSmoothnessSecondary;
    List<Vector4> propertyValue_ArrayForSmoothnessTertiary;
    List<Vector4> propertyValue_ArrayForMetalness;
    List<Vector4> propertyValue_ArrayForDamage;

    /// <summary>
    /// Derived from the livery colours through RGBToHSV in ApplyMaterialToSubsystem, and applied
    /// only to visuals with the Explosion shader type.
    /// </summary>
    Vector4 propertyValue_HSBOffsetsPrimary;
    Vector4 propertyValue_HSBOffsetsSecondary;
    Vector4 propertyValue_MaterialPrimary;
    Vector4 propertyValue_MaterialSecondary;
    Texture propertyValue_PaintTex;
    /// <summary>
    /// Starts black in CheckInitialization and is replaced by OnHeatChange. Every property block
    /// written here includes it.
    /// </summary>
    Color propertyValue_OverheatColor;

    /// <summary>
    /// ApplyProjectionMaterial picks Normal for non-composite units, CompositeRoot for composite
    /// roots and CompositeChild for other composite units.
    /// </summary>
    public enum ProjectionMaterialType
    {
        Normal = 0,
        CompositeChild = 1,
        CompositeRoot = 2
    }

    void Awake()
    {
        CheckInitialization();
    }

    /// <summary>
    /// Idempotent: only the first call does any work, whether it comes from Awake, ApplyUnit or a
    /// late OnIntegrityChange.
    /// </summary>
    void CheckInitialization()
    {
        if (initialized)
            return;
        
        initialized = true;

        // Load materials for unit projection mode
        if (projectionMaterials == null)
        {
            // The dictionary is filled only on the first initialization of any instance, because
            // the static field is non-null afterwards.
            projectionMaterials = new Dictionary<ProjectionMaterialType, Material>();

            Material materialUnitSimple = Resources.Load<Material>("Content/Objects/Units/Materials/UnitProjection");
            if (materialUnitSimple != null)
            {
                projectionMaterials.Add(ProjectionMaterialType.Normal, materialUnitSimple);
            }

            Material materialUnitSimpleComposite = Resources.Load<Material>("Content/Objects/Units/Materials/UnitProjectionComposite");
            if (materialUnitSimpleComposite != null)
            {
                projectionMaterials.Add(ProjectionMaterialType.CompositeChild, materialUnitSimpleComposite);
            }

            Material materialUnitSimpleCompositeRoot = Resources.Load<Material>("Content/Objects/Units/Materials/UnitProjectionCompositeRoot");
            if (materialUnitSimpleCompositeRoot != null)
            {
                projectionMaterials.Add(ProjectionMaterialType.CompositeRoot, materialUnitSimpleCompositeRoot);
            }
        }

        // Prepare socket visuals lookup
        socketVisualsLookup = new Dictionary<string, UnitSocketVisualExtended>();
        socketVisualsLookupShareable = new Dictionary<string, UnitSocketVisual>();
        // Socket names must be unique across socketVisuals, because Dictionary.Add throws on a
        // repeated key.
        for (int s = 0; s < socketVisuals.Count; s++)
        {
            UnitSocketVisualExtended visual = socketVisuals[s];
            socketVisualsLookup.Add(visual.socketName, visual);
            socketVisualsLookupShareable.Add(visual.socketName, visual);
        }

        // GetComponentsInChildren without the includeInactive flag collects only active renderers.
        // ApplyUnit clears this list later, and ApplyProjectionMaterial replaces it.
        projectionRenderers = new List<Renderer>(gameObject.GetComponentsInChildren<Renderer>());

        // Setup materials on the rendered parts based on whether the unit is a real mech or a view projection
        mpb = new MaterialPropertyBlock();

        // Initialize special effect arrays
        propertyValue_OverheatColor = Color.black;

        // All eight lists get the same length, so element indices line up across the colour,
        // smoothness, metalness and damage arrays.
        int arraySize = UnitHelper.locationShaderArraySize;
        propertyValue_ArrayForColorPrimary = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForColorSecondary = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForColorTertiary = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForSmoothnessPrimary = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForSmoothnessSecondary = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForSmoothnessTertiary = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForMetalness = new List<Vector4>(new Vector4[arraySize]);
        propertyValue_ArrayForDamage = new List<Vector4>(new Vector4[arraySize]);

        for (int i = 0; i < arraySize; i++)
        {
            // The default damage vector has only its last component, the alpha influence, at 1.
            // SetArrayElementsFromDamage overwrites element 0 before any block uses it.
            propertyValue_ArrayForDamage[i] = new Vector4(0f, 0f, 0f, 1f);
        }

        hardpointGroupLinks = new Dictionary<string, Dictionary<string, HardpointGroupLink>>();

        for (int s = 0; s < socketVisuals.Count; s++)
        {
            UnitSocketVisualExtended visual = socketVisuals[s];

            // A repeated socket name keeps the first socket's group map and logs a warning.
            if (hardpointGroupLinks.ContainsKey(visual.socketName))
            {
                Debug.LogWarning("Duplicate socket key " + visual.socketName + " on unit prefab " + gameObject.name);
                continue;
            }

            Dictionary<string, HardpointGroupLink> links = new Dictionary<string, HardpointGroupLink>();
            hardpointGroupLinks.Add(visual.socketName, links);

            for (int l = 0; l < visual.hardpointGroupLinks.Count; l++)
            {
                HardpointGroupLink link = visual.hardpointGroupLinks[l];
                string link_k = link.hardpointGroupKey;
                // A repeated hardpoint group key inside one socket keeps the first link and logs a
                // warning.
                if (links.ContainsKey(link_k))
                {
                    Debug.LogWarning($"Duplicate hardpoint group key {link_k} detected in socket {visual.socketName}, entry {l}");
                    continue;
                }

                links.Add(link_k, link);
            }
        }

        visualsWithAnimators = new List<ItemVisual>();
        visualsWithJoints = new List<ItemVisual>();
        visualsWithCycles = new List<ItemVisualCycleLink>();
        visualLegGroups = new List<ItemVisualLegGroup>();

        jointsLookup = new Dictionary<string, Transform>();
        if (joints != null)
        {
            foreach (ItemVisualJoint jointData in joints)
            {
                if (jointData == null || jointData.transform == null || String.IsNullOrEmpty(jointData.key) || jointsLookup.ContainsKey(jointData.key))
                    continue;

                jointsLookup.Add(jointData.key, jointData.transform);
            }
        }

        // For most objects, use these:
        if (!projectionMode)
        {
            vfx.enabled = true;
            lightManager.enabled = true;
            vfx.Initialize();
            lightManager.Initialize();
        }
        else
        {
            vfx.enabled = false;
            lightManager.SetVisible(false);
            lightManager.enabled = false;
        }
    }

    /// <summary>
    /// Progress is clamped to 0..1, so 1.3 is stored as 1, while -0.2 becomes 0 and removes the
    /// entry. The stored integrity, or 1 if there is none, is then passed to OnIntegrityChange,
    /// which repaints the property blocks and reapplies the livery damage values.
    /// </summary>
    public void OnSocketDestructionChange(string socketName, float progress)
    {
        progress = Mathf.Clamp01(progress);
        if (progress > 0f)
        {
            socketsDestructionProgress[socketName] = progress;
        }
        else
        {
            if (socketsDestructionProgress.ContainsKey(socketName))
                socketsDestructionProgress.Remove(socketName);
        }

        float newIntegrity = socketsIntegrities.ContainsKey(socketName) ? socketsIntegrities[socketName] : 1f;
        OnIntegrityChange(socketName, newIntegrity);
    }

    public Dictionary<string, UnitSocketVisual> GetSocketLinks()
    {
        return socketVisualsLookupShareable;
    }

    /// <summary>
    /// Returns null before initialization or for an unknown socket.
    /// </summary>
    public UnitSocketVisual GetSocketLink(string socket)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
            return null;

        return socketVisualsLookup[socket];
    }

    /// <summary>
    /// Besides returning the FX anchor, each call advances the socket's activation round robin and
    /// restarts recoil on the chosen link. Calling it only for a lookup still has these effects.
    /// With three links, the index runs 0, 1, 2, then 3 is out of range and resets to 0. With no
    /// links, or a link without a visualTransform, the socket's fallback transform is returned.
    /// </summary>
    public Transform GetFXTransform(string socket, string hardpoint)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
            return null;

        UnitSocketVisualExtended socketData = socketVisualsLookup[socket];
        if (socketData == null)
            return null;

        Transform output = socketData.fxTransformFallback;

        // Loop over links that have independently animatable visual holders and recoil holders; reset index if it goes out of range
        if (socketData.activationLinks != null && socketData.activationLinks.Count > 0)
        {
            if (!UtilityMath.IsValidIndex(socketData.activationIndex, socketData.activationLinks))
                socketData.activationIndex = 0;

            ItemActivationLink link = socketData.activationLinks[socketData.activationIndex];

            socketData.activationIndex++;

            if (link.visualTransform != null)
                output = link.visualTransform;

            if (link.recoilTransform != null)
            {
                // Cancelling first stops a tween still running on this recoil transform from
                // competing with the new one.
                LeanTween.cancelIfTweening(link.recoilTransform.gameObject);
                LTDescr tween = LeanTween.value(link.recoilTransform.gameObject, 0f, 1f, recoilDuration);
                tween.setEase(LeanTweenType.easeOutCirc);
                // The link is passed as the callback argument, and AnimateRecoil casts it back.
                tween.setOnUpdate(AnimateRecoil, link);
            }
        }

        return output;
    }

    /// <summary>
    /// Moves and returns the socket's single fallback transform, so each call repositions the same
    /// object. With root true, the offset is applied in world space relative to the unit root. A
    /// root at (10,0,0) turned 90 degrees about Y with position (0,0,1) gives (11,0,0). With root
    /// false, the values are set relative to the transform's own parent.
    /// </summary>
    public Transform GetFXTransformCustom(string socket, Vector3 position, Vector3 rotation, bool root)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
            return null;

        UnitSocketVisualExtended socketData = socketVisualsLookup[socket];
        if (socketData == null)
            return null;

        Transform output = socketData.fxTransformFallback;
        if (output == null)
            return null;

        if (root)
        {
            Transform root_ = transform;
            Vector3 root_p = root_.position;
            Quaternion root_q = root_.rotation;

            output.position = root_p + root_q * position;
            output.rotation = root_q * Quaternion.Euler(rotation);
        }
        else
        {
            output.localPosition = position;
            output.localRotation = Quaternion.Euler(rotation);
        }

        return output;
    }

    /// <summary>
    /// value is the eased 0..1 tween progress. It is optionally reshaped by the curve, then used to
    /// interpolate the recoil transform's local position between the link's from and to points.
    /// </summary>
    void AnimateRecoil(float value, object arg)
    {
        ItemActivationLink link = arg as ItemActivationLink;
        if (link == null || link.recoilTransform == null)
            return;

        float valueClamped = recoilCurveUsed ? recoilAnimationCurve.Evaluate(value) : value;
        Vector3 animationPosition = Vector3.Lerp(link.recoilPositionFrom, link.recoilPositionTo, valueClamped);
        link.recoilTransform.localPosition = animationPosition;
    }

    public void OnUnitElimination()
    {
    }

    /// <summary>
    /// Runs its effects once per component: destroyedLast blocks repeat calls, and setting it makes
    /// RefreshLightVisibility turn the lights off.
    /// </summary>
    public void OnUnitDestruction()
    {
        if (destroyedLast)
            return;
        destroyedLast = true;
        
        RefreshLightVisibility();

        // Special effects
        if (!String.IsNullOrEmpty(fxNameDestruction))
        {
            // The FX is spawned at the destruction transform, facing the unit's forward direction
            // and parented to the unit.
            PhantomBrigade.Data.AssetPoolUtility.ActivateInstance(fxNameDestruction, fxTransformDestruction.position, transform.forward, transform);
        }
        else
        {
            Debug.Log("Main destruction event on this unit has not FX name", gameObject);
        }

        // The audio event plays even when no FX name is set.
        PhantomBrigade.AudioUtility.CreateAudioEvent("tank_destruction_full", fxTransformDestruction.position);

        // Turn off any smoke holders and trails within the unit, along with windup for missiles
        SetEffectsActive(false, false);
    }

    /// <summary>
    /// Unlike the destruction and ejection flags, the crash flag can return to false, which lets
    /// the lights come back on.
    /// </summary>
    public void OnUnitCrash(bool crashing)
    {
        crashLast = crashing;

        RefreshLightVisibility();
    }

    public void OnPilotEscape()
    {
        ejectedLast = true;

        RefreshLightVisibility();
    }

    public UnitLightManager GetLightManager()
    {
        return lightManager;
    }

    public UnitVFXManagerBase GetVFXManager()
    {
        return vfx;
    }

    public void GetLandingDependencies(out AnimationClip clip, out GameObject root, out Transform joint)
    {
        clip = landingTrajectoryClip;
        root = landingSamplingRoot;
        joint = landingSamplingJoint;
    }

    public void GetAirliftDependencies(out AnimationClip clip, out GameObject root, out Transform joint)
    {
        clip = airliftTrajectoryClip;
        root = landingSamplingRoot;
        joint = landingSamplingJoint;
    }

    /// <summary>
    /// Can run before Awake, in which case it initializes late with a warning. After storing the
    /// integrity, RefreshPropertyBlock repaints every socket. If partIDs has an entry for this
    /// socket, every subsystem of that part also gets its livery block rebuilt, so the damage array
    /// matches the new integrity.
    /// </summary>
    public void OnIntegrityChange(string socketName, float integrity)
    {
        if (!initialized)
        {
            Debug.LogWarning("Late initialization of view " + gameObject.name + "!");
            CheckInitialization();
        }

        socketsIntegrities[socketName] = integrity;
        RefreshPropertyBlock();

        EquipmentEntity part = partIDs.ContainsKey(socketName) ? IDUtility.GetEquipmentEntity(partIDs[socketName]) : null;
        if (part == null)
            return;

        foreach (EquipmentEntity subsystem in EquipmentUtility.GetSubsystemsInPart(part))
        {
            string hardpoint = subsystem.subsystemParentPart.hardpoint;
            ApplyMaterialToSubsystem(socketName, hardpoint, part, subsystem);
        }
    }

    /// <summary>
    /// The parameter hides the static field: the caller's block is set on every projection renderer
    /// and replaces any block they held.
    /// </summary>
    public void ApplyProjectionBlock(MaterialPropertyBlock mpb)
    {
        if (projectionRenderers == null || mpb == null)
            return;

        for (int r = 0; r < projectionRenderers.Count; r++)
        {
            Renderer renderer = projectionRenderers[r];
            if (renderer != null)
                renderer.SetPropertyBlock(mpb);
        }
    }

    /// <summary>
    /// Walks every socket's visuals and writes integrity, destruction, the destruction limit and
    /// heat colour to each renderer. Integrity defaults to 1. Destruction is used only when the
    /// socket has destructionShaderEffect and a progress entry; otherwise it is 0.
    /// </summary>
    void RefreshPropertyBlock()
    {
        // Careful attention needs to be taken to updating visuals from multiple sockets - calling this with just SetFloat calls can cause other rendering problems (rainbow marble effect)
        foreach (KeyValuePair<string, UnitSocketVisualExtended> socketPair in socketVisualsLookup)
        {
            UnitSocketVisualExtended socketVisual = socketPair.Value;
            bool destructionAllowed = socketVisual.destructionShaderEffect;

            string name = socketVisual.socketName;
            float integrity = socketsIntegrities.ContainsKey(name) ? socketsIntegrities[name] : 1f;
            float destruction = destructionAllowed && socketsDestructionProgress.ContainsKey(name) ? socketsDestructionProgress[name] : 0f;

            foreach (KeyValuePair<string, List<ItemVisual>> visualsPair in socketVisual.visuals)
            {
                foreach (ItemVisual visual in visualsPair.Value)
                {
                    if (visual == null) continue;

                    // Renderers with no socket mapping carry only this socket's values in the x
                    // component, with the other channels set to full integrity.
                    if (visual.renderersSocketMapped == null || visual.renderersSocketMapped.Count == 0)
                    {
                        Vector4 integrityVector = new Vector4(integrity, 1f, 1f, 1f);
                        Vector4 destructionVector = new Vector4(destruction, 0f, 0f, 0f);

                        foreach (MeshRenderer renderer in visual.renderers)
                        {
                            // Reading the renderer's current block after Clear keeps values set
                            // elsewhere, such as the livery arrays, and overwrites only the
                            // properties set below.
                            mpb.Clear();
                            renderer.GetPropertyBlock(mpb);
                            mpb.SetVector(propertyID_IntegrityPacked, integrityVector);
                            mpb.SetVector(propertyID_DestructionPacked, destructionVector);
                            if (!visual.shaderDestructionLimitLocked)
                                mpb.SetFloat(propertyID_DestructionLimit, socketVisual.destructionShaderMultiplier);
                            mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);
                            renderer.SetPropertyBlock(mpb);
                        }

                        if (debugMaterials)
                        {
                            Debug.Log($"Visual {visual.name} MPB update (simple) | Renderers: {visual.renderers.Count} | Socket: {name} | Integrity: {integrity} | Destruction: {destruction}");
                        }
                    }
                    else
                    {
                        foreach (UnitRendererSocketMapped rendererSocketMapped in visual.renderersSocketMapped)
                        {
                            if (rendererSocketMapped == null || rendererSocketMapped.renderer == null)
                                continue;

                            // Get initial values from the default integrity and destruction values of the current socket
                            float i0 = 1f;
                            float i1 = 1f;
                            float i2 = 1f;
                            float i3 = 1f;

                            float d0 = 0f;
                            float d1 = 0f;
                            float d2 = 0f;
                            float d3 = 0f;

                            // A mapping to another socket looks up that socket's values, but the
                            // destruction gate still uses the owning socket's
                            // destructionShaderEffect. A later mapping to the same channel
                            // overwrites an earlier one, and channels outside 0..3 are ignored.
                            // For example, with arm_l at 0.4 on channel 0 and torso unrecorded on
                            // channel 1, i_packed becomes (0.4, 1, 1, 1).
                            foreach (UnitRendererSocketMapping mapping in rendererSocketMapped.socketMappings)
                            {
                                float i = integrity;
                                float d = destruction;
                                if (mapping.socketName != name)
                                {
                                    i = socketsIntegrities.ContainsKey(mapping.socketName) ? socketsIntegrities[mapping.socketName] : 1f;
                                    d = destructionAllowed && socketsDestructionProgress.ContainsKey(mapping.socketName) ? socketsDestructionProgress[mapping.socketName] : 0f;
                                }

                                if (mapping.targetChannel == 0) { i0 = i; d0 = d; }
                                else if (mapping.targetChannel == 1) { i1 = i; d1 = d; }
                                else if (mapping.targetChannel == 2) { i2 = i; d2 = d; }
                                else if (mapping.targetChannel == 3) { i3 = i; d3 = d; }
                            }

                            Vector4 i_packed = new Vector4(i0, i1, i2, i3);
                            Vector4 d_packed = new Vector4(d0, d1, d2, d3);

                            if (debugMaterials)
                            {
                                Debug.Log($"Visual {visual.name} MPB update (socket mapped) | Renderer {rendererSocketMapped.renderer.gameObject.name} | " +
                                    $"Packed integrity: {i_packed} | Packed destruction: {d_packed}");
                            }

                            mpb.Clear();
                            rendererSocketMapped.renderer.GetPropertyBlock(mpb);
                            mpb.SetVector(propertyID_IntegrityPacked, i_packed);
                            mpb.SetVector(propertyID_DestructionPacked, d_packed);
                            if (!visual.shaderDestructionLimitLocked)
                                mpb.SetFloat(propertyID_DestructionLimit, socketVisual.destructionShaderMultiplier);
                            mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);
                            rendererSocketMapped.renderer.SetPropertyBlock(mpb);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the GameObjects of spawned item visuals only, changing just those whose activeSelf
    /// differs. Base hull renderers are left alone.
    /// </summary>
    public void SetVisible(bool visible)
    {
        visibleLast = visible;

        RefreshLightVisibility();

        foreach (KeyValuePair<string, UnitSocketVisualExtended> socketPair in socketVisualsLookup)
        {
            foreach (KeyValuePair<string, List<ItemVisual>> hardpointPair in socketPair.Value.visuals)
            {
                foreach (ItemVisual visual in hardpointPair.Value)
                {
                    if (visual == null) continue;

                    if (visual.gameObject.activeSelf != visible)
                        visual.gameObject.SetActive(visible);
                }
            }
        }
    }

    /// <summary>
    /// The lights stay on only while the unit is visible and has not crashed, ejected its pilot or
    /// been destroyed. visibleLast starts false, so the lights stay off until SetVisible(true) is
    /// called.
    /// </summary>
    private bool visibleLast;
    private bool crashLast;
    private bool destroyedLast;
    private bool ejectedLast;
    void RefreshLightVisibility()
    {
        if (lightManager != null)
        {
            bool visible = visibleLast && !crashLast && !ejectedLast && !destroyedLast;
            lightManager.SetVisible(visible);
        }
    }

    /// <summary>
    /// Projection views have no outline registers (VisualizeElement skips them), so the outline
    /// refresh runs only for real units.
    /// </summary>
    public void SetPainted(bool painted)
    {
        unitPainted = painted;

        if (!projectionMode)
        {
            // No need to refresh the material, given that is the same for the selected and normal look of the unit, it's gonna get another outline right away in a moment
            UpdateOutline();
        }
    }

    public void SetSelected(bool selected)
    {
        unitSelected = selected;

        if (!projectionMode)
        {
            // No need to refresh the material, given that is the same for the selected and normal look of the unit, it's gonna get another outline right away in a moment
            UpdateOutline();
        }
    }

    public bool IsSelected()
    {
        return unitSelected;
    }

    public void SetFaction(string faction)
    {
        unitFaction = faction;
    }

    public string GetFaction()
    {
        return unitFaction;
    }

    public bool IsInProjectionMode()
    {
        return projectionMode;
    }

    /// <summary>
    /// When enabled, the selected colour takes priority over the painted colour. Only RGB is
    /// replaced; each register keeps its current alpha, which SetEffectsActive controls. When
    /// disabled, registers are turned off and their colour is left as it was.
    /// </summary>
    public void UpdateOutline()
    {
        bool outlineEnabled = unitSelected || unitPainted;

        Color outlineColor = default;
        if (outlineEnabled)
        {
            outlineColor = unitSelected ? DataHelperUI.GetColor("unitView_OutlineSelected") : DataHelperUI.GetColor("unitView_OutlinePainted");
        }

        foreach (KeyValuePair<string, UnitSocketVisualExtended> socketPair in socketVisualsLookup)
        {
            foreach (KeyValuePair<string, List<ItemVisual>> hardpointPair in socketPair.Value.visuals)
            {
                foreach (ItemVisual visual in hardpointPair.Value)
                {
                    if (visual == null || visual.renderersOutlined == null || visual.renderersOutlined.Count == 0)
                        continue;

                    foreach (UnitRendererOutline rendererAndMaterial in visual.renderersOutlined)
                    {
                        OutlineRegister outlineRegister = rendererAndMaterial.outline;
                        if (outlineRegister == null)
                            continue;

                        outlineRegister.enabled = outlineEnabled;

                        if (outlineEnabled)
                        {
                            Color value = outlineRegister.OutlineTint;
                            outlineRegister.SetColor(new Color(outlineColor.r, outlineColor.g, outlineColor.b, value.a));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Falls back to the unit root when no destruction transform is assigned.
    /// </summary>
    public Vector3 GetCorePosition()
    {
        return fxTransformDestruction != null ? fxTransformDestruction.position : transform.position;
    }

    public Vector3 GetThrusterPosition()
    {
        return transform.position;
    }

    public void IgniteWeaponLight(Transform firingTransform, string socketName, Color color, float intensity, float durationBuildup, float durationStable, float durationFade, float positionOffset)
    {
        if (lightManager == null)
            return;

        lightManager.OnWeaponLight(firingTransform, socketName, color, intensity, durationBuildup, durationStable, durationFade, positionOffset);
    }
    #endregion

    #region Live Updates
    private Vector3 velocityLast = Vector3.zero;

    /// <summary>
    /// Ejection transforms that have been detached from the hierarchy are not destroyed with the
    /// unit, so they are destroyed here. Those still parented go down with the unit object.
    /// </summary>
    void OnDestroy()
    {
        foreach (UnitSocketVisualExtended visual in socketVisuals)
        {
            if (visual.ejectionTransform != null && visual.ejectionTransform.parent == null)
            {
                Destroy(visual.ejectionTransform.gameObject);
            }
        }
    }

    private float parallelTiltDampingVelocity = 0f;

    /// <summary>
    /// State for composite leg stepping, kept across calls. legIndexStartedLast stops the same leg
    /// from being granted a step twice in a row. The collections are reused each call instead of
    /// being allocated per frame.
    /// </summary>
    int legIndexStartedLast = -1;
    List<int> legIndexesStepping = new List<int>();
    HashSet<int> legIndexesBlocked = new HashSet<int>();
    List<LegInfo> legIndexesEligibleSorted = new List<LegInfo>();
    struct LegInfo
    {
        public int index;
        public float distanceSqr;
    }

    /// <summary>
    /// Set through ApplyCompositeLegs. While it is set, RefreshRecordedBones records its legs
    /// instead of the per-visual leg groups.
    /// </summary>
    ItemVisualLegGroup visualLegGroupComposite;
    bool legDebug;

    /// <summary>
    /// Projection views ignore heat. Otherwise the new colour is stored and pushed to all renderers
    /// through RefreshPropertyBlock.
    /// </summary>
    public void OnHeatChange(Color heatColor)
    {
        if (projectionMode) return;
        
        propertyValue_OverheatColor = heatColor;
        RefreshPropertyBlock();
    }

    /// <summary>
    /// Turns effect holders, trail emission and particle systems on or off for every spawned
    /// visual, and sets outline alpha to 1 or 0 to match. Trails are erased only when deactivating
    /// with clear set to true.
    /// </summary>
    public void SetEffectsActive(bool active, bool clear)
    {
        if (projectionMode)
            return;

        foreach (UnitSocketVisualExtended socketData in socketVisuals)
        {
            if (socketData.visuals == null)
                continue;

            foreach (KeyValuePair<string, List<ItemVisual>> visuals in socketData.visuals)
            {
                List<ItemVisual> visualList = visuals.Value;
                if (visualList == null)
                    continue;

                foreach (ItemVisual visual in visualList)
                {
                    if (visual.effectHolders != null)
                    {
                        foreach (GameObject holder in visual.effectHolders)
                        {
                            if (holder != null)
                                holder.SetActive(active);
                        }
                    }

                    if (visual.effectTrails != null)
                    {
                        foreach (Ara.AraTrail trail in visual.effectTrails)
                        {
                            if (trail != null)
                            {
                                trail.emit = active;
                                if (!active & clear)
                                    trail.Clear();
                            }
                        }
                    }

                    if (visual.effectSystems != null)
                    {
                        foreach (ParticleSystem system in visual.effectSystems)
                        {
                            if (system != null)
                                UtilityParticles.SetSystemPlaying(system, active, true, clear);
                        }
                    }

                    if (visual.renderersOutlined != null)
                    {
                        float alpha = active ? 1f : 0f;

                        foreach (UnitRendererOutline outline in visual.renderersOutlined)
                        {
                            if (outline == null || outline.outline == null)
                                continue;

                            outline.outline.SetAlpha(alpha);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns at once when the socket is already in the requested state. Otherwise the hidden set
    /// is updated, which ApplyMaterialToSubsystem reads for the hidden flag. The socket must exist
    /// in hardpointGroupLinks, because the indexer below throws for an unknown key. Base renderers
    /// are toggled through Renderer.enabled, while holders are toggled through SetActive.
    /// </summary>
    public void OnSocketVisibility(string socketName, bool visible)
    {
        bool socketVisible = !socketsHidden.Contains(socketName);

        if (logUpdate)
        {
            Debug.LogWarning($"Attempting to change socket visibility {socketName} | Current visibility: {socketVisible} | Desired visibility: {visible}");
        }

        if (socketVisible == visible) return;

        if (visible)
        {
            socketsHidden.Remove(socketName);
        }
        else
        {
            socketsHidden.Add(socketName);
        }

        foreach (KeyValuePair<string, HardpointGroupLink> link in hardpointGroupLinks[socketName])
        {
            HardpointGroupLink link_v = link.Value;

            foreach (Renderer renderer in link_v.renderersBase)
            {
                renderer.enabled = visible;
            }

            foreach (Transform holder in link_v.visualHolders)
            {
                if (holder != null)
                    holder.gameObject.SetActive(visible);
            }
        }
    }

    /// <summary>
    /// Returns the center of mass in the unit root's local space, or zero when no visual supplied
    /// one.
    /// </summary>
    public Vector3 GetCenterPosition()
    {
        if (centerOfMass == null)
            return Vector3.zero;

        return transform.InverseTransformPoint(centerOfMass.position);
    }

    /// <summary>
    /// Writes the same tilt and movement values to every registered animator.
    /// </summary>
    public void SetAnimationParameters(float parallelTilt, float lateralTilt, float movement)
    {
        if (visualsWithAnimators == null || visualsWithAnimators.Count == 0)
            return;

        foreach (ItemVisual v in visualsWithAnimators)
        {
            Animator a = v.animator;

            a.SetFloat(PhantomBrigade.Combat.AnimParamsHashed.tankBlendTiltParallel, parallelTilt);
            a.SetFloat(PhantomBrigade.Combat.AnimParamsHashed.tankBlendTiltLateral, lateralTilt);
            a.SetFloat(PhantomBrigade.Combat.AnimParamsHashed.tankBlendMovement, movement);
        }
    }

    /// <summary>
    /// A key can match a joint on this view and joints on several item visuals; every match
    /// receives the position.
    /// </summary>
    public void SetJointPosition(string key, Vector3 position)
    {
        if (String.IsNullOrEmpty(key))
            return;

        if (jointsLookup != null && jointsLookup.ContainsKey(key))
        {
            jointsLookup[key].localPosition = position;
        }

        if (visualsWithJoints != null)
        {
            foreach (ItemVisual v in visualsWithJoints)
            {
                if (v.jointsLookup != null && v.jointsLookup.ContainsKey(key))
                {
                    v.jointsLookup[key].localPosition = position;
                }
            }
        }
    }

    /// <summary>
    /// rotationLocal selects between setting local rotation and world rotation on each matching
    /// joint.
    /// </summary>
    public void SetJointRotation(string key, Quaternion rotation, bool rotationLocal = true)
    {
        if (String.IsNullOrEmpty(key))
            return;

        if (jointsLookup != null && jointsLookup.TryGetValue(key, out Transform joint_c))
        {
            if (rotationLocal)
                joint_c.localRotation = rotation;
            else
                joint_c.rotation = rotation;
        }

        if (visualsWithJoints != null)
        {
            foreach (ItemVisual v in visualsWithJoints)
            {
                if (v.jointsLookup != null && v.jointsLookup.TryGetValue(key, out Transform joint_i))
                {
                    if (rotationLocal)
                        joint_i.localRotation = rotation;
                    else
                        joint_i.rotation = rotation;
                }
            }
        }
    }

    /// <summary>
    /// Position is always set in local space, while rotationLocal decides which space the rotation
    /// uses.
    /// </summary>
    public void SetJointTransform(string key, Vector3 position, Quaternion rotation, bool rotationLocal = true)
    {
        if (String.IsNullOrEmpty(key))
            return;

        // Check joints directly on this view
        if (jointsLookup != null && jointsLookup.ContainsKey(key))
        {
            Transform joint = jointsLookup[key];
            joint.localPosition = position;
            if (rotationLocal)
                joint.localRotation = rotation;
            else
                joint.rotation = rotation;
        }

        // Check joints on item visuals
        if (visualsWithJoints != null)
        {
            foreach (ItemVisual v in visualsWithJoints)
            {
                if (v.jointsLookup != null && v.jointsLookup.ContainsKey(key))
                {
                    Transform joint = v.jointsLookup[key];
                    joint.localPosition = position;
                    if (rotationLocal)
                        joint.localRotation = rotation;
                    else
                        joint.rotation = rotation;
                }
            }
        }
    }

    /// <summary>
    /// Cached by ApplyUnit. VisualizeElement uses them to find the combat view and to tag legs, and
    /// OnTimeChange uses them to read velocity and composite state.
    /// </summary>
    int unitPersistentID = IDUtility.invalidID;
    int unitCombatID = IDUtility.invalidID;

    List<UnityEngine.Renderer> projectionRenderers = new List<UnityEngine.Renderer>();
    /// <summary>
    /// Scratch map rebuilt by UpdateAllPartVisuals. Two parts reporting the same socket make Add
    /// throw.
    /// </summary>
    Dictionary<string, EquipmentEntity> partsToApplyPerSocket = new Dictionary<string, EquipmentEntity>();
    /// <summary>
    /// Scratch buffer: children are collected first and reparented afterwards, because moving a
    /// child changes the indices that GetChild reads.
    /// </summary>
    List<Transform> transformsToReparent = new List<Transform>();

    /// <summary>
    /// Acts only on persistent units tagged as units that have a blueprint link. A composite unit
    /// counts as a root when it has the root component, carries the untargetable tag, or has the
    /// comp_shield role. Spawning visuals must come before ApplyProjectionMaterial so the new
    /// renderers get the projection material. Bones are recorded last, after all joints and legs
    /// exist.
    /// </summary>
    public void ApplyUnit(PersistentEntity unitPersistent)
    {
        if (unitPersistent == null || !unitPersistent.isUnitTag || !unitPersistent.hasDataLinkUnitBlueprint)
            return;

        CheckInitialization();

        CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);

        unitPersistentID = unitPersistent.id.id;
        unitCombatID = unitCombat != null ? unitCombat.id.id : IDUtility.invalidID;

        bool isComposite = unitCombat != null && unitCombat.hasUnitCompositeLink;
        bool isCompositeRoot = isComposite && (unitCombat.hasUnitCompositeRoot || ScenarioUtility.IsUnitTagged(unitCombat, "flag_untargetable") || (unitPersistent.hasUnitIdentification && unitPersistent.unitIdentification.role == "comp_shield"));

        DataContainerUnitBlueprint unitBlueprint = unitPersistent.dataLinkUnitBlueprint.data;
        HashSet<EquipmentEntity> partSet = EquipmentUtility.GetPartsInUnit(unitPersistent);

        // Clearing drops renderers from an earlier assembly so they are not tinted again.
        projectionRenderers.Clear();

        UpdateAllPartVisuals(unitBlueprint, partSet);

        ApplyProjectionMaterial(isComposite, isCompositeRoot);
        ApplyLivery(partSet);
        RefreshRecordedBones();
    }

    /// <summary>
    /// Blueprint sockets, not parts, drive the loop. A part whose socket is not in the blueprint is
    /// skipped, a blueprint socket missing from the prefab is skipped with a warning, and a socket
    /// with no part is cleared and hidden. partIDs is cleared first so stale sockets drop out.
    /// </summary>
    public void UpdateAllPartVisuals(DataContainerUnitBlueprint blueprint, HashSet<EquipmentEntity> parts)
    {
        if (blueprint == null || blueprint.sockets == null || parts == null)
        {
            Debug.LogWarning("Failed to update all part visuals on unit view " + gameObject.name + " due to null or empty unit blueprint");
            return;
        }

        partIDs.Clear();
        partsToApplyPerSocket.Clear();
        foreach (EquipmentEntity part in parts)
        {
            if (!part.hasPartParentUnit)
            {
                Debug.LogWarning("Part " + IDUtility.ToLog(part) + " has no parent unit component, can't be used to update unit visual as socket is unknown | " + gameObject.name);
                continue;
            }

            string socketKey = part.partParentUnit.socket;
            partsToApplyPerSocket.Add(socketKey, part);
        }

        foreach (KeyValuePair<string, DataBlockUnitBlueprintSocket> socketPair in blueprint.sockets)
        {
            string socketKey = socketPair.Key;
            if (!hardpointGroupLinks.ContainsKey(socketKey))
            {
                Debug.LogWarning("Failed to find the socket " + socketKey + " in the unit visual instance link collection | " + gameObject.name);
                continue;
            }

            if (partsToApplyPerSocket.ContainsKey(socketKey))
            {
                UpdatePartVisual(socketKey, partsToApplyPerSocket[socketKey], true);
            }
            else
            {
                ClearSubsystemVisuals(socketKey, null);
                OnSocketVisibility(socketKey, false);
            }
        }
    }

    /// <summary>
    /// Records the part ID for OnIntegrityChange, or invalidID when part is null. A missing part or
    /// a part without subsystems clears and hides the socket. Otherwise the integrity defaults to 1
    /// without a normalized value, the socket is shown, and each subsystem is spawned at its own
    /// hardpoint.
    /// </summary>
    public void UpdatePartVisual(string socket, EquipmentEntity part, bool updatePreview = true)
    {
        HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(part);
        int partID = part != null ? part.id.id : IDUtility.invalidID;

        if (!partIDs.ContainsKey(socket))
        {
            partIDs.Add(socket, partID);
        }
        else
        {
            partIDs[socket] = partID;
        }

        // Hide socket visuals if part is incomplete
        if (part == null || subsystems.Count == 0)
        {
            ClearSubsystemVisuals(socket);
            OnSocketVisibility(socket, false);
            return;
        }

        // Update integrity
        float integrity = part.hasIntegrityNormalized ? part.integrityNormalized.f : 1f;
        socketsIntegrities[socket] = integrity;

        // Show socket with part in it
        OnSocketVisibility(socket, true);

        foreach (EquipmentEntity subsystem in subsystems)
        {
            string hardpoint = subsystem.subsystemParentPart.hardpoint;
            UpdateSubsystemVisual(socket, hardpoint, part, subsystem);
        }
    }

    /// <summary>
    /// With a hardpoint, destroys only that hardpoint's visuals and removes its key. With none,
    /// destroys every visual in the socket, empties the activation links used by GetFXTransform,
    /// reactivates base renderer objects that includesBase visuals had switched off, and clears the
    /// holders' children.
    /// </summary>
    void ClearSubsystemVisuals(string socket, string hardpoint = null)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
            return;

        UnitSocketVisualExtended socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null || socketVisual.visuals == null)
            return;

        if (!String.IsNullOrEmpty(hardpoint))
        {
            // Reset visuals of the specific hardpoint
            if (!socketVisual.visuals.ContainsKey(hardpoint))
                return;

            List<ItemVisual> list = socketVisual.visuals[hardpoint];
            foreach (ItemVisual visual in list)
            {
                ClearVisual(visual);
            }
            socketVisual.visuals.Remove(hardpoint);
        }
        else
        {
            // Reset visuals of all hardpoints in the current socket
            foreach (KeyValuePair<string, List<ItemVisual>> hardpointPair in socketVisual.visuals)
            {
                List<ItemVisual> list = hardpointPair.Value;
                foreach (ItemVisual visual in list)
                {
                    ClearVisual(visual);
                }
            }
            socketVisual.visuals.Clear();

            if (socketVisual.activationLinks != null)
                socketVisual.activationLinks.Clear();

            foreach (HardpointGroupLink link in socketVisual.hardpointGroupLinks)
            {
                foreach (Renderer r in link.renderersBase)
                {
                    if (r.gameObject.activeSelf != true)
                        r.gameObject.SetActive(true);
                }

                foreach (Transform holder in link.visualHolders)
                {
                    UtilityGameObjects.ClearChildren(holder, false);
                }
            }
        }
    }

    /// <summary>
    /// Holder overrides are undone before destruction, so children moved into this visual's
    /// override holders go back to the default holders instead of being destroyed with it. The
    /// visual is then removed from every registry, including leg groups it owns. Unity defers the
    /// GameObject destruction until the end of the frame.
    /// </summary>
    void ClearVisual(ItemVisual visual)
    {
        if (visual == null)
            return;

        if (visual.holderOverrides != null)
        {
            CheckAndClearHolderOverrides(visual);
        }

        if (visualsWithJoints.Contains(visual))
            visualsWithJoints.Remove(visual);
        if (visualsWithAnimators.Contains(visual))
            visualsWithAnimators.Remove(visual);
        if (visualsWithCycles.Count > 0)
        {
            for (int c = visualsWithCycles.Count - 1; c >= 0; c--)
            {
                if (visualsWithCycles[c].visual == visual)
                    visualsWithCycles.RemoveAt(c);
            }
        }
        if (visualLegGroups.Count > 0)
        {
            for (int l = visualLegGroups.Count - 1; l >= 0; l--)
            {
                if (visualLegGroups[l].parent == visual)
                    visualLegGroups.RemoveAt(l);
            }
        }

        if (visual.centerOfMass != null)
            centerOfMass = null;

        Destroy(visual.gameObject);
    }

    /// <summary>
    /// The reverse of RegisterHolderOverrides. It clears the link's override list, then moves each
    /// override holder's children back to the default holder at the same index with zeroed local
    /// transforms. Children move only when both holder lists have the same count.
    /// </summary>
    void CheckAndClearHolderOverrides(ItemVisual visual)
    {
        foreach (ItemVisualHolderOverride ov in visual.holderOverrides)
        {
            List<Transform> visualHolders = ov.visualHolders;
            if (visualHolders == null || visualHolders.Count == 0)
                continue;

            string socket = ov.socket;
            string group = ov.hardpointGroup;

            if (socket == null || group == null)
                continue;

            if (!hardpointGroupLinks.ContainsKey(socket))
                continue;

            Dictionary<string, HardpointGroupLink> socketGroups = hardpointGroupLinks[socket];
            if (socketGroups == null || !socketGroups.ContainsKey(group))
                continue;

            HardpointGroupLink link = socketGroups[group];
            if (link == null)
                continue;

            link.visualHoldersOverride = null;

            List<Transform> holders = link.visualHolders;
            if (holders == null || holders.Count == 0 || visualHolders.Count != holders.Count)
                continue;

            for (int hi = 0; hi < visualHolders.Count; hi++)
            {
                Transform h_default = holders[hi];
                Transform h_override = visualHolders[hi];

                if (h_default == null || h_override == null)
                    continue;

                int childrenCount = h_override.childCount;
                if (childrenCount == 0)
                    continue;

                transformsToReparent.Clear();
                for (int c = 0; c < childrenCount; c++)
                {
                    Transform child = h_override.GetChild(c);
                    transformsToReparent.Add(child);
                }

                for (int c = 0; c < childrenCount; c++)
                {
                    Transform child = transformsToReparent[c];
                    child.parent = h_default;
                    UtilityTransform.SetLocalTransformationToZero(child);
                }
            }
        }
    }

    /// <summary>
    /// Recording the override list makes later VisualizeElement calls for this group spawn into
    /// this visual's holders. Existing children move from each default holder to the override
    /// holder at the same index. The override is recorded even when the counts differ, but children
    /// move only when the counts match.
    /// </summary>
    void RegisterHolderOverrides(ItemVisual visual)
    {
        foreach (ItemVisualHolderOverride ov in visual.holderOverrides)
        {
            List<Transform> visualHolders = ov.visualHolders;
            if (visualHolders == null || visualHolders.Count == 0)
                continue;

            string socket = ov.socket;
            string group = ov.hardpointGroup;

            if (socket == null || group == null)
                continue;

            if (!hardpointGroupLinks.ContainsKey(socket))
                continue;

            Dictionary<string, HardpointGroupLink> socketGroups = hardpointGroupLinks[socket];
            if (socketGroups == null || !socketGroups.ContainsKey(group))
                continue;

            HardpointGroupLink link = socketGroups[group];
            if (link == null)
                continue;

            link.visualHoldersOverride = visualHolders;

            List<Transform> holders = link.visualHolders;
            if (holders == null || holders.Count == 0 || visualHolders.Count != holders.Count)
                continue;

            for (int hi = 0; hi < holders.Count; hi++)
            {
                Transform h_default = holders[hi];
                Transform h_override = visualHolders[hi];

                if (h_default == null || h_override == null)
                    continue;

                int childrenCount = h_default.childCount;
                if (childrenCount == 0)
                    continue;

                transformsToReparent.Clear();

                for (int c = 0; c < childrenCount; c++)
                {
                    Transform child = h_default.GetChild(c);
                    transformsToReparent.Add(child);
                }

                for (int c = 0; c < childrenCount; c++)
                {
                    Transform child = transformsToReparent[c];
                    child.parent = h_override;
                    UtilityTransform.SetLocalTransformationToZero(child);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the visuals of one hardpoint. The hardpoint data must name a visual group that
    /// exists in this socket's group map; otherwise the method returns without touching the
    /// hardpoint. Old visuals are destroyed first. A null subsystem leaves an empty list. Processed
    /// visuals use their list index to pick a holder, while attachments always use index 0 and
    /// carry their own position, rotation, scale, centring and activation settings.
    /// </summary>
    public void UpdateSubsystemVisual(string socket, string hardpoint, EquipmentEntity part, EquipmentEntity subsystem)
    {
        if (String.IsNullOrEmpty(socket) || String.IsNullOrEmpty(hardpoint))
            return;

        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
            return;

        UnitSocketVisualExtended socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null)
            return;

        if (!hardpointGroupLinks.ContainsKey(socket))
        {
            Debug.LogWarning("Failed to find the socket " + socket + " in the mech visual instance link collection");
            return;
        }

        DataContainerSubsystemHardpoint hardpointInfo = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpoint);
        if (hardpointInfo == null) {
            Debug.LogWarning("Failed to find hardpoint info " + hardpoint);
            return;
        }
        
        string hardpointGroup = hardpointInfo.visualGroup;
        if (String.IsNullOrEmpty(hardpointGroup)) return;

        Dictionary<string, HardpointGroupLink> socketDictionary = hardpointGroupLinks[socket];
        if (!socketDictionary.ContainsKey(hardpointGroup)) return;

        HardpointGroupLink hardpointGroupLink = socketDictionary[hardpointGroup];

        ClearSubsystemVisuals(socket, hardpoint);

        // ClearSubsystemVisuals removed the hardpoint key, so a fresh list is normally added here.
        if (!socketVisual.visuals.ContainsKey(hardpoint))
        {
            socketVisual.visuals.Add(hardpoint, new List<ItemVisual>());
        }

        List<ItemVisual> visualsList = socketVisual.visuals[hardpoint];
        visualsList.Clear();

        if (subsystem == null)
            return;

        DataContainerSubsystem subsystemInfo = subsystem.dataLinkSubsystem.data;

        List<string> visualsProcessed = subsystemInfo.visualsProcessed;
        bool visualsPresent = visualsProcessed != null && visualsProcessed.Count > 0;

        Dictionary<string, DataBlockSubsystemAttachment> attachmentsProcessed = subsystemInfo.attachmentsProcessed;
        bool attachmentsPresent = attachmentsProcessed != null && attachmentsProcessed.Count > 0;

        if (!visualsPresent && !attachmentsPresent)
            return;

        if (visualsPresent)
        {
            for (int v = 0; v < visualsProcessed.Count; v++)
            {
                string visualName = visualsProcessed[v];
                VisualizeElement(visualName, subsystemInfo.key, socket, hardpointInfo, hardpointGroupLink, v, Vector3.zero, Vector3.zero, Vector3.one, visualsList, socketVisual.activationLinks, centered: false, activated: true, part, subsystem);
            }
        }

        if (attachmentsPresent)
        {
            foreach (KeyValuePair<string, DataBlockSubsystemAttachment> attachmentPair in attachmentsProcessed)
            {
                DataBlockSubsystemAttachment attachment = attachmentPair.Value;
                if (attachment == null) continue;

                string visualName = attachment.key;
                VisualizeElement(visualName, subsystemInfo.key, socket, hardpointInfo, hardpointGroupLink, 0, attachment.position, attachment.rotation, attachment.scale, visualsList, socketVisual.activationLinks, attachment.centered, attachment.activated, part, subsystem);
            }
        }
    }

    /// <summary>
    /// Spawns one item visual and wires it into this view. The holder is the visual root when the
    /// prefab or hardpoint demands it. Otherwise it comes from the override holders if any, else
    /// the default holders, at visualIndex when holderPerVisual is set and at 0 otherwise. With
    /// holderPerVisual and two holders, visualIndex 2 is out of range, so it logs a warning and
    /// spawns nothing.
    /// </summary>
    void VisualizeElement(string visualName, string subsystemKey, string socket, DataContainerSubsystemHardpoint hardpointInfo, HardpointGroupLink hardpointGroupLink, int visualIndex, Vector3 position, Vector3 rotation, Vector3 scale, List<ItemVisual> visualsList, List<ItemActivationLink> activationLinks, bool centered, bool activated, EquipmentEntity part, EquipmentEntity subsystem)
    {
        if (String.IsNullOrEmpty(visualName) || hardpointInfo == null || hardpointGroupLink == null || visualsList == null)
            return;

        ItemVisual visualReference = ItemHelper.GetVisual(visualName);
        if (visualReference == null)
        {
            Debug.LogWarning($"Subsystem {subsystemKey} failed to fetch visual prefab {visualIndex} named {visualName}");
            return;
        }

        bool instantiateAtRoot = visualReference.instantiateAtRoot;
        Transform holderInstantiatedIn = visualHolderRoot;

        if (!instantiateAtRoot && !hardpointInfo.forceVisualRoot)
        {
            List<Transform> holderList = hardpointGroupLink.visualHoldersOverride != null && hardpointGroupLink.visualHoldersOverride.Count > 0 ? hardpointGroupLink.visualHoldersOverride : hardpointGroupLink.visualHolders;
                
            if (holderList == null || holderList.Count == 0)
            {
                // Internal hardpoints may have no holders, so no warning is logged for them.
                if (!hardpointInfo.isInternal)
                {
                    Debug.LogWarning("Failed to get holders (null or empty collection) for subsystem " + subsystemKey + " meant for hardpoint " + socket + "/" + hardpointInfo.key + " in the unit visual instance " + transform.parent.name);
                }
                return;
            }

            int holderIndex = hardpointGroupLink.holderPerVisual ? visualIndex : 0;

            if (!UtilityMath.IsValidIndex(holderIndex, holderList))
            {
                Debug.LogWarning($"Subsystem {subsystemKey} can't be visualized in hardpoint {hardpointInfo.key} | Used index: {holderIndex} | Holder count: {holderList.Count} | Holder per visual: {hardpointGroupLink.holderPerVisual}");
                return;
            }

            holderInstantiatedIn = holderList[holderIndex];
        }

        if (holderInstantiatedIn == null)
        {
            Debug.LogWarning($"Subsystem {subsystemKey} could not add a visual {visualIndex} to hardpoint {hardpointInfo.key} due to holder being null (visual uses root: {visualReference.instantiateAtRoot})");
            return;
        }

        // Instantiate the actual visual and get visual script from instance

        ItemVisual visual = Instantiate(visualReference.gameObject).GetComponent<ItemVisual>();
        if (visual == null)
        {
            Debug.LogWarning("Subsystem " + subsystemKey + " failed to instantiate visual prefab named " + visualName);
            return;
        }

        // The instance initializes its own lists before any of them are read below.
        visual.CheckInitialization();
        // The visual joins the hardpoint list at once, so a later ClearSubsystemVisuals can find
        // and destroy it.
        visualsList.Add(visual);
                
        // Setup position, rotation and scale

        Transform visualTransform = visual.transform;

        Quaternion rotationQuaternion = Quaternion.Euler(rotation);

        // centering offset
        if (centered && visual.renderers != null && visual.renderers.Count > 0)
        {
            Bounds bounds = visual.GetRendererBounds();
            Vector3 pivotOffset = new Vector3(
                bounds.center.x * scale.x,
                bounds.center.y * scale.y,
                bounds.center.z * scale.z);
            position -= (rotationQuaternion * pivotOffset);
        }

        // Reuses the prefab's name, dropping the suffix Unity adds to instantiated clones.
        visualTransform.name = visualReference.transform.name;
        visualTransform.parent = holderInstantiatedIn;
        // A visual with customTransform adds its own offset and rotation before the requested
        // ones.
        visualTransform.localPosition = (visual.customTransform ? visual.customPosition : Vector3.zero) + position;
        visualTransform.localRotation = (visual.customTransform ? Quaternion.Euler(visual.customRotation) : Quaternion.identity) * Quaternion.Euler(rotation);
        visualTransform.localScale = scale;
        // A visual can move the light manager's head holder to its own headlight point.
        if (visual.headlightOverrideTransform != null && lightManager != null && lightManager.headHolder != null)
        {
            lightManager.headHolder.transform.position = visual.headlightOverrideTransform.position;
        }

        if (visual.holderOverrides != null)
        {
            RegisterHolderOverrides(visual);
        }

        if (visual.centerOfMass != null)
            centerOfMass = visual.centerOfMass;

        // We only require joints based on the item visual array, they apply to all socket visuals as well as root ones
        if (visual.joints != null && visual.joints.Count > 0)
        {
             visualsWithJoints.Add(visual);
        }

        if (visual.animator != null)
        {
            visualsWithAnimators.Add(visual);
        }

        // The first contact point is recorded in world space, so OnTimeChange measures travel from
        // the spawn pose.
        if (visual.cycle != null && visual.cycle.root != null && visual.cycle.clip != null)
        {
            visualsWithCycles.Add(new ItemVisualCycleLink()
            {
                positionContactLast = visualTransform.TransformPoint(visual.cycle.positionContact),
                visual = visual
            });
        }

        // Grab leg groups from the visual and apply standing position to all legs in them
        if (visual.legGroups != null && visual.legGroups.Count > 0)
        {
            foreach (ItemVisualLegGroup legGroup in visual.legGroups)
            {
                if (legGroup == null || legGroup.legs == null || legGroup.legs.Count == 0)
                    continue;

                legGroup.parent = visual;

                visualLegGroups.Add(legGroup);
                foreach (ItemVisualLeg visualLeg in legGroup.legs)
                {
                    visualLeg.unitCombatID = unitCombatID;
                    visualLeg.partID = part != null ? part.id.id : IDUtility.invalidID;
                    visualLeg.ResetToRest();
                }
            }
        }

        // Listed outline pairs without a register get one, set up with the renderer and the pair's
        // override material.
        if (visual.renderersOutlined != null && !projectionMode)
        {
            foreach (UnitRendererOutline pair in visual.renderersOutlined)
            {
                if (pair.renderer == null)
                    continue;

                if (pair.outline == null)
                {
                    pair.outline = pair.renderer.gameObject.AddComponent<OutlineRegister>();
                    OutlineData data = pair.outline.GetDataSafely();
                    data.renderer = pair.renderer;
                    data.overrideMaterial = pair.material;
                }
            }
        }
            
        // Setup socket mapping for damage visualisation
        if (visual.renderersSocketMapped != null)
        {
            foreach (UnitRendererSocketMapped r in visual.renderersSocketMapped)
            {
                if (r == null || r.socketMappings == null)
                    continue;

                foreach (UnitRendererSocketMapping sm in r.socketMappings)
                {
                    sm.socketHashCode = sm.socketName.GetHashCode();
                }

                r.renderer.gameObject.layer = LayerMask.NameToLayer("Units");
            }
        }

        if (visual.renderers != null)
        {
            // Input refs for damage structure and standard materials, will grab them later if they aren't here; for now finalize the right layer
            foreach (MeshRenderer meshRenderer in visual.renderers)
            {
                if (meshRenderer == null)
                    continue;

                meshRenderer.gameObject.layer = LayerMask.NameToLayer("Units");
            }
                
            // Set up an outline register on outlined renderers that don't have one yet
            // Don't do it in projection mode
            if (!projectionMode)
            {
                foreach (MeshRenderer meshRenderer in visual.renderers)
                {
                    if (meshRenderer == null || meshRenderer.sharedMaterial == null)
                        continue;

                    string shaderName = meshRenderer.sharedMaterial.shader.name;
                    if (IsMaterialOutlined(shaderName) && !meshRenderer.gameObject.TryGetComponent<OutlineRegister>(out _))
                    {
                        var outline = meshRenderer.gameObject.AddComponent<OutlineRegister>();
                        var record = new UnitRendererOutline()
                        {
                            renderer = meshRenderer,
                            material = meshRenderer.sharedMaterial,
                            outline = outline
                        };
                        visual.renderersOutlined.Add(record);
                    }
                }
            }
        }

        // When the group's visuals affect the body, the base renderer at the same index is
        // switched off if this visual already includes it. A full socket clear switches it back
        // on.
        if (hardpointGroupLink.visualsAffectBody && UtilityMath.IsValidIndex(visualIndex, hardpointGroupLink.renderersBase))
        {
            Renderer rendererBase = hardpointGroupLink.renderersBase[visualIndex];
            if (visual.includesBase)
            {
                rendererBase.gameObject.SetActive(false);
            }
        }

        // Set up destruction FX specifically for the main hull of the unit, based only on the core part in its assembly right now

        if (!String.IsNullOrEmpty(visual.fxDestructionOverride))
        {
            fxNameDestruction = visual.fxDestructionOverride;
        }
            
        // Projection views simply delete the override collider. For real units, its size and
        // transform are copied onto the combat view's impact collider, the destruction FX point
        // and the entity's local center point are moved to it, and it is then deleted. Without a
        // combat view the override collider stays.
        if (visual.colliderImpactOverride != null)
        {
            CombatEntity combat = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(unitPersistentID));              
            if (projectionMode)
            {
                DestroyImmediate(visual.colliderImpactOverride.gameObject);
            }
            else
            {
                CombatView view = combat != null && combat.hasCombatView ? combat.combatView.view : null;
                if (view != null)
                {
                    Transform impactColliderTransform = view.colliderImpact.transform;
                    Transform impactColliderTransformSource = visual.colliderImpactOverride.transform;

                    view.colliderImpact.size = visual.colliderImpactOverride.size;
                    impactColliderTransform.position = impactColliderTransformSource.position;
                    impactColliderTransform.rotation = impactColliderTransformSource.rotation;
                    impactColliderTransform.localScale = impactColliderTransformSource.localScale;

                    if (fxTransformDestruction != null)
                    {
                        fxTransformDestruction.position = impactColliderTransformSource.position;
                    }

                    // The center point is stored in the combat view's local space.
                    Vector3 localCoM = view.transform.InverseTransformPoint(impactColliderTransformSource.position);
                    combat.ReplaceLocalCenterPoint(localCoM);

                    DestroyImmediate(visual.colliderImpactOverride.gameObject);
                }
            }
        }

        // Hit colliders are removed only in projection views; for real units they stay in place.
        if (visual.colliderHitOverrides != null && visual.colliderHitOverrides.Count > 0)
        {
            if (projectionMode)
            {
                for (int i = visual.colliderHitOverrides.Count - 1; i >= 0; i--)
                {
                    Collider collider = visual.colliderHitOverrides[i];
                    if (collider == null)
                        continue;
                        
                    DestroyImmediate(collider);
                }
            }
        }

        // Setup activated animation parts from the subsystem visual and store them in a pre-associated list to update visibility state later

        if (activated && activationLinks != null && visual.activationLinks != null && visual.activationLinks.Count > 0)
        {                
            for (int al = 0, alCount = visual.activationLinks.Count; al < alCount; al++)
            {
                ItemActivationLink link = visual.activationLinks[al];
                if (activationLinks != null && !activationLinks.Contains(link))
                {
                    activationLinks.Add(link);
                }
            }
        }
    }

    /// <summary>
    /// True only when the shader name contains hardsurface and contains neither decal nor flare,
    /// ignoring case. Under this rule, Custom/HardSurface passes and HardSurface Decal fails. A
    /// null or empty name also fails.
    /// </summary>
    bool IsMaterialOutlined(string shaderName)
    {
        if (String.IsNullOrEmpty(shaderName))
            return false;

        if (!UtilityString.Contains(shaderName, "hardsurface", StringComparison.InvariantCultureIgnoreCase) ||
            UtilityString.Contains(shaderName, "decal", StringComparison.InvariantCultureIgnoreCase) ||
            UtilityString.Contains(shaderName, "flare", StringComparison.InvariantCultureIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// Runs only in projection mode. Inside spawned visuals, including inactive children, renderers
    /// whose shader fails IsMaterialOutlined are destroyed, and the rest have every material slot
    /// replaced. Base renderers are replaced regardless of shader. If the material type was never
    /// loaded, nothing changes and projectionRenderers stays as ApplyUnit cleared it.
    /// </summary>
    void ApplyProjectionMaterial(bool isUnitComposite, bool isUnitCompositeRoot)
    {
        if (!projectionMode)
            return;

        ProjectionMaterialType projectionMaterialType = isUnitComposite ?
            (isUnitCompositeRoot ? ProjectionMaterialType.CompositeRoot : ProjectionMaterialType.CompositeChild) :
            ProjectionMaterialType.Normal;

        if (!projectionMaterials.TryGetValue(projectionMaterialType, out Material projectionMaterial))
            return;

        projectionRenderers = new List<Renderer>();

        foreach (KeyValuePair<string, UnitSocketVisualExtended> socketVisuals in socketVisualsLookup)
        {
            UnitSocketVisualExtended socketVisual = socketVisuals.Value;

            // Apply to visuals
            foreach (var visuals in socketVisual.visuals)
            {
                foreach (ItemVisual visual in visuals.Value)
                {
                    Renderer[] renderersInVisual = visual.GetComponentsInChildren<Renderer>(true);
                    foreach (Renderer renderer in renderersInVisual)
                    {
                        Material r_mat = renderer.sharedMaterial;
                        if (r_mat == null || !IsMaterialOutlined(r_mat.shader.name))
                        {
                            Destroy(renderer.gameObject);
                        }
                        else
                        {
                            Material[] r_mats = renderer.sharedMaterials;
                            for (int i = 0; i < r_mats.Length; i++)
                            {
                                r_mats[i] = projectionMaterial;
                            }
                            // Renderer.sharedMaterials returns an array, so the edited array must
                            // be assigned back for the change to apply.
                            renderer.sharedMaterials = r_mats;
                            projectionRenderers.Add(renderer);
                        }
                    }
                }
            }

            // Apply to base renderers
            foreach (var link in socketVisual.hardpointGroupLinks)
            {
                if (link.renderersBase != null)
                {
                    for (int i = link.renderersBase.Count - 1; i >= 0; i--)
                    {
                        Renderer renderer = link.renderersBase[i];
                        if (renderer == null)
                            continue;

                        Material[] r_mats = renderer.sharedMaterials;
                        for (int im = 0; im < r_mats.Length; im++)
                        {
                            r_mats[im] = projectionMaterial;
                        }

                        renderer.sharedMaterials = r_mats;
                        projectionRenderers.Add(renderer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each part must have a parent-unit component, because its socket is read without a check.
    /// </summary>
    public void ApplyLivery(HashSet<EquipmentEntity> parts, string liveryOverride = null)
    {
        foreach (EquipmentEntity part in parts)
        {
            string socket = part.partParentUnit.socket;
            ApplyLiveryToSocket(socket, part, liveryOverride);
        }
    }

    public void ApplyLiveryToSocket(string socket, EquipmentEntity part, string liveryOverride = null)
    {
        if (projectionMode)
            return;

        if (part == null || !part.isPart)
            return;

        if (!hardpointGroupLinks.ContainsKey(socket))
            return;

        HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(part);
        foreach (EquipmentEntity subsystem in subsystems)
        {
            string hardpoint = subsystem.subsystemParentPart.hardpoint;
            ApplyMaterialToSubsystem(socket, hardpoint, part, subsystem, liveryOverride);
        }
    }

    /// <summary>
    /// Livery priority is subsystem override, then the subsystem's own key, then part override,
    /// then the part's key, then default. An unknown key also falls back to default. A non-null but
    /// empty override still hides the entity key: with part override "" on a part whose key is A,
    /// and no subsystem livery, the result is default. The block built here is started from a
    /// cleared state and applied to this hardpoint's Standard visuals and, when visualsAffectBody,
    /// to the group's base renderers.
    /// </summary>
    public void ApplyMaterialToSubsystem(string socket, string hardpoint, EquipmentEntity part, EquipmentEntity subsystem, string liveryOverrideForPart = null, string liveryOverrideForSubsystem = null)
    {
        if (projectionMode)
            return;

        if (part == null || !part.isPart || subsystem == null || !subsystem.isSubsystem)
            return;

        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
            return;

        UnitSocketVisualExtended socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null)
            return;

        DataContainerSubsystemHardpoint hardpointInfo = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpoint);
        if (hardpointInfo == null)
        {
            Debug.LogWarning("Failed to find hardpoint info " + hardpoint);
            return;
        }
        
        if (!hardpointGroupLinks.ContainsKey(socket))
        {
            Debug.LogWarning("Failed to find the socket " + socket + " in the mech visual instance link collection");
            return;
        }

        string hardpointGroup = hardpointInfo.visualGroup;
        if (String.IsNullOrEmpty(hardpointGroup))
            return;

        Dictionary<string, HardpointGroupLink> socketDictionary = hardpointGroupLinks[socket];
        // Internal hardpoints without a group return silently; others log the missing group.
        if (!socketDictionary.ContainsKey(hardpointGroup))
        {
            if (!hardpointInfo.isInternal)
            {
                Debug.LogWarning("Failed to find the hardpoint group " + socket + "/" + hardpointGroup + " (from hardpoint " + hardpoint + "), unable to display any subsystems belonging to that hardpoint");
            }

            return;
        }

        HardpointGroupLink hardpointGroupLink = socketDictionary[hardpointGroup];

        // Figure out what livery to use: subsystem override or entity, then part override or entity, then default

        // Get broader IDs first
        string liveryID = null;
        string localColorID = liveryOverrideForPart != null ? liveryOverrideForPart : (part.hasDataKeyEquipmentLivery ? part.dataKeyEquipmentLivery.s : null);
        string localColorIDAlt = liveryOverrideForSubsystem != null ? liveryOverrideForSubsystem : (subsystem.hasDataKeyEquipmentLivery ? subsystem.dataKeyEquipmentLivery.s : null);

        if (!String.IsNullOrEmpty(localColorIDAlt))
            liveryID = localColorIDAlt;
        else if (!String.IsNullOrEmpty(localColorID))
            liveryID = localColorID;
        else
            liveryID = "default";

        if (logUpdate)
        {
            Debug.LogWarning("Livery update on " + socket + "/" + hardpoint + " subsystem " + IDUtility.ToLog(subsystem) + 
            " | Livery on part: " + localColorID + " (" + (liveryOverrideForPart != null ? "from override" : "from entity") + ")" + 
            " | Livery on subsystem: " + localColorIDAlt + " (" + (liveryOverrideForSubsystem != null ? "from override" : "from entity") + ")" + 
            " | Final key: " + liveryID);
        }

        DataContainerEquipmentLivery liveryData = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(liveryID);
        if (liveryData == null)
        {
            liveryData = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry("default");
            if (liveryData == null)
                return;
        }

        // Update main property block

        bool socketVisible = !socketsHidden.Contains(socket);
        float integrity = socketsIntegrities.ContainsKey(socket) ? socketsIntegrities[socket] : 1f;
        float destruction = socketVisual.destructionShaderEffect && socketsDestructionProgress.ContainsKey(socket) ? socketsDestructionProgress[socket] : 0f;
        float damageWeight = hardpointInfo.damageWeight;
        float damageToAlpha = hardpointInfo.damageToAlpha;
        
        SetArrayElementsFromDamage(socketVisible, integrity, destruction, damageWeight, damageToAlpha);

        SetArrayElementsFromLivery(liveryData);

        mpb.Clear();

        // Override mode 1 with index 0 matches the arrays, which hold data only at element 0.
        mpb.SetFloat(propertyID_ArrayOverrideMode, 1);
        mpb.SetFloat(propertyID_ArrayOverrideIndex, 0);

        mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);

        mpb.SetVectorArray(propertyID_ArrayForColorPrimary, propertyValue_ArrayForColorPrimary);
        mpb.SetVectorArray(propertyID_ArrayForColorSecondary, propertyValue_ArrayForColorSecondary);
        mpb.SetVectorArray(propertyID_ArrayForColorTertiary, propertyValue_ArrayForColorTertiary);

        mpb.SetVectorArray(propertyID_ArrayForSmoothnessPrimary, propertyValue_ArrayForSmoothnessPrimary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessSecondary, propertyValue_ArrayForSmoothnessSecondary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessTertiary, propertyValue_ArrayForSmoothnessTertiary);

        mpb.SetVectorArray(propertyID_ArrayForMetalness, propertyValue_ArrayForMetalness);
        mpb.SetVectorArray(propertyID_ArrayForDamage, propertyValue_ArrayForDamage);

        if (propertyValue_PaintTex != null)
        {
            mpb.SetTexture(propertyID_PaintTex, propertyValue_PaintTex);
        }

        if (logUpdate)
        {
            Debug.LogWarning("Applying per subsystem customization to hardpoint: " + hardpoint + " | Profile: " + liveryData.key);
        }

        // Update item visuals    

        List<ItemVisual> visualList = socketVisual.visuals != null && socketVisual.visuals.ContainsKey(hardpoint) ? socketVisual.visuals[hardpoint] : null;
        bool visualListPresent = visualList != null;
        if (visualListPresent)
        {
            foreach (ItemVisual visual in visualList)
            {
                if (visual == null || visual.renderers == null)
                    continue;

                // Skip applying standard material values to visuals with other shader types, redundant
                if (visual.shaderType != ShaderType.Standard)
                    continue;

                foreach (MeshRenderer renderer in visual.renderers)
                {
                    renderer.SetPropertyBlock(mpb);
                }
            }
        }

        // Update renderers of the base hull if they're mapped to current hardpoint, otherwise they've been hidden or swapped hence no need to target individually

        if (hardpointGroupLink.visualsAffectBody)           // Not all renderers belonging to this group need this
        {
            foreach (Renderer rendererBase in hardpointGroupLink.renderersBase)
            {
                rendererBase.SetPropertyBlock(mpb);
            }
        }
            
        // Update exploded view color mode

        Color.RGBToHSV(liveryData.colorPrimary, out float hPrimary, out float sPrimary, out float vPrimary);
        Color.RGBToHSV(liveryData.colorSecondary, out float hSecondary, out float sSecondary, out float vSecondary);
        propertyValue_HSBOffsetsPrimary = new Vector4(hPrimary, sPrimary, vPrimary, 0f);
        propertyValue_HSBOffsetsSecondary = new Vector4(hSecondary, sSecondary, vSecondary, 0f);
        propertyValue_MaterialPrimary = liveryData.materialPrimary;
        propertyValue_MaterialSecondary = liveryData.materialSecondary;

        if (visualListPresent)
        {
            foreach (ItemVisual visual in visualList)
            {
                // Explosion visuals keep the last livery values on themselves. Their renderers
                // then merge the HSB and material vectors into their existing blocks, keeping
                // values set elsewhere.
                if (visual != null && visual.shaderType == ShaderType.Explosion)
                {                    
                    visual.colorPrimaryLast = liveryData.colorPrimary;
                    visual.colorSecondaryLast = liveryData.colorSecondary;
                    visual.hsvOffsetPrimaryLast = propertyValue_HSBOffsetsPrimary;
                    visual.hsvOffsetSecondaryLast = propertyValue_HSBOffsetsSecondary;
                    visual.materialPrimaryLast = propertyValue_MaterialPrimary;
                    visual.materialSecondaryLast = propertyValue_MaterialSecondary;

                    foreach (var renderer_ in visual.renderers)
                    {
                        mpb.Clear(); // Needed because mpb values are changed below

                        renderer_.GetPropertyBlock(mpb);
                        mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);
                        mpb.SetVector(propertyID_HSBOffsetsPrimary, propertyValue_HSBOffsetsPrimary);
                        mpb.SetVector(propertyID_HSBOffsetsSecondary, propertyValue_HSBOffsetsSecondary);
                        mpb.SetVector(propertyID_MaterialPrimary, propertyValue_MaterialPrimary);
                        mpb.SetVector(propertyID_MaterialSecondary, propertyValue_MaterialSecondary);
                        mpb.SetFloat(propertyID_ArrayOverrideMode, 1);
                        mpb.SetFloat(propertyID_ArrayOverrideIndex, 0);
                        mpb.SetVectorArray(propertyID_ArrayForDamage, propertyValue_ArrayForDamage);
                        renderer_.SetPropertyBlock(mpb);
                    }

                    foreach (var rendererSocketMapped in visual.renderersSocketMapped)
                    {
                        mpb.Clear(); // Needed because mpb values are changed below

                        rendererSocketMapped.renderer.GetPropertyBlock(mpb);
                        mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);
                        mpb.SetVector(propertyID_HSBOffsetsPrimary, propertyValue_HSBOffsetsPrimary);
                        mpb.SetVector(propertyID_HSBOffsetsSecondary, propertyValue_HSBOffsetsSecondary);
                        mpb.SetVector(propertyID_MaterialPrimary, propertyValue_MaterialPrimary);
                        mpb.SetVector(propertyID_MaterialSecondary, propertyValue_MaterialSecondary);
                        rendererSocketMapped.renderer.SetPropertyBlock(mpb);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes livery colours, with alpha, to element 0 of the colour arrays, and the three material
    /// vectors to the smoothness arrays. Metalness packs each material vector's w component. With w
    /// values of 0.8, 0.2 and 0, metalness becomes (0.8, 0.2, 0, 0).
    /// </summary>
    void SetArrayElementsFromLivery(DataContainerEquipmentLivery container)
    {
        Color p = container.colorPrimary;
        float pa = container.colorPrimary.a;
        Vector4 colorPrimary = new Vector4(p.r, p.g, p.b, pa);

        Color s = container.colorSecondary;
        float sa = container.colorSecondary.a;
        Vector4 colorSecondary = new Vector4(s.r, s.g, s.b, sa);

        Color t = container.colorTertiary;
        float ta = container.colorTertiary.a;
        Vector4 colorTertiary = new Vector4(t.r, t.g, t.b, ta);

        propertyValue_ArrayForColorPrimary[0] = colorPrimary;
        propertyValue_ArrayForColorSecondary[0] = colorSecondary;
        propertyValue_ArrayForColorTertiary[0] = colorTertiary;

        Vector4 m = container.materialPrimary;
        Vector4 d = container.materialSecondary;
        Vector4 g = container.materialTertiary;

        propertyValue_ArrayForSmoothnessPrimary[0] = m;
        propertyValue_ArrayForSmoothnessSecondary[0] = d;
        propertyValue_ArrayForSmoothnessTertiary[0] = g;

        Vector4 metalness = new Vector4(m.w, d.w, g.w, 0f);
        propertyValue_ArrayForMetalness[0] = metalness;
    }

    /// <summary>
    /// Mathf.Lerp clamps its weight to 0..1, so a weight of 0 always yields no visible damage. With
    /// integrity 0.25 and weight 0.5, damageVisual is 0.625 and x is 0.375 * 0.69 = 0.25875. The
    /// vector holds the scaled damage, destruction, hidden flag and alpha influence.
    /// </summary>
    void SetArrayElementsFromDamage(bool socketVisible, float integrityNormalized, float damageCritical, float damageVisualWeight, float damageInfluenceOnAlpha)
    {
        float damageVisual = Mathf.Lerp(1f, Mathf.Clamp01(integrityNormalized), damageVisualWeight);
        float damageCeilingMultiplier = 1f - damageVisual;
        float isHiddenFlag = 0f;

        // A hidden socket overrides the alpha influence to 1 and the destruction value to
        // hiddenSocketDamageCritical.
        if (!socketVisible)
        {
            isHiddenFlag = 1f;
            damageInfluenceOnAlpha = 1f;
            damageCritical = hiddenSocketDamageCritical;
        }

        propertyValue_ArrayForDamage[0] = new Vector4(damageCeilingMultiplier * damageCeiling, damageCritical, isHiddenFlag, damageInfluenceOnAlpha);
    }

    /// <summary>
    /// Collects, in order, the joints of every jointed visual, the bones of skinned socket-mapped
    /// renderers, and the leg joints. The leg joints come from the composite group when one is set,
    /// else from the per-visual groups, and pitchLow is added only for triple-mode legs. A
    /// transform reachable by several paths is added more than once.
    /// </summary>
    void RefreshRecordedBones()
    {
        recordedBones.Clear();

        foreach (ItemVisual v in visualsWithJoints)
        {
            if (v == null || v.jointsLookup == null)
                continue;

            foreach (KeyValuePair<string, Transform> p in v.jointsLookup)
            {
                Transform b = p.Value;
                recordedBones.Add(b);
            }
        }

        foreach (KeyValuePair<string, UnitSocketVisualExtended> connection in socketVisualsLookup)
        {
            foreach (KeyValuePair<string, List<ItemVisual>> pair in connection.Value.visuals)
            {
                foreach (ItemVisual v in pair.Value)
                {
                    if (v == null || v.renderersSocketMapped == null || v.renderersSocketMapped.Count == 0)
                        continue;

                    foreach (UnitRendererSocketMapped s in v.renderersSocketMapped)
                    {
                        if (s == null || s.renderer == null)
                            continue;

                        if (s.renderer is SkinnedMeshRenderer smr && smr.bones != null && smr.bones.Length > 0)
                        {
                            for (int b = 0; b < smr.bones.Length; b++)
                            {
                                Transform bone = smr.bones[b];
                                recordedBones.Add(bone);
                            }
                        }
                    }
                }
            }
        }

        if (visualLegGroupComposite != null)
        {
            if (visualLegGroupComposite.legs != null)
            {
                foreach (ItemVisualLeg leg in visualLegGroupComposite.legs)
                {
                    recordedBones.Add(leg.jointYawRoot);
                    recordedBones.Add(leg.jointPitchRoot);
                    recordedBones.Add(leg.jointPitchMid);
                    if (leg.tripleMode)
                        recordedBones.Add(leg.jointPitchLow);
                }
            }
        }
        else if (visualLegGroups != null)
        {
            foreach (ItemVisualLegGroup group in visualLegGroups)
            {
                if (group == null || group.legs == null)
                    continue;

                foreach (ItemVisualLeg leg in group.legs)
                {
                    recordedBones.Add(leg.jointYawRoot);
                    recordedBones.Add(leg.jointPitchRoot);
                    recordedBones.Add(leg.jointPitchMid);
                    if (leg.tripleMode)
                        recordedBones.Add(leg.jointPitchLow);
                }
            }
        }
    }

    public List<Transform> GetRecordedBones()
    {
        return recordedBones;
    }

    /// <summary>
    /// Does nothing when deltaTime is zero or negative. For cycles, progress is distance travelled
    /// divided by the stride length, which is floored at 0.1, plus deltaTime. With stride 2, a move
    /// of 1.5 and deltaTime 0.02, progress is 0.77 and the clip is sampled at 77 percent of its
    /// length. Above 1, a contact is recorded, FX spawn and progress restarts at 0.
    /// </summary>
    public void OnTimeChange(float currentTime, float deltaTime)
    {
        if (deltaTime <= 0f)
            return;

        // Do a simple contact surface FX
        if (visualsWithCycles != null && visualsWithCycles.Count > 0)
        {
            for (int w = 0, wCount = visualsWithCycles.Count; w < wCount; w++)
            {
                ItemVisualCycleLink link = visualsWithCycles[w];
                ItemVisual visual = link.visual;

                Transform visualTransform = visual.transform;
                ItemVisualCycle cycle = visual.cycle;
                Vector3 contact_0 = visualTransform.TransformPoint(cycle.positionContact);
                float distance = Vector3.Distance(link.positionContactLast, contact_0);
                float sampleProgress = distance / Mathf.Max(0.1f, cycle.strideLength);
                sampleProgress += deltaTime;

                if (sampleProgress > 1f)
                {
                    link.positionContactLast = contact_0;

                    if (!String.IsNullOrEmpty(cycle.fxContact))
                    {
                        PhantomBrigade.Data.AssetPoolUtility.ActivateInstance(cycle.fxContact, contact_0);
                    }

                    Debug.Log($"Link {w} makes contact at {contact_0} at distance {distance}");
                    Debug.DrawLine(contact_0, contact_0 + Vector3.up * 6f, Color.cyan, 3f);
                    sampleProgress = 0f;
                }
                else
                {
                    Debug.DrawLine(contact_0, link.positionContactLast, Color.gray);
                }

                cycle.clip.SampleAnimation(cycle.root, sampleProgress * cycle.clip.length);
            }
        }

        bool unitActive = true;
        Vector3 unitVelocityCached = Vector3.zero;
        // Composite parents and children skip the solo leg pass. A parent runs the composite pass
        // with activity set to whether its persistent entity exists and is not wrecked.
        CombatEntity unitCombat = IDUtility.GetCombatEntity(unitCombatID);
        if (unitCombat != null)
        {
            if (unitCombat.hasVelocity)
                unitVelocityCached = unitCombat.velocity.v;

            if (unitCombat.hasUnitCompositeChild || unitCombat.isUnitCompositeParent)
            {
                unitActive = false;
            }

            if (unitCombat.isUnitCompositeParent)
            {
                PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
                bool unitPersistentValid = unitPersistent != null && !unitPersistent.isWrecked;
                // This runs before velocityLast is updated, so the composite pass sees the
                // velocity stored on the previous call.
                OnTimeChangeComposite(currentTime, deltaTime, unitPersistentValid);
            }
        }

        velocityLast = unitVelocityCached;

        // Legs, in a solo config
        if (unitActive && visualLegGroups != null && visualLegGroups.Count > 0)
        {
            // One leg per group may step at a time. It is a leg already stepping, where the last
            // such index wins, or else the leg strictly furthest from rest. With distances 0.2,
            // 0.5 and 0.1 and no step in progress, only leg 1 may step. If every distance is 0,
            // all legs may step until one starts, and that leg then blocks the rest in this pass.
            for (int i = 0, iCount = visualLegGroups.Count; i < iCount; i++)
            {
                ItemVisualLegGroup legGroup = visualLegGroups[i];
                if (legGroup.step == null || legGroup.legs == null || legGroup.legs.Count == 0)
                    continue;

                int stepIndex = -1;             // Index of a step in progress
                int furthestIndex = -1;         // Index of the leg furthest from resting position
                float furthestDistanceSqr = 0f; // Greatest distance of a leg from resting position
                for (int j = 0, jCount = legGroup.legs.Count; j < jCount; j++)
                {
                    ItemVisualLeg leg = legGroup.legs[j];
                    if (leg.stepInProgress)
                    {
                        stepIndex = j;
                    }
                    if (furthestDistanceSqr < leg.distanceToRestSqr)
                    {
                        furthestDistanceSqr = leg.distanceToRestSqr;
                        furthestIndex = j;
                    }
                }
                if (stepIndex == -1 && furthestIndex != -1)
                {
                    stepIndex = furthestIndex;
                }
                for (int k = 0, kCount = legGroup.legs.Count; k < kCount; k++)
                {
                    ItemVisualLeg leg = legGroup.legs[k];
                    bool stepAllowed = stepIndex == -1 || stepIndex == k;
                    leg.Evaluate(stepAllowed, currentTime, legGroup.step, unitVelocityCached);
                    if (stepAllowed && leg.stepInProgress)
                    {
                        stepIndex = k;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigning null disables the composite pass, and any non-empty group starts with all legs at
    /// rest.
    /// </summary>
    public void ApplyCompositeLegs(ItemVisualLegGroup visualLegGroupComposite)
    {
        this.visualLegGroupComposite = visualLegGroupComposite;
        ResetCompositeLegs();
    }

    public void ResetCompositeLegs()
    {
        if (this.visualLegGroupComposite == null || this.visualLegGroupComposite.legs == null)
            return;

        int legCount = this.visualLegGroupComposite.legs.Count;
        if (legCount <= 0)
            return;

        for (int l = 0, lCount = legCount; l < lCount; l++)
        {
            this.visualLegGroupComposite.legs[l].ResetToRest();
        }
    }

    /// <summary>
    /// Legs already stepping add their blocked indices to a shared set, and idle legs lose their
    /// external permission. Eligible legs are idle, not blocked, not the last one granted, and at
    /// least step.threshold from rest, compared as squares. With threshold 0.5 (0.25 squared),
    /// distances 0.3, 0.1 and 0.6, and leg 2 granted last, only leg 0 qualifies. The furthest
    /// eligible leg gets permission, and then every leg is evaluated.
    /// </summary>
    public void OnTimeChangeComposite(float currentTime, float deltaTime, bool unitActive)
    {
        // Legs
        if (visualLegGroupComposite == null || visualLegGroupComposite.legs == null)
        {
            return;
        }
        List<ItemVisualLeg> list = visualLegGroupComposite.legs;
        int legCount = list.Count;
        if (legCount <= 0)
        {
            return;
        }
        legIndexesStepping.Clear();
        legIndexesBlocked.Clear();
        legIndexesEligibleSorted.Clear();

        ItemVisualLegStepConfig step = visualLegGroupComposite.step;
        float thresholdSqr = step.threshold * step.threshold;

        // Figure out what is currently in the process of stepping, what is blocked and what could be eligible

        for (int i = 0; i < legCount; i++)
        {
            ItemVisualLeg leg = list[i];
            if (leg.stepInProgress)
            {
                legIndexesStepping.Add(i);
                if (leg.legIndexesBlocked != null)
                {
                    foreach (int c in leg.legIndexesBlocked)
                    {
                        legIndexesBlocked.Add(c);
                    }
                }
            }
            else
            {
                leg.stepAllowedExternally = false;
            }
        }

        for (int i = 0; i < legCount; i++)
        {
            ItemVisualLeg leg = list[i];
            if (leg.stepInProgress || leg.distanceToRestSqr < thresholdSqr || legIndexesBlocked.Contains(i) || i == legIndexStartedLast)
                continue;

            legIndexesEligibleSorted.Add(new LegInfo() { index = i, distanceSqr = leg.distanceToRestSqr });
        }

        // Sort eligible legs by distance sqr from rest pose to stagger leg order

        int eligibleLegCount = legIndexesEligibleSorted.Count;
        if (eligibleLegCount >= 2)
        {
            // Sorting in descending order puts the leg furthest from rest at index 0.
            legIndexesEligibleSorted.Sort((x,y) => y.distanceSqr.CompareTo(x.distanceSqr));
        }

        // If a leg could step, allow it to do so by setting a flag

        if (eligibleLegCount >= 1)
        {
            LegInfo legWithGreatestDistance = legIndexesEligibleSorted[0];
            list[legWithGreatestDistance.index].stepAllowedExternally = true;
            legIndexStartedLast = legWithGreatestDistance.index;

            if (legDebug) Debug.Log($"F{Time.frameCount} | {Time.time:F3}s | Leg {legWithGreatestDistance.index} allowed to step at sqr. distance {legWithGreatestDistance.distanceSqr} | Indexes blocked: {UtilityString.ToStringFormatted(legIndexesBlocked, false, null, true, null)} | Sorted:\n{UtilityString.ToStringFormatted(legIndexesEligibleSorted, true, x => $"- {x.index} / DST-SQ {x.distanceSqr:0.##}", true, null)}");
        }

        // Run animation evaluation for all legs

        for (int j = 0; j < legCount; j++)
        {
            list[j].Evaluate(unitActive, currentTime, visualLegGroupComposite.step, velocityLast);
        }
    }

    /// <summary>
    /// Gizmos use velocityLast, the value stored by the most recent OnTimeChange, for both the
    /// per-visual and the composite leg groups.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (visualLegGroups != null && visualLegGroups.Count > 0)
        {
            Vector3 unitVelocityCached = velocityLast;
            for (int i = 0, iCount = visualLegGroups.Count; i < iCount; i++)
            {
                ItemVisualLegGroup group = visualLegGroups[i];
                if (group.step == null || group.legs == null || group.legs.Count == 0)
                    continue;

                for (int j = 0, jCount = group.legs.Count; j < jCount; j++)
                {
                    group.legs[j].OnDrawGizmos(group.step, unitVelocityCached);
                }
            }
        }
        if (visualLegGroupComposite != null)
        {
            ItemVisualLegGroup group = visualLegGroupComposite;
            if (group.step != null && group.legs != null && group.legs.Count != 0)
            {
                Vector3 unitVelocityCached = velocityLast;
                for (int k = 0, kCount = group.legs.Count; k < kCount; k++)
                {
                    group.legs[k].OnDrawGizmos(group.step, unitVelocityCached);
                }
            }
        }
    }
    #endregion
}
