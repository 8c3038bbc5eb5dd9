namespace PhantomBrigade.Data
{
    /// <summary>
    /// Marks that the spawn point a scenario slot takes is registered for later steps.
    /// </summary>
    public class DataBlockScenarioSlotRegistration
    {
    }
}
