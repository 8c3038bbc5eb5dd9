// Stand-in for Unity.Profiling: recorders that are never fed by a profiler, so they read no samples.
using System;

namespace Unity.Profiling
{
    public enum ProfilerCategory { Render, Scripts, Memory, Internal, Physics, Animation, Audio, Lighting, Network, Gui, Ai, Video, Loading, Input, Vr }

    [Flags]
    public enum ProfilerRecorderOptions { None = 0, StartImmediately = 1, KeepAliveDuringDomainReload = 2, CollectOnlyOnCurrentThread = 4, WrapAroundWhenCapacityReached = 8, SumAllSamplesInFrame = 16, GpuRecorder = 64, Default = 129 }

    public struct ProfilerRecorder : IDisposable
    {
        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) => new ProfilerRecorder { Valid = true };
        public bool Valid { get; private set; }
        /// <summary>
        /// This is always 0 here, since nothing feeds the recorder; Unity's recorder returns the
        /// last collected sample.
        /// </summary>
        public long LastValue => 0;
        public void Dispose() { Valid = false; }
    }
}
