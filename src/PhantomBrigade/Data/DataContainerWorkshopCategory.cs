namespace PhantomBrigade.Data
{
    public class DataContainerWorkshopCategory : DataContainer
    {
    }
}
