/*
 * Holds a texture folder's full path and its trimmed form.
 */
namespace PhantomBrigade.Mods
{
	public class ModTextureFolder
	{
		public string pathFull;
		public string pathTrimmed;
	}
}
