/*
 * A composite that ticks every unfinished child on each update, in list order, and combines their
 * statuses by policy. Under RequireOne it succeeds as soon as a child reports Success and fails
 * only when all children failed. Under RequireAll it fails on the first Failed child and succeeds
 * only when all succeeded. An Error or Blocked child is returned at once, and the children after
 * it are not ticked on that update. All children are reset when the node starts and when it
 * terminates.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTComposite_Parallel : BTNodeWithoutState, IBTNodeParent
    {
        public enum Policy
        {
            RequireOne,
            RequireAll
        }

        [YamlForce]
        private List<BTNode> m_children = new List<BTNode>();

        [YamlForce]
        private Policy m_policy;

        public override string DebugText
        {
            get
            {
                return string.Format("Parallel({0})", m_policy);
            }
        }

        public BTComposite_Parallel() { }
        public BTComposite_Parallel(Policy p_policy)
        {
            m_policy = p_policy;
        }

        /// <summary>
        /// This constructor leaves the policy at its default, RequireOne.
        /// </summary>
        public BTComposite_Parallel(params BTNode[] p_childNodes)
        {
            m_children.AddRange(p_childNodes);
        }

        public void AddNode(BTNode p_node)
        {
            m_children.Add(p_node);
        }

        public bool AreNodesPopulated { get { return false; } }

        public int NumChildren
        {
            get { return m_children.Count; }
        }

        public BTNode GetChild(int p_index)
        {
            return m_children[p_index];
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            foreach (BTNode node in m_children)
            {
                // Clears the children's results so a new run starts them fresh.
                node.Reset(p_myEntity);
            }
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {           
            int successCount = 0;
            int failCount = 0;

            foreach (var child in m_children)
            {
                // tick child if not already terminated
                if (!child.IsTerminated)
                {
                    child.Tick(p_myEntity);
                }

                switch (child.Status)
                {                    
                    // always return error if child node is error
                    case BTStatus.Error:
                        return child.Status;

                    // always return blocked if child node is blocked
                    case BTStatus.Blocked:
                        return child.Status;

                    // count successes
                    case BTStatus.Success:
                        successCount++;
                        if (m_policy == Policy.RequireOne)
                        {
                            // Example: under RequireOne with children [Running, Success, Running],
                            // this returns at the second child, and the third is not ticked.
                            return BTStatus.Success;
                        }
                        break;

                    // count fails
                    case BTStatus.Failed:
                        failCount++;
                        if (m_policy == Policy.RequireAll)
                        {
                            return BTStatus.Failed;
                        }
                        break;

                    default:
                        break;
                }
            }

            // Example: RequireAll with three children needs three successes. With no children the
            // counts are 0 >= 0, so RequireAll succeeds and RequireOne fails.
            if (m_policy == Policy.RequireAll && successCount >= m_children.Count)
            {
                return BTStatus.Success;
            }
            else if (m_policy == Policy.RequireOne && failCount >= m_children.Count)
            {
                return BTStatus.Failed;
            }

            // Reached while some children are still running and the policy is not yet decided.
            return BTStatus.Running;            
        }

        protected override void OnTerminate(AIEntity p_myEntity)
        {
            foreach (var child in m_children)
            {
                child.Reset(p_myEntity);
            }
        }
    }
}
