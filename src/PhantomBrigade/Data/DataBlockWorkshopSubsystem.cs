/*
 * Describes a subsystem by key and tag map, with an inspector-hidden tagsUsed flag and a count of
 * at least one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopSubsystem
	{
		[HideInInspector]
		public bool tagsUsed;

		public string key;

		public SortedDictionary<string, bool> tags;

		[Min(1f)]
		public int count = 1;
	}
}
