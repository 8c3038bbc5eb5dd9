/*
 * Stores a single combined path for a loaded level entry.
 */
namespace PhantomBrigade.Mods
{
	public class ModLevelLoaded
	{
		public string pathCombined;
	}
}
