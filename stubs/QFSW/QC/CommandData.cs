// Stand-in for the console library's command entry: one invocable form of a method under a command name.
using System;
using System.Reflection;

namespace QFSW.QC
{
    public class CommandData
    {
        public readonly MethodInfo MethodData;
        public readonly string CommandName;
        public readonly string CommandDescription;
        /// <summary>The parameters the typed line must give; the trailing ones left out take their defaults.</summary>
        public readonly ParameterInfo[] Parameters;
        public readonly ParameterInfo[] MethodParameters;

        public int ParamCount => Parameters.Length;
        public bool IsStatic => MethodData.IsStatic;

        /// <param name="defaultParameterCount">How many trailing parameters with default values this form leaves out.</param>
        public CommandData(MethodInfo methodData, string commandName, int defaultParameterCount = 0)
            : this(methodData, commandName, null, defaultParameterCount)
        {
        }

        public CommandData(MethodInfo methodData, string commandName, string description, int defaultParameterCount)
        {
            MethodData = methodData ?? throw new ArgumentNullException(nameof(methodData));
            CommandName = commandName;
            CommandDescription = description;
            MethodParameters = methodData.GetParameters();
            if (defaultParameterCount < 0 || defaultParameterCount > MethodParameters.Length)
                throw new ArgumentOutOfRangeException(nameof(defaultParameterCount));
            for (int i = MethodParameters.Length - defaultParameterCount; i < MethodParameters.Length; i++)
            {
                if (!MethodParameters[i].HasDefaultValue)
                    throw new ArgumentException($"Parameter {MethodParameters[i].Name} of {methodData.Name} has no default value");
            }
            Parameters = new ParameterInfo[MethodParameters.Length - defaultParameterCount];
            Array.Copy(MethodParameters, Parameters, Parameters.Length);
        }

        /// <summary>Invokes the method with the given arguments, filling the left out parameters with their defaults.</summary>
        public object Invoke(object[] args, object target)
        {
            object[] full = new object[MethodParameters.Length];
            for (int i = 0; i < full.Length; i++)
                full[i] = i < args.Length ? args[i] : MethodParameters[i].DefaultValue;
            return MethodData.Invoke(target, full);
        }
    }
}
