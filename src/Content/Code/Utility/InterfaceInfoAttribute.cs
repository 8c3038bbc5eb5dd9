using System;

namespace Content.Code.Utility {
    /// <summary>
    /// Describes an interface for the tools that list its implementations, for example its purpose
    /// and the signature implementers must provide.
    /// </summary>
    [AttributeUsage (AttributeTargets.Interface)]
    public class InterfaceInfoAttribute : Attribute {
        public string text;

        public InterfaceInfoAttribute (string text) {
            this.text = text;
        }
    }
}
