// Stand-in for the console library's processor: builds the command table by reflection over the loaded assemblies and runs typed lines through it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace QFSW.QC
{
    /// <summary>
    /// Keeps one static command table that maps each name to its forms, one per parameter count,
    /// filled by GenerateCommandTable from [Command] methods, with table reads and writes behind a
    /// lock. InvokeCommand and GetSuggestions build the table on first use when it is not yet
    /// generated. A typed line is split into words and the form whose count matches the arguments
    /// is picked. Each word is converted to its parameter's type. Static methods run directly,
    /// while instance methods run on the object FindObjectOfType returns.
    /// </summary>
    public static class QuantumConsoleProcessor
    {
        private static readonly Dictionary<string, List<CommandData>> commandTable = new Dictionary<string, List<CommandData>>(StringComparer.Ordinal);
        private static readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
        private static readonly object tableLock = new object();
        private static readonly List<IQcSuggestor> suggestors = new List<IQcSuggestor>();

        public static bool TableGenerated { get; private set; }

        /// <summary>
        /// Adds the [Command] methods of every loaded assembly that can hold them (those referencing
        /// this library) and has not been scanned yet, so a call after new assemblies load (mods) adds
        /// theirs and keeps what is already in the table.
        /// </summary>
        public static void GenerateCommandTable()
        {
            string libraryName = typeof(CommandAttribute).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || scannedAssemblies.Contains(assembly))
                    continue;
                if (assembly != typeof(CommandAttribute).Assembly && !assembly.GetReferencedAssemblies().Any(x => x.Name == libraryName))
                    continue;
                scannedAssemblies.Add(assembly);
                LoadCommandsFromAssembly(assembly);
            }
            TableGenerated = true;
        }

        private static void LoadCommandsFromAssembly(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }

            foreach (Type type in types)
            {
                if (!type.IsAbstract && !type.ContainsGenericParameters && typeof(IQcSuggestor).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    suggestors.Add((IQcSuggestor)Activator.CreateInstance(type));
            }

            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (Type type in types)
            {
                MethodInfo[] methods;
                try { methods = type.GetMethods(flags); }
                catch (TypeLoadException) { continue; }

                foreach (MethodInfo method in methods)
                {
                    // Generic methods are skipped here, so such commands never enter the table;
                    // the library can register generic commands and take their type arguments on
                    // the typed line.
                    if (method.ContainsGenericParameters)
                        continue;
                    foreach (CommandAttribute attribute in method.GetCustomAttributes<CommandAttribute>(false))
                    {
                        string name = GetPrefix(type) + (attribute.Alias ?? method.Name);
                        ParameterInfo[] parameters = method.GetParameters();
                        // One form for the full list and one for each trailing default left out.
                        int defaults = 0;
                        while (defaults < parameters.Length && parameters[parameters.Length - 1 - defaults].HasDefaultValue)
                            defaults++;
                        for (int i = 0; i <= defaults; i++)
                            TryAddCommand(new CommandData(method, name, attribute.Description, i));
                    }
                }
            }
        }

        private static string GetPrefix(Type type)
        {
            string prefix = string.Empty;
            for (Type t = type; t != null; t = t.DeclaringType)
                prefix = string.Concat(t.GetCustomAttributes<CommandPrefixAttribute>(false).Select(x => x.Prefix)) + prefix;
            return prefix;
        }

        /// <summary>Adds a command unless one with the same name and parameter count is already there.</summary>
        public static bool TryAddCommand(CommandData command)
        {
            if (command == null || string.IsNullOrWhiteSpace(command.CommandName) || command.CommandName.Any(char.IsWhiteSpace))
                return false;
            lock (tableLock)
            {
                if (!commandTable.TryGetValue(command.CommandName, out List<CommandData> forms))
                    commandTable[command.CommandName] = forms = new List<CommandData>();
                if (forms.Any(x => x.ParamCount == command.ParamCount))
                    return false;
                forms.Add(command);
                return true;
            }
        }

        /// <summary>
        /// Runs a typed line: the first word names the command, the rest are its arguments (double
        /// quotes keep spaces in one argument). Returns what the method returned; throws with a
        /// readable message when the line names no command or its arguments do not fit.
        /// </summary>
        public static object InvokeCommand(string commandString)
        {
            List<string> parts = SplitLine(commandString);
            if (parts.Count == 0)
                return null;

            if (!TableGenerated)
                GenerateCommandTable();

            string name = parts[0];
            List<CommandData> forms;
            lock (tableLock)
            {
                if (!commandTable.TryGetValue(name, out forms) || forms.Count == 0)
                    throw new ArgumentException($"No command found with the name '{name}'");
                forms = forms.ToList();
            }

            int argCount = parts.Count - 1;
            CommandData command = forms.FirstOrDefault(x => x.ParamCount == argCount);
            if (command == null)
            {
                string counts = string.Join(", ", forms.Select(x => x.ParamCount).OrderBy(x => x));
                throw new ArgumentException($"No overload of '{name}' takes {argCount} arguments (takes {counts})");
            }

            object[] args = new object[argCount];
            for (int i = 0; i < argCount; i++)
                args[i] = ConvertArgument(parts[i + 1], command.Parameters[i]);

            object target = null;
            if (!command.IsStatic)
            {
                target = UnityEngine.Object.FindObjectOfType(command.MethodData.DeclaringType);
                if (target == null)
                    throw new InvalidOperationException($"Command '{name}' needs an instance of {command.MethodData.DeclaringType.Name} and none exists");
            }

            try
            {
                return command.Invoke(args, target);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Completions for a partly typed line: command names while the first word is typed, else
        /// what the suggestors offer for the parameter being typed, from that parameter's tags.
        /// </summary>
        public static List<string> GetSuggestions(string commandString, SuggestorOptions options = default)
        {
            if (!TableGenerated)
                GenerateCommandTable();

            List<string> parts = SplitLine(commandString);
            bool newPart = commandString != null && commandString.Length > 0 && char.IsWhiteSpace(commandString[commandString.Length - 1]);
            if (parts.Count == 0 || parts.Count == 1 && !newPart)
            {
                string prompt = parts.Count == 0 ? string.Empty : parts[0];
                lock (tableLock)
                    return commandTable.Keys.Where(x => x.StartsWith(prompt, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x).ToList();
            }

            int index = newPart ? parts.Count - 1 : parts.Count - 2;
            SuggestionContext context = new SuggestionContext { Prompt = newPart ? string.Empty : parts[parts.Count - 1] };
            List<CommandData> forms;
            lock (tableLock)
            {
                if (!commandTable.TryGetValue(parts[0], out forms))
                    return new List<string>();
                forms = forms.ToList();
            }

            HashSet<string> result = new HashSet<string>();
            foreach (CommandData form in forms.Where(x => x.ParamCount > index))
            {
                ParameterInfo parameter = form.Parameters[index];
                context.TargetType = parameter.ParameterType;
                context.Tags = parameter.GetCustomAttributes<SuggestorTagAttribute>(false).SelectMany(x => x.GetSuggestorTags()).ToArray();
                foreach (IQcSuggestor suggestor in suggestors)
                {
                    foreach (IQcSuggestion suggestion in suggestor.GetSuggestions(context, options))
                        result.Add(suggestion.GetCompletion(context.Prompt));
                }
            }
            return result.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Only strings, object, enums, bool, char and IConvertible types such as numbers are
        /// parsed here, with the invariant culture, and any other parameter type throws, where the
        /// library's parsers also read types such as vectors, arrays and collections.
        /// </summary>
        private static object ConvertArgument(string value, ParameterInfo parameter)
        {
            Type type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
            try
            {
                if (type == typeof(string) || type == typeof(object))
                    return value;
                if (type.IsEnum)
                    return Enum.Parse(type, value, true);
                if (type == typeof(bool))
                {
                    if (bool.TryParse(value, out bool b))
                        return b;
                    if (value == "1" || value == "0")
                        return value == "1";
                    throw new FormatException();
                }
                if (type == typeof(char) && value.Length == 1)
                    return value[0];
                if (typeof(IConvertible).IsAssignableFrom(type))
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                throw new ArgumentException($"Cannot parse '{value}' as {type.Name} for parameter {parameter.Name}");
            }
            throw new ArgumentException($"Parameters of type {type.Name} (parameter {parameter.Name}) are not supported");
        }

        /// <summary>
        /// Only double quotes keep spaces inside one argument here; the library also keeps
        /// bracketed values, such as vectors and collections, together as one argument.
        /// </summary>
        private static List<string> SplitLine(string line)
        {
            List<string> parts = new List<string>();
            if (string.IsNullOrWhiteSpace(line))
                return parts;

            StringBuilder current = new StringBuilder();
            bool quoted = false;
            bool hasPart = false;
            foreach (char c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    hasPart = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (hasPart)
                        parts.Add(current.ToString());
                    current.Clear();
                    hasPart = false;
                }
                else
                {
                    current.Append(c);
                    hasPart = true;
                }
            }
            if (hasPart)
                parts.Add(current.ToString());
            return parts;
        }
    }
}
