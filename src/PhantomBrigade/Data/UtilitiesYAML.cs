using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.EventEmitters;
using YamlDotNet.Serialization.NamingConventions;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Reads and writes the game's data as YAML. Members keep their names as written in code;
    /// YamlIgnore leaves a member out, YamlForce takes a non-public field in. A polymorphic
    /// value carries a tag with its type name ("!DataBlockExample"), mapped by RebuildTagMappings.
    /// Paths relative to the application folder are resolved when appendApplicationPath is set.
    /// </summary>
    public static class UtilitiesYAML
    {
        private const string filenameMetadata = "metadata.yaml";
        private static readonly object rebuildLock = new object();
        private static Dictionary<string, Type> tagMappings;
        private static IDeserializer deserializer;
        private static ISerializer serializer;

        /// <summary>
        /// Maps a tag to every concrete class and struct of the game's assembly: "!" plus the type
        /// name, or plus the full name when two types share a name.
        /// </summary>
        public static void RebuildTagMappings()
        {
            var mappings = new Dictionary<string, Type>();
            Type[] types;
            try
            {
                types = typeof(UtilitiesYAML).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            var candidates = types.Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && !t.IsInterface &&
                (t.IsClass || (t.IsValueType && !t.IsEnum && !t.IsPrimitive)) &&
                !typeof(Delegate).IsAssignableFrom(t) && !t.Name.Contains('<')).ToList();
            var nameCounts = candidates.GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.Count());

            foreach (var type in candidates)
            {
                string tag = "!" + (nameCounts[type.Name] > 1 ? type.FullName.Replace('+', '.') : type.Name);
                mappings[tag] = type;
            }

            lock (rebuildLock)
            {
                tagMappings = mappings;
                serializer = null;
                deserializer = null;
            }
        }

        public static void RebuildDeserializer()
        {
            Build(out var deserializerNew, out var serializerNew);
            lock (rebuildLock)
            {
                deserializer = deserializerNew;
                serializer = serializerNew;
            }
        }

        private static void Build(out IDeserializer deserializerNew, out ISerializer serializerNew)
        {
            if (tagMappings == null)
                RebuildTagMappings();
            var mappings = tagMappings;

            var builderDeserializer = new DeserializerBuilder()
                .WithNamingConvention(NullNamingConvention.Instance)
                .WithTypeInspector(inner => new YamlForceTypeInspector(inner))
                .IgnoreUnmatchedProperties();
            var builderSerializer = new SerializerBuilder()
                .WithNamingConvention(NullNamingConvention.Instance)
                .WithTypeInspector(inner => new YamlForceTypeInspector(inner))
                .WithEventEmitter(next => new TagOnlyWhenPolymorphicEmitter(next), where => where.After<TypeAssigningEventEmitter>())
                .DisableAliases();

            foreach (var kvp in mappings)
            {
                builderDeserializer.WithTagMapping(kvp.Key, kvp.Value);
                builderSerializer.WithTagMapping(kvp.Key, kvp.Value);
            }

            deserializerNew = builderDeserializer.Build();
            serializerNew = builderSerializer.Build();
        }

        /// <summary>
        /// Drops the type tag of a mapping whose type is the one its member declares, so only
        /// values of a derived type carry their tag.
        /// </summary>
        private class TagOnlyWhenPolymorphicEmitter : ChainedEventEmitter
        {
            public TagOnlyWhenPolymorphicEmitter(IEventEmitter next) : base(next)
            {
            }

            public override void Emit(MappingStartEventInfo eventInfo, IEmitter emitter)
            {
                if (eventInfo.Source.Type == eventInfo.Source.StaticType)
                    eventInfo.Tag = TagName.Empty;
                base.Emit(eventInfo, emitter);
            }
        }

        private static IDeserializer GetDeserializer()
        {
            var result = deserializer;
            if (result == null)
                RebuildDeserializer();
            return result ?? deserializer;
        }

        private static ISerializer GetSerializer()
        {
            var result = serializer;
            if (result == null)
                RebuildDeserializer();
            return result ?? serializer;
        }

        private static string GetFullPath(string path, bool appendApplicationPath)
        {
            path = DataPathHelper.GetCleanPath(path);
            if (!appendApplicationPath)
                return path;
            return DataPathHelper.GetApplicationFolder() + "/" + path.TrimStart('/');
        }

        private static string CombineFolderAndFile(string folderPath, string filename)
        {
            folderPath = DataPathHelper.GetCleanPath(folderPath);
            if (folderPath.Length > 0 && !folderPath.EndsWith("/"))
                folderPath += "/";
            return folderPath + filename;
        }

        public static T LoadDataFromString<T>(string text)
        {
            return GetDeserializer().Deserialize<T>(text);
        }

        public static string SaveDataToString<T>(T obj)
        {
            return GetSerializer().Serialize(obj, obj != null ? obj.GetType() : typeof(T));
        }

        public static T LoadDataFromFile<T>(string folderPath, string filename, bool warnIfMissing = true, bool appendApplicationPath = true)
        {
            return LoadDataFromFile<T>(CombineFolderAndFile(folderPath, filename), warnIfMissing, appendApplicationPath);
        }

        /// <summary>
        /// Returns the default of T (null for containers) when the file is missing or can't be read.
        /// </summary>
        public static T LoadDataFromFile<T>(string filePath, bool warnIfMissing = true, bool appendApplicationPath = true)
        {
            string path = GetFullPath(filePath, appendApplicationPath);
            if (!File.Exists(path))
            {
                if (warnIfMissing)
                    Debug.LogWarning($"Failed to load {typeof(T).Name} from YAML: no file at {path}");
                return default;
            }

            try
            {
                return LoadDataFromString<T>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to load {typeof(T).Name} from YAML file {path}: {e.Message}");
                return default;
            }
        }

        public static void SaveDataToFile<T>(string folderPath, string filename, T obj, bool appendApplicationPath)
        {
            SaveDataToFile(CombineFolderAndFile(folderPath, filename), obj, appendApplicationPath);
        }

        public static void SaveDataToFile<T>(string filePath, T obj, bool appendApplicationPath)
        {
            string path = GetFullPath(filePath, appendApplicationPath);
            try
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllText(path, SaveDataToString(obj));
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to save {typeof(T).Name} to YAML file {path}: {e.Message}");
            }
        }

        /// <summary>
        /// Reads one container per .yaml file in the folder, keyed by the file name without its
        /// extension; with searchSubfolders the files of nested folders count too. Every entry gets
        /// its key through OnAfterDeserialization. A missing folder gives an empty dictionary.
        /// </summary>
        public static SortedDictionary<string, T> LoadDecomposedDictionary<T>(string folderPath, bool appendApplicationPath = true, bool warnIfMissing = true, bool searchSubfolders = false)
            where T : DataContainer
        {
            var result = new SortedDictionary<string, T>();
            string path = GetFullPath(folderPath, appendApplicationPath);
            if (!Directory.Exists(path))
            {
                if (warnIfMissing)
                    Debug.LogWarning($"Failed to load {typeof(T).Name} entries from YAML: no folder at {path}");
                return result;
            }

            var files = Directory.GetFiles(path, "*" + Paths.extension, searchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                string key = Path.GetFileNameWithoutExtension(file);
                if (result.ContainsKey(key))
                {
                    Debug.LogWarning($"Skipping {typeof(T).Name} file {file}: key {key} is already loaded");
                    continue;
                }

                T entry = LoadDataFromFile<T>(file, true, false);
                if (entry == null)
                    continue;

                entry.OnAfterDeserialization(key);
                result.Add(key, entry);
            }
            return result;
        }

        /// <summary>
        /// Writes one file per entry, named by its key, after OnBeforeSerialization. With
        /// searchSubfolders an entry already stored in a nested folder is written back there; with
        /// removeUnlisted the .yaml files whose key is not in the dictionary are deleted.
        /// </summary>
        public static void SaveDecomposedDictionary<T>(string folderPath, IDictionary<string, T> dictionary, bool appendApplicationPath = true, bool searchSubfolders = false, bool removeUnlisted = false)
            where T : DataContainer
        {
            string path = GetFullPath(folderPath, appendApplicationPath);
            if (dictionary == null)
                return;

            Directory.CreateDirectory(path);
            var filesExisting = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(path, "*" + Paths.extension, searchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                string key = Path.GetFileNameWithoutExtension(file);
                if (removeUnlisted && !dictionary.ContainsKey(key))
                    File.Delete(file);
                else if (!filesExisting.ContainsKey(key))
                    filesExisting.Add(key, file);
            }

            foreach (var kvp in dictionary)
            {
                if (kvp.Value == null)
                    continue;
                kvp.Value.OnBeforeSerialization();
                if (!filesExisting.TryGetValue(kvp.Key, out string file))
                    file = CombineFolderAndFile(path, kvp.Key + Paths.extension);
                SaveDataToFile(file, kvp.Value, false);
            }
        }

        /// <summary>
        /// Names of the folders inside a folder (not full paths), sorted; empty when it is missing.
        /// </summary>
        public static List<string> GetDirectoryList(string folderPath, bool appendApplicationPath)
        {
            var result = new List<string>();
            string path = GetFullPath(folderPath, appendApplicationPath);
            if (!Directory.Exists(path))
                return result;

            foreach (var directory in Directory.GetDirectories(path))
                result.Add(Path.GetFileName(directory.TrimEnd('/', '\\')));
            result.Sort(StringComparer.Ordinal);
            return result;
        }

        /// <summary>
        /// Deletes the given files and folders of a save whose names match one of the regular
        /// expression filters; the rest are kept. Folders go with their contents. The save's
        /// header (metadata.yaml), which the save list reads from the folder itself, is kept unless
        /// deleteMetadata is set.
        /// </summary>
        public static void DeleteData(DirectoryInfo[] directories, FileInfo[] files, string[] filters, bool deleteMetadata)
        {
            if (filters == null)
                return;

            if (files != null)
            {
                foreach (var file in files)
                {
                    if (file == null || !IsMatchingAny(file.Name, filters))
                        continue;
                    if (!deleteMetadata && file.Name == filenameMetadata)
                        continue;
                    file.Delete();
                }
            }

            if (directories != null)
            {
                foreach (var directory in directories)
                {
                    if (directory != null && IsMatchingAny(directory.Name, filters))
                        directory.Delete(true);
                }
            }
        }

        private static bool IsMatchingAny(string name, string[] filters)
        {
            foreach (var filter in filters)
            {
                if (!string.IsNullOrEmpty(filter) && Regex.IsMatch(name, filter))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A deep copy made by writing the object to YAML and reading it back; members the YAML
        /// layer leaves out keep their defaults in the copy.
        /// </summary>
        public static T CloneThroughYaml<T>(this T obj)
        {
            if (obj == null)
                return default;
            Type type = obj.GetType();
            string text = GetSerializer().Serialize(obj, type);
            return (T)GetDeserializer().Deserialize(text, type);
        }
    }
}
