/*
 * Collects combat component indices as integer constants in one static class: Duration, a
 * consecutive run, and two much higher values.
 */
namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// Each constant is the slot index of the same component in CombatComponentsLookup, which
    /// CombatEntity passes to the Entitas component calls, so one value must never be shared by two
    /// components here.
    /// </summary>
    public static class CombatComponentIDs
    {
        /// <summary>
        /// Duration stands apart at 7, well below every other value here.
        /// </summary>
        public const int Duration = 7;
        /// <summary>
        /// From here to ExecutionHistory each value is one more than the one before, 53 through 80,
        /// in the order the names are listed.
        /// </summary>
        public const int CurrentMovementActionOutput = 53;
        public const int CurrentTurn = 54;
        public const int CurrentWaitAction = 55;
        public const int DamageDispersed = 56;
        public const int DamageEvent = 57;
        public const int DamageEventInternal = 58;
        public const int DamageEventShielded = 59;
        public const int DamageFromRicochet = 60;
        public const int DamageGroup = 61;
        public const int DamageHeat = 62;
        public const int DamageOptimal = 63;
        public const int DamageSplash = 64;
        public const int Delay = 65;
        public const int DependentRigidbody = 66;
        public const int DestructionCount = 67;
        public const int DirectionActionPrimary = 68;
        public const int DirectionActionSecondary = 69;
        public const int DirectionTargetPrimary = 70;
        public const int DirectionTargetSecondary = 71;
        public const int DirectionTargetSource = 72;
        public const int DisposalTime = 73;
        public const int EmergencyVenting = 74;
        public const int EnergyBeamEmission = 75;
        public const int EnergyBeamProjection = 76;
        public const int EnvironmentalCrashDamageCooldown = 77;
        public const int EventSourceEntity = 78;
        public const int EventTargetEntity = 79;
        public const int ExecutionHistory = 80;
        /// <summary>
        /// DestroyedComponent and DataLinkSubsystemProjectile lie far outside that run, at 274 and
        /// 283. As const fields, all these values are copied into calling code when it compiles, so
        /// a changed value takes effect there only after that code is rebuilt.
        /// </summary>
        public const int DestroyedComponent = 274;
        public const int DataLinkSubsystemProjectile = 283;
    }
}
