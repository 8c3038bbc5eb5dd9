/*
 * Resolver variant that adds no fields, so only its type distinguishes it.
 */
namespace PhantomBrigade.Data {
	public class DataBlockSubsystemSlotResolverHardpoint : DataBlockSubsystemSlotResolver {
	}
}
