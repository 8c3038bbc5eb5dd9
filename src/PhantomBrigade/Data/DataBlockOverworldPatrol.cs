/*
 * Serializable patrol settings: tag checks for the spawn location, an escalation level range from
 * 0 to 3, a flat selection weight and weights keyed by level.
 */
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataBlockOverworldPatrol : DataContainer {
		public List<DataBlockOverworldSpawningSubcheckTag> spawnLocationTags = new List<DataBlockOverworldSpawningSubcheckTag>();
		
		/// <summary>
		/// Unlike the other collections here, this has no initializer and is null until assigned.
		/// </summary>
		public Dictionary<string, bool> patrolTags;
		
		public int minEscalationLevel = 0;
		
		public int maxEscalationLevel = 3;
		
		public float selectionWeight = 1f;

		public Dictionary<int, float> selectionWeightPerLevel = new Dictionary<int, float>();
	}
}
