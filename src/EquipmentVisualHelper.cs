/*
 * Keeps a pool of reusable item visual instances, keyed by visual name, and uses it to build
 * inspection previews of subsystems and parts. RebuildLookup, reached through RequestRebuild,
 * rebuilds the static pool dictionary from ItemHelper.GetAllVisuals and prepares one shared
 * MaterialPropertyBlock, so it must run before RequestVisual can succeed. RequestVisual reuses an
 * available instance or creates a new one, and records it in visualsInUse. ReturnVisual and
 * ReturnAllVisuals put instances back and deactivate them. The preview methods return everything,
 * then request new visuals and place them under the preview holder or the body, depending on the
 * location chosen by SetLocation.
 */
using PhantomBrigade;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cinemachine;
using PhantomBrigade.Data;

// Inspecting equipment

public class EquipmentVisualHelper : MonoBehaviour
{
    /// <summary>
    /// Settings for one inspection location; SetLocation and AdjustCamera pick the hangar or
    /// salvage link based on targetIsHangar.
    /// </summary>
    [Serializable]
    public class EquipmentVisualLink
    {
        public CinemachineVirtualCamera vcam;

        public Transform parentBody;
        public Transform parentPreview;

        /// <summary>
        /// Vertical field of view in degrees; AdjustCamera also uses it to work out how far back
        /// the camera sits.
        /// </summary>
        public float fieldOfView = 40f;
        /// <summary>
        /// Multiplies the computed camera distance, so values above 1 push the camera further back
        /// and leave more margin around the item.
        /// </summary>
        public float framingFactor = 1f;
        /// <summary>
        /// Local position the virtual camera is reset to before AdjustCamera moves it back along
        /// its own forward axis.
        /// </summary>
        public Vector3 origin = new Vector3(6.9f, 11.5f, 0f);
    }

    /// <summary>
    /// Turns on pool logging; when logFilter is also set, only messages whose pool key contains the
    /// filter text are written.
    /// </summary>
    public static bool log = false;
    /// <summary>
    /// Substring filter for log messages; OnPoolSelectionByKey sets it to the selected key, or
    /// clears it when the key is empty or unknown.
    /// </summary>
    public static string logFilter = null;
    /// <summary>
    /// When true, ReturnVisual ignores an instance that is already listed as available. Without
    /// this check the same instance could be added twice and later handed out to two callers.
    /// </summary>
    public static bool protectFromDoubleReturns = true;

    public EquipmentVisualLink linkHangar;
    public EquipmentVisualLink linkSalvage;

    /// <summary>
    /// Key used by OnPoolSelectionByKey to choose poolSelected; GetPoolKeys lists the keys it can
    /// take.
    /// </summary>
    public static string poolKey;
    public static DataBlockVisualPool poolSelected;

    public static EquipmentVisualHelper ins;
    /// <summary>
    /// Static pool map from visual key to its prefab, cached bounds, created instances and
    /// available instances; RebuildLookup replaces its contents.
    /// </summary>
    public static Dictionary<string, DataBlockVisualPool> visualPools = new Dictionary<string, DataBlockVisualPool>();
    
    /// <summary>
    /// Parent of all per-key pool holders; RebuildLookup clears its children and then deactivates
    /// it, so pooled instances stay hidden until they are moved elsewhere.
    /// </summary>
    public Transform holderPool;
    public Transform holderPreview;
    public UnitVisualManagerInventory body;
    public TweenRotation holderSpinAnimator;
    public Color colorPrimary = new Color(0.240f, 0.310f, 0.370f, 1f);
    public Color colorSecondary = new Color(0.490f, 0.500f, 0.530f, 1f);
    public Color colorTertiary = new Color(0.830f, 0.330f, 0.130f, 1f);
    /// <summary>
    /// These are assigned from Vector3 values, so their w component is 0.
    /// </summary>
    public Vector4 smoothnessPrimary = new Vector3(0f, 0.20f, 0.50f);
    public Vector4 smoothnessSecondary = new Vector3(0f, 0.50f, 0.80f);
    public Vector4 smoothnessTertiary = new Vector3(0f, 0.50f, 0.65f);
    public Vector4 metalness = Vector4.zero;
    public Vector4 effect = Vector4.zero;
    public Vector4 damage = new Vector4(0f, 0f, 0f, 1f);

    /// <summary>
    /// Set only by SetLocation; it decides which link AdjustCamera uses.
    /// </summary>
    private bool targetIsHangar;
    private bool showVisuals;

    /// <summary>
    /// Every instance handed out by RequestVisual and not yet returned; ReturnAllVisuals,
    /// RefreshMaterialPropertyBlock and OffsetBounds read it.
    /// </summary>
    static List<ItemVisual> visualsInUse = new List<ItemVisual>();

    /// <summary>
    /// One property block shared by every pooled renderer. RebuildLookup creates or clears it,
    /// RequestVisual applies it to new instances, and RefreshMaterialPropertyBlock refills it.
    /// </summary>
    [HideInInspector]
    public static MaterialPropertyBlock mpb;

    /// <summary>
    /// Single-element lists passed to SetVectorArray; RebuildLookup creates them, and
    /// RefreshMaterialPropertyBlock writes index 0 of each from the matching public field.
    /// </summary>
    private List<Vector4> propertyValue_ArrayForColorPrimary;
    private List<Vector4> propertyValue_ArrayForColorSecondary;
    private List<Vector4> propertyValue_ArrayForColorTertiary;
    private List<Vector4> propertyValue_ArrayForSmoothnessPrimary;
    private List<Vector4> propertyValue_ArrayForSmoothnessSecondary;
    private List<Vector4> propertyValue_ArrayForSmoothnessTertiary;
    private List<Vector4> propertyValue_ArrayForMetalness;
    private List<Vector4> propertyValue_ArrayForEffect;
    private List<Vector4> propertyValue_ArrayForDamage;

    /// <summary>
    /// Shader property IDs are resolved once through Shader.PropertyToID, so later property-block
    /// calls do not repeat the string lookup.
    /// </summary>
    public static int propertyID_ArrayOverrideMode = Shader.PropertyToID("_ArrayOverrideMode");
    public static int propertyID_ArrayOverrideIndex = Shader.PropertyToID("_ArrayOverrideIndex");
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

    /// <summary>
    /// Returns null instead of throwing if the pool map is null.
    /// </summary>
    static IEnumerable<string> GetPoolKeys()
    {
        return visualPools?.Keys;
    }

    /// <summary>
    /// An empty or unknown poolKey clears both poolSelected and logFilter. A known key selects that
    /// pool and also makes it the log filter, so logs narrow to keys containing it.
    /// </summary>
    static void OnPoolSelectionByKey()
    {
        if (string.IsNullOrEmpty(poolKey) || !visualPools.ContainsKey(poolKey))
        {
            poolSelected = null;
            logFilter = null;
            return;
        }

        poolSelected = visualPools[poolKey];
        logFilter = poolKey;
    }

    /// <summary>
    /// Registers this component as the static instance, then hides everything. Hide reads
    /// holderPool, so that field must already be assigned in the scene.
    /// </summary>
    private void Awake()
    {
        ins = this;
        Hide();
    }

    /// <summary>
    /// Does nothing when no instance exists yet, so the pools stay empty and RequestVisual keeps
    /// failing until an instance rebuilds them.
    /// </summary>
    public static void RequestRebuild()
    {
        if (ins != null)
        {
            ins.RebuildLookup();
        }
    }

    /// <summary>
    /// Draws the selected subsystem visual's bounds relative to the pool holder, offset by the
    /// bounds centre.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (DataBlockSubsystemVisual.selected != null)
        {
            DataBlockSubsystemVisual visual = DataBlockSubsystemVisual.selected;
            Gizmos.DrawWireCube(holderPool.transform.position + visual.bounds.center, visual.bounds.size);
        }
    }

    /// <summary>
    /// Rebuilds all pools from scratch. It returns early without holderPool, so without it
    /// RequestVisual and RefreshMaterialPropertyBlock would find no pools and no lists.
    /// </summary>
    void RebuildLookup()
    {
        if (holderPool == null)
        {
            return;
        }

        // The property block is created once and only cleared later, so renderers that already
        // hold it are given the same object again.
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }
        else
        {
            mpb.Clear();
        }

        // Destroys the instances from the previous build and empties the map. Pools start with no
        // instances, and the first RequestVisual for each key creates one.
        holderPool.ClearChildren();
        visualPools.Clear();
        var visuals = ItemHelper.GetAllVisuals();
        foreach (KeyValuePair<string, ItemVisual> kvp in visuals)
        {
            string key = kvp.Key;
            ItemVisual visual = kvp.Value;
            Bounds bounds = visual.GetRendererBounds();
            DataBlockVisualPool pooled = new DataBlockVisualPool()
            {
                prefab = visual,
                bounds = bounds,
                instances = new List<ItemVisual>(4),
                instancesAvailable = new List<ItemVisual>(4)
            };
            // Dictionary.Add throws if a key appears twice in the source.
            visualPools.Add(key, pooled);
        }

        // Each list gets exactly one element, so index 0 can be assigned directly in
        // RefreshMaterialPropertyBlock.
        propertyValue_ArrayForColorPrimary = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForColorSecondary = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForColorTertiary = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForSmoothnessPrimary = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForSmoothnessSecondary = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForSmoothnessTertiary = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForMetalness = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForEffect = new List<Vector4>(new Vector4[1]);
        propertyValue_ArrayForDamage = new List<Vector4>(new Vector4[1]);
        // Must run after the lists above exist and mpb is set, because it writes index 0 and fills
        // mpb.
        RefreshMaterialPropertyBlock();

        holderPool.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hands out a visual for a key. It returns null and logs a warning when the key is empty or
    /// unknown, when no helper instance exists, or when the pool already holds 100 instances.
    /// </summary>
    public static ItemVisual RequestVisual(string key)
    {
        if (string.IsNullOrEmpty(key) || !visualPools.ContainsKey(key) || ins == null)
        {
            Debug.LogWarning("Failed to find item visual - key " + key + " is not recognized or there is no instance of the visual helper system");
            return null;
        }

        DataBlockVisualPool pooled = visualPools[key];
        int availableCount = pooled.instancesAvailable.Count;
        // The last available instance is reused first, so removing it from the list never shifts
        // other elements.
        if (availableCount > 0)
        {
            int id = availableCount - 1;
            ItemVisual visualAvailable = pooled.instancesAvailable[availableCount - 1];
            pooled.instancesAvailable.RemoveAt(id);
            visualsInUse.Add(visualAvailable);
            visualAvailable.gameObject.SetActive(true);
            
            if (log)
            {
                if (string.IsNullOrEmpty(logFilter) || key.Contains(logFilter))
                {
                    Debug.Log(string.Format("Using preexisting equipment visual {0} | Instance ID: {1} | Instances now in pool (total, available): {2}, {3} | Total visuals now in use: {4}", key, visualAvailable.GetInstanceID(), pooled.instances.Count, pooled.instancesAvailable.Count, visualsInUse.Count));
                }
            }

            return visualAvailable;
        }
        else if(pooled.instances.Count >= 100)
        {
            // The limit of 100 counts every instance ever created for the key, whether in use or
            // available; returning instances does not lower it.
            Debug.LogWarning("Failed to create new item visual instance: pool " + key + " is at the limit (100)");
            return null;
        }

        // A new instance is added to instances but not to instancesAvailable until ReturnVisual is
        // called for it.
        ItemVisual visual = GameObject.Instantiate(pooled.prefab.gameObject).GetComponent<ItemVisual>();
        pooled.instances.Add(visual);

        // Each key gets one holder the first time it is needed. It is placed at minus the prefab's
        // bounds centre; for example, a centre of (0, 1.2, 0) puts the holder at (0, -1.2, 0),
        // which brings the visual's centre to the pool origin.
        if (pooled.holder == null)
        {
            pooled.holder = new GameObject(key).transform;
            Transform holder = pooled.holder;
            holder.parent = ins.holderPool;
            holder.localPosition = Vector3.zero;
            holder.localRotation = Quaternion.identity;
            holder.localScale = Vector3.one;
            holder.localPosition = holder.localPosition - pooled.bounds.center;
            // The holder stays inactive, so an instance left under it is hidden even though the
            // instance itself is set active below.
            holder.gameObject.SetActive(false);
        }

        Transform transform = visual.transform;
        transform.name = pooled.prefab.name;
        // The prefab name is copied to the instance so that its name can match the key.
        // ReturnVisual finds the pool by name, and the preview methods overwrite the name with the
        // key.
        transform.parent = pooled.holder;
        transform.localPosition = visual.customTransform ? visual.customPosition : Vector3.zero;
        transform.localRotation = visual.customTransform ? Quaternion.Euler(visual.customRotation) : Quaternion.identity;
        transform.localScale = Vector3.one;

        // New renderers get the shared property block and the unit layer; reused instances keep
        // the block they already hold.
        foreach (MeshRenderer rendererSingle in visual.renderers)
        {
            rendererSingle.SetPropertyBlock(mpb);
            rendererSingle.gameObject.layer = LayerMasks.unitLayerID;
        }

        // The instance is tracked as in use before logging, so the logged count includes it.
        visualsInUse.Add(visual);
        visual.gameObject.SetActive(true);

        if (log)
        {
            if (string.IsNullOrEmpty(logFilter) || key.Contains(logFilter))
            {
                Debug.Log(string.Format("Creating new equipment visual {0} | Instance ID: {1} | Instances now in pool (total, available): {2}, {3} | Total visuals now in use: {4}", key, visual.GetInstanceID(), pooled.instances.Count, pooled.instancesAvailable.Count, visualsInUse.Count));
            }
        }

        return visual;
    }

    /// <summary>
    /// Puts an instance back into its pool and deactivates it; its parent stays unchanged. The pool
    /// is found through instance.name, so an instance that was renamed to anything other than its
    /// key produces a warning and is not put back.
    /// </summary>
    public static void ReturnVisual(ItemVisual instance)
    {
        if (instance == null)
        {
            Debug.LogWarning("Failed to return item visual - received object is null");
            return;
        }

        string key = instance.name;
        if (!visualPools.ContainsKey(key))
        {
            Debug.LogWarning("Failed to return item visual - key " + key + " is not recognized");
            return;
        }

        DataBlockVisualPool pooled = visualPools[key];

        // Contains is a linear scan of the available list, so each return costs time in proportion
        // to the number of idle instances.
        if (protectFromDoubleReturns && pooled.instancesAvailable.Contains(instance))
        {
            if (log)
            {
                if (string.IsNullOrEmpty(logFilter) || key.Contains(logFilter))
                {
                    Debug.LogWarning(string.Format("Failed to return visual {0} as it is already listed as available! | Instance ID: {1} | Instances in pool (total, available): {2}, {3} | Total visuals in use: {4}", key, instance.GetInstanceID(), pooled.instances.Count, pooled.instancesAvailable.Count, visualsInUse.Count));
                }
            }
            return;
        }

        // The instance stays in the instances list, so pooled.instances.Count keeps counting it
        // toward the limit of 100.
        pooled.instancesAvailable.Add(instance);
        instance.gameObject.SetActive(false);

        // Only the first matching entry is removed from visualsInUse.
        visualsInUse.Remove(instance);

        if (log)
        {
            if (string.IsNullOrEmpty(logFilter) || key.Contains(logFilter))
            {
                Debug.Log(string.Format("Returning equipment visual {0} | Instance ID: {1} | Instances now in pool (total, available): {2}, {3} | Total visuals now in use: {4}", key, instance.GetInstanceID(), pooled.instances.Count, pooled.instancesAvailable.Count, visualsInUse.Count));
            }
        }
    }

    /// <summary>
    /// Returns every tracked visual and then empties the list.
    /// </summary>
    public static void ReturnAllVisuals()
    {
        if (log)
        {
            Debug.Log(string.Format("Returning all equipment visuals | Total visuals in use before this: {0}", visualsInUse.Count));
        }

        // The loop runs backwards because ReturnVisual removes entries from visualsInUse while it
        // runs.
        for (int id = visualsInUse.Count - 1; id >= 0; id--)
        {
            ReturnVisual(visualsInUse[id]);
        }

        // Clear also drops entries that ReturnVisual rejected, such as instances with unknown
        // names, so they are no longer tracked even though they were not put back.
        visualsInUse.Clear();
    }

    #region Preview
    /// <summary>
    /// Shows the preview holder instead of the body. The previous visuals are returned before any
    /// check, so a null or non-subsystem entity leaves an empty preview.
    /// </summary>
    public static void RequestSubsystemPreview(EquipmentEntity subsystem)
    {
        if (ins == null)
        {
            return;
        }

        ins.body.gameObject.SetActive(false);
        ins.holderPreview.gameObject.SetActive(true);

        // Returning first lets the visuals just released be reused by the requests below.
        ReturnAllVisuals();

        if (subsystem == null || !subsystem.isSubsystem)
        {
            return;
        }

        DataContainerSubsystem subsystemData = subsystem.dataLinkSubsystem.data;
        if (subsystemData == null)
        {
            return;
        }

        List<string> visualsMain = subsystemData.visualsProcessed;
        if (visualsMain != null && visualsMain.Count > 0)
        {
            foreach (string visualKey in visualsMain)
            {
                ItemVisual visual = RequestVisual(visualKey);

                if (visual == null)
                {
                    continue;
                }

                Transform transform = visual.transform;
                // The instance is named after the key so that ReturnVisual can find its pool
                // later.
                transform.name = visualKey;
                transform.parent = ins.holderPreview;
                transform.localPosition = visual.customTransform ? visual.customPosition : Vector3.zero;
                transform.localRotation = visual.customTransform ? Quaternion.Euler(visual.customRotation) : Quaternion.identity;
                transform.localScale = Vector3.one;
            }
        }

        Dictionary<string, DataBlockSubsystemAttachment> attachments = subsystemData.attachmentsProcessed;
        if (attachments != null && attachments.Count > 0)
        {
            foreach (KeyValuePair<string, DataBlockSubsystemAttachment> kvp in attachments)
            {
                DataBlockSubsystemAttachment attachment = kvp.Value;

                if (attachment == null)
                {
                    continue;
                }

                ItemVisual visualAttachment = RequestVisual(attachment.key);

                if (visualAttachment == null)
                {
                    continue;
                }

                Transform transformAttachment = visualAttachment.transform;
                transformAttachment.name = attachment.key;
                transformAttachment.parent = ins.holderPreview;
                // The attachment's position is added to the visual's own offset, which is zero
                // when customTransform is off.
                transformAttachment.localPosition = (visualAttachment.customTransform ? visualAttachment.customPosition : Vector3.zero) + attachment.position;
                // The visual's own rotation is applied first, then the attachment rotation in
                // local space; the attachment's scale replaces the unit scale.
                transformAttachment.localRotation = (visualAttachment.customTransform ? Quaternion.Euler(visualAttachment.customRotation) : Quaternion.identity) * Quaternion.Euler(attachment.rotation);
                transformAttachment.localScale = attachment.scale;
            }
        }
    }

    /// <summary>
    /// Resets the spinning holder to a 45-degree yaw and disables its rotation tween.
    /// </summary>
    public static void StopRotation()
    {
        if (ins == null)
        {
            return;
        }

        ins.holderSpinAnimator.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
        ins.holderSpinAnimator.enabled = false;
    }

    public static void StartRotation()
    {
        if (ins == null)
        {
            return;
        }

        // Calling StopRotation first means each spin starts from the 45-degree yaw.
        StopRotation();
        ins.holderSpinAnimator.enabled = true;
    }

    /// <summary>
    /// Shows the body instead of the preview holder and returns all pooled visuals before checking
    /// the entity, so a null or non-part entity leaves only the body shown.
    /// </summary>
    public static void RequestPartPreview(EquipmentEntity part)
    {
        if (ins == null)
        {
            return;
        }

        ins.body.gameObject.SetActive(true);
        ins.holderPreview.gameObject.SetActive(false);

        ReturnAllVisuals();

        if (part == null || !part.isPart)
        {
            return;
        }

        ins.body.VisualizePart(part);
        // FirstOrDefault gives null when the blueprint has no sockets, and then neither equipment
        // socket matches, so no offset is applied.
        string socketKey = part.partBlueprint.sockets.FirstOrDefault();
        if (socketKey == "equipment_right" || socketKey == "equipment_left")
        {
            ins.OffsetBounds(part);
        }
        // Entities without a rating, and ratings below 1, both give rating effect level 1; for
        // example, a rating of 0 becomes 1 and a rating of 3 stays 3.
        OverworldInspectionSceneHelper.UpdatePartRatingFX(part.hasRating ? Mathf.Max(1, part.rating.i) : 1);
    }
    #endregion

    /// <summary>
    /// Backs the camera away far enough to fit the largest dimension of the bounds.
    /// </summary>
    private void AdjustCamera(Bounds bounds)
    {
        EquipmentVisualLink link = targetIsHangar ? linkHangar : linkSalvage;

        var size = bounds.size;
        // The distance is the largest size divided by the sine of half the field of view, times
        // framingFactor. For example, a size of (2, 1, 1) with a 40-degree field of view gives 2 /
        // sin 20° ≈ 5.85.
        float value = Mathf.Max(size.x, Mathf.Max(size.y, size.z)) / Mathf.Sin(link.fieldOfView * Mathf.Deg2Rad / 2f) * link.framingFactor;

        link.vcam.m_Lens.FieldOfView = link.fieldOfView;
        // The position is reset to origin before Translate, so repeated calls do not add their
        // offsets together. Translate then moves the camera along its local z axis.
        link.vcam.transform.localPosition = link.origin;
        link.vcam.transform.Translate(0f, 0f, -value);
    }

    /// <summary>
    /// Makes a visual pop in by scaling it from 0.1 to 1 over 0.1 seconds with an elastic ease.
    /// </summary>
    private void AnimateVisual(GameObject visual)
    {
        if (visual == null)
        {
            return;
        }
        // Any running tween on the object is cancelled first, so two scale tweens never act on it
        // at once.
        visual.transform.localScale = Vector3.one * 0.1f;
        LeanTween.cancelIfTweening(visual);
        LeanTween.scale(visual, Vector3.one, 0.1f).setEase(LeanTweenType.easeOutElastic);
    }

    /// <summary>
    /// Hides the body and the pool holder, has the HQ customization and briefing helpers return
    /// their visuals when they exist, hides the rating effect, and returns all visuals from this
    /// pool.
    /// </summary>
    public static void Hide()
    {
        if (ins != null)
        {
            if (ins.body != null)
            {
                ins.body.gameObject.SetActive(false);
            }

            // The activeSelf check avoids setting the pool holder inactive again when it is
            // already inactive.
            if (ins.holderPool.gameObject.activeSelf)
            {
                ins.holderPool.gameObject.SetActive(false);
            }
        }

        if (HQHelperRoot.ins != null)
        {
            var helperUnitCustomization = HQHelperRoot.ins.helperUnitCustomization;
            if (helperUnitCustomization != null)
            {
                helperUnitCustomization.ReturnAllVisuals();
            }

            var helperUnitVisualBriefing = HQHelperRoot.ins.helperUnitVisualBriefing;
            if (helperUnitVisualBriefing != null)
            {
                helperUnitVisualBriefing.ReturnAllVisuals();
            }
        }

        OverworldInspectionSceneHelper.HideRatingFX();
        ReturnAllVisuals();
    }

    /// <summary>
    /// Copies the public colour and material fields into index 0 of the lists, refills the shared
    /// block, and applies it to every renderer in use. It needs the lists and mpb created by
    /// RebuildLookup.
    /// </summary>
    void RefreshMaterialPropertyBlock()
    {
        propertyValue_ArrayForColorPrimary[0] = colorPrimary; 
        propertyValue_ArrayForColorSecondary[0] = colorSecondary;
        propertyValue_ArrayForColorTertiary[0] = colorTertiary;
        propertyValue_ArrayForSmoothnessPrimary[0] = smoothnessPrimary;
        propertyValue_ArrayForSmoothnessSecondary[0] = smoothnessSecondary;
        propertyValue_ArrayForSmoothnessTertiary[0] = smoothnessTertiary;
        propertyValue_ArrayForMetalness[0] = metalness;
        propertyValue_ArrayForEffect[0] = effect;
        propertyValue_ArrayForDamage[0] = damage;

        mpb.Clear();
        // The override index is 0, which is the only element in each array set below.
        mpb.SetFloat(propertyID_ArrayOverrideMode, 1f);
        mpb.SetFloat(propertyID_ArrayOverrideIndex, 0f);
        mpb.SetVectorArray(propertyID_ArrayForColorPrimary, propertyValue_ArrayForColorPrimary);
        mpb.SetVectorArray(propertyID_ArrayForColorSecondary, propertyValue_ArrayForColorSecondary);
        mpb.SetVectorArray(propertyID_ArrayForColorTertiary, propertyValue_ArrayForColorTertiary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessPrimary, propertyValue_ArrayForSmoothnessPrimary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessSecondary, propertyValue_ArrayForSmoothnessSecondary);
        mpb.SetVectorArray(propertyID_ArrayForSmoothnessTertiary, propertyValue_ArrayForSmoothnessTertiary);
        mpb.SetVectorArray(propertyID_ArrayForMetalness, propertyValue_ArrayForMetalness);
        mpb.SetVectorArray(propertyID_ArrayForEffect, propertyValue_ArrayForEffect);
        mpb.SetVectorArray(propertyID_ArrayForDamage, propertyValue_ArrayForDamage);

        // Null visuals, missing renderer lists and null renderers are skipped instead of throwing.
        foreach (ItemVisual visual in visualsInUse)
        {
            if (visual == null || visual.renderers == null)
            {
                continue;
            }

            foreach (MeshRenderer meshRenderer in visual.renderers)
            {
                if (meshRenderer != null)
                {
                    meshRenderer.SetPropertyBlock(mpb);
                }
            }
        }
    }

    /// <summary>
    /// Moves the body and the preview holder under the chosen link's parents, then calls
    /// SetLocalTransformationToZero on each; the stored flag also decides which link AdjustCamera
    /// uses.
    /// </summary>
    public void SetLocation(bool targetIsHangar)
    {
        this.targetIsHangar = targetIsHangar;
        EquipmentVisualLink link = targetIsHangar ? linkHangar : linkSalvage;
        body.transform.parent = link.parentBody;
        body.transform.SetLocalTransformationToZero();
        holderPreview.transform.parent = link.parentPreview;
        holderPreview.transform.SetLocalTransformationToZero();
    }

    /// <summary>
    /// Moves the parent of the first visual in use according to the part's tag, using the combined
    /// cached bounds of every visual in use. Null entries and entries with unknown names are
    /// skipped.
    /// </summary>
    public void OffsetBounds(EquipmentEntity part)
    {
        if (visualsInUse.Count == 0)
        {
            return;
        }

        // The bounds start at the origin with zero size, so Encapsulate always keeps the origin
        // inside them. For example, one pool bounds with its centre at (0, 1, 0) and size (1, 2,
        // 1) gives extents.y = 1.
        Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);

        for (int id = 0, visualsInUseCount = visualsInUse.Count; id < visualsInUseCount; id++)
        {
            ItemVisual instance = visualsInUse[id];
            if (instance == null)
            {
                Debug.LogWarning("Failed to return item visual - received object is null");
                continue;
            }

            string key = instance.name;
            if (!visualPools.ContainsKey(key))
            {
                Debug.LogWarning("Failed to return item visual - key " + key + " is not recognized");
                continue;
            }

            DataBlockVisualPool pooled = visualPools[key];
            bounds.Encapsulate(pooled.bounds);
        }

        // Only the parent of the first visual in use is moved; its x coordinate is kept.
        Transform holder = visualsInUse[0].transform.parent;
        if (holder != null)
        {
            Vector3 localPositionCached = holder.localPosition;
            if (EquipmentUtility.IsPartTaggedAs(part, "type_melee"))
            {
                // Melee parts are lowered by the full height of the combined bounds; with
                // extents.y = 1 the holder goes to y = -2. Defensive parts are placed at y = 0 and
                // z = 0; all other parts at y = 0 and z = -1.
                holder.localPosition = new Vector3(localPositionCached.x, -bounds.extents.y * 2f, 0f);
            }
            else if (EquipmentUtility.IsPartTaggedAs(part, "type_defensive"))
            {
                holder.localPosition = new Vector3(localPositionCached.x, 0f, 0f);
            }
            else
            {
                holder.localPosition = new Vector3(localPositionCached.x, 0f, -1f);
            }
        }
    }
}
