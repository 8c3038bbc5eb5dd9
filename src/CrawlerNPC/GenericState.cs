/*
 * Enumerates environment trigger kinds, a vertical direction that includes an NA value, and the
 * side a ladder exit is handled from.
 */
namespace CrawlerNPC
{
    public enum EnvironmentTriggerType
    {
        Stairs,
        Ladders,
        UniqueMoment
    }

    public enum DirectionType
    {
        Down,
        Up,
        NA
    }

    public enum LadderExitHandleSide
    {
        NA,
        Left,
        Right
    }
}
#pragma warning restore IDE1006 // Naming Styles
