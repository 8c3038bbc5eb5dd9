/*
 * Computes a destination and stores it in the entity's vector blackboard under outputKey. The
 * first choice is the position of the entity whose id sits under entityKey. The next is a stored
 * vector under fallbackPositionKey, and the last is a point 20 units straight ahead. If the
 * tracked entity stands in a province whose owning faction counts as friendly, two messages are
 * also queued to this entity's state machine. The node returns Error only when the entity
 * blackboard is missing, and Success otherwise.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    /// <summary>
    /// A BT node which writes the position of an entity to the blackboard vector under the output key.
    /// The entity id is fetched from the blackboard with the key specified in the constructor.
    /// </summary>
    [Serializable]
    public class BTAction_MoveToEntity : BTNodeWithoutState
    {
        [YamlForce] [SerializeField]
        private string entityKey;

        [YamlForce] [SerializeField]
        private string fallbackPositionKey;

        [YamlForce] [SerializeField]
        private string outputKey;
        
        public override string DebugText
        {
            get { return "MoveToEntity : " + entityKey + " : " + fallbackPositionKey + " : " + outputKey; }
        }

        public BTAction_MoveToEntity()
        {
        }

        public BTAction_MoveToEntity(string entityKey, string fallbackPositionKey, string outputKey)
        {
            this.entityKey = entityKey;
            this.fallbackPositionKey = fallbackPositionKey;
            this.outputKey = outputKey;
        }

        protected override void OnInitialize(OverworldEntity self)
        {
            // no-op
        }

        /// <summary>
        /// Hands back the first argument as is, so the destination equals the tracked point;
        /// selfPosition does not change the result.
        /// </summary>
        private Vector3 GetClosingPosition(Vector3 chaserPosition, Vector3 selfPosition) {
            return chaserPosition;
        }    
        
        protected override BTStatus OnUpdate(OverworldEntity self)
        {
            if (!self.hasAgentEntityBlackboard)
            {
                return BTStatus.Error;
            }

            // if nothing is wrong set a position
            Vector3 destination = self.position.v + self.rotation.q * Vector3.forward * 20.0f;

            // The entity key takes priority. The fallback vector is used only when that key is
            // absent, not when it holds an id that resolves to no entity, which leaves the forward
            // default.
            if (self.agentEntityBlackboard.entityData.ContainsKey(entityKey))
            {
                var entity = IDUtility.GetOverworldEntity(self.agentEntityBlackboard.entityData[entityKey]);
                if (entity != null)
                {
                    // For a friendly province, player_lost and then timer_done are queued, but
                    // only if a state machine is present. The destination is still set to the
                    // tracked entity's position afterwards.
                    if (entity.hasProvinceCurrent
                        && CombatUIUtility.IsFactionFriendly(IDUtility.GetPersistentEntity(entity.provinceCurrent.persistentID).faction.s))
                    {
                        if (self.hasAgentStateMachine)
                        {
                            OverworldFSMUtil.QueueMessage(self, "player_lost", false);
                            OverworldFSMUtil.QueueMessage(self, "timer_done", false);
                        }
                    }

                    destination = GetClosingPosition(entity.position.v, self.position.v);
                }
            }
            else if (self.agentDataBlackboard.vectorData.ContainsKey(fallbackPositionKey))
            {
                destination = GetClosingPosition(self.agentDataBlackboard.vectorData[fallbackPositionKey], self.position.v);
            }

            // Overwrites an existing entry or adds a new one, so repeated ticks keep a single
            // value per key. The data blackboard is used here without a presence check.
            if (self.agentDataBlackboard.vectorData.ContainsKey(outputKey))
            {
                self.agentDataBlackboard.vectorData[outputKey] = destination;
            }
            else
            {
                self.agentDataBlackboard.vectorData.Add(outputKey, destination);
            }

            return BTStatus.Success;
        }
    }
}
