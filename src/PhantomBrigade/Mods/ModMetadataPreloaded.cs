/*
 * Describes a mod found before loading: its source, directory, full path, warnings, metadata and
 * whether it was enabled during the last load.
 */
using System;
using System.Collections.Generic;

namespace PhantomBrigade.Mods
{
	public class ModMetadataPreloaded
	{
		public bool enabledDuringLastLoad;
		public string source;
		public string directoryName;
		public string pathFull;
		public List<ModWarning> warnings;
		public ModMetadata metadata;

		/// <summary>
		/// Removes every occurrence of pathFull. For example, with pathFull "/mods/x/",
		/// "/mods/x/a.yaml" becomes "a.yaml". Null or empty input returns null.
		/// </summary>
		public string TrimPath(string input)
		{
			return String.IsNullOrEmpty(input) ? null : input.Replace(pathFull, String.Empty);
		}
	}
}
