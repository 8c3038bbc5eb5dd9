/*
 * Four permission flags for a neighboring province, each defaulting to true.
 */
using System;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataBlockOverworldProvinceNeighbor {
		public bool allowActorSearch = true;
		public bool allowConvoys = true;
		public bool allowCounterAttacks = true;
		public bool allowWar = true;
	}
}
