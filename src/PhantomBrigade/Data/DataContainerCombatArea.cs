namespace PhantomBrigade.Data
{
    public class DataContainerCombatArea : DataContainer
    {
    }
}
