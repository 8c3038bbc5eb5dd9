/*
 * Behavior-tree action that, each tick, measures the flattened distance from the agent to an
 * entity stored in its blackboard and, once within distanceThreshold, hands the destination's
 * persistent entity over to the agent's faction and destroys the agent. It returns Running while
 * out of range, Success on arrival or when nothing is stored under the key, Failed when the stored
 * ID resolves to nothing, and Error when the agent lacks a position or entity blackboard.
 */
using PhantomBrigade.Data;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_CaptureTargetOnArrival : BTNodeWithoutState {
        [YamlForce]
        [SerializeField] float distanceThreshold;

        /// <summary>
        /// Read only by DebugText; set to float.MaxValue on initialize, so it shows a huge value
        /// until the first distance is measured.
        /// </summary>
        private float remainingDistance;
        [SerializeField]
        [YamlForce]
        private string destinationEntityKey;


        public BTAction_CaptureTargetOnArrival() { }

        public BTAction_CaptureTargetOnArrival(string destinationEntityKey, string actionKey, float distanceThreshold) {
            this.distanceThreshold = distanceThreshold;
            this.destinationEntityKey = destinationEntityKey;
        }
        public override string DebugText => $"CaptureTargetOnArrival : {destinationEntityKey} : Threshold {distanceThreshold.ToString("F1")} : Remaining {remainingDistance} ";

        protected override void OnInitialize(OverworldEntity self) {
            remainingDistance = float.MaxValue;
        }
        void OnArrival(OverworldEntity self, OverworldEntity destinationEntity) {
            Debug.LogWarning($"Entity Self {self.id.id} : Capturing Entity {destinationEntity.id.id} On Arrival");
            // Both persistent counterparts must resolve; if either is missing nothing changes, yet
            // OnUpdate still returns Success.
            if (PhantomBrigade.Overworld.OverworldUtility.TryGetPersistentEntity(destinationEntity, out var persistentDestinationEntity)
                && PhantomBrigade.Overworld.OverworldUtility.TryGetPersistentEntity(self, out var persistentEntity)) {
                // The destination takes the faction of the agent's persistent entity; then the
                // agent and its persistent entity are both flagged destroyed, so the agent is
                // consumed by the capture.
                persistentDestinationEntity.ReplaceFaction(persistentEntity.faction.s);
                self.isDestroyed = true;
                persistentEntity.isDestroyed = true;
                persistentDestinationEntity.hasCombatUnits = true;


            }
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
            // Example: with distanceThreshold 3, a remaining distance of 2.5 triggers the capture,
            // while 3.1 keeps the node Running for another tick.
            if (remainingDistance <= distanceThreshold) {
                OnArrival(self, destinationEntity);
                return BTStatus.Success;
            }

            return BTStatus.Running;

        }
    }
}
