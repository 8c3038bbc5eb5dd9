/*
 * Declares field attributes that carry editor hints. These hints say how to fill key and value
 * dropdowns for dictionary fields, mark string tags on keys and values, and hold an expression for
 * the start of inspector drawing. The classes store settings only and contain no behaviour.
 * Warning 162 (unreachable code) is silenced for the file.
 */
using System;

#pragma warning disable 162

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Because of the UNITY_EDITOR condition, uses of this attribute are written into metadata only
    /// when that symbol is defined where the tagged field is compiled. Builds without it carry none
    /// of these settings.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field)]
    public class DictionaryKeyDropdown : Attribute
    {
        public DictionaryKeyDropdownType type;
        public bool append;
        public bool allowEmpty;
        /// <summary>
        /// Starts empty, but the type-based constructor sets it to null, so code that reads it has
        /// to treat both empty and null as no expression.
        /// </summary>
        public string expression = string.Empty;

        /// <summary>
        /// Expression form: the type is fixed to Expression and the string supplies the choices.
        /// Both flags default to false.
        /// </summary>
        public DictionaryKeyDropdown(string expression, bool append = false, bool allowEmpty = false)
        {
            this.type = DictionaryKeyDropdownType.Expression;
            this.expression = expression;
            this.append = append;
            this.allowEmpty = allowEmpty;
        }

        /// <summary>
        /// Type form: the enum value selects the dropdown source, and expression is set to null
        /// instead of left empty.
        /// </summary>
        public DictionaryKeyDropdown(DictionaryKeyDropdownType type, bool append = false, bool allowEmpty = false)
        {
            this.type = type;
            this.expression = null;
            this.append = append;
            this.allowEmpty = allowEmpty;
        }
    }

    /// <summary>
    /// Same layout as DictionaryKeyDropdown but for dictionary values, with the same two
    /// constructors and the same null-versus-empty expression rule.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field)]
    public class DictionaryValueDropdown : Attribute
    {
        public DictionaryValueDropdownType type;
        public bool append;
        public bool allowEmpty;
        public string expression = string.Empty;
        public DictionaryValueDropdown(string expression, bool append = false, bool allowEmpty = false)
        {
            this.type = DictionaryValueDropdownType.Expression;
            this.expression = expression;
            this.append = append;
            this.allowEmpty = allowEmpty;
        }

        public DictionaryValueDropdown(DictionaryValueDropdownType type, bool append = false, bool allowEmpty = false)
        {
            this.type = type;
            this.expression = null;
            this.append = append;
            this.allowEmpty = allowEmpty;
        }
    }

    /// <summary>
    /// Marker attributes with no members, so only their presence on a field carries meaning.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field)]
    public class DictionaryStringKeyTag : Attribute
    {

    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    [AttributeUsage(AttributeTargets.Field)]
    public class DictionaryStringValueTag : Attribute
    {

    }

    /// <summary>
    /// Unlike the attributes above, this one has no Conditional gate, so it stays in metadata in
    /// every build.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OnInspectorGUIStart : Attribute
    {
        public string expression = string.Empty;
        public OnInspectorGUIStart(string expressio)
        {
            this.expression = expressio;
        }
    }
}
