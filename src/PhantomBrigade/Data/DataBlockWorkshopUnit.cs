/*
 * Describes a unit by key and tag map, with a hidden tagsUsed flag; quality table and faction
 * branch start as empty strings, not null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopUnit
	{
		[HideInInspector]
		public bool tagsUsed;

		public string key;

		public SortedDictionary<string, bool> tags;

		public string qualityTable = string.Empty;

		public string factionBranch = string.Empty;
	}
}
