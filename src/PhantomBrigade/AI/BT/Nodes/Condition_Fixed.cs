/*
 * Returns a constant result set at construction: Success when m_result is true, otherwise Failed.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class Condition_Fixed: BTNodeWithoutState
	{
		[YamlForce]
		private bool m_result;

		public override string DebugText => $"CheckFixed({m_result})";

		public Condition_Fixed()
		{
		}

		public Condition_Fixed(bool p_result)
		{
			m_result = p_result;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			if (!m_result)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
