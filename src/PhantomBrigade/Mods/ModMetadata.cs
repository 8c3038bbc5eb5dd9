using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Mods
{
	/// <summary>
	/// What a mod says about itself in the metadata.yaml at the root of its folder. The includes flags
	/// tell which of the mod's content folders are read.
	/// </summary>
	public class ModMetadata
	{
		public string id;
		public string ver;
		public string name;
		public string desc;
		public string url;
		public int priority;
		public string gameVersionMin;
		public string gameVersionMax;
		public float colorHue;

		public bool includesConfigOverrides;
		public bool includesConfigEdits;
		public bool includesLibraries;
		public bool includesTextures;
		public bool includesLocalizations;
		public bool includesLocalizationEdits;
		public bool includesAssetBundles;

		/// <summary>
		/// The full path of the mod's folder, set when the metadata is read.
		/// </summary>
		[YamlIgnore]
		public string path;

		[YamlIgnore]
		public Color color => Color.HSVToRGB(colorHue, 0.5f, 1f);
	}
}
