namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Stages kept as an integer in an action's ExecutionStage component. Playback starts every
    /// action at Prep; a melee moves to Start on wind-up, to Impact while its contact window is
    /// open and to End once it closes; a dash stays at Start while it runs.
    /// </summary>
    public enum ExecutionStage
    {
        Prep = 0,
        Start = 1,
        Impact = 2,
        End = 3
    }
}
