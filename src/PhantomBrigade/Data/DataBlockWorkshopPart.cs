/*
 * Describes a part by key and tag map, with a count kept at one or more in the inspector.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopPart
	{
		public string key;

		public SortedDictionary<string, bool> tags;

		[Min(1f)]
		public int count = 1;
	}
}
