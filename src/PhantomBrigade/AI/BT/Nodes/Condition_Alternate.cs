/*
 * Returns Success and Failed by turns on each update, starting from m_result. The flip lives in an
 * instance field, not in m_currentState.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class Condition_Alternate : BTNodeWithoutState
    {
        [YamlForce]
        private bool m_result;

        public override string DebugText { get { return "Alternate()"; } }

        public Condition_Alternate() { }
        public Condition_Alternate(bool p_result)
        {
            m_result = p_result;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            BTStatus result = m_result ? BTStatus.Success : BTStatus.Failed;
            m_result = !m_result;
            return result;
        }
    }
}
