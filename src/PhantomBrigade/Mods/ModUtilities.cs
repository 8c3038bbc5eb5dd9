using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Mods
{
	/// <summary>
	/// The reflection the mod loading rests on: which config type a mod folder holds, reading a file as
	/// a type known only at run time, and applying a "path: value" edit to a loaded config.
	/// </summary>
	public static class ModUtilities
	{
		private static Dictionary<string, Type> configTypesByFolder;

		/// <summary>
		/// Run after a mod's code is loaded: the YAML layer maps its tags anew, so data can name the
		/// types the mod adds.
		/// </summary>
		public static void Initialize()
		{
			configTypesByFolder = null;
			UtilitiesYAML.RebuildTagMappings();
			UtilitiesYAML.RebuildDeserializer();
		}

		/// <summary>
		/// The config types by the name of their folder below the data folder, and the one-file containers by their
		/// file's path below it ("Settings/simulation.yaml").
		/// </summary>
		public static Dictionary<string, Type> GetConfigTypesByFolder()
		{
			if (configTypesByFolder != null)
				return configTypesByFolder;

			configTypesByFolder = new Dictionary<string, Type>();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var type in types)
				{
					if (type.IsClass && !type.IsAbstract && typeof(DataContainer).IsAssignableFrom(type))
						configTypesByFolder[Paths.GetDataName(type)] = type;
					else if (type.IsClass && !type.IsAbstract && typeof(DataContainerUnique).IsAssignableFrom(type))
					{
						Paths.GetLinkerPath(type, out string folder, out string filename);
						configTypesByFolder[(folder + "/" + filename).Substring(Paths.data.Length + 1)] = type;
					}
				}
			}
			return configTypesByFolder;
		}

		public static object LoadFromFile(Type type, string pathFull)
		{
			var method = typeof(UtilitiesYAML).GetMethod(nameof(UtilitiesYAML.LoadDataFromFile), new[] { typeof(string), typeof(bool), typeof(bool) });
			return method.MakeGenericMethod(type).Invoke(null, new object[] { pathFull, false, false });
		}

		private static object LoadFromString(Type type, string text)
		{
			var method = typeof(UtilitiesYAML).GetMethod(nameof(UtilitiesYAML.LoadDataFromString));
			return method.MakeGenericMethod(type).Invoke(null, new object[] { text });
		}

		/// <summary>
		/// Follows the path (field names, list indexes and dictionary keys joined by dots) from the
		/// target and sets what it ends on to the value, read as YAML of that member's type. Logs and
		/// returns false when a step of the path finds nothing.
		/// </summary>
		public static bool ApplyEdit(object target, ModConfigEditStep step, string modID)
		{
			string[] parts = step.path.Split('.');
			object current = target;
			for (int i = 0; i < parts.Length; i++)
			{
				bool last = i == parts.Length - 1;
				string part = parts[i];
				try
				{
					if (current is IList list && int.TryParse(part, out int index))
					{
						if (index < 0 || index >= list.Count)
							return Fail(step, modID, $"index {index} is outside a list of {list.Count}");
						Type elementType = list.GetType().IsArray ? list.GetType().GetElementType() : list.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
						if (last)
							list[index] = LoadFromString(elementType, step.value);
						else
							current = list[index];
					}
					else if (current is IDictionary dictionary)
					{
						Type[] arguments = dictionary.GetType().GetGenericArguments();
						object key = arguments.Length == 2 ? LoadFromString(arguments[0], part) : part;
						if (last)
							dictionary[key] = LoadFromString(arguments.Length == 2 ? arguments[1] : typeof(object), step.value);
						else if (dictionary.Contains(key))
							current = dictionary[key];
						else
							return Fail(step, modID, $"no key {part}");
					}
					else
					{
						var field = current?.GetType().GetField(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						if (field == null)
							return Fail(step, modID, $"no field {part} on {current?.GetType().Name ?? "null"}");
						if (last)
							field.SetValue(current, LoadFromString(field.FieldType, step.value));
						else
							current = field.GetValue(current);
					}
				}
				catch (Exception e)
				{
					return Fail(step, modID, e.InnerException?.Message ?? e.Message);
				}
			}
			return true;
		}

		private static bool Fail(ModConfigEditStep step, string modID, string reason)
		{
			Debug.LogWarning($"Mod {modID} edit {step.path}: {step.value} not applied: {reason}");
			return false;
		}
	}
}
