/*
 * Wraps a single boolean in an object, so a reference to it can be null.
 */
using System.Runtime.CompilerServices;

namespace PhantomBrigade.Data
{
	public class DataBlockBoolCheck
	{
		public bool v;
	}
}
