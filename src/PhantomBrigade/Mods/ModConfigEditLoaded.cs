/*
 * Pairs a loaded config edit with its full and trimmed paths, filename, key, type name and
 * resolved Type.
 */
using System;

namespace PhantomBrigade.Mods
{
	public class ModConfigEditLoaded
	{
		public string pathFull;
		public string pathTrimmed;
		public string filename;
		public string key;
		public string typeName;
		public Type type;
		public ModConfigEdit data;
	}
}
