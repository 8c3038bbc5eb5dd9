/*
 * Editor context-menu actions that apply a non-negative time scale and switch automatic physics
 * simulation on or off.
 */
using UnityEngine;

public class PhysicsHelper : MonoBehaviour
{
    public float timeScale = 1f;
    public bool enablePhysics;

    [ContextMenu("Set Time Scale")]
    public void SetTimeScale()
    {
        // Negative input is clamped, so -2 becomes 0.
        timeScale = Mathf.Max(0f, timeScale);
        Time.timeScale = timeScale;
    }

    [ContextMenu("Toggle Physics Simulation")]
    public void TogglePhysics()
    {
        enablePhysics = !enablePhysics;
        Physics.autoSimulation = enablePhysics;
    }
}
