/*
 * Builds and maintains the on-screen look of a mech unit from its equipment data.
 * CheckInitialization indexes socket visuals, hardpoint groups and location links. ApplyUnit then
 * clears each socket, spawns item visuals at their hardpoint holders and, when combinerUsed is
 * set, merges the body, independent visuals, active base renderers and spawned items into one
 * skinned mesh whose uv2/uv3 carry a per-vertex shader array index and local position. Livery and
 * damage values are kept in per-location Vector4 lists and pushed to renderers through a shared
 * MaterialPropertyBlock, while Update turns animator parameters into footfall and thruster audio
 * and VFX. Combat callbacks for integrity, destruction, heat, visibility and ejection update those
 * arrays and the unit's lights.
 */
using System;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using Knife.PostProcessing;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UnitVisualManager : MonoBehaviour, IUnitVisualManager
{
    /// <summary>
    /// Shader IDs are resolved once for the whole type. ApplyMaterialToSubsystem writes override
    /// mode 1 with index 0, matching the fact that it fills only element 0 of each array, while
    /// RefreshAndApplyPropertyBlockLegacy writes mode 0 for blocks that carry the full per-location
    /// arrays.
    /// </summary>
    public static int propertyID_ArrayOverrideMode = Shader.PropertyToID("_ArrayOverrideMode");
    public static int propertyID_ArrayOverrideIndex = Shader.PropertyToID("_ArrayOverrideIndex");

    /// <summary>
    /// Each array property receives a list of UnitHelper.locationShaderArraySize Vector4 values,
    /// one element per customization location, indexed by the value
    /// UnitHelper.GetLocationIndexInArray returns for that location.
    /// </summary>
    static int propertyID_ArrayForColorPrimary = Shader.PropertyToID("_ArrayForColorPrimary");
    static int propertyID_ArrayForColorSecondary = Shader.PropertyToID("_ArrayForColorSecondary");
    static int propertyID_ArrayForColorTertiary = Shader.PropertyToID("_ArrayForColorTertiary");
    static int propertyID_ArrayForSmoothnessPrimary = Shader.PropertyToID("_ArrayForSmoothnessPrimary");
    static int propertyID_ArrayForSmoothnessSecondary = Shader.PropertyToID("_ArrayForSmoothnessSecondary");
    static int propertyID_ArrayForSmoothnessTertiary = Shader.PropertyToID("_ArrayForSmoothnessTertiary");
    static int propertyID_ArrayForMetalness = Shader.PropertyToID("_ArrayForMetalness");
    static int propertyID_ArrayForEffect = Shader.PropertyToID("_ArrayForEffect");
    static int propertyID_ArrayForDamage = Shader.PropertyToID("_ArrayForDamage");
    static int propertyID_PaintTex = Shader.PropertyToID("_PaintTex");
    static int propertyID_OverheatColor = Shader.PropertyToID("_OverheatColor");
    static int propertyID_PixelOverlayIntensity = Shader.PropertyToID("_PixelOverlayIntensity");

    [NonSerialized] public bool showCollections;
    /// <summary>
    /// Chooses between two rendering paths: true spawns fresh item copies and merges everything
    /// into rendererMerged driven by location arrays, false uses pooled visuals that each receive
    /// their own property block through ApplyMaterialToSubsystem.
    /// </summary>
    public bool combinerUsed = true;
    public bool logMerging = false;
    public bool logUpdate = false;
    public bool logFX = false;
    public bool projectionMode = false;
    public bool updateOptionalJointSync = false;

    /// <summary>
    /// Upper bound of the damage value sent to the shader: damage = (1 - weighted integrity) *
    /// damageCeiling, so a fully broken location with weight 1 gives 1 * 0.69 = 0.69.
    /// </summary>
    public float damageCeiling = 0.69f;
    /// <summary>
    /// Replaces the destruction progress in the damage vector whenever a socket is hidden, together
    /// with a critical limit of 1 and the hidden flag.
    /// </summary>
    public float hiddenSocketDamageCritical = 1f;

    /// <summary>
    /// OnDrawGizmosSelected reads this: 0 draws nothing, 1 draws tangents, 2 draws tangents rotated
    /// by each normal's look rotation, 3 draws normals.
    /// </summary>
    [Space(10)] public int meshDebugMode = 0;
    public float meshDebugLength = 0.25f;

    [Space(10)] public SkinnedMeshRenderer body;
    /// <summary>
    /// Parent for the combiner's output object; Combine reassigns rendererMerged to the first
    /// SkinnedMeshRenderer found under it.
    /// </summary>
    public GameObject holderMerged;
    public SkinnedMeshRenderer rendererMerged;
    /// <summary>
    /// When set, Combine multiplies the tangent of every vertex whose first bone maps to a location
    /// whose enum name contains "Left" by tangentMultiplierNegative, component by component, and
    /// writes the tangents back to the merged mesh.
    /// </summary>
    public bool recalculateTangents = true;
    public Vector4 tangentMultiplierNegative = new Vector4(1f, 1f, 1f, 1f);

    /// <summary>
    /// Handed out by GetLandingDependencies and GetAirliftDependencies; both clips are sampled
    /// against the same root and joint.
    /// </summary>
    public AnimationClip landingTrajectoryClip;
    public AnimationClip airliftTrajectoryClip;
    public GameObject landingSamplingRoot;
    public Transform landingSamplingJoint;

    public UnitLightManager lightManager;
    public UnitVFXManager vfx;
    public Transform jointTorsoParentSpace;
    public Transform jointWeaponLeftLocalReference;
    public Transform jointWeaponRightLocalReference;

    /// <summary>
    /// Source of the foot-planted and jetpack intensity floats read in Update; footSpeedR and
    /// footSpeedL are the world-space foot speeds measured by RecordFootVelocity.
    /// </summary>
    public Animator animatorForValueTracking;
    public float footSpeedR;
    public float footSpeedL;

    // Socket changes

    [Space(10)]
    public bool socketAnimUsed = false;
    /// <summary>
    /// Update calls UpdateSocketAnims only while this is true.
    /// </summary>
    bool socketAnimInProgress;
    double socketAnimStartTime;
    string socketAnimKey;
    public Vector3 socketAnimDirection = new Vector3(-1f, 1f, 0f);
    public float socketAnimLength = 0.1f;
    public float socketAnimShift = 0.1f;
    public int socketAnimMode = 0;
    public string socketAnimEndEffect = "fx_part_install";

    [Space(10)] public Material outlineMaterial;

    public Transform footstepTransformLeft;
    public Transform footstepTransformRight;

    public Transform footContactTransformLeft;
    public Transform footContactTransformRight;
    
    /// <summary>
    /// Turns off animator sampling, and with it the footstep and thruster events, without affecting
    /// the foot contact projection.
    /// </summary>
    [Space(10)] public bool animatorValueTrackingUsed = true;  
    /// <summary>
    /// Extra objects merged together with the body; their MeshRenderer materials are cached by
    /// index at initialization and restored, or swapped for the projection material, in Combine.
    /// </summary>
    [Space(10)] public List<GameObject> visualsIndependent;
    /// <summary>
    /// Serialized list converted into the locationLinks dictionary at initialization, where each
    /// entry also gets its shader propertyIndex; Combine clears and refills every entry's
    /// boneIndexes.
    /// </summary>
    public List<LocationLink> locationLinksList;
    /// <summary>
    /// Each pair copies a joint's world pose onto a hardpoint every frame when
    /// updateOptionalJointSync is set; the joints are also appended to recordedBones, so the list
    /// must be assigned even when empty.
    /// </summary>
    public List<JointSyncLink> jointSyncLinks;

    /// <summary>
    /// Moved onto an item's pod override transform when that item sits in the "core" socket, and
    /// shrunk and zeroed on pilot escape.
    /// </summary>
    public Transform podBone;
    GameObject podObject;
    Vector3 podLastPos;

    /// <summary>
    /// Snapped to the holder of the first landing attachment of any item that has one.
    /// </summary>
    public Transform backBone;

    /// <summary>
    /// combinerBones holds the merged mesh's bone list, so its indexes match the bone indexes in
    /// that mesh's bone weights; primaryBones feeds GetIKTransforms and recordedBones is returned
    /// by GetRecordedBones.
    /// </summary>
    public List<Transform> combinerBones;
    public List<Transform> primaryBones;
    public List<Transform> recordedBones;

    /// <summary>
    /// One entry per socket, keyed everywhere by socketName.
    /// </summary>
    public List<UnitSocketVisualMech> socketVisuals;

    /// <summary>
    /// initialized guards CheckInitialization against running twice; merged is cleared by ApplyUnit
    /// and set at the very end of a Combine that found its output renderer.
    /// </summary>
    bool initialized = false;
    bool merged = false;

    private StringBuilder sb = new StringBuilder();

    /// <summary>
    /// Both dictionaries hold the same socket objects; the shareable one is typed as the base class
    /// and handed out as is by GetSocketLinks.
    /// </summary>
    private Dictionary<string, UnitSocketVisualMech> socketVisualsLookup;
    private Dictionary<string, UnitSocketVisual> socketVisualsLookupShareable;
    /// <summary>
    /// Maps a combiner bone index to an index into locationLinksList, not to the shader array
    /// index; boneMirroringLookup maps the same bone indexes to the tangent multiplier for
    /// left-side locations.
    /// </summary>
    public Dictionary<int, int> boneIndexToLocationIndexMap;
    public Dictionary<int, Vector4> boneMirroringLookup;

    /// <summary>
    /// Found or added lazily on the merged renderer's object by UpdateOutline.
    /// </summary>
    OutlineRegister outline;
    /// <summary>
    /// Parallel to visualsIndependent by index, holding null where an object has no MeshRenderer or
    /// material.
    /// </summary>
    List<Material> materialsIndependentCached;
    Material materialBodyCached;
    /// <summary>
    /// Static, so the projection material is loaded from Resources once and shared by every
    /// instance.
    /// </summary>
    static Material projectionMaterial;
    /// <summary>
    /// Filled by Combine with the merged renderer only and used by ApplyProjectionBlock.
    /// </summary>
    List<Renderer> projectionRenderers = null;

    /// <summary>
    /// Created once in CheckInitialization; Combine destroys its previous mesh before merging
    /// again.
    /// </summary>
    DigitalOpus.MB.Core.MB3_MeshCombinerSingle combiner;
    private List<MeshRenderer> renderersDisposable = new List<MeshRenderer>();
    /// <summary>
    /// Reused on every Combine call; cleared first so objects from the previous merge are not added
    /// twice.
    /// </summary>
    private List<GameObject> objectsAdded = new List<GameObject>();
    private List<GameObject> objectsRemoved = new List<GameObject>();

    /// <summary>
    /// Last known integrity per socket, read as 1 when absent; socketsDestructionProgress only
    /// holds sockets with progress above 0, and socketsHidden lists sockets whose part visuals are
    /// currently hidden.
    /// </summary>
    private Dictionary<string, float> socketsIntegrities = new Dictionary<string, float>();
    private Dictionary<string, float> socketsDestructionProgress = new Dictionary<string, float>();
    private HashSet<string> socketsHidden = new HashSet<string>();

    private string unitFaction = string.Empty;
    private float socketDestructionLength = 1f;

    /// <summary>
    /// Stored by ApplyUnit so the non-combined paths can fetch the persistent unit again when
    /// applying materials.
    /// </summary>
    private int unitPersistentID = IDUtility.invalidID;
    /// <summary>
    /// Socket key to the equipment ID last shown there, or IDUtility.invalidID for an empty socket;
    /// OnIntegrityChange uses it to find the part in the non-combined path.
    /// </summary>
    private Dictionary<string, int> partIDs = new Dictionary<string, int>();
    /// <summary>
    /// Rebuilt on each UpdateAllPartVisuals; it holds at most one part per socket key, and
    /// Dictionary.Add throws if two parts report the same socket.
    /// </summary>
    private Dictionary<string, EquipmentEntity> partsToApplyPerSocket = new Dictionary<string, EquipmentEntity>();
    
    // Hardpoint group registry for customization and deactivation
    private Dictionary<string, Dictionary<string, HardpointGroupLinkMech>> hardpointGroupLinks;
    /// <summary>
    /// Built from locationLinksList at initialization; Dictionary.Add there throws if two links
    /// share a location.
    /// </summary>
    private Dictionary<UnitCustomizationLocation, UnitVisualManager.LocationLink> locationLinks;

    // Material property blocks

    static MaterialPropertyBlock mpb;
    private MaterialPropertyBlock mpbRetrieved;

    /// <summary>
    /// Per-location shader values, each sized to locationShaderArraySize in CheckInitialization;
    /// combined mode fills every element, while the non-combined path overwrites element 0 before
    /// every per-subsystem block.
    /// </summary>
    List<Vector4> propertyValue_ArrayForColorPrimary;
    List<Vector4> propertyValue_ArrayForColorSecondary;
    List<Vector4> propertyValue_ArrayForColorTertiary;

    List<Vector4> propertyValue_ArrayForSmoothnessPrimary;
    List<Vector4> propertyValue_ArrayForSmoothnessSecondary;
    List<Vector4> propertyValue_ArrayForSmoothnessTertiary;

    List<Vector4> propertyValue_ArrayForMetalness;
    List<Vector4> propertyValue_ArrayForEffect;
    List<Vector4> propertyValue_ArrayForDamage;

    /// <summary>
    /// The paint texture is sent only when not null; the overheat color is stored by OnHeatChange
    /// and sent with every block.
    /// </summary>
    Texture propertyValue_PaintTex;
    Color propertyValue_OverheatColor;

    /// <summary>
    /// Positions from the previous foot speed sample.
    /// </summary>
    private Vector3 lastLeftFootPosition;
    private Vector3 lastRightFootPosition;

    /// <summary>
    /// Looked up lazily in Update from the parent hierarchy; OnPilotEscape relies on it having been
    /// found.
    /// </summary>
    private CombatView view;
    /// <summary>
    /// visibleLast gates most of Update and, together with the crash, destruction and ejection
    /// flags, decides light visibility in RefreshLightVisibility.
    /// </summary>
    private bool visibleLast = false;
    private bool crashLast = false;
    private bool destroyedLast = false;
    private bool ejectedLast = false;
    private bool unitPainted = false;
    private bool unitSelected = false;

    public float simulationTimeLast;

    /// <summary>
    /// Last thruster value passed to the VFX manager, compared each frame to send only changes.
    /// </summary>
    public float thrusterValue;
    public float thrusterValueLast;

    public float leftFootValue;
    public float rightFootValue;

    /// <summary>
    /// Planted states use a 0.3 threshold on the animator value; the previous values let Update
    /// fire events only on the frame a foot becomes planted.
    /// </summary>
    public bool leftFootPlanted;
    public bool rightFootPlanted;

    public bool leftFootPlantedPrevious;
    public bool rightFootPlantedPrevious;

    /// <summary>
    /// Initializes as soon as the component wakes so lookups and arrays exist before any external
    /// call; ApplyUnit also calls this and the initialized flag keeps the work from repeating.
    /// </summary>
    private void Awake()
    {
        CheckInitialization();
    }

    /// <summary>
    /// Measures foot speed as world distance moved since the last sample divided by the simulation
    /// delta, so a foot moving 0.5 units in a 0.02 step reads 25 units per second.
    /// </summary>
    private void RecordFootVelocity()
    {
        // Outside combat the method returns before storing positions, so the first sample after
        // combat resumes measures from the last stored positions.
        bool isCombat = IDUtility.IsGameLoaded() && IDUtility.GetGameState() == "combat";
        if (!isCombat) return;
        
        if (footstepTransformLeft == null || footstepTransformRight == null) return;

        float simulationDeltaTime = Contexts.sharedInstance.combat.simulationDeltaTime.f;
        // A zero simulation step would divide by zero, so sampling is skipped and the stored
        // positions stay unchanged.
        if (Mathf.Approximately(0f, simulationDeltaTime)) return;

        Vector3 leftFootCurrentPosition = footstepTransformLeft.position;
        Vector3 rightFootCurrentPosition = footstepTransformRight.position;

        footSpeedL = Vector3.Distance(lastLeftFootPosition, leftFootCurrentPosition) / simulationDeltaTime;
        footSpeedR = Vector3.Distance(lastRightFootPosition, rightFootCurrentPosition) / simulationDeltaTime;

        lastLeftFootPosition = leftFootCurrentPosition;
        lastRightFootPosition = rightFootCurrentPosition;
    }

    /// <summary>
    /// Socket animation is advanced before the visibility check, then hidden units return early and
    /// do no foot tracking, audio, contact projection or joint sync.
    /// </summary>
    private void Update()
    {
        if (socketAnimInProgress)
        {
            UpdateSocketAnims();
        }

        if (!visibleLast)
        {
            return;
        }

        RecordFootVelocity();

        // Mass is normalized into the audio range; it stays 0 when there is no view, no linked
        // entity or no mass. With a range of 20 to 60, a mass of 40 gives 0.5.
        float massValue = 0f;
        if (view == null)
        {
            view = GetComponentInParent<CombatView>();
        }

        CombatEntity entity = null;
        if (view != null)
        {
            entity = view.GetLinkedCombatEntity();

            if (entity != null && entity.hasMass)
            {
                massValue = Mathf.InverseLerp(
                    DataShortcuts.audio.mechMassMin,
                    DataShortcuts.audio.mechMassMax,
                    entity.mass.f);
            }
        }

        // Animator values are ignored during cutscenes; vfx is called below without a null check,
        // so it must be assigned when tracking is enabled.
        if (animatorValueTrackingUsed && animatorForValueTracking != null && !Contexts.sharedInstance.game.isCutsceneInProgress)
        {
            leftFootValue = animatorForValueTracking.GetFloat(AnimParamsHashed.L_Foot_Planted);
            rightFootValue = animatorForValueTracking.GetFloat(AnimParamsHashed.R_Foot_Planted);
            thrusterValue = animatorForValueTracking.GetFloat(AnimParamsHashed.jetpackIntensity);

            // Left Foot

            leftFootPlanted = leftFootValue > 0.3f;

            // Audio and VFX fire only on the transition to planted, not while the foot stays down
            // or when it lifts.
            if (leftFootPlanted != leftFootPlantedPrevious)
            {
                leftFootPlantedPrevious = leftFootPlanted;
                if (leftFootPlanted)
                {
                    // Foot speed mapped to 0..1 over 0..50, so 25 units per second gives 0.5 and
                    // anything above 50 gives 1.
                    float valueFootVelocity = Mathf.InverseLerp(0f, 50f, footSpeedL);
                    AudioUtility.CreateLinkedAudioSyncUpdate("weight", massValue, footstepTransformLeft);
                    AudioUtility.CreateLinkedAudioSyncUpdate("velocity", valueFootVelocity, footstepTransformLeft);
                    vfx.OnFootfall(false);

                    // Units tagged as standing in water play a different footstep event.
                    string footEvent = ScenarioUtility.IsUnitTagged(entity, "in_field_water") ? "mech_foot_water" : "mech_foot";
                    AudioUtility.CreateLinkedAudioEvent(footEvent, footstepTransformLeft);
                }
            }

            // Right Foot
            rightFootPlanted = rightFootValue > 0.3f;

            // Same rising-edge handling as the left foot, using the right foot's speed and
            // transform.
            if (rightFootPlanted != rightFootPlantedPrevious)
            {
                rightFootPlantedPrevious = rightFootPlanted;
                if (rightFootPlanted)
                {
                    float valueFootVelocity = Mathf.InverseLerp(0f, 50f, footSpeedR);
                    AudioUtility.CreateLinkedAudioSyncUpdate("weight", massValue, footstepTransformRight);
                    AudioUtility.CreateLinkedAudioSyncUpdate("velocity", valueFootVelocity, footstepTransformRight);
                    vfx.OnFootfall(true);

                    string footEvent = ScenarioUtility.IsUnitTagged(entity, "in_field_water") ? "mech_foot_water" : "mech_foot";
                    AudioUtility.CreateLinkedAudioEvent(footEvent, footstepTransformRight);
                }
            }

            // Any exact change in the thruster value, however small, is forwarded to the VFX
            // manager once.
            if (thrusterValue != thrusterValueLast)
            {
                thrusterValueLast = thrusterValue;
                vfx.OnThrusterChange(thrusterValue);
            }
        }

        // The contact transform keeps the foot's x and z, takes the root's height and faces the
        // foot's flattened forward. A foot at (1, 0.4, 2) over a root at height 0 gives a contact
        // at (1, 0, 2).
        if (footContactTransformLeft != null && footstepTransformLeft != null)
        {
            Vector3 rootPosition = transform.position;
            Vector3 footPosition = footstepTransformLeft.position;
            Vector3 contactPosition = new Vector3(footPosition.x, rootPosition.y, footPosition.z);
            footContactTransformLeft.forward = UtilityVector3.FlattenAndNormalize(footstepTransformLeft.forward);
            footContactTransformLeft.position = contactPosition;
        }

        if (footContactTransformRight != null && footstepTransformRight != null)
        {
            Vector3 rootPosition = transform.position;
            Vector3 footPosition = footstepTransformRight.position;
            Vector3 contactPosition = new Vector3(footPosition.x, rootPosition.y, footPosition.z);
            footContactTransformRight.forward = UtilityVector3.FlattenAndNormalize(footstepTransformRight.forward);
            footContactTransformRight.position = contactPosition;
        }

        // Copies world position and rotation from each joint to its hardpoint; links missing
        // either end are skipped.
        if (updateOptionalJointSync && jointSyncLinks != null && jointSyncLinks.Count > 0)
        {
            for (int i = 0, iLimit = jointSyncLinks.Count; i < iLimit; i++)
            {
                JointSyncLink link = jointSyncLinks[i];
                if (link.joint == null) continue;
                if (link.hardpoint == null) continue;
                link.hardpoint.position = link.joint.position;
                link.hardpoint.rotation = link.joint.rotation;
            }
        }
    }

    private void UpdateSocketAnims()
    {

    }

    public void OnSocketAnimStart(string socket)
    {
        if (!socketAnimUsed) return;
    }

    private void OnSocketAnimEnd()
    {
    }

    /// <summary>
    /// Order matters: the shader lists must exist before any livery or damage write, the hardpoint
    /// group and socket lookups must exist before the final socket loop calls ClearSubsystemVisuals
    /// and OnSocketVisibility, and the combiner must exist before Combine.
    /// </summary>
    void CheckInitialization()
    {
        if (initialized) return;
        initialized = true;

        // The block is static and shared by every instance; each apply method clears it and fills
        // it again before SetPropertyBlock, so no values carry over from one renderer to the next.
        if (mpb == null) mpb = new MaterialPropertyBlock();

        int locationLimit = UnitHelper.locationShaderArraySize;
        // Lists are built from zeroed arrays so they already hold locationLimit elements; writing
        // through the List indexer needs existing elements.
        propertyValue_ArrayForColorPrimary = new List<Vector4>(new Vector4[locationLimit]);
        propertyValue_ArrayForColorSecondary = new List<Vector4>(new Vector4[locationLimit]);
        propertyValue_ArrayForColorTertiary = new List<Vector4>(new Vector4[locationLimit]);

        propertyValue_ArrayForSmoothnessPrimary = new List<Vector4>(new Vector4[locationLimit]);
        propertyValue_ArrayForSmoothnessSecondary = new List<Vector4>(new Vector4[locationLimit]);
        propertyValue_ArrayForSmoothnessTertiary = new List<Vector4>(new Vector4[locationLimit]);

        propertyValue_ArrayForMetalness = new List<Vector4>(new Vector4[locationLimit]);
        propertyValue_ArrayForEffect = new List<Vector4>(new Vector4[locationLimit]);
        propertyValue_ArrayForDamage = new List<Vector4>(new Vector4[locationLimit]);

        // Every location starts with damage (0, 0, 0, 1): no damage, no critical damage, not
        // hidden, critical limit 1.
        for (int i = 0; i < locationLimit; i++)
        {
            propertyValue_ArrayForDamage[i] = new Vector4(0f, 0f, 0f, 1f);
        }

        // Get all of the hardpoint group links on all socket visual components
        hardpointGroupLinks = new Dictionary<string, Dictionary<string, HardpointGroupLinkMech>>();
        // Socket name to hardpoint group key to link; on a duplicate socket or group key the first
        // entry is kept and a warning is logged.
        for (int s = 0; s < socketVisuals.Count; s++)
        {
            UnitSocketVisualMech visual = socketVisuals[s];
            if (hardpointGroupLinks.ContainsKey(visual.socketName))
            {
                Debug.LogWarning("Duplicate socket key " + visual.socketName + " on unit prefab " + gameObject.name);
            }
            else
            {
                Dictionary<string, HardpointGroupLinkMech> linksInSocket = new Dictionary<string, HardpointGroupLinkMech>();
                hardpointGroupLinks.Add(visual.socketName, linksInSocket);

                for (int l = 0; l < visual.hardpointGroupLinks.Count; l++)
                {
                    HardpointGroupLinkMech link = visual.hardpointGroupLinks[l];
                    string keyHardpointGroup = link.hardpointGroupKey;

                    if (linksInSocket.ContainsKey(keyHardpointGroup))
                    {
                        Debug.LogWarning("Duplicate hardpoint group key " + keyHardpointGroup + " detected in socket " + visual.socketName + ", entry " + l);
                    }
                    else
                    {
                        linksInSocket.Add(keyHardpointGroup, link);
                    }
                }
            }
        }

        locationLinks = new Dictionary<UnitCustomizationLocation, LocationLink>();
        for (int i = 0; i < locationLinksList.Count; i++)
        {
            locationLinks.Add(locationLinksList[i].location, locationLinksList[i]);
            locationLinksList[i].propertyIndex = UnitHelper.GetLocationIndexInArray(locationLinksList[i].location);
        }

        // Skinned output, so the merged mesh keeps following the body bones; Combine later
        // overwrites uv2 and uv3 with location index and vertex position.
        combiner = new DigitalOpus.MB.Core.MB3_MeshCombinerSingle();
        combiner.doNorm = true;
        combiner.doTan = true;
        combiner.doCol = true;
        combiner.doUV = true;
        combiner.doUV1 = true; // UV1 reserved for lightmap scale/offset
        combiner.doUV3 = true;
        combiner.doUV4 = true; // UV2 and UV3 reserved for additional data - location index and vertex position
        combiner.renderType = DigitalOpus.MB.Core.MB_RenderType.skinnedMeshRenderer;
        combiner.LOG_LEVEL = DigitalOpus.MB.Core.MB2_LogLevel.none;

        // Loaded only while the static field is empty, so later instances reuse it.
        if (projectionMaterial == null)
        {
            projectionMaterial = Resources.Load<Material>("Content/Objects/Units/Materials/UnitProjection");
        }

        // Cached once so Combine can restore the body material after projection mode has replaced
        // it.
        if (materialBodyCached == null)
        {
            materialBodyCached = body.sharedMaterial;
        }

        // Combine reads this list with the same index as visualsIndependent, so that list's order
        // and count must stay as they were at initialization.
        materialsIndependentCached = new List<Material>(visualsIndependent.Count);
        for (int i = 0; i < visualsIndependent.Count; i++)
        {
            MeshRenderer rendererThis = visualsIndependent[i].GetComponent<MeshRenderer>();
            materialsIndependentCached.Add(rendererThis != null && rendererThis.sharedMaterial != null ? rendererThis.sharedMaterial : null);
        }

        body.updateWhenOffscreen = true; // required for IK to work offscreen, at least

        // primaryBones takes every body bone whose name lacks "auto" and is not "joint_root";
        // recordedBones takes the same minus names containing "finger". Final recorded order:
        // torso parent space, filtered bones, left weapon reference, right weapon reference, then
        // sync joints.
        primaryBones = new List<Transform>();
        recordedBones = new List<Transform>();

        if (jointTorsoParentSpace != null) recordedBones.Add(jointTorsoParentSpace);

        if (body.bones == null || body.bones.Length == 0)
        {
            Debug.LogWarning("The base body of the mech contains no bone references, which would make IK unable to run");
        }
        else
        {
            for (int i = 0; i < body.bones.Length; i++)
            {
                Transform bone = body.bones[i];
                if (!bone.name.Contains("auto") && !string.Equals(bone.name, "joint_root"))
                {
                    primaryBones.Add(bone);
                    if (!bone.name.Contains("finger"))
                    {
                        recordedBones.Add(bone);
                    }
                }
            }
        }

        if (jointWeaponLeftLocalReference != null) recordedBones.Add(jointWeaponLeftLocalReference);
        if (jointWeaponRightLocalReference != null) recordedBones.Add(jointWeaponRightLocalReference);

        foreach (var link in jointSyncLinks)
        {
            recordedBones.Add(link.joint);
        }

        // Builds the socket lookups and resets each socket's prefab state: base renderers are
        // activated and holder children removed, so no item visuals are left in place.
        socketVisualsLookup = new Dictionary<string, UnitSocketVisualMech>();
        socketVisualsLookupShareable = new Dictionary<string, UnitSocketVisual>();
        for (int i = 0; i < socketVisuals.Count; i++)
        {
            UnitSocketVisualMech socketVisual = socketVisuals[i];
            socketVisualsLookup.Add(socketVisual.socketName, socketVisual);
            socketVisualsLookupShareable.Add(socketVisual.socketName, socketVisual);

            foreach (var hardpointGroupLink in socketVisual.hardpointGroupLinks)
            {
                foreach (var rendererBase in hardpointGroupLink.renderersBase)
                {
                    if (!rendererBase.gameObject.activeSelf) rendererBase.gameObject.SetActive(true);
                }

                foreach (var visualHolder in hardpointGroupLink.visualHolders)
                {
                    UtilityGameObjects.ClearChildren(visualHolder, false);
                }
            }

            // Gathers renderers under both absent holders, including inactive ones, so ApplyLivery
            // and OnSocketVisibility can push property blocks to them.
            socketVisual.holderAbsentRenderers = new List<MeshRenderer>();
            if (socketVisual.holderAbsentIntact != null)
            {
                var renderers = socketVisual.holderAbsentIntact.GetComponentsInChildren<MeshRenderer>(true);
                if (renderers != null)
                {
                    foreach (var renderer in renderers)
                    {
                        socketVisual.holderAbsentRenderers.Add(renderer);
                    }
                }
            }

            if (socketVisual.holderAbsentDestroyed != null)
            {
                var renderers = socketVisual.holderAbsentDestroyed.GetComponentsInChildren<MeshRenderer>(true);
                if (renderers != null)
                {
                    foreach (var renderer in renderers)
                    {
                        socketVisual.holderAbsentRenderers.Add(renderer);
                    }
                }
            }
        }

        // Sockets
        foreach (var kvp in DataMultiLinker<DataContainerUnitBlueprint>.GetEntry("unit_mech").sockets)
        {
            // Every socket of the "unit_mech" blueprint is cleared and hidden; since socketsHidden
            // starts empty, each call records the socket as hidden, and UpdatePartVisual shows it
            // again when a part arrives.
            var socket = kvp.Key;
            ClearSubsystemVisuals(socket);
            OnSocketVisibility(socket, false);
        }

        // Projection units run without VFX and lights; otherwise both managers are enabled and
        // initialized here.
        if (!projectionMode)
        {
            if (vfx != null)
            {
                vfx.enabled = true;
                vfx.Initialize();
            }

            if (lightManager != null)
            {
                lightManager.enabled = true;
                lightManager.Initialize();
            }
        }
        else
        {
            if (vfx != null)
            {
                vfx.enabled = false;
            }

            if (lightManager != null)
            {
                lightManager.enabled = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the unit's look: invalid or non-unit entities are ignored, the merged flag is
    /// cleared, visuals are rebuilt per socket, and in combined mode the merge runs before livery
    /// because ApplyLivery writes to the renderer Combine produces.
    /// </summary>
    public void ApplyUnit(PersistentEntity unit)
    {
        if (unit == null || !unit.isUnitTag || !unit.hasDataLinkUnitBlueprint) return;

        CheckInitialization();
        merged = false;

        DataContainerUnitBlueprint blueprint = unit.dataLinkUnitBlueprint.data;
        HashSet<EquipmentEntity> partsInUnit = EquipmentUtility.GetPartsInUnit(unit);
        // Kept for non-combined material updates, which fetch the persistent entity again by this
        // ID.
        unitPersistentID = unit.id.id;

        UpdateAllPartVisuals(blueprint, partsInUnit);

        if (combinerUsed)
        {
            Combine();
            ApplyLivery(unit, partsInUnit);
        }

        // The hierarchy has just changed, so an AnimationClipHelper on the same object is asked to
        // find its transforms again.
        AnimationClipHelper clipHelper = this.gameObject.GetComponent<AnimationClipHelper>();
        if (clipHelper != null)
        {
            clipHelper.FindAllTransforms();
        }
    }

    /// <summary>
    /// Groups parts by socket, then visits every blueprint socket that has hardpoint groups and
    /// calls UpdatePartVisual with its part, or with null so the socket is cleared.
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

        // Parts without a parent unit component cannot be placed and are skipped with a warning.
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

        foreach (var kvp in blueprint.sockets)
        {
            string socketKey = kvp.Key;

            if (!hardpointGroupLinks.ContainsKey(socketKey))
            {
                Debug.LogWarning("Failed to find the socket " + socketKey + " in the unit visual instance link collection" + " | " + gameObject.name);
                continue;
            }

            UpdatePartVisual
            (
                socketKey,
                partsToApplyPerSocket.ContainsKey(socketKey) ? partsToApplyPerSocket[socketKey] : null,
                true,
                false,
                false
            );
        }
    }

    /// <summary>
    /// Records which part occupies the socket, clears all its visuals, sets visibility, then builds
    /// one visual set per subsystem at that subsystem's hardpoint.
    /// </summary>
    public void UpdatePartVisual(string socket, EquipmentEntity part, bool updatePreview = true, bool partHighlight = false, bool partAnim = false)
    {
        var subsystems = EquipmentUtility.GetSubsystemsInPart(part);

        // Record the slot state

        int idPart = part != null ? part.id.id : IDUtility.invalidID;
        if (!partIDs.ContainsKey(socket))
        {
            partIDs.Add(socket, idPart);
        }
        else
        {
            partIDs[socket] = idPart;
        }

        ClearSubsystemVisuals(socket);

        // Handle default or legacy fallback no-part visuals

        if (part == null || subsystems.Count == 0)
        {
            // An empty socket is hidden in combined mode, so its absent holders can show; without
            // the combiner it stays visible so its base renderers remain enabled.
            OnSocketVisibility(socket, !combinerUsed);
            return;
        }

        // Integrity is stored before the visibility change because OnSocketVisibility reads it to
        // pick the destroyed or intact absent holder and to compute damage.
        float integrityNormalized = part.hasIntegrityNormalized ? part.integrityNormalized.f : 1f;
        socketsIntegrities[socket] = integrityNormalized;
        
        OnSocketVisibility(socket, true);

        foreach (EquipmentEntity subsystem in subsystems)
        {
            string attachmentInfo = subsystem.subsystemParentPart.hardpoint;
            UpdateSubsystemVisual(socket, attachmentInfo, part, subsystem, partHighlight);
        }

        if (partAnim)
        {
            OnSocketAnimStart(socket);
        }
    }

    /// <summary>
    /// Does nothing before initialization; afterwards clears visuals in every known socket.
    /// </summary>
    public void ClearAllVisuals()
    {
        if (socketVisualsLookup == null) return;
        
        foreach (var kvp in socketVisualsLookup)
        {
            var socket = kvp.Key;
            ClearSubsystemVisuals(socket);
        }
    }

    /// <summary>
    /// With no hardpointSelected, clears the whole socket: base renderers of every group are
    /// reactivated, activation links cleared, and items removed by destroying holder children in
    /// combined mode or returning them to the pool otherwise.
    /// </summary>
    private void ClearSubsystemVisuals(string socket, string hardpointSelected = null, HardpointGroupLinkMech hardpointGroupLinkSelected = null)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
        {
            return;
        }

        UnitSocketVisualMech socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null)
        {
            return;
        }

        if (hardpointSelected == null)
        {
            foreach (var hardpointGroupLink in socketVisual.hardpointGroupLinks)
            {
                foreach (var rendererBase in hardpointGroupLink.renderersBase)
                {
                    if (!rendererBase.gameObject.activeSelf)
                    {
                        rendererBase.gameObject.SetActive(true);
                        if (logUpdate) Debug.Log("ClearSubsystemVisuals | " + socket + " | Activating base renderer " + rendererBase.name);
                    }
                }

                if (socketVisual.activationLinks != null) socketVisual.activationLinks.Clear();

                if (combinerUsed)
                {
                    socketVisual.visuals.Clear();

                    foreach (var visualHolder in hardpointGroupLink.visualHolders)
                    {
                        UtilityGameObjects.ClearChildren(visualHolder, false);
                    }
                }
                else
                {
                    foreach (var kvpVisual in socketVisual.visuals)
                    {
                        List<ItemVisual> visualComponentList = kvpVisual.Value;
                        foreach (var itemVisual in visualComponentList)
                        {
                            EquipmentVisualHelper.ReturnVisual(itemVisual);
                        }
                    }
                    socketVisual.visuals.Clear();
                }
            }
        }
        else
        {
            // Single-hardpoint mode: hardpointGroupLinkSelected must be given, only its base
            // renderers are reactivated and only this hardpoint's visuals are destroyed or
            // returned.
            foreach (var rendererBase in hardpointGroupLinkSelected.renderersBase)
            {
                if (!rendererBase.gameObject.activeSelf)
                {
                    rendererBase.gameObject.SetActive(true);
                    if (logUpdate) Debug.Log("ClearSubsystemVisuals | " + socket + " / " + hardpointSelected + " | Activating base renderer " + rendererBase.name);
                }
            }

            if (combinerUsed)
            {
                if (socketVisual.visuals.ContainsKey(hardpointSelected))
                {
                    foreach (var visualItem in socketVisual.visuals[hardpointSelected])
                    {
                        UnityEngine.Object.Destroy(visualItem);
                    }
                    socketVisual.visuals.Remove(hardpointSelected);
                }
            }
            else
            {
                if (socketVisual.visuals.ContainsKey(hardpointSelected))
                {
                    foreach (var visualItem in socketVisual.visuals[hardpointSelected])
                    {
                        EquipmentVisualHelper.ReturnVisual(visualItem);
                    }
                    socketVisual.visuals.Remove(hardpointSelected);
                }
            }
        }

    }

    /// <summary>
    /// Resolves hardpoint data, its visual group and the group link, clears that hardpoint, then
    /// spawns processed visuals and attachments. A null subsystem leaves the hardpoint empty;
    /// without the combiner, materials are applied at once because no merge follows.
    /// </summary>
    public void UpdateSubsystemVisual(string socket, string hardpoint, EquipmentEntity part, EquipmentEntity subsystem, bool partHighlight = false)
    {
        if (string.IsNullOrEmpty(socket) || string.IsNullOrEmpty(hardpoint))
        {
            return;
        }

        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
        {
            return;
        }

        UnitSocketVisualMech socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null)
        {
            return;
        }
        
        if (!hardpointGroupLinks.ContainsKey(socket))
        {
            Debug.LogWarning("Failed to find the socket " + socket + " in the mech visual instance link collection");
            return;
        }
        
        var info = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpoint);
        if (info == null)
        {
            Debug.LogWarning("Failed to find hardpoint info " + hardpoint);
            return;
        }

        // Hardpoints without a visual group are skipped silently; internal hardpoints also skip
        // the missing-group warning.
        string key = info.visualGroup;
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        Dictionary<string, HardpointGroupLinkMech> linksInSocket = hardpointGroupLinks[socket];
        if (!linksInSocket.ContainsKey(key))
        {
            if (!info.isInternal) Debug.LogWarning("Failed to find the hardpoint group " + socket + "/" + key + " (from hardpoint " + hardpoint + "), unable to display any subsystems belonging to that hardpoint");
            return;
        }

        HardpointGroupLinkMech linkInGroup = linksInSocket[key];

        // Clearing first keeps repeated calls for the same hardpoint from stacking visuals.
        ClearSubsystemVisuals(socket, hardpoint, linkInGroup);

        if (!socketVisual.visuals.ContainsKey(hardpoint))
        {
            socketVisual.visuals.Add(hardpoint, new List<ItemVisual>());
        }
        
        List<ItemVisual> visualComponentList = socketVisual.visuals[hardpoint];
        visualComponentList.Clear();

        if (subsystem == null)
        {
            return;
        }

        var dataContainer = subsystem.dataLinkSubsystem.data;

        var elements = dataContainer.visualsProcessed;
        bool visualElementsPresent = elements != null && elements.Count > 0;
        
        var elementsAttachments = dataContainer.attachmentsProcessed;
        bool elementsAttachmentsPresent = elementsAttachments != null && elementsAttachments.Count > 0;

        if (!visualElementsPresent && !elementsAttachmentsPresent) return;

        List<Transform> holders = linkInGroup.visualHolders;
        if (holders == null || holders.Count == 0)
        {
            if (!info.isInternal) Debug.LogWarning("Failed to get holders (null or empty collection) for subsystem " + dataContainer.key + " meant for hardpoint " + socket + "/" + hardpoint + " in the mech visual instance " + transform.parent.name);
            return;
        }

        // The "vis_base_hidden" flag keeps the matching base renderer off even when the item does
        // not include its own base.
        bool baseHidden = dataContainer.IsFlagPresent("vis_base_hidden");

        if (visualElementsPresent)
        {
            for (int s = 0; s < elements.Count; s++)
            {
                string key2 = elements[s];
                // Plain visuals use their list position as the visual index, which selects the
                // holder and the base renderer, with no offset, rotation or centering and with
                // activation links collected.
                VisualizeElement(key2, dataContainer.key, socket, info, linkInGroup, s, Vector3.zero, Vector3.zero, Vector3.one, visualComponentList, socketVisual.activationLinks, combinerUsed, false, true, baseHidden);
            }
        }

        if (elementsAttachmentsPresent)
        {
            foreach (KeyValuePair<string, DataBlockSubsystemAttachment> kvp in elementsAttachments)
            {
                var attachment = kvp.Value;
                if (attachment != null)
                {
                    string key2 = attachment.key;
                    // Every attachment uses visual index 0, so it goes to the first holder and may
                    // toggle the first base renderer, and it uses its own position, rotation,
                    // scale, centering and activation settings.
                    VisualizeElement(key2, dataContainer.key, socket, info, linkInGroup, 0, attachment.position, attachment.rotation, attachment.scale, visualComponentList, socketVisual.activationLinks, combinerUsed, attachment.centered, attachment.activated, baseHidden);
                }
            }
        }

        if (!combinerUsed)
        {
            PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);
            ApplyMaterialToSubsystem(unitPersistent, socket, hardpoint, part, subsystem, null, null, null, partHighlight);
        }
    }

    /// <summary>
    /// Places one item at a hardpoint group: picks a holder, obtains a fresh copy in combined mode
    /// or a pooled visual otherwise, poses it, applies pod, headlight and back bone overrides,
    /// toggles the matching base renderer and records activation links.
    /// </summary>
    private void VisualizeElement(string visualKey, string subsystemKey, string socket, DataContainerSubsystemHardpoint hardpointInfo, HardpointGroupLink hardpointGroupLink, int visualIndex, Vector3 position, Vector3 rotation, Vector3 scale, List<ItemVisual> visualsList, List<ItemActivationLink> activationLinks, bool combined, bool centered, bool activated, bool baseHidden)
    {
        if (string.IsNullOrEmpty(visualKey) || hardpointInfo == null || hardpointGroupLink == null || visualsList == null)
        {
            return;
        }

        List<Transform> holders = hardpointGroupLink.visualHolders;
        if (holders == null || holders.Count == 0)
        {
            if (!hardpointInfo.isInternal) Debug.LogWarning("Failed to get holders (null or empty collection) for subsystem " + subsystemKey + " meant for hardpoint " + socket + "/" + hardpointInfo.key + " in the mech visual instance " + transform.parent.name);
            return;
        }

        // With holderPerVisual, the visual index selects the holder; otherwise everything goes to
        // holder 0. Visual index 2 with two holders is out of range and only logs a warning.
        int holderIndex = hardpointGroupLink.holderPerVisual ? visualIndex : 0;
        if (!UtilityMath.IsValidIndex(holderIndex, holders))
        {
            Debug.LogWarning("Subsystem " + subsystemKey + " can't be visualized in hardpoint " + hardpointInfo.key + " | Used index: " + holderIndex + " | Holder count: " + holders.Count + " | Holder per visual: " + hardpointGroupLink.holderPerVisual);
            return;
        }
        
        Transform holder = holders[holderIndex];
        if (holder == null)
        {
            Debug.LogWarning("Subsystem " + subsystemKey + " could not add a visual " + holder + " to hardpoint " + hardpointInfo.key + " due to holder " + holderIndex + " being null");
            return;
        }

        ItemVisual item = null;
        if (combined)
        {
            ItemVisual itemPrefab = ItemHelper.GetVisual(visualKey);
            if (itemPrefab == null)
            {
                Debug.LogWarning("Subsystem " + subsystemKey + " failed to fetch visual prefab " + visualIndex + " named " + visualKey);
                return;
            }
            item = UnityEngine.Object.Instantiate(itemPrefab.gameObject).GetComponent<ItemVisual>();
            item.CheckInitialization();
        }
        else
        {
            item = EquipmentVisualHelper.RequestVisual(visualKey);
        }

        if (item == null)
        {
            Debug.LogWarning("Subsystem " + subsystemKey + " failed to instantiate visual prefab named " + visualKey);
            return;
        }

        visualsList.Add(item);

        Transform itemTransform = item.transform;
        
        Quaternion rotationAdditional = Quaternion.Euler(rotation);

        // Centering subtracts the rotated, scaled bounds center: a center of (0, 0.5, 0) at scale
        // 2 with no rotation moves the position by (0, -1, 0).
        if (centered)
        {
            if (item.renderers != null && item.renderers.Count > 0)
            {
                Bounds totalBounds = item.GetRendererBounds();
                Vector3 offset = new Vector3(totalBounds.center.x * scale.x, totalBounds.center.y * scale.y, totalBounds.center.z * scale.z);
                position -= rotationAdditional * offset;
            }     
        }
        
        itemTransform.name = visualKey;
        itemTransform.parent = holder;
        // Local pose is the item's custom offset, if it has one, plus the requested position;
        // rotation is the custom rotation followed by the extra rotation, and scale replaces the
        // prefab's own.
        itemTransform.localPosition = (item.customTransform ? item.customPosition : Vector3.zero) + position;
        itemTransform.localRotation = (item.customTransform ? Quaternion.Euler(item.customRotation) : Quaternion.identity) * rotationAdditional;
        itemTransform.localScale = scale;
        
        // Moves the head light holder once to the override's current world position; it does not
        // follow the item afterwards.
        if (item.headlightOverrideTransform != null && lightManager != null && lightManager.headHolder != null)
        {
            lightManager.headHolder.transform.position = item.headlightOverrideTransform.position;
        }

        // The pod bone follows an item's pod override only for the "core" socket.
        if (item.podOverrideTransform != null && string.Equals(socket, "core") && this.podBone != null)
        {
            podBone.position = item.podOverrideTransform.position;
            podBone.rotation = item.podOverrideTransform.rotation;
        }

        if (item.attachmentsLanding != null && item.attachmentsLanding.Count > 0)
        {
            var attachmentFirst = item.attachmentsLanding[0];
            var attachmentOrigin = attachmentFirst.holder;
            if (backBone != null && attachmentOrigin != null)
            {
                backBone.position = attachmentOrigin.position;
                backBone.rotation = attachmentOrigin.rotation;
            }
        }

        if (!combinerUsed && item.renderers != null)
        {
            for (int r = 0; r < item.renderers.Count; r++)
            {
                MeshRenderer rendererThis = item.renderers[r];
                if (rendererThis == null) continue;
                renderersDisposable.Add(rendererThis);
            }
        }
        
        // The base renderer at the same index stays active only when the item lacks its own base
        // and the subsystem does not hide it; ClearSubsystemVisuals reactivates it later.
        if (hardpointGroupLink.visualsAffectBody && UtilityMath.IsValidIndex(visualIndex, hardpointGroupLink.renderersBase))
        {
            Renderer rendererBase = hardpointGroupLink.renderersBase[visualIndex];
            bool activate = !item.includesBase && !baseHidden;
            rendererBase.gameObject.SetActive(activate);
        }

        // Links are appended without duplicates; GetFXTransform cycles through this list.
        if (activated && activationLinks != null && item.activationLinks != null && item.activationLinks.Count > 0)
        {
            for (int l = 0, lLimit = item.activationLinks.Count; l < lLimit; l++)
            {
                ItemActivationLink linkItem = item.activationLinks[l];
                if (activationLinks != null && !activationLinks.Contains(linkItem))
                {
                    activationLinks.Add(linkItem);
                }
            }
        }
    }
    
    /// <summary>
    /// Combined mode fills every location with the "default" livery, overlays the unit's livery,
    /// applies part or subsystem liveries to their group's location indexes, then pushes the arrays
    /// to absent holder renderers and the merged renderer; otherwise liveries are applied per
    /// socket.
    /// </summary>
    public void ApplyLivery(PersistentEntity unitPersistent, HashSet<EquipmentEntity> parts, string liveryOverrideForUnit = null)
    {
        if (combinerUsed)
        {
            DataContainerEquipmentLivery liveryFallback = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry("default");
            if (liveryFallback == null)
            {
                Debug.LogWarning("Failed to get fallback livery data, aborting livery application");
                return;
            }

            int locationLimit = UnitHelper.locationShaderArraySize;
            for (int i = 0; i < locationLimit; i++)
            {
                SetArrayElementsFromLivery(i, liveryFallback);
            }

            // unitPersistent is read without a null check, and every part below must carry a
            // parent unit component.
            if (unitPersistent.hasDataKeyEquipmentLivery)
            {
                DataContainerEquipmentLivery liveryUnit = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(unitPersistent.dataKeyEquipmentLivery.s);
                if (liveryUnit != null)
                {
                    for (int i = 0; i < locationLimit; i++)
                    {
                        SetArrayElementsFromLivery(i, liveryUnit);
                    }
                }
            }

            foreach (EquipmentEntity part in parts)
            {
                string socket = part.partParentUnit.socket;

                HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(part);

                string keyPart = part.hasDataKeyEquipmentLivery ? part.dataKeyEquipmentLivery.s : null;

                foreach (EquipmentEntity subsystem in subsystems)
                {
                    string keySubsystem = subsystem.hasDataKeyEquipmentLivery ? subsystem.dataKeyEquipmentLivery.s : null;
                    string hardpoint = subsystem.subsystemParentPart.hardpoint;

                    // If there's no custom livery on subsystem or part, call it a day and keep the fallback color that was set at the start
                    if (keySubsystem == null && keyPart == null) continue;

                    // Only subsystems with their own or their part's livery key get here;
                    // everything else keeps the unit or default livery set above.
                    DataContainerSubsystemHardpoint info = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpoint);
                    if (info == null)
                    {
                        Debug.LogWarning("Failed to find hardpoint info " + hardpoint);
                        continue;
                    }

                    string keyGroup = info.visualGroup;
                    if (string.IsNullOrEmpty(keyGroup))
                    {
                        if (logUpdate) Debug.LogWarning("Hardpoint info for " + hardpoint + " contains no valid group key, unable to display any subsystems belonging to that hardpoint");
                        continue;
                    }

                    // The socket must be known to hardpointGroupLinks, or the indexer throws.
                    Dictionary<string, HardpointGroupLinkMech> linksInSocket = hardpointGroupLinks[socket];
                    if (!linksInSocket.ContainsKey(keyGroup))
                    {
                        if (!info.isInternal) Debug.LogWarning("Failed to find the hardpoint group " + socket + "/" + keyGroup + " (from hardpoint " + hardpoint + "), unable to display any subsystems belonging to that hardpoint");
                        continue;
                    }

                    HardpointGroupLinkMech linkInGroup = linksInSocket[keyGroup];
                    // The group's boneIndexes are used as indexes into the per-location shader
                    // arrays; values outside 0..locationLimit-1 are skipped below.
                    List<int> indexes = linkInGroup.boneIndexes;
                    if (indexes == null || indexes.Count == 0) continue;
                    
                    // The subsystem key wins over the part key: a part keyed "a" with no subsystem
                    // key uses "a". An unknown key leaves the earlier colors in place, and later
                    // subsystems overwrite earlier ones that share an index.
                    DataContainerEquipmentLivery liveryLocationForElement = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(keySubsystem != null ? keySubsystem : keyPart);
                    if (liveryLocationForElement == null) continue;

                    foreach (int index in indexes)
                    {
                        if (index < 0 || index >= locationLimit) continue;
                        SetArrayElementsFromLivery(index, liveryLocationForElement);
                    }
                }
            }
            
            // Absent holder renderers receive the full arrays, including damage.
            foreach (var socketVisual in socketVisuals)
            {
                if (socketVisual.holderAbsentRenderers != null)
                {
                    foreach (var mr in socketVisual.holderAbsentRenderers)
                    {
                        RefreshAndApplyPropertyBlockLegacy(mr);
                    }
                }
            }
            
            // A null merged renderer is ignored by RefreshAndApplyPropertyBlockLegacy.
            RefreshAndApplyPropertyBlockLegacy(rendererMerged);
        }
        else
        {
            foreach (EquipmentEntity part in parts)
            {
                string socket = part.partParentUnit.socket;
                ApplyLiveryToSocket(unitPersistent, socket, part, liveryOverrideForUnit);
            }
        }
    }

    /// <summary>
    /// Non-combined, non-projection path only: applies the chosen livery to every subsystem of the
    /// part; the subsystem override is not forwarded, so subsystem keys come from the entities.
    /// </summary>
    public void ApplyLiveryToSocket(PersistentEntity unitPersistent, string socket, EquipmentEntity part, string liveryOverrideForUnit = null, string liveryOverrideForPart = null)
    {
        if (this.combinerUsed) return;
        if (projectionMode) return;
        if (part == null || !part.isPart) return;

        bool hardpointGroupInfoFound = hardpointGroupLinks.ContainsKey(socket);
        if (!hardpointGroupInfoFound) return;

        HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(part);
        foreach (EquipmentEntity subsystem in subsystems)
        {
            string hardpoint = subsystem.subsystemParentPart.hardpoint;

            // Get the final livery key to apply on the subsystem
            ApplyMaterialToSubsystem(unitPersistent, socket, hardpoint, part, subsystem, liveryOverrideForUnit, liveryOverrideForPart);
        }
    }

    /// <summary>
    /// Chooses a livery key by priority subsystem, then part, then unit, then "default", writes
    /// damage and livery into element 0, and sends one block in override mode to the hardpoint's
    /// item renderers and, when the group affects the body, its base renderers.
    /// </summary>
    public void ApplyMaterialToSubsystem(PersistentEntity unitPersistent, string socket, string hardpoint, EquipmentEntity part, EquipmentEntity subsystem, string liveryOverrideForUnit = null, string liveryOverrideForPart = null, string liveryOverrideForSubsystem = null, bool partHighlight = false)
    {
        if (this.combinerUsed) return;
        if (projectionMode) return;
        if (part == null || !part.isPart) return;
        if (subsystem == null || !subsystem.isSubsystem) return;

        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket))
        {
            return;
        }

        UnitSocketVisualMech socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null)
        {
            return;
        }

        var info = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpoint);
        if (info == null)
        {
            Debug.LogWarning("Failed to find hardpoint info " + hardpoint);
            return;
        }

        if (!hardpointGroupLinks.ContainsKey(socket))
        {
            Debug.LogWarning("Failed to find the socket " + socket + " in the mech visual instance link collection");
            return;
        }

        string key = info.visualGroup;
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        Dictionary<string, HardpointGroupLinkMech> linksInSocket = hardpointGroupLinks[socket];
        if (!linksInSocket.ContainsKey(key))
        {
            if (!info.isInternal) Debug.LogWarning("Failed to find the hardpoint group " + socket + "/" + key + " (from hardpoint " + hardpoint + "), unable to display any subsystems belonging to that hardpoint");
            return;
        }

        HardpointGroupLinkMech linkInGroup = linksInSocket[key];

        string keyFinal = null;

        // Overrides take precedence over entity data, but an empty override counts as no key
        // below: a part override of "" on a part keyed "x" falls through to the unit's livery.
        string keyLiveryUnit = liveryOverrideForUnit != null ? liveryOverrideForUnit : unitPersistent.hasDataKeyEquipmentLivery ? unitPersistent.dataKeyEquipmentLivery.s : null;
        string keyLiveryPart = liveryOverrideForPart != null ? liveryOverrideForPart : part.hasDataKeyEquipmentLivery ? part.dataKeyEquipmentLivery.s : null;
        string keyLiveryElement = liveryOverrideForSubsystem != null ? liveryOverrideForSubsystem : subsystem.hasDataKeyEquipmentLivery ? subsystem.dataKeyEquipmentLivery.s : null;
        // Highest rating of part and subsystem, 0 when neither has one; only the highlight pulse
        // uses it.
        int rating = Mathf.Max(part.hasRating ? part.rating.i : 0, subsystem.hasRating ? subsystem.rating.i : 0);
        
        if (!string.IsNullOrEmpty(keyLiveryElement))
        {
            keyFinal = keyLiveryElement;
        }
        else if (!string.IsNullOrEmpty(keyLiveryPart))
        {
            keyFinal = keyLiveryPart;
        }
        else if (!string.IsNullOrEmpty(keyLiveryUnit))
        {
            keyFinal = keyLiveryUnit;
        }
        else
        {
            keyFinal = "default";
        }
        
        if (logUpdate) Debug.LogWarning("Livery update on " + socket + "/" + hardpoint + " subsystem " + IDUtility.ToLog(subsystem) + " | Livery on part: " + keyLiveryPart + " (" + (liveryOverrideForPart != null ? "from override" : "from entity") + ") | Livery on subsystem: " + keyLiveryElement + " (" + (liveryOverrideForSubsystem != null ? "from override" : "from entity") + ") | Final key: " + keyFinal);

        // An unknown final key falls back to "default"; if that is missing too, nothing is
        // applied.
        var entryLocationForElement = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(keyFinal);
        if (entryLocationForElement == null)
        {
            entryLocationForElement = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry("default");
            if (entryLocationForElement == null)
            {
                return;
            }
        }

        // Update damage visual state

        bool socketVisible = !socketsHidden.Contains(socket);
        // Damage inputs for this socket: integrity defaults to 1 and destruction progress to 0
        // when nothing has been recorded.
        float integrityNormalized = socketsIntegrities.ContainsKey(socket) ? socketsIntegrities[socket] : 1f;
        float damageCritical = socketsDestructionProgress.ContainsKey(socket) ? socketsDestructionProgress[socket] : 0f;

        // The hardpoint's damage weight and the socket's destruction multiplier shape the damage
        // vector; see SetArrayElementsFromDamage.
        float damageVisualWeight = info.damageWeight;
        float damageCriticalLimit = socketVisual.destructionShaderMultiplier;
        SetArrayElementsFromDamage(0, socketVisible, integrityNormalized, damageCritical, damageVisualWeight, damageCriticalLimit);

        SetArrayElementsFromLivery(0, entryLocationForElement);

        // Cleared because the static block may still hold values from the last renderer it was
        // prepared for.
        mpb.Clear();
        
        mpb.SetFloat(propertyID_ArrayOverrideMode, 1f);
        mpb.SetFloat(propertyID_ArrayOverrideIndex, 0f);

        mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);

        mpb.SetVectorArray(propertyID_ArrayForColorPrimary, propertyValue_ArrayForColorPrimary);
        mpb.SetVectorArray(propertyID_ArrayForColorSecondary, propertyValue_ArrayForColorSecondary);
        mpb.SetVectorArray(propertyID_ArrayForColorTertiary, propertyValue_ArrayForColorTertiary);

        mpb.SetVectorArray(propertyID_ArrayForSmoothnessPrimary, propertyValue_ArrayForSmoothnessPrimary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessSecondary, propertyValue_ArrayForSmoothnessSecondary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessTertiary, propertyValue_ArrayForSmoothnessTertiary);

        mpb.SetVectorArray(propertyID_ArrayForMetalness, propertyValue_ArrayForMetalness);
        mpb.SetVectorArray(propertyID_ArrayForEffect, propertyValue_ArrayForEffect);
        mpb.SetVectorArray(propertyID_ArrayForDamage, propertyValue_ArrayForDamage);

        if (propertyValue_PaintTex != null) mpb.SetTexture(propertyID_PaintTex, propertyValue_PaintTex);

        mpb.SetFloat(propertyID_PixelOverlayIntensity, 0f);

        if (logUpdate) Debug.LogWarning("Applying per subsystem customization to hardpoint: " + hardpoint + " | Profile: " + entryLocationForElement.key);

        // Only the visuals spawned at this hardpoint are recolored, not the rest of the socket.
        if (!combinerUsed && socketVisual.visuals != null && socketVisual.visuals.ContainsKey(hardpoint))
        {
            var itemVisualList = socketVisual.visuals[hardpoint];
            foreach (var itemVisual in itemVisualList)
            {
                if (itemVisual == null) continue;
                
                // Parts such as MASS heatsinks have more than one renderer, no need to copy per-instance smoothness across all as those are designer convenience
                if (itemVisual.renderers != null)
                {
                    foreach (var mr in itemVisual.renderers)
                    {
                        mr.SetPropertyBlock(mpb);
                        // Highlighting asks the customization helper to pulse each renderer with
                        // the same block and rating.
                        if (partHighlight) HQHelperRoot.ins.helperUnitCustomization.partHighlight.Pulse(mr, mpb, rating);
                    }
                }
            }
        }

        // Base renderers of the group share the block only when the group is marked as affecting
        // the body.
        if (linkInGroup.visualsAffectBody)
        {
            foreach (Renderer rendererBase in linkInGroup.renderersBase)
            {
                rendererBase.SetPropertyBlock(mpb);
                if (partHighlight) HQHelperRoot.ins.helperUnitCustomization.partHighlight.Pulse(rendererBase, mpb, rating);
            }
        }
    }

    /// <summary>
    /// Writes one location: colors become (r, g, b, a) with alpha as a factor, material vectors are
    /// stored whole, their w components are gathered into metalness, and the effect vector is
    /// copied. Material w values 0.2, 0.5 and 0.9 give metalness (0.2, 0.5, 0.9, 0). The index must
    /// be inside the list range.
    /// </summary>
    void SetArrayElementsFromLivery(int index, DataContainerEquipmentLivery container)
    {
        Color unpackedPrimary = container.colorPrimary;
        float factorPrimary = container.colorPrimary.a;
        Vector4 unifiedPrimary = new Vector4(unpackedPrimary.r, unpackedPrimary.g, unpackedPrimary.b, factorPrimary);

        Color unpackedSecondary = container.colorSecondary;
        float factorSecondary = container.colorSecondary.a;
        Vector4 unifiedSecondary = new Vector4(unpackedSecondary.r, unpackedSecondary.g, unpackedSecondary.b, factorSecondary);

        Color unpackedTertiary = container.colorTertiary;
        float factorTertiary = container.colorTertiary.a;
        Vector4 unifiedTertiary = new Vector4(unpackedTertiary.r, unpackedTertiary.g, unpackedTertiary.b, factorTertiary);

        propertyValue_ArrayForColorPrimary[index] = unifiedPrimary;
        propertyValue_ArrayForColorSecondary[index] = unifiedSecondary;
        propertyValue_ArrayForColorTertiary[index] = unifiedTertiary;


        Vector4 vectorSmoothnessPrimary = container.materialPrimary;
        Vector4 vectorSmoothnessSecondary = container.materialSecondary;
        Vector4 vectorSmoothnessTertiary = container.materialTertiary;

        propertyValue_ArrayForSmoothnessPrimary[index] = vectorSmoothnessPrimary;
        propertyValue_ArrayForSmoothnessSecondary[index] = vectorSmoothnessSecondary;
        propertyValue_ArrayForSmoothnessTertiary[index] = vectorSmoothnessTertiary;


        Vector4 vectorMetalness = new Vector4(vectorSmoothnessPrimary.w, vectorSmoothnessSecondary.w, vectorSmoothnessTertiary.w, 0f);

        propertyValue_ArrayForMetalness[index] = vectorMetalness;

        Vector4 vectorEffect = container.effect;

        propertyValue_ArrayForEffect[index] = vectorEffect;
    }

    /// <summary>
    /// Produces (damage, critical damage, hidden flag, critical limit). Integrity 0.4 with weight
    /// 0.5 gives Lerp(1, 0.4, 0.5) = 0.7, so damage = 0.3 * 0.69 = 0.207; a hidden socket sets the
    /// flag to 1, the limit to 1 and critical damage to hiddenSocketDamageCritical.
    /// </summary>
    void SetArrayElementsFromDamage(int index, bool socketVisible, float integrityNormalized, float damageCritical, float damageVisualWeight, float damageCriticalLimit)
    {
        float integrityNormalizedClamped = Mathf.Lerp(1f, Mathf.Clamp01(integrityNormalized), damageVisualWeight);
        float damageCurrent = (1f - integrityNormalizedClamped) * damageCeiling;
        float wireframeHidden = 0f;

        if (!socketVisible)
        {
            wireframeHidden = 1f;
            damageCriticalLimit = 1f;
            damageCritical = hiddenSocketDamageCritical;
        }
        
        propertyValue_ArrayForDamage[index] = new Vector4(
            damageCurrent,
            damageCritical,
            wireframeHidden,
            damageCriticalLimit);
    }

    /// <summary>
    /// Sends the full per-location arrays with override mode 0 to one renderer; null renderers are
    /// ignored. With updateDamage false the block carries no damage array at all, because the block
    /// was just cleared.
    /// </summary>
    void RefreshAndApplyPropertyBlockLegacy(Renderer mr, bool updateDamage = true)
    {
        if (mr == null) return;

        mpb.Clear();

        mpb.SetFloat(propertyID_ArrayOverrideMode, 0f);
        mpb.SetFloat(propertyID_ArrayOverrideIndex, 0f);

        mpb.SetColor(propertyID_OverheatColor, propertyValue_OverheatColor);

        mpb.SetVectorArray(propertyID_ArrayForColorPrimary, propertyValue_ArrayForColorPrimary);
        mpb.SetVectorArray(propertyID_ArrayForColorSecondary, propertyValue_ArrayForColorSecondary);
        mpb.SetVectorArray(propertyID_ArrayForColorTertiary, propertyValue_ArrayForColorTertiary);

        mpb.SetVectorArray(propertyID_ArrayForSmoothnessPrimary, propertyValue_ArrayForSmoothnessPrimary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessSecondary, propertyValue_ArrayForSmoothnessSecondary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessTertiary, propertyValue_ArrayForSmoothnessTertiary);

        mpb.SetVectorArray(propertyID_ArrayForMetalness, propertyValue_ArrayForMetalness);
        mpb.SetVectorArray(propertyID_ArrayForEffect, propertyValue_ArrayForEffect);
        if (updateDamage) mpb.SetVectorArray(propertyID_ArrayForDamage, propertyValue_ArrayForDamage);
        
        if (propertyValue_PaintTex != null) mpb.SetTexture(propertyID_PaintTex, propertyValue_PaintTex);

        mpb.SetFloat(propertyID_PixelOverlayIntensity, 0f);
        mr.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Rebuilds the merged mesh: swaps materials for projection mode, destroys the previous result,
    /// merges body, independent objects, active base renderers and all item renderers, then maps
    /// each bone to a location and writes location index and local position into uv2 and uv3.
    /// </summary>
    public void Combine()
    {
        if (!combinerUsed) return;

        if (projectionMode)
        {
            // Use projection material on all body parts - let affected renderers keep their rigs. Remove renderers without material or with decal shaders.

            foreach (var kvp in socketVisualsLookup)
            {
                UnitSocketVisualMech socketVisual = kvp.Value;

                foreach (var kvp2 in socketVisual.visuals)
                {
                    foreach (ItemVisual visual in kvp2.Value)
                    {
                        foreach (Renderer rendererThis in visual.GetComponentsInChildren<Renderer>(true))
                        {
                            // Renderers without a material or using a shader whose name ends in
                            // "Decal" are destroyed; all others get the projection material.
                            if (rendererThis.sharedMaterial == null || rendererThis.sharedMaterial.shader.name.EndsWith("Decal"))
                            {
                                UnityEngine.Object.Destroy(rendererThis);
                            }
                            else
                            {
                                rendererThis.sharedMaterial = projectionMaterial;
                            }
                        }
                    }
                }

                foreach (var link in socketVisual.hardpointGroupLinks)
                {
                    if (link.renderersBase != null)
                    {
                        for (int i = (link.renderersBase.Count - 1); i >= 0; i--)
                        {
                            Renderer rendererBase = link.renderersBase[i];
                            if (rendererBase == null) continue;
                            rendererBase.sharedMaterial = projectionMaterial;
                        }
                    }
                }
            }
        }

        // Outside projection mode the cached materials are restored, so switching projectionMode
        // off and combining again brings back the originals.
        body.sharedMaterial = projectionMode ? projectionMaterial : materialBodyCached;
        for (int i = 0; i < visualsIndependent.Count; i++)
        {
            MeshRenderer rendererThis = visualsIndependent[i].GetComponent<MeshRenderer>();
            if (rendererThis != null)
            {
                rendererThis.sharedMaterial = projectionMode ? projectionMaterial : materialsIndependentCached[i];
            }
        }

        if (combiner != null)
        {
            // The previous combined mesh is destroyed so repeated ApplyUnit calls do not pile up
            // meshes.
            combiner.DestroyMesh();
        }
        
        objectsAdded.Clear();
        
        if (body != null)
        {
            objectsAdded.Add(body.gameObject);
        }

        objectsAdded.AddRange(visualsIndependent);

        foreach (var kvp in socketVisualsLookup)
        {
            UnitSocketVisualMech socketVisual = kvp.Value;
            
            foreach (var link in socketVisual.hardpointGroupLinks)
            {
                if (link.renderersBase != null)
                {
                    for (int i = (link.renderersBase.Count - 1); i >= 0; i--)
                    {
                        Renderer rendererBase = link.renderersBase[i];
                        if (rendererBase == null) continue;

                        // Only active base renderers are merged; those turned off by
                        // VisualizeElement, because the item brings its own base or the base is
                        // hidden, are left out.
                        if (rendererBase.gameObject.activeSelf)
                        {
                            GameObject objectThis = rendererBase.gameObject;
                            objectsAdded.Add(objectThis);
                            if (logMerging) Debug.Log(string.Format("+{0}: Adding base object {1}/{2} to combined mesh", objectsAdded.Count, objectThis.transform.parent.name, objectThis.transform.name));
                        }
                    }
                }
            }

            foreach (var kvp2 in socketVisual.visuals)
            {
                foreach (ItemVisual visual in kvp2.Value)
                {
                    // All item renderers are merged, including those on inactive children.
                    foreach (Renderer rendererThis in visual.GetComponentsInChildren<Renderer>(true))
                    {
                        GameObject objectThis = rendererThis.gameObject;
                        objectsAdded.Add(objectThis);
                        if (logMerging) Debug.Log(string.Format("+{0}: Adding disposable object {1}/{2} to combined mesh", objectsAdded.Count, objectThis.transform.parent.name, objectThis.transform.name));
                    }
                }
            }
        }

        // The gathered objects are added with no deletions, and Apply builds the result.
        combiner.AddDeleteGameObjects(objectsAdded.ToArray(), null, true);
        combiner.Apply();
        
        combiner.resultSceneObject.transform.parent = holderMerged.transform;

        rendererMerged = holderMerged.GetComponentInChildren<SkinnedMeshRenderer>();
        if (rendererMerged == null)
        {
            Debug.Log("Failed to find skinned mesh renderer result of merging operation");
            return;
        }
        
        rendererMerged.updateWhenOffscreen = true;
        // The merged renderer keeps updating offscreen like the body and is placed on the "Units"
        // layer.
        rendererMerged.gameObject.layer = LayerMask.NameToLayer("Units");

        if (projectionRenderers == null) projectionRenderers = new List<Renderer>();
        else projectionRenderers.Clear();
        projectionRenderers.Add(rendererMerged);

        Mesh mainMesh = rendererMerged.sharedMesh;

        BoneWeight[] boneWeights = mainMesh.boneWeights;
        // Existing uv2 and uv3 data are reused when their length matches the vertex count;
        // otherwise zeroed arrays are used.
        Vector2[] valuesArrayIndexUV = mainMesh.uv2.Length == mainMesh.vertexCount ? mainMesh.uv2 : new Vector2[mainMesh.vertexCount];
        Vector2[] valuesPositionZYUV = mainMesh.uv3.Length == mainMesh.vertexCount ? mainMesh.uv3 : new Vector2[mainMesh.vertexCount];
        Vector3[] verticesLocal = mainMesh.vertices;
        Vector4[] tangents = mainMesh.tangents;

        combinerBones = new List<Transform>(combiner.GetBones());
        boneIndexToLocationIndexMap = new Dictionary<int, int>();
        boneMirroringLookup = new Dictionary<int, Vector4>();

        // Cleared so bone indexes from an earlier merge do not remain.
        for (int i = 0; i < locationLinksList.Count; i++)
        {
            locationLinksList[i].boneIndexes.Clear();
        }

        // Each bone walks up its parents until one is a holder of some location link, using
        // alternative holders where set, and the first link in list order wins; the walk stops at
        // this object, at the top of the hierarchy or after 100 steps. A bone two levels below a
        // holder matches on its third step.
        for (int i = 0; i < combinerBones.Count; i++)
        {
            Transform transformBone = combinerBones[i];
            Transform transformCheck = transformBone;
            LocationLink link = null;
            int linkIndex = -1;
            int j = 0;

            while (link == null)
            {
                if (transformCheck == null || transformCheck == transform) break;

                for (int l = 0; l < locationLinksList.Count; l++)
                {
                    LocationLink linkThis = locationLinksList[l];

                    List<Transform> holders = linkThis.useAlternativeHolders ? linkThis.holdersAlternative : linkThis.holders;

                    for (int h = 0; h < holders.Count; h++)
                    {
                        if (holders[h] == transformCheck)
                        {
                            link = linkThis;
                            linkIndex = l;
                            break;
                        }
                    }

                    if (link != null)
                    {
                        break;
                    }
                }

                j++;
                if (link != null) break;

                transformCheck = transformCheck.parent;

                if (j > 100)
                {
                    Debug.LogWarning("Recheck while loop code, something is broken, passed 100 iterations");
                    break;
                }
            }

            // A bone with no location is logged with its full parent chain and left unmapped, so
            // its vertices get the fallback index.
            if (link == null)
            {
                j = 0;
                Transform parent = transformBone.parent;
                StringBuilder sbHierachy = new StringBuilder();

                while (parent != null)
                {
                    sbHierachy.Append(parent.name);
                    sbHierachy.Append(" <- ");
                    parent = parent.parent;
                    if (j > 100)
                    {
                        Debug.LogWarning("Recheck while loop code, something is broken, passed 100 iterations");
                        break;
                    }
                }

                Debug.LogWarning(string.Format("Failed to find location link for bone {0}: {1}/{2} | Full hierarchy: \n{3}", i, transformBone.parent.name, transformBone.name, sbHierachy.ToString()));
                continue;
            }
            else
            {
                // The bone is recorded on the link and in the map, and bones of locations whose
                // name contains "Left" also get the tangent multiplier.
                link.boneIndexes.Add(i);
                boneIndexToLocationIndexMap.Add(i, linkIndex);
                if (link.location.ToString().Contains("Left"))
                {
                    boneMirroringLookup.Add(i, tangentMultiplierNegative);
                }
            }
        }

        Vector2 fallbackUV0 = Vector2.zero;
        // Only each vertex's boneIndex0 decides its location; other weighted bones are ignored.
        for (int i = 0, iLimit = boneWeights.Length; i < iLimit; i++)
        {
            int bi = boneWeights[i].boneIndex0;
            int boneLocationIndex;

            if (boneIndexToLocationIndexMap.TryGetValue(bi, out boneLocationIndex))
            {
                LocationLink link = locationLinksList[boneLocationIndex];

                int shaderArrayIndex = link.propertyIndex;
                // uv2.x becomes the location's shader array index; the y value is replaced by the
                // vertex x in the loop below.
                valuesArrayIndexUV[i] = new Vector2(shaderArrayIndex, 1f);

                if (recalculateTangents)
                {
                    Vector4 tangentMultiplier;
                    if (boneMirroringLookup.TryGetValue(bi, out tangentMultiplier))
                    {
                        Vector4 tangentOriginal = tangents[i];
                        // Component-wise tangent multiply: the default multiplier (1, 1, 1, 1)
                        // changes nothing, while a w of -1 would flip the tangent sign.
                        tangents[i] = new Vector4(tangentOriginal.x * tangentMultiplier.x, tangentOriginal.y * tangentMultiplier.y, tangentOriginal.z * tangentMultiplier.z, tangentOriginal.w * tangentMultiplier.w);
                    }
                }
            }
            else
            {
                // Unmapped vertices get index 0.
                valuesArrayIndexUV[i] = fallbackUV0;
            }
        }

        if (recalculateTangents)
        {
            mainMesh.tangents = tangents;
        }

        // Packs the local vertex position next to the index: a vertex at (0.2, 1.5, -0.3) in
        // location 4 ends with uv2 = (4, 0.2) and uv3 = (1.5, -0.3).
        for (int i = 0, iLimit = mainMesh.vertexCount; i < iLimit; i++)
        {
            Vector3 vertexPosition = verticesLocal[i];
            valuesArrayIndexUV[i] = new Vector2(valuesArrayIndexUV[i].x, vertexPosition.x);
            valuesPositionZYUV[i] = new Vector2(vertexPosition.y, vertexPosition.z);
        }

        // The edited arrays are written back; changing the arrays alone does not update the mesh.
        mainMesh.uv2 = valuesArrayIndexUV;
        mainMesh.uv3 = valuesPositionZYUV;

        merged = true;
    }

    /// <summary>
    /// Draws the merged mesh's stored vertices, normals and tangents through this object's
    /// transform, not the bone-deformed pose; mode 2 rotates each transformed tangent by the look
    /// rotation of its normal.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (meshDebugMode == 0) return;
        if (rendererMerged == null) return;

        Mesh mesh = rendererMerged.sharedMesh;
        if (mesh == null) return;

        Transform transformThis = transform;
        Vector4[] tangents = mesh.tangents;
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;

        bool tangentsDraw = meshDebugMode == 1 || meshDebugMode == 2;
        bool normalsDraw = meshDebugMode == 3;
        bool normalsPerModelOrientation = meshDebugMode == 2;

        Gizmos.color = normalsDraw ? Color.cyan : Color.green;
        
        for (int i = 0; i < mesh.vertexCount; i++)
        {
            Vector3 position = vertices[i];
            position = transformThis.TransformPoint(position);

            Vector3 normal = normals[i];
            normal = transformThis.TransformDirection(normal);

            if (tangentsDraw)
            {
                Vector4 tangent = tangents[i];
                Vector3 tangentXYZ = new Vector3(tangent.x, tangent.y, tangent.z);
                tangentXYZ = transformThis.TransformDirection(tangentXYZ);

                if (normalsPerModelOrientation)
                {
                    tangentXYZ = Quaternion.LookRotation(normal) * tangentXYZ;
                }

                Gizmos.DrawLine(position, position + (tangentXYZ * meshDebugLength));
            }

            if (normalsDraw)
            {
                Gizmos.DrawLine(position, position + (normal * meshDebugLength));
            }
        }
    }
    
    #region Interface

    /// <summary>
    /// Returns a new array of the IK bones on each call.
    /// </summary>
    public Transform[] GetIKTransforms()
    {
        return primaryBones.ToArray();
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

    #endregion

    #region External CombatView Interface

    /// <summary>
    /// Clamps progress to 0..1, stores it when above 0 and removes it at 0, then recomputes damage
    /// with the socket's last integrity. Progress 1.4 is stored as 1; -0.2 clears the entry.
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
            if (socketsDestructionProgress.ContainsKey(socketName)) socketsDestructionProgress.Remove(socketName);
        }

        float integrity = socketsIntegrities.ContainsKey(socketName) ? socketsIntegrities[socketName] : 1f;
        OnIntegrityChange(socketName, integrity);
    }

    /// <summary>
    /// Records integrity, then in combined mode writes a damage vector for every location tied to
    /// the socket and pushes the merged block; without the combiner it reapplies materials to each
    /// subsystem of the socket's recorded part. Projection units ignore it.
    /// </summary>
    public void OnIntegrityChange(string socketName, float integrity)
    {
        if (projectionMode) return;

        socketsIntegrities[socketName] = integrity;

        if (combinerUsed)
        {
            List<UnitHelper.SocketLocationLink> socketLocationLinks = UnitHelper.GetSocketLocationLinks(socketName);
            if (socketLocationLinks == null || socketLocationLinks.Count == 0) return;

            // Unknown sockets use a destruction multiplier of 0.
            float socketDestructionMultiplier = socketVisualsLookup.ContainsKey(socketName) ? socketVisualsLookup[socketName].destructionShaderMultiplier : 0f;
            float damageCritical = socketsDestructionProgress.ContainsKey(socketName) ? socketsDestructionProgress[socketName] : 0f;
            bool socketVisible = !socketsHidden.Contains(socketName);

            for (int i = 0, iLimit = socketLocationLinks.Count; i < iLimit; i++)
            {
                UnitHelper.SocketLocationLink link = socketLocationLinks[i];
                int index = UnitHelper.GetLocationIndexInArray(link.location);

                // Each location has its own damage weight: integrity 0.25 with weight 1 gives
                // damage 0.75 * 0.69 = 0.5175, while weight 0 always gives 0.
                float integrityNormalizedClamped = Mathf.Lerp(1f, Mathf.Clamp01(integrity), link.damageVisualWeight);
                float damageCurrent = (1f - integrityNormalizedClamped) * damageCeiling;
                float wireframeHidden = 0f;
                float damageCriticalLimit = socketDestructionMultiplier;

                if (!socketVisible)
                {
                    wireframeHidden = 1f;
                    damageCriticalLimit = 1f;
                    damageCritical = hiddenSocketDamageCritical;
                }

                propertyValue_ArrayForDamage[index] = new Vector4(damageCurrent, damageCritical, wireframeHidden, damageCriticalLimit);
            }

            RefreshAndApplyPropertyBlockLegacy(rendererMerged);
        }
        else
        {
            // The part is looked up by the ID stored in UpdatePartVisual; an empty socket or
            // unknown ID ends the update.
            var matches = partIDs.ContainsKey(socketName) ? IDUtility.GetEquipmentEntity(partIDs[socketName]) : null;
            if (matches == null) return;

            PersistentEntity unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);
            HashSet<EquipmentEntity> subsystems = EquipmentUtility.GetSubsystemsInPart(matches);
            foreach (EquipmentEntity subsystem in subsystems)
            {
                string hardpoint = subsystem.subsystemParentPart.hardpoint;
                ApplyMaterialToSubsystem(unitPersistent, socketName, hardpoint, matches, subsystem);
            }
        }
    }

    /// <summary>
    /// Only the combined path uses this: it stores the heat color and pushes it to the merged
    /// renderer; non-combined units ignore the call.
    /// </summary>
    public void OnHeatChange(Color heatColor)
    {
        if (projectionMode) return;

        if (combinerUsed)
        {
            propertyValue_OverheatColor = heatColor;
            RefreshAndApplyPropertyBlockLegacy(rendererMerged);
        }
    }

    /// <summary>
    /// Returns at once when visibility does not change. Otherwise records it, treats integrity at
    /// or below 0 as destroyed, and either refreshes the merged damage and shows the matching
    /// absent holder, or without the combiner hides the absent holders, toggles base renderers and
    /// updates standalone location damage on the body.
    /// </summary>
    public void OnSocketVisibility(string socketName, bool visible)
    {
        bool visibleCurrent = !socketsHidden.Contains(socketName);

        if (logUpdate) Debug.LogWarning(string.Format("Attempting to change socket visibility {0} | Current visibility: {1} | Desired visibility: {2}", socketName, visibleCurrent, visible));

        if (visibleCurrent == visible)
        {
            return;
        }

        if (visible)
        {
            socketsHidden.Remove(socketName);
        }
        else
        {
            socketsHidden.Add(socketName);
        }

        float integrityNormalized = socketsIntegrities.ContainsKey(socketName) ? socketsIntegrities[socketName] : 1f;
        bool destroyed = integrityNormalized <= 0f;

        if (combinerUsed)
        {
            OnIntegrityChange(socketName, integrityNormalized);

            UnitSocketVisualMech socketVisual;
            if (socketVisualsLookup.TryGetValue(socketName, out socketVisual))
            {
                // Absent holders show only on a hidden, non-projection socket: integrity 0 shows
                // the destroyed holder, integrity 0.6 the intact one.
                bool socketAbsentVisible = !projectionMode && !visible;

                if (socketVisual.holderAbsentDestroyed != null)
                {
                    socketVisual.holderAbsentDestroyed.SetActive(socketAbsentVisible && destroyed);
                }

                if (socketVisual.holderAbsentIntact != null)
                {
                    socketVisual.holderAbsentIntact.SetActive(socketAbsentVisible && !destroyed);
                }

                if (socketAbsentVisible && socketVisual.holderAbsentRenderers != null)
                {
                    foreach (var r in socketVisual.holderAbsentRenderers)
                    {
                        // Damage is left out of these blocks; see
                        // RefreshAndApplyPropertyBlockLegacy.
                        RefreshAndApplyPropertyBlockLegacy(r, false);
                    }
                }
            }
        }
        else
        {
            UnitSocketVisualMech socketVisual;
            if (socketVisualsLookup.TryGetValue(socketName, out socketVisual))
            {
                if (socketVisual.holderAbsentDestroyed != null)
                {
                    socketVisual.holderAbsentDestroyed.SetActive(false);
                }

                if (socketVisual.holderAbsentIntact != null)
                {
                    socketVisual.holderAbsentIntact.SetActive(false);
                }
            }

            int locationCountForAppearance = UnitHelper.locationShaderArraySize;

            float socketDestructionMultiplier = socketVisualsLookup.ContainsKey(socketName) ? socketVisualsLookup[socketName].destructionShaderMultiplier : 0f;
            float damageCritical = socketsDestructionProgress.ContainsKey(socketName) ? socketsDestructionProgress[socketName] : 0f;

            // The socket must exist in hardpointGroupLinks, or the indexer throws.
            foreach (var kvp in hardpointGroupLinks[socketName])
            {
                HardpointGroupLinkMech group = kvp.Value;

                foreach (Renderer rendererBase in group.renderersBase)
                {
                    rendererBase.enabled = visible;
                }

                var indexesStandalone = group.boneIndexesStandalone;
                if (indexesStandalone != null && indexesStandalone.Count > 0)
                {
                    foreach (int index in indexesStandalone)
                    {
                        if (index < 0 || index >= locationCountForAppearance) continue;
                        // Weight 1 makes damage follow integrity directly: (1 - integrity) *
                        // damageCeiling.
                        SetArrayElementsFromDamage(index, visible, integrityNormalized, damageCritical, 1f, socketDestructionMultiplier);
                    }
                }
            }

            RefreshAndApplyPropertyBlockLegacy(body, true);
        }
    }

    /// <summary>
    /// Resets every location to the "default" livery and pushes it to the body renderer; the damage
    /// array keeps its current values.
    /// </summary>
    public void RefreshBodyMaterial()
    {
        DataContainerEquipmentLivery liveryFallback = DataMultiLinker<DataContainerEquipmentLivery>.GetEntry("default");
        if (liveryFallback == null)
        {
            Debug.LogWarning("Failed to get fallback livery data, aborting livery application");
            return;
        }

        int locationLimit = UnitHelper.locationShaderArraySize;
        for (int i = 0; i < locationLimit; i++)
        {
            SetArrayElementsFromLivery(i, liveryFallback);
        }
        RefreshAndApplyPropertyBlockLegacy(body);
    }

    /// <summary>
    /// Returns the internal dictionary itself, so callers see later changes.
    /// </summary>
    public Dictionary<string, UnitSocketVisual> GetSocketLinks()
    {
        return socketVisualsLookupShareable;
    }

    public UnitSocketVisual GetSocketLink(string socketName)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socketName)) return null;
        return socketVisualsLookup[socketName];
    }

    /// <summary>
    /// Cycles through the socket's activation links, one per call: with three links the calls
    /// return links 0, 1, 2, then 0 again. Uses the fallback transform when there are no links or
    /// the chosen link has no visual transform.
    /// </summary>
    public Transform GetFXTransform(string socket, string hardpoint)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket)) return null;

        var socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null) return null;

        var transform = socketVisual.fxTransformFallback;

        if (socketVisual.activationLinks != null && socketVisual.activationLinks.Count > 0)
        {
            if (!UtilityMath.IsValidIndex(socketVisual.activationIndex, socketVisual.activationLinks)) socketVisual.activationIndex = 0;

            var link = socketVisual.activationLinks[socketVisual.activationIndex];
            socketVisual.activationIndex++;

            if (link.visualTransform != null) transform = link.visualTransform;
        }

        return transform;
    }
        
    /// <summary>
    /// Moves and returns the socket's single fallback transform, so each call overwrites the pose
    /// from the previous one. With root set, the offset and rotation are given in this unit's space
    /// and turned into world values; otherwise they are set as local values.
    /// </summary>
    public Transform GetFXTransformCustom(string socket, Vector3 position, Vector3 rotation, bool root)
    {
        if (socketVisualsLookup == null || !socketVisualsLookup.ContainsKey(socket)) return null;

        var socketVisual = socketVisualsLookup[socket];
        if (socketVisual == null) return null;

        var transform = socketVisual.fxTransformFallback;
        if (transform == null) return null;

        if (root)
        {
            var transformRoot = this.transform;
            var position0 = transformRoot.position;
            var rotation0 = transformRoot.rotation;
            transform.position = position0 + (rotation0 * position);
            transform.rotation = rotation0 * Quaternion.Euler(rotation);
        }
        else
        {
            transform.localPosition = position;
            transform.localRotation = Quaternion.Euler(rotation);
        }
        
        return transform;
    }

    /// <summary>
    /// Lights stay on only while the unit is visible and not crashing, ejected or destroyed.
    /// </summary>
    private void RefreshLightVisibility()
    {
        if (lightManager != null)
        {
            bool visible = visibleLast && !crashLast && !ejectedLast && !destroyedLast;
            lightManager.SetVisible(visible);
        }
    }

    public void OnUnitElimination()
    {

    }

    /// <summary>
    /// Runs only once per unit; vfx and its destruction transform must be assigned.
    /// </summary>
    public void OnUnitDestruction()
    {
        if (destroyedLast) return;
        destroyedLast = true;
        RefreshLightVisibility();
        vfx.OnUnitDestruction();
        AudioUtility.CreateAudioEvent("mech_destruction_full", vfx.m_DestructionVFXTransform.position);
    }

    public void OnUnitCrash(bool crashing)
    {
        crashLast = crashing;
        RefreshLightVisibility();
    }

    /// <summary>
    /// Saves the pod's local position for PodReplay, shrinks the pod bone to 0.01 at its parent's
    /// origin, and launches a pod projectile from the pod's former world position facing backwards
    /// from the bone, at speed 18 with a 5 second lifetime.
    /// </summary>
    public void OnPilotEscape()
    {
        ejectedLast = true;
        RefreshLightVisibility();

        // Position and direction are read before the bone is shrunk and moved, so the projectile
        // starts where the pod was.
        Vector3 posPilotPod = podBone.position;
        Vector3 dirPilotPod = -podBone.forward;
        podLastPos = podBone.localPosition;
        podBone.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        podBone.localPosition = Vector3.zero;
        AudioUtility.CreateAudioEvent("mech_eject", posPilotPod);
        vfx.OnPilotEscape();

        string keyProjectile = "obj_ejected_pod";
        var colliderSize = new Vector3(0.37f, 0.37f, 2.12f);
        var normal = new Vector3(0f, 0f, -1);
        var snapshot = view.GetLinkedCombatEntity();
        int idSourcePersistent = snapshot != null ? snapshot.id.id : IDUtility.invalidID;

        CombatEntity projectile = Contexts.sharedInstance.combat.CreateEntity();
        projectile.AddBoxCollision(colliderSize, normal);
        projectile.AddProjectileCollision(LayerMasks.projectileMask, 1f);
        projectile.AddInflictedDamage(0.5f);
        projectile.AddInflictedImpact(100f);
        projectile.isInflictedDamageNormalized = true;

        projectile.ReplacePosition(posPilotPod);
        projectile.ReplaceRotation(Quaternion.LookRotation(dirPilotPod));
        projectile.ReplaceScale(Vector3.one);
        projectile.ReplaceFacing(dirPilotPod);
        projectile.ReplaceTimeToLive(5.0f);

        projectile.ReplaceFlightInfo(0f, 0f, posPilotPod, posPilotPod);

        projectile.ReplaceSourceEntity(idSourcePersistent);

        projectile.ReplaceMovementSpeedCurrent(18f);
        projectile.SimpleMovement = true;
        projectile.SimpleFaceMotion = true;

        CombatReplayHelper.OnPilotPod(snapshot);

        AssetPoolUtility.AttachInstance(keyProjectile, projectile);
    }

    /// <summary>
    /// Projection units only; applies the given block, not the shared static one, to the renderers
    /// collected by Combine.
    /// </summary>
    public void ApplyProjectionBlock(MaterialPropertyBlock mpb)
    {
        if (!projectionMode) return;
        if (projectionRenderers == null || mpb == null) return;

        for (int i = 0; i < projectionRenderers.Count; i++)
        {
            if (projectionRenderers[i] == null) continue;
            projectionRenderers[i].SetPropertyBlock(mpb);
        }
    }

    /// <summary>
    /// Stores visibility for Update and the lights even when there is no merged mesh; only the
    /// merged renderer is toggled.
    /// </summary>
    public void SetVisible(bool visible)
    {
        visibleLast = visible;
        RefreshLightVisibility();

        if (rendererMerged == null)
        {
            if (logMerging) Debug.LogWarning("No merged mesh on a given unit, aborting visibility update", gameObject);
            return;
        }
        
        rendererMerged.enabled = visible;
    }

    public void SetPainted(bool painted)
    {
        this.unitPainted = painted;
        if (!projectionMode) UpdateOutline();
    }

    public void SetSelected(bool selected)
    {
        this.unitSelected = selected;
        if (!projectionMode) UpdateOutline();
    }

    /// <summary>
    /// Finds or adds the outline component on the merged renderer's object, filling renderer and
    /// material only for a newly added one. Selection takes precedence over painting: a unit both
    /// selected and painted gets the selected color.
    /// </summary>
    public void UpdateOutline()
    {
        if (rendererMerged == null)
        {
            if (logMerging) Debug.LogWarning("No merged mesh on a given unit, aborting outline update", gameObject);
            return;
        }

        if (this.outline == null)
        {
            outline = rendererMerged.gameObject.GetComponent<OutlineRegister>();
            if (outline == null)
            {
                outline = rendererMerged.gameObject.AddComponent<OutlineRegister>();

                OutlineData data = outline.GetDataSafely();
                data.renderer = rendererMerged;
                data.overrideMaterial = this.outlineMaterial;
            }
        }

        bool outlineActive = unitSelected || unitPainted;
        Color colorOutlineSelected = default(Color);

        if (outlineActive)
        {
            colorOutlineSelected = unitSelected ? DataHelperUI.GetColor("unitView_OutlineSelected") : DataHelperUI.GetColor("unitView_OutlinePainted");
        }

        outline.enabled = outlineActive;
        if (outlineActive)
        {
            outline.SetColor(colorOutlineSelected);
        }
    }

    public bool IsSelected()
    {
        return this.unitSelected;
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
    /// Falls back to the unit root when the destruction VFX transform is missing.
    /// </summary>
    public Vector3 GetCorePosition()
    {
        return vfx.m_DestructionVFXTransform != null ? vfx.m_DestructionVFXTransform.position : transform.position;
    }

    public void IgniteWeaponLight(Transform firingTransform, string socketName, Color color, float intensity, float durationBuildup, float durationStable, float durationFade, float positionOffset)
    {
        if (lightManager == null) return;
        lightManager.OnWeaponLight(firingTransform, socketName, color, intensity, durationBuildup, durationStable, durationFade, positionOffset);
    }

    /// <summary>
    /// Only after an ejection: isEject true repeats the hidden pod pose, false restores scale one
    /// and the saved local position.
    /// </summary>
    public void PodReplay(bool isEject)
    {
        if (!ejectedLast) return;
        podBone.localScale = isEject ? new Vector3(0.01f, 0.01f, 0.01f) : Vector3.one;
        podBone.localPosition = isEject ? (Vector3.zero) : podLastPos;
    }
    #endregion

    /// <summary>
    /// Returns the list itself, in the order built by CheckInitialization.
    /// </summary>
    public List<Transform> GetRecordedBones()
    {
        return recordedBones;
    }

    /// <summary>
    /// A joint whose world pose is copied onto the hardpoint in Update when optional joint sync is
    /// on.
    /// </summary>
    [Serializable]
    public class JointSyncLink
    {
        public Transform joint;
        public Transform hardpoint;
    }

    /// <summary>
    /// Ties a customization location to holder transforms; propertyIndex is its shader array index,
    /// set at initialization, and boneIndexes lists merged bones found under its holders, refilled
    /// by every Combine.
    /// </summary>
    [Serializable]
    public class LocationLink
    {
        public UnitCustomizationLocation location;
        public bool useAlternativeHolders = false;
        public int propertyIndex;

        public List<Transform> holders = new List<Transform>();
        public List<Transform> holdersAlternative = new List<Transform>();
        public List<int> boneIndexes = new List<int>();
    }
}
