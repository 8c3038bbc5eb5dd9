/*
 * A warning message flagged as critical or not; it is non-critical unless stated.
 */
namespace PhantomBrigade.Mods
{
	public class ModWarning
	{
		public string message;
		public bool critical;

		public ModWarning(string message, bool critical = false)
		{
			this.message = message;
			this.critical = critical;
		}
	}
}
