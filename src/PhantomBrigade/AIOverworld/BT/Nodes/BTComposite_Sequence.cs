/*
 * A behaviour-tree sequence that ticks children in order, fails with the first child that fails,
 * and succeeds only after every child from the start index succeeds. Its state records the index
 * of the last running child. A plain sequence resumes at that child on the next update. A dynamic
 * sequence re-checks from the first child on every update and resets the later children it leaves
 * behind when an earlier one runs or fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{

    [Serializable]
    public class BTComposite_Sequence : BTNodeWithState<BTState_Sequence>, IBTNodeParent
    {
        [YamlForce] [SerializeField]
        private bool m_dynamic;

        [YamlForce]
        private List<BTNode> m_children = new List<BTNode>();

        public override string DebugText
        {
            get { return (m_dynamic ? "SequenceDynamic" : "Sequence"); }
        }

        public BTComposite_Sequence()
        {
        }

        public BTComposite_Sequence(bool p_dynamic = false, params BTNode[] p_childNodes)
        {
            m_children.AddRange(p_childNodes);

            m_dynamic = p_dynamic;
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
            m_currentState.m_lastRunChild = 0;
        }

        protected override BTStatus OnUpdate(OverworldEntity p_myEntity)
        {
            // A non-dynamic sequence resumes at lastRunChild and skips the children before it,
            // which succeeded in earlier updates of this run.
            int startChildIndex = m_dynamic ? 0 : m_currentState.m_lastRunChild;

            for (int i = startChildIndex; i < m_children.Count; i++)
            {
                BTStatus status = m_children[i].Tick(p_myEntity);

                // A Success status has no case, so it falls through the switch and the next child
                // is ticked within the same update.
                switch (status)
                {
                    case BTStatus.Error:
                        return status;
                    case BTStatus.Running:
                        // In dynamic mode, when an earlier child is now running, the previously
                        // running child is reset first. For example, with last = 3 and child 1
                        // running, child 3 is reset and lastRunChild becomes 1.
                        if (m_dynamic && i < m_currentState.m_lastRunChild)
                        {
                            m_children[m_currentState.m_lastRunChild].Reset(p_myEntity);
                        }

                        m_currentState.m_lastRunChild = i;
                        return BTStatus.Running;
                    case BTStatus.Failed:
                        // When a dynamic sequence fails at an index below the last running one,
                        // children i+1 through lastRunChild are reset. For example, i = 1 and last
                        // = 3 resets children 2 and 3.
                        if (m_dynamic && i < m_currentState.m_lastRunChild)
                        {
                            for (int j = i + 1; j <= m_currentState.m_lastRunChild; j++)
                            {
                                m_children[j].Reset(p_myEntity);
                            }
                        }

                        return status;
                }
            }

            // Reached once every child from the start index has succeeded. With no children the
            // sequence succeeds immediately.
            return BTStatus.Success;
        }

        protected override void OnTerminate(OverworldEntity p_myEntity)
        {
            foreach (BTNode child in m_children)
            {
                child.Reset(p_myEntity);
            }
        }
    }
}
