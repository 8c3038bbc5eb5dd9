/*
 * Wraps a single integer in an object, so a reference to it can be null.
 */
using System.Runtime.CompilerServices;

namespace PhantomBrigade.Data
{
	public class DataBlockInt
	{
		public int i;
	}
}
