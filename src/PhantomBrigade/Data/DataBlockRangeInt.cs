/*
 * Holds a pair of integer bounds, min and max, as one block.
 */
using System.Runtime.CompilerServices;

namespace PhantomBrigade.Data
{
	public class DataBlockRangeInt
	{
		public int min;

		public int max;
	}
}
