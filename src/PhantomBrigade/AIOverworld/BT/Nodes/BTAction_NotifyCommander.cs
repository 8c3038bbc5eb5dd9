/*
 * A behaviour-tree leaf that sends intel through CommanderUtil, passing the configured
 * notification key, this entity's position, the entity itself and an optional target entity. It
 * returns Success as soon as the send call returns.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    /// <summary>
    /// Sends a commander notification with the given key.
    /// </summary>
    [Serializable]
    public class BTAction_NotifyCommander : BTNodeWithoutState
    {
        [YamlForce] [SerializeField]
        private string notificationKey;

        public override string DebugText
        {
            get { return "NotifyCommander : " + notificationKey; }
        }

        public BTAction_NotifyCommander()
        {
        }

        public BTAction_NotifyCommander(string notificationKey)
        {
            this.notificationKey = notificationKey;
        }

        protected override void OnInitialize(OverworldEntity self)
        {
        }

        protected override BTStatus OnUpdate(OverworldEntity self)
        {
            OverworldEntity targetEntity = null;

            // The target is looked up under the fixed blackboard key target_entity, and null is
            // passed when that key is absent. The entity blackboard and position components are
            // used without checks, so both must exist.
            if (self.agentEntityBlackboard.entityData.TryGetValue("target_entity", out var targetEntityID))
            {
                targetEntity = IDUtility.GetOverworldEntity(targetEntityID);
            }
            
            Overworld.Systems.CommanderUtil.SendIntel(notificationKey, self.position.v, self, targetEntity);

            return BTStatus.Success;
        }
    }
}
