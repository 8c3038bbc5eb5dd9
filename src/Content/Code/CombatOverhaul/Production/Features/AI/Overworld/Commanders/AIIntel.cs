using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using Entitas;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.Commanders
{
    /// <summary>
    /// Constant strings to signal
    /// </summary>
    public static class AIIntel
    {
        /// <summary>
        /// These values are matched as strings by both sender and receiver. Changing a value
        /// silently breaks that communication.
        /// </summary>
        public const string movementComplete = "movement_complete";        // AI -> Player and AI -> AI (only hostile-to-hostile communication)
        public const string playerDetected = "player_detected";            // AI -> AI
        public const string playerLost = "player_lost";                    // AI -> AI
        public const string investigationRequest = "investigation_request";// AI -> AI
        public const string undefendedSite = "undefended_site";            // Player -> AI
    }

}
