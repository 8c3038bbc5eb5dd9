/*
 * Wraps a single float in an object, so a reference to it can be null.
 */
using System.Runtime.CompilerServices;

namespace PhantomBrigade.Data
{
	public class DataBlockFloat
	{
		public float f;
	}
}
