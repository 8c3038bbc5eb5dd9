/*
 * Data shapes for config edits: a raw form with edit strings and a parsed form with path/value
 * steps, both with a removal flag, plus a sorted map of localization edits.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Mods
{
    public class ModConfigEditSerialized
    {
        public bool removed;
        public List<string> edits;
    }

    public class ModConfigEdit
	{
		public bool removed;
		public List<ModConfigEditStep> edits;
	}

	public class ModConfigEditStep
	{
		public string path;
		public string value;
	}

	public class ModLocalizationEdit
	{
		public SortedDictionary<string, string> edits;
	}
}
