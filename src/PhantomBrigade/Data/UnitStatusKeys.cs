// Predefinined keys for statuses that can be used by equipment

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Status keys shared by equipment; values are string identifiers, so renaming one breaks data
    /// referring to it.
    /// </summary>
    public static class UnitStatusKeys
    {
        public const string timedBurn = "timed_burn";
        public const string timedVenting = "timed_venting";
        public const string timedDestabilized = "timed_destabilized";
        public const string timedDefenseRicochet = "timed_defense_ricochet";
        public const string timedSoaked = "timed_soaked";
    }
}
