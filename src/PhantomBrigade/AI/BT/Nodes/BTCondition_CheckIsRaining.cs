/*
 * Succeeds when the weather's precipitation intensity reaches the simulation's minimum rain
 * threshold.
 */
using System;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckIsRaining: BTNodeWithoutState
	{
		public override string DebugText => $"(CheckIsRaining)";

		public BTCondition_CheckIsRaining()
		{
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var threshold = DataShortcuts.sim.rainMinIntensityThreshold;
			// An intensity exactly at the threshold counts as rain. A NaN intensity fails because
			// the negated comparison is true.
			if (!(WeatherManager.instance.GetPrecipitationIntensity() >= threshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
