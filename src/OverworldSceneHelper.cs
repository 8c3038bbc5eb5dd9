/*
 * Entitas component storing one string key for Overworld and Combat entities.
 */
using UnityEngine;
using Knife.DeferredDecals;
using JBooth.MicroSplat;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;

[ExecuteInEditMode]
public class OverworldSceneHelper : MonoBehaviour
{
    /// <summary>
    /// Static instance, set in play-mode Awake and in OnEnable outside play mode; the static
    /// helpers return false or null, or do nothing, while it is null.
    /// </summary>
    static public OverworldSceneHelper ins;

    [Header("Object References - Main")]

    public TerrainGroupHolder terrainHolder;

    /// <summary>
    /// Parent for overworld views; created empty in play-mode Awake when unassigned, toggled with
    /// the scene and returned by GetViewParent.
    /// </summary>
    public GameObject viewHolder;

    public GameObject propHolder;

    public GameObject overworldVFX;

    public GameObject overworldWarVFX;

    public GameObject overworldUI;

    public GameObject locationHint;

    /// <summary>
    /// Last state passed to SetActiveDirectly; IsActive reports it only in play mode.
    /// </summary>
    bool active;

    [Header("Object References - Debug Layer")]

    public GameObject debugLayerObject;

    public MeshRenderer debugLayerRenderer;

    [Header("Object References - Province Layer")]

    public GameObject provinceLayerObject;

    public MeshRenderer provinceLayerRenderer;

    public GameObject provinceTweenTargetCurrent;

    public GameObject provinceTweenTargetWar;

    [Header("Object References - Terrain")]

    public DeferredDecalsSystem decalsSystem;

    public Material terrainMaterial;

    public MicroSplatPropData terrainAssetPropData;

    public TextureArrayConfig terrainAssetArrayConfig;

    public MicroSplatKeywords terrainAssetKeywords;

    public Texture2DArray terrainAssetArrayMain;

    public Texture2DArray terrainAssetArrayNSAO;

    [Header("Object References - Effects")]

    public List<GameObject> provinceWarVFXContainers;

    public GameObject provinceWarSmokeVFX;

    [Header("Serialized Material Properties")]

    public List<MaterialPropertyDescription> terrainProperties = new List<MaterialPropertyDescription>();

    [Header("Cached Material Properties - Floats")]

    SortedDictionary<string, MaterialPropertyFloat> terrainPropertiesFloat = new SortedDictionary<string, MaterialPropertyFloat>();

    [Header("Cached Material Properties - Vectors")]

    SortedDictionary<string, MaterialPropertyVector> terrainPropertiesVector = new SortedDictionary<string, MaterialPropertyVector>();

    [Header("Cached Material Properties - Textures")]

    SortedDictionary<string, MaterialPropertyTexture> terrainPropertiesTexture = new SortedDictionary<string, MaterialPropertyTexture>();

    //Additional object references

    List<MicroSplatDecal> activeTerrainDecals = new List<MicroSplatDecal>();

    //Fields

    Color debugLayerSelectionColor;

    /// <summary>
    /// Debug shader mode, kept in 0..3 by SetDebugLayerMode.
    /// </summary>
    int debugLayerMode;

    /// <summary>
    /// One property block shared by the province and debug layer refreshes; each refresh clears it
    /// first, so values set for one layer are not carried into the other renderer's block.
    /// </summary>
    MaterialPropertyBlock mpb;

    /// <summary>
    /// Starts true, but play-mode Awake turns it off.
    /// </summary>
    bool debugLayerSelection = true;

    /// <summary>
    /// Shader property IDs are resolved once per instance, so per-frame tween updates avoid string
    /// lookups.
    /// </summary>
    private int
        shaderID_Opacity = Shader.PropertyToID("_Opacity"),
        shaderID_Mode = Shader.PropertyToID("_Mode"),
        shaderID_SelectionColor = Shader.PropertyToID("_SelectionColor"),
        shaderID_SelectionTint = Shader.PropertyToID("_SelectionTint");

    private int
        shaderID_MaskColorCurrent = Shader.PropertyToID("_MaskColorCurrent"),
        shaderID_RampColorCurrent = Shader.PropertyToID("_RampColorCurrent"),
        shaderID_RampInputsCurrent = Shader.PropertyToID("_RampInputsCurrent"),
        shaderID_OpacityCurrent = Shader.PropertyToID("_OpacityCurrent");

    private int
        shaderID_MaskColorWar = Shader.PropertyToID("_MaskColorWar"),
        shaderID_RampColorWar = Shader.PropertyToID("_RampColorWar"),
        shaderID_RampInputsWar = Shader.PropertyToID("_RampInputsWar"),
        shaderID_OpacityWar = Shader.PropertyToID("_OpacityWar"),
        shaderID_OpacityWarTerrain = Shader.PropertyToID("_OpacityWarTerrain");

    [Header("Ping - Current")]

    public AnimationCurve provincePingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

    public float provincePingDuration = 1f;

    /// <summary>
    /// xy are the offset start and end for an outward current ping or a war end; zw are the offset
    /// start and end for an inward current ping or a war start.
    /// </summary>
    public Vector4 provincePingOffsetInputs = new Vector4(-1f, 1f, -1f, 0f);

    /// <summary>
    /// Opacity comes from the remap over xy while the tween value is below 0.5, and from one minus
    /// the remap over zw from 0.5 upward.
    /// </summary>
    public Vector4 provincePingRemapInputs = new Vector4(0f, 0.1f, 0.9f, 1f);

    public Color provinceRampColorFriendly;

    public Color provinceRampColorEnemy;

    public Color provinceMaskColorCurrent;

    public Color provinceRampColorCurrent;

    /// <summary>
    /// Written on each current-ping frame as (offset, direction, 0, opacity).
    /// </summary>
    public Vector4 provinceInputsCurrent;

    public float provinceOpacityCurrent;

    /// <summary>
    /// Direction and offset range chosen by PingProvinceWar and read on every AnimatePingWar frame;
    /// the current-ping pair below does the same for PingProvinceCurrent.
    /// </summary>
    float provincePingWarAnimationDirMultiplier = 1f;

    Vector2 provincePingWarAnimationOffsets = new Vector2(-1f, 1f);

    float provincePingCurrentAnimationDirMultiplier = 1f;

    Vector2 provincePingCurrentAnimationOffsets = new Vector2(-1f, 1f);

    [Header("Ping - War")]

    public Color provinceMaskColorWar;

    public Color provinceRampColorWar;

    // ramp start did not change, ramp end & mask blends are tweened with offsets
    public Vector4 provinceRampInputsWar;

    /// <summary>
    /// Set to 1 when a war ping starts and to 0 by FinishWar; also pushed as a global shader float.
    /// </summary>
    public float provinceOpacityWar;

    /// <summary>
    /// Reused by GetTerrainPropertyText and cleared at the start of each call.
    /// </summary>
    System.Text.StringBuilder sb = new System.Text.StringBuilder();

    // ---

    void Awake()
    {
        // Set in every mode, so the instance is reachable in edit mode too.
        ins = this;

        // Everything below runs only in play mode, so edit-mode loads leave the layers, lookups
        // and decals untouched.
        if (Application.isPlaying)
        {
            if (viewHolder == null)
            {
                viewHolder = new GameObject("OverworldViews");
            }

            // Resets the debug layer to hidden, no selection tint and mode 0; the last two calls
            // also push these values to its material.
            SetDebugLayerActive(false);

            SetDebugLayerSelection(false);

            SetDebugLayerMode(0);

            // Lookups must exist before any terrain setter or revert call, otherwise those calls
            // report an unregistered id.
            RefreshTerrainPropertyLookups();

            // The decal system object is forced active if it was saved disabled.
            if (decalsSystem != null)
            {
                if (!decalsSystem.gameObject.activeSelf)
                {
                    decalsSystem.gameObject.SetActive(true);
                }
            }
        }
    }

    void OnEnable()
    {
        // Just in case it's used somewhere in the editor
        if (!Application.isPlaying)
        {
            ins = this;
        }
    }

    static public bool IsActive()
    {
        if (Application.isPlaying)
        {
            if (ins != null)
            {
                return ins.active;
            }
        }

        return false;
    }

    /// <summary>
    /// Static entry that forwards to the instance only in play mode; without an instance the call
    /// is ignored.
    /// </summary>
    static public void SetActive(bool active)
    {
        if (Application.isPlaying)
        {
            if (ins != null)
            {
                ins.SetActiveDirectly(active);
            }
        }
    }

    /// <summary>
    /// The terrain always follows the flag, the view holder follows when present, and the location
    /// hint is only ever hidden here; props, VFX and UI follow only in play mode, and turning on
    /// then submits the ECS render batches.
    /// </summary>
    public void SetActiveDirectly(bool active)
    {
        this.active = active;

        terrainHolder.gameObject.SetActive(active);

        if (viewHolder != null)
        {
            viewHolder.SetActive(active);
        }

        if (!active)
        {
            locationHint.SetActive(false);
        }

        if (Application.isPlaying)
        {
            propHolder.gameObject.SetActive(active);

            SetOverworldVFXActive(active);

            overworldUI.SetActive(active);

            // Submitted only when turning on, after props, VFX and UI have been enabled.
            if (active)
            {
                CustomRendering.ECSRenderingBatcher.SubmitBatches();
            }
        }
    }

    public void SetOverworldVFXActive(bool active)
    {
        overworldVFX.SetActive(active);

        overworldWarVFX.SetActive(active);
    }

    public static Transform GetViewParent()
    {
        if (ins != null && ins.viewHolder != null)
        {
            return ins.viewHolder.transform;
        }

        return null;
    }

    /// <summary>
    /// Shows the hint at a position or hides it; SetActive is skipped when the state already
    /// matches, and the position is left unchanged while hiding.
    /// </summary>
    public void OnLocationHint(bool active, Vector3 position = default)
    {
        if (locationHint.activeSelf != active)
        {
            locationHint.SetActive(active);
        }

        if (active)
        {
            locationHint.transform.position = position;
        }
    }

    // Province layer

    public void SetProvinceLayerActive(bool active)
    {
        // Useful when switching to development mode to disable the layer temporarily

        if (provinceLayerObject != null)
        {
            provinceLayerObject.SetActive(active);
        }
    }

    /// <summary>
    /// Picks the friendly or enemy ramp color; the value reaches the shader on the next province
    /// layer refresh, such as the next ping frame.
    /// </summary>
    public void SetProvinceCurrentFaction(string faction)
    {
        bool friendly = CombatUIUtility.IsFactionFriendly(faction);

        provinceRampColorCurrent = friendly ? provinceRampColorFriendly : provinceRampColorEnemy;
    }

    /// <summary>
    /// Only stored; the next RefreshProvinceLayerMaterial applies it, unlike SetProvinceMaskWar,
    /// which refreshes at once.
    /// </summary>
    public void SetProvinceMaskCurrent(Color color)
    {
        provinceMaskColorCurrent = color;
    }

    public void SetProvinceMaskWar(Color color)
    {
        provinceMaskColorWar = color;

        RefreshProvinceLayerMaterial();
    }

    /// <summary>
    /// Restarts the current-province ping: outward uses direction 1 and offsets from
    /// provincePingOffsetInputs.xy, inward uses direction -1 and zw.
    /// </summary>
    public void PingProvinceCurrent(bool outward)
    {
        if (provinceLayerObject == null) return;

        provincePingCurrentAnimationDirMultiplier = outward ? 1f : -1f;

        provincePingCurrentAnimationOffsets = outward ? new Vector2(provincePingOffsetInputs.x, provincePingOffsetInputs.y) : new Vector2(provincePingOffsetInputs.z, provincePingOffsetInputs.w);

        // Cancelling first makes a new ping replace a running one, instead of both writing the
        // same inputs.
        LeanTween.cancelIfTweening(provinceTweenTargetCurrent);

        LTDescr tween = LeanTween.value(provinceTweenTargetCurrent, 0f, 1f, provincePingDuration);

        tween.setEase(provincePingCurve);

        // Runs on unscaled time, so the ping plays even when the time scale is changed or zero.
        tween.setIgnoreTimeScale(true);

        tween.setOnUpdate(AnimatePingCurrent);
    }

    /// <summary>
    /// Per-frame callback that builds (offset, direction, 0, opacity) for the current ramp; with
    /// the default outward offsets (-1, 1) and value 0.25, offset is Lerp(-1, 1, 0.25) = -0.5.
    /// </summary>
    private void AnimatePingCurrent(float value)
    {
        float dir = provincePingCurrentAnimationDirMultiplier;

        float offset = Mathf.Lerp(provincePingCurrentAnimationOffsets.x, provincePingCurrentAnimationOffsets.y, value);

        float opacity = value < 0.5f ? UtilityMath.RemapTo01(value, provincePingRemapInputs.x, provincePingRemapInputs.y) : 1f - UtilityMath.RemapTo01(value, provincePingRemapInputs.z, provincePingRemapInputs.w);

        provinceInputsCurrent = new Vector4(offset, dir, 0f, opacity);

        RefreshProvinceLayerMaterial();
    }

    /// <summary>
    /// Stores the war mask color first, so the ping frames and the global terrain color both use
    /// it, then starts the war ping, the VFX and the terrain color update.
    /// </summary>
    public void OnProvinceWarStart(Color color, DataContainerOverworldProvinceBlueprint blueprint)
    {
        provinceMaskColorWar = color;

        PingProvinceWar(true);

        SetWarVFXActive(true, color, blueprint);

        RefreshProvinceTerrainMaterial();
    }

    /// <summary>
    /// Reverses the start: the war ping plays outward and ends in FinishWar, VFX and weather war
    /// state are shut off, and the global mask color is pushed again.
    /// </summary>
    public void OnProvinceWarEnd()
    {
        PingProvinceWar(false);

        SetWarVFXActive(false);

        RefreshProvinceTerrainMaterial();
    }

    /// <summary>
    /// With isActive set, the blueprint's container index selects the container to enable; an
    /// out-of-range index skips the container, decals and smoke but still turns on the weather war
    /// state and the opacity tween, and blueprint must be non-null here.
    /// </summary>
    public void SetWarVFXActive(bool isActive, Color color, DataContainerOverworldProvinceBlueprint blueprint)
    {
        if (isActive)
        {
            int index = blueprint.warVFXContainerIndex;

            if (UtilityMath.IsValidIndex(index, provinceWarVFXContainers))
            {
                provinceWarVFXContainers[index].SetActive(true);

                RefreshMicroSplatDecals(provinceWarVFXContainers[index]);

                provinceWarSmokeVFX.transform.position = provinceWarVFXContainers[index].transform.position;

                // Smoke is moved to the chosen container before its particle systems are played.
                var particles = provinceWarSmokeVFX.GetComponentsInChildren<ParticleSystem>();

                foreach (ParticleSystem ps in particles)
                {
                    ps.Play();
                }
            }

            WeatherManager.instance.SetWarState(true);

            LeanTween.cancelIfTweening(overworldWarVFX);

            // A ten-second tween from 0.01 to 1 drives UpdateWarTerrainOpacity; cancelling first
            // keeps a previous war tween from also writing the opacity.
            LeanTween.value(overworldWarVFX, 0.01f, 1f, 10f).setOnUpdate(UpdateWarTerrainOpacity);

        }
        else
        {
            // false delegates to the single-argument overload, ignoring color and blueprint.
            SetWarVFXActive(false);
        }
    }

    /// <summary>
    /// Shutdown-only overload: true is rejected with a warning, because starting needs a color and
    /// a blueprint.
    /// </summary>
    public void SetWarVFXActive(bool isActive)
    {
        if (isActive)
        {
            Debug.LogWarning("Tried to stop war VFX without passing a color + blueprint");

            return;
        }

        // Disables every war container and stops the shared smoke systems, whichever container was
        // active.
        foreach (GameObject contents in provinceWarVFXContainers)
        {
            contents.SetActive(false);

            var particles = provinceWarSmokeVFX.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem ps in particles)
            {
                ps.Stop();
            }
        }

        WeatherManager.instance.SetWarState(false);

        LeanTween.cancelIfTweening(overworldWarVFX);
        // After cancelling, opacity is forced to 0, which clears the global terrain opacity and
        // the albedo of the last war's decals.
        UpdateWarTerrainOpacity(0.0f);
    }

    /// <summary>
    /// Replaces the decal list with what the container's OverworldWarVFXPlacement returns; the
    /// container needs that component somewhere in its hierarchy.
    /// </summary>
    private void RefreshMicroSplatDecals(GameObject container)
    {
        activeTerrainDecals = container.GetComponentInChildren<OverworldWarVFXPlacement>().InitializeDecals();
    }

    /// <summary>
    /// Starting sets war opacity to 1 and plays inward (direction -1, offsets zw); ending plays
    /// outward (direction 1, offsets xy) and only zeroes the opacity when FinishWar runs at
    /// completion.
    /// </summary>
    public void PingProvinceWar(bool start)
    {
        // Tween animation will fade in or fade out province war mask (even without position change, we just need this timing too visually while war is running)

        if (provinceLayerObject == null) return;

        if (start)
        {
            provinceOpacityWar = 1f;
        }

        provincePingWarAnimationDirMultiplier = start ? -1f : 1f;

        provincePingWarAnimationOffsets = start ? new Vector2(provincePingOffsetInputs.z, provincePingOffsetInputs.w) : new Vector2(provincePingOffsetInputs.x, provincePingOffsetInputs.y);

        // Uses its own tween target, so a war ping and a current ping can run and be cancelled
        // independently.
        LeanTween.cancelIfTweening(provinceTweenTargetWar);

        LTDescr tween = LeanTween.value(provinceTweenTargetWar, 0f, 1f, provincePingDuration);

        tween.setEase(provincePingCurve);

        tween.setIgnoreTimeScale(true);

        tween.setOnUpdate(AnimatePingWar);

        if (!start)
        {
            tween.setOnComplete(FinishWar);
        }
    }

    /// <summary>
    /// Same calculation as AnimatePingCurrent, but written to the war ramp inputs.
    /// </summary>
    private void AnimatePingWar(float value)
    {
        float dir = provincePingWarAnimationDirMultiplier;

        float offset = Mathf.Lerp(provincePingWarAnimationOffsets.x, provincePingWarAnimationOffsets.y, value);

        float opacity = value < 0.5f ? UtilityMath.RemapTo01(value, provincePingRemapInputs.x, provincePingRemapInputs.y) : 1f - UtilityMath.RemapTo01(value, provincePingRemapInputs.z, provincePingRemapInputs.w);

        provinceRampInputsWar = new Vector4(offset, dir, 0f, opacity);

        RefreshProvinceLayerMaterial();
    }

    /// <summary>
    /// Completion of the end ping; it hides the war mask by zeroing its opacity.
    /// </summary>
    private void FinishWar()
    {
        provinceOpacityWar = 0f;

        RefreshProvinceLayerMaterial();
    }

    public void RefreshFeatures()
    {
        //none atm
    }

    /// <summary>
    /// Pushes every province value into the shared block and onto the province renderer; war
    /// opacity is also set globally so other shaders receive it.
    /// </summary>
    void RefreshProvinceLayerMaterial()
    {
        if (provinceLayerRenderer == null) return;

        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }
        else
        {
            mpb.Clear();
        }

        // ---

        mpb.SetColor(shaderID_MaskColorCurrent, provinceMaskColorCurrent);
        mpb.SetColor(shaderID_RampColorCurrent, provinceRampColorCurrent);

        mpb.SetVector(shaderID_RampInputsCurrent, provinceInputsCurrent);

        mpb.SetFloat(shaderID_OpacityCurrent, provinceOpacityCurrent);

        mpb.SetColor(shaderID_MaskColorWar, provinceMaskColorWar);
        mpb.SetColor(shaderID_RampColorWar, provinceRampColorWar);

        mpb.SetVector(shaderID_RampInputsWar, provinceRampInputsWar);
        mpb.SetFloat(shaderID_OpacityWar, provinceOpacityWar);

        Shader.SetGlobalFloat(shaderID_OpacityWar, provinceOpacityWar);
        // ---

        provinceLayerRenderer.SetPropertyBlock(mpb);
    }

    void RefreshProvinceTerrainMaterial()
    {
        // The war mask color is converted to linear space before it is set globally for terrain
        // shaders.
        Shader.SetGlobalColor(shaderID_MaskColorWar, provinceMaskColorWar.linear);
    }

    /// <summary>
    /// Terrain opacity reaches 1 at half the tween value: 0.25 gives 0.5, while 0.5 and above give
    /// 1. Decals get the raw value instead.
    /// </summary>
    void UpdateWarTerrainOpacity(float val)
    {
        Shader.SetGlobalFloat(shaderID_OpacityWarTerrain, Mathf.Clamp01(val*2.0f));

        foreach (MicroSplatDecal decal in activeTerrainDecals)
        {
            decal.albedoOpacity = val;
        }
    }

    // Debug layer

    public void SetDebugLayerActive(bool active)
    {
        // The material is refreshed only when showing; hiding leaves the block as it was.
        if (debugLayerObject != null)
        {
            debugLayerObject.SetActive(active);
        }

        if (active)
        {
            RefreshDebugLayerMaterial();
        }
    }

    public void SetDebugLayerMode(int mode)
    {
        // Out-of-range modes are clamped, so 5 becomes 3 and -1 becomes 0; the int goes to the
        // shader as a float.
        debugLayerMode = Mathf.Clamp(mode, 0, 3);

        RefreshDebugLayerMaterial();
    }

    public void SetDebugLayerSelectionColor(Color color)
    {
        debugLayerSelectionColor = color;

        RefreshDebugLayerMaterial();
    }

    public void SetDebugLayerSelection(bool active)
    {
        debugLayerSelection = active;

        RefreshDebugLayerMaterial();
    }

    /// <summary>
    /// Rebuilds the shared block for the debug renderer: the mode, a white tint at alpha 0.3 when
    /// selection is on or 0 when it is off, and the selection color.
    /// </summary>
    void RefreshDebugLayerMaterial()
    {
        if (debugLayerRenderer == null) return;

        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }
        else
        {
            mpb.Clear();
        }

        mpb.SetFloat(shaderID_Mode, debugLayerMode);

        mpb.SetColor(shaderID_SelectionTint, Color.white.WithAlpha(debugLayerSelection ? 0.3f : 0f));

        mpb.SetColor(shaderID_SelectionColor, debugLayerSelectionColor);

        debugLayerRenderer.SetPropertyBlock(mpb);
    }

    // Terrain reversion and pin

    public void RevertTerrainFloat(string id, out string message)
    {
        // Each terrain method checks in order that the material is assigned, that it has the
        // property and that the id is registered in the matching lookup; the first failure sets
        // message and returns without changes.
        message = null;

        if (terrainMaterial == null)
        {
            message = "Failed to find terrain material";
            return;
        }

        if (!terrainMaterial.HasProperty(id))
        {
            message = $"Terrain material {terrainMaterial.name} has no property {id}";
            return;
        }

        if (!terrainPropertiesFloat.ContainsKey(id))
        {
            message = $"There is no registered terrain material float property with ID {id}";
            return;
        }

        MaterialPropertyFloat desc = terrainPropertiesFloat[id];

        // Restores the default captured in the lookup, then syncs MicroSplat terrains so the
        // change shows.
        terrainMaterial.SetFloat(id, desc.value);

        MicroSplatTerrain.SyncAll();

        message = $"Terrain material float value {id} reverted to {desc.value}";
    }

    /// <summary>
    /// Clamps to the registered range when one is used, so range (0, 1) with 1.5 gives 1; the
    /// message appends the range whenever a range is used.
    /// </summary>
    public void SetTerrainFloat(string id, float value, out string message)
    {
        message = null;

        if (terrainMaterial == null)
        {
            message = "Failed to find terrain material";
            return;
        }

        if (!terrainMaterial.HasProperty(id))
        {
            message = $"Terrain material {terrainMaterial.name} has no property {id}";
            return;
        }

        if (!terrainPropertiesFloat.ContainsKey(id))
        {
            message = "There is no registered terrain material float property with ID " + id;
            return;
        }

        MaterialPropertyFloat desc = terrainPropertiesFloat[id];

        if (desc.rangeUsed)
        {
            if (value < desc.range.x || value > desc.range.y)
            {
                value = Mathf.Clamp(value, desc.range.x, desc.range.y);
            }
        }

        terrainMaterial.SetFloat(id, value);

        MicroSplatTerrain.SyncAll();

        message = $"Terrain material float value {id} set to {value}";

        if (desc.rangeUsed)
        {
            message += $" | Clamped to range {desc.range}";
        }
    }

    /// <summary>
    /// Reverts whichever lookup holds the id, checking vectors before floats; texture ids count as
    /// unregistered.
    /// </summary>
    public void RevertTerrainProperty(string id, out string message)
    {
        message = null;

        if (terrainMaterial == null)
        {
            message = "Failed to find terrain material";
            return;
        }

        if (!terrainMaterial.HasProperty(id))
        {
            message = $"Terrain material {terrainMaterial.name} has no property {id}";
            return;
        }

        bool foundVector = terrainPropertiesVector.ContainsKey(id);
        bool foundFloat = terrainPropertiesFloat.ContainsKey(id);

        if (!foundVector && !foundFloat)
        {
            message = "There is no registered terrain material property with ID " + id;
            return;
        }

        if (foundVector)
        {
            MaterialPropertyVector desc = terrainPropertiesVector[id];

            terrainMaterial.SetVector(id, desc.value);

            MicroSplatTerrain.SyncAll();

            message = $"Terrain material vector value {id} reverted to {desc.value}";
        }
        else if (foundFloat)
        {
            MaterialPropertyFloat desc = terrainPropertiesFloat[id];

            terrainMaterial.SetFloat(id, desc.value);

            MicroSplatTerrain.SyncAll();

            message = $"Terrain material float value {id} reverted to {desc.value}";
        }
    }

    /// <summary>
    /// Sets all four components at once, with no range check.
    /// </summary>
    public void SetTerrainVector(string id, Vector4 value, out string message)
    {
        message = null;

        if (terrainMaterial == null)
        {
            message = "Failed to find terrain material";
            return;
        }

        if (!terrainMaterial.HasProperty(id))
        {
            message = $"Terrain material {terrainMaterial.name} has no property {id}";
            return;
        }

        if (!terrainPropertiesVector.ContainsKey(id))
        {
            message = "There is no registered terrain material vector property with ID " + id;
            return;
        }

        terrainMaterial.SetVector(id, value);

        MicroSplatTerrain.SyncAll();

        message = $"Terrain material vector value {id} set to {value}";
    }

    /// <summary>
    /// Changes one component chosen by a case-insensitive channel name, where x/r, y/g, z/b and w/a
    /// are equivalent; with current (1, 2, 3, 4), channel "G" and value 9, the result is (1, 9, 3,
    /// 4).
    /// </summary>
    public void SetTerrainVector(string id, string channel, float value, out string message)
    {
        message = null;

        if (terrainMaterial == null)
        {
            message = "Failed to find terrain material";
            return;
        }

        if (!terrainMaterial.HasProperty(id))
        {
            message = $"Terrain material {terrainMaterial.name} has no property {id}";
            return;
        }

        if (!terrainPropertiesVector.ContainsKey(id))
        {
            message = "There is no registered terrain material vector property with ID " + id;
            return;
        }

        // Reads the current material value so the other three components are kept.
        Vector4 targetVector = terrainMaterial.GetVector(id);

        bool
            ch0 = string.Equals(channel, "x", System.StringComparison.OrdinalIgnoreCase) || string.Equals(channel, "r", System.StringComparison.OrdinalIgnoreCase),
            ch1 = string.Equals(channel, "y", System.StringComparison.OrdinalIgnoreCase) || string.Equals(channel, "g", System.StringComparison.OrdinalIgnoreCase),
            ch2 = string.Equals(channel, "z", System.StringComparison.OrdinalIgnoreCase) || string.Equals(channel, "b", System.StringComparison.OrdinalIgnoreCase),
            ch3 = string.Equals(channel, "w", System.StringComparison.OrdinalIgnoreCase) || string.Equals(channel, "a", System.StringComparison.OrdinalIgnoreCase);

        if (ch0)
        {
            targetVector = new Vector4(value, targetVector.y, targetVector.z, targetVector.w);
        }
        else if (ch1)
        {
            targetVector = new Vector4(targetVector.x, value, targetVector.z, targetVector.w);
        }
        else if (ch2)
        {
            targetVector = new Vector4(targetVector.x, targetVector.y, value, targetVector.w);
        }
        else if (ch3)
        {
            targetVector = new Vector4(targetVector.x, targetVector.y, targetVector.z, value);
        }
        else
        {
            // Any other channel string, null included, leaves the material unchanged.
            message = "Channel " + channel + " can't be recognized, can't update vector " + id;
            return;
        }


        terrainMaterial.SetVector(id, targetVector);

        MicroSplatTerrain.SyncAll();

        message = $"Terrain material vector value {id} set to {targetVector} (channel {channel} changed to {value})";
    }

    /// <summary>
    /// Lists serialized properties in list order, which is id-sorted after play-mode Awake, one
    /// line each with id, type, default, optional range and current material value; the flags drop
    /// whole categories, and filter keeps ids that contain it, matched case-sensitively.
    /// </summary>
    public string GetTerrainPropertyText(bool printFloats = true, bool printVectors = true, bool printTextures = true, string filter = null)
    {
        bool filterStart = !string.IsNullOrEmpty(filter);

        sb.Clear();
        sb.Append("\n");
        sb.Append("Terrain material properties");
        sb.Append("\n\n");

        foreach (MaterialPropertyDescription terrainProperty in terrainProperties)
        {
            // Color and Vector share one category, and Float and Range share another.
            bool
               r0 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Float,
               r1 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Range,
               r2 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Color || terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Vector,
               r3 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Texture;

            if (r0 || r1)
            {
                if (!printFloats)
                {
                    continue;
                }
            }

            if (r2)
            {
                if (!printVectors)
                {
                    continue;
                }
            }

            if (r3)
            {
                if (!printTextures)
                {
                    continue;
                }
            }

            if (filterStart)
            {
                if (!terrainProperty.id.Contains(filter))
                {
                    continue;
                }
            }

            sb.Append(terrainProperty.id);
            sb.Append(": ");
            sb.Append(terrainProperty.type);

            if (r0 || r1)
            {
                sb.Append(" | Default: ");

                sb.Append(terrainProperty.valueFloat);

                if (terrainProperty.rangeUsed)
                {
                    sb.Append(" | Range: ");
                    sb.Append(terrainProperty.range);
                }

                // Current values are read live from the material, so they differ from the defaults
                // after any setter call.
                float valueSrc = terrainMaterial.GetFloat(terrainProperty.id);

                sb.Append("| Current: ");
                sb.Append(valueSrc);
            }
            else if (r2)
            {
                sb.Append(" | Default: ");

                sb.Append(terrainProperty.valueVector);

                if (terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Color)
                {
                    Color valueSrc = terrainMaterial.GetColor(terrainProperty.id);

                    sb.Append("| Current: ");
                    sb.Append(valueSrc);
                }
                else
                {
                    Vector4 valueSrc = terrainMaterial.GetVector(terrainProperty.id);

                    sb.Append("| Current: ");
                    sb.Append(valueSrc);
                }
            }
            else if (r3)
            {
                sb.Append(" | Default: ");
                sb.Append(terrainProperty.valueTexture);

                Texture valueSrc = terrainMaterial.GetTexture(terrainProperty.id);
                sb.Append("| Current: ");

                if (valueSrc == null)
                {
                    sb.Append("null");
                }
                else
                {
                    sb.Append(valueSrc.name);
                    sb.Append(" (");

                    // The texture kind is tested as 2D array, 2D, render texture, then 3D; any
                    // other kind prints its name followed by empty parentheses.
                    Texture2DArray arraySrc = valueSrc as Texture2DArray;

                    if (arraySrc != null)
                    {
                        sb.Append("2D array, ");
                        sb.Append(arraySrc.width);
                        sb.Append("x");
                        sb.Append(arraySrc.height);
                        sb.Append("x");
                        sb.Append(arraySrc.depth);
                    }
                    else
                    {
                        Texture2D tex2DSrc = valueSrc as Texture2D;

                        if (tex2DSrc != null)
                        {
                            sb.Append("2D, ");
                            sb.Append((tex2DSrc.width));
                            sb.Append("x");
                            sb.Append((tex2DSrc.height));
                        }
                        else
                        {
                            RenderTexture RTSrc = valueSrc as RenderTexture;

                            if (RTSrc != null)
                            {
                                sb.Append("2D RT, ");
                                sb.Append((RTSrc.width));
                                sb.Append("x");
                                sb.Append((RTSrc.height));
                            }
                            else
                            {
                                Texture3D tex3DSrc = valueSrc as Texture3D;

                                if (tex3DSrc != null)
                                {
                                    sb.Append("3D, ");
                                    sb.Append((tex3DSrc.width));
                                    sb.Append("x");
                                    sb.Append((tex3DSrc.height));
                                    sb.Append("x");
                                    sb.Append((tex3DSrc.depth));
                                }
                            }
                        }
                    }

                    sb.Append(")");
                }
            }

            sb.Append("\n");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Rebuilds the lookups from the serialized list; without a material it warns and leaves the
    /// dictionaries as they were.
    /// </summary>
    void RefreshTerrainPropertyLookups()
    {
        if (terrainMaterial == null)
        {
            Debug.LogWarning("Failed to find terrain material");
            return;
        }

        // Sort properties for inspector readability

        terrainProperties.Sort((MaterialPropertyDescription x, MaterialPropertyDescription y) => string.Compare(x.id, y.id, System.StringComparison.Ordinal));

        // Populate dictionaries

        terrainPropertiesFloat.Clear();
        terrainPropertiesVector.Clear();
        terrainPropertiesTexture.Clear();

        // Each description lands in at most one dictionary, chosen by its type; a duplicate id
        // within one category throws from SortedDictionary.Add and stops the rebuild.
        foreach (MaterialPropertyDescription terrainProperty in terrainProperties)
        {
            bool
                r0 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Float,
                r1 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Range;

            if (r0 || r1)
            {
                MaterialPropertyFloat value = new MaterialPropertyFloat()
                {
                    id = terrainProperty.id,
                    value = terrainProperty.valueFloat,
                    rangeUsed = terrainProperty.rangeUsed,
                    range = terrainProperty.range
                };

                terrainPropertiesFloat.Add(terrainProperty.id, value);
            }

            bool
                r2 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Color,
                r3 = terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Vector;

            if (r2 || r3)
            {
                MaterialPropertyVector value = new MaterialPropertyVector()
                {
                    id = terrainProperty.id,
                    value = terrainProperty.valueVector
                };

                terrainPropertiesVector.Add(terrainProperty.id, value);
            }

            if (terrainProperty.type == UnityEngine.Rendering.ShaderPropertyType.Texture)
            {
                MaterialPropertyTexture value = new MaterialPropertyTexture()
                {
                    id = terrainProperty.id,
                    value = terrainProperty.valueTexture
                };

                terrainPropertiesTexture.Add(terrainProperty.id, value);
            }
        }
    }
}
