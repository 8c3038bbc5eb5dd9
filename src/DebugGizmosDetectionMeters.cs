/*
 * Debug overlay that, after the main camera renders in the overworld state, prints text above
 * entities within player vision. A single static instance is created, destroyed or toggled through
 * static methods. Its GameObject adds the render callback in Awake and removes it in OnDisable,
 * which also runs when Hide destroys it. One group supplies detection meter values; another
 * supplies sensor contact times used for recognition progress.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using Shapes;
using Entitas;

public class DebugGizmosDetectionMeters : MonoBehaviour
{
    static DebugGizmosDetectionMeters _ins;

    IGroup<OverworldEntity> detectionMeters;
    IGroup<OverworldEntity> recognitionTimestamps;

    public static void Create()
    {
        if (_ins == null)
        {
            var go = new GameObject("_DebugGizmosDetectionMeters");
            _ins = go.AddComponent<DebugGizmosDetectionMeters>();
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
    /// <summary>
    /// Returns true when the overlay is now shown.
    /// </summary>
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

        detectionMeters = Contexts.sharedInstance.overworld.GetGroup(
            OverworldMatcher.AllOf(OverworldMatcher.PlayerDetectionMeter).NoneOf(OverworldMatcher.Destroyed)
        );
        recognitionTimestamps = Contexts.sharedInstance.overworld.GetGroup(
            OverworldMatcher.AllOf(OverworldMatcher.PlayerSensorContactTimestamp).NoneOf(OverworldMatcher.Destroyed)
        );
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
        foreach (OverworldEntity e in detectionMeters)
        {
            if (!e.isInPlayerVisionRange)
                continue;

            Draw.Text(e.position.v + Vector3.up * 20f, cam.transform.rotation, $"d={e.playerDetectionMeter.detectionAmount:F2}", 20f, Color.red);
        }

        float simTime = contextOverworld.simulationTime.f;
        float recognitionTime = DataShortcuts.overworld.playerRecognitionDelay;

        foreach (OverworldEntity e in recognitionTimestamps)
        {
            if (!e.isInPlayerVisionRange)
                continue;

            Vector3 pos = e.position.v;
            // Recognition progress as a 0 to 1 fraction of the configured delay; with a delay of 4
            // and 1 second since contact, r is 0.25.
            float r = Mathf.Clamp01((simTime - e.playerSensorContactTimestamp.timeStamp) / recognitionTime);

            // The leading blank lines push this label below the detection label when an entity has
            // both.
            Draw.Text(pos + Vector3.up * 20f, cam.transform.rotation, $"\n\nr={r:F2}", 20f, Color.cyan);
        }
    }
}
