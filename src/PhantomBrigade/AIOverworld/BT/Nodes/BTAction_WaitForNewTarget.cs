/*
 * A behaviour-tree leaf that waits until the entity id stored under a blackboard key differs from
 * the id seen when the node started. OnInitialize records the current value, and each update
 * compares the key against that record.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    [Serializable]
    public class BTAction_WaitForNewTarget : BTNodeWithoutState
    {
        [YamlForce]
        [SerializeField]        
        private string entityBlackboardKey;

        /// <summary>
        /// Starts as the invalid id and is only overwritten when the key exists at initialization.
        /// If the key is absent at that moment, the value kept from an earlier run stays in place.
        /// </summary>
        private int oldValue = IDUtility.invalidID;

        public BTAction_WaitForNewTarget()
        {
        }
        
        public BTAction_WaitForNewTarget(string entityBlackboardKey)
        {
            this.entityBlackboardKey = entityBlackboardKey;
        }

        protected override void OnInitialize(OverworldEntity self)
        {
            if (self.agentEntityBlackboard.entityData.TryGetValue(entityBlackboardKey, out var value))
            {
                oldValue = value;
            }
            base.OnInitialize(self);
        }

        protected override BTStatus OnUpdate(OverworldEntity self)
        {
            // Returns Success once the stored id differs from the recorded one and Running while
            // it is the same. It returns Failed whenever the key is absent.
            if (self.agentEntityBlackboard.entityData.TryGetValue(entityBlackboardKey, out var value))
            {
                if (value != oldValue)
                {
                    return BTStatus.Success;
                }
                else
                {
                    return BTStatus.Running;
                }
            }

            return BTStatus.Failed;
        }
    }
}
