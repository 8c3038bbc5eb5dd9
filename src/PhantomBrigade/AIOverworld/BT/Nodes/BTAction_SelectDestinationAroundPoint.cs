/*
 * Picks a random walkable point around an origin and stores it in the entity's vector blackboard.
 * An offset with a random heading and a random length between the overworld AI search min and max
 * radii is added to the origin vector. The result is then snapped to the nearest walkable node of
 * the active A* graph. If no node is found the node reports Running, and the next tick tries a
 * fresh random point.
 */
using System;
using PhantomBrigade.Data;
using Pathfinding;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    /// <summary>
    /// Selects a valid destination within a ring around the specified origin .
    /// </summary>
    [Serializable]
    public class BTAction_SelectDestinationAroundPoint : BTNodeWithoutState
    {
        [YamlForce] [SerializeField] private string targetPositionKey;
        
        [YamlForce] [SerializeField] private string originKey;

        public override string DebugText =>
            "SelectDestinationAroundPoint : " + targetPositionKey + " : " + originKey + " ";

        public BTAction_SelectDestinationAroundPoint()
        {
        }

        public BTAction_SelectDestinationAroundPoint(string originKey, string targetPositionKey)
        {
            this.targetPositionKey = targetPositionKey;
            this.originKey = originKey;
        }

        protected override void OnInitialize(OverworldEntity self)
        {
            // no-op
        }

        protected override BTStatus OnUpdate(OverworldEntity self)
        {
            if (!self.hasAgentDataBlackboard)
            {
                return BTStatus.Error;
            }

            // Rotating forward about the up axis keeps the offset horizontal. For example, angle
            // 90 with length 50 gives roughly (50,0,0).
            Vector3 offset = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward
                             * UnityEngine.Random.Range(DataShortcuts.overworld.aiSearchMinRadius, DataShortcuts.overworld.aiSearchMaxRadius);
            
            // A missing origin is seeded with the entity's current position and kept. Later runs
            // therefore sample around that first point, not around wherever the entity has since
            // moved.
            if (!self.agentDataBlackboard.vectorData.ContainsKey(originKey))
            {
                self.agentDataBlackboard.vectorData.Add(originKey, self.position.v);
            }

            offset += self.agentDataBlackboard.vectorData[originKey];

            // The constraint limits the search to walkable nodes, so the stored point can be used
            // as a path destination.
            NNInfo nearestNodeInfo = AstarPath.active.GetNearest(offset, new NNConstraint
            {
                walkable = true,
                constrainWalkability = true
            });

            if (nearestNodeInfo.node == null)
            {
                return BTStatus.Running;
            }

            // The stored point is the closest point on the found node, not the raw random sample,
            // which may lie off the graph.
            offset = nearestNodeInfo.position;

            // Adds the target key or overwrites it, so each successful run replaces the previous
            // choice.
            if (!self.agentDataBlackboard.vectorData.ContainsKey(targetPositionKey))
            {
                self.agentDataBlackboard.vectorData.Add(targetPositionKey, offset);
            }
            else
            {
                self.agentDataBlackboard.vectorData[targetPositionKey] = offset;
            }

            return BTStatus.Success;
        }
    }
}
