/*
 * Advances a shared static clock by frame time while progress is set, copies it into an instance
 * field, and publishes it to all shaders every frame.
 */
using UnityEngine;

public class SimulatedTimeEmulator : MonoBehaviour
{
    /// <summary>
    /// This field is static, so each enabled emulator with progress set adds deltaTime to it every
    /// frame.
    /// </summary>
    public static float simulatedTime;
    public float simulatedTimeCopy;
    public bool progress;
    int propertyID_GlobalSimulationTime = Shader.PropertyToID("_GlobalSimulationTime");

    public void Update()
    {
        if (progress)
            simulatedTime = simulatedTime + Time.deltaTime;

        simulatedTimeCopy = simulatedTime;
        // The components are t/20, t, 2t and 3t; at t=10 the vector is (0.5, 10, 20, 30).
        Shader.SetGlobalVector(propertyID_GlobalSimulationTime, new Vector4(simulatedTime / 20f, simulatedTime, simulatedTime * 2f, simulatedTime * 3f));
    }
}
