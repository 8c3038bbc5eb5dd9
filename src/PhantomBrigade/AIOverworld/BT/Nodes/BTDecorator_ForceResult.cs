/*
 * A decorator that runs a single child and replaces that child's finished result with a fixed one:
 * Success when m_overrideResultSuccess is true, Failed otherwise. Error and Running pass through
 * unchanged, and the child is reset when the decorator terminates.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    [Serializable]
    public class BTDecorator_ForceResult : BTNodeWithoutState, IBTNodeParent
    {
        [YamlForce] [SerializeField]
        private bool m_overrideResultSuccess;

        [YamlForce]
        private BTNode m_taskChild;

        public override string DebugText
        {
            get { return String.Format("ForceResult({0})", m_overrideResultSuccess); }
        }

        public BTDecorator_ForceResult()
        {
        }

        public BTDecorator_ForceResult(bool p_success)
        {
            m_overrideResultSuccess = p_success;
        }

        /// <summary>
        /// Holds at most one child, so adding another replaces the previous one.
        /// </summary>
        public void AddNode(BTNode p_node)
        {
            m_taskChild = p_node;
        }

        public bool AreNodesPopulated
        {
            get { return m_taskChild != null; }
        }

        public int NumChildren
        {
            get { return (m_taskChild == null ? 0 : 1); }
        }

        /// <summary>
        /// Ignores the index and returns the single child, which may be null.
        /// </summary>
        public BTNode GetChild(int p_index)
        {
            return m_taskChild;
        }

        public void ClearChildren()
        {
            m_taskChild = null;
        }

        protected override BTStatus OnUpdate(OverworldEntity p_myEntity)
        {
            // A missing child is reported as an error, not as a forced result.
            if (m_taskChild == null)
            {
                return BTStatus.Error;
            }

            BTStatus status = m_taskChild.Tick(p_myEntity);
            if (status == BTStatus.Error)
            {
                return status;
            }

            // For example, with the override set to false, a child that succeeds makes this node
            // report Failed.
            if (status == BTStatus.Success || status == BTStatus.Failed)
            {
                return m_overrideResultSuccess ? BTStatus.Success : BTStatus.Failed;
            }

            return status;
        }

        protected override void OnTerminate(OverworldEntity p_myEntity)
        {
            if (m_taskChild != null)
            {
                m_taskChild.Reset(p_myEntity);
            }
        }
    }
    
}
