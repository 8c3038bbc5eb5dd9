/*
 * Empty base class that the hardpoint, keys, rules and tags resolvers derive from.
 */
namespace PhantomBrigade.Data {
	public class DataBlockSubsystemSlotResolver {
	}
}
