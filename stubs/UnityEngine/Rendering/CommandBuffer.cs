// Stand-in for the engine's rendering types in UnityEngine.Rendering: command buffers record nothing, GPU readbacks never complete, and the enums name the settings.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";

        /// <summary>Nothing is rendered, so the commands are not recorded.</summary>
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
        public void Clear() { }
        public void Dispose() { }
    }

    public struct RenderTargetIdentifier
    {
        private readonly BuiltinRenderTextureType type;
        private readonly int nameID;
        private readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.PropertyName; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; nameID = -1; texture = tex; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    public enum BuiltinRenderTextureType { PropertyName = -4, None = 0, CurrentActive = 1, CameraTarget = 2 }

    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeForwardOpaque = 4, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }

    public struct AsyncGPUReadbackRequest
    {
        /// <summary>The request never completes here, so there is no data to read: an empty array.</summary>
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(0, Allocator.None);
    }

    public static class AsyncGPUReadback
    {
        /// <summary>No GPU runs here: the request stays pending and the callback is never called.</summary>
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback) => new AsyncGPUReadbackRequest();
    }

    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }

    /// <summary>Ambient light as spherical harmonics: 3 colour channels by 9 coefficients.</summary>
    public struct SphericalHarmonicsL2
    {
        private float[] coefficients;

        public float this[int rgb, int coefficient]
        {
            get => coefficients == null ? 0f : coefficients[rgb * 9 + coefficient];
            set { if (coefficients == null) coefficients = new float[27]; coefficients[rgb * 9 + coefficient] = value; }
        }
    }
}
