/*
 * Behavior-tree action that computes a point 20 units away from a chaser and writes it to a vector
 * in the data blackboard. The chaser is an entity from the entity blackboard, or else a stored
 * vector. When neither resolves, the point lies 20 units along the agent's facing. GetFleePosition
 * checks the provinces at the agent's position and at candidate points; when the straight path is
 * blocked, it sweeps a rotation angle. The angle is kept under "rotation_direction" in the
 * blackboard float data, so the next tick resumes from it. Once the entity-blackboard check
 * passes, the node succeeds on every tick.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_FleeEntity : BTNodeWithoutState {
        [SerializeField]
        [YamlForce]
        private string entityKey;

        [SerializeField]
        [YamlForce]
        private string fallbackPositionKey;

        [SerializeField]
        [YamlForce]
        private string outputKey;

        public BTAction_FleeEntity() {
        }

        public BTAction_FleeEntity(string entityKey, string fallbackPositionKey, string outputKey) {
            this.entityKey = entityKey;
            this.fallbackPositionKey = fallbackPositionKey;
            this.outputKey = outputKey;
        }

        public override string DebugText =>
                "FleeEntity : " + entityKey + " : " + fallbackPositionKey + " : " + outputKey;

        protected override void OnInitialize(OverworldEntity self) {

        }

        /// <summary>
        /// Returns a position, not a direction; the angle starts from the stored
        /// "rotation_direction" value or 0, and is written back on every return.
        /// </summary>
        Vector3 GetFleePosition(Vector3 chaserPosition, Vector3 selfPosition, Dictionary<string, float> floatData, OverworldEntity self) {
            var dataKey = "rotation_direction";

            Vector3 resultDirection = selfPosition - Utilities.GetDirection(selfPosition, chaserPosition).Flatten() * 20;
            bool hasFoundDirection = false;

            bool isNegative = false;

            var deltaTime =Contexts.sharedInstance.overworld.simulationDeltaTime.f;
            float directionModifier;
            if (floatData.ContainsKey(dataKey)) {
                directionModifier = floatData[dataKey];
            }
            else {
                directionModifier =  0;
            }

            while (!hasFoundDirection) {
                // The sweep gives up once the angle reaches ±180 degrees, resets it to 0 and
                // returns the last candidate it tried.
                if (Mathf.Abs(directionModifier) >= 180) {
                    directionModifier = 0;
                    break;
                }

                Vector3 initialDirection = Utilities.GetDirection(selfPosition, chaserPosition).Flatten();
                resultDirection = selfPosition + (-initialDirection * 20);

                // This test uses the agent's current position, not the candidate. When that
                // province is anything other than "empty", the straight-away point is returned and
                // the stored angle decays toward 0 by a factor of deltaTime * 5.
                var provinceKeyAtEntity = DataHelperProvince.GetProvinceKeyAtEntity(self);
                var isAbleToMove = !string.Equals(provinceKeyAtEntity, "empty");
                if (isAbleToMove) {
                    directionModifier = Mathf.Lerp(directionModifier, 0, deltaTime * 5f);
                    break;
                }

                // Rotation is applied to the flee direction, then offset from the unit's position.
                resultDirection = selfPosition + Quaternion.Euler(0, directionModifier, 0) * (-initialDirection * 20);
                var provinceKeyAtNewEntity = DataHelperProvince.GetProvinceKeyAtPositionExpensive(resultDirection);
                isAbleToMove = !string.Equals(provinceKeyAtNewEntity, "empty");

                // Blocked candidates alternate sides with growing width: from 0 the angle goes 15,
                // -15, 30, -30, 45 and so on, and each angle is tested on the next loop pass.
                if (!isAbleToMove) {
                    if (!isNegative) {
                        directionModifier = Mathf.Abs(directionModifier) + 15f;
                    }
                    else {
                        directionModifier = -directionModifier;
                    }
                    isNegative = !isNegative;
                }
                else {
                    hasFoundDirection = true;
                }

            }

            // Stored even when the sweep gave up, so a reset to 0 also carries over to the next
            // tick.
            if (floatData.ContainsKey(dataKey)) {
                floatData[dataKey] = directionModifier;
            }
            else {
                floatData.Add(dataKey, directionModifier);
            }

            return resultDirection;
        }

        protected override BTStatus OnUpdate(OverworldEntity self) {
            if (!self.hasAgentEntityBlackboard) {
                return BTStatus.Error;
            }

            // Default destination when no chaser position resolves: 20 units along the agent's
            // facing.
            Vector3 fleeDestination = self.position.v + self.rotation.q * Vector3.forward * 20;

            //prefer target entity
            if (self.agentEntityBlackboard.entityData.ContainsKey(entityKey)) {
                // If the key exists but the entity no longer resolves, the fallback vector is
                // skipped and the forward default is kept.
                var entity = IDUtility.GetOverworldEntity(self.agentEntityBlackboard.entityData[entityKey]);
                if (entity != null) {
                    fleeDestination = GetFleePosition(entity.position.v, self.position.v, self.agentDataBlackboard.floatData, self);
                }
            }
            //fall back to a vector key if target entity is missing
            else if (self.agentDataBlackboard.vectorData.ContainsKey(fallbackPositionKey)) {
                fleeDestination = GetFleePosition(self.agentDataBlackboard.vectorData[fallbackPositionKey], self.position.v, self.agentDataBlackboard.floatData, self);
            }

            // Written on every tick, so later nodes read the destination from this tick.
            if (self.agentDataBlackboard.vectorData.ContainsKey(outputKey)) {
                self.agentDataBlackboard.vectorData[outputKey] = fleeDestination;
            }
            else {
                self.agentDataBlackboard.vectorData.Add(outputKey, fleeDestination);
            }
            return BTStatus.Success;
        }
    }
}
