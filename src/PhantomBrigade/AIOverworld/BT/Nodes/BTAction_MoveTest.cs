/*
 * A behaviour-tree leaf with per-run state that succeeds once the entity's position is within one
 * unit of a fixed destination. It only measures the distance and never moves the entity.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    [Serializable]
    public class BTAction_MoveTest : BTNodeWithState<BTState_MoveTest>
    {
        [YamlForce]
        private Vector3 destination;

        public BTAction_MoveTest()
        {
        }

        public BTAction_MoveTest(Vector3 p_destination)
        {
            // The destination is fixed when the node is built, so the same node instance checks
            // against the same point on every run.
            destination = p_destination;
        }

        public override string DebugText
        {
            get { return String.Format("MoveTest({0})", destination); }
        }

        protected override void OnInitialize(OverworldEntity p_myEntity)
        {
            m_currentState.m_waitThreshold = -1.0f;
        }

        /// <summary>
        /// Returns Error without a position component. It returns Success at a distance of 1.0 or
        /// less; an entity 3 units away keeps getting Running until it closes in.
        /// </summary>
        protected override BTStatus OnUpdate(OverworldEntity p_myEntity)
        {
            if (!p_myEntity.hasPosition)
            {
                return BTStatus.Error;
            }

            if (Vector3.Distance(p_myEntity.position.v, destination) <= 1.0f)
            {
                return BTStatus.Success;
            }

            return BTStatus.Running;
        }
    }
}
