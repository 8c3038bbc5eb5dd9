/*
 * Enumerations naming the kinds of requirement a unit subcheck can test on parts, subsystems,
 * pilots and stats, and whether a stat is read from the unit or a part.
 */
namespace PhantomBrigade.Data
{
    public enum UnitSubcheckPartRequirement
    {
        Present,
        Damaged,
        Destroyed,
        Tags
    }

    public enum UnitSubcheckSubsystemRequirement
    {
        Present
    }

    public enum UnitSubcheckPilotRequirement
    {
        Present
    }

    public enum UnitSubcheckStatTarget
    {
        Unit,
        Part
    }

    public enum UnitSubcheckStatRequirement
    {
        AboveThreshold,
        BelowThreshold
    }
}
