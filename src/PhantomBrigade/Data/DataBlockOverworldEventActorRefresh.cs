/*
 * Holds three flags for world, unit and pilot refreshes, each true by default.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockOverworldEventActorRefresh
	{
		public bool refreshWorld = true;

		public bool refreshUnits = true;

		public bool refreshPilots = true;
	}
}
