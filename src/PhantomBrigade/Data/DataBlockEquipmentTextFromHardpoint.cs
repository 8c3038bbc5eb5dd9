/*
 * Settings block with a suffix flag, true by default, and a hardpoint override, empty by default.
 */
namespace PhantomBrigade.Data {
	public class DataBlockEquipmentTextFromHardpoint {
		public bool suffix = true;
		
		public string hardpointOverride = string.Empty;
	}
}
