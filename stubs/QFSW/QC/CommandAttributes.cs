// Stand-in for the console library's command attributes: they mark the methods and classes that the command table is built from.
using System;

namespace QFSW.QC
{
    /// <summary>Marks a method as a console command, under the given name, or the method's own name when none is given.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        public readonly string Alias;
        public readonly string Description;

        public CommandAttribute()
        {
        }

        public CommandAttribute(string alias, string description = null)
        {
            Alias = alias;
            Description = description;
        }
    }

    /// <summary>Puts a prefix before the name of every command declared in the class.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    public sealed class CommandPrefixAttribute : Attribute
    {
        public readonly string Prefix;

        public CommandPrefixAttribute(string prefix)
        {
            Prefix = prefix;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public sealed class CommandParameterDescriptionAttribute : Attribute
    {
        public readonly string Description;

        public CommandParameterDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
