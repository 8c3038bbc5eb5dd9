/*
 * Container holding a dictionary of site tags, which stays null until assigned.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
	public class DataContainerOverworldSiteGenerationSettings : DataContainer
	{
		public Dictionary<string, bool> siteTags;
	}
}
