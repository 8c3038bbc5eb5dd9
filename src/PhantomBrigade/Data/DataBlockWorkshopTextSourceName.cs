/*
 * Supplies the shared header keys from the workshop project linker as this text source's key list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopTextSourceName : DataBlockWorkshopTextSource
	{
		protected override IEnumerable<string> GetSharedKeys()
		{
			return DataMultiLinkerWorkshopProject.textKeysSharedHeaders;
		}
	}
}
