/*
 * Lists the constant string keys declared in this class. Reflection gathers them on the first
 * GetKeys call, and later calls return that same cached list.
 */
using System.Collections.Generic;
namespace PhantomBrigade.Data {
    public static class ActionCustomIntKeys {
        public const string MeleeAnimationVariant = "melee_animation_variant";
        private static List<string> keys;
        public static List<string> GetKeys() {
            if (keys == null) {
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(ActionCustomIntKeys), false);
            }
            return keys;
        }
    }
}
