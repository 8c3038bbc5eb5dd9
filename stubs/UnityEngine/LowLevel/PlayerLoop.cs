// Stand-in for the engine's low-level player loop description: kept as set; UnityEngine.PlayerLoopRunner runs the frames.
using System;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        public IntPtr updateFunction;
        public IntPtr loopConditionFunction;
        public delegate void UpdateFunction();
        public override string ToString() => type?.Name;
    }

    public static class PlayerLoop
    {
        static PlayerLoopSystem s_Current = GetDefaultPlayerLoop();
        public static PlayerLoopSystem GetDefaultPlayerLoop() => new PlayerLoopSystem { subSystemList = Array.Empty<PlayerLoopSystem>() };
        public static PlayerLoopSystem GetCurrentPlayerLoop() => s_Current;
        public static void SetPlayerLoop(PlayerLoopSystem loop) { s_Current = loop; }
    }
}
