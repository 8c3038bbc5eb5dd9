using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Mods
{
	/// <summary>
	/// Finds the mods in the mod folders (one folder a mod, with a metadata.yaml at its root), keeps the
	/// player's choices of which to use (mods.yaml in the settings folder; a mod with no entry is
	/// enabled), and loads the enabled ones in priority order: the configs they override or edit,
	/// their text edits, texture folders and code libraries. The data linkers apply the loaded
	/// configs to their libraries as they load them.
	/// </summary>
	public static class ModManager
	{
		public const string metadataFilename = "metadata.yaml";
		public const string configFilename = "mods.yaml";
		public const string folderConfigOverrides = "ConfigOverrides";
		public const string folderConfigEdits = "ConfigEdits";
		public const string folderLibraries = "Libraries";
		public const string folderTextures = "Textures";
		public const string folderLocalizationEdits = "LocalizationEdits";

		public static ModConfig config;
		public static List<ModMetadataPreloaded> metadataPreloadList = new List<ModMetadataPreloaded>();
		public static List<ModLoadedData> loadedMods = new List<ModLoadedData>();

		private static readonly HashSet<string> librariesLoaded = new HashSet<string>();
		private static readonly Dictionary<Type, System.Action> reloadActions = new Dictionary<Type, System.Action>();

		public static void LoadEverything(bool startup)
		{
			LoadConfig();
			PreloadModList();
			LoadMods(startup);
		}

		/// <summary>
		/// Applies changed mod choices: loads the mods again and reloads every config library that
		/// took mod content, so the change shows without a restart. Code libraries load only at startup.
		/// </summary>
		public static void LoadModsOutsideStartup()
		{
			LoadEverything(false);
			foreach (var reload in reloadActions.Values.ToList())
				reload();
		}

		public static void LoadConfig()
		{
			config = UtilitiesYAML.LoadDataFromFile<ModConfig>(DataPathHelper.GetSettingsFolder(), configFilename, false, false) ?? new ModConfig();
		}

		public static void SaveConfig()
		{
			UtilitiesYAML.SaveDataToFile(DataPathHelper.GetSettingsFolder(), configFilename, config ?? new ModConfig(), false);
		}

		public static bool IsModEnabled(string id)
		{
			if (config?.overrides == null)
				return true;
			foreach (var entry in config.overrides)
			{
				if (entry != null && string.Equals(entry.id, id, StringComparison.OrdinalIgnoreCase))
					return entry.enabled;
			}
			return true;
		}

		public static void PreloadModList()
		{
			metadataPreloadList.Clear();
			PreloadModsFromFolder(DataPathHelper.GetModsFolder(ModFolderType.Application), "Local");
			PreloadModsFromFolder(DataPathHelper.GetModsFolder(ModFolderType.User), "Local");
			PreloadModsFromFolder(DataPathHelper.GetModsFolder(ModFolderType.Workshop), "Workshop");
			metadataPreloadList.Sort((a, b) => a.metadata.priority.CompareTo(b.metadata.priority));
		}

		private static void PreloadModsFromFolder(string folder, string source)
		{
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				return;

			foreach (var directory in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
			{
				string pathFull = DataPathHelper.GetCleanPath(directory).TrimEnd('/') + "/";
				var metadata = UtilitiesYAML.LoadDataFromFile<ModMetadata>(pathFull, metadataFilename, false, false);
				if (metadata == null)
				{
					Debug.LogWarning($"Skipping mod folder {pathFull}: no readable {metadataFilename}");
					continue;
				}

				metadata.path = pathFull;
				var preloaded = new ModMetadataPreloaded
				{
					source = source,
					directoryName = Path.GetFileName(DataPathHelper.GetCleanPath(directory).TrimEnd('/')),
					pathFull = pathFull,
					metadata = metadata,
					warnings = new List<ModWarning>()
				};

				if (string.IsNullOrEmpty(metadata.id))
					preloaded.warnings.Add(new ModWarning("The metadata has no mod ID", true));
				else if (metadataPreloadList.Exists(m => m.metadata.id == metadata.id))
					preloaded.warnings.Add(new ModWarning($"Another mod already uses the ID {metadata.id}", true));
				CheckGameVersion(preloaded);
				metadataPreloadList.Add(preloaded);
			}
		}

		private static void CheckGameVersion(ModMetadataPreloaded preloaded)
		{
			if (!TryParseVersionString(Application.version, out int major, out int minor, out int patch))
				return;

			int game = major * 1000000 + minor * 1000 + patch;
			var metadata = preloaded.metadata;
			if (TryParseVersionString(metadata.gameVersionMin, out major, out minor, out patch) && game < major * 1000000 + minor * 1000 + patch)
				preloaded.warnings.Add(new ModWarning($"Made for game version {metadata.gameVersionMin} or later; this is {Application.version}"));
			if (TryParseVersionString(metadata.gameVersionMax, out major, out minor, out patch) && game > major * 1000000 + minor * 1000 + patch)
				preloaded.warnings.Add(new ModWarning($"Made for game version {metadata.gameVersionMax} or earlier; this is {Application.version}"));
		}

		/// <summary>
		/// Reads "major.minor.patch"; a missing minor or patch counts as 0. Anything after the
		/// numbers of a part (e.g. "3b") is ignored.
		/// </summary>
		public static bool TryParseVersionString(string version, out int major, out int minor, out int patch)
		{
			major = minor = patch = 0;
			if (string.IsNullOrEmpty(version))
				return false;

			string[] parts = version.Trim().Split('.');
			if (parts.Length > 3 || !TryParseVersionPart(parts[0], out major))
				return false;
			if (parts.Length > 1 && !TryParseVersionPart(parts[1], out minor))
				return false;
			if (parts.Length > 2 && !TryParseVersionPart(parts[2], out patch))
				return false;
			return true;
		}

		private static bool TryParseVersionPart(string part, out int value)
		{
			int length = 0;
			while (length < part.Length && char.IsDigit(part[length]))
				length++;
			return int.TryParse(part.Substring(0, length), out value);
		}

		/// <summary>
		/// Loads the enabled mods with no critical warning, in priority order. Code libraries load
		/// only at startup, and only once per assembly.
		/// </summary>
		public static void LoadMods(bool startup)
		{
			loadedMods.Clear();
			foreach (var preloaded in metadataPreloadList)
			{
				preloaded.enabledDuringLastLoad = IsModEnabled(preloaded.metadata.id) && !preloaded.warnings.Exists(w => w.critical);
				if (!preloaded.enabledDuringLastLoad)
					continue;

				var metadata = preloaded.metadata;
				var loaded = new ModLoadedData { metadata = metadata };
				if (metadata.includesConfigOverrides)
					LoadConfigOverrides(preloaded, loaded);
				if (metadata.includesConfigEdits)
					LoadConfigEdits(preloaded, loaded);
				if (metadata.includesLocalizationEdits)
					LoadLocalizationEdits(preloaded, loaded);
				if (metadata.includesTextures)
					loaded.textureFolders.Add(new ModTextureFolder { pathFull = metadata.path + folderTextures, pathTrimmed = folderTextures });
				loadedMods.Add(loaded);

				if (metadata.includesLibraries && startup)
					LoadLibraries(preloaded, loaded);
				Debug.Log($"Loaded mod {metadata.id} {metadata.ver} from {metadata.path}");
			}
		}

		/// <summary>
		/// Each file under ConfigOverrides replaces or adds one config entry. Its folder below
		/// ConfigOverrides is the folder of that config type below the data folder
		/// (e.g. ConfigOverrides/unit_preset/key.yaml), and its name is the entry key; a one-file
		/// container's file sits where it does below the data folder (ConfigOverrides/Settings/simulation.yaml).
		/// </summary>
		private static void LoadConfigOverrides(ModMetadataPreloaded preloaded, ModLoadedData loaded)
		{
			foreach (var (pathFull, pathTrimmed, type, key) in GetConfigFiles(preloaded, folderConfigOverrides))
			{
				object container = LoadFile(type, pathFull);
				if (container == null)
				{
					preloaded.warnings.Add(new ModWarning($"Failed to read config override {preloaded.TrimPath(pathFull)}"));
					continue;
				}
				loaded.configOverrides.Add(new ModConfigOverride { pathFull = pathFull, pathTrimmed = pathTrimmed, filename = Path.GetFileName(pathFull), key = key, typeName = type.Name, type = type, containerObject = container });
			}
		}

		/// <summary>
		/// Each file under ConfigEdits, laid out like the overrides, edits one existing entry: either
		/// removes it, or sets the fields its edits name, each edit a "path: value" line.
		/// </summary>
		private static void LoadConfigEdits(ModMetadataPreloaded preloaded, ModLoadedData loaded)
		{
			foreach (var (pathFull, pathTrimmed, type, key) in GetConfigFiles(preloaded, folderConfigEdits))
			{
				var serialized = UtilitiesYAML.LoadDataFromFile<ModConfigEditSerialized>(pathFull, false, false);
				if (serialized == null)
				{
					preloaded.warnings.Add(new ModWarning($"Failed to read config edit {preloaded.TrimPath(pathFull)}"));
					continue;
				}

				var edit = new ModConfigEdit { removed = serialized.removed, edits = new List<ModConfigEditStep>() };
				foreach (string line in serialized.edits ?? new List<string>())
				{
					int separator = line.IndexOf(':');
					if (separator <= 0)
					{
						preloaded.warnings.Add(new ModWarning($"Config edit {preloaded.TrimPath(pathFull)} has a line with no path: {line}"));
						continue;
					}
					edit.edits.Add(new ModConfigEditStep { path = line.Substring(0, separator).Trim(), value = line.Substring(separator + 1).Trim() });
				}
				loaded.configEdits.Add(new ModConfigEditLoaded { pathFull = pathFull, pathTrimmed = pathTrimmed, filename = Path.GetFileName(pathFull), key = key, typeName = type.Name, type = type, data = edit });
			}
		}

		private static void LoadLocalizationEdits(ModMetadataPreloaded preloaded, ModLoadedData loaded)
		{
			string folder = preloaded.metadata.path + folderLocalizationEdits;
			if (!Directory.Exists(folder))
				return;

			foreach (var file in Directory.GetFiles(folder, "*" + Paths.extension).OrderBy(f => f, StringComparer.Ordinal))
			{
				string pathFull = DataPathHelper.GetCleanPath(file);
				var edit = UtilitiesYAML.LoadDataFromFile<ModLocalizationEdit>(pathFull, false, false);
				if (edit == null)
					continue;
				loaded.localizationEdits.Add(new ModLocalizationEditLoaded { pathFull = pathFull, pathTrimmed = preloaded.TrimPath(pathFull), filename = Path.GetFileName(pathFull), key = Path.GetFileNameWithoutExtension(pathFull), data = edit });
			}
		}

		/// <summary>
		/// Loads each assembly in the Libraries folder and runs the ModLink subclasses it holds, each
		/// with a Harmony instance named after the mod, so they can patch the game.
		/// </summary>
		private static void LoadLibraries(ModMetadataPreloaded preloaded, ModLoadedData loaded)
		{
			string folder = preloaded.metadata.path + folderLibraries;
			if (!Directory.Exists(folder))
				return;

			foreach (var file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
			{
				if (!librariesLoaded.Add(Path.GetFullPath(file)))
					continue;
				try
				{
					var assembly = Assembly.LoadFrom(file);
					foreach (var type in assembly.GetTypes().Where(t => typeof(ModLink).IsAssignableFrom(t) && !t.IsAbstract))
					{
						var link = (ModLink)Activator.CreateInstance(type);
						link.metadata = preloaded.metadata;
						ModLink.instance = link;
						link.OnLoad(new Harmony(preloaded.metadata.id));
						loaded.links.Add(link);
					}
				}
				catch (Exception e)
				{
					preloaded.warnings.Add(new ModWarning($"Failed to load library {preloaded.TrimPath(DataPathHelper.GetCleanPath(file))}: {e.Message}", true));
					Debug.LogException(e);
				}
			}
		}

		private static IEnumerable<(string pathFull, string pathTrimmed, Type type, string key)> GetConfigFiles(ModMetadataPreloaded preloaded, string folderName)
		{
			string root = preloaded.metadata.path + folderName;
			if (!Directory.Exists(root))
				yield break;

			var typesByFolder = ModUtilities.GetConfigTypesByFolder();
			foreach (var file in Directory.GetFiles(root, "*" + Paths.extension, SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				string pathFull = DataPathHelper.GetCleanPath(file);
				string folder = Path.GetDirectoryName(pathFull.Substring(root.Length + 1))?.Replace('\\', '/') ?? string.Empty;
				if (!typesByFolder.TryGetValue(folder, out Type type) && !typesByFolder.TryGetValue(pathFull.Substring(root.Length + 1), out type))
				{
					preloaded.warnings.Add(new ModWarning($"No config type uses the folder of {preloaded.TrimPath(pathFull)}"));
					continue;
				}
				yield return (pathFull, preloaded.TrimPath(pathFull), type, Path.GetFileNameWithoutExtension(pathFull));
			}
		}

		private static object LoadFile(Type type, string pathFull)
		{
			return ModUtilities.LoadFromFile(type, pathFull);
		}

		/// <summary>
		/// Called by a config library (or a one-file linker, its file as the one entry) after it loads: applies the
		/// loaded mods' overrides and edits of its type, in load order, and remembers how to reload it when mods change.
		/// </summary>
		public static void ProcessConfigMods<T>(IDictionary<string, T> data, System.Action reload) where T : class
		{
			reloadActions[typeof(T)] = reload;
			foreach (var loaded in loadedMods)
			{
				foreach (var entry in loaded.configOverrides)
				{
					if (entry.type != typeof(T))
						continue;
					var container = UtilitiesYAML.CloneThroughYaml((T)entry.containerObject);
					(container as DataContainer)?.OnAfterDeserialization(entry.key);
					data[entry.key] = container;
				}

				foreach (var entry in loaded.configEdits)
				{
					if (entry.type != typeof(T))
						continue;
					if (entry.data.removed)
					{
						data.Remove(entry.key);
						continue;
					}
					if (!data.TryGetValue(entry.key, out T target) || target == null)
					{
						Debug.LogWarning($"Mod {loaded.metadata.id} edits {typeof(T).Name} entry {entry.key}, which does not exist");
						continue;
					}
					foreach (var step in entry.data.edits)
						ModUtilities.ApplyEdit(target, step, loaded.metadata.id);
				}
			}
		}

		/// <summary>
		/// Called by the text manager after it loads a language: applies the loaded mods' text edits
		/// of that language (each file under LocalizationEdits is named after its language, the
		/// library's own being English), each edit keyed "sector/text key".
		/// </summary>
		public static void ProcessLocalizationEdits(string language, System.Action<string, string, string> apply)
		{
			foreach (var loaded in loadedMods)
			{
				foreach (var entry in loaded.localizationEdits)
				{
					if (!string.Equals(entry.key, language, StringComparison.OrdinalIgnoreCase) || entry.data.edits == null)
						continue;
					foreach (var edit in entry.data.edits)
					{
						int separator = edit.Key.IndexOf('/');
						if (separator <= 0)
							Debug.LogWarning($"Mod {loaded.metadata.id} text edit {edit.Key} in {entry.pathTrimmed} names no sector");
						else
							apply(edit.Key.Substring(0, separator), edit.Key.Substring(separator + 1), edit.Value);
					}
				}
			}
		}

		/// <summary>
		/// Mods carry no engine asset bundles in this build, so no asset is found.
		/// </summary>
		public static UnityEngine.Object GetAsset(string modID, string assetBundleName, string assetName, bool log)
		{
			if (log)
				Debug.LogWarning($"Asset {assetName} of bundle {assetBundleName} in mod {modID} not found: no asset bundles are loaded");
			return null;
		}

		public static bool AreModsActive()
		{
			return loadedMods.Count > 0;
		}

		public static bool AreModsActive(out int count)
		{
			count = loadedMods.Count;
			return count > 0;
		}

		public static bool AreModsAvailable()
		{
			return metadataPreloadList.Count > 0;
		}

		/// <summary>
		/// True when a mod that was found could not be loaded for a critical reason.
		/// </summary>
		public static bool IsLoadingIssueDetected()
		{
			return metadataPreloadList.Exists(m => m.warnings != null && m.warnings.Exists(w => w.critical));
		}
	}
}
