// Stand-in for the engine's Profiler: samples mark nothing; memory figures come from the .NET runtime.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }

    public class Sampler
    {
        public string name { get; protected set; }
    }

    public sealed class CustomSampler : Sampler
    {
        public static CustomSampler Create(string name, bool collectGpuData = false) => new CustomSampler { name = name };
        public void End() { }
    }
}
