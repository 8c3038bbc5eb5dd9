namespace PhantomBrigade.Input.Components
{
    /// <summary>
    /// What the combat UI is doing, held by the unique CombatUIMode component of the input context.
    /// </summary>
    public enum CombatUIModes
    {
        None,
        Undefined,
        Unit_Selection,
        Path_Drawing,
        Wait_Drawing,
        Time_Placement,
        Targeting_Locations,
        Targeting_Units,
        AI_Planning,
        Simulating,
        Replay,
        End
    }
}
