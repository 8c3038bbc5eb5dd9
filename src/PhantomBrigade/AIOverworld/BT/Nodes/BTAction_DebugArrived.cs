/*
 * A behaviour-tree leaf that checks whether an overworld entity has come within one unit of its
 * destination position, and logs when it has.
 */
using UnityEngine;
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{

    [Serializable]
    public class BTAction_DebugArrived : BTNodeWithoutState
    {
        public BTAction_DebugArrived()
        {
        }

        public override string DebugText
        {
            get { return "DebugArrived()"; }
        }

        protected override void OnInitialize(OverworldEntity p_myEntity)
        {
        }

        /// <summary>
        /// Returns Error when either position component is missing. Once the straight-line distance
        /// is at most 1.0 it logs and returns Success; for example, position (0,0,0) and
        /// destination (1,0,0) succeed. Otherwise it returns Running, so the tree ticks it again.
        /// </summary>
        protected override BTStatus OnUpdate(OverworldEntity p_myEntity)
        {
            if (!p_myEntity.hasPosition || !p_myEntity.hasDestinationPosition)
            {
                return BTStatus.Error;
            }

            Vector3 pos = p_myEntity.position.v;
            Vector3 dest = p_myEntity.destinationPosition.v;

            if (Vector3.Distance(pos, dest) <= 1.0f)
            {
                Debug.Log("Success");

                return BTStatus.Success;
            }

            return BTStatus.Running;
        }
    }

}
