/*
 * Pairs a resource key, defaulting to supplies, with an amount the inspector keeps at zero or
 * above.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockResourceCost
	{
		[Min(0f)]
		public int amount;

		public string key = "supplies";
	}
}
