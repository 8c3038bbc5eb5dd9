using System;

namespace Content.Code.Utility {
    /// <summary>
    /// Classes marked with this attribute will be searchable in tools that can build functionality out of it, such as selecting new child classes in a custom editor (e.g. overworld action
    /// functions in the state machine editor).
    /// </summary>
    [AttributeUsage (AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Interface)]
    public class TypeHintedAttribute : Attribute {
        public TypeHintedAttribute () { }
    }

    /// <summary>
    /// Classes marked with this attribute will be searchable in tools that can build functionality out of it, such as the data linker.
    /// </summary>
    [AttributeUsage (AttributeTargets.Class)]
    public class TypeHintedPrefixAttribute : Attribute {
        public string prefix;
        
        /// <summary>
        /// The prefix is stored exactly as passed; nothing here rejects null, empty or a prefix
        /// shared by several classes.
        /// </summary>
        public TypeHintedPrefixAttribute (string prefix) {
            this.prefix = prefix;
        }
    }
}
