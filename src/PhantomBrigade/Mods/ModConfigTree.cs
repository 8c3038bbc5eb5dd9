/*
 * Data for a tree-shaped config edit: each node has a path, action, value and a list of child
 * strings; two further classes each hold one key.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Mods
{
	public class ModConfigTree
	{
		public string path;
		public string action;
		public string value;
		public List<string> children;
	}

	public class ModConfigTreeSelector
	{
		public string key;
	}

	public class ModConfigTreeEdit
	{
		public string key;
	}
}
