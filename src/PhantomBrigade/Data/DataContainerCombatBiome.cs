namespace PhantomBrigade.Data
{
    public class DataContainerCombatBiome : DataContainer
    {
    }
}
