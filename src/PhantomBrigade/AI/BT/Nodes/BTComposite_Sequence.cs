/*
 * A composite that ticks its children in order and stops at the first one that reports Running,
 * Failed, Error or Blocked, returning that status. If all children succeed, it returns Success.
 * The non-dynamic form resumes from m_lastRunChild, so earlier children are not ticked again. The
 * dynamic form starts from the first child on every update, so an earlier child can take over from
 * a later running one, which is then reset.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTComposite_Sequence : BTNodeWithState<BTState_Sequence>, IBTNodeParent
    {
        [YamlForce]
        private List<BTNode> m_children = new List<BTNode>();

        [YamlForce]
        private bool m_dynamic;
        public override string DebugText { get { return m_dynamic ? "SequenceDynamic" : "Sequence"; } }

        public BTComposite_Sequence() { }
        /// <summary>
        /// With only a child list, p_dynamic is false; the parameterless constructor gives an
        /// empty, non-dynamic sequence.
        /// </summary>
        public BTComposite_Sequence(bool p_dynamic = false, params BTNode[] p_childNodes)
        {
            m_children.AddRange(p_childNodes);
            m_dynamic = p_dynamic;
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
            // Each run starts again at the first child.
            m_currentState.m_lastRunChild = 0;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {            
            // Example, non-dynamic, with children A, B and C: A succeeds and B returns Running, so
            // m_lastRunChild becomes 1. The next update starts at B and does not tick A again.
            for (int i = m_dynamic ? 0 : m_currentState.m_lastRunChild; i < m_children.Count; ++i)
            {
                BTStatus result = m_children[i].Tick(p_myEntity);
                switch (result)
                {
                    // if child node has error, that error cascades up
                    case BTStatus.Error:
                        return result;

                    // if child node is blocked, that blocked is returned up the chain
                    case BTStatus.Blocked:
                        return result;

                    // if child node is running, return running
                    // else if current node is running, reset other children nodes
                    case BTStatus.Running:                                                
                        // Example, dynamic: C at index 2 was running and A now returns Running, so
                        // C is reset and the index becomes 0. Only the previously running child is
                        // reset.
                        if (m_dynamic && i < m_currentState.m_lastRunChild)
                        {
                            m_children[m_currentState.m_lastRunChild].Reset(p_myEntity);
                        }
                        m_currentState.m_lastRunChild = i;
                        return BTStatus.Running;
                        
                    // if child fails, abort sequence and return failed
                    case BTStatus.Failed:                        
                        if (m_dynamic && i < m_currentState.m_lastRunChild)
                        {
                            // Example, dynamic: A at index 0 fails while C at index 2 had been
                            // running, so B and C are reset.
                            for (int j = i + 1; j <= m_currentState.m_lastRunChild; ++j)
                            {
                                m_children[j].Reset(p_myEntity);
                            }
                        }
                        return BTStatus.Failed;

                    // Success falls through to the next child. An empty list therefore returns
                    // Success.
                    default:
                        break;
                }
            }

            // if we get through all children with success, sequence is a success
            return BTStatus.Success;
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
