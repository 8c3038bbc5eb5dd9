/*
 * Central string keys for factions, location types, unit blueprints, unit classes and hit
 * directions, with lists for enumerating some of them.
 */
namespace PhantomBrigade
{
    public static class Factions
    {
        /// <summary>
        /// Filled from the const fields below; consts are compile-time values, so declaring the
        /// list above them does not matter.
        /// </summary>
        private static System.Collections.Generic.List<string> factions = new System.Collections.Generic.List<string>()
        {
            player,
            enemy
        };

        public const string player = "Phantoms";
        public const string enemy = "Invaders";

        /// <summary>
        /// Returns the shared list itself, so a caller that edits it changes it for everyone.
        /// </summary>
        public static System.Collections.Generic.List<string> GetList() => factions;
    }

    public static class LocationTypes
    {
        /// <summary>
        /// These are mutable statics rather than consts; reassigning one later does not change the
        /// string already stored in values.
        /// </summary>
        public static string city = "city";
        public static string militaryBase = "militaryBase";
        public static string patrol = "patrol";
        public static string battleSite = "battleSite";
        public static string capsuleLanding = "capsuleLanding";

        public static System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>
        {
            city,
            militaryBase,
            patrol,
            battleSite,
            capsuleLanding
        };
    }

    public static class UnitBlueprintKeys
    {
        public static string mech = "unit_mech";
        public static string tankElevated = "unit_tank_elevated";
        public static string tankStandard = "unit_tank_modular";
        public static string turret = "unit_turret";
        public static string system = "unit_system";
    }
    
    public static class UnitClassKeys
    {
        public static string mech = "mech";
        public static string tank = "tank";
        public static string turret = "turret";
        public static string system = "system";
    }

    public static class HitDirections
    {
        public const string front = "front";
        public const string back = "back";
        public const string left = "left";
        public const string right = "right";

        public static System.Collections.Generic.List<string> directions = new System.Collections.Generic.List<string>()
        {
            front,
            back,
            left,
            right
        };
    }
}
