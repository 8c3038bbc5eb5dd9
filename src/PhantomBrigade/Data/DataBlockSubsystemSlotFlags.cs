/*
 * Flag block holding a single fused boolean, false by default.
 */
namespace PhantomBrigade.Data {
	public class DataBlockSubsystemSlotFlags {
		public bool fused;
	}
}
