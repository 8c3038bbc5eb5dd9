/*
 * Holds a list of per-mod overrides, each pairing an id with an enabled flag.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Mods
{
	public class ModConfig
	{
		public List<ModConfigEntry> overrides;
	}

	public class ModConfigEntry
	{
		public string id;
		public bool enabled;
	}
}
