/*
 * Behavior-tree action that moves the agent to a vector from the data blackboard. It issues a
 * pathfinding request, then watches for completion or failure components that carry the same
 * request UID. OnUpdate checks, in order: the outcome of its own request, any pending request,
 * arrival within c_approachDistance, and whether a new path is needed. This order means a finished
 * request is noticed before a new one can be issued.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_MoveToDestination : BTNodeWithoutState {
        [SerializeField]
            [YamlForce]
        private string destinationKey;

        private float distance;


        [YamlForce]
            [SerializeField]
        private bool allowRepath;

        const float c_approachDistance = 5f;

        /// <summary>
        /// -1 means no request has been issued since initialize; every UID check below requires a
        /// non-negative value.
        /// </summary>
        int pathRequestUID = -1;


        public BTAction_MoveToDestination() { }
        public BTAction_MoveToDestination(string destinationKey, bool allowRepath) {
            this.destinationKey = destinationKey;
            this.allowRepath = allowRepath; 
        }
        public override string DebugText => $"MoveToDestination : {destinationKey} : {distance.ToString()} : Repath {allowRepath}";

        /// <summary>
        /// A new path is needed when the agent has none, its path is empty, or the path ends
        /// farther than c_approachDistance from destPos and was not produced by this node's
        /// request. Example: a path ending 3 units from destPos is kept; one ending 12 units away
        /// triggers a request unless its requestUID matches.
        /// </summary>
        private bool GetIsRepathNeeded(OverworldEntity self, Vector3 destPos) {

            if (!self.hasPath) { 
                return true;
            } 
            if (self.path.points.Count <= 0) { 
                return true; 
            }

            Path path = self.path;
            List<Vector3> points = path.points;
            Vector3 pathPoint = points[points.Count - 1];
            float distanceToDest = Vector3.Distance(pathPoint, destPos);

            //already path to the goal
            if (distanceToDest <= c_approachDistance) { 
                return false; 
            }

            //path already comes from our request, we will not request a new one
            if (pathRequestUID >= 0 && path.requestUID == pathRequestUID) 
            { 
                return false; 
            }

            //otherwise path finding is needed
            return true;
        }

        protected override void OnInitialize(OverworldEntity self) {
            pathRequestUID = -1;
        }

        protected override BTStatus OnUpdate(OverworldEntity self) {
            if (!self.hasAgentDataBlackboard || !self.hasPosition ) {
                return BTStatus.Error;
            }
            if (!self.agentDataBlackboard.vectorData.ContainsKey(destinationKey)) {
                return BTStatus.Failed;
            }

            // pathComplete and pathRequestFailed count only when they carry this node's UID, so
            // results of other requests do not end the node.
            if (pathRequestUID >= 0 && self.hasPathComplete && self.pathComplete.requestUID == pathRequestUID) {
                return BTStatus.Success;
            }
            if (pathRequestUID >= 0 && self.hasPathRequestFailed && self.pathRequestFailed.requestUID == pathRequestUID) { 
                return BTStatus.Failed; 
            }

            // Any pending request keeps the node Running, even one this node did not issue.
            if (self.hasPathfindingRequest) { 
                return BTStatus.Running; 
            }

            Vector3 currentPosition = self.position.v.Flatten();
            Vector3 destination = self.agentDataBlackboard.vectorData[destinationKey];
            Vector3 destinationPosition = destination.Flatten();
            distance = Vector3.Distance(currentPosition, destinationPosition);
            // Distance is measured on flattened positions, while the request below uses the
            // unflattened destination.
            if (distance <= c_approachDistance) {
                return BTStatus.Success;
            }

            if (GetIsRepathNeeded(self, destination)) {
                // The UID is the current frame number, stored so later ticks can match the result
                // components.
                pathRequestUID = Time.frameCount;
                self.ReplacePathfindingRequest(self.position.v, destination, pathRequestUID);
                return BTStatus.Running;
            }
            // When the current path is kept, allowRepath true lets the node succeed at once. False
            // keeps it Running until its own request completes or fails, or the agent arrives.
            if (allowRepath)
                return BTStatus.Success;
                        
            return BTStatus.Running;
        }
    }
}
