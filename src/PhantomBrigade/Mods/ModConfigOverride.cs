/*
 * Records an override file's paths, filename, key and type name, with the resolved Type and the
 * object it holds.
 */
using System;

namespace PhantomBrigade.Mods
{
	public class ModConfigOverride
	{
		public string pathFull;
		public string pathTrimmed;
		public string filename;
		public string key;
		public string typeName;
		public Type type;
		public object containerObject;
	}
}
