/*
 * Runs one child and replaces its final result with a fixed status. Success and Failed from the
 * child both become m_overrideStatus. Error and Blocked pass through unchanged.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTDecorator_Override: BTNodeWithoutState, IBTNodeParent
	{
		[YamlForce]
		private BTNode m_taskChild;
		/// <summary>
		/// Defaults to Success, so a node built with the parameterless constructor forces success.
		/// </summary>
		[YamlForce]
		private BTStatus m_overrideStatus = BTStatus.Success;

		public override string DebugText => $"Override({m_overrideStatus})";

		public BTDecorator_Override()
		{
		}

		public BTDecorator_Override(BTNode p_taskChild, bool p_overrideSuccess)
		{
			m_taskChild = p_taskChild;
			m_overrideStatus = p_overrideSuccess ? BTStatus.Success : BTStatus.Failed;
		}

		public void AddNode(BTNode p_node)
		{
			// Only one child is kept, so a second call replaces the first.
			m_taskChild = p_node;
		}

		public bool AreNodesPopulated => m_taskChild != null;
		public int NumChildren => m_taskChild != null ? 1 : 0;

		public BTNode GetChild(int p_index)
		{
			// The index is ignored because there is at most one child.
			return m_taskChild;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (m_taskChild == null)
				return BTStatus.Error;

			var status = m_taskChild.Tick(p_myEntity);
			if (status == BTStatus.Error || status == BTStatus.Blocked)
				return status;
			if (status == BTStatus.Success || status == BTStatus.Failed)
				return m_overrideStatus;
			// Any other child status, such as Running, keeps this node running.
			return BTStatus.Running;
		}

		protected override void OnTerminate(AIEntity p_myEntity)
		{
			// The child is reset when this node terminates, so its next run starts fresh.
			m_taskChild?.Reset(p_myEntity);
		}
	}
}
