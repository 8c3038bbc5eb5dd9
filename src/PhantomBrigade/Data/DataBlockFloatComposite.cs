/*
 * Holds a float together with a companion multiplier that defaults to 1.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockFloatComposite
	{
		public float f;

		public float compMultiplier = 1f;
	}
}
