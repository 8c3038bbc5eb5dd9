using System.Collections.Generic;

namespace PhantomBrigade.Mods
{
	/// <summary>
	/// One mod as loaded: its metadata and the content read from its folders.
	/// </summary>
	public class ModLoadedData
	{
		public ModMetadata metadata;
		public List<ModConfigOverride> configOverrides = new List<ModConfigOverride>();
		public List<ModConfigEditLoaded> configEdits = new List<ModConfigEditLoaded>();
		public List<ModLocalizationEditLoaded> localizationEdits = new List<ModLocalizationEditLoaded>();
		public List<ModTextureFolder> textureFolders = new List<ModTextureFolder>();
		public List<ModLink> links = new List<ModLink>();
	}
}
