/*
 * Pairs a loaded localization edit with its full and trimmed paths, filename and key.
 */
namespace PhantomBrigade.Mods
{
	public class ModLocalizationEditLoaded
	{
		public string pathFull;
		public string pathTrimmed;
		public string filename;
		public string key;
		public ModLocalizationEdit data;
	}
}
