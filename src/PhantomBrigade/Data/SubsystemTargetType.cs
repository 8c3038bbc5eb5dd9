namespace PhantomBrigade.Data
{
    /// <summary>
    /// How a subsystem stat applies, by the numbers DataBlockSubsystemStat.targetMode stores: to
    /// the subsystem's own part, or added to, multiplying or replacing the stat of its target.
    /// </summary>
    public enum SubsystemTargetType
    {
        Self = 0,
        Add = 1,
        Multiply = 2,
        Assign = 3,
        Pinpoint = 4,
    }
}
