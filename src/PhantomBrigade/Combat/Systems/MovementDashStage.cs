namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// The dash and melee execution stages as the animation system reads them: Start before
    /// playback reaches the action, Main while the unit is dashing, Finishing once it winds down.
    /// </summary>
    public enum MovementDashStage
    {
        Start = 0,
        Main = 1,
        Finishing = 2
    }
}
