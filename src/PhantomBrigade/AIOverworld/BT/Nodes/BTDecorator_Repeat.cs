/*
 * A decorator that ticks one child repeatedly and counts its finished results in per-run state.
 * RepeatForever ends only if the child errors, RepeatTimes stops once the child has finished the
 * configured number of times, and RepeatUntil stops the first time the child finishes with the
 * chosen status. Between those points it reports Running, and the child is reset when the
 * decorator terminates.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    [Serializable]
    public class BTDecorator_Repeat : BTNodeWithState<BTState_Repeat>, IBTNodeParent
    {
        public enum RepeatMode
        {
            RepeatForever,
            RepeatTimes,
            RepeatUntil
        }

        [YamlForce] [SerializeField]
        private RepeatMode m_repeatMode;

        /// <summary>
        /// Only used in RepeatUntil mode. The bool constructor sets it to Success or Failed.
        /// </summary>
        [YamlForce] [SerializeField]
        private BTStatus m_repeatUntilCondition;

        /// <summary>
        /// Only used in RepeatTimes mode. A value of 0 or less meets the count check from the first
        /// tick, so the node just returns the child's status.
        /// </summary>
        [YamlForce] [SerializeField]
        private int m_timesToRun;

        [YamlForce]
        private BTNode m_taskChild;

        public override string DebugText
        {
            get
            {
                switch (m_repeatMode)
                {
                    case RepeatMode.RepeatForever:
                        return "RepeatForever";
                    case RepeatMode.RepeatTimes:
                        return String.Format("RepeatTimes({0})", m_timesToRun);
                    case RepeatMode.RepeatUntil:
                        return String.Format("RepeatUntil({0})", m_repeatUntilCondition);
                    default:
                        // Thrown for a mode value outside the enum, for example one read from bad
                        // serialized data.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Every field keeps its default, which means RepeatForever with no child until one is
        /// added.
        /// </summary>
        public BTDecorator_Repeat()
        {
        }

        public BTDecorator_Repeat(BTNode p_taskChild)
        {
            m_repeatMode = RepeatMode.RepeatForever;
            m_taskChild = p_taskChild;
        }

        public BTDecorator_Repeat(BTNode p_taskChild, int p_timesToRun)
        {
            m_repeatMode = RepeatMode.RepeatTimes;
            m_taskChild = p_taskChild;
            m_timesToRun = p_timesToRun;
        }

        public BTDecorator_Repeat(BTNode p_taskChild, bool p_untilSuccess)
        {
            m_repeatMode = RepeatMode.RepeatUntil;
            m_taskChild = p_taskChild;
            m_repeatUntilCondition = (p_untilSuccess ? BTStatus.Success : BTStatus.Failed);
        }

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

        public BTNode GetChild(int p_index)
        {
            return m_taskChild;
        }

        public void ClearChildren()
        {
            m_taskChild = null;
        }

        protected override void OnInitialize(OverworldEntity p_myEntity)
        {
            m_currentState.m_currentIteration = 0;
        }

        protected override BTStatus OnUpdate(OverworldEntity p_myEntity)
        {
            if (m_taskChild == null)
            {
                return BTStatus.Error;
            }

            BTStatus status = m_taskChild.Tick(p_myEntity);
            if (status == BTStatus.Error)
            {
                return status;
            }

            // Only finished results count as an iteration, so Running ticks leave the counter
            // unchanged.
            if (status == BTStatus.Success || status == BTStatus.Failed)
            {
                ++m_currentState.m_currentIteration;
            }

            // For example, with timesToRun = 3 and a child that finishes with Success on every
            // tick, the first two ticks give Running. The third returns Success, which is the
            // child's last status.
            if (m_repeatMode == RepeatMode.RepeatTimes && m_currentState.m_currentIteration >= m_timesToRun)
            {
                return status;
            }

            // RepeatUntil returns the matching status itself, while a finish with the other status
            // is turned into Running.
            if (m_repeatMode == RepeatMode.RepeatUntil && status == m_repeatUntilCondition)
            {
                return status;
            }

            // This is also the result of every non-error tick in RepeatForever mode.
            return BTStatus.Running;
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
