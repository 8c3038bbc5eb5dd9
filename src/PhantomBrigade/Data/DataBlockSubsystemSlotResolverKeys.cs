/*
 * Resolver variant holding a list of string keys, empty by default.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data {
	public class DataBlockSubsystemSlotResolverKeys : DataBlockSubsystemSlotResolver {
		public List<string> keys = new List<string>();
	}
}
