/*
 * Debug overlay that, after the main camera renders in the overworld state, marks every province
 * entity with a sphere and a label showing its key and whether its simulation is awake. It follows
 * a static Create, Hide and Toggle single-instance pattern, hooking camera rendering in Awake and
 * unhooking in OnDisable.
 */
using UnityEngine;
using Shapes;
using PhantomBrigade;
using PhantomBrigade.Data;
using Entitas;

public class DebugGizmosProvinceSim : MonoBehaviour
{
    static DebugGizmosProvinceSim _ins;

    public static void Create()
    {
        if (_ins == null)
        {
            var go = new GameObject("_DebugGizmosProvinceSim");
            _ins = go.AddComponent<DebugGizmosProvinceSim>();
        }
    }
    public static void Hide()
    {
        if (_ins != null)
        {
            GameObject.Destroy(_ins.gameObject);
            _ins = null;
        }
    }
    public static bool Toggle()
    {
        if (_ins == null)
        {
            Create();
        }
        else
        {
            Hide();
        }

        return _ins != null;
    }

    void Awake()
    {
        Camera.onPostRender += OnPostRenderCallback;
    }

    void OnDisable()
    {
        Camera.onPostRender -= OnPostRenderCallback;
    }

    void OnPostRenderCallback(Camera cam)
    {
        if (cam != Camera.main) { return; }
        if (!IDUtility.IsGameState("overworld")) { return; }

        var contextOverworld = Contexts.sharedInstance.overworld;
        var provincesGroup = contextOverworld.GetGroup(OverworldMatcher.DataKeyOverworldProvince);
        var list = provincesGroup.GetEntities();
        int count = list.Length;
        for (int i = 0; i < count; i++)
        {
            OverworldEntity pr = list[i];
            Vector3 posProvince = pr.position.v;
            // Awake provinces get a half-opaque red sphere and yellow text; sleeping ones get a
            // fainter white sphere and gray text.
            if (pr.isProvinceSimulationAwake)
            {
                Draw.Sphere(posProvince, 10f, UtilityColor.WithAlpha(Color.red, 0.5f));
            }
            else
            {
                Draw.Sphere(posProvince, 10f, UtilityColor.WithAlpha(Color.white, 0.3f));
            }

            // The label sits ten units above the province centre, takes the camera's rotation and
            // is drawn at size 50.
            Draw.Text(posProvince + Vector3.up * 10f, cam.transform.rotation,
                pr.dataKeyOverworldProvince.s + " (" + (pr.isProvinceSimulationAwake ? "Awake" : "Sleeping") + ")",
                50f, pr.isProvinceSimulationAwake ? Color.yellow : Color.gray);
        }
    }
}
