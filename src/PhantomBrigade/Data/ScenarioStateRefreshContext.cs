namespace PhantomBrigade.Data
{
    /// <summary>
    /// Why the scenario states are refreshed. Requests are OR-ed together until the refresh runs, and
    /// a state lists the contexts it is evaluated in. Destruction covers every refresh caused by
    /// something being destroyed or disabled; Any covers all contexts.
    /// </summary>
    [System.Flags]
    public enum ScenarioStateRefreshContext
    {
        None = 0,
        OnExecutionEnd = 1,
        OnStepEntry = 2,
        OnActionCreated = 4,
        OnActionDestroyed = 8,
        OnUnitDisabled = 16,
        OnPartDisabled = 32,
        OnLevelDestruction = 64,
        Destruction = OnUnitDisabled | OnPartDisabled | OnLevelDestruction,
        Any = OnExecutionEnd | OnStepEntry | OnActionCreated | OnActionDestroyed | Destruction
    }
}
