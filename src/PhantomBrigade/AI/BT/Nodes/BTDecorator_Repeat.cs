/*
 * Re-ticks one child until an exit rule for the mode is met. RepeatForever ends only on Error or
 * Blocked. RepeatTimes ends after m_timesToRun finished child runs. RepeatUntil ends when the
 * child returns m_repeatUntilCondition. A per-run iteration count kept in m_currentState drives
 * RepeatTimes.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTDecorator_Repeat: BTNodeWithState<BTState_Repeat>, IBTNodeParent
	{
		public enum RepeatMode
		{
			RepeatForever,
			RepeatTimes,
			RepeatUntil,
		}

		[YamlForce]
		private RepeatMode m_repeatMode;
		[YamlForce]
		private BTStatus m_repeatUntilCondition;
		[YamlForce]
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
						return $"RepeatTimes({m_timesToRun})";

					case RepeatMode.RepeatUntil:
						return $"RepeatUntil({m_repeatUntilCondition})";
					default:
						// An enum value outside the three declared modes makes the debug text
						// throw.
						throw new ArgumentOutOfRangeException();
				}
			}
		}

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
			m_repeatUntilCondition = p_untilSuccess ? BTStatus.Success : BTStatus.Failed;
		}

		public void AddNode(BTNode p_node)
		{
			m_taskChild = p_node;
		}

		public bool AreNodesPopulated => m_taskChild != null;
		public int NumChildren => m_taskChild != null ? 1 : 0;

		public BTNode GetChild(int p_index)
		{
			return m_taskChild;
		}

		protected override void OnInitialize(AIEntity p_myEntity)
		{
			// The count restarts at zero each time the node initializes, so a new run repeats the
			// full number of times.
			m_currentState.m_currentIteration = 0;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (m_taskChild == null)
				return BTStatus.Error;

			var status = m_taskChild.Tick(p_myEntity);
			// Error and Blocked end the loop at once, in every mode.
			if (status == BTStatus.Error || status == BTStatus.Blocked)
				return status;

			// Only finished child runs count. A Running child does not advance the count.
			if (status == BTStatus.Success || status == BTStatus.Failed)
				m_currentState.m_currentIteration++;

			// For example, with m_timesToRun 3, the first two finished runs return Running and the
			// third returns the child's own status. With m_timesToRun 0 or less, the check is
			// already met before any run finishes.
			if (m_repeatMode == RepeatMode.RepeatTimes && m_currentState.m_currentIteration >= m_timesToRun)
				return status;

			// A finished status that is not the wanted one keeps the loop running. With
			// untilSuccess true, each Failed result is retried.
			if (m_repeatMode == RepeatMode.RepeatUntil && status == m_repeatUntilCondition)
				return status;

			return BTStatus.Running;
		}

		protected override void OnTerminate(AIEntity p_myEntity)
		{
			m_taskChild?.Reset(p_myEntity);
		}
	}
}
