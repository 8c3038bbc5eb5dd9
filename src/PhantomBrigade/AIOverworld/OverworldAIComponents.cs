using PhantomBrigade.Overworld;
using PhantomBrigade.AIOverworld.BT;
using Unity.Entities;

namespace PhantomBrigade.AIOverworld
{
    #region Component Keys

    public static class OverworldAIBehaviors
    {
        #region Constants

        /// <summary>
        /// Order names are matched as strings by the overworld AI.
        /// </summary>
        public static class Orders
        {
            public const string idle = "idle";
            public const string simplePatrol = "simple_patrol";
            public const string respondToCallForHelp = "respond_to_call_for_help";
            public const string callForHelp = "call_for_help";
            public const string moveToDestination = "move_to_destination";
            public const string attackPlayer = "attack_player";
            public const string fleePlayer = "flee_player";
            public const string assaultSite = "assault_site";
            public const string deliverCargo = "deliver_cargo";
        }

        /// <summary>
        /// Keys into a unit's float values.
        /// </summary>
        public static class FloatKeys
        {
            /// <summary>
            /// Rotation direction. Used by move_to_destination. -1=don't, 0=counter-clockwise, 1=clockwise.
            /// </summary>
            public const string rotationDirection = "rotation_direction";
        }

        /// <summary>
        /// Keys into a unit's vector values. Each entry stores a Vector2Int.
        /// </summary>
        public static class VectorKeys 
        {
            /// <summary>
            /// Vector2Int. The origin towards which AI needs to move when it starts moving from undeneath a river.
            /// </summary>
            public const string spawnOrigin = "spawn_origin";
            
            /// <summary>
            /// Vector2Int. The center of group activity and patrolling.
            /// </summary>
            public const string patrolOrigin = "patrol_origin";
            
            /// <summary>
            /// Vector2Int. The point where a patrol is currently heading to,
            /// not to be confused with movement_destination (equal to it) and path_requested_destination
            /// </summary>
            public const string patrolDestination = "patrol_destination";
            
            /// <summary>
            /// Vector2Int. The last known position of a target (player).
            /// </summary>
            public const string playerPosition = "player_position";
            
            /// <summary>
            /// Vector2Int. The final destination of a move order for a unit, not to be confused with patrol_destination or
            /// path_requested_destination
            /// </summary>
            public const string movementDestination = "movement_destination";
            
            /// <summary>
            /// Vector2Int. Last movement destination requested by the unit, not to be confused with movement_destination
            /// or patrol_destination
            /// </summary>
            public const string pathRequestDestination = "path_requested_destination";
        }

        /// <summary>
        /// Keys into a unit's entity references.
        /// </summary>
        public static class EntityKeys
        {
            public const string player = "player";
            public const string targetEntity = "target_entity";
        }

        #endregion
    }

    public static class OverworldAIStateMachines
    {
        #region Constants

        public const string patrol = "patrol";
        public const string convoy = "convoy";
        public const string staticSite = "static_site";

        #endregion
    }

    public static class OverworldAIMessages
    {
        #region Constants

        /// <summary>
        /// player_detected and player_lost have the same string values as AIIntel.playerDetected
        /// and AIIntel.playerLost, so a message sent under either name matches.
        /// </summary>
        public const string player_detected = "player_detected";
        public const string player_lost = "player_lost";
        public const string timer_done = "timer_done";
        public const string call_for_help = "call_for_help";
        public const string on_finish = "on_finish";
        /// <summary>
        /// Has the same value as AIIntel.undefendedSite.
        /// </summary>
        public const string undefendedSiteDetected = "undefended_site";
        

        #endregion
    }

    #endregion

}
