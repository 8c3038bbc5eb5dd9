namespace PhantomBrigade.Data
{
    /// <summary>
    /// The mood of an event option or step, handed to the event music as its number; None plays
    /// nothing.
    /// </summary>
    public enum EventOptionMood
    {
        None,
        Positive,
        Neutral,
        Negative,
    }
}
