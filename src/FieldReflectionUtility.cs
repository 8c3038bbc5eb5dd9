using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Reflection over constant fields, used to list the keys a static key class declares.
/// </summary>
public static class FieldReflectionUtility
{
    /// <summary>
    /// The values of the public constant string fields of the type, in declaration order, with
    /// those of its base types when includeInherited is set.
    /// </summary>
    public static List<string> GetConstantStringFieldValues(Type type, bool includeInherited)
    {
        var values = new List<string>();
        if (type == null)
            return values;

        BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
        if (includeInherited)
            flags |= BindingFlags.FlattenHierarchy;

        foreach (FieldInfo field in type.GetFields(flags))
        {
            if (field.IsLiteral && !field.IsInitOnly && field.FieldType == typeof(string))
                values.Add((string)field.GetRawConstantValue());
        }
        return values;
    }
}
