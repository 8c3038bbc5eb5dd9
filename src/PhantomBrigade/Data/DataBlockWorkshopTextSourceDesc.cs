/*
 * Supplies the shared description keys from the workshop project linker as this source's key list,
 * and reports that short text is not preferred.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopTextSourceDesc : DataBlockWorkshopTextSource
	{
		protected override IEnumerable<string> GetSharedKeys()
		{
			return DataMultiLinkerWorkshopProject.textKeysSharedDescriptions;
		}

		protected override bool IsShortTextPreferred()
		{
			return false;
		}
	}
}
