/*
 * Defines string constants that name custom part keys for vectors, ints and strings. Each class's
 * GetKeys gathers its own constant string fields by reflection on the first call and caches the
 * list.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    public static class PartCustomVectorKeys
    {
        public const string MeleeCollisionSize = "melee_hit_size";
        public const string MeleeCollisionOffset = "melee_hit_offset";

        /// <summary>
        /// Stays null until the first GetKeys call; later calls return this same list, so any
        /// change a caller makes to it is seen by every later caller.
        /// </summary>
        private static List<string> keys = null;

        public static List<string> GetKeys()
        {
            if (keys == null)
            {
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(PartCustomVectorKeys), false);
            }

            return keys;
        }
    }
    
    public static class PartCustomIntKeys
    {
        public const string MeleeAnimationVariant = "melee_animation_variant";

        /// <summary>
        /// Each class keeps its own cache field, so the key lists are built independently of one
        /// another.
        /// </summary>
        private static List<string> keys = null;

        public static List<string> GetKeys()
        {
            if (keys == null)
            {
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(PartCustomIntKeys), false);
            }

            return keys;
        }
    }
    
    public static class PartCustomStringKeys
    {
        public const string MeleeTrajectory = "melee_trajectory";
        public const string MeleeStatusBuildupKey = "melee_status_buildup_key";

        private static List<string> keys = null;

        public static List<string> GetKeys()
        {
            if (keys == null)
            {
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(PartCustomStringKeys), false);
            }

            return keys;
        }
    }
}
