namespace PhantomBrigade.Data
{
    /// <summary>
    /// How the spawn points found for a scenario slot are ordered; the slot only marks that it is sorted.
    /// </summary>
    public class DataBlockScenarioSlotSorting
    {
    }
}
