/*
 * Behavior-tree action that summons a patrol at the position of an entity stored in the entity
 * blackboard, or at a stored vector when no entity is stored under the key. It finishes in a
 * single tick with Success, Failed or Error.
 */
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_CallForHelp : BTNodeWithoutState {
        [SerializeField]
        [YamlForce]
        private string entityKey;

        [SerializeField]
        [YamlForce]
        private string fallbackPositionKey;

        public BTAction_CallForHelp() {
        }

        public BTAction_CallForHelp(string entityKey, string fallbackPositionKey) {
            this.entityKey = entityKey;
            this.fallbackPositionKey = fallbackPositionKey;
        }

        public override string DebugText => "CallForHelp : " + entityKey + " : " + fallbackPositionKey;

        protected override BTStatus OnUpdate(OverworldEntity self) {
            if (!self.hasAgentEntityBlackboard) {
                return BTStatus.Error;
            }
            // The fallback vector is tried only when the entity key is absent; if the key exists
            // but the ID no longer resolves to an entity, the fallback is skipped and the node
            // fails.
            if (self.agentEntityBlackboard.entityData.ContainsKey(entityKey)) {
                var entity = IDUtility.GetOverworldEntity(self.agentEntityBlackboard.entityData[entityKey]);
                if (entity != null) {
                    OverworldUtility.SummonPatrol(entity.position.v);
                    return BTStatus.Success;
                }
            }
            else if( self.agentDataBlackboard.vectorData.ContainsKey(fallbackPositionKey )) {
                OverworldUtility.SummonPatrol(self.agentDataBlackboard.vectorData[fallbackPositionKey]);
                return BTStatus.Success;
            }

                // Reached when the stored entity is gone or neither key is present.
                return BTStatus.Failed;
        }
    }
}
