/*
 * Behavior-tree action that, each tick, measures the flattened distance from the agent to an
 * entity stored in its entity blackboard. Once within distanceThreshold, it instantiates the
 * overworld action named actionKey on the agent, with that entity as the target. It returns
 * Running while out of range, Success on arrival or when the key is absent, Failed when the stored
 * ID resolves to nothing, and Error without a position or entity blackboard.
 */
using PhantomBrigade.Data;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_InstantiateActionOnArrival : BTNodeWithoutState {
        [YamlForce]
        [SerializeField] float distanceThreshold;

        /// <summary>
        /// Read only by DebugText; float.MaxValue after initialize until a distance is measured.
        /// </summary>
        private float remainingDistance;
        [SerializeField]
        [YamlForce]
        private string destinationEntityKey;
        [SerializeField]
        [YamlForce]
        private string actionKey;

        public BTAction_InstantiateActionOnArrival() { }

        public BTAction_InstantiateActionOnArrival(string destinationEntityKey, string actionKey, float distanceThreshold) {
            this.distanceThreshold = distanceThreshold;
            this.destinationEntityKey = destinationEntityKey;
            this.actionKey = actionKey;
        }
        public override string DebugText => $"InstantiateActionOnArrival : {actionKey} : {destinationEntityKey} : Threshold {distanceThreshold.ToString("F1")} : Remaining {remainingDistance} ";

        protected override void OnInitialize(OverworldEntity self) {
            remainingDistance = float.MaxValue;
        }
        void OnArrival(OverworldEntity self, OverworldEntity destinationEntity) {
            Debug.LogWarning($"Entity Self {self.id.id} : On Arrival to Entity {destinationEntity.id.id} : {actionKey}");
            // Runs once per arrival, since OnUpdate returns Success on the same tick.
            OverworldActionUtility.InstantiateOverworldAction(self, actionKey, destinationEntity);
        }
        protected override BTStatus OnUpdate(OverworldEntity self) {

            if (!self.hasPosition || !self.hasAgentEntityBlackboard ) {
                return BTStatus.Error;
            }
            if (!self.agentEntityBlackboard.entityData.ContainsKey(destinationEntityKey)) {
                return BTStatus.Success;
            }

            Vector3 currentPosition = self.position.v.Flatten();
            var destinationEntity = IDUtility.GetOverworldEntity(self.agentEntityBlackboard.entityData[destinationEntityKey]);
            if (destinationEntity == null) {
                return BTStatus.Failed;
            }
            Vector3 destinationPosition = destinationEntity.position.v.Flatten();
            remainingDistance = Vector3.Distance(currentPosition, destinationPosition);
            // Example: with threshold 4, a remaining distance of 3.9 instantiates the action now,
            // while 4.2 keeps the node Running.
            if (remainingDistance <= distanceThreshold) {
                OnArrival(self, destinationEntity);
                return BTStatus.Success;
            }

            return BTStatus.Running;

        }
    }
}
