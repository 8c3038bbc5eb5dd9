// Stand-in for the engine's low-level player loop description: kept as set; UnityEngine.PlayerLoopRunner runs the frames.
using System;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public Type type;
        public PlayerLoopSystem[] subSystemList;
    }

    public static class PlayerLoop
    {
        static PlayerLoopSystem s_Current;
        public static PlayerLoopSystem GetCurrentPlayerLoop() => s_Current;
        public static void SetPlayerLoop(PlayerLoopSystem loop) { s_Current = loop; }
    }
}
