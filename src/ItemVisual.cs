using System.Collections.Generic;
using Ara;
using UnityEngine;

/// <summary>
/// The root of an item's visual prefab: the renderers and colliders it brings, where it wants to
/// be placed, the joints, legs, cycles and effects that animate it, and the holders it takes
/// over. The unit visual managers read it when they instantiate an item and keep the livery
/// values they last applied on it.
/// </summary>
public class ItemVisual : MonoBehaviour
{
    public bool customTransform;
    public Vector3 customPosition;
    public Vector3 customRotation;

    public bool instantiateAtRoot;
    public bool includesBase;
    public ShaderType shaderType = ShaderType.Standard;
    public bool shaderDestructionLimitLocked;
    public string fxDestructionOverride;

    public List<MeshRenderer> renderers = new List<MeshRenderer>();
    public List<UnitRendererOutline> renderersOutlined = new List<UnitRendererOutline>();
    public List<UnitRendererSocketMapped> renderersSocketMapped = new List<UnitRendererSocketMapped>();

    public BoxCollider colliderImpactOverride;
    public List<Collider> colliderHitOverrides = new List<Collider>();

    public Transform centerOfMass;
    public Transform headlightOverrideTransform;
    public Transform podOverrideTransform;

    public Animator animator;
    public ItemVisualCycle cycle;
    public List<ItemVisualJoint> joints = new List<ItemVisualJoint>();
    public List<ItemVisualLegGroup> legGroups = new List<ItemVisualLegGroup>();
    public List<ItemVisualHolderOverride> holderOverrides = new List<ItemVisualHolderOverride>();
    public List<ItemActivationLink> activationLinks = new List<ItemActivationLink>();
    public List<ItemAttachmentLanding> attachmentsLanding = new List<ItemAttachmentLanding>();

    public List<GameObject> effectHolders = new List<GameObject>();
    public List<ParticleSystem> effectSystems = new List<ParticleSystem>();
    public List<AraTrail> effectTrails = new List<AraTrail>();

    [System.NonSerialized] public Dictionary<string, Transform> jointsLookup;

    [System.NonSerialized] public Color colorPrimaryLast;
    [System.NonSerialized] public Color colorSecondaryLast;
    [System.NonSerialized] public Vector4 hsvOffsetPrimaryLast;
    [System.NonSerialized] public Vector4 hsvOffsetSecondaryLast;
    [System.NonSerialized] public Vector4 materialPrimaryLast;
    [System.NonSerialized] public Vector4 materialSecondaryLast;

    private bool initialized;

    /// <summary>
    /// Builds the joint lookup once. Null entries, empty keys and repeated keys are skipped, so
    /// the first joint listed under a key wins.
    /// </summary>
    public void CheckInitialization()
    {
        if (initialized)
            return;
        initialized = true;

        jointsLookup = new Dictionary<string, Transform>();
        if (joints == null)
            return;

        foreach (var joint in joints)
        {
            if (joint == null || joint.transform == null || string.IsNullOrEmpty(joint.key) || jointsLookup.ContainsKey(joint.key))
                continue;
            jointsLookup.Add(joint.key, joint.transform);
        }
    }

    /// <summary>
    /// The bounds of every renderer, in this visual's own space. Without renderers the bounds
    /// are empty and centred on the pivot.
    /// </summary>
    public Bounds GetRendererBounds()
    {
        var root = transform;
        bool found = false;
        var result = new Bounds(Vector3.zero, Vector3.zero);
        if (renderers == null)
            return result;

        foreach (var meshRenderer in renderers)
        {
            if (meshRenderer == null)
                continue;

            var b = meshRenderer.bounds;
            var min = b.min;
            var max = b.max;
            for (int c = 0; c < 8; c++)
            {
                var corner = new Vector3((c & 1) == 0 ? min.x : max.x, (c & 2) == 0 ? min.y : max.y, (c & 4) == 0 ? min.z : max.z);
                var local = root.InverseTransformPoint(corner);
                if (!found)
                {
                    result = new Bounds(local, Vector3.zero);
                    found = true;
                }
                else
                    result.Encapsulate(local);
            }
        }

        return result;
    }
}
