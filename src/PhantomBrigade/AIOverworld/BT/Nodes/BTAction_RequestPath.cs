/*
 * A behaviour-tree leaf that turns a destination vector stored in the data blackboard into a
 * pathfinding request starting from the entity's current position.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    /// <summary>
    /// Requests a path if a new destination is set in the entity blackboard with the key specified in the constructor.
    /// </summary>
    [Serializable]
    public class BTAction_RequestPath : BTNodeWithoutState
    {
        [YamlForce]
        [SerializeField]
        private string destinationKey;
        
        public override string DebugText => "RequestPath " + destinationKey;

        public BTAction_RequestPath()
        {
        }
        
        public BTAction_RequestPath(string destinationKey)
        {
            this.destinationKey = destinationKey;
        }

        protected override void OnInitialize(OverworldEntity self)
        {
            // no-op
        }

        protected override BTStatus OnUpdate(OverworldEntity self)
        {
            if (!self.hasAgentDataBlackboard || !self.hasPosition)
            {
                return BTStatus.Error;
            }

            // A missing destination is not treated as an error. The node succeeds without issuing
            // a request, so an enclosing sequence can carry on.
            if (!self.agentDataBlackboard.vectorData.ContainsKey(destinationKey))
            {
                return BTStatus.Success;
            }

            Vector3 currentPosition = self.position.v;
            Vector3 destination = self.agentDataBlackboard.vectorData[destinationKey];

            // Replaces any existing request component. On each tick where the key exists, a new
            // request is issued even if the destination has not changed. The last argument is
            // passed as -1.
            self.ReplacePathfindingRequest(currentPosition, destination, -1);
            
            return BTStatus.Success;
        }
    }
}
