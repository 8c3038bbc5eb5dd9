/*
 * Holds a single variant key, whose default is part_body_sockets.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopVariantLink
	{
		public string key = "part_body_sockets";
	}
}
