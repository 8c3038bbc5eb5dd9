/*
 * Resolver variant whose tag filter is a SortedDictionary, so its entries stay ordered by key.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data {
	public class DataBlockSubsystemSlotResolverTags : DataBlockSubsystemSlotResolver {
		public SortedDictionary<string, bool> filter = new SortedDictionary<string, bool>();
	}
}
