/*
 * Debug overlay that, after the main camera renders in the overworld state, draws the selected
 * overworld entity's remaining path. It uses a static Create, Hide and Toggle single-instance
 * pattern, subscribing to camera rendering in Awake and unsubscribing in OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using PhantomBrigade;
using PhantomBrigade.Data;

public class DebugGizmosOverworldPath : MonoBehaviour
{
    static DebugGizmosOverworldPath _ins;

    public static void Create()
    {
        if (_ins == null)
        {
            var go = new GameObject("_DebugGizmosOverworldPath");
            _ins = go.AddComponent<DebugGizmosOverworldPath>();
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

        if (!contextOverworld.hasSelectedEntity) { return; }

        // Lines and spheres are drawn one unit above the stored path points.
        Vector3 heightDif = Vector3.up * 1f;

        Color col = Color.yellow;
        OverworldEntity ent = IDUtility.GetOverworldEntity(contextOverworld.selectedEntity.id);
        if (ent != null && ent.hasPosition && ent.hasDestinationNodeId && ent.hasPath)
        {
            List<Vector3> points = ent.path.points;
            int destinationIndex = ent.destinationNodeId.i;
            Draw.LineThickness = 0.25f;

            for (int i = points.Count - 1; i > destinationIndex; i--)
            {
                Draw.Line(points[i] + heightDif, points[i - 1] + heightDif, col);
            }
            Draw.Line(points[destinationIndex] + heightDif, ent.position.v + heightDif, col);
            for (int i = destinationIndex; i < points.Count; i++)
            {
                Draw.Sphere(points[i] + heightDif, 0.5f, col);
            }
        }
    }
}
