using System;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Marks a non-public field that the YAML layer must still read and write, like a public
    /// field. UtilitiesYAML adds every field carrying it to the members of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public class YamlForceAttribute : Attribute
    {
    }
}
