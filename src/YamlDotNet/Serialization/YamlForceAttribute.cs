using System;

namespace YamlDotNet.Serialization
{
    /// <summary>
    /// The game's own mark, beside the YAML library's attributes: a non-public field the YAML
    /// layer must still read and write, like a public one. UtilitiesYAML adds every field carrying
    /// it to the members of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class YamlForceAttribute : Attribute
    {
    }
}
