/*
 * A behaviour-tree composite that ticks every unfinished child on each update and combines their
 * statuses according to a policy. RequireOne succeeds as soon as one child succeeds and fails once
 * every child has failed. RequireAll fails on the first failure and succeeds once every child has
 * succeeded. Children are reset when the composite starts and when it terminates, so between those
 * points a finished child keeps its result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{

    [Serializable]
    public class BTComposite_Parallel : BTNodeWithoutState, IBTNodeParent
    {
        /// <summary>
        /// Defaults to RequireOne, the first enum value, which the params-children constructor
        /// leaves unchanged.
        /// </summary>
        [YamlForce] [SerializeField]
        private Policy m_policy;

        [YamlForce]
        private List<BTNode> m_children = new List<BTNode>();

        public override string DebugText
        {
            get { return String.Format("Parallel({0})", m_policy); }
        }

        public BTComposite_Parallel()
        {
        }

        public BTComposite_Parallel(Policy p_policy)
        {
            m_policy = p_policy;
        }

        public BTComposite_Parallel(params BTNode[] p_childNodes)
        {
            m_children.AddRange(p_childNodes);
        }

        public void AddNode(BTNode p_node)
        {
            m_children.Add(p_node);
        }

        public bool AreNodesPopulated
        {
            get { return false; }
        }

        public int NumChildren
        {
            get { return m_children.Count; }
        }

        public BTNode GetChild(int p_index)
        {
            return m_children[p_index];
        }

        public void ClearChildren()
        {
            m_children.Clear();
        }

        protected override void OnInitialize(OverworldEntity p_myEntity)
        {
            foreach (BTNode child in m_children)
            {
                child.Reset(p_myEntity);
            }
        }

        protected override BTStatus OnUpdate(OverworldEntity p_myEntity)
        {
            int successCount = 0, failCount = 0;

            foreach (BTNode child in m_children)
            {
                // A terminated child is not ticked again, but its last status still counts, so a
                // child that succeeded in an earlier update keeps adding to successCount.
                if (!child.IsTerminated)
                {
                    child.Tick(p_myEntity);
                }

                switch (child.Status)
                {
                    // An error from any child ends the update at once, and later children are not
                    // ticked in that update.
                    case BTStatus.Error:
                        return child.Status;

                    case BTStatus.Success:
                        ++successCount;

                        if (m_policy == Policy.RequireOne)
                        {
                            return BTStatus.Success;
                        }
                        break;

                    case BTStatus.Failed:
                        ++failCount;

                        if (m_policy == Policy.RequireAll)
                        {
                            return BTStatus.Failed;
                        }
                        break;
                }
            }

            // Take three children under RequireAll: if two succeed and one is running, the result
            // is Running. Once the third succeeds, successCount reaches 3 and the composite
            // succeeds. With no children, RequireAll succeeds immediately because 0 >= 0, while
            // RequireOne fails for the same reason.
            if (m_policy == Policy.RequireAll && successCount >= m_children.Count)
            {
                return BTStatus.Success;
            }

            if (m_policy == Policy.RequireOne && failCount >= m_children.Count)
            {
                return BTStatus.Failed;
            }

            return BTStatus.Running;
        }

        /// <summary>
        /// Resetting every child here makes the next run start all of them fresh, not from their
        /// old terminated statuses.
        /// </summary>
        protected override void OnTerminate(OverworldEntity p_myEntity)
        {
            foreach (BTNode child in m_children)
            {
                child.Reset(p_myEntity);
            }
        }

        public enum Policy
        {
            RequireOne,
            RequireAll
        }
    }
}
