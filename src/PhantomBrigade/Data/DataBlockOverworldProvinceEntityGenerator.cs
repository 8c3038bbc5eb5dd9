/*
 * Per-profile entity generation settings: a spawn group, a count range that defaults to exactly
 * one, and a random-count flag.
 */
using System;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataBlockOverworldProvinceEntityGenerator {
		public string profile;
		public bool countRandom;
		public string spawnGroup = OverworldSpawnGroup.general;
		public int countMin = 1;
		public int countMax = 1;
	}
}
