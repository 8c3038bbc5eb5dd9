/*
 * Resolver variant with no fields, so only its type tells it apart.
 */
namespace PhantomBrigade.Data {
	public class DataBlockSubsystemSlotResolverRules : DataBlockSubsystemSlotResolver {
		
	}
}
