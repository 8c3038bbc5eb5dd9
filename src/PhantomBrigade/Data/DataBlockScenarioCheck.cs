/*
 * Scenario condition on turn, enemy count and friendly count. The used property is true when at
 * least one of the three subchecks is set.
 */
using YamlDotNet.Serialization;
using PhantomBrigade.Data;
using System;

namespace PhantomBrigade.Data
{
	[Serializable]
	public class DataBlockScenarioCheck
	{
		public DataBlockOverworldEventSubcheckInt turn;
		public DataBlockOverworldEventSubcheckInt countEnemy;
		public DataBlockOverworldEventSubcheckInt countFriendly;

		public bool used
		{
			get
			{
				return (turn != null || countEnemy != null || countFriendly != null);
			}
		}
	}
}
