/*
 * Adapts the members another type inspector reports, adding non-public fields. GetProperties
 * builds each type's list once and caches it. Writable members from the inner inspector are kept.
 * For types in a UnityEngine namespace, a member is kept only if it matches a public instance
 * field. It then walks the type and its base types for non-public fields marked YamlForce and
 * wraps each one in a ForcedFieldDescriptor. Enum names and values go straight to the inner
 * inspector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.TypeInspectors;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The members UtilitiesYAML reads and writes: those YamlDotNet finds, plus the non-public
    /// fields marked YamlForce; members that can't be written back (get-only properties) are left
    /// out, so whatever is written reads back. Engine value types (vectors, colours, ...) keep their fields only,
    /// as the engine serializes them, so derived properties like magnitude are not written.
    /// </summary>
    public class YamlForceTypeInspector : TypeInspectorSkeleton
    {
        private readonly ITypeInspector inner;
        /// <summary>
        /// Each cached list is handed to every later caller for that type, so callers must not
        /// change it.
        /// </summary>
        private readonly Dictionary<Type, List<IPropertyDescriptor>> cache = new Dictionary<Type, List<IPropertyDescriptor>>();

        public YamlForceTypeInspector(ITypeInspector inner)
        {
            this.inner = inner;
        }

        public override string GetEnumName(Type enumType, string name) => inner.GetEnumName(enumType, name);

        public override string GetEnumValue(object enumValue) => inner.GetEnumValue(enumValue);

        public override IEnumerable<IPropertyDescriptor> GetProperties(Type type, object container)
        {
            // Looking up and filling the cache under one lock builds each type's list only once,
            // even when calls overlap.
            lock (cache)
            {
                if (cache.TryGetValue(type, out var list))
                    return list;

                list = new List<IPropertyDescriptor>();
                bool engineType = type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
                foreach (var descriptor in inner.GetProperties(type, container))
                {
                    // Read-only members are left out, so every member kept can be written back
                    // when read.
                    if (!descriptor.CanWrite)
                        continue;
                    // For example, UnityEngine.Vector3 keeps x, y and z, while a member with no
                    // public field of the same name is dropped.
                    if (engineType && type.GetField(descriptor.Name, BindingFlags.Public | BindingFlags.Instance) == null)
                        continue;
                    list.Add(descriptor);
                }

                // Seeded with the names already kept, so a forced field never duplicates a member
                // the inner inspector reported.
                var names = new HashSet<string>(list.Select(d => d.Name));
                // The walk goes from the type upwards, so a derived class's field wins over a
                // same-named base field. DeclaredOnly finds each private field at its own level.
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var field in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetCustomAttribute<YamlForceAttribute>() != null && names.Add(field.Name))
                            list.Add(new ForcedFieldDescriptor(field));
                    }
                }

                cache[type] = list;
                return list;
            }
        }

        private class ForcedFieldDescriptor : IPropertyDescriptor
        {
            private readonly FieldInfo fieldInfo;

            public ForcedFieldDescriptor(FieldInfo fieldInfo)
            {
                this.fieldInfo = fieldInfo;
                ScalarStyle = ScalarStyle.Any;
            }

            public string Name => fieldInfo.Name;
            public bool AllowNulls => true;
            public bool CanWrite => !fieldInfo.IsInitOnly;
            public Type Type => fieldInfo.FieldType;
            public Type TypeOverride { get; set; }
            public int Order { get; set; }
            public ScalarStyle ScalarStyle { get; set; }
            public bool Required => false;
            public Type ConverterType => null;

            public T GetCustomAttribute<T>() where T : Attribute => fieldInfo.GetCustomAttribute<T>();

            public IObjectDescriptor Read(object target)
            {
                object value = fieldInfo.GetValue(target);
                // The runtime type is used unless overridden. A derived value therefore has a Type
                // unlike its field's static type, and TagOnlyWhenPolymorphicEmitter keeps its tag.
                Type type = TypeOverride ?? (value != null ? value.GetType() : fieldInfo.FieldType);
                return new ObjectDescriptor(value, type, fieldInfo.FieldType, ScalarStyle);
            }

            public void Write(object target, object value)
            {
                fieldInfo.SetValue(target, value);
            }
        }
    }
}
