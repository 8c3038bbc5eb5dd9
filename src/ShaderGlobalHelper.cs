using UnityEngine;

/// <summary>
/// Shader globals that the simulation time systems set while the game runs; outside of them (the
/// area tools) they follow the emulated clock of SimulatedTimeEmulator.
/// </summary>
public static class ShaderGlobalHelper
{
    private static readonly int propertyID_GlobalSimulationTime = Shader.PropertyToID("_GlobalSimulationTime");
    private static readonly int propertyID_TimeSimulation = Shader.PropertyToID("_TimeSimulation");

    public static void CheckGlobals()
    {
        float time = SimulatedTimeEmulator.simulatedTime;
        Shader.SetGlobalVector(propertyID_GlobalSimulationTime, new Vector4(time / 20f, time, time * 2f, time * 3f));
        Shader.SetGlobalFloat(propertyID_TimeSimulation, time);
    }
}
