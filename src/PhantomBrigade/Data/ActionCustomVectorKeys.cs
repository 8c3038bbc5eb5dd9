/*
 * Declares two constant keys, one for melee hit size and one for melee hit offset. GetKeys gathers
 * this class's constant string values by reflection on its first call and caches the list for
 * later calls.
 */
using System.Collections.Generic;
namespace PhantomBrigade.Data {
    public static class ActionCustomVectorKeys {
        public const string MeleeCollisionSize = "melee_hit_size";
        public const string MeleeCollisionOffset = "melee_hit_offset";
        private static List<string> keys;
        public static List<string> GetKeys() {
            if (keys == null) {
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(ActionCustomVectorKeys), false);
            }
            return keys;
        }
    }
}
