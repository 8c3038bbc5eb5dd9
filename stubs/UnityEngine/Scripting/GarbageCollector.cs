// Stand-in for the engine's GarbageCollector control: the .NET collector runs as it likes; the mode is kept.
namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public enum Mode { Disabled = 0, Enabled = 1, Manual = 2 }
        public static bool isIncremental => false;
    }
}
