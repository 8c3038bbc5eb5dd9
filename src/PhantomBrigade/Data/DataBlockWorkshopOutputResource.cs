/*
 * Pairs a resource key, defaulting to supplies, with an amount the inspector keeps nonnegative.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopOutputResource
	{
		[Min(0f)]
		public int amount;

		public string key = "supplies";
	}
}
