using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// The combat scene's material settings that depend on biome and weather: the biome applied last
/// and the rain, falling snow and settled snow levels, handed to the shaders as globals.
/// </summary>
public class CombatMaterialHelper : MonoBehaviour
{
    static readonly int idRainIntensity = Shader.PropertyToID("_GlobalRainIntensity");
    static readonly int idSnowFallIntensity = Shader.PropertyToID("_GlobalSnowFallIntensity");
    static readonly int idSnowSurfaceIntensity = Shader.PropertyToID("_GlobalSnowSurfaceIntensity");

    /// <summary>
    /// Kept across scenes so a save can record which biome the combat uses.
    /// </summary>
    public static DataContainerCombatBiome biomeLast;

    public float rainIntensity;
    public float snowFallIntensity;
    public float snowSurfaceIntensity;

    [System.NonSerialized] public bool basecrawler;

    public void ApplyBiome(DataContainerCombatBiome biome, bool basecrawler)
    {
        biomeLast = biome;
        this.basecrawler = basecrawler;
        ApplyGlobals();
    }

    public void ApplyGlobals()
    {
        Shader.SetGlobalFloat(idRainIntensity, rainIntensity);
        Shader.SetGlobalFloat(idSnowFallIntensity, snowFallIntensity);
        Shader.SetGlobalFloat(idSnowSurfaceIntensity, snowSurfaceIntensity);
    }
}
