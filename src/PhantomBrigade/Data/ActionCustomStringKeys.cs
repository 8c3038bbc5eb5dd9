/*
 * No constants are declared here, so GetKeys caches whatever the reflection call returns for this
 * class on first use and returns it afterwards.
 */
using System.Collections.Generic;
namespace PhantomBrigade.Data {
    public static class ActionCustomStringKeys {
        private static List<string> keys;
        public static List<string> GetKeys() {
            if (keys == null) {
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(ActionCustomStringKeys), false);
            }
            return keys;
        }
    }
}
