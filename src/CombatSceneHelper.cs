using Area;
using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// The root of the combat scene: the area with its level volume, the environment helpers around it,
/// and the loading of a combat area into them.
/// </summary>
public class CombatSceneHelper : MonoBehaviour
{
    public static CombatSceneHelper ins;

    public AreaManager areaManager;
    public CombatMaterialHelper materialHelper;
    public CombatSceneTerrain terrain;
    public Transform segmentHelper;
    public CombatFieldHelper fieldHelper;
    public Transform boundary;
    public Transform background;

    private void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// Shows or hides the combat scene, when one is loaded.
    /// </summary>
    public static void SetActive(bool active)
    {
        if (ins != null)
            ins.gameObject.SetActive(active);
    }

    /// <summary>
    /// Loads the level volume of the area, selecting the area first when its level content is not
    /// loaded yet; areaLoaded is false when the area has no level data.
    /// </summary>
    public void LoadAreaConfig(DataContainerCombatArea area, out bool areaLoaded)
    {
        if (area != null && area.content?.core == null)
            area.TrySelection(false);
        var core = area?.content?.core;
        areaLoaded = core != null && areaManager != null;
        if (!areaLoaded)
        {
            Debug.LogWarning($"Failed to load area {area?.key}: no level data or no area manager");
            return;
        }

        areaManager.LoadArea(core);
        areaManager.UpdateShaderGlobals();
        fieldHelper?.gameObject.SetActive(true);
        segmentHelper?.gameObject.SetActive(true);
        background?.gameObject.SetActive(true);
    }

    /// <summary>
    /// Places the boundary around the volume, its skirt reaching innerSkirtSize beyond the bounds at
    /// the ground height.
    /// </summary>
    public void LoadBoundary(DataBlockEnvironmentBoundary settings)
    {
        if (boundary == null || areaManager == null)
            return;

        Vector3 size = (Vector3)areaManager.boundsFull * Constants.gridSize;
        boundary.position = areaManager.transform.position + new Vector3(size.x * 0.5f, settings.groundHeight, size.z * 0.5f);
        boundary.localScale = new Vector3(size.x + settings.innerSkirtSize * 2f, settings.curveBoundsHeight, size.z + settings.innerSkirtSize * 2f);
        boundary.gameObject.SetActive(true);
    }

    /// <summary>
    /// Asks every reflection probe of the scene to render again after the lighting changed.
    /// </summary>
    public void RenderProbes()
    {
        foreach (var probe in GetComponentsInChildren<ReflectionProbe>())
            probe.RenderProbe();
    }
}
