namespace PhantomBrigade.Overworld
{
    /// <summary>
    /// Priorities stored in the AITargetable component: AI agents prefer the higher value in range.
    /// Sites that may not be targeted get -1, below both.
    /// </summary>
    public enum AITargetable
    {
        Secondary = 0,
        Primary = 1
    }
}
