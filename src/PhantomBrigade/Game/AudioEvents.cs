using System.Collections.Generic;

namespace PhantomBrigade.Game
{
    /// <summary>
    /// Audio event names offered as choices in data fields; GetKeys gathers the constant string
    /// fields of this class once by reflection and caches them.
    /// </summary>
    public static class AudioEvents
    {
        private static List<string> keys;

        public static List<string> GetKeys()
        {
            if (keys == null)
                keys = FieldReflectionUtility.GetConstantStringFieldValues(typeof(AudioEvents), false);
            return keys;
        }
    }
}
