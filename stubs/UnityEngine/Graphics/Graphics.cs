// Stand-in for the engine's Graphics, GL, QualitySettings, RenderSettings, compute buffers and shaders and WindZone: keep the settings and data given; draw and dispatch nothing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Nothing is drawn, so a blit changes no pixels.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class GL
    {
        public static bool sRGBWrite { get; set; }

        /// <summary>Nothing is drawn, so there is no target to clear.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int masterTextureLimit { get; set; }
    }

    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static float fogDensity { get; set; } = 0.01f;

        /// <summary>In the engine the flat ambient light is the sky colour.</summary>
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        private Array data;

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; }
        public int stride { get; }

        /// <summary>Keeps a copy of what is given; no GPU reads it.</summary>
        public void SetData<T>(Unity.Collections.NativeArray<T> source) where T : struct => data = source.ToArray();

        public void Dispose() => data = null;
    }

    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16 }

    public sealed class ComputeShader : Object
    {
        /// <summary>Nothing runs on a GPU: bindings and dispatches have no effect.</summary>
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) { }
        public void SetTexture(int kernelIndex, int nameID, Texture texture) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }
}
