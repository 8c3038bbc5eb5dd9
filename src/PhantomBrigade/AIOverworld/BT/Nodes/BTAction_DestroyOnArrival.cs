/*
 * Behavior-tree action that marks the agent destroyed once its flattened distance to a vector
 * stored in the data blackboard is within distanceThreshold. It returns Running while out of
 * range; Success on arrival, when the agent is already destroyed, or when the vector key is
 * absent; and Error without a data blackboard or position.
 */
using PhantomBrigade.Data;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_DestroyOnArrival : BTNodeWithoutState {
        [YamlForce]
        [SerializeField] private float distanceThreshold;

        [SerializeField]
        [YamlForce]
        private string destinationVectorKey;

        /// <summary>
        /// Read only by DebugText; float.MaxValue after initialize until the first tick measures a
        /// distance.
        /// </summary>
        private float remainingDistance;

        public BTAction_DestroyOnArrival() { }

        public BTAction_DestroyOnArrival(string destinationVectorKey, float distanceThreshold) {
            this.destinationVectorKey = destinationVectorKey;
            this.distanceThreshold = distanceThreshold;
        }
        public override string DebugText => $"DestroyOnArrival " + destinationVectorKey + " : Threshold " + distanceThreshold.ToString("F1") + " : Remaining " + remainingDistance.ToString("F1");
        protected override void OnInitialize(OverworldEntity self) {
            remainingDistance = float.MaxValue;
        }

        void OnArrival(OverworldEntity self) {
            self.isDestroyed = true;
        }
        protected override BTStatus OnUpdate(OverworldEntity self) {

            // Checked before the component checks, so a destroyed agent succeeds even without a
            // position or blackboard.
            if (self.isDestroyed) { return BTStatus.Success; }

            if (!self.hasAgentDataBlackboard || !self.hasPosition ) {
                return BTStatus.Error;
            }
            if (!self.agentDataBlackboard.vectorData.ContainsKey(destinationVectorKey)) {
                // A missing destination counts as finished rather than as a failure.
                return BTStatus.Success;
            }

            Vector3 currentPosition = self.position.v.Flatten();
            Vector3 destinationPosition = self.agentDataBlackboard.vectorData[destinationVectorKey].Flatten();
            remainingDistance = Vector3.Distance(currentPosition, destinationPosition);
            // Example: with threshold 2.0, a remaining distance of 1.8 destroys the agent this
            // tick, while 2.4 returns Running.
            if (remainingDistance <= distanceThreshold) {
                OnArrival(self);
                return BTStatus.Success;
            }

            return BTStatus.Running;

        }
    }
}
